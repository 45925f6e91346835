using System;
using System.Resources;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Contains specification for database index.
	/// </summary>
	public partial class AlfaDbIndex : IAlfaXmlSerializable
	{
		/// <summary>
		/// Gets or sets the table name to which index is referenced.
		/// </summary>
		public string TableName
		{
			get
			{
				return tableName;
			}
			set
			{
				tableName = value;
			}
		}

		/// <summary>
		/// Gets the names of columns from foreign table which form foreign key.
		/// </summary>
        public AlfaStrArray ReferencedColumnNames
		{
			get
			{
				return referencedColumnNames;
			}
		}
  
		/// <summary>
		/// Gets or sets the name of the index.
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
    
		/// <summary>
		/// Gets or sets whether index is primary.
		/// </summary>
		public bool Prim
		{
			get
			{
				// Prim and Unique are two views of indexType. Their setters ignore the value, so
				// setting either to false still sets that type.
				return (indexType == AlfaDbIndexType.Primary);
			}
			set
			{
				indexType = AlfaDbIndexType.Primary;
			}
		}
  
		/// <summary>
		/// Gets or sets whether index is unique.
		/// </summary>
		public bool Unique
		{
			get
			{
				return (indexType == AlfaDbIndexType.Unique);
			}
			set
			{
				indexType = AlfaDbIndexType.Unique;
			}
		}
    
		/// <summary>
		/// Gets or sets whether order of sorting is descendant.
		/// </summary>
		public bool Desc
		{
			get
			{
				return bDesc;
			}
			set
			{
				bDesc = value;
			}
		}
  
		/// <summary>
		/// Gets or sets the type of index.
		/// </summary>
		public AlfaDbIndexType IndexType
		{
			get
			{
				return indexType;
			}
			set
			{
				indexType = value;
			}
		}
  
		/// <summary>
		/// Gets or sets whether sorting is case insensitive.
		/// </summary>
		public bool CaseIns
		{
			get
			{
				return bCaseIns;
			}
			set
			{
				bCaseIns = value;
			}
		}
    
		/// <summary>
		/// Gets the names of columns in the index.
		/// </summary>
		public AlfaStrArray ColumnNames
		{
			get
			{
				return columnNames;
			}
		}
  
		/// <summary>
		/// Gets the numbers of columns in the index.
		/// </summary>
		public AlfaIntArray ColumnNums
		{
			get
			{
				return columnNums;
			}
		}
    
		/// <summary>
		/// Gets or sets the string representation of the referenced table.
		/// </summary>
		public string ReferencedTable
		{
			get
			{
				return referencedTable;
			}
			set
			{
				referencedTable = value;
			}
		}
    
		// members
		protected string name = "";
		/// <summary>
		/// TableName is not written to or read from XML.
		/// </summary>
		protected string tableName = "";
		protected AlfaDbIndexType indexType;
		protected bool bDesc;
		protected bool bCaseIns;
        protected AlfaStrArray columnNames = new AlfaStrArray();
        protected AlfaIntArray columnNums = new AlfaIntArray();
		protected string referencedTable = "";
        protected AlfaStrArray referencedColumnNames = new AlfaStrArray();

		/// <summary>
		/// Initializes this.
		/// </summary>
		public AlfaDbIndex(){}


		/// <summary>
		/// Initializes this instance by the parameters given.
		/// </summary>
		/// <param name="aName">Index Name.</param>
		/// <param name="anIndexType">Index Type.</param>
		/// <param name="aDesc"><b>True</b> if index has descending order.</param>
		/// <param name="aCaseIns">Indicates if index is case-insensitive.</param>
		public AlfaDbIndex(string aName, AlfaDbIndexType anIndexType,
			bool aDesc, bool aCaseIns) 
		{
			name = aName;
			indexType = anIndexType;
			bDesc = aDesc;
			bCaseIns = aCaseIns;
		}


		/// <summary>
		/// Initializes this instance by the parameters given.
		/// </summary>
		/// <param name="aName">Index Name.</param>
		/// <param name="anIdxType">Index Type.</param>
		public AlfaDbIndex(string aName, AlfaDbIndexType anIdxType) 
		{
			name = aName;
			indexType = anIdxType;
		}


		/// <summary>
		/// Initializes this instance by the parameters given.
		/// </summary>
		/// <param name="anIndex">Source index.</param>
		public AlfaDbIndex(AlfaDbIndex anIndex) 
		{
			// tableName and the referenced table are not copied. Column lists are shared, so
			// adding a column to the copy also adds it to the source.
			name = anIndex.name;
			indexType = anIndex.indexType;
			bDesc = anIndex.bDesc;
			bCaseIns = anIndex.bCaseIns;
			columnNames = anIndex.ColumnNames;
			columnNums = anIndex.columnNums;
		}

	
		/// <summary>
		/// Adds the column by the parameters given.
		/// </summary>
		/// <param name="aClnName">Column name.</param>
		/// <param name="aClnNum">Column number.</param>
		public void AddColumn(string aClnName, int aClnNum)
		{
			columnNames.Add(aClnName);
			columnNums.Add(aClnNum);
		}
    
    
		/// <summary>
		/// Adds the column by the parameters given.
		/// </summary>
		/// <param name="clnName">Column name.</param>
		public void AddIfForeign(string clnName)
		{
			// Adds a name with no number, so ColumnNames and ColumnNums can differ in length.
			columnNames.Add(clnName);
		}


        /// <summary>
        /// KeyColumns are added to any columns already held, so reading twice doubles the list.
        /// Column numbers and the foreign table are not read from XML.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                    name = reader.Value;
                else
                    if (reader.Name == "Type")
                    indexType = (AlfaDbIndexType)Enum.Parse(Type.GetType("AlfaCore.AlfaDbIndexType"), reader.Value);
                else
                    if (reader.Name == "KeyColumns")
                {
                    // The list is comma-separated and spaces around each name are trimmed,
                    // matching the ", " that WriteAttrXml uses.
                    string[] clnNames = reader.Value.Split(',');
                    for (int j = 0; j < clnNames.Length; j++)
                        columnNames.Add(clnNames[j].Trim());
                }
            }
            reader.MoveToElement();
        }


        /// <summary>
		/// Generates sql string for creating the index on the given database 
		/// </summary>
		/// <returns>String representation for creating index on the database</returns>
		public virtual string GenerateSqlString(AlfaDatabase aDb)
		{
			string sqlIdx = "";
			int clnCnt = columnNames.Count;
			switch (indexType) 
			{
				case AlfaDbIndexType.Primary:
					if (clnCnt > 0)
					{
						sqlIdx = "PRIMARY KEY(";
						for (int idxClns = 0;idxClns < clnCnt; idxClns++) 
						{
							if (idxClns > 0) 
								sqlIdx += ", " + columnNames[idxClns];
							else
								sqlIdx += columnNames[idxClns];
						}
						sqlIdx += ")";
					}
					break;
				case AlfaDbIndexType.Unique:
					if (clnCnt > 0)
					{
						sqlIdx = "CONSTRAINT UNIQUE (";
						for (int idxClns = 0;idxClns < clnCnt; idxClns++) 
						{
							if (idxClns > 0) 
								sqlIdx += ", " + columnNames[idxClns];
							else
								sqlIdx += columnNames[idxClns];
						}
						sqlIdx += ")";
					}
					break;
				case AlfaDbIndexType.Foreign:
					// Columns are paired by position with referencedColumnNames, which is why the
					// counts must match.
					if ((referencedColumnNames.Count == clnCnt) && !referencedTable.Equals("") && (clnCnt > 0))
					{
						sqlIdx = "CONSTRAINT FOREIGN KEY (";
						for (int idxClns = 0;idxClns < clnCnt; idxClns++) 
						{
							if (idxClns > 0) 
								sqlIdx += ", " + columnNames[idxClns];
							else
								sqlIdx += columnNames[idxClns];
						}
						sqlIdx += ") REFERENCES " + referencedTable + "(";
						for (int idxClns = 0;idxClns < clnCnt; idxClns++) 
						{
							if (idxClns > 0) 
								sqlIdx += ", " + referencedColumnNames[idxClns];
							else
								sqlIdx += referencedColumnNames[idxClns];
						}
						sqlIdx += ")";
					}
					break;
					
			}
			return sqlIdx;
		}

        // IXmlSerializable Members

        public string XmlElementTag
        {
            get
            {
                return "Key";
            }
        }

        public virtual void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("Key");
            WriteAttrXml(writer);
            writer.WriteEndElement();
        }

        public virtual void WriteAttrXml(AlfaXmlWriter writer)
        {
            writer.WriteAttributeString("Name", name);
            writer.WriteAttributeString("Type", indexType.ToString());
            // With no columns the attribute is left out, and reading back gives an empty list.
            if (columnNames.Count > 0)
            {
                string keyClns = columnNames[0];
                for (int i = 1; i < columnNames.Count; i++)
                    keyClns += ", " + columnNames[i];
                writer.WriteAttributeString("KeyColumns", keyClns);
            }
        }
    }
}
