/*
 * Describes how one internal class maps onto one external class. The index positions of
 * AlfaAttributes and ExternalAttributes pair up, so element i of one corresponds to element i of
 * the other. CompareKey names the external attributes that identify a record, and CreateIfNotFound
 * decides whether unmatched records may become new instances. ReadXml fills these settings from
 * the attributes of a single XML element. GetExternalAttr and GetAlfaProp translate a name in
 * either direction through the shared index.
 */
using QuanoLix;
using System;
using System.Xml;

namespace ITPlanSolution
{
    public class Alfa2ExternalClassMap
    {
        protected string alfaClass = "";

        protected string extClass = "";

        protected string addCondition = "";

        /// <summary>
        /// Paired by position with alfaAttributes. Alfa2ExternalManager reads row values by these
        /// names and writes them to the same-index entry of alfaAttributes.
        /// </summary>
        protected AlfaStrArray extAttributes = new();

        protected AlfaStrArray extSortAttributes = new();

        protected AlfaStrArray alfaSearchAttributes = new();

        protected AlfaStrArray alfaAttributes = new();

        /// <summary>
        /// Holds external attribute names. Each entry is looked up in extAttributes to find the
        /// matching internal attribute and row column.
        /// </summary>
        protected AlfaStrArray compareKey = new();

        /// <summary>
        /// Defaults to true. The default stays in place when the XML omits the attribute or gives a
        /// value that cannot be parsed.
        /// </summary>
        protected bool bCreateIfNotFound = true;


        public Alfa2ExternalClassMap()
        {
        }

        public string AlfaClass
        {
            get
            {
                return alfaClass;
            }
            set
            {
                alfaClass = value;
            }
        }

        public string ExternalClass
        {
            get
            {
                return extClass;
            }
            set
            {
                extClass = value;
            }
        }

        public AlfaStrArray ExternalAttributes
        {
            get
            {
                return extAttributes;
            }
            set
            {
                extAttributes = value;
            }
        }

        public AlfaStrArray ExternalSortAttributes
        {
            get
            {
                return extSortAttributes;
            }
            set
            {
                extSortAttributes = value;
            }
        }

        public AlfaStrArray AlfaSearchAttributes
        {
            get
            {
                return alfaSearchAttributes;
            }
            set
            {
                alfaSearchAttributes = value;
            }
        }

        public AlfaStrArray AlfaAttributes
        {
            get
            {
                return alfaAttributes;
            }
            set
            {
                alfaAttributes = value;
            }
        }

        public AlfaStrArray CompareKey
        {
            get
            {
                return compareKey;
            }
            set
            {
                compareKey = value;
            }
        }


        public string AdditionalCondition
        {
            get
            {
                return addCondition;
            }
            set
            {
                addCondition = value;
            }
        }

        public bool CreateIfNotFound
        {
            get
            {
                return bCreateIfNotFound;
            }
            set
            {
                bCreateIfNotFound = value;
            }
        }

        /// <summary>
        /// Uses the first position of the name in alfaAttributes. For example, with alfaAttributes
        /// ["Name","Mail"] and extAttributes ["cn"], asking for "Mail" gives index 1, which is not
        /// below a count of 1, so the result is "". An unknown name also returns "".
        /// </summary>
        public string GetExternalAttr(string alfaPropName)
        {
            int n = alfaAttributes.IndexOf(alfaPropName);
            if (n == -1 || n >= extAttributes.Count)
                return "";
            return extAttributes[n];
        }

        /// <summary>
        /// Mirror of GetExternalAttr. It returns "" when the external name is absent or has no
        /// partner at the same index.
        /// </summary>
        public string GetAlfaProp(string externalAttr)
        {
            int n = extAttributes.IndexOf(externalAttr);
            if (n == -1 || n >= alfaAttributes.Count)
                return "";
            return alfaAttributes[n];
        }

        /// <summary>
        /// Reads only the attributes of the reader's current element and leaves the reader on its
        /// last attribute. Unknown attribute names are ignored, and absent ones keep their previous
        /// values. List values are split on commas. The XML name "AlfaClassAttributes" feeds
        /// AlfaAttributes.
        /// </summary>
        public void ReadXml(XmlTextReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "AlfaClass":
                        alfaClass = reader.Value;
                        break;
                    case "ExternalClass":
                        extClass = reader.Value;
                        break;

                    case "ExternalAttributes":
                        extAttributes = new AlfaStrArray(reader.Value, ',');
                        break;
                    case "ExternalSortAttributes":
                        extSortAttributes = new AlfaStrArray(reader.Value, ',');
                        break;

                    case "AlfaSearchAttributes":
                        alfaSearchAttributes = new AlfaStrArray(reader.Value, ',');
                        break;
                    case "CompareKey":
                        compareKey = new AlfaStrArray(reader.Value, ',');
                        break;

                    case "AlfaClassAttributes":
                        alfaAttributes = new AlfaStrArray(reader.Value, ',');
                        break;

                    case "AdditionalCondition":
                        addCondition = reader.Value;
                        break;

                    case "CreateIfNotFound":
                        try
                        {
                            // A value that XmlConvert.ToBoolean rejects (it accepts true, false, 1
                            // or 0) is swallowed, so bCreateIfNotFound keeps its earlier value.
                            bCreateIfNotFound = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                }
            }
        }
    }
}
