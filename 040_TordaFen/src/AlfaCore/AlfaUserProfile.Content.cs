using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaUserProfile
	{
		/// <summary>Appends a new top-level menu item of the given type and caption.</summary>
		public ProfileMenuItem AddMenuItem(ProfileMenuItem.Types aType, string aCaption)
		{
			ProfileMenuItem item = new ProfileMenuItem { Type = aType, Caption = aCaption ?? "" };
			menu.Items.Add(item);
			return item;
		}

		public ProfileMenuItem AddMenuItem(string aCaption = "New Menu Item")
		{
			return AddMenuItem(ProfileMenuItem.Types.Item, aCaption);
		}

		/// <summary>Writes the profile (settings and menu) inside an AlfaUserProfile element, as copied to the clipboard.</summary>
		public void WriteContentXml(AlfaXmlWriter aWriter)
		{
			aWriter.WriteStartElement("AlfaUserProfile");
			WriteXml(aWriter);
			aWriter.WriteEndElement();
		}

		/// <summary>Reads what <see cref="WriteContentXml"/> wrote; the reader stands on the AlfaUserProfile element.</summary>
		public void ReadContentXml(XmlReader aReader)
		{
			if (aReader.IsEmptyElement)
				return;
			aReader.Read();
			ReadXml(aReader);
		}
	}
}
