/*
 * Top-level list of a web designer menu, filled through helper methods that set caption, command
 * and icon data. Items form a tree through each item's Items list. AssignItemIds walks that tree
 * to give every node a prefixed id, so it belongs after the menu is fully built. The collection
 * data contract serializes the list as its items only, so NodeId and Tag are not part of that
 * form.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace PrideRen.Expand
{
    [CollectionDataContract()]
    public class WebDesignerMenu : List<WebDesignerMenuItem>, IWebDesignMenu
    {
        private Object tag;
        private string nodeId = "";
        public WebDesignerMenu()
        {
        }

        public string NodeId
        {
            get { return nodeId; }
            set { nodeId = value; }
        }
        public Object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        /// <summary>
        /// Returns the new item so callers can set icons or add subitems to it.
        /// </summary>
        public WebDesignerMenuItem AddItem(string aCaption, string aCommand)
        {
            var menuItem = new WebDesignerMenuItem(aCaption, aCommand);
            Add(menuItem);
            return menuItem;
        }
        public WebDesignerMenuItem AddItem(string aCaption, string aCommand, bool aFlag)
        {
            WebDesignerMenuItem menuItem = new WebDesignerMenuItem(aCaption, aCommand);
            Add(menuItem);
            menuItem.Enabled = aFlag;
            return menuItem;
        }
        public void AddSeparator()
        {
            // A separator is an ordinary item with empty caption and command and its Separator
            // flag set.
            AddItem("", "").Separator = true;
        }
        public WebDesignerMenuItem CreateCutItem()
        {
            WebDesignerMenuItem menuItem = AddItem(Tr.Translate("Cut"), "CmCut");
            menuItem.PictureType = AlfaIconType.FromList;
            menuItem.Picture = "Cut";
            menuItem.Icon = "torlafen torlafen-icon-scissors-cut-02";
            return menuItem;
        }
        public WebDesignerMenuItem CreateCopyItem()
        {
            WebDesignerMenuItem menuItem = AddItem(Tr.Translate("Copy"), "CmCopy");
            menuItem.PictureType = AlfaIconType.FromList;
            menuItem.Picture = "Copy";
            menuItem.Icon = "torlafen torlafen-icon-copy-07";
            return menuItem;
        }
        public WebDesignerMenuItem CreatePasteItem()
        {
            WebDesignerMenuItem menuItem = AddItem(Tr.Translate("Paste"), "CmPaste");
            menuItem.PictureType = AlfaIconType.FromList;
            menuItem.Picture = "Paste";
            menuItem.Icon = "torlafen torlafen-icon-check-done-01";
            return menuItem;
        }
        public WebDesignerMenuItem CreateDeleteItem()
        {
            WebDesignerMenuItem menuItem = AddItem(Tr.Translate("Delete..."), "CmDelete");
            // Delete uses StockFontIcon while cut, copy and paste use FromList, so Picture is read
            // under a different icon source.
            menuItem.PictureType = AlfaIconType.StockFontIcon;
            menuItem.Picture = "Delete";
            menuItem.Icon = "torlafen torlafen-icon-delete";
            return menuItem;
        }
        public WebDesignerMenuItem CreateNavigationMenu()
        {
            // The parent gets an empty command; its two subitems carry the expand and collapse
            // commands.
            var menu = AddItem(Tr.Translate("Navigation"), "");
            menu.Icon = "torlafen torlafen-icon-navigate-button";
            menu.AddItem(Tr.Translate("Expand All"), "CmExpandAll");
            menu.AddItem(Tr.Translate("Collapse All"), "CmCollapseAll");
            return menu;
        }

        /// <summary>
        /// Numbers items breadth-first across the whole tree with one counter. For example, with
        /// prefix "m", two top items where the first has two children get m0 and m1, then the
        /// children get m2 and m3.
        /// </summary>
        public void AssignItemIds(string aPrefix)
        {
            int i = 0;
            // A copy of the top-level items serves as the queue, so the menu itself is not changed
            // while it is walked.
            List<WebDesignerMenuItem> menuItems = new List<WebDesignerMenuItem>();
            for (int j = 0; j < this.Count; j++)
                menuItems.Add(base[j]);
            while (menuItems.Count > 0)
            {
                WebDesignerMenuItem menuItem = menuItems[0];
                menuItems.RemoveAt(0);
                // Invariant culture keeps the digits the same whatever the thread culture is.
                menuItem.SetId(aPrefix + (i++).ToString(CultureInfo.InvariantCulture));
                for (int j = 0; j < menuItem.Items.Count; j++)
                {
                    menuItems.Add(menuItem.Items[j]);
                };
            }
        }
    }
}
