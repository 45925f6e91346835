/*
 * Describes one report template as a set of string and flag attributes and round-trips them
 * through a ReportTemplate XML element. ReadXml fills the fields from the element's attributes,
 * then moves the reader to the matching end tag. WriteXml emits the same names, writing the two
 * flags in XmlConvert boolean form so ReadXml can parse them back. GetAssistantHelpIndex builds a
 * default help page name when none is stored.
 */
using System.Drawing.Printing;
using System.Xml;

using QuanoLix;
using QuanoLix.Utilities;

namespace AlfaCore
{
	public class AlfaReportTemplate
	{
		public const string XMLTAG = "ReportTemplate";

		public AlfaReportTemplate()
		{
		}

		private bool bAllowInSecondaryViews = false;
		private string name = "";
		private string designAssembly = "";
		private string designClass = "";
		private string designMethod = "";
		private string createViewMethod = "";
		private string poSource = "";
		public string Caption = "";
		public string Description = "";
		/// <summary>
		/// Defaults to true, so a template whose element lacks VisibleInExpand stays visible, while
		/// AllowInSecondaryViews defaults to false.
		/// </summary>
		private bool bVisibleInExpand = true;
		private string helpIndexDocName = "";
		private string assistantHelpIndex = "";
		public string IconImage = "";

		
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
		public string DesignAssembly
		{
			get
			{
				return designAssembly;
			}
			set
			{
				designAssembly = value;
			}
		}
		public string DesignClass
		{
			get
			{
				return designClass;
			}
			set
			{
				designClass = value;
			}
		}

		public string DesignMethod
		{
			get
			{
				return designMethod;
			}
			set
			{
				designMethod = value;
			}
		}

		public string HelpIndexDocName
		{
			get
			{
				return helpIndexDocName;
			}
			set
			{
				helpIndexDocName = value;
			}
		}

		public string CreateViewMethod
		{
			get
			{
				return createViewMethod;
			}
			set
			{
				createViewMethod = value;
			}
		}

		public string POSource
		{
			get
			{
				return poSource;
			}
			set
			{
				poSource = value;
			}
		}

		public bool VisibleInExpand
		{
			get
			{
				return bVisibleInExpand;
			}
			set
			{
				bVisibleInExpand = value;
			}
		}

		public bool AllowInSecondaryViews
		{
			get
			{
				return bAllowInSecondaryViews;
			}
			set
			{
				bAllowInSecondaryViews = value;
			}
		}

		public string AssistantHelpIndex
		{
			get
			{
				return assistantHelpIndex;
			}
			set
			{
				assistantHelpIndex = value;
			}
		}

		/// <summary>
		/// Expects the reader on a ReportTemplate start element. Attributes not named in the switch
		/// are ignored, and fields whose attribute is absent keep their current values.
		/// </summary>
		internal void ReadXml(XmlReader reader)
		{
			//Read all the attributes of the element
			for(int i=0;i<reader.AttributeCount;++i)
			{
				reader.MoveToAttribute(i);
				switch(reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;
					case "DesignAssembly":
						designAssembly = reader.Value;
						break;
					case "DesignClass":
						designClass = reader.Value;
						break;
					case "DesignMethod":
						designMethod = reader.Value;
						break;
					case "HelpIndexDocName":
						helpIndexDocName = reader.Value;
						break;
					case "CreateViewMethod":
						createViewMethod = reader.Value;
						break;
					case "POSource":
						poSource = reader.Value;
						break;
					case "VisibleInExpand":
                        // XmlConvert.ToBoolean accepts only true, false, 1 or 0, trimmed of
                        // whitespace, and throws FormatException for other text such as "True".
                        bVisibleInExpand = XmlConvert.ToBoolean(reader.Value);
						break;
					case "AllowInSecondaryViews":
                        bAllowInSecondaryViews = XmlConvert.ToBoolean(reader.Value);
						break;
					case "Caption":
						Caption = reader.Value;
						break;
					case "Description":
						Description = reader.Value;
						break;
					case "IconImage":
						IconImage = reader.Value;
						break;
					case "AssistantHelpIndex":
						assistantHelpIndex = reader.Value;
						break;
				}
			}
			reader.MoveToElement ();
			// A self-closing element has no end tag to search for, so without this return the loop
			// below would read on into the following nodes.
			if(reader.IsEmptyElement)		
				return;

			// Go to the closing tag
			while(reader.Read())
			{
				// Any child content is skipped unread, and the reader is left on the end tag.
				if(reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG )
					break; // end of this element
			}
			return ;			
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);

			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("DesignAssembly", designAssembly);
			xmlWriter.WriteAttributeString("DesignClass", designClass);
			xmlWriter.WriteAttributeString("DesignMethod", designMethod);
			xmlWriter.WriteAttributeString("HelpIndexDocName", helpIndexDocName);
			xmlWriter.WriteAttributeString("POSource", poSource);
			xmlWriter.WriteAttributeString("CreateViewMethod", createViewMethod);
            xmlWriter.WriteAttributeString("VisibleInExpand", XmlConvert.ToString(bVisibleInExpand));
            xmlWriter.WriteAttributeString("AllowInSecondaryViews", XmlConvert.ToString(bAllowInSecondaryViews));

			// ReadXml expects Caption, Description, IconImage and AssistantHelpIndex as attributes
			// of this element.
			XmlSerializableUtils.WriteString(xmlWriter, "Caption", Caption, false);
			XmlSerializableUtils.WriteString(xmlWriter, "Description", Description, false);
			XmlSerializableUtils.WriteString(xmlWriter, "IconImage", IconImage, false);
			XmlSerializableUtils.WriteString(xmlWriter, "AssistantHelpIndex", assistantHelpIndex, false);

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Returns AssistantHelpIndex unless IsEmptyOrNull flags it. Otherwise it builds the name
		/// from Name, so Name Sales gives Assistant_Sales.html.
		/// </summary>
		public string GetAssistantHelpIndex()
		{
			if(!AssistantHelpIndex.IsEmptyOrNull())
				return AssistantHelpIndex;
			return "Assistant_" + Name + ".html";
		}
	}
}
