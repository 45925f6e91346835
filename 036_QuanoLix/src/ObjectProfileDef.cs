/*
 * Holds a profile layout, made of a column count, a maximum character count, an edit view name and
 * an ordered list of group and property entries, and converts it to and from XML. The Xml property
 * routes to GetXmlString and ReadXml(string). The string reader wraps the text in a stream, finds
 * an element with a known tag and hands the positioned reader to ReadXml(XmlReader), which reads
 * the attributes and then the child entries. The property, translation and query helpers walk the
 * entries one level deep and treat groups as holders of properties.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuanoLix
{
	/// <summary>
	/// Definition of Objectprofile.
	/// (Could be used for more purpuses since added entry layout definition 2001-12-20)
	/// </summary>
	public class ObjectProfileDef : IAlfaXmlSerializable
	{
		public const string XMLTAG = "ObjectProfileDef";
	    /// <summary>
	    /// Set by ReadXml(string) before parsing starts, so it is true even if parsing then throws;
	    /// the empty-string path of the Xml setter leaves it untouched.
	    /// </summary>
	    private bool bInitialized;
        private AlfaViewEntry viewEntry;

        [JsonIgnore]
		public string XmlElementTag
		{
            get { return XMLTAG; }
        }

        [JsonIgnore]
		public AlfaViewEntry ViewEntry
		{
			get { return viewEntry; }
			set { viewEntry = value; }
		}

		/// <summary>
		/// Defaults that apply when no XML has been read or an attribute is missing.
		/// </summary>
		private int colCount = 2;
		private int maxChars = 40;

		private ProfileEntryDefArray entries = new ProfileEntryDefArray();
		private string editView = "";

		public ObjectProfileDef()
		{
		}

		#region Properties

		public ProfileEntryDefArray Entries
		{
			get { return entries; }
			set { entries = value; }
		}

		public int ColCount
		{
			get { return colCount; }
			set { colCount = value; }
		}

		public int MaxChars
		{
			get { return maxChars; }
			set { maxChars = value; }
		}

        public string EditView
        {
            get { return editView; }
            set { editView = value; }
        }

        [JsonIgnore]
		public bool Initialized
		{
			get { return bInitialized; }
		}

        [JsonIgnore]
		public string Xml
		{
			get { return GetXmlString(); }
			set
			{
				// An empty value clears the entries but keeps ColCount, MaxChars and EditView.
				if (string.IsNullOrEmpty(value))
				{
					entries.Clear();
					return;
				}
				ReadXml(value);
			}
		}

		public string GetXmlString()
		{
			// Serializes into memory, rewinds to the start and reads the bytes back as UTF-8 text.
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
			bInitialized = true;
			MemoryStream stream = null;
			StreamWriter writer = null;
			XmlTextReader Reader = null;
			try
			{
				// De MemoryStream misbruiken om een
				// XmlTextReader te maken vanuit een string.
				// Alternatief zijn alle tekens van de string vervangen met een &#nnnn;
				stream = new MemoryStream();
				writer = new StreamWriter(stream);
				writer.Write(aStr);
				writer.Flush();
				stream.Position = 0;
				Reader = new XmlTextReader(stream);
				Reader.XmlResolver = null;

				while (Reader.Read())
				{
					switch (Reader.NodeType)
					{
						case XmlNodeType.Element:
							// Three tag names are accepted, so documents whose root is
							// ObjectPropertiesDataSetDef or ObjectOverviewDef are read the same
							// way.
							if (Reader.Name == "ObjectPropertiesDataSetDef" || Reader.Name == "ObjectOverviewDef" || Reader.Name == XMLTAG)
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
				if (writer != null) writer.Close();
				if (Reader != null) Reader.Close();
			}
		}

		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("ColCount", XmlConvert.ToString(colCount));
			writer.WriteAttributeString("MaxChars", XmlConvert.ToString(maxChars));
            writer.WriteAttributeString("EditView", editView);

			for (int i = 0; i < entries.Count; i++)
			{
				entries[i].WriteXml(writer);
			}

			writer.WriteEndElement();
		}

		public void ReadXml(XmlReader reader)
		{
			// Entries are cleared first, but attributes absent from the element keep their
			// previous values.
			entries.Clear();
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "ColCount":
						// Int32.Parse throws on a non-numeric value, and the exception reaches the
						// caller.
						colCount = Int32.Parse(reader.Value);
						break;
					case "MaxChars":
						maxChars = Int32.Parse(reader.Value);
						break;
                    case "EditView":
                        editView = reader.Value;
                        break;
				}
			}

			reader.MoveToElement();
			// A self-closing element has no children; without this check, Read would move past it
			// into following nodes.
			if (reader.IsEmptyElement) return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Both the old and the new group element names are accepted; a group is
						// kept only when IsUpgraded41 reports at least one property in it.
						if (reader.Name == "ObjectPropGroupDef" || reader.Name == "ProfileGroupDef")
						{
							ProfileGroupDef group = new ProfileGroupDef();
							group.ReadXml(reader);
							if (group.IsUpgraded41())
							{
								entries.Add(group);
							}
						}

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


		/// <summary>
		/// Gets the ProfilePropertyDef of top level only
		/// Used to Edit from ProfileActions
		/// </summary>
		/// <param name="aPropName"></param>
		/// <returns></returns>
		public ProfilePropertyDef GetPropertyDef(string aPropName)
		{
			// Searches top-level entries only and returns the first one with a matching PropName,
			// or null; properties inside groups are not found.
			for (int i = 0; i < entries.Count; i++)
			{
				if (entries[i] is ProfilePropertyDef)
				{
					ProfilePropertyDef propDef = (ProfilePropertyDef)entries[i];
					if (propDef.PropName == aPropName)
					{
						return propDef;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns all properties, top level and in ProfileGroups
		/// </summary>
		/// <param name="array"></param>
		/// <returns></returns>
		public void GetAllProperties(ProfileEntryDefArray array)
		{
			// Appends to the caller's array without clearing it; group contents are added one
			// level deep, in entry order.
			for (int i = 0; i < entries.Count; i++)
			{
				if (entries[i] is ProfilePropertyDef)
				{
					array.Add(entries[i]);
				}
				else if (entries[i] is ProfileGroupDef)
				{
					array.AddRange(((ProfileGroupDef)entries[i]).Entries);
				}
			}
		}

		public AlfaStrArray GetTranslatableStrings()
		{
			AlfaStrArray translatables = new AlfaStrArray();

			// Flattens the entries one level: group captions are collected right away and group
			// members are queued in els together with the top-level entries.
			ArrayList els = new ArrayList();
			for (int i = 0; i < entries.Count; i++)
			{
				object obj = entries[i];
				if (obj is ProfileGroupDef)
				{
					ProfileGroupDef groupDef = (ProfileGroupDef)obj;
					// Group captions are added even when empty, unlike the property captions
					// below.
					translatables.Adjoin(groupDef.Caption);
					for (int j = 0; j < groupDef.Entries.Count; j++)
					{
						els.Add(groupDef.Entries[j]);
					}
				}
				else
				{
					els.Add(obj);
				}
			}

			for (int i = 0; i < els.Count; i++)
			{
				// Every entry that is not a group is cast to ProfilePropertyDef, so any other
				// entry type throws InvalidCastException.
				ProfilePropertyDef propDef = (ProfilePropertyDef)els[i];
				if (propDef.Caption != "")
				{
					translatables.Adjoin(propDef.Caption);
				}
				if (propDef.FormatString != "")
				{
					translatables.Adjoin(propDef.FormatString);
				}
			}
			return translatables;
		}

		/// <summary>
		/// Builds a tree rooted at "Profile", with one child for each top-level property that has
		/// non-empty Sql and one child for each group holding such properties. For example, a
		/// property Total with Sql in group Sales gets the Path "Profile", "Sales", while a
		/// top-level property gets just "Profile".
		/// </summary>
		public QueryInfoObject ScanForQueries()
		{
			QueryInfoObject root = new QueryInfoObject();
			root.Name = "Profile";
			root.Owner = this;

			for (int i = 0; i < entries.Count; i++)
			{
				object obj = entries[i];
				if (obj is ProfileGroupDef)
				{
					ProfileGroupDef groupDef = (ProfileGroupDef)obj;
					QueryInfoObject groupInfo = new QueryInfoObject();
					groupInfo.Owner = groupDef;
					groupInfo.Name = groupDef.Name;

					for (int j = 0; j < groupDef.Entries.Count; j++)
					{
						object obj2 = groupDef.Entries[j];
						if (obj2 is ProfilePropertyDef)
						{
							ProfilePropertyDef propDef = (ProfilePropertyDef)obj2;
							if (propDef.Sql != "")
							{
								QueryInfo info = new QueryInfo();
								info.Owner = propDef;
								info.Name = propDef.Name;
								info.Query = propDef.Sql;
								info.Path.Add(root.Name);
								info.Path.Add(groupDef.Name);
								groupInfo.AddChildInfo(info);
							}
						}
					}
					if (!QueryInfoObject.IsNullOrEmpty(groupInfo))
					{
						root.AddChildInfo(groupInfo);
					}
				}
				else if (obj is ProfilePropertyDef)
				{
					ProfilePropertyDef propDef = (ProfilePropertyDef)obj;
					if (propDef.Sql != "")
					{
						QueryInfo profileInfo = new QueryInfo();
						profileInfo.Owner = propDef;
						profileInfo.Name = propDef.Name;
						profileInfo.Query = propDef.Sql;
						profileInfo.Path.Add(root.Name);
						root.AddChildInfo(profileInfo);
					}
				}
			}
			return root;
		}
		#endregion Properties
	}
}
