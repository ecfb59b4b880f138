/*
 * Finds the game install through the registry and builds paths under it. GetPath reads the
 * install-path value from the native key, then from the Wow6432Node key, and each public getter
 * repeats that lookup. CheckGame also requires a 'gamedata source' folder, and on either failure
 * shows an error box and returns false.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Stalker_Mod_Manager {
  internal class GameDetector {
    private const String _regKey = @"HKEY_LOCAL_MACHINE\Software\GSC Game World\STALKER-SHOC";
    private const String _regKey64 = @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\GSC Game World\STALKER-SHOC";
    private const String _regPathValue = "InstallPath";
    private const String _gameDataName = "gamedata";
    private const String _sourceName = "gamedata source";

    public GameDetector () {
    }

    public Boolean CheckGame () {
      String failErrorMsg = Strings.GameDetectorReg + " " + _regKey + Path.DirectorySeparatorChar + _regPathValue;
      String unavailableErrorMsg = Strings.GameDetectorWithoutSourceData;
      String val = GetPath();
      if (null == val) {
        ErrorMsg(failErrorMsg);
        return false;
      }
      else {
        String dir = Path.Combine(val, _sourceName);
        if (!Directory.Exists(dir)) {
          ErrorMsg(unavailableErrorMsg);
          return false;
        }
        else
          return true;
      }
    }

    public String GetGamePath () {
      return GetPath();
    }

    public String GetSourcePath () {
      // Path.Combine throws on null, so these getters assume CheckGame has already succeeded.
      return Path.Combine(GetPath(), _sourceName);
    }

    public String GetGameDataPath () {
      return Path.Combine(GetPath(), _gameDataName);
    }

    private String GetPath () {
      foreach (String key in new String[]{_regKey, _regKey64}) {
        // Registry.GetValue returns the given default, null, when the value is absent. The first
        // key that holds the value wins, and null means neither key does.
        String val = (String)Registry.GetValue(key, _regPathValue, null);
        if (null != val)
          return val;
      }
      return null;
    }

    private static void ErrorMsg (String msg) {
      MessageBox.Show(msg, Strings.GameDetectorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
  }
}
