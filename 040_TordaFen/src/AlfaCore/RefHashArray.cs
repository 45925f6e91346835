using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// A set of references that keeps the order in which they were added. Membership is checked
	/// through a hash, so Contains and Adjoin stay fast for large sets; RefArray gives the
	/// references in insertion order.
	/// </summary>
	[Serializable]
	public class RefHashArray
	{
		private readonly HashSet<AlfaReference> hash = new HashSet<AlfaReference>();
		private readonly AlfaRefArray refArray = new AlfaRefArray();

		public RefHashArray()
		{
		}

		/// <summary>
		/// Adjoins every reference of anArray, skipping repeats. A null array gives an empty set.
		/// </summary>
		public RefHashArray(AlfaRefArray anArray)
		{
			UnionOf(anArray);
		}

		public RefHashArray(RefHashArray aHashArray)
		{
			if (aHashArray != null)
			{
				UnionOf(aHashArray.refArray);
			}
		}

		/// <summary>
		/// Number of distinct references held.
		/// </summary>
		public int Count
		{
			get { return refArray.Count; }
		}

		/// <summary>
		/// The references in the order they were added. This is the set's own list: callers that
		/// change it must not expect the hash to follow.
		/// </summary>
		public AlfaRefArray RefArray
		{
			get { return refArray; }
		}

		/// <summary>
		/// Takes aRef out of the set; returns true when it was held.
		/// </summary>
		public bool RemoveReference(AlfaReference aRef)
		{
			if (aRef == null || !hash.Remove(aRef))
			{
				return false;
			}
			refArray.Remove(aRef);
			return true;
		}

		public bool Contains(AlfaReference aRef)
		{
			if (aRef == null)
			{
				return false;
			}
			return hash.Contains(aRef);
		}

		/// <summary>
		/// Adds aRef unless it is null or already held, like AlfaRefArray.Adjoin but with a hash
		/// lookup instead of a scan. Empty references are kept; callers remove them beforehand
		/// where they are not wanted. Returns true when it was added.
		/// </summary>
		public bool Adjoin(AlfaReference aRef)
		{
			if (aRef == null)
			{
				return false;
			}
			if (!hash.Add(aRef))
			{
				return false;
			}
			refArray.Add(aRef);
			return true;
		}

		/// <summary>
		/// Adjoins every reference of anArray; null and already held references are skipped.
		/// </summary>
		public void Adjoin(AlfaRefArray anArray)
		{
			UnionOf(anArray);
		}

		public void Adjoin(RefHashArray aHashArray)
		{
			if (aHashArray != null)
			{
				UnionOf(aHashArray.refArray);
			}
		}

		/// <summary>
		/// Adjoins every reference of anArray to this set.
		/// </summary>
		public void UnionOf(AlfaRefArray anArray)
		{
			if (anArray == null)
			{
				return;
			}
			for (int i = 0; i < anArray.Count; i++)
			{
				Adjoin(anArray[i]);
			}
		}

		/// <summary>
		/// Returns a new set holding the references of this set followed by those of anOther that
		/// are not in it; neither set is changed.
		/// </summary>
		public RefHashArray Union(RefHashArray anOther)
		{
			RefHashArray result = new RefHashArray(this);
			if (anOther != null)
			{
				result.UnionOf(anOther.refArray);
			}
			return result;
		}

		/// <summary>
		/// Returns a new set holding the references of this set that anOther also holds, in this
		/// set's order; neither set is changed. A null anOther gives an empty set.
		/// </summary>
		public RefHashArray Intersection(RefHashArray anOther)
		{
			RefHashArray result = new RefHashArray();
			if (anOther == null)
			{
				return result;
			}
			for (int i = 0; i < refArray.Count; i++)
			{
				AlfaReference aRef = refArray[i];
				if (anOther.Contains(aRef))
				{
					result.Adjoin(aRef);
				}
			}
			return result;
		}

		/// <summary>
		/// True when the two sets hold at least one reference in common; false for a null
		/// anOther.
		/// </summary>
		public bool HasIntersection(RefHashArray anOther)
		{
			if (anOther == null)
			{
				return false;
			}
			// Scans the smaller set and looks each reference up in the larger one.
			RefHashArray small = Count <= anOther.Count ? this : anOther;
			RefHashArray large = ReferenceEquals(small, this) ? anOther : this;
			for (int i = 0; i < small.refArray.Count; i++)
			{
				if (large.Contains(small.refArray[i]))
				{
					return true;
				}
			}
			return false;
		}
	}
}
