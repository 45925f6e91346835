/*
 * Typed list of AlfaInstRef built on AlfaObjectArray, with overloads that accept references,
 * instances or other arrays and wrap them as AlfaInstRef on the way in. Every lookup is a linear
 * scan through AlfaInstRef.Equals, so membership means the same base reference regardless of flag,
 * instance or user object. IndexOf, Contains, Adjoin and the set operations all build on that. The
 * set operations return new arrays but reuse the item objects, while Set, Add and Adjoin change
 * this array in place. PutIntoBuffer and GetFromBuffer write and read a count followed by each
 * item.
 */
using System;
using System.Collections;
using QuanoLix;
using System.Collections.Generic;
using System.Linq;

namespace AlfaCore
{
	public class AlfaInstRefArray : AlfaObjectArray, IEnumerable<AlfaInstRef>
	{
		
		public AlfaInstRefArray() : base(2)
		{
		}

		public AlfaInstRefArray(int aSize) : base(aSize)
		{ 
		}

		/// <summary>
		/// Copies the item objects by reference, so changing a flag through either array is seen by
		/// the other.
		/// </summary>
		public AlfaInstRefArray(AlfaInstRefArray anArray) : base()
		{
			Capacity = anArray.Count;
			for (int i=0; i<anArray.Count; i++)
			{
				AlfaInstRef aRef = anArray[i];
				Add(aRef);
			}
		}

		/// <summary>
		/// Starts with a single item wrapping anInst.
		/// </summary>
		public AlfaInstRefArray(AlfaInstance anInst) : base()
		{
			Add(new AlfaInstRef(anInst));
		}

		/// <summary>
		/// Each plain reference is wrapped in a new AlfaInstRef with no instance, no user object
		/// and the flag at its default zero value.
		/// </summary>
		public AlfaInstRefArray(AlfaRefArray anArray) : base()
		{
			Capacity = anArray.Count;
			for (int i=0; i<anArray.Count; i++)
			{
				AlfaReference aRef = anArray[i];
				Add(new AlfaInstRef(aRef));
			}
		}

		#region Index

