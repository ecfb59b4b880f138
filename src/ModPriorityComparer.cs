/*
 * Keeps a priority order over mod names as each mod's set of the mods it outranks, kept
 * transitively closed so Compare needs one lookup per side. MakeGreaterThan adds edges, Update
 * syncs the tracked mods by adding and removing entries, and Save and Load write and read the
 * table as plain lines.
 */
using Nemerle.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Stalker_Mod_Manager {
    class ModPriorityComparer : IComparer<string> {
        /// <summary>
        /// Maps each mod to the set of mods it outranks; the values are null and only the keys
        /// matter.
        /// </summary>
        readonly Hashtable<string, Hashtable<string, System.Object>> _ordering;

        public ModPriorityComparer() {
            _ordering = new Hashtable<string, Hashtable<string, System.Object>>();
        }

        /// <summary>
        /// Format: the mod count, then for each mod its name, its set size and one line per
        /// outranked mod; Load reads back exactly this layout.
        /// </summary>
        public void Save(TextWriter writer) {
            writer.WriteLine(_ordering.Count);
            foreach (var entry in _ordering) {
                writer.WriteLine(entry.Key);
                writer.WriteLine(entry.Value.Count);
                foreach (var dep in entry.Value)
                    writer.WriteLine(dep.Key);
            }
        }

        public void Load(TextReader reader) {
            _ordering.Clear();
            for (var i = int.Parse(reader.ReadLine()); 0 < i; i -= 1) {
                var mod = reader.ReadLine();
                var count = int.Parse(reader.ReadLine());
                var adjacency = new Hashtable<string, System.Object>(count);
                for (var j = count; 0 < j; j -= 1)
                    adjacency.Add(reader.ReadLine(), null);
                _ordering.Add(mod, adjacency);
            }
        }

        /// <summary>
        /// Returns 1 when mod1 outranks mod2, -1 for the reverse, and 0 when no order is recorded
        /// between them.
        /// </summary>
        public int Compare(string mod1, string mod2) {
            return
                _ordering[mod1].Contains(mod2) ? 1
                : _ordering[mod2].Contains(mod1) ? -1
                : 0;
        }

        static void _Add(Hashtable<string, System.Object> adjacency, string mod) {
            if (!adjacency.Contains(mod))
                adjacency.Add(mod, null);
        }

        static void _AddLower(string lesserMod, Hashtable<string, System.Object> lAdjacency, Hashtable<string, System.Object> adjacency) {
            _Add(adjacency, lesserMod);
            foreach (var entry in lAdjacency)
                _Add(adjacency, entry.Key);
        }

        /// <summary>
        /// Gives greaterMod and every mod already above it lesserMod plus all mods below lesserMod.
        /// For example, with A over B and C over D, making B over C adds C and D to both B and A.
        /// The assert rejects a cycle.
        /// </summary>
        public void MakeGreaterThan(string greaterMod, string lesserMod) {
            Debug.Assert(!_ordering[lesserMod].Contains(greaterMod));
            var lAdjacency = _ordering[lesserMod];
            _AddLower(lesserMod, lAdjacency, _ordering[greaterMod]);
            foreach (var entry in _ordering) {
                if (entry.Value.Contains(greaterMod))
                    _AddLower(lesserMod, lAdjacency, entry.Value);
            }
        }

        public void Add(string mod) {
            _ordering.Add(mod, new Hashtable<string, System.Object>());
        }

        public void Remove(string mod) {
            _ordering.Remove(mod);
            foreach (var entry in _ordering) {
                if (entry.Value.Contains(mod))
                    entry.Value.Remove(mod);
            }
        }

        /// <summary>
        /// Mods absent from the input lose their entries, new ones get empty sets, and duplicate
        /// names in the input are harmless.
        /// </summary>
        public void Update(IEnumerable<string> mods) {
            var usedMods = new Hashtable<string, bool>();
            foreach (var entry in _ordering)
                usedMods.Add(entry.Key, false);
            foreach (var mod in mods) {
                if (!_ordering.Contains(mod))
                    Add(mod);
                usedMods[mod] = true;
            }
            foreach (var entry in usedMods) {
                if (!entry.Value)
                    Remove(entry.Key);
            }
        }
    }
}
