using System;
using QuanoLix;

namespace AlfaCore
{
	public partial class RefHashArray
	{
		/// <summary>Takes every reference out of the set.</summary>
		public void Clear()
		{
			hash.Clear();
			refArray.Clear();
		}

		/// <summary>
		/// The position of aRef in the set's order (RefArray), or -1 when the set does not hold it.
		/// </summary>
		public int GetRefIndex(AlfaReference aRef)
		{
			if (aRef == null || !hash.Contains(aRef))
			{
				return -1;
			}
			return refArray.IndexOf(aRef);
		}

		/// <summary>
		/// Returns a new set holding the references of this set that anOther does not hold, in this
		/// set's order; neither set is changed. A null anOther gives a copy of this set.
		/// </summary>
		public RefHashArray Difference(RefHashArray anOther)
		{
			RefHashArray result = new RefHashArray();
			for (int i = 0; i < refArray.Count; i++)
			{
				AlfaReference aRef = refArray[i];
				if (anOther == null || !anOther.Contains(aRef))
				{
					result.Adjoin(aRef);
				}
			}
			return result;
		}

		/// <summary>
		/// Keeps only the references that anArray also holds, in this set's order.
		/// </summary>
		public void IntersectWith(AlfaRefArray anArray)
		{
			RefHashArray kept = Intersection(new RefHashArray(anArray));
			Clear();
			UnionOf(kept.refArray);
		}
	}
}
