/*
 * Describes one dataset column: its name, value type, a source specification and a sort flag, kept
 * as attributes of a single XML element. Equality and hashing go by column name alone, so a
 * template equals another template of the same name or a string holding that name. The array type
 * wraps a base object array with typed indexing, lookup by name and a list of every column's
 * source specification in column order.
 */
using System;
using System.Xml;

using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
	public class DataSetColTemplate {
        private string colName="";
        private AlfaValueType valType=AlfaValueType.String;
        /// <summary>
        /// DataSetConfig.PutValues splits this on ';' into entries, each either a bare property or
        /// a source name and property joined by ':'. An empty value makes PutValues skip the
        /// column, and WriteXml then omits the attribute.
        /// </summary>
        private string sourceName="";
        private bool bAsSort=false;
        public DataSetColTemplate()
        {
        }
        public DataSetColTemplate(string aColName, AlfaValueType aValType)
        {
            this.colName=aColName;
            this.valType=aValType;
        }
        public DataSetColTemplate(string aColName, AlfaValueType aValType, string aSourceName)
        {
            this.colName=aColName;
            this.valType=aValType;
            this.sourceName=aSourceName;
        }
        public DataSetColTemplate(string aColName, AlfaValueType aValType, bool asSort)
        {
            this.colName=aColName;
            this.valType=aValType;
            this.bAsSort=asSort;
        }
        public DataSetColTemplate(string aColName, AlfaValueType aValType, bool asSort, string aSourceName)
        {
            this.colName=aColName;
            this.valType=aValType;
            this.bAsSort=asSort;
            this.sourceName=aSourceName;
        }
        public string ColName
        {
            get
            {
                return colName;
            }
            set
            {
                colName=value;
            }
        }
        public string SourceName
        {
            get
            {
                return sourceName;
            }
            set
            {
                sourceName=value;
            }
        }
        public bool AsSort
        {
            get
            {
                return bAsSort;
            }
            set
            {
                bAsSort = value;
            }
        }
        public AlfaValueType ValueType
        {
            get
            {
                return valType;
            }
            set
            {
                valType=value;
            }
        }
        /// <summary>
        /// Only the name is compared. Objects that are neither strings nor templates fall back to
        /// the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is string)
            {
                return this.colName == (string)obj;
            }
            else if(obj is DataSetColTemplate)
            {
                return this.colName == ((DataSetColTemplate)obj).colName;
            }
            return base.Equals(obj);
		}
        public override int GetHashCode()
        {
            // Hashes the name, so it stays consistent with Equals for string and template
            // comparisons.
            return this.colName.GetHashCode();
        }

		/// <summary>
		/// Reads attributes of the current element only and never advances past it. MoveToElement
		/// puts the reader back on the element so that DataSetTemplate.ReadXml can continue its
		/// loop. Unknown attributes are ignored.
		/// </summary>
		public void ReadXml(XmlTextReader reader)
        {
            //read attributes
            for(int i=0; i < reader.AttributeCount;i++)
            {
                reader.MoveToAttribute(i);
                if(reader.Name == "ColumnName")
                {
                    colName=reader.Value;
                } 
                else if(reader.Name == "ValueType")
                {
                    try
                    {
                        // Enum.Parse is case-sensitive here. A name it rejects is swallowed, and
                        // the type read earlier, String by default, is kept.
                        valType=(AlfaValueType)Enum.Parse(typeof(AlfaValueType), reader.Value);
                    }
                    catch(Exception e){}
                }
                else if(reader.Name == "SourceName")
                {
                    sourceName=reader.Value;
                }
                else if(reader.Name == "AsSort")
                {
                    // XmlConvert accepts only "true", "false", "1" or "0". Any other text throws,
                    // and the exception leaves this method.
                    bAsSort=XmlConvert.ToBoolean(reader.Value);
                }
            }
            reader.MoveToElement();
        }
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("DataSetColTemplate");
            writer.WriteAttributeString("ColumnName",colName);
            writer.WriteAttributeString("ValueType",valType.ToString());
            writer.WriteAttributeString("AsSort",XmlConvert.ToString(bAsSort));
            // Leaving the attribute out on write means ReadXml keeps the default empty source.
            if(sourceName != "")
                writer.WriteAttributeString("SourceName",sourceName);
            writer.WriteEndElement();
        }
	}

    public class DataSetColTemplateArray : AlfaObjectArray
    {
        public DataSetColTemplateArray()
        {
        }
        public DataSetColTemplateArray(int aSize) : base(aSize)
        {
        }
        public new DataSetColTemplate this[int index]
        {
            get
            {
                // The cast throws if a non-template object was stored through the base array.
                return (DataSetColTemplate)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
        /// <summary>
        /// Linear scan with exact, case-sensitive matching. Returns the first column with that
        /// name, or null.
        /// </summary>
        public DataSetColTemplate FindByName(string aClnName)
        {
            for(int i=0; i < this.Count;i++)
            {
                if(this[i].ColName == aClnName)
                    return this[i];
            }
            return null;
        }
        /// <summary>
        /// Adds one entry per column in order, including empty strings for columns with no source,
        /// so positions line up with column indexes.
        /// </summary>
        public AlfaStrArray GetSourceNames()
        {
            AlfaStrArray aRetArr=new AlfaStrArray();
            for(int i=0; i < this.Count;i++)
            {
                aRetArr.Add(this[i].SourceName);
            }
            return aRetArr;
        }
    }

}
