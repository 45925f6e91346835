/*
 * Describes one directed link from one reference to another through a property id, with an
 * integrity flag and a byte flag carried alongside. Equality compares the property id and both
 * references. The hash comes from the ToString form, which is built from the same three parts, so
 * the integrity and byte flags are ignored by both. Both serializers write fromRef, toRef, propId,
 * flag and integrity in that order, and the readers expect that order. Several constructors leave
 * toRef null, so it must be set before Equals, ToString, GetHashCode, IsPersistent or a write is
 * called.
 */
using System;
using QuanoLix;

namespace AlfaCore
{
	/* ------------------------------ AlfaRelation ------------------------------------------
	 * 
	 * Desc: Has relation for repository  
	 * Date: 10.02.03
	 * ----------------------------------------------------------------------*/
	public class AlfaRelation  
	{
		/// <summary>
		/// this reference
		/// </summary>
		private AlfaReference fromRef;
		/// <summary>
		/// reference to relation
		/// </summary>
		private AlfaReference toRef;
		/// <summary>
		/// property id
		/// </summary>
		private int propId; 
		/// <summary>
		/// true if strong relation
		/// </summary>
		private bool bIntegrity; 
		/// <summary>
		/// flag for reference - 0 - default
		/// </summary>
		private byte flag; 

		#region Constructors

		/*------------------------------ Constructor --------------------------------
		 * 
		 * Desc: No param constructor
		 * Date: 07.03
		 * ---------------------------------------------------------------------*/
		public AlfaRelation()
		{
			;
		}

		/*------------------------------ Constructor --------------------------------
		 * 
		 * Desc: Constructor with all params
		 * Date: 08.03
		 * ---------------------------------------------------------------------*/
		public AlfaRelation(AlfaReference aFromRef, int aPropId, AlfaReference aToRef)
		{
			// In this overload propId is the middle argument; the overload that takes two
			// references followed by an int takes it last.
			fromRef = aFromRef;
			propId = aPropId;
			toRef = aToRef;
		}

		/*------------------------------ Constructor --------------------------------
		 * 
		 * Desc: Constructor with from and propId params
		 * Date: 08.03
		 * ---------------------------------------------------------------------*/
		public AlfaRelation(AlfaReference aFromRef, int aPropId)
		{
			// toRef stays null here, as it does in the other two-argument constructors and the
			// one-argument constructor.
			fromRef = aFromRef;
			propId = aPropId;
			bIntegrity = false;
			flag = 0;
		}

		public AlfaRelation (AlfaInstance fromInst, int aPropId)
		{
			// fromInst must not be null. Only its Reference is kept, not the instance itself.
			fromRef = fromInst.Reference;
			propId = aPropId;
			bIntegrity = false;
			flag = 0;
		}

		public AlfaRelation (AlfaInstance fromInst, AlfaInstance toInst, int aPropId)
		{
			fromRef = fromInst.Reference;
			toRef = toInst.Reference;
			propId = aPropId;
			bIntegrity = false;
			flag = 0;
		}

		public AlfaRelation (AlfaReference aFromRef, AlfaReference aToRef, int aPropId)
		{
			fromRef = aFromRef;
			toRef = aToRef;
			propId = aPropId;
			bIntegrity = false;
			flag = 0;
		}

		/*----------------------------- Constructor ---------------------------------
		 * 
		 * Desc: Constructor with from param
		 * Date: 01.04
		 * -------------------------------------------------------------------------*/
		public AlfaRelation (AlfaReference aFromRef)
		{
			fromRef = aFromRef;
		}

		/*------------------------------ Constructor --------------------------------
		 * 
		 * Desc: Copy Constructor
		 * Date: 01.04
		 * ---------------------------------------------------------------------*/
		public AlfaRelation (AlfaRelation aRel)
		{
			Set(aRel);
		}
		#endregion
		public AlfaRelation Set (AlfaRelation srcRel)
		{
			// Field-by-field copy in which fromRef and toRef are shared with srcRel, so changing
			// one of those references through either relation is seen by both. Returns this so
			// that calls can be chained.
			fromRef = srcRel.fromRef;
			toRef = srcRel.toRef;
			propId = srcRel.propId;
			bIntegrity = srcRel.bIntegrity;
			flag = srcRel.flag;
			return this;
		}

