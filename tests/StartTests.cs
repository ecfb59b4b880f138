using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class StartTests {
    [Fact]
    public void ListsTheModsAlreadyInstalled() {
        using (var program = new Program()) {
            string meta = Path.Combine(program.Dir, "mods", "active", "Old Mod 1.0", "meta");
            Directory.CreateDirectory(meta);
            File.WriteAllText(Path.Combine(meta, "desc.xml"),
                "<metas>\n<meta language=\"en\">\n<name>Old Mod</name>\n<author>Strelok</author>\n" +
                "<description>Old times</description>\n<version>1.0</version>\n</meta>\n</metas>");

            string[] row = null;
            program.Run(main => row = Program.List(main).Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray());

            Assert.Equal(new[] { "Old Mod", "1.0", "Strelok", "Old times", "enabled" }, row);
        }
    }
}
