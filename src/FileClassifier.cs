/*
 * Decides whether a path is a text file by its extension. The constructor fills a fixed set of
 * lowercase extensions once, and IsTextFile cleans up the path's extension before testing it
 * against that set.
 */
using System;
using System.IO;
using System.Linq;
using Nemerle.Collections;

namespace Stalker_Mod_Manager {
  internal class FileClassifier {
    /// <summary>
    /// Used as a set: only the keys matter, and every value is null.
    /// </summary>
    private readonly Hashtable<String, Object> _text_extensions;

    public FileClassifier () {
      _text_extensions = new Hashtable<String, Object>();
      _text_extensions.Add(".bat", null);
      _text_extensions.Add(".c", null);
      _text_extensions.Add(".cmd", null);
      _text_extensions.Add(".cpp", null);
      _text_extensions.Add(".h", null);
      _text_extensions.Add(".inf", null);
      _text_extensions.Add(".ini", null);
      _text_extensions.Add(".log", null);
      _text_extensions.Add(".ltx", null);
      _text_extensions.Add(".s", null);
      _text_extensions.Add(".script", null);
      _text_extensions.Add(".seq", null);
      _text_extensions.Add(".txt", null);
      _text_extensions.Add(".xml", null);
    }

    public bool IsTextFile (String path) {
      // TrimEnd drops all trailing '~' and '_' characters, so 'a.ltx~' becomes '.ltx' and
      // 'b.txt__' becomes '.txt'. A path with no extension gives an empty string, which matches
      // nothing.
      String extension = Path.GetExtension(path).TrimEnd(new Char[]{'~', '_'});
      return _text_extensions.Contains(extension);
    }
  }
}
