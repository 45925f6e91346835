/*
 * Holds the settings of one profile entry and copies them to and from XML attributes. String
 * setters turn null into "", so IsUpgraded41 and WriteXml can compare against "". ReadXml takes
 * attributes by name, ignores unknown ones, then reads on to the element's end tag. WriteXml
 * writes Caption and PropName in every case, and the other attributes only when they differ from
 * their defaults.
 */
using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// Definition of ProfilePropertyDef: one value shown in an object profile, either a property
	/// of the object's class (PropName) or the result of a query (Sql).
	/// </summary>
	public class ProfilePropertyDef : ProfileEntryDef, IAlfaXmlSerializable
	{
		/// <summary>
		/// Element name that WriteXml opens and XmlElementTag reports.
		/// </summary>
		public const string XMLTAG = "ProfilePropDef";

		/// <summary>
		/// Written by name into the SqlType attribute, and parsed back without regard to case.
		/// </summary>
		public enum SqlTypes
		{
			Query = 0,
			AttributeQuery = 1,
		}

		/// <summary>
		/// The string and bool defaults match what WriteXml leaves out. A fresh instance that reads
		/// an element lacking an attribute therefore keeps the same value that was written.
		/// </summary>
		private string propName = "";
		private string showProps = "";
		private string sortProps = "";
		private string sql = "";
		private SqlTypes sqlType = SqlTypes.Query;
		private string formatString = "";
		private bool bTranslateMM = false;
		private bool bNavigate = false;
		private bool bSeparateRow = false;
		private bool bMandatory = false;
		private bool bUseRichText = false;

		[Newtonsoft.Json.JsonIgnore]
		public string XmlElementTag
		{
			get { return XMLTAG; }
		}

		public ProfilePropertyDef() : base()
		{
		}

		/// <summary>
		/// Copies the base fields (caption, picture, bShowInPreview, bCustom, level) as well as
		/// this class's own fields; a null aProp throws NullReferenceException.
		/// </summary>
		public ProfilePropertyDef(ProfilePropertyDef aProp) : base()
		{
			caption = aProp.caption;
			picture = aProp.picture;
			bShowInPreview = aProp.bShowInPreview;
			bCustom = aProp.bCustom;
			level = aProp.level;
			propName = aProp.propName;
			showProps = aProp.showProps;
			sortProps = aProp.sortProps;
			sql = aProp.sql;
			sqlType = aProp.sqlType;
			formatString = aProp.formatString;
			bTranslateMM = aProp.bTranslateMM;
			bNavigate = aProp.bNavigate;
			bSeparateRow = aProp.bSeparateRow;
			bMandatory = aProp.bMandatory;
			bUseRichText = aProp.bUseRichText;
		}

		#region Properties

		public string PropName
		{
			get { return propName; }
			set { propName = value ?? ""; }
		}
		public string ShowProps
		{
			get { return showProps; }
			set { showProps = value ?? ""; }
		}
		public string SortProps
		{
			get { return sortProps; }
			set { sortProps = value ?? ""; }
		}
		public string Sql
		{
			get { return sql; }
			set { sql = value ?? ""; }
		}
		public SqlTypes SqlType
		{
			get { return sqlType; }
			set { sqlType = value; }
		}
		public string FormatString
		{
			get { return formatString; }
			set { formatString = value ?? ""; }
		}
		public bool TranslateMM
		{
			get { return bTranslateMM; }
			set { bTranslateMM = value; }
		}
		public bool Navigate
		{
			get { return bNavigate; }
			set { bNavigate = value; }
		}
		public bool SeparateRow
		{
			get { return bSeparateRow; }
			set { bSeparateRow = value; }
		}
		public bool Mandatory
		{
			get { return bMandatory; }
			set { bMandatory = value; }
		}
		public bool UseRichText
		{
			get { return bUseRichText; }
			set { bUseRichText = value; }
		}

		#endregion Properties

		/// <summary>
		/// An entry counts as upgraded only when it names something to show: a property or a query.
		/// </summary>
		public bool IsUpgraded41()
		{
			// Comparing with "" is enough because the setters and ReadXml never store null.
			// Example: PropName "" with a non-empty Sql returns true.
			return propName != "" || sql != "";
		}

		public override void ReadXml(XmlReader reader)
		{
			// Attributes are visited by index, and names not listed leave their fields unchanged.
			// XmlConvert.ToBoolean throws FormatException on text other than true, false, 1 or 0.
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
						bShowInPreview = XmlConvert.ToBoolean(reader.Value);
						break;
					case "PropName":
						propName = reader.Value;
						break;
					case "ShowProps":
						showProps = reader.Value;
						break;
					case "SortProps":
						sortProps = reader.Value;
						break;
					case "Sql":
						sql = reader.Value;
						break;
					case "SqlType":
						SqlTypes aType;
						// A name that does not parse keeps the current sqlType. A numeric string
						// also parses, so "1" gives AttributeQuery.
						if (Enum.TryParse(reader.Value, true, out aType))
							sqlType = aType;
						break;
					case "FormatString":
						formatString = reader.Value;
						break;
					case "TranslateMM":
						bTranslateMM = XmlConvert.ToBoolean(reader.Value);
						break;
					case "Navigate":
						bNavigate = XmlConvert.ToBoolean(reader.Value);
						break;
					case "SeparateRow":
						bSeparateRow = XmlConvert.ToBoolean(reader.Value);
						break;
					case "Mandatory":
						bMandatory = XmlConvert.ToBoolean(reader.Value);
						break;
					case "UseRichText":
						bUseRichText = XmlConvert.ToBoolean(reader.Value);
						break;
				}
			}
			// Returns the reader from the last attribute to the element itself, so that
			// IsEmptyElement and Depth describe the element.
			reader.MoveToElement();
			// A property has no child elements of its own; it stops on its own end tag, so the
			// caller's next Read continues after it.
			if (!reader.IsEmptyElement)
			{
				// The start tag's depth marks the end: only an end tag at this depth stops the
				// loop. Nested elements, even ones with the same name, are read past.
				int depth = reader.Depth;
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
						break;
				}
			}
		}

		public override void WriteXml(AlfaXmlWriter writer)
		{
			// Caption and PropName are written even when empty, so the element always carries
			// both.
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("Caption", caption);
			if (picture != "")
				writer.WriteAttributeString("Picture", picture);
			if (bShowInPreview)
				writer.WriteAttributeString("ShowInPreview", XmlConvert.ToString(bShowInPreview));
			writer.WriteAttributeString("PropName", propName);
			if (showProps != "")
				writer.WriteAttributeString("ShowProps", showProps);
			if (sortProps != "")
				writer.WriteAttributeString("SortProps", sortProps);
			// SqlType is written only together with a query. An entry with an empty Sql and
			// AttributeQuery therefore reads back as Query.
			if (sql != "")
			{
				writer.WriteAttributeString("Sql", sql);
				writer.WriteAttributeString("SqlType", sqlType.ToString());
			}
			if (formatString != "")
				writer.WriteAttributeString("FormatString", formatString);
			if (bTranslateMM)
				writer.WriteAttributeString("TranslateMM", XmlConvert.ToString(bTranslateMM));
			if (bNavigate)
				writer.WriteAttributeString("Navigate", XmlConvert.ToString(bNavigate));
			if (bSeparateRow)
				writer.WriteAttributeString("SeparateRow", XmlConvert.ToString(bSeparateRow));
			if (bMandatory)
				writer.WriteAttributeString("Mandatory", XmlConvert.ToString(bMandatory));
			if (bUseRichText)
				writer.WriteAttributeString("UseRichText", XmlConvert.ToString(bUseRichText));
			writer.WriteEndElement();
		}
	}
}
