/*
 * Folds Path.Combine over the parts from last to first, so the list [a; b; c] yields the path c,
 * then b, then a.
 */
using Nemerle.Builtins;
using Nemerle.Core;

namespace Stalker_Mod_Manager {
	static class NPath {
		public static string Combine(list<string> parts) {
			var combiner = new PathCombiner();
			parts.IterRight(combiner);
			return combiner.Result;
		}

		sealed class PathCombiner : FunctionVoid<string> {
			public string Result = "";

			public override void apply_void(string part) {
				Result = System.IO.Path.Combine(Result, part);
			}
		}
	}
}
