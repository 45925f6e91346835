/*
 * Typed list of AlfaRefImage items, each pairing a reference with an image string. It can be built
 * from plain references, instance refs, instances, or parallel reference and string arrays. Lookup
 * is a linear scan, either by image text or by AlfaRefImage.Equals, and Adjoin, the set operations
 * and RemoveDuplications all rely on it. Class-id filters either remove items in place or copy the
 * selected ones into a new array. The same layout, an int count followed by each item, is used for
 * both AlfaBuffer and the binary reader and writer, and each read method clears the array first.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
    /* --------------------------------- AlfaRefImageArray -----------------------------------
	 * 
	 * Desc: Has an array of AlfaRefImage
	 * Date: 10.02.03
	 * 
	 * ----------------------------------------------------------------------------------------*/

    public class AlfaRefImageArray : AlfaObjectArray, IEnumerable<AlfaRefImage> {
		public AlfaRefImageArray() : base()
		{
		}

		#region Constructors

		public AlfaRefImageArray(int aSize) : base(aSize)
		{ 
		}

		/*--------------------------------- AlfaRefImageArray ---------------------------------
		 * 
		 * Desc: Create based aRefArray
		 * Date: 05.03
		 * 
		 * ------------------------------------------------------------------------*/
		public AlfaRefImageArray(AlfaRefImageArray anArray) : base(anArray.Count)
		{
			// The same AlfaRefImage objects are shared with anArray, not copied.
			for (int i=0; i<anArray.Count; i++)
			{
				Add(anArray[i]);
			}
		}

		public AlfaRefImageArray(IList<AlfaRefImage> anArray) : base(anArray.Count)
		{
			for (int i=0; i<anArray.Count; i++) {
				Add(anArray[i]);
			}
		}

		public AlfaRefImageArray(AlfaRefArray anArray) : base(anArray.Count)
		{
			for (int i=0; i<anArray.Count; i++)
			{
				Add(new AlfaRefImage(anArray[i]));
			}
		}

		public AlfaRefImageArray(AlfaInstRefArray anArray) : base(anArray.Count)
		{
			for (int i=0; i<anArray.Count; i++)
			{
				Add(new AlfaRefImage(anArray[i]));
			}
		}

		public AlfaRefImageArray (AlfaRefArray refArray, AlfaStrArray strArray) : base(refArray.Count)
		{
			for (int i=0; i<refArray.Count; i++)
			{
				// Pairs items by position, so strArray must have at least refArray.Count entries;
				// any extra strings are ignored.
				Add(new AlfaRefImage(refArray[i], strArray[i]));
			}
		}
		#endregion

		#region Index

		public new AlfaRefImage this[int index]
		{
			get
			{                
				return (AlfaRefImage)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
		#endregion

		#region Methods

		/*-------------------------------- IndexOf ---------------------------------
		 * 
		 * Desc: returns the index of the element identified by image
		 * Date: 09.2003
		 * 
		 * --------------------------------------------------------------------------*/
		public int IndexOf(string aStr)
		{
			for (int i=0; i<Count; i++)
			{
				// String == is an ordinal, case-sensitive text comparison, so "abc" does not match
				// "ABC".
				if (this[i].Image == aStr)
					return i;
			}
			return -1;
		}

		/*-------------------------------- IndexOf ---------------------------------
		 * 
		 * Desc: reuturns the index of the element id
		 * Date: 09.03
		 * 
		 * --------------------------------------------------------------------------*/
		public int IndexOf(AlfaRefImage aRef)
		{
			for (int i=0; i<Count; i++)
			{
				if (this[i].Equals(aRef))
					return i;
			}
			return -1;
		}

		/*-------------------------------- IndexOf ---------------------------------
		 * 
		 * Date: 09.03
		 * 
		 * --------------------------------------------------------------------------*/
		public int IndexOf(AlfaReference aRef)
		{
			for (int i=0; i<Count; i++)
			{
				if (this[i].Equals(aRef))
					return i;
			}
			return -1;
		}

		/*-------------------------------- Set ---------------------------------
		 * 
		 * Desc: Set (1.2)
		 * Date: 05.03
		 * 
		 * ----------------------------------------------------------------------*/
		public void Set (object anObj)
		{
			// Clears, then dispatches on the runtime type. The checks are not exclusive, so a
			// later matching branch replaces an earlier result. An object of any other type, or
			// null, leaves the array empty.
			Clear();
			if (anObj is AlfaRefImageArray)
				Set((AlfaRefImageArray)anObj);
			if (anObj is AlfaRefArray)
				Set((AlfaRefArray)anObj);
			if (anObj is AlfaInstRefArray)
				Set((AlfaInstRefArray)anObj);
			if (anObj is AlfaInstArray)
				Set((AlfaInstArray)anObj);
		}

		/*-------------------------------- Set ---------------------------------
		 * 
		 * Desc: Set (2.2)
		 * Date: 05.03
		 * 
		 * ----------------------------------------------------------------------*/
		public void Set (AlfaRefImageArray anArray)
		{
			// anArray must not be this array: Clear runs first, which would leave nothing to copy.
			Clear();
			Capacity = anArray.Count;
			for (int i=0; i<anArray.Count; i++)
			{
				Add(anArray[i]);
			}
		}

		public void Set (AlfaRefArray anArray)
		{
			Clear();
			Capacity = anArray.Count;
			for (int i=0; i<anArray.Count; i++)
			{
				Add(new AlfaRefImage(anArray[i]));
			}
		}

		public void Set (AlfaInstRefArray anArray)
		{
			Clear();
			Capacity = anArray.Count;
			for (int i=0; i<anArray.Count; i++)
			{
				Add(new AlfaRefImage(anArray[i]));
			}
		}

		public void Set (AlfaInstArray anArray)
		{
			Clear();
			Capacity = anArray.Count;
			for (int i=0; i<anArray.Count; i++)
			{
				Add(new AlfaRefImage(anArray[i].Reference));
			}
		}

		public int Add (string aStr)
		{
			return base.Add (new AlfaRefImage(aStr));
		}

		/*-------------------------------- Add ---------------------------------
		 * 
		 * Desc: Add Ref (2)
		 * Date: 09.2003
		 * 
		 * ----------------------------------------------------------------------*/
		public int Add (AlfaRefImage aRef)
		{
			return base.Add (aRef);
		}

		public int Add(AlfaReference aRef)
		{
			return base.Add(new AlfaRefImage(aRef));
		}

		public int Add(AlfaRefImageArray anArray)
		{
			// Returns the position of the last item added, or 0 when anArray is empty.
			int pos = 0;
			for (int i=0; i<anArray.Count; i++)
			{
				pos = Add (anArray[i]);
			}
			return pos;
		}

		/*------------------------------- Insert -------------------------------
		 * 
		 * Desc: Insert in to specified position of the list
		 * Date: 23.09.03
		 * 
		 * ----------------------------------------------------------------------*/
		public void Insert(int loc, AlfaRefImage aRef)
		{
			base.Insert(loc, aRef);
		}

		/*-------------------------------- Adjoin ---------------------------------
		 * 
		 * Desc: Adds ref if it does not exist
		 * Date: 09.2003
		 * 
		 * ----------------------------------------------------------------------*/
		public void Adjoin(string aStr)
		{
			// Matches by image text only, so a new item is added only when no entry has the same
			// string.
			if (IndexOf(aStr) == -1)
			{
				Add(new AlfaRefImage(aStr));
			}
		}

		/*-------------------------------- Adjoin ---------------------------------
		 * 
		 * Desc: Adjoin (2)
		 * Date: 05.03
		 * 
		 * ----------------------------------------------------------------------*/
		public void Adjoin (AlfaRefImage aRef)
		{
			// The duplicate test here uses AlfaRefImage.Equals rather than the image string.
			if (IndexOf(aRef) == -1)
			{
				Add(aRef);
			}
		}

		public void Adjoin(AlfaReference aRef)
		{
			if (IndexOf(aRef) == -1)
			{
				Add(new AlfaRefImage(aRef));
			}
		}

		/*-------------------------------- Adjoin ---------------------------------
		 * 
		 * Desc: Adjoin (2)
		 * Date: 09.2003
		 * 
		 * ----------------------------------------------------------------------*/
		public void Adjoin(AlfaRefImageArray anArray)
		{
			for(int i=0;  i<anArray.Count; i++)
			{
				Adjoin(anArray[i]); 
			}
		}

		/*-------------------------------- Adjoin ---------------------------------
		 * 
		 * Desc: Adjoin (3)
		 * Date: 09.2003
		 * 
		 * ----------------------------------------------------------------------*/
		public void Adjoin(AlfaRefArray anArray)
		{
			for(int i=0;  i<anArray.Count; i++)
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
		public AlfaRefImageArray Union(AlfaRefImageArray array)
		{
			// Quadratic scan. Repeats within either input are dropped and the first occurrence
			// wins, so {A, B, A} union {B, C} gives {A, B, C}.
			AlfaRefImageArray arr = new AlfaRefImageArray();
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
		public AlfaRefImageArray Intersection(AlfaRefImageArray array)
		{
			AlfaRefImageArray arr = new AlfaRefImageArray();
			for (int i=0; i<this.Count; i++)
			{
				// Keeps this array's order and items, each listed once.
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
		public AlfaRefImageArray Difference(AlfaRefImageArray array)
		{
			AlfaRefImageArray arr = new AlfaRefImageArray();
			for (int i=0; i<this.Count; i++)
			{
				// Items of this array that are not found in array, each kept once, in this array's
				// order.
				if (array.IndexOf(this[i]) == -1 && arr.IndexOf(this[i]) == -1)
				{
					arr.Add(this[i]);
				}
			}
			return arr;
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
			// Collects first occurrences into tmpArray, then Set copies them back. Returns true
			// when anything was dropped.
			AlfaRefImageArray tmpArray = new AlfaRefImageArray(Count);
			for (int i=0; i<Count; i++)
			{
				if (tmpArray.IndexOf(this[i]) == -1)
				{
					tmpArray.Add(this[i]);
				}
				else
					bSomeDuplications = true;
			}
			Set(tmpArray);
			return bSomeDuplications;
		}

		public void SortByImage ()
		{
			AlfaRefImageComparer comparer = new AlfaRefImageComparer();
			// The order is whatever AlfaRefImageComparer defines, and the sort changes this array
			// in place.
			Sort (comparer);
		}

		public AlfaRefArray GetReferences()
		{
			// Returns a new AlfaRefArray holding each item's Reference, in order and with repeats
			// kept.
			AlfaRefArray refArray = new AlfaRefArray(this.Count);
			for (int i=0; i<Count; i++)
			{
				refArray.Add(this[i].Reference);
			}
			return refArray;
		}
		#endregion

		#region Operations

		public void PutIntoBuffer (AlfaBuffer aBuffer)
		{
			// Writes the count first as an int, then each item; GetFromBuffer must read them in
			// the same order.
			aBuffer.Put (Count);
			for (int i=0; i<Count; i++)
			{
				this[i].PutIntoBuffer(aBuffer);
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
			// Clears first so the array holds exactly the items read back.
			Clear();
			int num = aBuffer.GetInt();
			for (int i=0; i<num; i++)
			{
				AlfaRefImage refImg = new AlfaRefImage();
				refImg.GetFromBuffer(aBuffer);
				Add(refImg); 
			}
		}

		#endregion
		public void RemoveIfClass (int aClassId, bool bIfEqual)
		{
			// Walks backwards so RemoveAt does not skip items. When bIfEqual is true, the items of
			// class aClassId are removed. When it is false, every other class is removed, so
			// aClassId 5 with false keeps only class 5 items.
			for (int i=Count-1; i >=0; i--)
			{
				if (bIfEqual) {
					if (this[i].ClassId == aClassId)
						RemoveAt (i);
				}
				else {
					if (this[i].ClassId != aClassId)
						RemoveAt (i);
				}
			}
		}

		/// <summary>
		/// Opposite sense to RemoveIfClass: when bIfEqual is true, the items of class aClassId are
		/// copied into a new array, and this array is left unchanged.
		/// </summary>
		public AlfaRefImageArray GetArrayIfClass (int aClassId, bool bIfEqual)
		{
			AlfaRefImageArray tmp = new AlfaRefImageArray ();
			for (int i=0; i<Count; i++)
			{
				if (bIfEqual) {
					if (this[i].ClassId == aClassId)
						tmp.Add (this[i]);
				}
				else {
					if (this[i].ClassId != aClassId)
						tmp.Add (this[i]);
				}
			}
			return tmp;
		}

		public override string ToString()
		{
			// Items are joined by single spaces; an empty array gives an empty string.
			string str = "";
			for (int i=0; i<Count; i++)
			{
				if (i > 0) str = str + " " + this[i].ToString();
				else str += this[i].ToString();
			}
			return str;
		}
		
		public Dictionary<AlfaReference,AlfaRefImage> ToRefDictionary () 
		{
			// Keyed by each item's Reference with the item as the value, and sized to Count. Add
			// runs only when TryGetValue finds no entry for the item.
			Dictionary<AlfaReference,AlfaRefImage> ht = new Dictionary<AlfaReference,AlfaRefImage>(Count);
			foreach (AlfaRefImage iRef in this) {
				if (ht.TryGetValue (iRef, out _) == false)
					ht.Add(iRef.Reference, iRef);
			}
			return ht;
		}

		public virtual void GetFromStream(BinaryReader aReader)
		{
			Clear();
			// Reads an Int32 count and then that many items, mirroring PutIntoStream; a zero or
			// negative count reads nothing.
			int num = aReader.ReadInt32();
			for (int i=0; i<num; i++)
			{
				AlfaRefImage refImg = new AlfaRefImage();
				refImg.GetFromStream (aReader);
				Add(refImg); 
			}
		}

		public void PutIntoStream (BinaryWriter aWriter)
		{
			// BinaryWriter writes the count as a 4-byte little-endian Int32.
			aWriter.Write (Count);
			for (int i=0; i<Count; i++)
			{
				this[i].PutIntoStream (aWriter);
			}
		}
		/// <summary>
		/// Exposes the items as IEnumerable&lt;AlfaRefImage&gt;, yielding them in index order.
		/// </summary>
		IEnumerator<AlfaRefImage> IEnumerable<AlfaRefImage>.GetEnumerator ()
		{
			foreach (AlfaRefImage res in this) {
				yield return res;
			}
		}
	}
}