		/// <summary>
		/// Hides the base indexer and casts each stored element to AlfaInstRef.
		/// </summary>
		public new AlfaInstRef this[int index]
		{
			get
			{                
				return (AlfaInstRef)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// anArray must be a different array: Clear runs first, so Set(this) would leave nothing to
		/// copy and end up empty.
		/// </summary>
		public void Set (AlfaInstRefArray anArray)
		{
			Clear();
			Capacity = anArray.Count;
			for (int i=0; i<anArray.Count; i++)
			{
				Add(anArray[i]);
			}
		}

		/// <summary>
		/// Rebuilds the contents with new wrappers, so any earlier flags, instances and user
		/// objects are discarded.
		/// </summary>
		public void Set (AlfaRefArray anArray)
		{
			Clear();
			Capacity = anArray.Count;
			for (int i=0; i<anArray.Count; i++)
			{
				Add(new AlfaInstRef(anArray[i]));
			}
		}

		public void Set (AlfaInstArray anArray)
		{
			Clear();
			Capacity = anArray.Count;
			for (int i=0; i<anArray.Count; i++)
			{
				Add(new AlfaInstRef(anArray[i]));
			}
		}

		/*-------------------------------- Add ---------------------------------
		 * 
		 * Desc: Add Inst Ref (2)
		 * Date: 11.03
		 * 
		 * ----------------------------------------------------------------------*/
		public int Add (AlfaInstRef iRef)
		{
			return base.Add (iRef);
		}

		/*-------------------------------- Add ---------------------------------
		 * 
		 * Desc: Add Ref (3)
		 * Date: 05.03
		 * 
		 * ----------------------------------------------------------------------*/
		public int Add (AlfaReference aRef)
		{
			return base.Add (new AlfaInstRef(aRef));
		}

		/*-------------------------------- Add ---------------------------------
		 * 
		 * Desc: Add Instance (4)
		 * Date: 11.03
		 * 
		 * ----------------------------------------------------------------------*/
		public int Add (AlfaInstance anInst)
		{
			return base.Add (new AlfaInstRef(anInst));
		}

		/*-------------------------------- Add ---------------------------------
		 * 
		 * Desc: Add (5)
		 * Date: 05.04
		 * 
		 * ----------------------------------------------------------------------*/
		public void Add (IEnumerable<AlfaReference> anArray)
		{
			// Accepts any sequence of references, including LINQ results. Each one is wrapped and
			// appended with no duplicate check.
			foreach (AlfaReference aRef in anArray) {
				Add (new AlfaInstRef(aRef));
			}
		}

		/*-------------------------------- Add ---------------------------------
		 * 
		 * Desc: Add (6)
		 * Date: 05.04
		 * 
		 * ----------------------------------------------------------------------*/
		public void Add (AlfaInstRefArray anArray)
		{
			// Appends the same item objects, duplicates included; Adjoin is the variant that skips
			// items already present.
			for (int i=0; i<anArray.Count; i++)
			{
				Add(anArray[i]);
			}
		}

		/*------------------------------- Insert -------------------------------
		 * 
		 * Desc: Insert in to specified position of the list
		 * Date: 05.09.03
		 * 
		 * ----------------------------------------------------------------------*/
		public void Insert(int loc, AlfaInstRef iRef)
		{
			base.Insert(loc, iRef);
		}

		/*----------------------------- Insert -------------------------------
		 * 
		 * Desc: Insert (2)
		 * Date: 11.2003
		 * 
		 * ----------------------------------------------------------------------*/
		public void Insert(int loc, AlfaReference aRef)
		{
			base.Insert(loc, new AlfaInstRef(aRef));
		}

		/*-------------------------------- Insert -------------------------------
		 * 
		 * Desc: Insert instance
		 * Date: 05.09.03
		 * 
		 * ----------------------------------------------------------------------*/
		public void Insert (int loc, AlfaInstance anInst)
		{
			base.Insert(loc, new AlfaInstRef(anInst));
		}

		/*-------------------------------- Remove -------------------------------
		 * 
		 * Desc: Remove by reference
		 * Date: 11.03
		 * 
		 * ----------------------------------------------------------------------*/
		public void Remove (AlfaReference aRef)
		{
			// Only the first match is removed, so later equal items remain.
			int pos = IndexOf (aRef);
			if (pos > -1)
				RemoveAt(pos);
		}

		/*-------------------------------- Remove -------------------------------
		 * 
		 * Desc: Remove by Inst Ref (2)
		 * Date: 11.03
		 * 
		 * ----------------------------------------------------------------------*/
		public void Remove (AlfaInstRef iRef)
		{
			// The cast selects the reference-based IndexOf, so matching is by base reference, not
			// by object identity.
			int pos = IndexOf ((AlfaReference)iRef);
			if (pos > -1)
				RemoveAt(pos);
		}

		public void Remove (AlfaInstance anInst)
		{
			Remove(anInst.Reference);
		}

        /*-------------------------------- IndexOf ---------------------------------
         * 
         * Desc: returns the index of the element identified by Reference
         * Date: 09.2003
         * 
         * --------------------------------------------------------------------------*/
        public int IndexOf(AlfaReference aRef)
        {
            // Each comparison goes through AlfaInstRef.Equals, which accepts an AlfaInstRef or a
            // plain AlfaReference argument. The scan returns -1 when nothing matches, including on
            // an empty array.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Equals(aRef))
                    return i;
            }
            return -1;
        }

	    public int IndexOf(AlfaInstance anInst)
		{
			return IndexOf (anInst.Reference);
		}

		/*-------------------------------- Find ---------------------------------
		 * 
		 * Desc: returns instance reference corresponding to the parameter
		 * Date: 05.07.03
		 * 
		 * ----------------------------------------------------------------------*/
		public AlfaInstRef Find(AlfaReference aRef)
		{
			for (int i=0; i<Count; i++)
			{
				// Returns the stored item rather than aRef, so the caller gets this array's flag,
				// instance and user object.
				if (this[i].Equals(aRef))
					return this[i];
			}
			return null;
		}

		/*-------------------------------- Find ---------------------------------
		 * 
		 * Desc: Find by instance
		 * Date: 05.09.03
		 * 
		 * ----------------------------------------------------------------------*/
		public AlfaInstRef Find(AlfaInstance anInst)
		{
			int index = IndexOf(anInst.Reference);
			if (index >= 0) 
				return this[index]; 
			else
				return null;
		}

		/*-------------------------------- Find ---------------------------------
		 * 
		 * Desc: Find by instanceId
		 * Date: 05.09.03
		 * 
		 * ----------------------------------------------------------------------*/
		public AlfaInstRef Find (int instanceId)
		{
			for (int i=0; i<Count; i++)
			{
				// Compares only the InstanceId property rather than full reference equality. The
				// first item with that id wins.
				if (this[i].InstanceId == instanceId)
					return this[i];
			}
			return null;
		}

		/*-------------------------------- Contains ---------------------------------
		 * 
		 * Date: 09.2003
		 * 
		 * ----------------------------------------------------------------------*/
		public bool Contains(AlfaReference aRef)
		{
			if (IndexOf(aRef) > -1)
				return true;
			else
				return false;
		}

		/*-------------------------------- Contains ---------------------------------
		 * 
		 * Date: 09.2003
		 * 
		 * ----------------------------------------------------------------------*/
		public bool Contains(AlfaInstance anInst)
		{
			return Contains(anInst.Reference);
		}

		/*-------------------------------- Adjoin ---------------------------------
		 * 
		 * Desc: Adds instance Reference if it's not exist
		 * Date: 09.2003
		 * 
		 * ----------------------------------------------------------------------*/
		public bool Adjoin(AlfaReference aRef)
		{
			// Returns false and leaves the array unchanged when an equal reference is present.
			// Otherwise it appends a new wrapper and returns true.
			if (Contains(aRef)) return false;
			base.Add(new AlfaInstRef(aRef));
			return true;
		}

		public bool Adjoin(AlfaInstRef iRef)
		{
			// Stores iRef itself, not a copy.
			if (Contains(iRef)) return false;
			base.Add (iRef);
			return true;
		}

		public bool Adjoin(AlfaInstance anInst)
		{
			if (Contains(anInst)) return false;
			base.Add (new AlfaInstRef(anInst));
			return true;
		}

		/*----------------------------------- Adjoin -------------------------------
		 * 
		 * Desc: Adjoin for array of references
		 * Date: 11.03
		 * 
		 * ----------------------------------------------------------------------*/
		public void Adjoin(AlfaRefArray anArray)
		{
			for (int i=0; i<anArray.Count; i++)
			{
				// Each plain reference is wrapped first, so the AlfaInstRef overload performs the
				// duplicate check.
				Adjoin(new AlfaInstRef(anArray[i]));
			}
		}

		public void Adjoin(AlfaInstRefArray anArray)
		{
			for (int i=0; i<anArray.Count; i++)
			{
				Adjoin(anArray[i]);
			}
		}

		public void Adjoin(AlfaInstArray anArray)
		{
			for (int i=0; i<anArray.Count; i++)
			{
				Adjoin(anArray[i]);
			}
		}

		/*-------------------------------- Union ---------------------------------
		 * 
		 * Desc: Union; this and array are inclusive
		 * Date: 09.2003
		 * 
		 * ----------------------------------------------------------------------*/
		public AlfaInstRefArray Union(AlfaInstRefArray array)
		{
			// Quadratic scan: every candidate is checked against the result built so far, so
			// repeats within either input are dropped too and the first occurrence keeps its flag.
			// For example, this {A, B, A} and array {B, C} give {A, B, C}, with B taken from this.
			AlfaInstRefArray arr = new AlfaInstRefArray();
			for (int i=0; i<this.Count; i++)
			{
				if (arr.IndexOf(this[i]) == -1)
					arr.Add(this[i]);
			}
			for (int i=0; i<array.Count; i++)
			{
				if (arr.IndexOf(array[i]) == -1)
					arr.Add(array[i]);
			}
			return arr;
		}

		/*-------------------------------- Intersection ---------------------------------
		 * 
		 * Desc: Intersection; items present in both this and array
		 * Date: 09.2003
		 * 
		 * ----------------------------------------------------------------------*/
		public AlfaInstRefArray Intersection(AlfaInstRefArray array)
		{
			AlfaInstRefArray arr = new AlfaInstRefArray();
			for (int i=0; i<this.Count; i++)
			{
				// Keeps the order of this array and lists each item once. For example, this {A, A,
				// B} with array {A} gives {A}.
				if (array.IndexOf(this[i]) != -1 && arr.IndexOf(this[i]) == -1)
					arr.Add(this[i]);
			}
			return arr;
		}

		/*-------------------------------- Difference ---------------------------------
		 * 
		 * Desc: Difference of two arrays
		 * Date: 09.2003
		 * 
		 * ----------------------------------------------------------------------*/
		public AlfaInstRefArray Difference(AlfaInstRefArray array)
		{
			AlfaInstRefArray arr = new AlfaInstRefArray();
			for (int i=0; i<this.Count; i++)
			{
				// Same loop as Intersection with the membership test inverted. For example, this
				// {A, B, B, C} minus {A} gives {B, C}.
				if (array.Contains(this[i]) == false && arr.Contains(this[i]) == false)
				{
					arr.Add(this[i]);
				}
			}
			return arr;
		}

		/*-------------------------------- GetFlagInstances ------------------------------
		 * 
		 * Desc: Returns instances that meets condition and the number of inst retrived
		 * Date: 05.09
		 * 
		 * --------------------------------------------------------------------------*/
		public long GetFlagInstances(AlfaInstRefArray array, IRFlag aFlag)
		{
			// Appends to the caller's array without clearing it, so the return value counts only
			// this call's matches. An item matches when it shares any bit with aFlag. For example,
			// an item flagged New plus another bit matches an aFlag of New.
			long count = 0;
			for (int i=0; i<Count; i++)
			{
				if ((this[i].Flag & aFlag) != 0)
				{
					array.Add(this[i]);
					count++;
				}
			}
			return count;
		}

		/*-------------------------------- CopyContents ------------------------------
		 * 
		 * Desc: Copy instance, flag and user object into matching items of targetArray
		 * Date: 10.01.03
		 * 
		 * ----------------------------------------------------------------------*/
		public void CopyContents(AlfaInstRefArray targetArray)
		{
			// Nested scan over both arrays, n times m comparisons. If this array holds two equal
			// refs, the later one's values end up in the target. Target items with no match are
			// left untouched.
			for (int i=0; i<Count; i++)
			{
				for (int j=0; j<targetArray.Count; j++)
				{
					if (this[i].Equals(targetArray[j]))
					{
						targetArray[j].Instance = this[i].Instance;
						targetArray[j].Flag = this[i].Flag;
						targetArray[j].UserObject = this[i].UserObject;
					}
				}
			}
		}

		public void GetReferences (AlfaRefArray targetArray)
		{
			// Appends a new AlfaReference built from each item, in order, without any duplicate
			// check.
			for (int i=0; i<Count; i++)
				targetArray.Add (new AlfaReference(this[i]));
		}

		/*-------------------------------- RemoveDuplications ------------------------------
		 * 
		 * Desc: Remove duplications
		 * Date: 05.09
		 * 
		 * --------------------------------------------------------------------------*/
		public bool RemoveDuplications()
		{
			bool bSomeDuplications = false;
			// Works on a separate array: tmpArray collects first occurrences, then Set replaces
			// this array's contents with it. Using a separate array keeps Set from clearing its
			// own source.
			AlfaInstRefArray tmpArray = new AlfaInstRefArray(Count);
			for (int i=0; i<Count; i++)
			{
				// IndexOf on tmpArray makes this quadratic; RemoveDuplicates reaches the same
				// result through a hash set.
				if (tmpArray.IndexOf(this[i]) == -1)
				{
					tmpArray.Add(this[i]);
				}
				else
					bSomeDuplications = true;
			}
			Set(tmpArray);
			// True when at least one item was dropped. For example, {A, B, A} becomes {A, B} and
			// the method returns true.
			return bSomeDuplications;
		}

		public bool RemoveDuplicates ()
		{
			bool bSomeDuplications = false;
			// The comparer delegates to AlfaInstRef.Equals and GetHashCode, so it uses the same
			// reference equality as RemoveDuplications and keeps first occurrences in order.
			HashSet<AlfaInstRef> ht = new HashSet<AlfaInstRef>(new AlfaInstRefEqualityComparer());
			AlfaInstRefArray tmpArray = new AlfaInstRefArray(Count);
			for (int i=0; i<Count; i++)
			{
				// HashSet.Add returns false for an item already seen, which marks a duplicate.
				if (ht.Add(this[i]) == true) {
					tmpArray.Add(this[i]);
				}
				else
					bSomeDuplications = true;
			}
			Set(tmpArray);
			return bSomeDuplications;
		}

		public void RemoveNullInstances ()
		{
			// Walks backwards so that RemoveAt never shifts items that have not been checked yet.
			for (int i=Count-1; i>=0; i--)
			{
				if (this[i].Instance == null)
					RemoveAt (i);
			}
		}
		#endregion

		#region Operations
		
		public void PutIntoBuffer (AlfaBuffer aBuffer)
		{
			// Layout is an int count followed by each item's own data. GetFromBuffer reads it back
			// in the same order.
			aBuffer.Put(Count);
			for (int i=0; i<Count; i++)
			{
				this[i].PutIntoBuffer (aBuffer);
			}
		}

		/*----------------------------------- GetFromBuffer -------------------------------------
		 * 
		 * Desc: Populate object from buffer
		 * Date: 11.2003
		 * 
		 * ------------------------------------------------------------------------*/
		public virtual void GetFromBuffer (AlfaBuffer aBuffer)
		{
			// Clears first, so the result holds only what the buffer contained. Each item comes
			// back with its reference and flag, but with a null Instance and UserObject.
			Clear();
			int num = aBuffer.GetInt();
			for (int i=0; i<num; i++)
			{
				AlfaInstRef iRef = new AlfaInstRef();
				iRef.GetFromBuffer(aBuffer);
				Add(iRef);
			}
		}

		#endregion

		public override string ToString ()
		{
			// Joins the items' strings with single spaces; an empty array gives an empty string.
			string str = "";
			for (int i=0; i<Count; i++)
			{
				if (i > 0) str = str + " " + this[i].ToString();
				else str += this[i].ToString();
			}
			return str;
		}

		/// <summary>
		/// Lets the array be used as IEnumerable&lt;AlfaInstRef&gt;, for example with LINQ,
		/// yielding items in index order.
		/// </summary>
		IEnumerator<AlfaInstRef> IEnumerable<AlfaInstRef>.GetEnumerator ()
		{
			foreach (AlfaInstRef res in this) {
				yield return res;
			}
		}
	}

	public class AlfaInstRefEqualityComparer : IEqualityComparer<AlfaInstRef>
	{
		public bool Equals(AlfaInstRef x, AlfaInstRef y)
		{
			// Two nulls compare as unequal here, and a null passed to GetHashCode throws
			// NullReferenceException, so a set using this comparer must not receive null items.
			return x != null && y != null && x.Equals(y);
		}
		
		public int GetHashCode(AlfaInstRef obj)
		{
			return obj.GetHashCode();
		}
	}
}
