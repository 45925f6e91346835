/*
 * Holds one user's rights on one class, identified by a GUID string, as six flags that can be read
 * and written one at a time, as a combined AccessRights value, as XML attributes or as a buffer
 * record. NoAccess excludes the rest: setting it clears every other flag, while setting any single
 * right clears it. Master is not stored but derived from all five positive rights being set.
 * Rescan refreshes the cached class name from a model source after the rights have been loaded.
 */
using System;
using QuanoLix;
using System.Xml;

namespace AlfaCore
{
	/// <summary>
	/// Summary description for AlfaClassRights.
	/// Represents user's rights for a single class on the client-side.
	/// </summary>
	public class AlfaClassRights : IAlfaXmlSerializable
	{
		/// <summary>
		/// Used both as the element name written by WriteXml and as the value of XmlElementTag.
		/// </summary>
		public const string XMLTAG = "AlfaClassRights";

        public string XmlElementTag
		{
			get
			{
				return AlfaClassRights.XMLTAG;
			}
		}
        
		/// <summary>
		/// One flag per right; Master has no flag of its own and is derived from the other five.
		/// </summary>
		bool bNoAccess = false;
		bool bRead = false;
		bool bEdit = false;
		bool bCreate = false;
		bool bDelete = false;
		bool bSetRights = false;

		public AccessRights Rights 
		{
		 	
			// NoAccess is checked first and returned alone; a full set of five rights is then
			// reported as the single Master value instead of five separate bits.
			get 
			{
				AccessRights aRes = AccessRights.None;
				if(bNoAccess) 
				{
					aRes |= AccessRights.NoAccess;
					return aRes;
				}
				if(Master) 
				{
					aRes |= AccessRights.Master;
					return aRes;
				}
				if(bRead) aRes |= AccessRights.Read;
				if(bEdit) aRes |= AccessRights.Edit;
				if(bCreate) aRes |= AccessRights.Create;
				if(bDelete) aRes |= AccessRights.Delete;
				if(bSetRights) aRes |= AccessRights.SetRights;
				return aRes;
			}
			
			// Every flag is reset first, so bits absent from the value end up false; NoAccess is
			// tested with a mask and wins over anything combined with it, while Master is matched
			// only by equality, so any other combination goes through the per-bit checks below.
			set 
			{
				bNoAccess = false;
				bRead = false;
				bEdit = false;
				bCreate =false;
				bDelete = false;
				bSetRights = false;
				if((value & AccessRights.NoAccess) != 0)
				{
					bNoAccess = true;
					return;
				}
				if(value == AccessRights.Master)
				{
					Master = true;
					return;
				}
				if((value & AccessRights.Read) != 0)
				{
					bRead = true;
				}
				if((value & AccessRights.Edit) != 0)
				{
					bEdit = true;
				}
				if((value & AccessRights.Create) != 0)
				{
					bCreate = true;
				}
				if((value & AccessRights.Delete) != 0)
				{
					bDelete = true;
				}
				if((value & AccessRights.SetRights) != 0)
				{
					bSetRights = true;
				}
			}
		}

		string classGuid="";
		string className="";

		public AlfaClassRights()
		{
		}

		public AlfaClassRights(string aClassGuid)
		{
			classGuid = aClassGuid;
		}

		public string ClassGuid 
		{
			get { return classGuid ; }
			set { classGuid = value; }
		}

		public string ClassName 
		{
			get { return className ; }
			set { className = value; }
		}
		
		public bool None 
		{
			get
			{
				// True only when no flag at all is set, so a NoAccess entry is not None.
				return !(bNoAccess || bRead || bEdit || bCreate || bDelete || bSetRights);
			}
			set 
			{
				Rights = AccessRights.None;
			}
		}

		public bool NoAccess 
		{
			get { return bNoAccess; }
			set 
			{
				// Passing false clears every flag, not just NoAccess.
				if(value)
				{
					Rights = AccessRights.NoAccess;
				} else
				{
					Rights = AccessRights.None;
				}
			}
		}

		public bool Master 
		{
			get 
			{
				// Derived: true only when all five positive rights are set, e.g. Read, Edit,
				// Create and Delete without SetRights gives false.
				return bRead && bEdit && bCreate && bDelete && bSetRights;
			}
			set 
			{
				// Setting true grants all five rights and drops NoAccess; setting false clears all
				// five.
				bNoAccess = false;
				bRead = value;
				bEdit = value;
				bCreate = value;
				bDelete = value;
				bSetRights = value;
			}
		}
		
		public bool Create 
		{
			get { return bCreate; }
			set 
			{
				// Each single-right setter, here and below, drops NoAccess so the entry never
				// holds a positive right together with NoAccess.
				bNoAccess = false;
				bCreate = value; 
			}
		}

