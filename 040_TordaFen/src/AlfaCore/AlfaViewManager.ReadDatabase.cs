using System;
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaViewManager
	{
		/// <summary>
		/// Reads the definition stored in the database of dbMs under aName and aType (one of
		/// DefTypes, e.g. "XmlObject") as a new object, without adding it to this manager or
		/// replacing the one in memory. Null when no such row exists or its content holds no
		/// definition.
		/// </summary>
		public AlfaObjectDef ReadObjectFromDatabase(AlfaModelSource dbMs, string aName, string aType)
		{
			AlfaSql sql = new AlfaSql(VIEW_CLASS, "CONTENT");
			sql.Where = "NAME = '" + (aName ?? "").Replace("'", "''") + "' AND TYPE = '" + (aType ?? "").Replace("'", "''") + "'";
			AlfaDataSet ds = dbMs.GetDataSet(sql);
			if (ds.Count == 0)
				return null;

			string content = ds.GetString(0, "CONTENT");
			if (String.IsNullOrEmpty(content))
				return null;

			using (StringReader srdr = new StringReader(content))
			using (XmlTextReader xrdr = new XmlTextReader(srdr))
			{
				// External entities and DTDs referenced by the stored XML are not fetched.
				xrdr.XmlResolver = null;
				while (xrdr.Read())
				{
					AlfaObjectDef resultObj = ReadXmlElement(xrdr, false, false);
					if (resultObj != null)
					{
						// As in ReadFromDatabase: the NAME column wins, and the reference ties the
						// object to its row so that a later save updates it.
						if (!String.IsNullOrWhiteSpace(aName))
							resultObj.Name = aName;
						resultObj.Reference = ds[0].Reference;
						return resultObj;
					}
				}
			}
			return null;
		}
	}
}
