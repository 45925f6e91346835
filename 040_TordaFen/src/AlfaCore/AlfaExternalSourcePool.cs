using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    ///   Class describing the connection to the external source object
    /// </summary>
    public class AlfaExternalSourcePool : IAlfaXmlSerializable, IComparable
    {
        /// <summary>
        /// External source object name
        /// </summary>
        protected string name = "";

        /// <summary>
        /// List of sources defined in this pool
        /// </summary>
        protected AlfaExternalSourceArray sources = new AlfaExternalSourceArray();

        public const string XMLTAG = "ExternalSourcePool";

        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        /// <summary>
        /// Blank constructor
        /// </summary>
        public AlfaExternalSourcePool()
        {
        }

        /// <summary>
        ///  Equality operator for two AlfaExternalSources.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is string)
            {
                return name.Equals(obj);
            }

            // A string or another pool is compared by name. Any other object falls back to
            // reference equality.
            if (obj is AlfaExternalSourcePool)
            {
                return name.Equals(((AlfaExternalSourcePool)obj).Name);
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Object converter for hash tables
        /// </summary>
        /// <returns>Hash tags</returns>
        public override int GetHashCode()
        {
            // Hashes the same field Equals compares. Renaming a pool while it is in a hashed
            // collection makes it unreachable there.
            return name.GetHashCode();
        }

        /// <summary>
        /// String conversion
        /// </summary>
        /// <returns>Name of the source</returns>
        public override string ToString()
        {
            return name.ToString();
        }

        /// <summary>
        /// Comparator
        /// </summary>
        public int CompareTo(object obj)
        {
            // string.CompareTo uses the current culture, so the sort order of pools can differ
            // between cultures.
            if (obj is string)
            {
                return name.CompareTo(obj);
            }

            return name.CompareTo(((AlfaExternalSourcePool)obj).Name);
        }

        /// <summary>
        /// Source object name
        /// </summary>
        public string Name
        {
            get { return name; }

            set { name = value; }
        }

        /// <summary>
        /// Named connections pool
        /// </summary>
        public AlfaExternalSourceArray Sources
        {
            get { return sources; }

            set { sources = value; }
        }

        /// <summary>
        /// Returns connection captions from connections array
        /// </summary>
        public AlfaStrArray GetSourceCaptions()
        {
            AlfaStrArray arr = new AlfaStrArray();
            for (int i = 0; i < sources.Count; i++)
            {
                arr.Add(sources[i].Caption);
            }
            return arr;
        }

        /// <summary>
        /// Writes the object to XmlWriter
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            // Writes the name, then each source in list order. SourceID and SourceSec are rebuilt
            // on read from the name and this order, so reordering sources renumbers them.
            writer.WriteStartElement(XMLTAG);

            writer.WriteAttributeString("Name", name);

            for (int i = 0; i < sources.Count; i++)
            {
                sources[i].WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the object from XmlReader
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                {
                    name = reader.Value;
                }
            }
            // IsEmptyElement and Read must start from the element node. Left on an attribute, the
            // child loop would misread the structure.
            reader.MoveToElement(); //Moves the reader back to the element node.

            // A self-closing pool has no children and no end tag. Reading on would consume the
            // elements that follow it.
            if (reader.IsEmptyElement)
            {
                return;
            }

            // Stops at the pool's own end tag. Child elements other than ExternalSource are passed
            // over.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            if (reader.Name == "ExternalSource")
                            {
                                AlfaExternalSource source = new AlfaExternalSource();
                                source.ReadXml(reader);
                                // The name was read from the attributes before this loop, so it is
                                // set here. For example, pool "HR" and source "LDAP" give
                                // "HR_LDAP".
                                source.SourceID = name + "_" + source.Name;
                                // Numbering is 1-based in read order and continues after any
                                // sources already in the list: the first source read into an empty
                                // pool gets 1, the next gets 2.
                                source.SourceSec = sources.Count + 1;
                                sources.Add(source);
                            }
                            break;
                        }
                    case XmlNodeType.EndElement:
                        {
                            if (reader.Name.Equals(XMLTAG))
                            {
                                return;
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Returns the string table for internationalisation
        /// </summary>
        public AlfaStrArray GetTranslatableStrings()
        {
            AlfaStrArray arr = new AlfaStrArray();
            for (int i = 0; i < sources.Count; i++)
            {
                arr.Adjoin(sources[i].GetTranslatableStrings());
            }
            return arr;
        }
    }

    public class AlfaExternalSourcePoolArray : AlfaObjectArray
    {
        /// <summary>
        ///  Contructor
        /// </summary>
        public AlfaExternalSourcePoolArray() : base(2) { }

        /// <summary>
        ///   Contructor
        /// </summary>
        /// <param name="aSize">Initial capacity</param>
        public AlfaExternalSourcePoolArray(int aSize) : base(aSize) { }

        /// <summary>
        ///   Access to external source pool with index
        /// </summary>
        public new AlfaExternalSourcePool this[int index]
        {
            get
            {
                return (AlfaExternalSourcePool)base[index];
            }

            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// Returns an external source pool corresponding the name
        /// </summary>
        public AlfaExternalSourcePool Find(string aSourceName)
        {
            // Exact, case-sensitive name match. The first match wins, and the result is null when
            // none matches.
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
