using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    ///   An external source (LDAP directory or database) with the connections that reach it and
    ///   the mappings of its objects to Alfa classes. Sources are compared by name.
    /// </summary>
    public partial class AlfaExternalSource : IAlfaXmlSerializable, IComparable
    {
        /// <summary>
        /// Kind of the source; it selects the connector.
        /// </summary>
        public enum Types
        {
            LDAP,
            SQLServer,
            ORACLE,
            ACCESS,
        }

        public const string XMLTAG = "ExternalSource";

        /// <summary>
        /// Upper limit of records one query returns; RecordsMaxCount can only lower it.
        /// </summary>
        public const int DEFAULT_RECORDS_MAX_COUNT = 1000;

        protected string name = "";
        protected string caption = "";
        protected Types type = Types.LDAP;
        protected AlfaDbDriverSubType dbSubType = AlfaDbDriverSubType.Unspecified;
        protected int recordsMaxCount;
        protected AlfaExternalSourceConnectionArray connections = new AlfaExternalSourceConnectionArray();
        protected AlfaExternalObjectArray objects = new AlfaExternalObjectArray();

        public AlfaExternalSource()
        {
        }

        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Text shown for the source; the name when no caption is given.
        /// </summary>
        public string Caption
        {
            get { return string.IsNullOrEmpty(caption) ? name : caption; }
            set { caption = value; }
        }

        /// <summary>
        /// Key of the source at run time ("pool_name" for a source of a pool, else the name); not
        /// written to XML.
        /// </summary>
        public string SourceID { get; set; } = "";

        /// <summary>
        /// 1-based position of the source in its list; not written to XML.
        /// </summary>
        public int SourceSec { get; set; }

        public Types Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Driver variant used for database sources.
        /// </summary>
        public AlfaDbDriverSubType DBSubType
        {
            get { return dbSubType; }
            set { dbSubType = value; }
        }

        /// <summary>
        /// Records one query may return; 0 or more than RecordsDefaultMaxCount means the default.
        /// </summary>
        public int RecordsMaxCount
        {
            get { return recordsMaxCount; }
            set { recordsMaxCount = value; }
        }

        public int RecordsDefaultMaxCount
        {
            get { return DEFAULT_RECORDS_MAX_COUNT; }
        }

        public AlfaExternalSourceConnectionArray Connections
        {
            get { return connections; }
        }

        /// <summary>
        /// Mappings between external objects and Alfa classes.
        /// </summary>
        public AlfaExternalObjectArray Objects
        {
            get { return objects; }
        }

        /// <summary>
        /// Set by the designers when the source was edited and not yet saved (not written to XML).
        /// </summary>
        public bool Changed { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is string)
            {
                return name.Equals(obj);
            }

            if (obj is AlfaExternalSource)
            {
                return name.Equals(((AlfaExternalSource)obj).Name);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return name.GetHashCode();
        }

        public override string ToString()
        {
            return name;
        }

        public int CompareTo(object obj)
        {
            if (obj is string)
            {
                return name.CompareTo(obj);
            }

            return name.CompareTo(((AlfaExternalSource)obj).Name);
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("Name", name);
            if (!string.IsNullOrEmpty(caption))
            {
                writer.WriteAttributeString("Caption", caption);
            }
            writer.WriteAttributeString("Type", type.ToString());
            writer.WriteAttributeString("DBSubType", dbSubType.ToString());
            writer.WriteAttributeString("RecordsMaxCount", XmlConvert.ToString(recordsMaxCount));
            writer.WriteAttributeString("IgnoreAutoWildCard", XmlConvert.ToString(IgnoreAutoWildCard));

            for (int i = 0; i < connections.Count; i++)
            {
                connections[i].WriteXml(writer);
            }

            for (int i = 0; i < objects.Count; i++)
            {
                objects[i].WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the attributes, then the Connection and ExternalObject children up to the
        /// source's own end tag. Connections and objects read are appended.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "Name":
                        name = reader.Value;
                        break;
                    case "Caption":
                        caption = reader.Value;
                        break;
                    case "Type":
                        type = (Types)Enum.Parse(typeof(Types), reader.Value, true);
                        break;
                    case "DBSubType":
                        dbSubType = (AlfaDbDriverSubType)Enum.Parse(typeof(AlfaDbDriverSubType), reader.Value, true);
                        break;
                    case "RecordsMaxCount":
                        recordsMaxCount = XmlConvert.ToInt32(reader.Value);
                        break;
                    case "IgnoreAutoWildCard":
                        IgnoreAutoWildCard = XmlConvert.ToBoolean(reader.Value);
                        break;
                }
            }
            reader.MoveToElement();

            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == AlfaExternalSourceConnection.XMLTAG)
                    {
                        AlfaExternalSourceConnection conn = new AlfaExternalSourceConnection();
                        conn.ReadXml(reader);
                        connections.Add(conn);
                    }
                    else if (reader.Name == AlfaExternalObject.XMLTAG)
                    {
                        AlfaExternalObject obj = new AlfaExternalObject();
                        obj.ReadXml(reader);
                        objects.Add(obj);
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The caption and the external captions of all mapped objects, without duplicates.
        /// </summary>
        public AlfaStrArray GetTranslatableStrings()
        {
            AlfaStrArray arr = new AlfaStrArray();
            if (!string.IsNullOrEmpty(caption))
            {
                arr.Add(caption);
            }
            for (int i = 0; i < objects.Count; i++)
            {
                arr.Adjoin(objects[i].GetTranslatableStrings());
            }
            arr.RemoveDuplications();
            return arr;
        }
    }

    public partial class AlfaExternalSourceArray : AlfaObjectArray
    {
        public AlfaExternalSourceArray() : base(2) { }

        public AlfaExternalSourceArray(int aSize) : base(aSize) { }

        public new AlfaExternalSource this[int index]
        {
            get { return (AlfaExternalSource)base[index]; }

            set { base[index] = value; }
        }

        /// <summary>
        /// The source with the given name, or null.
        /// </summary>
        public AlfaExternalSource Find(string aSourceName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name == aSourceName)
                {
                    return this[i];
                }
            }

            return null;
        }
    }
}
