namespace Briritor.Extensions.Helpers
{
    #region Using...

    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    #endregion Using...

    /// <summary>
    /// Static helpers for XmlSerializer round trips, XSD validation and reading selected nodes
    /// from an XmlReader.
    /// </summary>
    public static class XmlHelper
    {
        #region Methods

        /// <summary>
        /// Deserializes the XML text into a T. Empty text gives default(T); errors of the
        /// serializer are not caught.
        /// </summary>
        public static T XmlDeserialize<T>(this string sXml)
        {
            if (string.IsNullOrWhiteSpace(sXml))
            {
                return default(T);
            }

            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(sXml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Same as XmlDeserialize.
        /// </summary>
        public static T Deserialize<T>(string sXml)
        {
            return XmlDeserialize<T>(sXml);
        }

        /// <summary>
        /// Serializes the object to XML text. Without settings the text is written with the
        /// default writer settings and indented as bIndent says; namespaces, when given, replace
        /// the default xsi/xsd declarations.
        /// </summary>
        public static string XmlSerialize(this object anObject, XmlWriterSettings settings = null, XmlSerializerNamespaces namespaces = null, bool bIndent = true)
        {
            if (anObject == null)
            {
                return null;
            }

            XmlWriterSettings writerSettings = settings != null ? settings.Clone() : new XmlWriterSettings();
            writerSettings.Indent = bIndent;

            var serializer = new XmlSerializer(anObject.GetType());
            using (var stringWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stringWriter, writerSettings))
                {
                    serializer.Serialize(writer, anObject, namespaces);
                }
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Serializes the object as its type T, under the root element name given (the type's own
        /// when null), indented; namespaces, when given, replace the default xsi/xsd declarations.
        /// </summary>
        public static string XmlSerialize<T>(this T anObject, string sRootName, XmlSerializerNamespaces namespaces = null)
        {
            if (anObject == null)
            {
                return null;
            }

            var serializer = sRootName == null ? new XmlSerializer(typeof(T)) : new XmlSerializer(typeof(T), new XmlRootAttribute(sRootName));
            using (var stringWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stringWriter, new XmlWriterSettings { Indent = true }))
                {
                    serializer.Serialize(writer, anObject, namespaces);
                }
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Serializes the object with XmlSerializer into the given file, replacing it. The
        /// settings, when given, are used for the writer (for example to switch off character
        /// checking).
        /// </summary>
        public static void SerializeObjectToXmlAndSave(object anObject, string sFileName, XmlWriterSettings settings = null)
        {
            var serializer = new XmlSerializer(anObject.GetType());
            using (XmlWriter writer = settings != null ? XmlWriter.Create(sFileName, settings) : XmlWriter.Create(sFileName))
            {
                serializer.Serialize(writer, anObject);
            }
        }

        /// <summary>
        /// Copies every node the reader has left, from its current position to the end, into the
        /// writer; a reader that was not read yet is copied whole.
        /// </summary>
        public static void WriteReaderToWriter(XmlReader reader, XmlWriter writer)
        {
            while (!reader.EOF)
            {
                if (reader.ReadState == ReadState.Initial)
                {
                    reader.Read();
                    continue;
                }
                // WriteNode copies the current node with its subtree and moves the reader past it.
                writer.WriteNode(reader, true);
            }
            writer.Flush();
        }

        /// <summary>
        /// Validates the XML text against the XSD text. Each validation error or warning goes to
        /// the handler; without a handler the first error throws.
        /// </summary>
        public static void ValidateXmlAgainstXsd(string sXml, string sXsd, ValidationEventHandler validationEventHandler)
        {
            var settings = new XmlReaderSettings();
            using (var xsdReader = new StringReader(sXsd))
            using (XmlReader schemaReader = XmlReader.Create(xsdReader))
            {
                settings.Schemas.Add(null, schemaReader);
            }
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            if (validationEventHandler != null)
            {
                settings.ValidationEventHandler += validationEventHandler;
            }

            using (var xmlReader = new StringReader(sXml))
            using (XmlReader reader = XmlReader.Create(xmlReader, settings))
            {
                while (reader.Read())
                {
                }
            }
        }

        /// <summary>
        /// Reads the elements with the given local name at the given depth, one at a time as the
        /// caller walks the result, so the reader must stay open until the walk ends.
        /// </summary>
        public static IEnumerable<XElement> GetXmlNodesFromReader(XmlReader reader, string sNodeName, int iDepth)
        {
            reader.MoveToContent();
            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == iDepth && reader.LocalName == sNodeName)
                {
                    // ReadFrom moves the reader past the element, so no extra Read is needed.
                    yield return (XElement)XNode.ReadFrom(reader);
                }
                else
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Returns the values of the elements with the given local name at the given depth. The
        /// values are all read before returning, so the reader may be closed afterwards.
        /// </summary>
        public static IEnumerable<string> GetXmlNodeValuesFromReader(XmlReader reader, string sNodeName, int iDepth)
        {
            return GetXmlNodesFromReader(reader, sNodeName, iDepth).Select(e => e.Value).ToList();
        }

        /// <summary>
        /// Copies the element with all its attributes, text and child elements into the given
        /// namespace; a new name, when given, replaces the element's own local name.
        /// </summary>
        public static XElement CloneElement(XElement element, XNamespace ns, string sNewName = null)
        {
            string localName = string.IsNullOrEmpty(sNewName) ? element.Name.LocalName : sNewName;
            var clone = new XElement(ns + localName,
                element.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XAttribute(a)));
            foreach (XNode node in element.Nodes())
            {
                if (node is XElement child)
                {
                    clone.Add(CloneElement(child, ns));
                }
                else if (node is XText text)
                {
                    clone.Add(new XText(text));
                }
            }
            return clone;
        }

        #endregion Methods
    }
}
