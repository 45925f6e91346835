/*
 * One node of a web designer menu. It holds display data (caption, command, picture or icon,
 * hint), state flags and a list of child items that makes the menu a tree. Its Id stays empty
 * until the owning menu's AssignItemIds sets it through SetId. The AddItem and AddSeparator
 * helpers match those on the menu but add to Items.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;

namespace PrideRen.Expand
{
    public class WebDesignerMenuItem : IWebDesignMenu
    {
        public const string UserStringAttributeName = "usrstr";
        /// <summary>
        /// Items start enabled, unselected and unchecked, with empty strings and the FromList
        /// picture source.
        /// </summary>
        private bool bSeparator = false;
        private bool bSelected = false;
        private bool bChecked = false;
        private string id = "";
        private string caption = "";
        private string command = "";
        private string userString = "";
        private string picture = "";
        private AlfaIconType pictureType = AlfaIconType.FromList;
        private string hint = "";
        private bool bEnabled = true;
        private List<WebDesignerMenuItem> items = new List<WebDesignerMenuItem>();
        public WebDesignerMenuItem(string aCaption, string aCommand)
        {
            caption = aCaption;
            command = aCommand;
        }
        /// <summary>
        /// Read-only apart from SetId, which the menu uses for its breadth-first numbering.
        /// </summary>
        public string Id { get { return id; } }
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }
        public string Command
        {
            get { return command; }
            set { command = value; }
        }
        public string Icon { set; get; }
        public string Picture
        {
            get { return picture; }
            set { picture = value; }
        }
        public AlfaIconType PictureType
        {
            get { return pictureType; }
            set { pictureType = value; }
        }
        public string Hint
        {
            get { return hint; }
            set { hint = value; }
        }
        public bool Separator
        {
            get { return bSeparator; }
            set { bSeparator = value; }
        }
        public bool Enabled
        {
            get { return bEnabled; }
            set { bEnabled = value; }
        }
        public bool Selected
        {
            get { return bSelected; }
            set { bSelected = value; }
        }
        public bool Checked
        {
            get { return bChecked; }
            set { bChecked = value; }
        }
        /// <summary>
        /// The list can be replaced as a whole; AssignItemIds reads Count on every node's list, so
        /// the list must not be null when that runs.
        /// </summary>
        public List<WebDesignerMenuItem> Items
        {
            get { return items; }
            set { items = value; }
        }
        public string UserString
        {
            get { return userString; }
            set { userString = value; }
        }
        public void SetId(String anId)
        {
            id = anId;
        }
        public WebDesignerMenuItem AddItem(string aCaption, string aCommand)
        {
            WebDesignerMenuItem menuItem = new WebDesignerMenuItem(aCaption, aCommand);
            Items.Add(menuItem);
            return menuItem;
        }
        public WebDesignerMenuItem AddItem(string aCaption, string aCommand, bool aEnabled)
        {
            WebDesignerMenuItem menuItem = new WebDesignerMenuItem(aCaption, aCommand);
            Items.Add(menuItem);
            // Writes the field directly, with the same effect as setting Enabled.
            menuItem.bEnabled = aEnabled;
            return menuItem;
        }
        public void AddSeparator()
        {
            // A separator child is an empty item with its flag set, as on the menu.
            AddItem("", "").bSeparator = true;
        }
    };
}
