using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Stalker_Mod_Manager;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// The program as App.Main starts it, in a folder of its own holding a fresh copy of the game stand-in,
// which Mono's registry (kept in that folder too) points at.
sealed class Program : IDisposable {
    const string RegKey = @"HKEY_LOCAL_MACHINE\Software\GSC Game World\STALKER-SHOC";
    static readonly string Root = Path.Combine(Path.GetTempPath(), "smm-tests-" + Guid.NewGuid().ToString("N"));

    static Program() {
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
    }

    public readonly string Dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
    public string Game { get { return Path.Combine(Dir, "game"); } }
    // What each dialog showed (its title and texts), in order; every one is answered and closed.
    public readonly List<string> Shown = new List<string>();
    // The radio button that a dialog's answer checks before OK.
    public string Choice;

    public Program() {
        CopyDir(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/game"), Game);
        Registry.SetValue(RegKey, "InstallPath", Game);
        Environment.CurrentDirectory = Dir;
        File.Delete(Path.Combine(Application.StartupPath, "priorities.dat"));
    }

    public static void CopyDir(string from, string to) {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (string dir in Directory.GetDirectories(from))
            CopyDir(dir, Path.Combine(to, Path.GetFileName(dir)));
    }

    public void Unregister() {
        Registry.LocalMachine.OpenSubKey(@"Software\GSC Game World\STALKER-SHOC", true).DeleteValue("InstallPath");
    }

    // Runs App.Main on a thread of its own; once the main window idles, `steps` runs with it there, then it closes.
    public void Run(Action<MainForm> steps) {
        Exception error = null;
        var thread = new Thread(() => {
            bool started = false;
            var handled = new HashSet<Form>();
            EventHandler idle = (s, e) => {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) {
                    if (form is MainForm || !form.Visible || !handled.Add(form)) continue;
                    Answer(form);
                }
                MainForm main = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                if (started || null == main || !main.Visible) return;
                started = true;
                try { steps(main); } catch (Exception ex) { error = ex; }
                main.Close();
            };
            ThreadExceptionEventHandler fault = (s, e) => error = error ?? e.Exception;
            Application.Idle += idle;
            Application.ThreadException += fault;
            try { App.Main(); } catch (Exception ex) { error = ex; }
            Application.Idle -= idle;
            Application.ThreadException -= fault;
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        if (!thread.Join(TimeSpan.FromMinutes(2))) throw new TimeoutException("the program did not close");
        if (null != error) throw new Exception("the program failed", error);
    }

    void Answer(Form form) {
        var message = form.GetType().GetProperty("UIAMessage", BindingFlags.NonPublic | BindingFlags.Instance);
        var texts = new[] { form.Text }.Concat(All<Label>(form).Select(label => label.Text));
        if (null != message) texts = texts.Concat(new[] { (string) message.GetValue(form, null) });
        Shown.Add(string.Join("\n", texts));

        RadioButton radio = All<RadioButton>(form).FirstOrDefault(r => r.Text == Choice);
        if (null != radio) radio.Checked = true;
        Button ok = All<Button>(form).FirstOrDefault(b => b.Text == "OK");
        if (null != ok && null == message) ok.PerformClick(); else form.Close();
    }

    public static IEnumerable<T> All<T>(Control root) where T : Control {
        foreach (Control child in root.Controls) {
            if (child is T) yield return (T) child;
            foreach (T nested in All<T>(child)) yield return nested;
        }
    }

    public static MainFormService Service(MainForm form) {
        return (MainFormService) typeof(MainForm).GetField("_app", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    public static ListView List(MainForm form) {
        return All<ListView>(form).Single();
    }

    public void Dispose() {
        Environment.CurrentDirectory = Root;
        Directory.Delete(Dir, true);
    }
}
