/*
 * Typed list of AlfaRelation that supports adding only absent relations, writes and reads a count
 * followed by each relation for both AlfaBuffer and binary streams, and can gather the source or
 * target references of all its relations.
 */
using System;
using System.IO;
using QuanoLix;

namespace AlfaCore
{
	/* ------------------------------ AlfaRelationArray ------------------------------------------
	 *  
	 * Desc: Array of AlfaRelation
	 * Date: 10.02.03
	 * 
	 * ----------------------------------------------------------------------*/
	public class AlfaRelationArray : AlfaObjectArray
	{
		#region Constructors
		public AlfaRelationArray()
		{
		}

		public AlfaRelationArray(int iSize) : base(iSize)
		{ 
		}

		/// <summary>
		/// Shares the relation objects with anArray rather than copying them.
		/// </summary>
		public AlfaRelationArray(AlfaRelationArray anArray)
		{
			for (int i=0; i<anArray.Count; i++)
			{
				Add(anArray[i]);
			}
		}
		#endregion

		#region Index
		public new AlfaRelation this[int index]
		{
			get
			{                
				return (AlfaRelation)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
		#endregion

		#region Methods
		
		public bool Adjoin(AlfaRelation aRel)
		{
			// Uses the base IndexOf and returns true only when the relation was appended.
			if (IndexOf(aRel) == -1)
			{
				Add(aRel);
				return true;
			}
			return false;
		}

		#endregion
		#region Operations

		public void PutIntoBuffer (AlfaBuffer aBuffer)
		{
			// Writes the count as an int, then each relation in order; GetFromBuffer reads the
			// same layout.
			aBuffer.Put(Count);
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
			// Clears first, then reads the count and creates a new AlfaRelation for each entry.
			Clear();
			int num = aBuffer.GetInt();
			for (int i=0; i<num; i++)
			{
				AlfaRelation rel = new AlfaRelation();
				rel.GetFromBuffer(aBuffer);
				Add(rel); 
			}
		}

		public void PutIntoStream (BinaryWriter aWriter)
		{
			aWriter.Write (Count);
			for (int i=0; i<Count; i++)
			{
				this[i].PutIntoStream (aWriter);
			}
		}

		public virtual void GetFromStream (BinaryReader aReader)
		{
			Clear();
			// A zero or negative count leaves the array empty.
			int num = aReader.ReadInt32();
			for (int i=0; i<num; i++)
			{
				AlfaRelation rel = new AlfaRelation();
				rel.GetFromStream (aReader);
				Add(rel); 
			}
		}
		#endregion

		public AlfaRefArray FromReferences()
		{
			// Collects each relation's FromRef through AlfaRefArray.Adjoin, in relation order.
			AlfaRefArray refArray = new AlfaRefArray ();
			for (int i=0; i<Count; i++)
			{
				refArray.Adjoin (this[i].FromRef);
			}
			return refArray;
		}

		public AlfaRefArray ToReferences()
		{
			// Same as FromReferences but over ToRef, which must be set on every relation.
			AlfaRefArray refArray = new AlfaRefArray ();
			for (int i=0; i<Count; i++)
			{
				refArray.Adjoin (this[i].ToRef);
			}
			return refArray;
		}
	}
}
