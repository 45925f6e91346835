/*
 * Describes one database table as a name, owner and creation text plus untyped lists of
 * AlfaDbColumn and AlfaDbIndex entries. Each index is stamped with the table name when it is added
 * or read, which ties the key to its table. ReadXml consumes a Table element's Name attribute and
 * its Column and Key children, and WriteXml emits the same shape with columns before keys.
 */
using QuanoLix;
using System.Collections;
using System.Xml;

namespace AlfaCore
{
	public class AlfaDbTable : IAlfaXmlSerializable
	{
		public bool IgnoreDuplicateIndex { get; set; }

		protected string	name = "";
		protected string	owner = "";
		protected string	created = "";

		/// <summary>
		/// These lists hold AlfaDbColumn and AlfaDbIndex objects; the accessors cast on read, so
		/// any other element type throws InvalidCastException.
		/// </summary>
		protected ArrayList	columns = new ArrayList();
		protected ArrayList	indices = new ArrayList();

		public AlfaDbTable()
		{
		}

		public AlfaDbTable(string aName)
		{
			name = aName;
		}

		#region Properties
		public string Name {get{return name;} set{name=value;}}
		public string Owner {get{return owner;} set{owner=value;}}
		public string Created {get{return created;} set{created=value;}}
		/// <summary>
		/// ReadXml adds through these virtual properties, whereas WriteXml reads the fields
		/// directly.
		/// </summary>
		public virtual ArrayList	Columns {get{return columns;} set {columns=value;}}
		public virtual ArrayList	Indices {get{return indices;} set {indices=value;}}
		#endregion

		public AlfaDbColumn GetColumn(int iCln)
		{
			return (AlfaDbColumn)columns[iCln];
		}

		public AlfaDbIndex GetIndex(int iCln)
		{
			return (AlfaDbIndex)indices[iCln];
		}

		public void AddColumn(AlfaDbColumn aColumn)
		{
			columns.Add(aColumn);
		}

		public void AddIndex(AlfaDbIndex anIndex)
		{
			// The name is copied at add time, so renaming the table later does not update indexes
			// already added.
			anIndex.TableName = name;
			indices.Add(anIndex);
		}
		#region Inherited Methods
		/// <summary>
		/// Returns the column name.
		/// </summary>
		/// <param name="iColumn">Column number</param>
		/// <returns>Column name</returns>
		public virtual string ColumnName(int iColumn)
		{
			return((AlfaDbColumn)columns[iColumn]).Name;
		}
		/// <summary>
		/// Returns the type of the column's values.
		/// </summary>
		/// <param name="iField">Number of column to query.</param>
		/// <returns>Type of column.</returns>
		public virtual System.Type	ColumnType(int iField)
		{
			return(null);
		}

		public virtual AlfaDbColumnType ColumnDbType(int iCln)
		{
			return ((AlfaDbColumn)columns[iCln]).DbType;
		}

		public virtual string ColumnDbTypeName(int iCln)
		{
			return AlfaDbColumn.GetColumnTypeName(((AlfaDbColumn)columns[iCln]).DbType);
		}

		public virtual int ColumnsCount()
		{
			return columns.Count;
		}

		public virtual int IndicesCount()
		{
			return indices.Count;
		}

		public virtual void ReadXml(XmlReader reader)
		{
			for (int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name") 
				{
					name = reader.Value;
				}
			}
			reader.MoveToElement();
			// A self-closing Table element has no children, so reading stops here.
			if (reader.IsEmptyElement)
				return;
			// Starts on the Table element itself and reads forward through its children until the
			// matching end tag or the end of input.
			do 
			{
				if (reader.NodeType == XmlNodeType.Element) 
				{
					if (reader.Name.Equals("Column")) 
					{   // element tag
						AlfaDbColumn aColumn = new AlfaDbColumn();
						aColumn.ReadXml(reader);
						Columns.Add(aColumn);
					}
					else if (reader.Name.Equals("Key")) 
					{
						AlfaDbIndex aIndex = new AlfaDbIndex();
						aIndex.ReadXml(reader);
						// Assigned after the key's own ReadXml, using the name read from the Table
						// attributes above.
						aIndex.TableName = name;
						Indices.Add(aIndex);
					}
				} 
				else if (reader.NodeType == XmlNodeType.EndElement) 
				{
					if (reader.Name.Equals("Table")) 
					{   // element tag
						break;
					}
				}
			} while (reader.Read());
		}

		#region XMLSerializable Members

		public string XmlElementTag
		{
			get{return "Table";}
		}

		public virtual void WriteXml(QuanoLix.AlfaXmlWriter writer)
		{
			writer.WriteStartElement("Table");
			WriteAttrXml(writer);
			
			for (int i=0; i<columns.Count; i++)
				((AlfaDbColumn)columns[i]).WriteXml(writer);

			for (int i=0; i<indices.Count; i++)
				((AlfaDbIndex)indices[i]).WriteXml(writer);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Called between WriteStartElement and the child elements, so overrides can add attributes
		/// to the Table start tag.
		/// </summary>
		public virtual void WriteAttrXml(QuanoLix.AlfaXmlWriter writer)
		{
			writer.WriteAttributeString("Name", name);
		}

		#endregion

		#endregion
	}
}