		public bool Read 
		{
			get  { return bRead; }
			set  
			{
				bNoAccess = false;
				bRead = value; 
			}
		}
	
		public bool Edit 
		{
			get  { return bEdit; }
			set 
			{
				bNoAccess = false;
				bEdit = value; 
			}
		}

		public bool Delete 
		{
			get { return bDelete; }
			set  
			{
				bNoAccess = false;
				bDelete = value;
			}
		}

		public bool SetRights 
		{
			get  { return bSetRights; }
			set 
			{
				bNoAccess = false;
				bSetRights = value; 
			}
		}

		/// <summary>
		/// Looks the class up by its GUID and copies its current name; an unknown GUID empties the
		/// name and returns false.
		/// </summary>
		public bool Rescan(AlfaModelSource aMS)
		{
			AlfaClass aClass = aMS.FindClassByGuid(classGuid);
			if(aClass!=null) 
			{
				className = aClass.Name;
				return true;
			}
			className = "";
			return false;
		}

        public void ReadXml(XmlReader reader)
        {
			// Walks every attribute by index; attributes other than ClassGuid and Rights are
			// ignored.
			int iCount = reader.AttributeCount;
			for(int i=0; i < iCount;i++)
			{
				reader.MoveToAttribute(i);
				string sName = reader.Name;
				string sValue = reader.Value;
				if(sName == "ClassGuid") 
				{
					classGuid = sValue;
				} 
				else if(sName == "Rights") 
				{
					// Tokens are applied in order through the property setters, and the flags are
					// not reset first, so "READ,NOACCESS" ends as NoAccess while "NOACCESS,READ"
					// ends as Read alone. Tokens matching none of the names below are ignored.
					AlfaStrArray aRights = new AlfaStrArray(sValue,',');
					for(int j=0;j < aRights.Count;j++)
					{
						string sRight = aRights[j];
						if(sRight.ToUpperInvariant() == "NONE")
						{
							Rights = AccessRights.None;
						}
						if(sRight.ToUpperInvariant() == "NOACCESS")
						{
							NoAccess = true;
						}
						if( sRight.ToUpperInvariant() == "CREATE" )
						{
							Create = true;
						}
						if(sRight.ToUpperInvariant() ==	"EDIT")
						{
							Edit = true;
						}
						if( sRight.ToUpperInvariant() == "DELETE" )
						{
							Delete = true;
						}
						if(sRight.ToUpperInvariant() == "READ")
						{
							Read = true;
						}
						if(sRight.ToUpperInvariant() == "SETRIGHTS")
						{
							SetRights = true;
						}
						if(sRight.ToUpperInvariant() == "MASTER")
						{
							Master = true;
						}
					}
				}
			}
			// Returns the reader from the last attribute to the element so the caller can continue
			// from there.
			reader.MoveToElement();
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
			writer.WriteStartElement(AlfaClassRights.XMLTAG);
			writer.WriteAttributeString("ClassGuid",classGuid);
			string sVal = "";
			// None is tested before NoAccess because NoAccess being set makes None false.
			if(None) 
			{
				sVal = "NONE";
			}
			else if(NoAccess)
			{
				sVal = "NOACCESS";
			}
			else if(Master)
			{
				// Master is written as its five rights, which ReadXml turns back into the same
				// flags.
				sVal = "CREATE,EDIT,DELETE,READ,SETRIGHTS";
			}
			else 
			{
				// Each name is followed by a comma, e.g. Edit and Read give "EDIT,READ,".
				if(Create)
				{
					sVal += "CREATE,";
				}
				if(Edit)
				{
					sVal += "EDIT,";
				}
				if(Delete)
				{
					sVal += "DELETE,";
				}
				if(Read)
				{
					sVal += "READ,";
				}
				if(SetRights)
				{
					sVal += "SETRIGHTS,";
				}
			}
			writer.WriteAttributeString("Rights", sVal);
			writer.WriteEndElement();
        }

        /// <summary>
		/// Restore the class rights from the buffer.
		/// </summary>
		/// <param name="aBuffer">The Packet buffer to restore from.</param>
        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
			this.classGuid = aBuffer.GetString();
			// Rights travel as a single byte and are decoded through the Rights setter, which
			// rebuilds the flags.
			AccessRights aRights = (AccessRights)aBuffer.GetByte();
			Rights = aRights;
			this.className = aBuffer.GetString();
		}

        /// <summary>
		/// Saves the class rights to the Buffer.
		/// </summary>
		/// <param name="aBuffer">The Packet to save to.</param>
        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            // Field order (GUID, rights byte, name) must match the reads in GetFromBuffer.
            aBuffer.Put(classGuid);
			AccessRights aRights = Rights;
			aBuffer.Put((byte)aRights);
			aBuffer.Put(className);
		}
    }
}
