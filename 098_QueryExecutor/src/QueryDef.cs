/*
 * Builds one query definition from the attributes of a single XML element. ReadXml visits every
 * attribute by index and copies the recognised ones into private fields, ignoring any other
 * attribute. Missing or unparsable values keep the field initialisers' defaults. The properties
 * then expose the results, and only Name can be changed afterwards.
 */
using System;

namespace QueryExecutor
{
    using System.Xml;
    using QuanoLix;

    public class QueryDef
    {
        public void ReadXml(XmlReader reader)
        {
            // Attribute names are compared case-sensitively. The reader is left on the last
            // attribute visited, and the caller's next Read continues from there.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                {
                    name = reader.Value.Trim();
                }
                else if (reader.Name == "ReportName")
                {
                    reportName = reader.Value.Trim();
                }
                else if (reader.Name == "ReportID")
                {
                    // If the ReportID text cannot be turned into a reference, the exception is
                    // swallowed and reportRef keeps AlfaReference.Empty.
                    try
                    {
                        reportRef = new AlfaReference(reader.Value.Trim());
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "IgnoreCase")
                {
                    // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0", so a value
                    // such as "yes" throws here and bIgnoreCase stays false.
                    try
                    {
                        bIgnoreCase = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "Query")
                {
                    query = reader.Value.Trim();
                }
                else if (reader.Name == "OutputType")
                {
                    // The value is lower-cased so callers can compare it directly; for example "
                    // HTML " becomes "html".
                    outputType = reader.Value.Trim().ToLowerInvariant();
                }
            }
        }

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

        public string ReportName
        {
            get
            {
                return reportName;
            }
        }

        public AlfaReference ReportRef
        {
            get
            {
                return reportRef;
            }
        }

        public string Query
        {
            get
            {
                return query;
            }
        }

        public string OutputType
        {
            get
            {
                return outputType;
            }
        }

        public bool IgnoreCase
        {
            get
            {
                return bIgnoreCase;
            }
        }

        string name = "";
        string reportName = "";
        AlfaReference reportRef = AlfaReference.Empty;
        string query = "";
        /// <summary>
        /// A query with no OutputType attribute is treated as "html".
        /// </summary>
        string outputType = "html";
        bool bIgnoreCase = false;
    }
}
