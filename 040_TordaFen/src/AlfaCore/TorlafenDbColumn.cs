/*
 * Describes one database column (name, type, size and whether it allows nulls) and moves it to and
 * from the attributes of a "Column" XML element. The SQL type text comes from the AlfaDatabase
 * passed in, so the same column can give different SQL per database. Size starts at -1 and
 * AllowNulls at true, so any value not set by a constructor, setter or XML attribute keeps these
 * defaults. ReadXml and WriteAttrXml use the same attribute names; the writer leaves Size out when
 * it is not positive.
 */
using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaDbColumn : IAlfaXmlSerializable
	{
		public AlfaDbColumn()
		{
		}

        public AlfaDbColumn(string aName, AlfaDbColumnType aType, int aSize) :
            this(aName, aType, aSize, true)
        {
        }

        public AlfaDbColumn(string aName, AlfaDbColumnType aType, int aSize, bool bAllowNulls) 
        {
            clnName = aName;
            clnType = aType;
            clnSize = aSize;
            allowNulls = bAllowNulls;
        }

        /// <summary>
        /// Size stays -1 and AllowNulls stays true here, so no Size attribute is written for such a
        /// column.
        /// </summary>
        public AlfaDbColumn(string aName, AlfaDbColumnType aType)
        {
            clnName = aName;
            clnType = aType;
        }

        public string Name
        {
            get
            {
                return clnName;
            }
            set
            {
                clnName = value;
            }
        }

        public AlfaDbColumnType DbType
        {
            get
            {
                return clnType;
            }
            set
            {
                clnType = value;
            }
        }

        public int Size
        {
            get
            {
                return clnSize;
            }
            set
            {
                clnSize = value;
            }
        }

        public bool AllowNulls
        {
            get
            {
                return allowNulls;
            }
            set
            {
                allowNulls = value;
            }
        }

        public string GetColumnTypeSqlString(AlfaDatabase aDb)
        {
            return aDb.GetColumnTypeSqlName(this);
        }
        
        public static AlfaDbColumnType GetDbType(string aTypeName)
        {
            // The text must exactly match an AlfaDbColumnType member name, as written by
            // GetColumnTypeName; otherwise Enum.Parse throws.
            return (AlfaDbColumnType)Enum.Parse(Type.GetType("AlfaCore.AlfaDbColumnType"), aTypeName);
        }

        public static string GetColumnTypeName(AlfaDbColumnType aType)
        {
            return aType.ToString();
        }

        public virtual void ReadXml(XmlReader reader)
        {
            // Each attribute is matched by name and unknown ones are skipped. A missing attribute
            // leaves its field as it was, for example Size at -1.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                    clnName = reader.Value;
                else
                    if (reader.Name == "Type")
                    clnType = GetDbType(reader.Value);
                else
                    if (reader.Name == "Size")
                    clnSize = XmlConvert.ToInt32(reader.Value);
                else
                    if (reader.Name == "AllowNulls")
                    allowNulls = XmlConvert.ToBoolean(reader.Value);
            }
            // Returns the reader from the last attribute to the element node, so the caller keeps
            // reading from the element.
            reader.MoveToElement();
        }


        // IXmlSerializable Members
        public string XmlElementTag
        {
            get
            {
                return "Column";
            }
        }

        public virtual void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("Column");
            WriteAttrXml(writer);
            writer.WriteEndElement();
        }

        public virtual void WriteAttrXml(AlfaXmlWriter writer)
        {
            writer.WriteAttributeString("Name", clnName);
            writer.WriteAttributeString("Type", GetColumnTypeName(clnType));
            // A size of 0 or -1 is omitted, so reading the element back leaves Size at its default
            // of -1.
            if (clnSize > 0)
                writer.WriteAttributeString("Size", clnSize.ToString());
            writer.WriteAttributeString("AllowNulls", allowNulls.ToString());
        }

        // Members
        private string clnName;
        private AlfaDbColumnType clnType;
        private int clnSize = -1;
        private bool allowNulls = true;
    }
}
