/*
 * Holds one group explorer definition as a flat set of strings and flags, all carried as
 * attributes of a single GroupExplorerDef XML element. ReadXml(string) wraps the text in a stream
 * and hands the first GroupExplorerDef element to ReadXml(XmlReader), which fills the fields from
 * attributes and then moves the reader on. SelectorClassDef calls that reader overload directly
 * while walking a Class element. WriteXml emits the same attribute names, so a written definition
 * reads back into the same field values, with the translated name rebuilt from Name.
 */
using System.Xml;
using System.IO;
using QuanoLix;

namespace AlfaCore
{
    public class GroupExplorerDef : ExplorerBaseDef
    {
        /// <summary>
        /// Element name matched by ReadXml(string) and written by WriteXml; SelectorClassDef
        /// matches the same literal when it meets a child element.
        /// </summary>
        public const string XMLTAG = "GroupExplorerDef";
        private bool groupUseRoles;
        private bool objectUseRoles;
        private bool objectSubNodes;
        private string groupClassName = "";
        private string groupGroupRelation = "";
        private string groupGroupSql = "";
        private string groupGroupBackRelation = "";
        private string groupObjectRelation = "";
        private string groupObjectSql = "";
        private string groupPicture = "";
        private string groupDataSetSql = "";
        /// <summary>
        /// Defaults to true, unlike the other flags, so a definition without a GroupSubNodes
        /// attribute reads as having sub nodes.
        /// </summary>
        private bool groupSubNodes = true;
        private string groupShowProps = "";
        private string groupSortProps = "";
        private string objectClassName = "";
        private string objectObjectRelation = "";
        private string objectShowProps = "";
        private string objectSortProps = "";
        private string objectPicture = "";

        #region Constructors

        public GroupExplorerDef()
        {
        }

        #endregion

        #region Properties

        public string GroupClassName { get { return groupClassName; } }
        public string GroupGroupRelation { get { return groupGroupRelation; } }
        public string GroupGroupSql { get { return groupGroupSql; } }
        public string GroupGroupBackRelation {
            get { return groupGroupBackRelation; }
        }
        public string GroupObjectRelation { get { return groupObjectRelation; } }
        public string ObjectObjectRelation { get { return objectObjectRelation; } }
        public string GroupObjectSql { get { return groupObjectSql; } }
        /// <summary>
        /// The only group setting with a setter; a value set here is written out by WriteXml under
        /// GroupDataSetSql.
        /// </summary>
        public string GroupDataSetSql
        {
            get { return groupDataSetSql; }
            set { groupDataSetSql = value; }
        }
        public bool GroupUseRoles { get { return groupUseRoles; } }
        public bool GroupSubNodes { get { return groupSubNodes; } }
        public bool ObjectUseRoles { get { return objectUseRoles; } }

        public string ObjectClassName { get { return objectClassName; } }
        public string GroupShowProps { get { return groupShowProps; } }
        public string GroupSortProps { get { return groupSortProps; } }
        public string ObjectShowProps { get { return objectShowProps; } }
        public string ObjectSortProps { get { return objectSortProps; } }
        public string GroupPicture { get { return groupPicture; } }
        public string ObjectPicture { get { return objectPicture; } }
        public bool ObjectSubNodes
        {
            get { return this.objectSubNodes; }
        }

        #endregion

        #region Xml Operations

