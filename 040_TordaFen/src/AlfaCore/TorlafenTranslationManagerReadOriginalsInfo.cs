/*
 * Stores the culture number, source, user name and user reference of a request and moves them to
 * and from attributes of a single XMLTAG element. WriteXml emits all four, while ReadXml first
 * resets Culture to 1033 and Source to empty, then copies whichever attributes are present.
 */
using QuanoLix;
using System;
using System.Xml;

namespace AlfaCore {
	[Serializable]
	public class AlfaTranslationManagerReadOriginalsInfo: IAlfaXmlSerializable {
		public static string XMLTAG = "AlfaTranslationManagerReadOriginalsInfo";
		public string XmlElementTag => XMLTAG;

		public int Culture = 1033;
		public string Source = "";
		public string UserName = "";
		public string UserReference = "0-0-0";

		public AlfaTranslationManagerReadOriginalsInfo() { 
		}

		// Deserialization
		public void ReadXml(XmlReader reader) {
			Culture = 1033;
			Source = "";
			string attr = reader.GetAttribute("Culture");
			if ( attr != null ) {
				// An unparsable Culture becomes 0 after TryParse fails.
				_ = int.TryParse(attr, out Culture);
			}
			attr = reader.GetAttribute("Source");
			if ( attr != null ) {
				Source = attr;
			}
			// A missing UserName or UserReference leaves that field's previous value in place.
			attr = reader.GetAttribute("UserName");
			if ( attr != null ) {
				UserName = attr;
			}
			attr = reader.GetAttribute("UserReference");
			if ( attr != null ) {
				UserReference = attr;
			}
			// An empty element ends the read at once, since no content follows it.
			if ( reader.IsEmptyElement ) { return; }
			// Consumes the rest of the reader; child nodes carry nothing.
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
