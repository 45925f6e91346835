/*
 * Reads and writes an XML element tagged "OpenAPISpecification" that holds the shared set
 * attributes, a list of OASResourceBundle child elements and a TechInfo element. ReadXml takes the
 * attributes while the reader is still on the start element, then walks the child nodes until the
 * set's own end tag, building a bundle for each "OASResourceBundle" element and handing the
 * TechInfo element to the base class. WriteXml writes the same pieces in the order attributes,
 * bundles, TechInfo.
 */
using System;
using System.Collections.Generic;
using MibeNor;
using MailKit.Security;
using System.Runtime;
using System.Xml.Schema;
using static QuanoLix.XmlSerializableUtils;

namespace AlfaCore.ResourceBundles
{
    [Serializable]
    public class OASResourceBundleSet : ResourceBundleSet
    {
        /// <summary>
        /// Element name for the set; ReadXmlElements stops reading only at an end tag with this
        /// name.
        /// </summary>
        public const string XMLTAG = "OpenAPISpecification";
        public override string XmlElementTag => XMLTAG;
        /// <summary>
        /// Stays null until the first bundle element is read, and WriteXmlElements writes nothing
        /// while it is null.
        /// </summary>
        public List<OASResourceBundle> ResBundleItems { get; set; }

        /// <summary>
        /// Attributes must be read first, while the reader is on the start element, because
        /// ReadXmlElements moves the reader forward past it.
        /// </summary>
        public override void ReadXml(System.Xml.XmlReader xmlReader)
        {
            ReadXmlAttributes(xmlReader);
            ReadXmlElements(xmlReader);
        }

        public override void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlElementTag);
            WriteXmlAttributes(xmlWriter);
            WriteXmlElements(xmlWriter);
            // The base method is called directly so that TechInfo is written after the bundles,
            // inside the same element.
            base.WriteXmlElements(xmlWriter);
            xmlWriter.WriteEndElement();
        }
        protected override void ReadXmlElements(System.Xml.XmlReader xmlReader)
        {
            // Moves the reader back from any attribute to the element node, so IsEmptyElement
            // describes the element itself; a self-closing element has no children and no end tag
            // to wait for.
            xmlReader.MoveToElement();
            if (xmlReader.IsEmptyElement)
                return;
            else
            {
                // Nested elements produce their own EndElement nodes, which fall through; if the
                // set's end tag never appears, the loop ends when Read returns false at the end of
                // input.
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:                                                    
                            if (xmlReader.Name == "OASResourceBundle")
                            {
                                // The bundle takes its values from the attributes of the current
                                // element, the same ones OASResourceBundle.WriteXml writes.
                                OASResourceBundle bundle = new OASResourceBundle();
                                bundle.ReadXml(xmlReader);
                                // The list is created on first use, so a set with no bundle
                                // elements keeps ResBundleItems null.
                                if (ResBundleItems == null) { ResBundleItems = new List<OASResourceBundle>(); }
                                ResBundleItems.Add(bundle);
                            }                                                        
                            // The base reads TechInfo only when the element is named
                            // "IxviDexInfo".
                            if (xmlReader.Name == TechInfo.XmlElementTag)
                            {
                                base.ReadXmlElements(xmlReader);
                            }
                            break;
                        case System.Xml.XmlNodeType.EndElement:
                            if (xmlReader.Name == XmlElementTag)
                            {
                                return;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        protected override void WriteXmlElements(QuanoLix.AlfaXmlWriter xmlWriter)
        {
            if (ResBundleItems==null)
                return;
            this.ResBundleItems?.ForEach(p => p.WriteXml(xmlWriter));
        }
    }

    /// <summary>
    /// One bundle, stored entirely as attributes of a single element with no child content.
    /// </summary>
    [Serializable]
    public class OASResourceBundle
    {
        //Public Constants
        public const string XmlElementTag = "OASResourceBundle";
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Starts as Active and keeps that value when ReadXml finds a "state" text that does not
        /// parse.
        /// </summary>
        public QuanoLix.DefStates state { get; set; } = QuanoLix.DefStates.Active;
        public string OASDetails { get; set; } = string.Empty;
        public string ResponseConfig { get; set; } = string.Empty;

        public void ReadXml(System.Xml.XmlReader xmlReader)
        {
            this.Name = GetStringValue(xmlReader, "Name");
            this.OASDetails = GetStringValue(xmlReader, "OASDetails");
            this.ResponseConfig = GetStringValue(xmlReader, "ResponseConfig");
            // This Enum.TryParse overload is case-sensitive, so "Active" parses while "active"
            // leaves state unchanged.
            if (Enum.TryParse(GetStringValue(xmlReader, "state"), out QuanoLix.DefStates e))
            {
                this.state = e;
            }
        }

        public void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
        {            
            // Writes the same four attribute names that ReadXml reads back.
            xmlWriter.WriteStartElement(XmlElementTag);
            xmlWriter.WriteAttributeString("Name", this.Name);
            xmlWriter.WriteAttributeString("OASDetails", this.OASDetails);
            xmlWriter.WriteAttributeString("ResponseConfig", this.ResponseConfig);
            xmlWriter.WriteAttributeString("state", this.state.ToString());
            xmlWriter.WriteEndElement();
        }
    }


}
