/*
 * Defines the shared base for profile entries: a caption with picture, preview and custom flags,
 * plus XML string round-tripping that defers to the subclasses' WriteXml and ReadXml(XmlReader),
 * which do nothing in the base. ProfileEntryDefArray is the list type used for entries.
 * ProfileGroupDef is an entry that holds a list of properties, reads and writes them as nested
 * elements, and filters them by show type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace QuanoLix
{
	/// <summary>
	/// Definition of ProfileEntryDef
	/// </summary>
	public abstract class ProfileEntryDef
	{
		protected string caption = "";
		protected string picture = "";
		protected bool bShowInPreview = false;
		protected bool bCustom = false;
		protected int level = 0;

		protected ProfileEntryDef()
		{
		}

		public override string ToString()
		{
			return Name.ToString();
		}

		public string Name
		{
			get
			{
                // Derived from the caption: commas become '|' and spaces '_', so "Net, total"
                // gives "Net|_total".
                return caption.Replace(",", "|").Replace(" ","_");
			}
		}

		public int Level
		{
			get { return level; }
			set { level = value; }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}
		public string Picture
		{
			get { return picture; }
			set { picture = value; }
		}
		public bool ShowInPreview
		{
			get { return bShowInPreview; }
			set { bShowInPreview = value; }
		}
		public bool IsCustom
		{
			get { return bCustom; }
			set { bCustom = value; }
		}

		public string Xml
		{
			get { return GetXmlString(); }
			set
			{
				// Unlike ObjectProfileDef.Xml, an empty value is ignored and leaves the entry
				// unchanged.
				if (string.IsNullOrEmpty(value)) return;
				ReadXml(value);
			}
		}

		public string GetXmlString()
		{
			MemoryStream stream = new MemoryStream(1024);
			try
			{
				AlfaXmlWriter Writer = new AlfaXmlWriter(stream, Encoding.UTF8);
				WriteXml(Writer);
				Writer.Flush();
				stream.Position = 0;
				StreamReader Reader = new StreamReader(stream, Encoding.UTF8);
				return Reader.ReadToEnd();
			}
			finally
			{
				stream.Close();
			}
		}

		public void ReadXml(string aStr)
		{
			MemoryStream stream = null;
			try
			{
				// De MemoryStream misbruiken om een
				// XmlTextReader te maken vanuit een string.
				// Alternatief zijn alle tekens van de string vervangen met een &#nnnn;
				stream = new MemoryStream();
				StreamWriter writer = new StreamWriter(stream);
				writer.Write(aStr);
				writer.Flush();
				stream.Position = 0;
				XmlTextReader Reader = new XmlTextReader(stream);
				Reader.XmlResolver = null;

				while (Reader.Read())
				{
					switch (Reader.NodeType)
					{
						case XmlNodeType.Element:
							// Only these two element names trigger reading; ReadXml(XmlReader) is
							// virtual, so the subclass decides how the element is parsed.
							if (Reader.Name == "ProfileGroupDef" || Reader.Name == "ProfilePropertyDef")
							{
								ReadXml(Reader);
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (stream != null) stream.Close();
			}
		}

		/// <summary>
		/// The base writes and reads nothing; subclasses override both methods.
		/// </summary>
		public virtual void WriteXml(AlfaXmlWriter writer)
		{
		}

		public virtual void ReadXml(XmlReader reader)
		{
		}

		/// <summary>
		/// Profile always shows, Preview needs ShowInPreview, MandateProfile excludes custom
		/// entries, and MandatePreview needs both conditions; any other show type is refused.
		/// </summary>
		public bool IsShowAllowed(AlfaShowType aType)
		{
			switch (aType)
			{
				case AlfaShowType.Profile:
					return true;
				case AlfaShowType.Preview:
					return ShowInPreview;
				case AlfaShowType.MandateProfile:
					return !IsCustom;
				case AlfaShowType.MandatePreview:
					return ShowInPreview & !IsCustom;
				default:
					return false;
			}
		}
	}

    public class ProfileEntryDefArray : List<ProfileEntryDef>
	{
		public ProfileEntryDefArray() : base()
		{
		}
	}
	/// <summary>
	/// Definition of ProfileGroupDef
	/// </summary>
	public class ProfileGroupDef : ProfileEntryDef, IAlfaXmlSerializable
	{
		public const string XMLTAG = "ProfileGroupDef";

		[JsonIgnore]
		public string XmlElementTag
		{
			get { return XMLTAG; }
		}

		private ProfileEntryDefArray entries = new ProfileEntryDefArray();

		public ProfileGroupDef() : base()
		{
		}

		/// <summary>
		/// Copies the group's fields and deep-copies only the ProfilePropertyDef entries through
		/// their copy constructor; nested groups and other entry types are dropped.
		/// </summary>
		public ProfileGroupDef(ProfileGroupDef aGroup)
		{
			caption = aGroup.caption;
			picture = aGroup.picture;
			bShowInPreview = aGroup.ShowInPreview;
			bCustom = aGroup.bCustom;
			level = aGroup.level;

			for (int i = 0; i < aGroup.entries.Count; i++)
			{
				if (aGroup.entries[i] is ProfilePropertyDef)
				{
					ProfilePropertyDef prop = new ProfilePropertyDef((ProfilePropertyDef)aGroup.entries[i]);
					entries.Add(prop);
				}
			}
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// True when the group holds at least one entry; the XML readers use this to discard empty
		/// groups.
		/// </summary>
		public bool IsUpgraded41()
		{
			if (entries.Count == 0)
			{
				return false;
			}
			return true;
		}
			
			#region Properties

		public ProfileEntryDefArray Entries
		{
			get { return entries; }
			set { entries = value; }
		}

		public override void ReadXml(XmlReader reader)
		{
			// Entries are cleared, but Caption, Picture and ShowInPreview keep their earlier
			// values when their attributes are missing; IsCustom and Level are never read from
			// XML.
			entries.Clear();
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "Caption":
						caption = reader.Value;
						break;
					case "Picture":
						picture = reader.Value;
						break;
					case "ShowInPreview":
						// XmlConvert.ToBoolean accepts true, false, 1 and 0, and throws
						// FormatException on anything else.
						bShowInPreview = XmlConvert.ToBoolean(reader.Value);
						break;
				}
			}

			reader.MoveToElement();
			// A self-closing group has no properties, so it fails IsUpgraded41 in the calling
			// reader.
			if (reader.IsEmptyElement) return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Both the old and the new property element names are accepted.
						if (reader.Name == "ObjectPropDef" || reader.Name == "ProfilePropDef")
						{
							ProfilePropertyDef property = new ProfilePropertyDef();
							property.ReadXml(reader);
							if (property.IsUpgraded41())
							{
								entries.Add(property);
							}
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		public override void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("Caption", caption);
			// Picture and ShowInPreview are written only when set, so a default group writes just
			// its caption; when read back, the missing attributes leave the defaults in place.
			if (picture != "")
			{
				writer.WriteAttributeString("Picture", picture);
			}
			if (bShowInPreview)
			{
				writer.WriteAttributeString("ShowInPreview", XmlConvert.ToString(bShowInPreview));
			}
			for (int i = 0; i < entries.Count; i++)
			{
				entries[i].WriteXml(writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Json.NET calls ShouldSerialize methods by property name, so Name, Level, IsCustom and
		/// Xml are left out of the JSON output for groups.
		/// </summary>
		public bool ShouldSerializeName()
		{
			return false;
		}
		public bool ShouldSerializeLevel()
		{
			return false;
		}
		public bool ShouldSerializeIsCustom()
		{
			return false;
		}
		public bool ShouldSerializeXml()
		{
			return false;
		}

		public bool ShouldDeserializeName()
		{
			return false;
		}
		public bool ShouldDeserializeLevel()
		{
			return false;
		}
		public bool ShouldDeserializeIsCustom()
		{
			return false;
		}
		public bool ShouldDeserializeXml()
		{
			return false;
		}

		/// <summary>
		/// Casts every entry to ProfilePropertyDef, so an entry of any other type throws
		/// InvalidCastException; only entries whose IsShowAllowed accepts aType are returned, in
		/// their original order.
		/// </summary>
		public ArrayList GetProperties(AlfaShowType aType)
		{
			ArrayList array = new ArrayList();
			for (int i = 0; i < entries.Count; i++)
			{
				ProfilePropertyDef prop = (ProfilePropertyDef)entries[i];
				if (prop.IsShowAllowed(aType))
				{
					array.Add(prop);
				}
			}
			return array;
		}

		#endregion Properties
	}
}
