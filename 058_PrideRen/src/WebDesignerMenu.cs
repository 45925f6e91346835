/*
 * Builds a web designer context menu as a serializable list of WebDesignerMenuItem entries, with
 * helpers that add plain items, separators, the standard clipboard, delete and navigation entries.
 * The node id and tag carry context for the menu, and AssignItemIds is meant to run after all
 * items are added so every item, nested ones included, gets a unique id.
 */
using PrideRen.Expand;
using System.Collections.Generic;
using System.Runtime.Serialization;

using QuanoLix;
using AlfaCore;
using System.Globalization;

namespace PrideRen
{
    /// <summary>
    /// Serialized as a plain collection, so the list items are what the data contract writes.
    /// </summary>
    [CollectionDataContract]
    public class WebDesignerMenu : List<WebDesignerMenuItem>, IWebDesignMenu
    {
        string nodeId = "";
        object tag = null;

        public WebDesignerMenu() { }

        public string NodeId { get { return nodeId; } set { nodeId=value;} }
        public object Tag { get { return tag; } set { tag = value; } }
        
        #region Operaciones con elementos de menú propios

        public WebDesignerMenuItem AddItem(string aCaption, string aCommand)
        {
            WebDesignerMenuItem mi = new WebDesignerMenuItem(aCaption, aCommand);
            Add(mi);

            return mi;
        }

        /// <summary>
        /// Same as the two-argument overload, but also sets the item's enabled state.
        /// </summary>
        public WebDesignerMenuItem AddItem(string aCaption, string aCommand, bool aFlag)
        {
            WebDesignerMenuItem mi = new WebDesignerMenuItem(aCaption, aCommand);
            Add(mi);

            mi.Enabled = aFlag;

            return mi;
        }

        public void AddSeparator()
        {
            // A separator is an item with empty caption and command, marked as a separator.
            WebDesignerMenuItem mi = AddItem("", "");
            mi.Separator = true;
        }

        public WebDesignerMenuItem CreateCutItem()
        {
            WebDesignerMenuItem mi = AddItem(Tr.Translate("Cut"), "CmCut");
            mi.PictureType = AlfaIconType.Predefined;
            mi.Picture = "Cut";

            return mi;
        }

        public WebDesignerMenuItem CreateCopyItem()
        {
            WebDesignerMenuItem mi = AddItem(Tr.Translate("Copy"), "CmCopy");
            mi.PictureType = AlfaIconType.Predefined;
            mi.Picture = "Copy";

            return mi;
        }

        public WebDesignerMenuItem CreatePasteItem()
        {
            WebDesignerMenuItem mi = AddItem(Tr.Translate("Paste"), "CmPaste");
            mi.PictureType = AlfaIconType.Predefined;
            mi.Picture = "Paste";

            return mi;
        }

        public WebDesignerMenuItem CreateDeleteItem()
        {
            WebDesignerMenuItem mi = AddItem(Tr.Translate("Delete..."), "CmDelete");
            // Unlike the clipboard items, this icon uses the original image type rather than a
            // predefined one.
            mi.PictureType = AlfaIconType.OriginalImage;
            mi.Picture = "Delete";

            return mi;
        }

        public WebDesignerMenuItem CreateNavigationMenu()
        {
            // The parent item has no command of its own and only holds the three navigation
            // subitems.
            WebDesignerMenuItem mi = AddItem(Tr.Translate("Navigation"), "");
            mi.AddItem(Tr.Translate("Expand All"), "CmExpandAll");
            mi.AddItem(Tr.Translate("Collapse All"), "CmCollapseAll");
            mi.AddItem(Tr.Translate("Find Node Ctrl+F or F3..."), "CmFindNode");

            return mi;
        }

        public void AssignItemIds(string aPrefix)
        {
            int num = 0;
            // Items are numbered breadth-first from a queue: with prefix m, two top items and one
            // child under the first, the ids are m0, m1 and then m2 for the child.
            List<WebDesignerMenuItem> vec = new List<WebDesignerMenuItem>();
            for (int i = 0; i < Count; i++)
                vec.Add(this[i]);

            while (vec.Count > 0)
            {
                WebDesignerMenuItem mi = vec[0];
                vec.RemoveAt(0);
                mi.SetId(aPrefix + (num++).ToString(CultureInfo.InvariantCulture));
                for (int i = 0; i < mi.Items.Count; i++)
                    vec.Add(mi.Items[i]);
            }
        }
        #endregion //Operaciones con elementos de menú propios
    }
}
