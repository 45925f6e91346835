using System;
using System.Resources;
using System.Xml;
using QuanoLix;

namespace TordaFen
{
	/// <summary>
	/// Contains specification for database index.
	/// </summary>
	public class TorlafenDbIndex : ITorlafenXmlSerializable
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
        public TorlafenStrArray ReferencedColumnNames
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
				return (indexType == TorlafenDbIndexType.Primary);
			}
			set
			{
				indexType = TorlafenDbIndexType.Primary;
			}
		}
  
		/// <summary>
		/// Gets or sets whether index is unique.
		/// </summary>
		public bool Unique
		{
			get
			{
				return (indexType == TorlafenDbIndexType.Unique);
			}
			set
			{
				indexType = TorlafenDbIndexType.Unique;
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
		public TorlafenDbIndexType IndexType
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
		public TorlafenStrArray ColumnNames
		{
			get
			{
				return columnNames;
			}
		}
  
		/// <summary>
		/// Gets the numbers of columns in the index.
		/// </summary>
		public TorlafenIntArray ColumnNums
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
		protected TorlafenDbIndexType indexType;
		protected bool bDesc;
		protected bool bCaseIns;
        protected TorlafenStrArray columnNames = new TorlafenStrArray();
        protected TorlafenIntArray columnNums = new TorlafenIntArray();
		protected string referencedTable = "";
        protected TorlafenStrArray referencedColumnNames = new TorlafenStrArray();

		/// <summary>
		/// Initializes this.
		/// </summary>
		public TorlafenDbIndex(){}


		/// <summary>
		/// Initializes this instance by the parameters given.
		/// </summary>
		/// <param name="aName">Index Name.</param>
		/// <param name="anIndexType">Index Type.</param>
		/// <param name="aDesc"><b>True</b> if index has descending order.</param>
		/// <param name="aCaseIns">Indicates if index is case-insensitive.</param>
		public TorlafenDbIndex(string aName, TorlafenDbIndexType anIndexType,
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
		public TorlafenDbIndex(string aName, TorlafenDbIndexType anIdxType) 
		{
			name = aName;
			indexType = anIdxType;
		}


		/// <summary>
		/// Initializes this instance by the parameters given.
		/// </summary>
		/// <param name="anIndex">Source index.</param>
		public TorlafenDbIndex(TorlafenDbIndex anIndex) 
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
                    indexType = (TorlafenDbIndexType)Enum.Parse(Type.GetType("TordaFen.TorlafenDbIndexType"), reader.Value);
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
		public virtual string GenerateSqlString(TorlafenDatabase aDb)
		{
			string sqlIdx = "";
			int clnCnt = columnNames.Count;
			switch (indexType) 
			{
				case TorlafenDbIndexType.Primary:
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
				case TorlafenDbIndexType.Unique:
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
				case TorlafenDbIndexType.Foreign:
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

        public virtual void WriteXml(TorlafenXmlWriter writer)
        {
            writer.WriteStartElement("Key");
            WriteAttrXml(writer);
            writer.WriteEndElement();
        }

        public virtual void WriteAttrXml(TorlafenXmlWriter writer)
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
