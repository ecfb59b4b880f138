// Stand-in for the Nemerle runtime (Nemerle.dll), which no registry serves: only the types and
// members that the mod manager calls, written from those calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Nemerle.Core {
	/// <summary>
	/// Models a linked list made of one shared empty node and head-tail cells, plus option, pair,
	/// function and dictionary types; NList.FromArray builds a list from the back, and
	/// NString.Split returns its pieces as such a list.
	/// </summary>
	public abstract class list<T> : IEnumerable<T> {
		public sealed class Nil : list<T> {
			public static readonly Nil _N_constant_object = new Nil();
		}

		public sealed class Cons : list<T> {
			public readonly T hd;
			public readonly list<T> tl;

			public Cons(T hd, list<T> tl) {
				this.hd = hd;
				this.tl = tl;
			}
		}

		public IEnumerator<T> GetEnumerator() {
			for (var cons = this as Cons; cons != null; cons = cons.tl as Cons)
				yield return cons.hd;
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}

	public abstract class option<T> {
		public sealed class None : option<T> {
			public static readonly None _N_constant_object = new None();
		}

		public bool IsSome {
			get { return !(this is None); }
		}
	}

	public class MatchFailureException : Exception {
	}
}

namespace Nemerle.Builtins {
	public class Tuple<T0, T1> {
		public readonly T0 Field0;
		public readonly T1 Field1;

		public Tuple(T0 field0, T1 field1) {
			Field0 = field0;
			Field1 = field1;
		}
	}

	public abstract class Function<P, R> {
		public abstract R apply(P p);
	}

	// A function of two arguments is also a function of their tuple.
	public abstract class Function<P0, P1, R> : Function<Tuple<P0, P1>, R> {
		public abstract R apply(P0 p0, P1 p1);

		public override R apply(Tuple<P0, P1> p) {
			return apply(p.Field0, p.Field1);
		}
	}

	public abstract class FunctionVoid<T> {
		public abstract void apply_void(T p);
	}
}

namespace Nemerle.Collections {
	public class Hashtable<K, V> : Dictionary<K, V> {
		public Hashtable() {
		}

		public Hashtable(int capacity) : base(capacity) {
		}

		public Hashtable(IDictionary<K, V> other) : base(other) {
		}

		public bool Contains(K key) {
			return ContainsKey(key);
		}
	}

	public static class NList {
		public static Nemerle.Core.list<T> FromArray<T>(T[] items) {
			Nemerle.Core.list<T> result = Nemerle.Core.list<T>.Nil._N_constant_object;
			for (int i = items.Length - 1; i >= 0; --i)
				result = new Nemerle.Core.list<T>.Cons(items[i], result);
			return result;
		}
	}
}

namespace Nemerle.Utility {
	public static class NString {
		public static Nemerle.Core.list<string> Split(string str, Nemerle.Core.list<char> separators) {
			return Nemerle.Collections.NList.FromArray(str.Split(new List<char>(separators).ToArray()));
		}
	}
}
