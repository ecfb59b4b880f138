using System.Globalization;
using Stalker_Mod_Manager;
using Xunit;

public class StartTests {
    [Fact]
    public void ListsTheModsAlreadyInstalled() {
        using (var program = new Program()) {
            program.Installed("Old Mod", "1.0");

            string[] row = null;
            program.Run(main => row = Program.Row(main, 0));

            Assert.Equal(new[] { "Old Mod", "1.0", "Strelok", "Old times", "enabled" }, row);
        }
    }

    [Fact]
    public void AboutShowsTheProductAndCloses() {
        using (var program = new Program()) {
            program.Run(main => Program.Click(main, L10n.Strings[4]));

            Assert.Equal(new[] { "About\nsmart mod manager\nVersion 0.0.0.0\n" + L10n.Strings[2] }, program.Shown);
        }
    }

    [Fact]
    public void WarnsOfUntranslatedStringsOnlyOutsideEnglish() {
        using (var program = new Program()) {
            foreach (string culture in new[] { "en-GB", "", "ru-RU" }) {
                program.Culture = CultureInfo.GetCultureInfo(culture);
                program.Run(main => { });
            }

            string warning = Assert.Single(program.Messages("Warning"));
            Assert.StartsWith("21 strings need to be translated, including the following:\n\n• \"About\"", warning);
        }
    }
}
