/*
 * Holds the display settings of one content area (caption, pages, workspaces, button settings and
 * three lists of condition objects) and round-trips them through XML. A list type reads and writes
 * many areas under one wrapper element. ReadXml first takes the named values through
 * XmlSerializableUtils. It then walks the child elements and hands each one to the matching
 * settings type's own ReadXml; the page and workspace readers return at their own end tag, so this
 * loop carries on after them. WriteXml emits the same children in a fixed order, and the two
 * lookup methods search Pages by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using QuanoLix.Utilities;

namespace QuanoLix
{
    public class ClassContentAreaSettings : IAlfaXmlSerializable
    {

        public string Name { get; set; } = "";
        public string Caption { get; set; } = "";


        /// <summary>
        /// Setting a new list stamps each entry's Type with "EnableUserPagesConds", the value
        /// ReadXml tests to route ExecutionObjectUse children into this list; assigning null throws
        /// once ForEach is called on it.
        /// </summary>
        public ExecutionObjectUseArray EnableUserPagesConds
        {
            get
            {
                return _enableCustomPagesConds;
            }
            set
            {
                _enableCustomPagesConds = value;
                _enableCustomPagesConds.ForEach(i => i.Type = "EnableUserPagesConds");
            }
        }



        /// <summary>
        /// Stamps each entry's Type with "EnableAddContentConds", the value ReadXml uses to put
        /// such entries back into this list.
        /// </summary>
        public ExecutionObjectUseArray EnableAddContentConds
        {
            get
            {
                return _enableAddContentConds;
            }
            set
            {
                _enableAddContentConds = value;

                _enableAddContentConds.ForEach(i => i.Type = "EnableAddContentConds");
            }
        }
        /// <summary>
        /// Stamps each entry's Type with "HideViewVisibilityConditions" so ReadXml can route those
        /// entries back here.
        /// </summary>
        public ExecutionObjectUseArray HideViewVisibilityConditions
        {
            get
            {
                return _hideViewVisibilityConditions;
            }
            set
            {
                _hideViewVisibilityConditions = value;

                _hideViewVisibilityConditions.ForEach(i => i.Type = "HideViewVisibilityConditions");
            }
        }

        /// <summary>
        /// The backing lists start empty so ReadXml can add to them and WriteXml can iterate them
        /// without null checks.
        /// </summary>
        private ExecutionObjectUseArray _enableCustomPagesConds = new ExecutionObjectUseArray();
        private ExecutionObjectUseArray _enableAddContentConds = new ExecutionObjectUseArray();
        private ExecutionObjectUseArray _hideViewVisibilityConditions = new ExecutionObjectUseArray();
        public List<ClassButtonSettings> ButtonSettings { get; set; } = new List<ClassButtonSettings>();

        public List<ClassContentPageSettings> Pages { get; set; } = new List<ClassContentPageSettings>();
        public List<ClassObjectViewWorkspaceSettings>  Workspaces { get; set; } = new List<ClassObjectViewWorkspaceSettings>();

        public const string XMLTAG = "ContentAreaSetting";

        public string ClassName { set; get; }



        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        /// <summary>
        /// Only Caption, Pages and Workspaces decide this; Name, ClassName, button settings and the
        /// condition lists do not change the result. An area with an empty caption and no pages or
        /// workspaces counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (!Caption.IsEmptyOrNull()) return false;

                foreach(var page in Pages)
                {
                    if (!page.IsEmpty)
                        return false;
                }

                foreach (var ws in Workspaces)
                {
                    if (!ws.IsEmpty)
                        return false;
                }
                return true;
            }
        }
        public void ReadXml(System.Xml.XmlReader xmlReader)
        {
            Name = XmlSerializableUtils.GetString(xmlReader, "Name");
            Caption = XmlSerializableUtils.GetString(xmlReader, "Caption");

            // ClassName is assigned only for a non-whitespace value, so a blank one leaves the
            // current value (null on a new object). WriteXml also skips a blank ClassName, so it
            // round-trips as absent.
            if (!String.IsNullOrWhiteSpace(XmlSerializableUtils.GetString(xmlReader, "ClassName")))
            {
                ClassName = XmlSerializableUtils.GetString(xmlReader, "ClassName");
            }

            // MoveToElement puts the reader back on the element node after the value reads, since
            // IsEmptyElement only describes the element node.
            xmlReader.MoveToElement();
            // A self-closing element has no end tag, so without this return the loop would read on
            // into the nodes that follow it.
            if (xmlReader.IsEmptyElement) return; // No children
            // Children are matched by Name alone, whatever their node type. Names not listed here
            // are passed over, and the loop ends on this element's own end tag.
            while (xmlReader.Read())
            {
                // End of pageArea element
                if (xmlReader.NodeType == System.Xml.XmlNodeType.EndElement &&
                    xmlReader.Name == XMLTAG)
                    return;
                // Child elements in pages
                if (xmlReader.Name == "ContentPageSetting")
                {
                    ClassContentPageSettings anObj = new ClassContentPageSettings();
                    anObj.ReadXml(xmlReader);
                    Pages.Add(anObj);
                }
                else if (xmlReader.Name == "WorkspaceSetting")
                {
                    ClassObjectViewWorkspaceSettings anObj = new ClassObjectViewWorkspaceSettings();
                    anObj.ReadXml(xmlReader);
                    Workspaces.Add(anObj);

                }
                //Child elements in pageArea setting
                else if (xmlReader.Name == "ClassButtonSettings")
                {
                    ClassButtonSettings anObj = new ClassButtonSettings();
                    anObj.ReadXml(xmlReader);
                    ButtonSettings.Add(anObj);
                }
                else if (xmlReader.Name == "ExecutionObjectUse")
                {
                    AlfaExecObjectUsage anObj = new AlfaExecObjectUsage();
                    anObj.ReadXml(xmlReader);
                    // Empty condition objects are dropped, and so is one whose Type matches none
                    // of the three names. The entries are added straight to the backing lists,
                    // bypassing the setters, so Type stays as read.
                    if (!anObj.IsEmpty)
                    {
                        if (anObj.Type == "EnableUserPagesConds")
                        {
                            this._enableCustomPagesConds.Add(anObj);
                        }
                        else if (anObj.Type == "EnableAddContentConds")
                        {
                            this._enableAddContentConds.Add(anObj);

                        }
                        else if (anObj.Type == "HideViewVisibilityConditions")
                        {
                            this._hideViewVisibilityConditions.Add(anObj);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Children are written in a fixed order: pages, workspaces, the three condition lists,
        /// then button settings. ReadXml matches by name, so reading does not depend on that order.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {

            xmlWriter.WriteStartElement(XMLTAG);
            XmlSerializableUtils.WriteString(xmlWriter, "Name", this.Name);
            XmlSerializableUtils.WriteString(xmlWriter, "Caption", this.Caption);

            if (!String.IsNullOrWhiteSpace(ClassName)) 
            {
                XmlSerializableUtils.WriteString(xmlWriter, "ClassName", ClassName);
            }

            this.Pages.ForEach(p =>
            {
                p.WriteXml(xmlWriter);
            });

            this.Workspaces.ForEach(ws =>
            {
                ws.WriteXml(xmlWriter);
            });


            // Empty condition entries are skipped, matching ReadXml, which drops them on the way
            // back in.
            _enableCustomPagesConds.ForEach(v =>
            {
                if (!v.IsEmpty)
                {
                    v.WriteXml(xmlWriter);
                }
            });

            _enableAddContentConds.ForEach(v =>
            {
                if (!v.IsEmpty)
                {
                    v.WriteXml(xmlWriter);
                }
            });

            _hideViewVisibilityConditions.ForEach(v =>
            {
                if (!v.IsEmpty)
                {
                    v.WriteXml(xmlWriter);
                }
            });

            this.ButtonSettings.ForEach(item =>
            {
                item.WriteXml(xmlWriter);
            });

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Returns the first page whose Name equals pageName, or null when none matches. When names
        /// are duplicated, later pages with the same name are never returned.
        /// </summary>
        public ClassContentPageSettings GetCAPageSettings(string pageName)
        {
            return this.Pages.Where(p => p.Name == pageName).FirstOrDefault();
        }
        /// <summary>
        /// Example: if page "Main" holds item "Grid", ("Main", "Grid") returns that item. ("Other",
        /// "Grid") returns null because the page is missing, and ("Main", "") returns null because
        /// the item name is empty.
        /// </summary>
        public ClassContentItemSettings GetCAItemSettings(string pageName, string itemName)
        {
            ClassContentItemSettings res = null;
            ClassContentPageSettings page = this.GetCAPageSettings(pageName);
            if (page != null)
            {
                if(!string.IsNullOrEmpty(itemName))
                    res = page.Items.Where(it=>it.Name == itemName).FirstOrDefault();
            }
            return res;
        }

    }

    /// <summary>
    /// A list of area settings that is read from and written to one wrapper element.
    /// </summary>
    public class ClassContentAreaSettingsArrays : List<ClassContentAreaSettings>, IAlfaXmlSerializable
    {
        public string XmlElementTag
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public void ReadXml(XmlReader xmlReader)
        {
            // Clearing first makes a second ReadXml replace the contents instead of appending to
            // them.
            this.Clear();
            if (xmlReader.IsEmptyElement) return; // No children

            // Each ContentAreaSetting child reads through to its own end tag. After that, the loop
            // returns at the first EndElement it meets, normally the wrapper's closing tag.
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (xmlReader.Name == ClassContentAreaSettings.XMLTAG)
                        {
                            var Item = new ClassContentAreaSettings();
                            Item.ReadXml(xmlReader);
                            this.Add(Item);
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        return;
                }
            }
        }


        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // The wrapper is always named ContentAreaSettingArray. ReadXml does not check the
            // wrapper's name, only the names of its children.
            xmlWriter.WriteStartElement("ContentAreaSettingArray");

            this.ForEach(set =>
            {
                set.WriteXml(xmlWriter);
            });

            xmlWriter.WriteEndElement();
        }

    }

}
