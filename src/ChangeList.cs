/*
 * Bundles two int-keyed tables into one value: changes maps each key to a pair of strings, and
 * insertions maps each key to a string array.
 */
using Nemerle.Builtins;
using Nemerle.Collections;

namespace Stalker_Mod_Manager
{
    internal struct ChangeList
    {
        public readonly Hashtable<int, Tuple<string, string>> changes;
        public readonly Hashtable<int, string[]> insertions;

        public ChangeList(Hashtable<int, Tuple<string, string>> changes, Hashtable<int, string[]> insertions)
        {
            this.insertions = insertions;
            this.changes = changes;
        }
    }
}
