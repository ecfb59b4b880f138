/*
 * Checks the main window against seeded installed mods: the mod list it shows, the About message
 * and the untranslated-string warning. Each test builds a Program in a using block, seeds it,
 * drives the form inside Run's callback and asserts afterwards on values captured there.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Stalker_Mod_Manager;
using Xunit;

public class StartTests {
    [Fact]
    public void ListsTheModsAlreadyInstalled() {
        using (var program = new Program()) {
            program.Installed("Old Mod", "1.0");
            program.Installed("Next Mod", "2.0");

            // Set inside the callback and checked after Run returns.
            string[] row = null, left = null;
            int selected = -1;
            program.Run(main => {
                ListView list = Program.List(main);
                selected = list.SelectedItems.Count;
                list.Items.Cast<ListViewItem>().Single(item => item.Text == "Next Mod").Selected = true;
                // With Next Mod selected, this click should leave only Old Mod in the list and in
                // mods/active.
                Program.Click(main, L10n.Strings[12]);
                left = Program.Names(list);
                row = Program.Row(main, 0);
            });

            Assert.Equal(new[] { "Old Mod", "1.0", "Strelok", "Old times", "enabled" }, row);
            // Nothing is selected when the window opens.
            Assert.Equal(0, selected);
            Assert.Equal(new[] { "Old Mod" }, left);
            Assert.Equal(new[] { "Old Mod 1.0" }, Directory.GetDirectories(Path.Combine(program.Dir, "mods", "active")).Select(Path.GetFileName));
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
            // Only the ru-RU run should warn; en-GB and the invariant culture give no warning.
            foreach (string culture in new[] { "en-GB", "", "ru-RU" }) {
                program.Culture = CultureInfo.GetCultureInfo(culture);
                program.Run(main => { });
            }

            string warning = Assert.Single(program.Messages("Warning"));
            Assert.StartsWith("21 strings need to be translated, including the following:\n\n• \"About\"", warning);
        }
    }
}