        /// <summary>
        /// Parses XML text by writing it into a MemoryStream through a StreamWriter, rewinding, and
        /// reading the stream with an XmlTextReader.
        /// </summary>
        public override void ReadXml(string aStr)
        {
            // Set before parsing, so the definition counts as initialized even when the text holds
            // no GroupExplorerDef element or parsing throws.
            bInitialized = true;
            MemoryStream ms1 = null;
            StreamWriter sw1 = null;
            XmlTextReader xr = null;
            try
            {
                ms1 = new MemoryStream();
                sw1 = new StreamWriter(ms1);
                sw1.Write(aStr);
                sw1.Flush();
                // Rewinds after the flush; without it the reader would start at the end of the
                // written bytes and find no nodes.
                ms1.Position = 0;
                xr = new XmlTextReader(ms1);
                while (xr.Read())
                {
                    switch (xr.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Only an element named by XMLTAG is parsed; other elements are passed
                            // over, and the first end tag this loop meets ends the parse.
                            if (xr.Name == GroupExplorerDef.XMLTAG)
                            {
                                this.ReadXml((XmlReader)xr);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                // All three objects are closed even when parsing throws.
                if (ms1 != null) ms1.Close();
                if (sw1 != null) sw1.Close();
                if (xr != null) xr.Close();
            }
        }

        /// <summary>
        /// Fills fields from the current element's attributes, then moves the reader past the
        /// element. Attributes with names not listed here are ignored, and a missing attribute
        /// leaves its field at its current value.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "BaseClasses")
                {
                    // A comma list: for example the value A,B gives the entries A and B.
                    this.baseClasses = new AlfaStrArray(reader.Value, ',');
                }
                else if (reader.Name == "Name")
                {
                    this.name = reader.Value;
                    // The translated name is recomputed through Tr.TranslateMM each time a Name
                    // attribute is read, so it always follows the latest Name.
                    this.trName = Tr.TranslateMM(name);
                }
                else if (reader.Name == "GroupClassName")
                {
                    groupClassName = reader.Value;
                }
                else if (reader.Name == "GroupGroupSql")
                {
                    groupGroupSql = reader.Value;
                }
                else if (reader.Name == "GroupGroupRelation")
                {
                    groupGroupRelation = reader.Value;
                }
                else if (reader.Name == "ObjectObjectRelation")
                {
                    objectObjectRelation = reader.Value;
                }
                else if (reader.Name == "GroupGroupBackRelation")
                {
                    groupGroupBackRelation = reader.Value;
                }
                else if (reader.Name == "GroupObjectSql")
                {
                    groupObjectSql = reader.Value;
                }
                else if (reader.Name == "GroupObjectRelation")
                {
                    groupObjectRelation = reader.Value;
                }
                else if (reader.Name == "GroupDataSetSql")
                {
                    groupDataSetSql = reader.Value;
                }
                else if (reader.Name == "GroupUseRoles")
                {
                    // XmlConvert.ToBoolean accepts only true, false, 1 and 0, and throws
                    // FormatException for anything else such as yes; the same holds for the other
                    // three flag attributes.
                    groupUseRoles = XmlConvert.ToBoolean(reader.Value);
                }
                else if (reader.Name == "GroupSubNodes")
                {
                    groupSubNodes = XmlConvert.ToBoolean(reader.Value);
                }
                else if (reader.Name == "ObjectClassName")
                {
                    objectClassName = reader.Value;
                }
                else if (reader.Name == "GroupShowProps")
                {
                    groupShowProps = reader.Value;
                }
                else if (reader.Name == "GroupSortProps")
                {
                    groupSortProps = reader.Value;
                }
                else if (reader.Name == "ObjectShowProps")
                {
                    objectShowProps = reader.Value;
                }
                else if (reader.Name == "ObjectSortProps")
                {
                    objectSortProps = reader.Value;
                }
                else if (reader.Name == "GroupPicture")
                {
                    groupPicture = reader.Value;
                }
                else if (reader.Name == "ObjectPicture")
                {
                    objectPicture = reader.Value;
                }
                else if (reader.Name == "ObjectUseRoles")
                {
                    objectUseRoles = XmlConvert.ToBoolean(reader.Value);
                }
                else if (reader.Name == "ObjectSubNodes")
                {
                    objectSubNodes = XmlConvert.ToBoolean(reader.Value);
                }
            }
            // MoveToAttribute left the reader on an attribute; IsEmptyElement and the following
            // Read need it back on the element node.
            reader.MoveToElement();
            // A self-closing element has no end tag to consume, so reading stops here with the
            // reader still on it.
            if (reader.IsEmptyElement == true)
            {
                return;
            }
            // Otherwise reads forward and returns at the first end tag met, leaving the reader
            // positioned on it for the caller's next Read.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Writes one GroupExplorerDef element with every field as an attribute, empty strings
        /// included; TranslatedName and the initialized flag are not written.
        /// </summary>
        public override void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(GroupExplorerDef.XMLTAG);
            xmlWriter.WriteAttributeString("Name", name);
            // Joined with ToCommaString; ReadXml splits the BaseClasses attribute on commas to
            // rebuild the list.
            xmlWriter.WriteAttributeString("BaseClasses", baseClasses.ToCommaString());
            xmlWriter.WriteAttributeString("GroupClassName", groupClassName);
            xmlWriter.WriteAttributeString("GroupGroupSql", groupGroupSql);
            xmlWriter.WriteAttributeString("GroupGroupRelation", groupGroupRelation);
            xmlWriter.WriteAttributeString("ObjectObjectRelation", objectObjectRelation);
            xmlWriter.WriteAttributeString("GroupGroupBackRelation", groupGroupBackRelation);
            xmlWriter.WriteAttributeString("GroupObjectSql", groupObjectSql);
            xmlWriter.WriteAttributeString("GroupObjectRelation", groupObjectRelation);
            xmlWriter.WriteAttributeString("GroupDataSetSql", groupDataSetSql);
            // XmlConvert.ToString writes a boolean as true or false, which XmlConvert.ToBoolean
            // reads back in ReadXml.
            xmlWriter.WriteAttributeString("GroupUseRoles", XmlConvert.ToString(groupUseRoles));
            xmlWriter.WriteAttributeString("GroupSubNodes", XmlConvert.ToString(groupSubNodes));
            xmlWriter.WriteAttributeString("ObjectClassName", objectClassName);
            xmlWriter.WriteAttributeString("GroupShowProps", groupShowProps);
            xmlWriter.WriteAttributeString("GroupSortProps", groupSortProps);
            xmlWriter.WriteAttributeString("ObjectShowProps", objectShowProps);
            xmlWriter.WriteAttributeString("ObjectSortProps", objectSortProps);
            xmlWriter.WriteAttributeString("GroupPicture", groupPicture);
            xmlWriter.WriteAttributeString("ObjectPicture", objectPicture);
            xmlWriter.WriteAttributeString("ObjectUseRoles", XmlConvert.ToString(objectUseRoles));
            xmlWriter.WriteAttributeString("ObjectSubNodes", XmlConvert.ToString(objectSubNodes));
            xmlWriter.WriteEndElement();
        }

        #endregion
    }
}
