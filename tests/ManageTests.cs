/*
 * Drives the whole program through Program: each test starts App.Main on a fresh game copy, works
 * the main window's toolbar, list and details controls, and checks the rows, the mods folders and
 * the rebuilt gamedata/config/actor.ltx. Values read inside Run are kept in locals and asserted
 * once Run returns and the windows are closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Stalker_Mod_Manager;
using Xunit;

public class ManageTests {
    // Changes only the line that Big Mod leaves alone.
    static readonly string[] OtherActor = { "[actor]", "health = 1.0", "power = 1.0", "walk_accel = 16.0", "jump_speed = 7.0" };
    /// <summary>
    /// Big Mod's lines with Other Mod's jump_speed = 7.0 taken in: the actor.ltx that the game gets
    /// while both mods are enabled.
    /// </summary>
    static readonly string[] BothActor = { "[actor]", "health = 2.0", "walk_accel = 16.0", "sprint = 1", "jump_speed = 7.0", "name = Меченый" };

    /// <summary>
    /// Read in code page 1251, the encoding MakeMod writes actor.ltx in, so the Cyrillic name line
    /// compares equal.
    /// </summary>
    static string[] Actor(Program program) {
        return File.ReadAllLines(program.GameFile("config/actor.ltx"), Encoding.GetEncoding(1251));
    }

    /// <summary>
    /// Big Mod brings new.ltx; Other Mod gets OtherActor and, with null for newLtx, no new.ltx, so
    /// that file belongs to Big Mod alone.
    /// </summary>
    static void InstallTwo(Program program, MainForm main) {
        program.Install(main, program.MakeMod("Big Mod"));
        program.Install(main, program.MakeMod("Other Mod", OtherActor, null));
    }

    /// <summary>
    /// Finds a mod's row by its text rather than by install order; First throws when no row has
    /// that name.
    /// </summary>
    static int Row(MainForm main, string name) {
        return Program.List(main).Items.Cast<ListViewItem>().First(item => item.Text == name).Index;
    }

    /// <summary>
    /// Clicking the details CheckBox once disables the selected mod and once more enables it; the
    /// fifth text of the row reads "disabled", then "enabled".
    /// </summary>
    [Fact]
    public void DisablesAndEnablesAMod() {
        using (var program = new Program()) {
            string[] disabled = null, disabledActor = null, enabled = null;
            bool moved = false;
            program.Run(main => {
                InstallTwo(program, main);
                int row = Row(main, "Big Mod");
                Program.List(main).Items[row].Selected = true;
                Program.Click(Program.All<CheckBox>(main).Single());
                disabled = Program.Row(main, row);
                disabledActor = Actor(program);
                moved = Directory.Exists(Path.Combine(program.Dir, "mods", "inactive", "Big Mod 1.0"));
                Assert.False(File.Exists(program.GameFile("config/new.ltx")));
                Program.Click(Program.All<CheckBox>(main).Single());
                enabled = Program.Row(main, row);
            });

            Assert.Equal("disabled", disabled[4]);
            Assert.True(moved);
            // With Big Mod off, actor.ltx holds Other Mod's lines alone, and new.ltx, which only
            // Big Mod brings, is gone.
            Assert.Equal(new[] { "[actor]", "health = 1.0", "power = 1.0", "walk_accel = 16.0", "jump_speed = 7.0" }, disabledActor);
            Assert.Equal("enabled", enabled[4]);
            Assert.Equal(BothActor, Actor(program));
            Assert.True(File.Exists(program.GameFile("config/new.ltx")));
        }
    }

    [Fact]
    public void UninstallsAMod() {
        using (var program = new Program()) {
            string[] left = null;
            program.Run(main => {
                InstallTwo(program, main);
                Assert.Equal(BothActor, Actor(program));
                Program.List(main).Items[Row(main, "Big Mod")].Selected = true;
                Program.Click(main, L10n.Strings[12]);
                left = Program.Names(Program.List(main));
            });

            Assert.Equal(new[] { "Other Mod" }, left);
            Assert.False(Directory.Exists(Path.Combine(program.Dir, "mods", "active", "Big Mod 1.0")));
            // Uninstalling takes Big Mod's edits back out: actor.ltx is OtherActor again.
            Assert.Equal(OtherActor, Actor(program));
            Assert.False(File.Exists(program.GameFile("config/new.ltx")));
        }
    }

    [Fact]
    public void AsksOnceWhichModWinsAndKeepsTheAnswer() {
        using (var program = new Program()) {
            // Rival changes health too (3.0 against Big Mod's 2.0), so the two mods clash; it also
            // sets jump_speed = 9.0 and appends crouch = 1.
            string[] rival = { "[actor]", "health = 3.0", "power = 1.0", "walk_accel = 16.0", "jump_speed = 9.0", "crouch = 1" };
            program.Run(main => {
                program.Install(main, program.MakeMod("Big Mod"));
                // The extra answer checks the "Rival Mod 1.0" radio button in the priority
                // question, so Rival Mod wins.
                program.Install(main, program.MakeMod("Rival Mod", rival, "[rival]\n"), "Rival Mod 1.0");
            });
            string question = Assert.Single(program.Shown, text => text.StartsWith(Strings.TitlePriorityChoice));
            // Either mod can fill %MOD1%, so the names are put in one order before the text is
            // searched.
            Assert.Contains("Big Mod 1.0 and Rival Mod 1.0", question.Replace("Rival Mod 1.0 and Big Mod 1.0", "Big Mod 1.0 and Rival Mod 1.0"));

            program.Shown.Clear();
            // A second App.Main in the same folder; rebuilding gamedata must raise no question,
            // since the answer was kept.
            program.Run(main => {  // the next start: Big Mod off and on again rebuilds gamedata
                Program.List(main).Items[Row(main, "Big Mod")].Selected = true;
                Program.Click(Program.All<CheckBox>(main).Single());
                Program.Click(Program.All<CheckBox>(main).Single());
            });

            Assert.DoesNotContain(program.Shown, text => text.StartsWith(Strings.TitlePriorityChoice));
            string[] actor = Actor(program);
            // Rival's health = 3.0 and jump_speed = 9.0 win, Big Mod's dropped power line and its
            // sprint = 1 stay, and walk_accel is untouched.
            Assert.Equal(new[] { "[actor]", "health = 3.0", "walk_accel = 16.0", "sprint = 1", "jump_speed = 9.0" }, actor.Take(5));
            // Both mods append after jump_speed, so the order of crouch = 1 and name = Меченый
            // isn't fixed and they are sorted ordinally first.
            Assert.Equal(new[] { "crouch = 1", "name = Меченый" }, actor.Skip(5).OrderBy(line => line, StringComparer.Ordinal));
            // new.ltx too comes from Rival Mod, the winner.
            Assert.Equal("[rival]\n", File.ReadAllText(program.GameFile("config/new.ltx")));
        }
    }

    [Fact]
    public void ShowsTheSelectedModsDetails() {
        using (var program = new Program()) {
            bool[] shown = null, hidden = null;
            string title = null, description = null;
            program.Run(main => {
                program.Install(main, program.MakeMod("Big Mod"));
                // Single() on each type expects exactly one Label, PictureBox, TextBox and
                // CheckBox in the main window: the selected mod's details.
                Control[] details = { Program.All<Label>(main).Single(), Program.All<PictureBox>(main).Single(),
                                      Program.All<TextBox>(main).Single(), Program.All<CheckBox>(main).Single() };
                Program.List(main).Items[0].Selected = true;
                shown = details.Select(control => control.Visible).ToArray();
                title = details[0].Text;
                description = details[2].Text;
                Program.List(main).Items[0].Selected = false;
                hidden = details.Select(control => control.Visible).ToArray();
            });

            Assert.Equal(new[] { true, true, true, true }, shown);
            Assert.Equal("Big Mod", title);
            Assert.Equal("Stronger actor", description);
            Assert.Equal(new[] { false, false, false, false }, hidden);
        }
    }

    [Fact]
    public void SwitchesTheViewAndSortsByAColumn() {
        using (var program = new Program()) {
            // Mods written straight under mods/active before the start, so the list is filled from
            // their desc.xml alone.
            program.Installed("Beta", "2");
            program.Installed("Alpha", "3");
            program.Installed("Gamma", "1");

            string[][] orders = new string[5][];
            View[] views = new View[2];
            program.Run(main => {
                ListView list = Program.List(main);
                ToolStripComboBox mode = Program.All<ToolStrip>(main).Single().Items.OfType<ToolStripComboBox>().Single();
                mode.SelectedIndex = (int) ViewModeSelection.Detailed;
                views[0] = list.View;
                orders[0] = Program.Names(list);
                // Three clicks on the Name column: ascending, descending, then the starting order
                // again.
                foreach (int i in new[] { 1, 2, 3 }) {
                    ClickColumn(list, 0);
                    orders[i] = Program.Names(list);
                }
                // A first click on Version sorts ascending: Gamma 1, Beta 2, Alpha 3.
                ClickColumn(list, 1);
                orders[4] = Program.Names(list);
                mode.SelectedIndex = (int) ViewModeSelection.Icon;
                views[1] = list.View;
            });

            Assert.Equal(new[] { View.Details, View.LargeIcon }, views);
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, orders[1]);
            Assert.Equal(new[] { "Gamma", "Beta", "Alpha" }, orders[2]);
            Assert.Equal(orders[0], orders[3]);
            Assert.Equal(new[] { "Gamma", "Beta", "Alpha" }, orders[4]);
        }
    }

    /// <summary>
    /// Calls the protected OnColumnClick to raise ColumnClick as a header click would.
    /// </summary>
    static void ClickColumn(ListView list, int column) {
        typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(list, new object[] { new ColumnClickEventArgs(column) });
    }

    [Fact]
    public void TellsWhenTheGameIsMissingAndChangesNothing() {
        using (var program = new Program()) {
            int rows = 0;
            program.Run(main => {
                program.Install(main, program.MakeMod("Big Mod"));
                // With InstallPath gone, enabling and uninstalling each show the registry message
                // and leave the mod in place.
                program.Unregister();
                Program.List(main).Items[0].Selected = true;
                Program.Click(Program.All<CheckBox>(main).Single());
                Program.Click(main, L10n.Strings[12]);
                rows = Program.List(main).Items.Count;
                program.Register();
                // Registered again but without the gamedata source folder, Install shows the other
                // message.
                Directory.Delete(Path.Combine(program.Game, "gamedata source"), true);
                Program.Click(main, L10n.Strings[11]);
            });

            string unregistered = Strings.GameDetectorReg + @" HKEY_LOCAL_MACHINE\Software\GSC Game World\STALKER-SHOC/InstallPath";
            Assert.Equal(new[] { unregistered, unregistered, Strings.GameDetectorWithoutSourceData },
                         program.Messages(Strings.GameDetectorTitle));
            Assert.Equal(1, rows);
            Assert.True(Directory.Exists(Path.Combine(program.Dir, "mods", "active", "Big Mod 1.0")));
            // The game's actor.ltx still holds Big Mod's lines: nothing was rebuilt.
            Assert.Equal(Program.ModActor, Actor(program));
        }
    }
}
