using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// List of view definitions (views, edit views, custom editors of the view manager).
	/// </summary>
	public class AlfaViewDefArray : List<AlfaViewDef>
	{
		/// <summary>The definitions of this array that anOther does not hold, in this array's order.</summary>
		public AlfaViewDefArray Difference(AlfaViewDefArray anOther)
		{
			AlfaViewDefArray res = new AlfaViewDefArray();
			foreach (AlfaViewDef def in this)
			{
				if (anOther == null || !anOther.Contains(def))
					res.Add(def);
			}
			return res;
		}

		public AlfaViewDefArray() : base(4)
		{
		}

		public AlfaViewDefArray(int aSize) : base(aSize)
		{
		}

		/// <summary>
		/// The first view whose name matches, ignoring case; null when there is none.
		/// </summary>
		public AlfaViewDef FindByName(string aName)
		{
			return Find(v => v != null && string.Equals(v.Name, aName, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// The first view whose name matches, ignoring case, and whose Type, written as text
		/// (the help bot stores it as Type.ToString()), equals aType; null when there is none.
		/// </summary>
		public AlfaViewDef FindByNameAndType(string aName, string aType)
		{
			return Find(v => v != null
				&& string.Equals(v.Name, aName, StringComparison.InvariantCultureIgnoreCase)
				&& string.Equals(v.Type.ToString(), aType, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// The first view whose Reference equals the given one; null when there is none.
		/// </summary>
		public AlfaViewDef FindByReference(AlfaReference aRef)
		{
			return Find(v => v != null && v.Reference.Equals(aRef));
		}

		/// <summary>
		/// Removes repeated occurrences of the same view object, keeping the first one and the
		/// order. Returns true when something was removed.
		/// </summary>
		public bool RemoveDuplications()
		{
			HashSet<AlfaViewDef> seen = new HashSet<AlfaViewDef>(ReferenceEqualityComparer.Instance);
			int before = Count;
			RemoveAll(v => !seen.Add(v));
			return Count != before;
		}

		private sealed class ReferenceEqualityComparer : IEqualityComparer<AlfaViewDef>
		{
			public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();

			public bool Equals(AlfaViewDef x, AlfaViewDef y)
			{
				return ReferenceEquals(x, y);
			}

			public int GetHashCode(AlfaViewDef obj)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
			}
		}
	}
}
