/*
 * Identifies a design object by its name and runtime type, and DesignObjectInfoArray finds entries
 * by the objects they describe. The random guid plays no part in identity.
 */
using System;
using System.Collections;
using QuanoLix;

namespace AlfaCore
{
	public class DesignObjectInfo
	{
		private Type		objType;
		private string		name = "";
		private string      guid = AlfaGuid.New();

		public DesignObjectInfo()
		{
		}

		public DesignObjectInfo(IDefAttributes anObj)
		{
			name = anObj.Name;
			objType = anObj.GetType();
		}

		public DesignObjectInfo(string aName,Type anObjType)
		{
			name = aName;
			objType = anObjType;
		}

		/// <summary>
		/// Equality is by exact name and exact type, against either an IDefAttributes object or
		/// another DesignObjectInfo. Anything else falls back to reference equality.
		/// </summary>
		public override bool Equals(object anObj)
		{
			if (anObj is IDefAttributes)
			{
				IDefAttributes defAttr = (IDefAttributes)anObj;
				return (name.Equals(defAttr.Name) && this.ObjectType.Equals(defAttr.GetType()));
			}
			else if (anObj is DesignObjectInfo)
			{
				DesignObjectInfo desInfo = (DesignObjectInfo)anObj;
				return (name.Equals(desInfo.Name) && this.ObjectType.Equals(desInfo.ObjectType));
			}
			return base.Equals(anObj);
		}

		/// <summary>
		/// The hash comes from ToString, for example "Orders[AlfaXmlObject]", so equal objects
		/// share it.
		/// </summary>
		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		public override string ToString()
		{
			return name + "[" + objType.Name + "]";
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public Type ObjectType
		{
			get { return objType; }
			set { objType = value; }
		}

        public string Guid
        {
            get { return guid; }
        }

	}

	public class DesignObjectInfoArray : ArrayList
	{
		public new DesignObjectInfo this[int index]
		{
			get
			{
				return (DesignObjectInfo)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		public DesignObjectInfo Find(IDefAttributes obj)
		{
			// IndexOf compares each entry with obj through DesignObjectInfo.Equals, which accepts
			// an IDefAttributes, so the lookup matches on name and type.
			int intIdx = this.IndexOf(obj);
			if (intIdx >= 0)
			{
				return this[intIdx];
			}
			return null;
		}
	}
}
