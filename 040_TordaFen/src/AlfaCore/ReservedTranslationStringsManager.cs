/*
 * Loads the reserved translation strings from the model's ReservedTranslationStrings XML object.
 * Its text is encoded as UTF-8 and parsed with an XmlTextReader, and each ReservedString element,
 * matched case-insensitively, becomes a ReservedString filled through XmlSerializableUtils.
 * WriteXml emits the same element name, with Name and ValidateEncoded attributes and the flag in
 * XmlConvert form.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

namespace AlfaCore
{
	/// <summary>
	/// This class is used to manage the Reserved Stings in the Translation Mechanism
	/// </summary>
    public class ReservedTranslationStringsManager
    {
		public static List<ReservedString> ReadReserverdStrings(AlfaModelSource ms)
		{
			List<ReservedString> retVal = new List<ReservedString>();
			AlfaXmlObject rs = ms.ViewManager.GetXmlObjectDef(ReservedString.XMLOBJECT);
			// A missing object, or a definition that is null, empty or whitespace, yields an empty
			// list rather than an error.
			if (rs != null && !string.IsNullOrWhiteSpace(rs.XmlDef))
			{
				using (MemoryStream ms2 = new MemoryStream(Encoding.UTF8.GetBytes(rs.XmlDef)))
				{
					using (XmlTextReader reader = new XmlTextReader(ms2))
					{
						// A null XmlResolver stops the reader from fetching external DTDs or
						// entities referenced in the definition.
						reader.XmlResolver = null;
						while (reader.Read())
						{
							if(reader.NodeType == XmlNodeType.Element &&
								String.Compare(reader.Name, ReservedString.XMLTAG, StringComparison.InvariantCultureIgnoreCase) == 0)
							{
								ReservedString newRs = new ReservedString();
								newRs.ReadXml(reader);
								retVal.Add(newRs);
							}
						}
					}
				}
			}
			return retVal;
		}
	}

	public class ReservedString
	{
		public const string XMLOBJECT = "ReservedTranslationStrings";
		public const string XMLTAG = "ReservedString";

		private string name = "";
		private bool validateEncoded;
		public string Name
		{
			get => name;
		}
		public bool ValidateEncoded
		{
			get => this.validateEncoded;
		}

		public ReservedString()
		{
		}

		public ReservedString(string name, bool validateEncoded)
		{
			this.name = name;
			this.validateEncoded = validateEncoded;
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			
			xmlWriter.WriteAttributeString("Name", this.name);
			xmlWriter.WriteAttributeString("ValidateEncoded", 
				System.Xml.XmlConvert.ToString(validateEncoded));

			xmlWriter.WriteEndElement();
		}

		public void ReadXml(XmlReader reader)
		{
			XmlSerializableUtils.GetStringValue(reader, "Name", out this.name);
			XmlSerializableUtils.GetBoolValue(reader, "ValidateEncoded", out this.validateEncoded);
		}
	}
}
