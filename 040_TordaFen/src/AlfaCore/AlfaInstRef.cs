/*
 * Extends AlfaReference with a live instance, a bit flag and an arbitrary user object, so a
 * reference can carry working state alongside its identity. Equality and hashing come only from
 * the base reference. That lets an AlfaInstRef match a plain AlfaReference or an AlfaInstance's
 * Reference. Serialization adds just the flag byte after the base data, so Instance and UserObject
 * do not survive a buffer round trip.
 */
using System;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaInstRef : AlfaReference
	{
		private AlfaInstance instance = null;
		private IRFlag flag;
		private object userObject = null;

		#region Constructors

		/*----------------------------------- ctor -------------------------------------
		 * 
		 * Desc: default constructor
		 * Date: 10.2003
		 * 
		 * ----------------------------------------------------------------------------*/
		public AlfaInstRef()
		{ 
		}

		/*----------------------------------- ctor -------------------------------------
		 * 
		 * Desc: parameterized constructor based on AlfaReference
		 * Date: 11.2003
		 * 
		 * ----------------------------------------------------------------------------*/
		public AlfaInstRef(AlfaReference aRef) : base(aRef)
		{ 
		}

		/*----------------------------------- ctor -------------------------------------
		 * 
		 * Desc: copy constructor
		 * Date: 05.2004
		 * 
		 * ----------------------------------------------------------------------------*/
		public AlfaInstRef(AlfaInstRef iRef) : base(iRef)
		{
			// Shallow copy: the new ref shares the same instance and user object objects as iRef.
			instance   = iRef.instance;
			userObject = iRef.userObject;
			flag       = iRef.flag;
		}

		/// <summary>
		/// Identity is taken from anInstance.Reference, so a null anInstance throws
		/// NullReferenceException before the body runs.
		/// </summary>
		public AlfaInstRef(AlfaInstance anInstance) : base(anInstance.Reference)
		{
			this.instance = anInstance;
		}

		#endregion

		#region Properties

		/*------------------------------- Get Instance ---------------------------------
		 * 
		 * Desc: Get Instance
		 * Date: 05.2004
		 * 
		 * ----------------------------------------------------------------------------*/
		public AlfaInstance Instance
		{
			get
			{
				return instance;
			}
			set
			{
				instance = value;
			}
		}

		/*--------------------------------- Flag ---------------------------------------
		 * 
		 * Desc: Get or set Flag
		 * Date: 05.2004
		 * 
		 * ----------------------------------------------------------------------------*/
		public IRFlag Flag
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

		/*------------------------------- User Object ----------------------------------
		 * 
		 * Desc: Get or set User Object
		 * Date: 05.2004
		 * 
		 * ----------------------------------------------------------------------------*/
		public object UserObject
		{
			get
			{
				return userObject;
			}
			set
			{
				userObject = value;
			}
		}

		#endregion

		public bool IsNew()
		{
			// Tests only the New bit, so other bits set alongside it do not change the answer.
			return (flag & IRFlag.New) != 0;
		}

		public void ClearFlag()
		{
			// Replaces every bit with Success, which drops New and any other bit that was set.
			flag = IRFlag.Success;
		}

		public void SetNew()
		{
			// ORs in New and leaves the other bits as they were.
			flag |= IRFlag.New;
		}

		public override string ToString()
		{
			return base.ToString();
		}

		/// <summary>
		/// All three branches compare only the base reference. Instance, Flag and UserObject play
		/// no part, so two refs that differ only in flag are equal.
		/// </summary>
		public override  bool Equals(Object anObj)
		{
			if (anObj is AlfaInstRef)
				return base.Equals(anObj);
			if (anObj is AlfaReference)
				return base.Equals((AlfaReference)anObj);
			if (anObj is AlfaInstance)
				return base.Equals(((AlfaInstance)anObj).Reference);
			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public override void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			base.PutIntoBuffer (aBuffer);
			// The flag is narrowed to one byte here and read back with GetByte in GetFromBuffer,
			// so its value must fit in a byte and both methods must keep base data first and the
			// flag after it.
			aBuffer.Put((byte)flag);
		}

		public override void GetFromBuffer(AlfaBuffer aBuffer)
		{
			base.GetFromBuffer(aBuffer);
			flag = (IRFlag) aBuffer.GetByte();
		}
	}
}
