/*
 * Holds a culture number, source, user name and user reference as attributes of one element named
 * by XMLTAG. WriteXml writes all four attributes, and ReadXml reads them back, restoring defaults
 * only for Culture and Source before it parses.
 */
using QuanoLix;
using System;
using System.Xml;

namespace AlfaCore {
	[Serializable]
	public class AlfaTranslationManagerGetAutoTranslationsInfo: IAlfaXmlSerializable {
		public static string XMLTAG = "AlfaTranslationManagerGetAutoTranslationsInfo";
		public string XmlElementTag => XMLTAG;

		public int Culture = 1033;
		public string Source = "";
		public string UserName = "";
		public string UserReference = "0-0-0";

		public AlfaTranslationManagerGetAutoTranslationsInfo() { 
		}

		// Deserialization
		public void ReadXml(XmlReader reader) {
			Culture = 1033;
			Source = "";
			string attr = reader.GetAttribute("Culture");
			if ( attr != null ) {
				// If parsing fails, TryParse sets Culture to 0, not 1033.
				_ = int.TryParse(attr, out Culture);
			}
			attr = reader.GetAttribute("Source");
			if ( attr != null ) {
				Source = attr;
			}
			// UserName and UserReference are not reset first, so a missing attribute keeps the
			// value the instance already held.
			attr = reader.GetAttribute("UserName");
			if ( attr != null ) {
				UserName = attr;
			}
			attr = reader.GetAttribute("UserReference");
			if ( attr != null ) {
				UserReference = attr;
			}
			// A self-closing element has no children, so reading stops here with the reader left
			// on that element.
			if ( reader.IsEmptyElement ) { return; }
			// Child content is skipped by reading to the end of the reader.
			while ( reader.Read() ) {
			}
		}

		// Serialization
		public void WriteXml(AlfaXmlWriter writer) {
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("Culture", Culture.ToString());
			writer.WriteAttributeString("Source", Source);
			writer.WriteAttributeString("UserName", UserName);
			writer.WriteAttributeString("UserReference", UserReference);
			writer.WriteEndElement();
		}

	}
}