		#region Object Overrides
		/*------------------- Object Overridings ---------------------------------
		 * 
		 * Desc: Compares with object
		 * Date: 08.03
		 * 
		 * -------------------------------------------------------------------------*/
		public override bool Equals(object anObj)
		{
			// The cast throws InvalidCastException when the argument is not a relation. Only
			// propId and the two references are compared, so relations that differ only in
			// bIntegrity or flag are equal.
			AlfaRelation relation = (AlfaRelation) anObj;
			if (this.propId == relation.propId &&
				this.fromRef.Equals(relation.fromRef) &&
				this.toRef.Equals(relation.toRef))
				return true;
			else
				return false;
		}

		/*------------------------------- ToString ---------------------------------
		 * 
		 * Desc: Returns string representation of the relation
		 * Date: 08.03
		 * 
		 * ----------------------------------------------------------------------*/
		public override string ToString()
		{
			// The form is from, then property id, then to, each separated by >. With property 12,
			// for example, the middle of the text is >12>.
			return fromRef.ToRefString() + ">" + propId.ToString() + ">" + toRef.ToRefString();
		}

		public override int GetHashCode ()
		{
			// Hashes the ToString text, which is built from the same three parts that Equals uses.
			return (ToString()).GetHashCode();
		}
		#endregion

		#region Accessors
		/*------------------------------ Properties ----------------------------------
		 * 
		 * Desc: Property accessors
		 * Date: 08.03
		 * 
		 * ----------------------------------------------------------------------*/
		public AlfaReference FromRef
		{
			get
			{
				return fromRef;
			}
			set
			{
				fromRef = value;
			}
		}

		public AlfaReference ToRef { 
			get  {
				return  toRef;
			}
			set {
				toRef = value;
			}
		}

		public int PropId
		{
			get
			{
				return propId;
			}
			set
			{
				propId = value;
			}
		}

		public bool IsIntegrity
		{
			get
			{
				return bIntegrity;
			}
			set
			{
				bIntegrity = value;
			}
		}

		public byte Flag
		{
			get
			{
				return flag;
			}
			set
			{
				flag = value;
			}
		}

		/*--------------------------------- IsPersistent -------------------------------
		 * 
		 * Desc: Returns true if the relation is persistent
		 * Date: 10.02
		 * 
		 * --------------------------------------------------------------------------*/
		public bool IsPersistent()
		{
			// Only a negative toRef id combined with a positive fromRef id counts as not
			// persistent. From 7 to -3 gives false, while from 0 to -3 or from 7 to 4 gives true.
			if (toRef.InstanceId < 0 && fromRef.InstanceId > 0)
				return false;
			return true;
		}
		#endregion

		#region Operations

		/*-------------------------------- PutIntoBuffer ---------------------------------
		 * 
		 * Desc: Generates buffer from object
		 * Date: 08.03
		 * 
		 * --------------------------------------------------------------------------*/
		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			// Writes fromRef, toRef, propId, flag and bIntegrity in that order; GetFromBuffer
			// reads them back in exactly this order.
			fromRef.PutIntoBuffer(aBuffer);
			toRef.PutIntoBuffer(aBuffer);
			aBuffer.Put(propId);
			aBuffer.Put(flag);
			aBuffer.Put(bIntegrity);
		}

		/*----------------------------------- GetFromBuffer -------------------------------------
		 * 
		 * Desc: Populate object from buffer
		 * Date: 11.2003
		 * 
		 * ------------------------------------------------------------------------*/
		public void GetFromBuffer(AlfaBuffer aBuffer)
		{
			// Fresh AlfaReference objects are created so that reading never writes into references
			// shared with another relation through Set.
			fromRef = new AlfaReference();
			fromRef.GetFromBuffer(aBuffer);
			toRef = new AlfaReference();
			toRef.GetFromBuffer(aBuffer);
			propId = aBuffer.GetInt();
			flag = aBuffer.GetByte();
			bIntegrity = aBuffer.GetBoolean();
		}

		public void PutIntoStream (System.IO.BinaryWriter aWriter)
		{
			// Uses the same field order as PutIntoBuffer. BinaryWriter writes propId as 4 bytes
			// and writes flag and bIntegrity as one byte each.
			fromRef.PutIntoStream (aWriter);
			toRef.PutIntoStream (aWriter);
			aWriter.Write (propId);
			aWriter.Write (flag);
			aWriter.Write (bIntegrity);
		}

		public void GetFromStream (System.IO.BinaryReader aReader)
		{
			fromRef = new AlfaReference();
			fromRef.GetFromStream (aReader);
			toRef = new AlfaReference();
			toRef.GetFromStream (aReader);
			propId = aReader.ReadInt32();
			flag = aReader.ReadByte();
			bIntegrity = aReader.ReadBoolean();
		}
		#endregion
	}
}
