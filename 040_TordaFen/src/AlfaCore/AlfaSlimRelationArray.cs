/*
 * Typed list of AlfaSlimRelation records with set-like adding and a count-prefixed encoding for
 * packet buffers and binary streams. The read methods clear the list, read the count, size the
 * capacity to it and rebuild each record in order. FromReferences and ToReferences collect the
 * source or target ends into reference arrays through Adjoin.
 */
using System;
using System.IO;
using QuanoLix;
using AlfaCore;

namespace AlfaCore
{
	/// <summary>
	/// Summary description for AlfaSlimRelationArray.
	/// </summary>
	public class AlfaSlimRelationArray : AlfaObjectArray
	{
		public AlfaSlimRelationArray() 
		{
		}

		public AlfaSlimRelationArray(int iSize) : base(iSize)
		{
		}

		public AlfaSlimRelationArray(AlfaRelationArray anArray)
		{
			for (int i = 0; i < anArray.Count; i++)
				this.Add(anArray[i]);
		}

		public new AlfaSlimRelation this[int index] 
		{
			get { return (AlfaSlimRelation)base[index]; }
			set { base[index] = value; }
		}

		public bool Adjoin(AlfaSlimRelation aRel) 
		{
			// Adds only when IndexOf reports the relation is absent; returns true if it was added.
			if (this.IndexOf(aRel) == -1)
			{
				this.Add(aRel);
				return true;
			}

			return false;
		}

		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			// The count is written first, then each record, which is the layout GetFromBuffer
			// expects.
			aBuffer.Put(Count);
			for (int i = 0; i < Count; i++)
				this[i].PutIntoBuffer(aBuffer);
		}

		public virtual void GetFromBuffer(AlfaBuffer aBuffer)
		{
			this.Clear();
			int iCnt = aBuffer.GetInt();
			// The capacity is set from the count read before the records are decoded.
			this.Capacity = iCnt;
			for (int i = 0; i < iCnt; i++)
			{
				AlfaSlimRelation aRel = new AlfaSlimRelation();
				aRel.GetFromBuffer(aBuffer);
				this.Add(aRel);
			}
		}

		public void PutIntoStream(BinaryWriter aWriter)
		{
			// Writes the count as a 32-bit integer, matching ReadInt32 in GetFromStream.
			aWriter.Write(Count);
			for (int i = 0; i < Count; i++)
				this[i].PutIntoStream(aWriter);
		}

		public virtual void GetFromStream(BinaryReader aReader)
		{
			this.Clear();
			int iCnt = aReader.ReadInt32();
			this.Capacity = iCnt;
			for (int i = 0; i < iCnt; i++)
			{
				AlfaSlimRelation aRel = new AlfaSlimRelation();
				aRel.GetFromStream(aReader);
				this.Add(aRel);
			}
		}
        
		/// <summary>
		/// Gathers the source references, added through Adjoin; ToReferences does the same for the
		/// targets.
		/// </summary>
		public AlfaRefArray FromReferences()
		{
			AlfaRefArray aRefs = new AlfaRefArray();
			for (int i = 0; i < Count; i++)
				aRefs.Adjoin(this[i].FromRef);

			return aRefs;
		}

		public AlfaRefArray ToReferences()
		{
			AlfaRefArray aRefs = new AlfaRefArray();
			for (int i = 0; i < Count; i++)
				aRefs.Adjoin(this[i].ToRef);

			return aRefs;
		}
	}
}
