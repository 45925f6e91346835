/*
 * Holds the settings of one custom relation and fills them from an XML element. These settings are
 * the target class, the forward and back property, the shown and sorted properties, caption, hint,
 * editability, type info, a profile list and an optional query. ReadXml must be called with the
 * reader on the relation element. It reads the attributes first, then the child elements up to an
 * end tag, and parses only a Query child.
 */
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaCustomRelation  
	{
//-------------------------- Class attributes --------------------------------
		private	  string name="";
		private   string className="";
		private   string property="";
		private   string backProperty="";
		private	  string showProps="";
		private   string sortProps="";
		private   string caption = "";
		private   string hint="";
		private	  bool bEditable;
		private   string typeInfo="";
		/// <summary>
		/// Starts as an empty list, so Profiles is not null before ReadXml runs; a Profiles
		/// attribute replaces it with a new list split on commas.
		/// </summary>
		private	  AlfaStrArray profiles= new AlfaStrArray();
		/// <summary>
		/// Stays null unless a Query child element is read.
		/// </summary>
		private   AlfaSearchEntry query;
//--------------------------- Class methods --------------------------------
		public AlfaCustomRelation()
		{
		}
		public string Name
		{
			get { return name;}
			set { name = value;}
		}
		public string ClassName
		{
			get { return className;}
			set { className = value;}
		}
		public string Property
		{
			get { return property;}
			set { property = value;}
		}
		public string BackProperty
		{
			get { return backProperty;}
			set { backProperty = value;}
		}
		public string TypeInfo
		{
			get { return typeInfo;}
			set { typeInfo = value;}
		}
		public AlfaSearchEntry Query
		{
			get { return query;}
			set { query = value;}
		}
		public string ShowProps
		{
			get { return showProps;}
			set { showProps = value;}
		}
		public string SortProps
		{
			get { return sortProps;}
			set { sortProps = value;}
		}
		public string Caption
		{
			get { return caption;}
			set { caption = value;}
		}
		public string Hint
		{
			get { return hint;}
			set { hint = value;}
		}
		public bool Editable
		{
			get { return bEditable;}
			set { bEditable = value;}
		}
		public AlfaStrArray Profiles
		{
			get { return profiles;}
		}

		public void ReadXml(XmlTextReader reader)
		{			
			// Attribute names that match no case fall through the switch and are ignored.
			for(int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch(reader.Name)
				{	
				case "Name":
					name = reader.Value;
					break;
				case "ClassName":
					className = reader.Value;
					break;
				case "Property":
					property = reader.Value;
					break;
				case "BackProperty":
					backProperty = reader.Value;
					break;
				case "TypeInfo":
					typeInfo = reader.Value;
					break;
				case "ShowProps":
					showProps = reader.Value;
					break;
				case "SortProps":
					sortProps = reader.Value;
					break;				
				case "Editable":
					// XmlConvert.ToBoolean accepts only true, false, 1 or 0 and throws
					// FormatException otherwise; this method does not catch it.
					bEditable = XmlConvert.ToBoolean(reader.Value);
					break;
				case "Caption":
					caption = reader.Value;
					break;
				case "Hint":
					hint = reader.Value;
					break;
				case "Profiles":
					profiles = new AlfaStrArray(reader.Value, ',');
					break;
				}
			}
			// IsEmptyElement reports on the element node, not on an attribute, so the reader must
			// move back first. A self-closing element has no children and no end tag, so reading
			// on would run into the following nodes.
			reader.MoveToElement();
			if(reader.IsEmptyElement) return;
			while(reader.Read())
			{
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:
					if(reader.Name == "Query")
					{
						AlfaSearchEntry pQuery = new AlfaSearchEntry();
						pQuery.ReadXml(reader);
						query = pQuery;
					}
					break;
				// Returns at the first end tag met. A non-Query child with its own end tag also
				// stops reading here.
				case XmlNodeType.EndElement:
					return;
				}
			}
		}
	}
}
