/*
 * Holds the restricted database accounts and each user's choice of account per request type.
 * AlfaDbRestrictedUser carries one named set of credentials, read from a database instance or row,
 * where the password is stored encrypted, or from XML. AlfaDbRestrictedUserArray finds a user by
 * name or as the default for a type. AlfaDbUserExSettings maps request types to user names, which
 * the manager's GetDbUser resolves against the array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

using QuanoLix;
using QuanoLix.Cryptography;


namespace AlfaCore
{


	public class AlfaDbRestrictedUser:IAlfaXmlSerializable
	{
		public const string XMLTAG="DatabaseUser";
		
        [Newtonsoft.Json.JsonIgnore]
		public AlfaReference Reference = new AlfaReference();

		public string Name { get; set; } = "";

		public string DBUserName { get; set; } = "";

		public string DBUserPassword { get; set; } = "";
        public bool IsDefaultForReports { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string XmlElementTag { get { return XMLTAG; } }


        /// <summary>
        /// Only the Report type can have a default; every other type returns false.
        /// </summary>
        public bool IsDefault(AlfaDbRestrictedUserType aType)
        {
            return aType == AlfaDbRestrictedUserType.Report && IsDefaultForReports;
        }

        /// <summary>
        /// Values that are missing or undefined in the instance leave the current fields unchanged.
        /// The stored password is decrypted before it is kept.
        /// </summary>
        public void ReadFromInstance(AlfaInstance anInst)
		{
			Reference=anInst.Reference;

			AlfaStrValue stringValue=anInst.GetStrValue("USER_NAME");
			if(stringValue!=null && stringValue.Defined())
			{
				DBUserName=stringValue.Datum;
			}

			stringValue=anInst.GetStrValue("USER_PASSWORD");
			if(stringValue!=null && stringValue.Defined())
			{
				DBUserPassword=AlfaSymmetricCryptographyManager.DecryptDataFromString(stringValue.Datum,"");
			}

		}

		/// <summary>
		/// Unlike ReadFromInstance, this always assigns both fields from the row.
		/// </summary>
		public void ReadFromDataSet(AlfaDataSet ds, int iRow)
		{
			Reference=ds[iRow].Reference;
			DBUserName=ds.GetString(iRow,"USER_NAME");
			DBUserPassword=AlfaSymmetricCryptographyManager.DecryptDataFromString(ds.GetString(iRow,"USER_PASSWORD"),"");
		}


		/// <summary>
		/// The XML form also carries Name and IsDefaultForReports, which the database readers never
		/// set. It copies DBUserPassword as it stands, without the decryption the database readers
		/// apply.
		/// </summary>
		public void ReadXml(XmlReader xmlReader)
		{
			Name=XmlSerializableUtils.GetStringValue(xmlReader,"Name");
			DBUserName=XmlSerializableUtils.GetStringValue(xmlReader,"DBUserName");
			DBUserPassword=XmlSerializableUtils.GetStringValue(xmlReader,"DBUserPassword");
            IsDefaultForReports=XmlSerializableUtils.GetBoolValue(xmlReader,"IsDefaultForReports");
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);

			xmlWriter.WriteElementString("Name",Name);
			xmlWriter.WriteElementString("DBUserName",DBUserName);
			xmlWriter.WriteElementString("DBUserPassword",DBUserPassword);
            xmlWriter.WriteElementString("IsDefaultForReports",XmlConvert.ToString(IsDefaultForReports));

			xmlWriter.WriteEndElement();
		}
	}

	public class AlfaDbRestrictedUserArray:List<AlfaDbRestrictedUser>
	{
		public AlfaDbRestrictedUserArray()
		{
		}

		public AlfaDbRestrictedUserArray(int iCount):base(iCount)
		{
		}

		public List<string> GetAllNames()
		{
			return this.ConvertAll(GetName);
		}

		static private string GetName(AlfaDbRestrictedUser user)
		{
			return user.Name;
		}

		/// <summary>
		/// The match is exact and case-sensitive; the first user with that name is returned, and
		/// null means no user has it.
		/// </summary>
		public AlfaDbRestrictedUser Find(string aName)
		{
			for (int i=0;i<Count;i++)
			{
				if(this[i].Name==aName)return this[i];
			}

			return null;
		}

        /// <summary>
        /// If several users are default for reports, the earliest one in the list is returned.
        /// </summary>
        public AlfaDbRestrictedUser FindDefault(AlfaDbRestrictedUserType aType)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].IsDefault(aType))return this[i];
            }

            return null;
        }
	}

    public class AlfaDbUserExSettings:IAlfaXmlSerializable
    {
        public const string XMLTAG = "DbUsers";

        [Newtonsoft.Json.JsonIgnore]
        public string XmlElementTag { get { return XMLTAG; } }

        /// <summary>
        /// Maps each request type to one user name.
        /// </summary>
        Dictionary<AlfaDbRestrictedUserType, string> _set = new Dictionary<AlfaDbRestrictedUserType, string>();

        public AlfaDbUserExSettings()
        {
        }

        /// <summary>
        /// Returns an empty string, not null, when no name is set for the type; GetDbUser treats
        /// that as blank.
        /// </summary>
        public string GetUser(AlfaDbRestrictedUserType aType)
        {
            if (_set.ContainsKey(aType))
            {
                return _set[aType];
            }
            return "";
        }

        /// <summary>
        /// Rebuilds the map from each child element's Type and Name, skipping entries whose type is
        /// Undefined or whose name is blank. A later entry for the same type replaces an earlier
        /// one. Reading stops at the first end element.
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            _set.Clear();
            if (xmlReader.IsEmptyElement) return;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    string sName=XmlSerializableUtils.GetString(xmlReader, "Name");
                    AlfaDbRestrictedUserType type = XmlSerializableUtils.GetEnum<AlfaDbRestrictedUserType>(xmlReader, "Type", AlfaDbRestrictedUserType.Undefined);
                    if (type != AlfaDbRestrictedUserType.Undefined && !string.IsNullOrWhiteSpace(sName))
                    {
                        if (_set.ContainsKey(type))
                        {
                            _set.Remove(type);
                        }
                        _set.Add(type, sName);
                    }
                }
                if (xmlReader.NodeType == XmlNodeType.EndElement) return;
            }
        }

        /// <summary>
        /// Writes a Type value and a Name value for each entry, in pairs, inside a DbUsers element.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            _set.ToList().ForEach(item =>
            {
                XmlSerializableUtils.WriteEnum(xmlWriter, "Type", item.Key);
                XmlSerializableUtils.WriteString(xmlWriter,"Name",item.Value,false);
            }
            );
            xmlWriter.WriteEndElement();
        }
    }
}
