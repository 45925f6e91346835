/*
 * Reads one subclass mapping from an XML element: the class, key and active attributes, then the
 * child AttributeMapping elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ITPlanSolution
{
    public class ITPediaSubClassMapping
    {
        public string ClassName { get { return className; } }   
        /// <summary>
        /// Splits on commas without trimming, so "A,B" gives ["A","B"], "A, B" gives a second entry
        /// with a leading space, and an empty value gives one empty string.
        /// </summary>
        public List<string> KeyAttr { get { return keyattr.Split(',').ToList(); } }
        public bool Active { get { return active; } }
        public List<ITPediaAttributeMapping> Attributes { get { return attributes; } }
        private string className = "";
        private string keyattr = "";
        /// <summary>
        /// Stays true when the attribute is missing or cannot be parsed as a bool.
        /// </summary>
        private bool active = true;
        private List<ITPediaAttributeMapping> attributes = new List<ITPediaAttributeMapping>();
        /// <summary>
        /// Expects the reader to be on the subclass element. Attributes are read first, then
        /// MoveToElement returns to the element so that IsEmptyElement can be checked. The first
        /// EndElement met in the loop ends reading, so each AttributeMapping reader must consume
        /// its own end tag.
        /// </summary>
        internal void ReadXml(XmlTextReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "class":
                        className = reader.Value;
                        break;
                    case "key_attr":
                        keyattr = reader.Value;
                        break;
                    case "active":
                        bool isactive;
                        if(bool.TryParse(reader.Value, out isactive))
                            active = isactive;
                        break;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "AttributeMapping")
                        {
                            ITPediaAttributeMapping attrmap = new ITPediaAttributeMapping();
                            attrmap.ReadXml(reader);
                            attributes.Add(attrmap);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
    }
}
