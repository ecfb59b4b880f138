using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Stalker_Mod_Manager;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// The program as App.Main starts it, in a folder of its own holding a fresh copy of the game stand-in,
// which Mono's registry (kept in that folder too) points at.
sealed class Program : IDisposable {
    /// <summary>
    /// The InstallPath value under this key tells the program where the game is.
    /// </summary>
    const string RegKey = @"HKEY_LOCAL_MACHINE\Software\GSC Game World\STALKER-SHOC";
    /// <summary>
    /// One folder per test run. Each Program instance gets a subfolder of it.
    /// </summary>
    static readonly string Root = Path.Combine(Path.GetTempPath(), "smm-tests-" + Guid.NewGuid().ToString("N"));

    static Program() {
        // This is set in the static constructor, so it applies before any Registry call and the
        // registry writes stay under Root.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        // Mono's file dialog opens on the desktop folder and stops at a message where there is none.
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Root);
    }

    public readonly string Dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
    public string Game { get { return Path.Combine(Dir, "game"); } }
    // What each dialog showed (its title and the texts that can be seen), in order; every one is answered and closed.
    public readonly List<string> Shown = new List<string>();
    // The answers to the dialogs that ask, in order: the radio button to check, or the folder or file to choose.
    public readonly Queue<string> Choices = new Queue<string>();
    public CultureInfo Culture = CultureInfo.GetCultureInfo("en-US");

    public Program() {
        // A fresh copy for each test, since tests rewrite the game's files. The relative path
        // leads from the test output folder to stubs/game.
        CopyDir(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/game"), Game);
        Register();
        // The program keeps mods/ under the current directory, which is where the tests look for
        // it.
        Environment.CurrentDirectory = Dir;
        File.Delete(Path.Combine(Application.StartupPath, "priorities.dat"));  // beside the exe: here the test host's
    }

    static void CopyDir(string from, string to) {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (string dir in Directory.GetDirectories(from))
            CopyDir(dir, Path.Combine(to, Path.GetFileName(dir)));
    }

    public void Register() {
        Registry.SetValue(RegKey, "InstallPath", Game);
    }

    public void Unregister() {
        Registry.LocalMachine.OpenSubKey(@"Software\GSC Game World\STALKER-SHOC", true).DeleteValue("InstallPath");
    }

    // Every start runs on one thread, kept for the windows: Mono's Windows Forms stall when their threads change.
    static readonly BlockingCollection<Action> Ui = StartUi();

    static BlockingCollection<Action> StartUi() {
        var work = new BlockingCollection<Action>();
        // A background thread, so it never keeps the test process alive.
        var thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
        thread.IsBackground = true;
        // Windows Forms dialogs need a single-threaded apartment.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return work;
    }

    // Runs App.Main; once the main window idles, `steps` runs with it, then it closes.
    public void Run(Action<MainForm> steps) {
        Exception error = null;
        var closed = new ManualResetEventSlim();
        Ui.Add(() => {
            // Set on every Run, because the program picks metadata by the UI culture.
            Thread.CurrentThread.CurrentUICulture = Culture;
            bool started = false;
            var handled = new HashSet<Form>();
            EventHandler idle = (s, e) => {
                // The list is copied first, since answering a dialog closes it and changes
                // OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) {
                    // A dialog stays open for a while after it is answered; handled keeps it from
                    // being answered twice.
                    if (form is MainForm || !form.Visible || !handled.Add(form)) continue;
                    Answer(form);
                }
                MainForm main = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                if (started || null == main || !main.Visible) return;
                started = true;
                // Main closes even when steps throws, so App.Main returns and the error is
                // reported.
                try { steps(main); } catch (Exception ex) { error = ex; }
                main.Close();
            };
            // Only the first exception is kept.
            ThreadExceptionEventHandler fault = (s, e) => error = error ?? e.Exception;
            Application.Idle += idle;
            Application.ThreadException += fault;
            try { App.Main(); } catch (Exception ex) { error = ex; }
            // Removed so that the handlers of later Runs do not stack on these.
            Application.Idle -= idle;
            Application.ThreadException -= fault;
            closed.Set();
        });
        // A dialog left unanswered would otherwise hang the test.
        if (!closed.Wait(TimeSpan.FromMinutes(1))) throw new TimeoutException("the program did not close");
        if (null != error) throw new Exception("the program failed", error);
    }

    void Answer(Form form) {
        // A form with a non-public UIAMessage property is taken as a message box: its text is
        // recorded and the form closed unanswered.
        var message = form.GetType().GetProperty("UIAMessage", BindingFlags.NonPublic | BindingFlags.Instance);
        // Labels with a fully transparent fore colour are not seen, so they are left out.
        var texts = new[] { form.Text }.Concat(All<Label>(form).Where(label => label.ForeColor.A > 0).Select(label => label.Text));
        if (null != message) texts = texts.Concat(new[] { (string) message.GetValue(form, null) });
        Shown.Add(string.Join("\n", texts));

        if (null != message) { form.Close(); return; }
        // With no answers queued, no radio matches and OK is clicked with the dialog's defaults.
        string answer = Choices.Count > 0 ? Choices.Dequeue() : null;
        // On Mono's dialog forms, the non-public owner field holds the dialog component.
        object owner = form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
        if (owner is FolderBrowserDialog) {  // Mono's folder dialog
            ((FolderBrowserDialog) owner).SelectedPath = answer;
            // Setting DialogResult closes the modal form.
            form.DialogResult = DialogResult.OK;
            return;
        }
        if (owner is FileDialog) {  // Mono's file dialog: its file name box and Open button
            Func<string, object> field = name => typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
            ((ComboBox) field("fileNameComboBox")).Text = answer;
            ((Button) field("openSaveButton")).PerformClick();
            return;
        }
        RadioButton radio = All<RadioButton>(form).FirstOrDefault(r => r.Text == answer);
        if (null != radio) radio.Checked = true;
        // Throws if the form has no button labelled OK.
        All<Button>(form).First(b => b.Text == "OK").PerformClick();
    }

    // Install in the main window: the source dialog, then the folder or file dialog.
    public void Install(MainForm main, string path, params string[] answers) {
        // Answers are queued in the order the dialogs appear: the source choice, then the path,
        // then any further prompts such as the gamedata choice.
        Choices.Enqueue(Directory.Exists(path) ? Strings.InstallationSourceFormInstallationSourceDirectory
                                               : Strings.InstallationSourceFormInstallationSourceArchive + " (*.zip, *.rar)");
        Choices.Enqueue(path);
        foreach (string answer in answers) Choices.Enqueue(answer);
        Click(main, L10n.Strings[11]);
    }

    public static void Click(MainForm main, string button) {
        All<ToolStrip>(main).Single().Items.Cast<ToolStripItem>().Single(item => item.Text == button).PerformClick();
    }

    public static void Click(Control control) {
        // Raises Click through the protected OnClick, for controls that have no PerformClick.
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
    }

    public static string[] Row(MainForm main, int index) {
        return List(main).Items[index].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
    }

    /// <summary>
    /// The last line is Cyrillic and is written in code page 1251. This checks that the mod's file
    /// reaches the game byte for byte.
    /// </summary>
    public static readonly string[] ModActor = { "[actor]", "health = 2.0", "walk_accel = 16.0", "sprint = 1", "jump_speed = 6.0", "name = Меченый" };

    // A mod folder: description.txt, an image larger than 256 px, gamedata/config/actor.ltx changing the game's
    // (by default a line changed, one deleted, two inserted) and gamedata/config/new.ltx, which the game doesn't have.
    public string MakeMod(string name, string[] actor = null, string newLtx = "[new]\n", string gamedata = "gamedata") {
        string root = Path.Combine(Dir, "source", name);
        string config = Path.Combine(root, gamedata, "config");
        Directory.CreateDirectory(config);
        File.WriteAllText(Path.Combine(root, "description.txt"), "name: " + name + "\nversion: 1.0\nauthor: Strelok\ndescription: Stronger actor\n");
        // 512 x 300, so installing scales the image to 256 x 150.
        using (var image = new Bitmap(512, 300)) image.Save(Path.Combine(root, "image.png"), ImageFormat.Png);
        File.WriteAllLines(Path.Combine(config, "actor.ltx"), actor ?? ModActor, Encoding.GetEncoding(1251));
        if (null != newLtx) File.WriteAllText(Path.Combine(config, "new.ltx"), newLtx);
        return root;
    }

    public string GameFile(string path) {
        return Path.Combine(Game, "gamedata", path);
    }

    // A mod as the program keeps it under mods/active: its meta/desc.xml alone, with no whitespace between elements.
    public void Installed(string name, string version) {
        // The folder name is the mod's name and version, separated by a space.
        string meta = Path.Combine(Dir, "mods", "active", name + " " + version, "meta");
        Directory.CreateDirectory(meta);
        File.WriteAllText(Path.Combine(meta, "desc.xml"), "<metas><meta language=\"en\"><name>" + name + "</name><author>Strelok</author>" +
            "<description>Old times</description><version>" + version + "</version></meta></metas>");
    }

    public string[] Messages(string caption) {
        // Each Shown entry starts with the dialog title and a newline. For example, "Unknown
        // error\nX" yields "X".
        return Shown.Where(text => text.StartsWith(caption + "\n")).Select(text => text.Substring(caption.Length + 1)).ToArray();
    }

    public static IEnumerable<T> All<T>(Control root) where T : Control {
        foreach (Control child in root.Controls) {
            if (child is T) yield return (T) child;
            // Depth first, each control before its children.
            foreach (T nested in All<T>(child)) yield return nested;
        }
    }

    public static ListView List(MainForm form) {
        return All<ListView>(form).Single();
    }

    public static string[] Names(ListView list) {
        return list.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
    }

    public void Dispose() {
        // Deleted again so the next test starts with no saved priorities.
        File.Delete(Path.Combine(Application.StartupPath, "priorities.dat"));
        // Moves out of Dir before deleting it.
        Environment.CurrentDirectory = Root;
        Directory.Delete(Dir, true);
    }
}
