using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Stalker_Mod_Manager;
using Xunit;

public class InstallTests {
    [Fact]
    public void InstallsFromAFolderAndRebuildsGamedata() {
        using (var program = new Program()) {
            string mod = program.MakeMod("Big Mod");
            program.Run(main => program.Install(main, mod));

            string installed = Path.Combine(program.Dir, "mods", "active", "Big Mod 1.0");
            Assert.True(File.Exists(Path.Combine(installed, "meta", "desc.xml")));
            // The 512 x 300 image from MakeMod scales to 256 wide, and 256 * 300 / 512 = 150.
            using (var image = new Bitmap(Path.Combine(installed, "meta", "image.png")))
                Assert.Equal(new Size(256, 150), image.Size);
            // The game already has actor.ltx, so it is kept as a patch. The game lacks new.ltx, so
            // it is kept as a copy.
            Assert.True(File.Exists(Path.Combine(installed, "patch", "config", "actor.ltx")));
            Assert.True(File.Exists(Path.Combine(installed, "copy", "config", "new.ltx")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(mod, "gamedata", "config", "actor.ltx")),
                         File.ReadAllBytes(program.GameFile("config/actor.ltx")));
            Assert.Equal("[new]\n", File.ReadAllText(program.GameFile("config/new.ltx")));
            // The program writes fsgame's gamedata line in exactly this form.
            Assert.Contains(@"$game_data$=true|true|$fs_root$|gamedata\", File.ReadAllLines(Path.Combine(program.Game, "fsgame.ltx")));

            string[] row = null;
            // A second start, so the row comes from what was saved on disk.
            program.Run(main => row = Program.Row(main, 0));
            Assert.Equal(new[] { "Big Mod", "1.0", "Strelok", "Stronger actor", "enabled" }, row);
        }
    }

    [Theory]
    [InlineData("zip")]
    [InlineData("rar")]
    public void InstallsFromAnArchive(string kind) {
        using (var program = new Program()) {
            string archive = Path.Combine(program.Dir, "packed." + kind);
            if ("zip" == kind)
                ZipFile.CreateFromDirectory(program.MakeMod("Packed Mod"), archive);
            else
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../data/packed.rar"), archive);
            // A snapshot of the temp folders, so the test can check that extraction leaves nothing
            // behind.
            string[] temp = Directory.GetDirectories(Path.GetTempPath());

            string[] row = null;
            program.Run(main => { program.Install(main, archive); row = Program.Row(main, 0); });

            Assert.Equal(new[] { "Packed Mod", "1.0", "Strelok", "Stronger actor", "enabled" }, row);
            Assert.Equal(Program.ModActor, File.ReadAllLines(program.GameFile("config/actor.ltx"), Encoding.GetEncoding(1251)));
            Assert.True(File.Exists(program.GameFile("config/new.ltx")));
            Assert.Equal(temp, Directory.GetDirectories(Path.GetTempPath()));
        }
    }

    [Fact]
    public void ShowsTheMetadataOfTheUiLanguage() {
        using (var program = new Program()) {
            string mod = program.MakeMod("Big Mod");
            // Gives the mod a Russian name, which shows under the ru-RU culture.
            File.WriteAllText(Path.Combine(mod, "description-ru.txt"), "name: Большой мод\nversion: 1.0\n");

            string english = null, russian = null;
            program.Run(main => { program.Install(main, mod); english = Program.Row(main, 0)[0]; });
            program.Culture = CultureInfo.GetCultureInfo("ru-RU");
            program.Run(main => russian = Program.Row(main, 0)[0]);

            Assert.Equal("Big Mod", english);
            Assert.Equal("Большой мод", russian);
        }
    }

    [Fact]
    public void InstallsTheGamedataFolderChosen() {
        using (var program = new Program()) {
            string mod = program.MakeMod("Big Mod", gamedata: "a/gamedata");
            // The same mod root now holds two gamedata folders. The content of new.ltx tells which
            // one was installed.
            program.MakeMod("Big Mod", newLtx: "[chosen]\n", gamedata: "b/c/gamedata");

            program.Run(main => program.Install(main, mod, "b/c/gamedata"));

            Assert.Contains(program.Shown, text => text.StartsWith(Strings.GamedataChoiceFormTitle));
            Assert.Equal("[chosen]\n", File.ReadAllText(program.GameFile("config/new.ltx")));
        }
    }

    [Fact]
    public void RefusesAModAlreadyInstalledOrWithNoName() {
        using (var program = new Program()) {
            string mod = program.MakeMod("Big Mod");
            string nameless = program.MakeMod("Nameless");
            // "???" counts as no name.
            File.WriteAllText(Path.Combine(nameless, "description.txt"), "name: ???\n");

            int rows = 0;
            program.Run(main => {  // on a fresh start: no mods/ yet
                program.Install(main, nameless);
                program.Install(main, mod);
                program.Install(main, mod);
                // Counted before disabling, so only Big Mod is listed: the nameless mod and the
                // repeat install were refused.
                rows = Program.List(main).Items.Count;
                Program.List(main).Items[0].Selected = true;
                // With the first row selected, the single CheckBox disables that mod, which moves
                // it to mods/inactive.
                Program.Click(Program.All<CheckBox>(main).Single());
                // Installing the now disabled mod gives the third message.
                program.Install(main, mod);
            });

            Assert.Equal(1, rows);
            Assert.Equal(new[] { "You didn't specify the name of the mod.", "This mod is already installed.",
                                 "This mod is already installed, but is disabled." }, program.Messages("Unknown error"));
            Assert.Empty(Directory.GetDirectories(Path.Combine(program.Dir, "mods", "active")));
            Assert.Single(Directory.GetDirectories(Path.Combine(program.Dir, "mods", "inactive")));
        }
    }

    [Fact]
    public void TellsWhenFsgameIsNotRecognised() {
        using (var program = new Program()) {
            string fsgame = Path.Combine(program.Game, "fsgame.ltx");
            // Spaces after the separators keep this line from being recognised, and the file must
            // stay untouched.
            File.WriteAllText(fsgame, "$game_data$ = false| true| $fs_root$| gamedata\\\n");

            program.Run(main => program.Install(main, program.MakeMod("Big Mod")));

            Assert.Equal(new[] { "The game's fsgame.ltx was not recognised." }, program.Messages("Unknown error"));
            Assert.Equal("$game_data$ = false| true| $fs_root$| gamedata\\\n", File.ReadAllText(fsgame));
        }
    }
}
