// Stand-in for Menees.DiffUtils, which no registry serves: the line diff that App.CreatePatch calls,
// handing the work on to the DiffPlex package and giving its blocks back as Menees-style edits.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DiffPlex;

namespace Menees.DiffUtils {
	public enum HashType {
		HashCode,
	}

	public enum EditType {
		Delete,
		Insert,
		Change,
	}

	public sealed class Edit {
		public Edit(EditType type, int startA, int startB, int length) {
			Type = type;
			StartA = startA;
			StartB = startB;
			Length = length;
		}

		public EditType Type { get; private set; }
		public int StartA { get; private set; }
		public int StartB { get; private set; }
		public int Length { get; private set; }
	}

	public sealed class EditScript : List<Edit> {
	}

	public sealed class TextDiff {
		readonly bool _ignoreCase;
		readonly bool _ignoreWhiteSpace;

		public TextDiff(HashType hashType, bool ignoreCase, bool ignoreWhiteSpace) {
			_ignoreCase = ignoreCase;
			_ignoreWhiteSpace = ignoreWhiteSpace;
		}

		// Lines that A and B both touch are a change; what is left over is a deletion from A or an insertion from B.
		public EditScript Execute(IList a, IList b) {
			var script = new EditScript();
			var result = new Differ().CreateCustomDiffs(Join(a), Join(b), _ignoreWhiteSpace, _ignoreCase,
				text => text.Split('\n').Skip(1).ToArray());
			foreach (var block in result.DiffBlocks) {
				int changed = System.Math.Min(block.DeleteCountA, block.InsertCountB);
				int startA = block.DeleteStartA + changed, startB = block.InsertStartB + changed;
				if (changed > 0)
					script.Add(new Edit(EditType.Change, block.DeleteStartA, block.InsertStartB, changed));
				if (block.DeleteCountA > changed)
					script.Add(new Edit(EditType.Delete, startA, startB, block.DeleteCountA - changed));
				if (block.InsertCountB > changed)
					script.Add(new Edit(EditType.Insert, startA, startB, block.InsertCountB - changed));
			}
			return script;
		}

		// Each line behind a '\n' of its own, so that no lines and one empty line stay apart.
		static string Join(IList lines) {
			var text = new StringBuilder();
			foreach (object line in lines)
				text.Append('\n').Append(line);
			return text.ToString();
		}
	}
}
