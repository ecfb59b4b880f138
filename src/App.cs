/*
 * Manages game mods for a Windows Forms front end: an installed mod is stored as line-level
 * patches against the game's source data plus whole files to copy, and after every change the game
 * data folder is rebuilt. InstallMod unpacks a folder or archive, reads its description files, and
 * finds its gamedata folder. It then diffs each text file that also exists in the source data and
 * copies every other file. ApplyPatches deletes the game data folder and rebuilds it from the
 * source data and the active mods only. When mods touch the same line or file, the winner comes
 * from a priority comparer whose ties are settled by asking the GUI; those decisions are recorded
 * and written to priorities.dat on exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Menees.DiffUtils;
using Nemerle.Collections;
using Nemerle.Core;
using Nemerle.Utility;
using ChangeEntry = Nemerle.Builtins.Tuple<string, string>;

namespace Stalker_Mod_Manager
{
    internal partial class App : MainFormService
    {
        /// <summary>
        /// Default metadata file, read as the "en" entry next to any description-XX.txt files.
        /// </summary>
        private const string _description_name = "description.txt";
        /// <summary>
        /// Decides which mod files are diffed as text and which are copied whole.
        /// </summary>
        private readonly FileClassifier _fileClassifier;
        /// <summary>
        /// Mod priority order used to settle conflicts; it is loaded from and saved to
        /// priorities.dat and changed as mods are added, removed or tie-broken.
        /// </summary>
        private readonly ModPriorityComparer _modComparer;
        /// <summary>
        /// Folder holding one subfolder per enabled mod, each with meta, patch and copy subfolders;
        /// only these mods are applied to the game.
        /// </summary>
        private readonly string _activeModsDir;
        /// <summary>
        /// Disabled mods live here with the same layout, so enabling or disabling is just a folder
        /// move.
        /// </summary>
        private readonly string _inactiveModsDir;
        /// <summary>
        /// Asked to pick between two mods of equal priority; it must be set before any conflict is
        /// resolved, which Main does before Load.
        /// </summary>
        private Func<string, string, string> BreakTie;

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();

            // The form gets the App as its service, and App gets the form's tie-breaker back, so
            // each refers to the other.
            App app = new App();
            MainForm gui = new MainForm(app);

            app.BreakTie = gui.GetModPriority;

            // Priorities are loaded before the form runs and saved only after Application.Run
            // returns, when the main window has closed.
            app.Load();
            Application.Run(gui);
            app.Save();
        }

        private App()
        {
            _fileClassifier = new FileClassifier();
            _modComparer = new ModPriorityComparer();

            // Both mod folders are relative to the working directory, while priorities.dat is
            // relative to the executable's folder.
            string root = Directory.GetCurrentDirectory();
            // NPath.Combine takes its parts innermost name first, the same order in which paths
            // are consed elsewhere, so this yields root, then mods, then active.
            _activeModsDir = NPath.Combine(MakeList("active", "mods", root));
            _inactiveModsDir = NPath.Combine(MakeList("inactive", "mods", root));
        }

        private static list<string> MakeList(params string[] items)
        {
            return NList.FromArray(items);
        }

        /// <summary>
        /// Returns the new mod's info, or null when the path is neither a folder nor an existing
        /// .zip/.rar, or when ProcessMod rejects the mod; the game data is rebuilt in every case.
        /// </summary>
        public MainForm.ModInfo InstallMod(string modPath)
        {
            // Rewrites fsgame.ltx first; if it is not recognised, an error is shown but
            // installation continues.
            ConfigureGame();

            // The game's untouched source data, used as the base for diffing.
            string srcDir = new GameDetector().GetSourcePath();
            // Fallback mod name when no description file gives one, for example "CoolMod" for
            // "C:\\dl\\CoolMod.zip".
            string altName = Path.GetFileNameWithoutExtension(modPath);
            MainForm.ModInfo modInfo = default(MainForm.ModInfo);

            if (Directory.Exists(modPath))
                modInfo = ProcessMod(modPath, srcDir, altName);
            else if (IsValidArchive(modPath))
            {
                // The archive is unpacked into a fresh temporary folder, which the finally block
                // removes even if extraction or processing throws.
                string unpackDir = MakeTempDir();
                try
                {
                    Extract(modPath, unpackDir);
                    modInfo = ProcessMod(unpackDir, srcDir, altName);
                }
                finally
                {
                    Directory.Delete(unpackDir, true);
                }
            }

            ApplyPatches();
            return modInfo;
        }

        /// <summary>
        /// Drops the mod from the priority order, deletes its folder, and rebuilds the game data
        /// without it.
        /// </summary>
        public void UninstallMod(string mod, bool isActive)
        {
            _modComparer.Remove(mod);

            string dir = isActive ? Path.Combine(_activeModsDir, mod)
                                  : Path.Combine(_inactiveModsDir, mod);
            Directory.Delete(dir, true);

            ApplyPatches();
        }

        /// <summary>
        /// The mod's patches take effect only through the ApplyPatches rebuild that follows the
        /// move; its metadata is then reread from the new location.
        /// </summary>
        public MainForm.ModInfo EnableMod(string mod)
        {
            if (!Directory.Exists(_activeModsDir)) Directory.CreateDirectory(_activeModsDir);

            string src = Path.Combine(_inactiveModsDir, mod);
            string dst = Path.Combine(_activeModsDir, mod);
            Directory.Move(src, dst);

            ApplyPatches();
            return new MainForm.ModInfo(mod, true, new ModMetadata(Path.Combine(dst, "meta")));
        }

        /// <summary>
        /// Moving the mod out of the active folder is what removes its effect, because ApplyPatches
        /// only scans active mods.
        /// </summary>
        public MainForm.ModInfo DisableMod(string mod)
        {
            if (!Directory.Exists(_inactiveModsDir)) Directory.CreateDirectory(_inactiveModsDir);

            string src = Path.Combine(_activeModsDir, mod);
            string dst = Path.Combine(_inactiveModsDir, mod);
            Directory.Move(src, dst);

            ApplyPatches();
            return new MainForm.ModInfo(mod, false, new ModMetadata(Path.Combine(dst, "meta")));
        }

        /// <summary>
        /// Lists active mods first, then inactive ones, each in the order the file system returns
        /// them.
        /// </summary>
        public MainForm.ModInfo[] GetModInfo()
        {
            List<MainForm.ModInfo> mods = new List<MainForm.ModInfo>();
            GatherMods(mods, _activeModsDir, true);
            GatherMods(mods, _inactiveModsDir, false);
            return mods.ToArray();
        }

        /// <summary>
        /// Any folder whose meta subfolder cannot be loaded as ModMetadata is skipped silently
        /// rather than failing the whole listing.
        /// </summary>
        private static void GatherMods(List<MainForm.ModInfo> mods, string dir, bool active)
        {
            if (Directory.Exists(dir))
            {
                string[] dirs = Directory.GetDirectories(dir);

                foreach (string modDir in dirs)
                {
                    try
                    {
                        mods.Add(new MainForm.ModInfo(
                            Path.GetFileName(modDir),
                            active,
                            new ModMetadata(Path.Combine(modDir, "meta"))));
                    }
                    catch (Exception) { }
                }
            }
        }

        public void Save()
        {
            string dir = Application.StartupPath;
            string path = Path.Combine(dir, "priorities.dat");
            using (StreamWriter writer = new StreamWriter(path))
            {
                _modComparer.Save(writer);
            }
        }

        /// <summary>
        /// After loading, the comparer is given the names of all mods currently on disk, so mods
        /// missing from priorities.dat are known to it too.
        /// </summary>
        public void Load()
        {
            string dir = Application.StartupPath;
            string path = Path.Combine(dir, "priorities.dat");

            if (File.Exists(path))
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    _modComparer.Load(reader);
                }
            }

            UpdatePriorities();
        }

        private void UpdatePriorities()
        {
            List<string> mods = new List<string>();
            GatherMods(mods, _activeModsDir);
            GatherMods(mods, _inactiveModsDir);
            _modComparer.Update(mods);
        }

        /// <summary>
        /// The ModMetadata is built only as a check and then discarded, so a name is added only if
        /// its meta folder loads without throwing.
        /// </summary>
        private static void GatherMods(List<string> mods, string dir)
        {
            if (Directory.Exists(dir))
            {
                string[] dirs = Directory.GetDirectories(dir);

                foreach (string modDir in dirs)
                {
                    try
                    {
                        string metaDir = Path.Combine(modDir, "meta");
                        new ModMetadata(metaDir);
                        string name = Path.GetFileName(modDir);
                        mods.Add(name);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Only .zip and .rar are handled; InstallMod calls this only after IsValidArchive, so the
        /// default branch is reached only when called some other way.
        /// </summary>
        private void Extract(string src, string dst)
        {
            string ext = Path.GetExtension(src).ToLower();

            switch (ext)
            {
                case ".zip":
                {
                    // Zip files are unpacked through the Windows shell, which treats the archive
                    // as a folder whose items are copied into dst.
                    Shell32.ShellClass shl = new Shell32.ShellClass();

                    Shell32.Folder srcDir = shl.NameSpace(src);
                    Shell32.Folder dstDir = shl.NameSpace(dst);
                    dstDir.CopyHere(srcDir.Items(), 0x14); // 0x4 - not show progress; 0x10 - answer yes to all
                    break;
                }

                case ".rar":
                {
                    using (Unrar rar = new Unrar())
                    {
                        rar.DestinationPath = dst;
                        rar.Open(src, Unrar.OpenMode.Extract);
                        // Each header read moves to the next archive entry, which is then
                        // extracted, until no headers remain.
                        while (rar.ReadHeader())
                            rar.Extract();
                    }
                    break;
                }

                default:
                    throw new ApplicationException("Unrecognized archive extension.");
            }
        }

        /// <summary>
        /// Returns null after showing a message when the mod ID is empty or a mod with that ID
        /// already exists, active or disabled.
        /// </summary>
        private MainForm.ModInfo ProcessMod(string modPath, string srcPath, string altName)
        {
            ModMetadata metadata = ExtractMetadata(modPath, altName);
            string modName = MakeModID(metadata);

            if (modName == "")
                Error("You didn't specify the name of the mod.");
            else if (Directory.Exists(Path.Combine(_activeModsDir, modName)))
                Error("This mod is already installed.");
            else if (Directory.Exists(Path.Combine(_inactiveModsDir, modName)))
                Error("This mod is already installed, but is disabled.");
            else
            {
                // The new mod goes straight into the active folder, so it is applied by the
                // ApplyPatches call in InstallMod.
                string root = Path.Combine(_activeModsDir, modName);
                string meta_dir = Path.Combine(root, "meta");
                string patch_dir = Path.Combine(root, "patch");
                string copy_dir = Path.Combine(root, "copy");

                // The mod is registered in the priority order before its files are written.
                _modComparer.Add(modName);

                Directory.CreateDirectory(meta_dir);
                metadata.Save(meta_dir);

                // Diffing is rooted at the mod's gamedata folder, so relative paths line up with
                // the game's source data.
                CreatePatch(GetGamedataDir(modPath), srcPath, patch_dir, copy_dir);
                return new MainForm.ModInfo(modName, true, metadata);
            }

            return null;
        }

        /// <summary>
        /// Every error here uses the same caption, whatever the message.
        /// </summary>
        private static void Error(string msg)
        {
            MessageBox.Show(msg,
                            "Unknown error",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Hand);
        }

        /// <summary>
        /// With no gamedata folder found, the mod folder itself is treated as gamedata; with one,
        /// it is used; with several, the user picks, and cancelling falls back to the mod folder,
        /// since combining with "" leaves dir unchanged.
        /// </summary>
        private static string GetGamedataDir(string dir)
        {
            // Each found path is a list of folder names, innermost first; for example,
            // mod/Pack/gamedata is found as [gamedata, Pack] and combines to Pack\\gamedata.
            List<string> paths = FindDirectories(dir, MakeList())
                                     .Select(p => NPath.Combine(p))
                                     .ToList();

            if (paths.Count == 0)
                return dir;
            if (paths.Count == 1)
                return Path.Combine(dir, paths[0]);

            GamedataChoiceForm form = new GamedataChoiceForm(NList.FromArray(paths.ToArray()));
            return Path.Combine(dir, DialogResult.OK == form.ShowDialog() ? form.Path : "");
        }

        /// <summary>
        /// The search stops descending at any folder named exactly "gamedata", so nested gamedata
        /// folders inside it are not reported.
        /// </summary>
        private static List<list<string>> FindDirectories(string dir, list<string> path)
        {
            List<list<string>> found = new List<list<string>>();

            foreach (string subdir in Directory.GetDirectories(dir))
            {
                string folder = Path.GetFileName(subdir);
                list<string> newPath = new list<string>.Cons(folder, path);

                if (folder == "gamedata")
                    found.Insert(0, newPath);
                else
                    foreach (list<string> nested in FindDirectories(subdir, newPath))
                        found.Insert(0, nested);
            }

            return found;
        }

        /// <summary>
        /// One differ is built and reused for every text file in the mod's tree.
        /// </summary>
        private void CreatePatch(string modGamedata, string srcGamedata, string patchDir, string copyDir)
        {
            TextDiff textDiffer = new TextDiff(HashType.HashCode, false, false);
            ProcessDirectory(textDiffer, modGamedata, srcGamedata, patchDir, copyDir);
        }

        /// <summary>
        /// Walks the mod tree and the source tree in step, mirroring relative paths into patchDir
        /// and copyDir, and creates each output folder only when a file goes into it.
        /// </summary>
        private void ProcessDirectory(TextDiff textDiffer, string dir, string srcDir, string patchDir, string copyDir)
        {
            foreach (string file in Directory.GetFiles(dir))
            {
                string name = Path.GetFileName(file);
                string srcFile = Path.Combine(srcDir, name);

                // Only a text file that also exists at the same relative path in the source data
                // is diffed; new text files and all non-text files are copied whole, overwriting
                // any earlier copy.
                if (_fileClassifier.IsTextFile(file) && File.Exists(srcFile))
                {
                    Directory.CreateDirectory(patchDir);
                    ProcessTextFile(textDiffer, srcFile, file, Path.Combine(patchDir, name));
                }
                else
                {
                    Directory.CreateDirectory(copyDir);
                    File.Copy(file, Path.Combine(copyDir, name), true);
                }
            }

            foreach (string subdir in Directory.GetDirectories(dir))
            {
                string name = Path.GetFileName(subdir);
                ProcessDirectory(textDiffer, subdir,
                                 Path.Combine(srcDir, name),
                                 Path.Combine(patchDir, name),
                                 Path.Combine(copyDir, name));
            }
        }

        /// <summary>
        /// Lines are read with code page 1251 and collected into a non-generic list because that is
        /// the form TextDiff.Execute takes.
        /// </summary>
        private static System.Collections.IList GetLines(string path)
        {
            System.Collections.ArrayList lines = new System.Collections.ArrayList();
            using (StreamReader reader = new StreamReader(path, Encoding.GetEncoding(1251)))
            {
                foreach (string line in reader.Lines()) lines.Add(line);
            }
            return lines;
        }

        /// <summary>
        /// The patch holds three sections in fixed order, changes, deletions and insertions, each a
        /// header line and a count; ExtractChanges reads them back in exactly this order.
        /// </summary>
        private static void ProcessTextFile(TextDiff textDiffer, string file_a, string file_b, string patch)
        {
            if (File.Exists(file_a))
            {
                System.Collections.IList lines_a = GetLines(file_a);
                System.Collections.IList lines_b = GetLines(file_b);
                EditScript diff = textDiffer.Execute(lines_a, lines_b);

                int changes = 0, deletions = 0, insertions = 0;
                // Changes and deletions are counted per line because their writers emit one record
                // per line, while insertions are counted per edit because WriteInsertions emits
                // one block per edit.
                foreach (Edit edit in diff)
                {
                    switch (edit.Type)
                    {
                        case EditType.Change: changes += edit.Length; break;
                        case EditType.Delete: deletions += edit.Length; break;
                        case EditType.Insert: insertions += 1; break; // each insertion index is countable independently
                        // Any other edit type would leave the counts and the sections out of step,
                        // so it stops the patch here.
                        default: throw new MatchFailureException();
                    }
                }

                using (StreamWriter writer = new StreamWriter(patch))
                {
                    WriteChanges(writer, diff, lines_b, changes);
                    WriteDeletions(writer, diff, deletions);
                    WriteInsertions(writer, diff, lines_b, insertions);
                }
            }
            else
            {
                using (StreamReader reader = new StreamReader(file_b))
                using (StreamWriter writer = new StreamWriter(patch))
                {
                    writer.WriteLine("replace");
                    foreach (string line in reader.Lines()) writer.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Each writer goes through the whole script once, keeping only edits of its type in script
        /// order.
        /// </summary>
        private static void IterDiff(EditScript diff, EditType edit_type, Action<Edit> f)
        {
            foreach (Edit edit in diff)
                if (edit.Type == edit_type)
                    f(edit);
        }

        /// <summary>
        /// Each changed line is written as its index in the source file followed by its new text;
        /// for example, a Change with StartA 3, StartB 5 and Length 2 writes 3, lines[5], 4,
        /// lines[6].
        /// </summary>
        private static void WriteChanges(StreamWriter writer, EditScript diff, System.Collections.IList lines, int count)
        {
            writer.WriteLine("// changes");
            writer.WriteLine(count);

            IterDiff(diff, EditType.Change,
                     edit =>
                     {
                         for (int i = 0; i < edit.Length; ++i)
                         {
                             writer.WriteLine(edit.StartA + i);
                             writer.WriteLine(lines[edit.StartB + i]);
                         }
                     });
        }

        /// <summary>
        /// Only source indices are written, because a deleted line needs no text.
        /// </summary>
        private static void WriteDeletions(StreamWriter writer, EditScript diff, int count)
        {
            writer.WriteLine("// deletions");
            writer.WriteLine(count);

            IterDiff(diff, EditType.Delete,
                     edit =>
                     {
                         for (int i = 0; i < edit.Length; ++i)
                         {
                             writer.WriteLine(edit.StartA + i);
                         }
                     });
        }

        /// <summary>
        /// Each Insert edit becomes a block of source index, line count and the new lines; index
        /// StartA means the lines go before source line StartA, or at the end when it equals the
        /// source line count.
        /// </summary>
        private static void WriteInsertions(StreamWriter writer, EditScript diff, System.Collections.IList lines, int count)
        {
            writer.WriteLine("// insertions");
            writer.WriteLine(count);

            IterDiff(diff, EditType.Insert,
                     edit =>
                     {
                         writer.WriteLine(edit.StartA);
                         writer.WriteLine(edit.Length);

                         for (int i = 0; i < edit.Length; ++i)
                         {
                             writer.WriteLine(lines[edit.StartB + i]);
                         }
                     });
        }

        /// <summary>
        /// Splits at the first colon only, so values may contain colons; "name: My Mod" gives
        /// ("name", "My Mod"), while a line with no colon, a leading colon, or a trailing colon
        /// gives ("", "").
        /// </summary>
        private static Tuple<string, string> SplitLine(string line)
        {
            int colon_pos = line.IndexOf(':'); //find substr: field name, field value
            if (colon_pos <= 0 || colon_pos >= line.Length - 1)
                return Tuple.Create("", "");
            return Tuple.Create(line.Substring(0, colon_pos).Trim(), line.Substring(colon_pos + 1).Trim());
        }

        /// <summary>
        /// Keys must match exactly in lower case, other keys are ignored, and a key that repeats
        /// overwrites the earlier value.
        /// </summary>
        private static ModMetadata.Meta ReadMeta(StreamReader reader, string altName)
        {
            ModMetadata.Meta meta = new ModMetadata.Meta();

            foreach (string line in reader.Lines())
            {
                Tuple<string, string> field = SplitLine(line);
                switch (field.Item1)
                {
                    case "author": meta.Author = field.Item2; break;
                    case "name": meta.Name = field.Item2; break;
                    case "description": meta.Description = field.Item2; break;
                    case "version": meta.Version = field.Item2; break;
                }
            }

            if ("" == meta.Name) meta.Name = altName;
            return meta;
        }

        /// <summary>
        /// Builds a language-to-metadata table: each description-XX.txt is stored under its two
        /// letters XX, description.txt under "en", and a name-only "en" entry is used when neither
        /// exists.
        /// </summary>
        private ModMetadata ExtractMetadata(string path, string altName)
        {
            Hashtable<string, ModMetadata.Meta> meta = new Hashtable<string, ModMetadata.Meta>();

            //read all localisation meta files
            string[] metafiles = Directory.GetFiles(path, "description-??.txt");
            for (int i = 0; i < metafiles.Length; ++i)
            {
                string file = metafiles[i];
                using (StreamReader reader = new StreamReader(file))
                {
                    ModMetadata.Meta fileMeta = ReadMeta(reader, altName);
                    meta.Add(Path.GetFileName(file).Substring("description-".Length, 2), fileMeta);
                }
            }

            // read default metafile
            try
            {
                string meta_file = Path.Combine(path, _description_name);
                using (StreamReader reader = new StreamReader(meta_file))
                {
                    meta.Add("en", ReadMeta(reader, altName)); // default language is always english
                }
            }
            catch (Exception) { }

            //if there are no metafiles
            if (0 == meta.Count)
            {
                ModMetadata.Meta m = new ModMetadata.Meta();
                m.Name = altName;
                meta.Add("en", m);
            }

            // Starting at long.MinValue lets any image qualify, even an empty one; because the
            // test is <=, the later of two equally large files wins, and no image leaves the path
            // null.
            long image_size = long.MinValue;
            string image_path = null;
            //choose the biggest image file
            string[] images = Directory.GetFiles(path, "image.*");
            for (int i = 0; i < images.Length; ++i)
            {
                string file = images[i];
                FileInfo fileInfo = new FileInfo(file);
                if (image_size <= fileInfo.Length)
                {
                    image_path = file;
                    image_size = fileInfo.Length;
                }
            }

            return new ModMetadata(meta, image_path);
        }

        private bool IsValidArchive(string file)
        {
            string ext = Path.GetExtension(file).ToLower();
            string[] valid_exts = { ".zip", ".rar" };
            // The extension test ignores case, and the file must exist.
            return File.Exists(file) && valid_exts.Contains(ext);
        }

        private string MakeTempDir()
        {
            // GetTempFileName creates a uniquely named empty file, which is replaced by a folder
            // of the same name to get a unique temporary folder.
            string tempFile = Path.GetTempFileName();
            try { File.Delete(tempFile); } catch (Exception) { }
            try { Directory.CreateDirectory(tempFile); } catch (Exception) { }
            return tempFile;
        }

        /// <summary>
        /// The ID is the name and version with path-unsafe characters removed; for example, name
        /// "Foo: Bar" and version "1.0" give "Foo Bar 1.0", and an empty name and version trim down
        /// to "".
        /// </summary>
        private string MakeModID(ModMetadata metadata)
        {
            char[] invalid_chars = { '/', '\\', ':', '*', '?', '"', '<', '>', '|' };
            string name = metadata.Name + " " + metadata.Version;

            return new string(name.Where(c => invalid_chars.All(x => c != x)).ToArray()).Trim();
        }

        private void ApplyPatches()
        {
            // AggregateFiles lists this folder's subfolders, so it must exist even when no mod is
            // installed.
            if (!Directory.Exists(_activeModsDir)) Directory.CreateDirectory(_activeModsDir);

            GameDetector detector = new GameDetector();
            string srcDir = detector.GetSourcePath();
            string dstDir = detector.GetGameDataPath();

            // The game data folder is always rebuilt from nothing, so disabled or removed mods
            // leave nothing behind; a failure to delete, such as a missing folder, is ignored.
            try
            {  // 1. delete prev. dir
                Directory.Delete(dstDir, true);
            }
            catch (Exception) { }

            ApplyPatches(srcDir, dstDir);
        }

        /// <summary>
        /// Patched files are written first and copied files after, so when one path has both, the
        /// copied file overwrites the patched result.
        /// </summary>
        private void ApplyPatches(string srcDir, string dstDir)
        {
            List<KeyValuePair<string, List<string>>> patches = AggregateFiles(_activeModsDir, "patch");

            foreach (KeyValuePair<string, List<string>> entry in patches)
            {
                string file = entry.Key;
                // One change list per file collects the patches of every mod that touches it; all
                // indices refer to the untouched source file, which is why patches from several
                // mods can be merged.
                ChangeList change_list = new ChangeList(new Hashtable<int, ChangeEntry>(), new Hashtable<int, string[]>());

                foreach (string mod in entry.Value)
                {
                    string filePath = NPath.Combine(MakeList(file, "patch", mod, _activeModsDir));
                    ExtractChanges(filePath, mod, change_list);
                }

                string srcPath = Path.Combine(srcDir, file);
                string dstPath = Path.Combine(dstDir, file);

                Directory.CreateDirectory(Path.GetDirectoryName(dstPath));
                ApplyChanges(srcPath, dstPath, change_list);
            }

            List<KeyValuePair<string, List<string>>> copies = AggregateFiles(_activeModsDir, "copy");
            foreach (KeyValuePair<string, List<string>> entry in copies)
            {
                string file = entry.Key;
                // Only one mod's version of a whole-file copy can win; the conflict may ask the
                // user and record the answer.
                string mod = ResolveConflict(entry.Value);
                string srcPath = NPath.Combine(MakeList(file, "copy", mod, _activeModsDir));
                string dstPath = Path.Combine(dstDir, file);
                Directory.CreateDirectory(Path.GetDirectoryName(dstPath));
                File.Copy(srcPath, dstPath, true);
            }
        }

        /// <summary>
        /// Maps each relative file path under every mod's category folder to the mods that contain
        /// it; every list has at least one mod.
        /// </summary>
        private static List<KeyValuePair<string, List<string>>> AggregateFiles(string dir, string category)
        {
            Dictionary<string, List<string>> files = new Dictionary<string, List<string>>();
            foreach (string mod_dir in Directory.GetDirectories(dir))
            {
                string mod = Path.GetFileName(mod_dir);
                string category_dir = Path.Combine(mod_dir, category);
                if (Directory.Exists(category_dir))
                    ProcessDirectory(files, mod, category_dir, MakeList());
            }

            List<KeyValuePair<string, List<string>>> acc = new List<KeyValuePair<string, List<string>>>();
            foreach (KeyValuePair<string, List<string>> kv in files)
                acc.Insert(0, kv);
            return acc;
        }

        private static void ProcessDirectory(Dictionary<string, List<string>> files, string mod, string dir, list<string> path)
        {
            foreach (string file in Directory.GetFiles(dir))
            {
                // The path list is innermost first, so consing the file name onto it and combining
                // gives a path relative to the category folder.
                string pth = NPath.Combine(new list<string>.Cons(Path.GetFileName(file), path));
                if (files.ContainsKey(pth))
                    files[pth].Insert(0, mod);
                else
                    files.Add(pth, new List<string> { mod });
            }
            foreach (string subdir in Directory.GetDirectories(dir))
                ProcessDirectory(files, mod, subdir, new list<string>.Cons(Path.GetFileName(subdir), path));
        }

        /// <summary>
        /// Folds the list pairwise: each mod is weighed against the current winner, so a list of n
        /// mods can cause up to n - 1 comparisons or tie-break prompts.
        /// </summary>
        private string ResolveConflict(List<string> mods)
        {
            // The fold needs a first element to start from; lists from AggregateFiles always have
            // one.
            Debug.Assert(mods.Count > 0);
            string chosen = mods[0];
            for (int i = 1; i < mods.Count; ++i)
                chosen = ResolveConflict(mods[i], chosen);
            return chosen;
        }

        /// <summary>
        /// The higher-priority mod wins; on a tie, the GUI picks, and the choice is stored as a
        /// strict ordering so the same pair is not asked about again.
        /// </summary>
        private string ResolveConflict(string mod1, string mod2)
        {
            int res = _modComparer.Compare(mod1, mod2);

            if (res > 0)
                return mod1;
            if (res < 0)
                return mod2;

            string chosen = BreakTie(mod1, mod2);
            if (mod1 == chosen)
                _modComparer.MakeGreaterThan(mod1, mod2);
            else
                _modComparer.MakeGreaterThan(mod2, mod1);
            return chosen;
        }

        /// <summary>
        /// Reads a patch written by ProcessTextFile and merges it into changeList; changes and
        /// deletions share one table keyed by source line, with a null text meaning the line is
        /// removed.
        /// </summary>
        private void ExtractChanges(string file, string mod, ChangeList changeList)
        {
            using (StreamReader reader = new StreamReader(file))
            {
                Hashtable<int, ChangeEntry> changes = changeList.changes;

                string header = reader.ReadLine();
                Debug.Assert(header == "// changes");
                for (int count = int.Parse(reader.ReadLine()); count > 0; --count)
                {
                    int i = int.Parse(reader.ReadLine());
                    string line = reader.ReadLine();
                    if (changes.Contains(i))
                    {
                        if (mod == ResolveConflict(mod, changes[i].Field0))
                            changes[i] = new ChangeEntry(mod, line);
                    }
                    else
                        changes.Add(i, new ChangeEntry(mod, line));
                }

                header = reader.ReadLine();
                Debug.Assert(header == "// deletions");
                for (int count = int.Parse(reader.ReadLine()); count > 0; --count)
                {
                    int i = int.Parse(reader.ReadLine());
                    if (changes.Contains(i))
                    {
                        // A deletion contends with earlier changes on the same line like any
                        // change, and the winner's entry replaces the loser's.
                        if (mod == ResolveConflict(mod, changes[i].Field0))
                            changes[i] = new ChangeEntry(mod, null);
                    }
                    else
                        changes.Add(i, new ChangeEntry(mod, null));
                }

                Hashtable<int, string[]> insertedLines = changeList.insertions;

                header = reader.ReadLine();
                Debug.Assert(header == "// insertions");
                for (int count = int.Parse(reader.ReadLine()); count > 0; --count)
                {
                    int num = int.Parse(reader.ReadLine());
                    string[] inserted = new string[int.Parse(reader.ReadLine())];

                    for (int i = 0; i < inserted.Length; ++i)
                        inserted[i] = reader.ReadLine();

                    // Insertions at the same index are not contested; the new block is put in
                    // front of the existing lines in one merged array.
                    if (insertedLines.Contains(num))
                    {
                        string[] existing = insertedLines[num];
                        if (!inserted.Contains(existing) && !existing.Contains(inserted))
                        {
                            string[] merged = new string[inserted.Length + existing.Length];
                            inserted.CopyTo(merged, 0);
                            existing.CopyTo(merged, inserted.Length);
                            insertedLines[num] = merged;
                        }
                    }
                    else
                        insertedLines.Add(num, inserted);
                }
            }
        }

        /// <summary>
        /// Streams the source file with code page 1251 and, for each source index, writes any
        /// inserted lines first, then the changed line, nothing for a deletion, or the original
        /// line.
        /// </summary>
        private static void ApplyChanges(string srcPath, string dstPath, ChangeList changeList)
        {
            using (StreamWriter writer = new StreamWriter(dstPath, false, Encoding.GetEncoding(1251)))
            using (StreamReader reader = new StreamReader(srcPath, Encoding.GetEncoding(1251)))
            {
                int count = 0;

                foreach (string line in reader.Lines())
                {
                    if (changeList.insertions.Contains(count))
                        foreach (string inserted in changeList.insertions[count]) writer.WriteLine(inserted);

                    if (changeList.changes.Contains(count))
                    {
                        string changed = changeList.changes[count].Field1;
                        if (null != changed) writer.WriteLine(changed);
                    }
                    else
                        writer.WriteLine(line);

                    count++;
                }

                // Insertions at an index equal to the source line count go after the last line;
                // for a 3-line file, index 3 appends at the end.
                if (changeList.insertions.Contains(count))
                    foreach (string inserted in changeList.insertions[count]) writer.WriteLine(inserted);
            }
        }

        private static void ConfigureGame()
        {
            // An unrecognised fsgame.ltx is left unchanged, with only a message shown.
            if (!ConfigureText(Encoding.GetEncoding(1251)))
                Error("The game's fsgame.ltx was not recognised.");
        }

        /// <summary>
        /// The file counts as recognised only if its first line contains "app_data_root"; then
        /// every line whose first token is $game_data$ is replaced with a fixed definition, and the
        /// whole file is rewritten in the same encoding.
        /// </summary>
        private static bool ConfigureText(Encoding encoding)
        {
            string path = Path.Combine(new GameDetector().GetGamePath(), "fsgame.ltx");
            List<string> lines = new List<string>();
            bool is_configured = true;

            using (StreamReader reader = new StreamReader(path, encoding))
            {
                string firstLine = reader.ReadLine();
                if (null == firstLine || !firstLine.Contains("app_data_root")) is_configured = false;

                if (is_configured)
                {
                    lines.Add(firstLine);
                    foreach (string line in reader.Lines())
                    {
                        List<string> tokens = ParseLine(line);
                        // For example, "$game_data$ = false| true| $fs_root$| gamedata\\" splits
                        // into tokens whose first is "$game_data$", so that line is replaced.
                        if (tokens.Count > 0 && tokens[0] == "$game_data$")
                            lines.Add("$game_data$=true|true|$fs_root$|gamedata\\");
                        else
                            lines.Add(line);
                    }
                }
            }

            if (is_configured)
            {
                // FileMode.Create truncates the file, so the buffered lines fully replace its old
                // contents.
                using (StreamWriter writer = new StreamWriter(File.Open(path, FileMode.Create), encoding))
                {
                    foreach (string line in lines) writer.WriteLine(line);
                }
            }

            return is_configured;
        }

        /// <summary>
        /// Splits on both '=' and '|' and trims each token, so spacing around separators does not
        /// affect matching.
        /// </summary>
        private static List<string> ParseLine(string line)
        {
            return NString.Split(line, NList.FromArray(new[] { '=', '|' }))
                          .Select(token => token.Trim())
                          .ToList();
        }

        private static byte[] GetLine(FileStream reader)
        {
            int first = reader.ReadByte();
            if (first == -1)
                return null;

            List<byte> res = new List<byte>();
            res.Add(checked((byte)first));
            bool read_line = true;
            while (read_line)
            {
                int c = reader.ReadByte();
                if (c == -1 || c == '\n')
                    read_line = false;
                else if (c != '\r')
                    res.Add(checked((byte)c));
            }
            return res.ToArray();
        }
    }
}
