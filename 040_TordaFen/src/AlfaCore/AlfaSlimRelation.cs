/*
 * Lightweight record of one relation: a source reference, a property name and a target reference,
 * plus an Integrity flag. Equality and hashing use only the two references and the property, so
 * two records that differ only in Integrity count as the same relation. It writes itself to a
 * packet buffer or a binary stream, and each matching read method expects the same field order.
 */
using System;
using System.IO;
using System.Text;
using QuanoLix;
using AlfaCore;

namespace AlfaCore
{
	/// <summary>
	/// Summary description for AlfaSlimRelation.
	/// </summary>
	public class AlfaSlimRelation
	{
		private AlfaReference fromRef;
		private string property="";
		private AlfaReference toRef;
		/// <summary>
		/// Not part of Equals, GetHashCode or ToString.
		/// </summary>
		private bool bIntegrity;

		public AlfaSlimRelation()
		{
		}

		public AlfaSlimRelation(AlfaReference aFromRef, string aProp, AlfaReference aToRef)
		{
			fromRef = aFromRef;
			property = aProp;
			toRef = aToRef;
		}

 		public override bool Equals(object anObj)
 		{
 			AlfaSlimRelation aRel = anObj as AlfaSlimRelation;
			if (aRel == null)
				return false;
			// Compares the property name and both references; fromRef and toRef must be set, as
			// Equals is called on them directly.
			if ( (this.property == aRel.property) && this.fromRef.Equals(aRel.fromRef) && this.toRef.Equals(aRel.toRef))
				return true;
			else
				return false;
		}

 		public override string ToString()
 		{
 			// Joins the source reference, property and target reference with '>' as separators.
 			return this.fromRef.ToRefString() + ">" + this.property + ">" + this.toRef.ToRefString();
 		}

		public override int GetHashCode()
		{
			// Hashes the same three fields that ToString joins, leaving Integrity out as Equals
			// does.
			return this.ToString().GetHashCode();
		}

		public AlfaReference FromRef
		{
			get { return fromRef; }
			set { fromRef = value; }
		}

		public AlfaReference ToRef
		{
			get { return toRef; }
			set { toRef = value; }
		}

		public string Property
		{
			get { return property; }
			set { property = value; }
		}

		public bool Integrity
		{
			get { return bIntegrity; }
			set { bIntegrity = value; }
		}

		public bool IsPersistent()
		{
			// False only when the target id is negative while the source id is positive; e.g. from
			// 5 to -2 gives false, while from 0 to -2 or from 5 to 3 gives true.
			if (toRef.InstanceId < 0 && fromRef.InstanceId > 0)
				return false;

			return true;
		}

		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			// Order is from, to, property, integrity; GetFromBuffer reads in the same order, and
			// the stream methods use it too.
			this.fromRef.PutIntoBuffer(aBuffer);
			this.toRef.PutIntoBuffer(aBuffer);
			aBuffer.Put(property);
			aBuffer.Put(bIntegrity);
		}

		public void GetFromBuffer(AlfaBuffer aBuffer)
		{
			// New reference objects are created, so references from an earlier read are replaced,
			// not modified.
			fromRef = new AlfaReference();
			fromRef.GetFromBuffer(aBuffer);
			toRef = new AlfaReference();
			toRef.GetFromBuffer(aBuffer);
			property = aBuffer.GetString();
			bIntegrity = aBuffer.GetBoolean();
		}

		public void PutIntoStream(BinaryWriter aWriter)
		{
			this.fromRef.PutIntoStream(aWriter);
			this.toRef.PutIntoStream(aWriter);
			aWriter.Write(property);
			aWriter.Write(bIntegrity);
		}
		
		public void GetFromStream(BinaryReader aReader)
		{
			fromRef = new AlfaReference();
			fromRef.GetFromStream(aReader);
			toRef = new AlfaReference();
			toRef.GetFromStream(aReader);
			property = aReader.ReadString();
			bIntegrity = aReader.ReadBoolean();
		}
	}
}
