/*
 * Holds one icon of a group (name, caption, picture name and accessibility) and stores it as the
 * attributes of a single XML element. The string setters turn null into "".
 */
using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// One icon of an icon group (icon gallery): its name, the caption shown for it, the picture
	/// of the icon manager it shows and its accessibility.
	/// </summary>
	public class AlfaIconDef : IAlfaXmlSerializable
	{
		public const string XMLTAG = "AlfaIconDef";
		public string XmlElementTag { get { return XMLTAG; } }

		private string name = "";
		private string caption = "";
		private string picture = "";
		private AlfaAccessibility accessibility = AlfaAccessibility.Public;

		public AlfaIconDef()
		{
		}

		public string Name
		{
			get { return name; }
			set { name = value ?? ""; }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value ?? ""; }
		}

		/// <summary>The name of the picture in the icon manager.</summary>
		public string Picture
		{
			get { return picture; }
			set { picture = value ?? ""; }
		}

		public AlfaAccessibility Accessibility
		{
			get { return accessibility; }
			set { accessibility = value; }
		}

		public override string ToString()
		{
			return name;
		}

		public void ReadXml(XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				// Attributes other than these four are ignored. A missing one leaves its field as
				// it was, which for a new object is the default.
				if (reader.Name == "Name")
					name = reader.Value;
				else if (reader.Name == "Caption")
					caption = reader.Value;
				else if (reader.Name == "Picture")
					picture = reader.Value;
				else if (reader.Name == "Accessibility")
					accessibility = AccessibilityUtils.Parse(reader.Value);
			}
			// Moves back to the element so that IsEmptyElement and Depth describe it rather than
			// the last attribute read.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			// Skips any child content up to the end tag at this element's own depth and leaves the
			// reader there, so the caller's loop continues after this element.
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
					return;
			}
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Caption", caption);
			xmlWriter.WriteAttributeString("Picture", picture);
			xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
			xmlWriter.WriteEndElement();
		}
	}
}
