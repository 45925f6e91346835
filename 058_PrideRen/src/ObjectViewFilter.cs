/*
 * Loads rules from an XML definition that hide parts of an object view, and applies them to the
 * view of a given instance. ObjectViewFilterManager fetches the definition through the context's
 * view manager. It parses the definition with ObjectViewFilter and ObjectViewFilterItem and
 * indexes the resulting filters by class name. ApplyFilters then takes the filters for the
 * instance's class and keeps those whose stereotype and property conditions match the instance.
 * For each matching filter it removes the listed workspaces, content buttons, report buttons or
 * tab buttons. Init or ReadXml must run before ApplyFilters, or no filters are found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class ObjectViewFilterManager
    {
        /// <summary>
        /// Used both to fetch the XML definition and to read string values from instances when
        /// matching filters.
        /// </summary>
        private IAlfaContext cntx;
        /// <summary>
        /// Maps a class name to a List of ObjectViewFilter; several filters for one class are kept
        /// in the order they were read.
        /// </summary>
        private Hashtable filters = new Hashtable();

        public ObjectViewFilterManager(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        /// <summary>
        /// Falls back to the ObjectViewFilters object when the name is null or empty, and parses
        /// the definition only if the view manager returns one. A missing definition leaves the
        /// filter table unchanged.
        /// </summary>
        public void Init(string aFilterName)
        {
            string xmlObjName = "ObjectViewFilters";
            if (!string.IsNullOrEmpty(aFilterName))
            {
                xmlObjName = aFilterName;
            }

            AlfaXmlObject xmlDef = (AlfaXmlObject)cntx.ModelSource.ViewManager.GetXmlObjectDef(xmlObjName);

            if (xmlDef != null)
            {
                ReadXml(xmlDef.XmlDef);
            }
        }

        /// <summary>
        /// Adds the definition's filters to the existing table rather than replacing it, so calling
        /// this twice accumulates filters; an empty string returns at once.
        /// </summary>
        public void ReadXml(string aDef)
        {
            if (aDef == "")
            {
                return;
            }

            MemoryStream stream = null;
            XmlTextReader reader = null;
            try
            {
                stream = new MemoryStream();

                // The text is written into a memory stream and the position is reset to 0 so the
                // reader starts at the first character.
                StreamWriter sr = new StreamWriter(stream);
                sr.Write(aDef);
                sr.Flush();
                stream.Position = 0;
                reader = new XmlTextReader(stream);
                // With no resolver, external resources such as DTDs or entities are not fetched
                // while reading.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Any other element, including the root, is passed over, and the loop
                            // continues with its children.
                            if (reader.Name == "ObjectViewFilter")
                            {
                                ObjectViewFilter filter = new ObjectViewFilter();
                                // filter.ReadXml consumes the element up to its own end tag, so
                                // the outer loop never sees that end tag.
                                filter.ReadXml(reader);
                                if (!string.IsNullOrEmpty(filter.ClassName))
                                {
                                    // A filter is kept only if it has a class name and at least
                                    // one condition. For example, ClassName="Order" with neither
                                    // Stereotype nor Property is dropped, while ClassName="Order"
                                    // Stereotype="Draft" is kept.
                                    if (!(string.IsNullOrEmpty(filter.Stereotype) && string.IsNullOrEmpty(filter.PropName)))
                                    {
                                        List<ObjectViewFilter> flist = filters[filter.ClassName] as List<ObjectViewFilter>;

                                        if (flist == null)
                                        {
                                            flist = new List<ObjectViewFilter>();
                                            filters[filter.ClassName] = flist;
                                        }

                                        flist.Add(filter);
                                    }
                                }
                            }
                            break;
                        // Reading stops at the first end tag this loop sees; because each filter
                        // consumes its own end tag, in a document of ObjectViewFilter children
                        // that is the root's closing tag.
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                // The stream is closed whether parsing finishes or throws.
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when no filter was registered for the class name;
        /// Hashtable string keys compare case-sensitively.
        /// </summary>
        public List<ObjectViewFilter> FindClassFilters(string aClassName)
        {
            return filters[aClassName] as List<ObjectViewFilter>;
        }

        /// <summary>
        /// Applies, in registration order, every filter for the instance's class whose conditions
        /// all hold; an empty Stereotype or PropName means that condition is not checked. For
        /// example, a filter with Stereotype "Draft", Property "State" and Value "Closed" applies
        /// only when the instance's Stereotype is "Draft" and its State is "Closed".
        /// </summary>
        public void ApplyFilters(AlfaObjectView anObjView, AlfaInstance anInst)
        {
            var flist = this.FindClassFilters(anInst.Class.Name);

            if (flist == null)
            {
                return;
            }

            for (int i = 0; i < flist.Count; i++)
            {
                ObjectViewFilter filter = flist[i];
                if (!string.IsNullOrEmpty(filter.Stereotype))
                {
                    // Exact, case-sensitive comparison with the instance's Stereotype value.
                    if (cntx.GetStrValue(anInst, "Stereotype") != filter.Stereotype)
                    {
                        continue;
                    }
                }

                if (!string.IsNullOrEmpty(filter.PropName))
                {
                    // PropValue is compared exactly, so an empty PropValue matches only when the
                    // value read is an empty string.
                    if (cntx.GetStrValue(anInst, filter.PropName) != filter.PropValue)
                    {
                        continue;
                    }
                }

                this.ApplyFilter(filter, anObjView);
            }
        }

        /// <summary>
        /// Removes each item of the filter according to its ViewType: WS removes a workspace, View
        /// removes a content button, and Cockpit removes a tab button. Other ViewType values, and
        /// names that are not found, are ignored.
        /// </summary>
        public void ApplyFilter(ObjectViewFilter aFilter, AlfaObjectView anObjView)
        {
            for (int i = 0; i < aFilter.Items.Count; i++)
            {
                ObjectViewFilterItem item = aFilter.Items[i];

                if (item.ViewType == "WS")
                {
                    anObjView.RemoveWorkspace(item.Name);
                }
                else if (item.ViewType == "View")
                {
                    // A button whose name matches the item exactly is removed first; report
                    // buttons are searched only if none is found.
                    AlfaButton but = anObjView.ContentRoot.FindButtonByName(item.Name);

                    if (but != null)
                    {
                        but.Parent.RemoveChildButton(but);
                    }
                    else
                    {
                        // Searches all buttons under the content root for one whose Tag is a
                        // report with the item's name, compared ignoring case. Only the first
                        // match is removed; a match with no parent ends the search without
                        // removing anything.
                        AlfaButtonArray childButtons = new AlfaButtonArray();
                        anObjView.ContentRoot.GetAllChildren(childButtons);

                        for (int j = 0; j < childButtons.Count; j++)
                        {
                            if (childButtons[j].Tag != null && childButtons[j].Tag is AlfaReport
                                && ((AlfaReport)(childButtons[j].Tag as AlfaReport)).Name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (childButtons[j].Parent == null)
                                {
                                    break;
                                }

                                childButtons[j].Parent.RemoveChildButton(childButtons[j]);
                                break;
                            }
                        }
                    }
                }
                else if (item.ViewType == "Cockpit")
                {
                    AlfaButton but = anObjView.TabRoot.FindButtonByName(item.Name);

                    if (but != null)
                    {
                        but.Parent.RemoveChildButton(but);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One element to hide, read from an Item element: ViewType selects where ApplyFilter looks for
    /// it, and Name identifies it.
    /// </summary>
    public class ObjectViewFilterItem
    {
        /// <summary>
        /// Defaults to View, so an Item without a Type attribute is treated as a content button or
        /// report.
        /// </summary>
        private string viewType = "View";
        private string name = "";

        public ObjectViewFilterItem()
        {
        }

        public string ViewType
        {
            get
            {
                return this.viewType;
            }

            set
            {
                this.viewType = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Reads the Type and Name attributes, ignoring any others, then moves back to the element
        /// node so that IsEmptyElement can be checked. For a non-empty element it reads forward to
        /// the next end tag, which is the item's own end tag when the item contains only text.
        /// </summary>
        public void ReadXml(XmlTextReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "Type":

                        this.viewType = reader.Value;
                        break;

                    case "Name":

                        this.name = reader.Value;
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
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// One rule: the class it applies to, optional Stereotype and Property/Value conditions, and
    /// the items to remove when the rule matches.
    /// </summary>
    public class ObjectViewFilter
    {
        private string className = "";
        private string stereotype = "";
        private string propName = "";
        private string propValue = "";
        private List<ObjectViewFilterItem> items = new List<ObjectViewFilterItem>();

        public ObjectViewFilter()
        {
        }

        public string ClassName
        {
            get
            {
                return this.className;
            }

            set
            {
                this.className = value;
            }
        }

        public string Stereotype
        {
            get
            {
                return this.stereotype;
            }

            set
            {
                this.stereotype = value;
            }
        }

        public string PropName
        {
            get
            {
                return this.propName;
            }

            set
            {
                this.propName = value;
            }
        }

        public string PropValue
        {
            get
            {
                return this.propValue;
            }

            set
            {
                this.propValue = value;
            }
        }

        public List<ObjectViewFilterItem> Items
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// Reads the ClassName, Stereotype, Property and Value attributes, then collects Item
        /// children until the filter's end tag. Other child elements with content are skipped whole
        /// by reading to the end tag at their own depth, so their nested end tags cannot end the
        /// filter early; for example &lt;Note&gt;&lt;b/&gt;x&lt;/Note&gt; is passed over and
        /// reading goes on with the next sibling.
        /// </summary>
        public void ReadXml(XmlTextReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "ClassName":

                        this.className = reader.Value;
                        break;

                    case "Stereotype":

                        this.stereotype = reader.Value;
                        break;

                    case "Property":

                        this.propName = reader.Value;
                        break;

                    case "Value":

                        this.propValue = reader.Value;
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
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Item")
                        {
                            ObjectViewFilterItem item = new ObjectViewFilterItem();
                            item.ReadXml(reader);
                            this.items.Add(item);
                        }
                        else if (!reader.IsEmptyElement)
                        {
                            int depth = reader.Depth;
                            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
                            {
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
    }
}
