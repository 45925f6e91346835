/*
 * Represents a named XML definition object: definition text, template, schema, empty-database
 * content, group, redirect target, help file and caption, plus an encryption flag for the
 * definition text. It round-trips as an AlfaXmlObject element whose fields are attributes,
 * followed by a nested IxviDexInfo element. When IsEncrypted is set, XmlDef is encrypted on write
 * and decrypted once all attributes have been read. For JSON, the ShouldSerialize and
 * ShouldDeserialize pairs carry the definition either as XmlDef or through XmlDefText and its
 * AlfaEncryptingJsonConverter, never both. AlfaXmlObjectArray holds these objects with lookup by
 * name or by reference.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix.Cryptography;
using Newtonsoft.Json;
using System.Diagnostics;

namespace QuanoLix
{
	public partial class AlfaXmlObject : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaHelpProvider, IAlfaQueryScan, IAssistantOwner, IDefMultipleConfigurable, IAlfaXmlSerializable
    {

        public const string XMLTAG = "AlfaXmlObject";
        [JsonIgnore]
        public override string XmlElementTag { get { return XMLTAG; } }
        [JsonIgnore]
        public DefaultEditorType AssistantEditorType { get { return DefaultEditorType.SimpleEditor; } }
        [JsonIgnore]
        public bool AssistantTransactionRequired { get { return true; } }

        protected bool bVisibleInAdmin = false;
		public string Assistant { get; set; } = "";
		protected string group = "";
		protected string redirectTo = "";
		protected string helpFile = "";
		protected string caption = "";
		protected bool bEncrypted;
		public string EssentialForUseCases { get; set; } = "";

        //----------------------------------------------------------------------

        private IxviDexInfo techInfo = new IxviDexInfo(false, true);
        public string ConfigID { get; set; } = "";

        //----------------------------------------------------------------------

        public AlfaXmlObject() {
			}
        //--------------------------------------------------------

        public AlfaXmlObject(AlfaXmlObject aXmlObj) {
			// techInfo and ConfigID are not copied, so the copy keeps its fresh IxviDexInfo and an
			// empty ConfigID.
			name = aXmlObj.name;
			redirectTo = aXmlObj.redirectTo;
			xmlDef = aXmlObj.xmlDef;
            xmlTempl = aXmlObj.xmlTempl;
            EmptyDBContent = aXmlObj.EmptyDBContent;
            xmlXsd = aXmlObj.xmlXsd;
			group = aXmlObj.group;
			accessibility = aXmlObj.accessibility;	
			visibility = aXmlObj.visibility;
			helpFile = aXmlObj.helpFile;
			bVisibleInAdmin = aXmlObj.bVisibleInAdmin;
			caption = aXmlObj.caption;
			Name = aXmlObj.Name;
			bEncrypted = aXmlObj.bEncrypted;
			EssentialForUseCases = aXmlObj.EssentialForUseCases;
			Assistant = aXmlObj.Assistant;
        }
		//----------------------------------------------------------------------

		public IDefConfig CreateDefConfig() {
			// Returns a new empty instance, not a copy of this one.
			return new AlfaXmlObject();
		}

		//----------------------------------------------------------------------

		public string ActiveID {
			get { return String.Empty; }
		}

		//-------------------------------------------------------------------------------


		public string Group {
			get {
				return group;
				}
		set {
			group = value;
			}
		}
		//----------------------------------------------------------------------

		public string RedirectTo {
			get {
				return redirectTo;
				}
		set {
			redirectTo = value;
			}
		}
		//----------------------------------------------------------------------

		public IxviDexInfo TechInfo {
			get {
				return techInfo;
				}
		set {
			techInfo = value;
			}
		}
		//-------------------------------------------------------------------

		public string HelpFile {
			get {
				return helpFile;
			}
			set {
				helpFile = value;
			}
		}
		//-------------------------------------------------------------------

        public bool VisibleInAdministrator {
			get {
				return bVisibleInAdmin;
				}
		set {
			bVisibleInAdmin = value;
			}
		}
		//----------------------------------------------------------------------

		public string Caption {
			get {
				return caption;
				}
		set {
			caption = value;
			}
		}

        //----------------------------------------------------------------------

        public bool IsEncrypted {
            get {
                return bEncrypted;
            }
            set {
                bEncrypted = value;
            }
        }

        //----------------------------------------------------------------------
        [JsonConverter(typeof(AlfaEncryptingJsonConverter), new object[] { true })]
        public string XmlDefText {
            get {
                return xmlDef;
            }
            set {
                xmlDef = value;
            }
        }
        //-------------------------------------------------------------------


        public int CompareTo(object anObj) {
            // Orders objects by name using the culture-sensitive string.CompareTo; an argument of
            // any other type throws InvalidCastException.
            AlfaXmlObject anItem = (AlfaXmlObject)anObj;
            return name.CompareTo(anItem.name);
        }
        //-------------------------------------------------------------------

        public override string ToString() {
            return name;
        }
        //-------------------------------------------------------------------

        

        public void ChangeTechInfo() {
			techInfo.ChangeTechInfo();
			}
		//-------------------------------------------------------------------

		public override void  ReadXml(XmlReader reader) {
            // Resetting IsEncrypted first means an element without the IsEncrypted attribute is
            // read as plain text, even if this instance was encrypted before. Absent attributes
            // leave their fields unchanged, and XmlConvert.ToBoolean throws on values other than
            // true, false, 1 and 0.
            IsEncrypted = false;
            for (int i =0; i < reader.AttributeCount; i++) {
				reader.MoveToAttribute(i);
				if (reader.Name == "Name") 
					name = reader.Value;
				else if (reader.Name=="Caption") 
					caption = reader.Value;
				 else if (reader.Name == "Group") 
					group = reader.Value;
				 else if (reader.Name == "RedirectTo") 
					redirectTo = reader.Value;
				else if (reader.Name == "XmlDef") 
					xmlDef = reader.Value;
                else if (reader.Name == "XmlTemplate")
                    xmlTempl = reader.Value;
                else if (reader.Name == "EmptyDBContent")
                    EmptyDBContent = reader.Value;
                else if (reader.Name == "XmlXsd")
                    xmlXsd = reader.Value;
                else if (reader.Name == "VisibleInAdministrator")
					bVisibleInAdmin = XmlConvert.ToBoolean(reader.Value);
				 else if (reader.Name == "Accessibility")
					accessibility = AccessibilityUtils.Parse(reader.Value);
				 else if (reader.Name =="Visibility") 
					visibility = VisibilityUtils.Parse(reader.Value);
				else if (reader.Name =="HelpFile") 
					helpFile = reader.Value;
				else if (reader.Name == "Assistant")
					Assistant = reader.Value;
				else if (reader.Name == "IsEncrypted")
					bEncrypted = XmlConvert.ToBoolean(reader.Value);
				else if (reader.Name == "EssentialForUseCases")
					EssentialForUseCases = XmlSerializableUtils.GetString(reader, "EssentialForUseCases");
			}
			reader.MoveToElement();

			// Decryption waits until every attribute has been read, because IsEncrypted may come
			// after XmlDef in attribute order. A failure is traced and rethrown, and xmlDef then
			// still holds the encrypted text.
			if (IsEncrypted) {
				try {
					xmlDef = AlfaSymmetricCryptographyManager.DecryptDataFromString(xmlDef); 
					}
				catch(Exception e) {
					Trace.TraceError(e.Message);
					throw;
					}
				}

		 // Otherwise reads child elements until this element's end tag; only IxviDexInfo is
		 // used.
		 if (reader.IsEmptyElement) return;
					
			while (reader.Read()) {
				switch (reader.NodeType) {
					case XmlNodeType.Element:
						if (reader.Name == "IxviDexInfo") {
							// Hands the reader to techInfo, which reads its own element; any other
							// child element is skipped.
							techInfo.ReadXml(reader);
							}
						break;

					case XmlNodeType.EndElement:
						return;
					}
				}
			}


		//------------------------------------------------------------
		public override void  WriteXml(AlfaXmlWriter xmlWriter) {
			// IsEncrypted is written before XmlDef, and when set the encrypted form of xmlDef is
			// written while xmlDef itself stays plain in memory. HelpFile and Caption are left out
			// when empty. IxviDexInfo is written as the last child, where ReadXml's child loop
			// picks it up.
			xmlWriter.WriteStartElement( XMLTAG);
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Group", group);
			xmlWriter.WriteAttributeString("RedirectTo", redirectTo);
			xmlWriter.WriteAttributeString("IsEncrypted", XmlConvert.ToString(bEncrypted));
			if (IsEncrypted ) {
				string encXml = AlfaSymmetricCryptographyManager.EncryptDataToString(xmlDef, "");
				xmlWriter.WriteAttributeString("XmlDef", encXml);
			}
			else
                xmlWriter.WriteAttributeString("XmlDef", xmlDef);
            xmlWriter.WriteAttributeString("XmlTemplate", xmlTempl);
            xmlWriter.WriteAttributeString("EmptyDBContent", EmptyDBContent);
            xmlWriter.WriteAttributeString("XmlXsd", xmlXsd);
            xmlWriter.WriteAttributeString("VisibleInAdministrator", XmlConvert.ToString(bVisibleInAdmin));
			xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility", visibility.ToString());
			if (helpFile != "")
				xmlWriter.WriteAttributeString("HelpFile", helpFile);
			if (caption !="")
				xmlWriter.WriteAttributeString("Caption", caption);
			xmlWriter.WriteAttributeString("Assistant", Assistant);
			XmlSerializableUtils.WriteString(xmlWriter, "EssentialForUseCases", EssentialForUseCases, false);
			techInfo.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
			}
		//----------------------------------------------------------

        public override bool ShouldSerializeXmlDef() {
            // Under Json.NET's ShouldSerialize convention, the definition appears as plain XmlDef
            // only when not encrypted and as XmlDefText only when encrypted, so exactly one of the
            // two carries it.
            return !IsEncrypted;
        }
        public bool ShouldSerializeXmlDefText() {
            return IsEncrypted ? true : false;
        }

        /// <summary>
        /// These overrides return true unconditionally, so name, accessibility, visibility,
        /// empty-database content, template and schema are always included.
        /// </summary>
        public override bool ShouldSerializeName() {
            return true;
        }
        public override bool ShouldSerializeAccessibility() {
            return true;
        }

        public override bool ShouldSerializeVisibility() {
            return true;
        }
        public override bool ShouldSerializeEmptyDBContent() {
            return true;
        }
        public override bool ShouldSerializeXmlTemplate() {
            return true;
        }
        public override bool ShouldSerializeXmlXsd() {
            return true;
        }

        /// <summary>
        /// Mirrors the serialization choice for reading: XmlDef is accepted only when IsEncrypted
        /// is false, and XmlDefText only when it is true.
        /// </summary>
        public override bool ShouldDeserializeXmlDef() {
            return !IsEncrypted;
        }
        public bool ShouldDeserializeXmlDefText() {
            return IsEncrypted ? true : false;
        }

        public override bool ShouldDeserializeName() {
            return true;
        }
        public override bool ShouldDeserializeAccessibility() {
            return true;
        }

        public override bool ShouldDeserializeVisibility() {
            return true;
        }
        public override bool ShouldDeserializeEmptyDBContent() {
            return true;
        }
        public override bool ShouldDeserializeXmlTemplate() {
            return true;
        }
        public override bool ShouldDeserializeXmlXsd() {
            return true;
        }


        public override void SetTag() {
            // The tag joins name and group with no separator; for example, "Orders" and "Sales"
            // give "OrdersSales". CompareTag holds while both are unchanged since SetTag, and also
            // when characters only shift between them, such as "Order" and "sSales".
            tag = name + group;
            }
		public override bool  CompareTag() {
            return tag == (name + group);
            }


        public QueryInfoObject ScanForQueries() {
            // Returns a QueryInfoObject named after this object, with Owner set to this object,
            // and filled by GetQueryInfoForXmlDef. QueryInfo.Equals compares this owner reference
            // before anything else.
            QueryInfoObject queryInfo = new QueryInfoObject();

            queryInfo.Name = name;
            queryInfo.Owner = this;

            GetQueryInfoForXmlDef(queryInfo);
            
            return queryInfo;
        }

        
    }

    //-----------------------------------------------------------------

    public class AlfaXmlObjectArray : List<AlfaXmlObject>
	{
	public AlfaXmlObjectArray() : base (4) {}
	public AlfaXmlObjectArray(int aSize) : base(aSize) {}


	//-------------------------------------------------------------------

    public AlfaXmlObject FindByName(string aName) {
		// Matches names ignoring case and returns null when nothing matches.
		return Find((AlfaXmlObject xmlO) => xmlO.Name.Equals(aName, StringComparison.OrdinalIgnoreCase));
		}
	//-------------------------------------------------------------------

    public AlfaXmlObject FindByReference(AlfaReference aRef) {
		// Matches through Reference.Equals and returns null when nothing matches.
		return Find((AlfaXmlObject xmlO) => xmlO.Reference.Equals(aRef));
		}
	//-------------------------------------------------------------------
	}
}
