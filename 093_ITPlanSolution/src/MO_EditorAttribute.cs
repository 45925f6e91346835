/*
 * Holds one editable property of a bulk-edit definition: its name, an optional query for reference
 * values and whether it may be left empty, all read from an Attribute element. A nested Query
 * element is read by MO_EditorQuery, and only its text is kept. MO_EditorAttributeArray adds a
 * typed indexer to the base object array.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class MO_EditorAttribute
	{
		public const string XMLTAG = "Attribute";

		string propName = "";
		string query = "";
		bool bCanBeNull = false;

		public MO_EditorAttribute()
		{
		}

		public string PropertyName
		{
			get
			{
				return propName;
			}
			set
			{
				propName = value;
			}
		}
		public string Query
		{
			get
			{
				return query;
			}
			set
			{
				query = value;
			}
		}
		public bool CanBeNull
		{
			get
			{
				return bCanBeNull;
			}
			set
			{
				bCanBeNull = value;
			}
		}

		#region Read/Write
		/// <summary>
		/// Reads the Property and CanBeNull attributes, where a CanBeNull value that fails to parse
		/// leaves the flag false. It then reads children until the Attribute closing tag; if there
		/// are several Query children, the last one's text wins.
		/// </summary>
		internal void ReadXml(System.Xml.XmlTextReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "Property":
						propName = reader.Value.Trim();
						break;
					case "CanBeNull":
						try
						{
							bCanBeNull = System.Xml.XmlConvert.ToBoolean(reader.Value.Trim());
						}
						catch
						{
						}
						break;
				}
			}
			// Returns to the element so that IsEmptyElement is not read from an attribute node.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case System.Xml.XmlNodeType.Element:
						if (reader.Name.Equals("Query"))
						{
							MO_EditorQuery q = new MO_EditorQuery();
							q.ReadXml(reader);
							query = q.Text;
						}
						break;
					case System.Xml.XmlNodeType.EndElement:
						if (reader.Name == XMLTAG)
							return;
						break;
				}
			}
		}
		#endregion
    }

	public class MO_EditorAttributeArray : AlfaObjectArray
	{
		public MO_EditorAttributeArray() : base(2) { }
		public MO_EditorAttributeArray(int aSize) : base(aSize) { }
		public new MO_EditorAttribute this[int index]
		{
			get
			{
				return (MO_EditorAttribute)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
	}
}
