using System;
using System.Globalization;
using System.IO;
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
        protected DateTime createdTime = DateTime.Now;
        protected DateTime modifiedTime = DateTime.Now;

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
        /// When the node was created (shown in the designer's property grid, kept in the xml).
        /// </summary>
        public string CreatedDate
        {
            get { return createdTime.ToString("d", CultureInfo.CurrentCulture); }
        }

        public string CreatedTime
        {
            get { return createdTime.ToString("T", CultureInfo.CurrentCulture); }
        }

        /// <summary>
        /// When the node's settings were last changed in the designer.
        /// </summary>
        public string LastModifiedDate
        {
            get { return modifiedTime.ToString("d", CultureInfo.CurrentCulture); }
        }

        public string LastModifiedTime
        {
            get { return modifiedTime.ToString("T", CultureInfo.CurrentCulture); }
        }

        /// <summary>
        /// Stamps the node as changed now (the designer calls it after each edit or paste).
        /// </summary>
        public void SetModifiedTime()
        {
            modifiedTime = DateTime.Now;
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

    #region Clipboard

        /// <summary>
        /// The node as the designer copies it: its xml element with everything below it.
        /// </summary>
        public string GetClipboardString()
        {
            StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
            AlfaXmlWriter xmlWriter = new AlfaXmlWriter(sw);
            WriteXml(xmlWriter);
            xmlWriter.Flush();
            return sw.ToString();
        }

        /// <summary>
        /// Pastes a node copied with GetClipboardString onto this node: a node of a type that this
        /// node holds is added as a new child; otherwise a node of the same type takes over the
        /// copied settings (and keeps its own id). Returns the node that received the copy.
        /// </summary>
        public virtual GPDesignerNode SetFromClipboardString(string aString)
        {
            XmlTextReader xmlReader = new XmlTextReader(new StringReader(aString ?? ""));
            xmlReader.WhitespaceHandling = WhitespaceHandling.None;
            xmlReader.DtdProcessing = DtdProcessing.Prohibit;
            GPDesignerNodeType type = GPDesignerNodeType.Unknown;
            try
            {
                if (xmlReader.MoveToContent() == XmlNodeType.Element)
                    type = GetNodeTypeFromString(xmlReader.Name);
            }
            catch (XmlException ex)
            {
                LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
            }

            GPDesignerNode target = null;
            if (type != GPDesignerNodeType.Unknown)
            {
                target = CreatePastedChild(type);
                if (target == null && type == Type)
                    target = this;
            }
            if (target == null)
                throw new AlfaSolutionException(Tr.Translate("The content of the clipboard cannot be pasted here."));

            IGPCustomPasteNode pasteNode = target as IGPCustomPasteNode;
            if (pasteNode != null)
                pasteNode.Pasting = true;
            string ownId = target.id;
            try
            {
                target.ReadXml(xmlReader);
            }
            finally
            {
                if (pasteNode != null)
                    pasteNode.Pasting = false;
            }
            target.id = ownId;
            target.SetModifiedTime();
            return target;
        }

        /// <summary>
        /// Creates (and attaches) the child that a pasted node of the given type becomes; null
        /// where this node holds no such child.
        /// </summary>
        protected virtual GPDesignerNode CreatePastedChild(GPDesignerNodeType aType)
        {
            return null;
        }

    #endregion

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
            xmlWriter.WriteAttributeString("created", createdTime.ToString("o", CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("modified", modifiedTime.ToString("o", CultureInfo.InvariantCulture));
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
            DateTime aTime;
            if (DateTime.TryParse(GetXmlAttributeString(xmlReader, "created"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out aTime))
                createdTime = aTime;
            if (DateTime.TryParse(GetXmlAttributeString(xmlReader, "modified"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out aTime))
                modifiedTime = aTime;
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
