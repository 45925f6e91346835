using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The navigator of a guide start page: a tree of navigator items (which show topics) and
    /// navigator application links.
    /// </summary>
    public class GPNavigator : GPDesignerNode, IGPCustomPasteNode
    {
        private GPStartPage page;
        private GPNavigatorItemArray items = new GPNavigatorItemArray();
        private bool bNotShown;
        private bool bPasting;
        private string sourceStartPageId = "";

        public GPNavigator(GPStartPage aPage) : base(aPage.Project)
        {
            page = aPage;
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.Navigator; }
        }

        public override string DisplayName
        {
            get { return Tr.Translate("Navigator"); }
        }

        public GPStartPage Page
        {
            get { return page; }
        }

        /// <summary>
        /// The top level entries: GPNavigatorItem and GPNavigatorAppLink nodes.
        /// </summary>
        public GPNavigatorItemArray Items
        {
            get { return items; }
        }

        /// <summary>
        /// When set, the page is shown without its navigator pane.
        /// </summary>
        public bool NotShown
        {
            get { return bNotShown; }
            set { bNotShown = value; }
        }

        /// <summary>
        /// Set while the navigator is read as a copy: it then keeps its new id.
        /// </summary>
        public bool Pasting
        {
            get { return bPasting; }
            set { bPasting = value; }
        }

        /// <summary>
        /// While pasting: the id of the start page the navigator was copied from.
        /// </summary>
        public string SourceStartPageId
        {
            get { return sourceStartPageId; }
            set { sourceStartPageId = value ?? ""; }
        }

        public GPNavigatorItem AddItem()
        {
            GPNavigatorItem item = new GPNavigatorItem(project);
            items.Add(item);
            return item;
        }

        public GPNavigatorAppLink AddAppLink()
        {
            GPNavigatorAppLink link = new GPNavigatorAppLink(project);
            items.Add(link);
            return link;
        }

        /// <summary>
        /// All entries of the navigator, depth first: the items, their sub-entries and the
        /// application links.
        /// </summary>
        public GPNavigatorItemArray GetAllItems()
        {
            GPNavigatorItemArray all = new GPNavigatorItemArray();
            CollectItems(items, all);
            return all;
        }

        private static void CollectItems(GPNavigatorItemArray anItems, GPNavigatorItemArray aResult)
        {
            for (int i = 0; i < anItems.Count; i++)
            {
                aResult.Add(anItems[i]);
                GPNavigatorItem item = anItems[i] as GPNavigatorItem;
                if (item != null)
                    CollectItems(item.Items, aResult);
            }
        }

        /// <summary>
        /// The texts of all navigator items (not the application links) except anExcept, which
        /// may be null.
        /// </summary>
        public AlfaStrArray GetAllItemsNames(GPNavigatorItem anExcept)
        {
            AlfaStrArray names = new AlfaStrArray();
            GPNavigatorItemArray all = GetAllItems();
            for (int i = 0; i < all.Count; i++)
            {
                GPNavigatorItem item = all[i] as GPNavigatorItem;
                if (item != null && item != anExcept)
                    names.Add(item.Text);
            }
            return names;
        }

        /// <summary>
        /// The navigator item (at any depth) with the id anId, or null.
        /// </summary>
        public GPNavigatorItem FindItemById(string anId)
        {
            GPNavigatorItemArray all = GetAllItems();
            for (int i = 0; i < all.Count; i++)
            {
                GPNavigatorItem item = all[i] as GPNavigatorItem;
                if (item != null && item.Id == anId)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// The first navigator item (depth first) whose text is aText, or null.
        /// </summary>
        public GPNavigatorItem FindItemByText(string aText)
        {
            GPNavigatorItemArray all = GetAllItems();
            for (int i = 0; i < all.Count; i++)
            {
                GPNavigatorItem item = all[i] as GPNavigatorItem;
                if (item != null && item.Text == aText)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// A navigator item or application link pasted onto the navigator becomes a new top-level entry.
        /// </summary>
        protected override GPDesignerNode CreatePastedChild(GPDesignerNodeType aType)
        {
            if (aType == GPDesignerNodeType.NavigatorItem)
                return AddItem();
            if (aType == GPDesignerNodeType.NavigatorAppLink)
                return AddAppLink();
            return null;
        }

        public void ClearItems()
        {
            for (int i = items.Count - 1; i >= 0; i--)
                items[i].Remove();
            items.Clear();
        }

        public override void Remove()
        {
            base.Remove();
            ClearItems();
        }

        public override void ChangeParentProject(GPProject aNewProject)
        {
            base.ChangeParentProject(aNewProject);
            for (int i = 0; i < items.Count; i++)
                items[i].ChangeParentProject(aNewProject);
        }

    #region Xml methods

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("notShown", bNotShown.ToString());
        }

        protected override void WriteXmlContent(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlContent(xmlWriter);
            for (int i = 0; i < items.Count; i++)
                items[i].WriteXml(xmlWriter);
        }

        protected override void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            string newId = id;
            base.ReadXmlAttributes(xmlReader);
            if (bPasting)
                id = newId;
            bool aFlag;
            bNotShown = Boolean.TryParse(GetXmlAttributeString(xmlReader, "notShown"), out aFlag) && aFlag;
        }

        public override void ReadXmlContents(XmlTextReader xmlReader)
        {
            ClearItems();
            if (xmlReader.IsEmptyElement)
                return;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (GetNodeTypeFromString(xmlReader.Name))
                    {
                        case GPDesignerNodeType.NavigatorItem:
                            AddItem().ReadXml(xmlReader);
                            break;
                        case GPDesignerNodeType.NavigatorAppLink:
                            AddAppLink().ReadXml(xmlReader);
                            break;
                        default:
                            SkipXmlElement(xmlReader);
                            break;
                    }
                }
                else if (xmlReader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

    #endregion
    }
}
