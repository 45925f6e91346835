/*
 * Describes one place where a model object, identified by type and name, is used by another
 * object, with the path and member of that use.
 */
using System;
using QuanoLix;


namespace AlfaCore
{
	public class AlfaMMObjectUsageInfo
	{
		public IDefAttributes MainObject;
		public string ObjectType = "";
		public string ObjectName = "";
		public object UsingObject;
		public object ParentObject;
		public string UsingPath = "";
		public string UsingMember = "";

		public AlfaMMObjectUsageInfo()
		{
		}

		public AlfaMMObjectUsageInfo(string objType, string objName)
		{
			ObjectType = objType;
			ObjectName = objName;
		}

		public AlfaMMObjectUsageInfo(string objType, string objName, object usingObj, string usingPath, 
			string usingMember, IDefAttributes mainObject)
		{
			ObjectType = objType;
			ObjectName = objName;
			UsingObject = usingObj;
			UsingPath = usingPath;
			UsingMember = usingMember;
			MainObject = mainObject;
		}

		/// <summary>
		/// Two usages are equal when type, name and using path match as strings and UsingObject is
		/// the same instance; MainObject, ParentObject and UsingMember are ignored. Any other
		/// argument falls back to reference equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			AlfaMMObjectUsageInfo other = obj as AlfaMMObjectUsageInfo;
			if (other != null)
			{
				return (ObjectType.Equals(other.ObjectType) && ObjectName.Equals(other.ObjectName) && 
					UsingPath.Equals(other.UsingPath) && UsingObject == other.UsingObject);
			}
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// The hash uses only the type, name and using path, which Equals also compares.
			return (ObjectType + " - " + ObjectName + "-" + UsingPath).GetHashCode();
		}

		/// <summary>
		/// Ends with UsingMember rather than UsingPath, so two entries with different paths can
		/// print the same text.
		/// </summary>
		public override string ToString()
		{
			return ObjectType + " - " + ObjectName + "-" + UsingMember;
		}
	}
}
