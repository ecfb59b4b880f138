/*
 * Fixed English messages, dialog titles and button texts, kept as constants for the forms, the
 * game check and the tests.
 */
using System;

namespace Stalker_Mod_Manager {
  internal class Strings {
    /// <summary>
    /// Shown with a space and the registry key path, with /InstallPath appended, behind it.
    /// </summary>
    public const String GameDetectorReg = "S.T.A.L.K.E.R.: Shadow of Chernobyl was not found. Its folder is read from the registry value";
    public const String GameDetectorWithoutSourceData = "The game's folder has no \"gamedata source\" folder: put the game's original gamedata there.";
    public const String GameDetectorTitle = "Game not found";
    public const String InstallationSourceFormInstallationSourceArchive = "Install from an archive";
    public const String InstallationSourceFormInstallationSourceDirectory = "Install from a directory";
    public const String InstallationSourceFormCancel = "Cancel";
    public const String InstallationSourceFormOK = "OK";
    public const String InstallationSourceFormTitle = "Installation source";
    public const String GamedataChoiceFormTitle = "Choose the gamedata folder";
    /// <summary>
    /// %MOD1% and %MOD2% stand for the two mods' folder names, such as "Big Mod 1.0"; either mod
    /// can take either slot.
    /// </summary>
    public const String MainPriorityChoice = "The mods %MOD1% and %MOD2% change the same part of the game. Which one should win?";
    public const String GenericOK = "OK";
    public const String TitlePriorityChoice = "Mod priority";
  }
}
