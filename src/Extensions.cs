/*
 * Small helpers: a subarray search, lazy line reading, high-quality bitmap scaling, and two walks
 * over Nemerle lists, one right-to-left and one stopping at the first hit.
 */
using Nemerle.Builtins;
using Nemerle.Core;

namespace Stalker_Mod_Manager {
	static class ArrayExtension {
		/// <summary>
		/// Tries each start from 0 to sup.Length - sub.Length; for example sup [1,2,3,4] and sub
		/// [3,4] fail at starts 0 and 1 and match at 2. An empty sub always matches.
		/// </summary>
		public static bool Contains<T>(this T[] sup, T[] sub) where T : System.IEquatable<T> {
			if (sup.Length >= sub.Length) {
				var lastStart = sup.Length - sub.Length;
				int i = 0;
				bool done = false;
				while (!done && (i <= lastStart)) {
					int j;
					for (j = 0; (j != sub.Length) && sup[i + j].Equals(sub[j]); j += 1) {}
					if (j == sub.Length)
						done = true;
					i += 1;
				}
				return done;
			} else
				return false;
		}
	}

	static class TextReaderExtension {
		/// <summary>
		/// Reads lazily, one ReadLine per item, and stops at end of input; the reader is not
		/// disposed here.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<string> Lines(this System.IO.TextReader reader) {
			for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
				yield return line;
		}
	}

	static class BitmapExtension {
		public static System.Drawing.Bitmap Resize(this System.Drawing.Bitmap src, int width, int height) {
			var target = new System.Drawing.Bitmap(width, height);
			using (var graphics = System.Drawing.Graphics.FromImage(target)) {
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bicubic;
				graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
				graphics.DrawImage(src, 0, 0, width, height);
			}
			return target;
		}
	}

	static class ListExtension {
		/// <summary>
		/// Recurses into the tail before applying f, so the last element is handled first, and
		/// recursion depth equals the list length.
		/// </summary>
		public static void IterRight<T>(this list<T> l, FunctionVoid<T> f) {
			var cons = l as list<T>.Cons;
			if (cons != null) {
				cons.tl.IterRight(f);
				f.apply_void(cons.hd);
			}
		}

		public static option<TResult> Find<T, TResult>(this list<T> l, Function<T, option<TResult>> f) {
			while (true) {
				var cons = l as list<T>.Cons;
				if (cons == null)
					return option<TResult>.None._N_constant_object;
				var r = f.apply(cons.hd);
				if (r.IsSome)
					return r;
				l = cons.tl;
			}
		}
	}
}
