/*
 * Keeps the UI texts in one English table looked up by index, and reports all of them as
 * untranslated unless the current UI culture is the invariant one or English.
 */
namespace Stalker_Mod_Manager {

using System.Globalization;

internal static class L10n {
    public static readonly string[] Strings = {
        "About", "Version", "A mod manager for S.T.A.L.K.E.R.: Shadow of Chernobyl.", "OK",
        "About",
        "Name", "Version", "Author", "Description", "State",
        "Enabled",
        "Install", "Uninstall",
        "Icons", "Details",
        "Stalker Mod Manager",
        "enabled", "disabled",
        "Mod archives ", "Choose the mod's archive", "Choose the mod's folder"
    };

    // The strings with no translation for the UI language: the program ships English only.
    public static string[] Unlocalized {
        get {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            // Any English culture, such as en-US or en-GB, has "en" as its two-letter name, so it
            // gets the empty array.
            bool english = culture.Equals(CultureInfo.InvariantCulture) ||
                    "en" == culture.TwoLetterISOLanguageName;
            return english ? new string[0] : Strings;
        }
    }
}

}
