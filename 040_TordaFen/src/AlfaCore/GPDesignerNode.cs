using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Base class of every node of a guide pages project (pages, menus, topics, links ...).
    /// A node belongs to a project, has a unique id and is stored as one xml element named
    /// after its node type.
    /// </summary>
    public abstract class GPDesignerNode
    {
        protected GPProject project;
        protected string id = AlfaGuid.New();

        public GPDesignerNode(GPProject aProject)
        {
            project = aProject;
        }

        public abstract GPDesignerNodeType Type { get; }

        public abstract string DisplayName { get; }

        public string Id
        {
            get { return id; }
        }

        public GPProject Project
        {
            get { return project; }
        }

        /// <summary>
        /// The xml element name of the node: the name of its node type.
        /// </summary>
        public virtual string XmlElementName
        {
            get { return Type.ToString(); }
        }

        /// <summary>
        /// Returns Unknown for names that are no node type.
        /// </summary>
        public static GPDesignerNodeType GetNodeTypeFromString(string aName)
        {
            GPDesignerNodeType type;
            if (!string.IsNullOrEmpty(aName) && Enum.TryParse<GPDesignerNodeType>(aName, false, out type))
                return type;
            return GPDesignerNodeType.Unknown;
        }

        /// <summary>
        /// Returns "" when the attribute is missing.
        /// </summary>
        public static string GetXmlAttributeString(XmlTextReader xmlReader, string anAttrName)
        {
            string value = xmlReader.GetAttribute(anAttrName);
            return value ?? "";
        }

        /// <summary>
        /// Removes the node from the project. Derived nodes also detach themselves from their parents.
        /// </summary>
        public virtual void Remove()
        {
            if (project != null)
                project.Changed = true;
        }

        public virtual void ChangeParentProject(GPProject aNewProject)
        {
            project = aNewProject;
        }

    #region Xml methods

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            WriteStartElement(xmlWriter);
            WriteXmlContent(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        protected virtual void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlElementName);
            xmlWriter.WriteAttributeString("id", id);
        }

        protected virtual void WriteXmlContent(AlfaXmlWriter xmlWriter)
        {
        }

        /// <summary>
        /// Writes an element holding plain text (as CDATA, so markup in the text is kept).
        /// </summary>
        protected void WriteXmlPlainTextNode(AlfaXmlWriter xmlWriter, string aTagName, string aText)
        {
            xmlWriter.WriteStartElement(aTagName);
            xmlWriter.WriteCData(aText ?? "");
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads the text of a plain text element written by WriteXmlPlainTextNode. The reader is
        /// left on the element's end tag.
        /// </summary>
        protected string ReadXmlPlainTextNode(XmlTextReader xmlReader)
        {
            string text = "";
            if (xmlReader.IsEmptyElement)
                return text;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.CDATA || xmlReader.NodeType == XmlNodeType.Text)
                    text += xmlReader.Value;
                else if (xmlReader.NodeType == XmlNodeType.EndElement)
                    break;
            }
            return text;
        }

        /// <summary>
        /// Reads the node from the element the reader stands on: first its attributes, then its
        /// contents (which leave the reader on the end tag).
        /// </summary>
        public void ReadXml(XmlTextReader xmlReader)
        {
            ReadXmlAttributes(xmlReader);
            ReadXmlContents(xmlReader);
        }

        protected virtual void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            string anId = GetXmlAttributeString(xmlReader, "id");
            if (anId != "")
                id = anId;
        }

        /// <summary>
        /// Reads the child elements. Nodes with contents override this; the reader must end on
        /// the node's end tag.
        /// </summary>
        public virtual void ReadXmlContents(XmlTextReader xmlReader)
        {
        }

        /// <summary>
        /// Moves the reader from an element's start tag to its own end tag (child elements
        /// included); an empty element is left as it is.
        /// </summary>
        protected static void SkipXmlElement(XmlTextReader xmlReader)
        {
            if (xmlReader.IsEmptyElement)
                return;
            int depth = xmlReader.Depth;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Depth == depth)
                    break;
            }
        }

    #endregion
    }
}
