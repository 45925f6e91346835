/*
 * Builds a menu bar and a toolbar from six root entry trees, called parts, and keeps the strips in
 * step with them. Entries are added to parts, then Apply clears both strips and rebuilds them part
 * by part. MergeMenu and RemoveMenu add or remove another instance's entries in place, matching
 * parts by position. Enabled and Checked states come from each entry's Enabler: on every
 * Application.Idle for top-level menu items and toolbar items, and when a drop-down opens for its
 * children. Every created item carries its entry in Tag, and click, idle and drop-down handlers
 * read it back from there.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BellaTra
{
    public class AlfaMenuToolbar : UserControl
    {
        /// <summary>
        /// Designer container; it is disposed in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.MenuStrip menuStrip;

        /// <summary>
        /// Six root entries whose order in GetRootItems fixes their PartID (0 to 5 via RescanID)
        /// and the order of their groups on both strips.
        /// </summary>
        private AlfaUniEntry part1 = new AlfaUniEntry();
        private AlfaUniEntry part2 = new AlfaUniEntry();
        private AlfaUniEntry part3 = new AlfaUniEntry();
        private AlfaUniEntry part4 = new AlfaUniEntry();
        private AlfaUniEntry part5 = new AlfaUniEntry();
        private AlfaUniEntry part6 = new AlfaUniEntry();

        /// <summary>
        /// Docks at the top and subscribes to the static Application.Idle event, which Dispose
        /// unsubscribes again.
        /// </summary>
        public AlfaMenuToolbar()
        {
            InitializeComponent();
            Dock = DockStyle.Top;
            Application.Idle += new EventHandler(IdleEventHandler);
        }
        /// <summary>
        /// A null parent is allowed; the control is then created but not placed in any parent.
        /// </summary>
        public AlfaMenuToolbar(Control aParent): this()
        {
            if (aParent != null)
                aParent.Controls.Add(this);
        }
        public AlfaMenuToolbar(Control aParent, DockStyle aDocStyle): this(aParent)
        {
            this.Dock = aDocStyle;
        }
#region toSG
        /// <summary>
        /// Hiding a strip here also keeps its height out of the control height computed in OnLoad.
        /// </summary>
        public AlfaMenuToolbar(Control aParent, bool bMenu, bool bToolBar): this(aParent)
        {
            if ( !bMenu )
                menuStrip.Visible = false;
            if ( !bToolBar )
                toolStrip.Visible = false;
        }
        /// <summary>
        /// Setting 24, for example, gives 24x24 images on both strips and a toolbar 32 pixels high;
        /// the getter reads only the toolbar's image height.
        /// </summary>
        public int ToolBarButtonHeight
        {
            get { return toolStrip.ImageScalingSize.Height; }
            set
            {
                toolStrip.ImageScalingSize = new Size(value, value);
                toolStrip.Height = (value + 8);
                menuStrip.ImageScalingSize = new Size(value, value);
            }
        }
        public System.Drawing.Color ToolBarBackColor
        {
            get { return toolStrip.BackColor; }
            set { toolStrip.BackColor = value; }
        }
        public AlfaUniEntry Part1 { get { return part1; } }
        public AlfaUniEntry Part2 { get { return part2; } }
        public AlfaUniEntry Part3 { get { return part3; } }
        public AlfaUniEntry Part4 { get { return part4; } }
        public AlfaUniEntry Part5 { get { return part5; } }
        public AlfaUniEntry Part6 { get { return part6; } }

        /// <summary>
        /// Separators named "-" skip the duplicate-name check, so a part may hold many of them; any
        /// other name already found in the part throws, as does a null entry.
        /// </summary>
        private AlfaUniEntry AddEntry(AlfaUniEntry aPart, AlfaUniEntry anEntry)
        {
            if (anEntry == null)
                throw new Exception(AlfaCore.Tr.Translate("Menu Entry is null"));

            // At this time we don't check for the equality
            if (anEntry.Name == "-")
            {
                anEntry.ItemType = AlfaMenuItemType.Separator;
                aPart.AddEntry(anEntry);
                return anEntry;
            }
            if (aPart.FindEntryByName(anEntry.Name) != null)
                throw new Exception(AlfaCore.Tr.Translate("An entry with the same name already exists."));

            if (anEntry.Name == "-")
                anEntry.ItemType = AlfaMenuItemType.Separator;

            aPart.AddEntry(anEntry);
            return anEntry;
        }

        /// <summary>
        /// Only the first three parts have add helpers; parts four to six are filled through the
        /// Part4 to Part6 properties.
        /// </summary>
        public AlfaUniEntry AddToFirstPart(AlfaUniEntry anEntry)
        {
            return AddEntry(part1, anEntry);
        }
        public AlfaUniEntry AddToSecondPart(AlfaUniEntry anEntry)
        {
            return AddEntry(part2, anEntry);
        }
        public AlfaUniEntry AddToThirdPart(AlfaUniEntry anEntry)
        {
            return AddEntry(part3, anEntry);
        }
        /// <summary>
        /// Replaces the part with a fresh empty root; items already on the strips stay until Apply
        /// rebuilds them.
        /// </summary>
        public void ClearFirstPart()
        {
            part1 = new AlfaUniEntry();
        }
        public void ClearSecondPart()
        {
            part2 = new AlfaUniEntry();
        }
        public void ClearThirdPart()
        {
            part3 = new AlfaUniEntry();
        }
        public void ClearFourthPart()
        {
            part4 = new AlfaUniEntry();
        }
        public void ClearFifthPart()
        {
            part5 = new AlfaUniEntry();
        }
        public void ClearSixthPart()
        {
            part6 = new AlfaUniEntry();
        }
        /// <summary>
        /// Returns a new array on each call, always holding the six parts in order, so index i is
        /// the part whose PartID is i after RescanID.
        /// </summary>
        public AlfaUniEntryArray GetRootItems()
        {
            AlfaUniEntryArray rootItems = new AlfaUniEntryArray();
            rootItems.Add(part1);
            rootItems.Add(part2);
            rootItems.Add(part3);
            rootItems.Add(part4);
            rootItems.Add(part5);
            rootItems.Add(part6);
            return rootItems;
        }

        /// <summary>
        /// Numbers the parts by position so that MergeMenu, RemoveMenu and GetMenuEntryIndex can
        /// compare entries by PartID.
        /// </summary>
        void RescanID()
        {
            AlfaUniEntryArray rootItems = GetRootItems();
            for (int i = 0; i < rootItems.Count; i++)
            {
                rootItems[i].SetPartID(i);
            }
        }

        /// <summary>
        /// Both menus are renumbered first, so part i of one pairs with part i of the other. Only
        /// first-level sub-entries are compared by name; one already present leaves its whole
        /// branch untouched. A new one is added to the tree and gets a top-level menu item placed
        /// after the existing items of its own or an earlier part, plus toolbar buttons after a
        /// separator.
        /// </summary>
        public void MergeMenu(AlfaMenuToolbar aMenu)
        {
            RescanID();
            aMenu.RescanID();

            // Iterate over all root items and search for the same root in aMenu parameter
            AlfaUniEntryArray rootItems = GetRootItems();
            AlfaUniEntryArray rootItems1 = aMenu.GetRootItems();
            // According to PartID we merge the same items
            for (int i = 0; i < rootItems.Count; i++)
            {
                // Take items under the roots
                AlfaUniEntry oldEntry = rootItems[i];
                AlfaUniEntry newEntry = rootItems1[i];

                // Add each FIRST SUBENTRIES of new entry into old entry, if there is no the same branch
                for (int j = 0; j < newEntry.SubEntries.Count; j++)
                {
                    AlfaUniEntry entry = newEntry.SubEntries[j];
                    if (oldEntry.FindEntryByName(entry.Name) == null)
                    {
                        oldEntry.AddEntry(entry);

                        // Create menu item over oldEntry root

                        int iPlace = GetMenuEntryIndex(oldEntry.PartID);

                        // No parent item, so the item goes on the menu bar itself at iPlace.
                        CreateMenuItem(null, entry, iPlace);

                        // Button, not menu item
                        AlfaUniEntryArray buttonItems = entry.GetButtons();
                        if (buttonItems.Count > 0)
                        {
                            // A separator is added only when the toolbar already has items, so a
                            // new button group never starts the toolbar with one.
                            if (toolStrip.Items.Count > 0) CreateToolbarSeparator();
                            for (int m = 0; m < buttonItems.Count; m++)
                            {
                                AlfaUniEntry anEntry = buttonItems[m];
                                // Unlike Apply, entries returned by GetButtons are skipped here
                                // unless ShowInToolbar is set.
                                if (!anEntry.ShowInToolbar) continue;
                                CreateToolbarItem(anEntry);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Recursive name-by-name merge: matching entries descend one level deeper, and an
        /// unmatched entry is attached with its whole sub-tree. Only the entry trees change; no
        /// strip items are created.
        /// </summary>
        private void MergeMenuItem(AlfaUniEntry oldEntry, AlfaUniEntry newEntry)
        {
            // When adding a new subitem one after another update the tree branches
            for (int j = 0; j < newEntry.SubEntries.Count; j++)
            {
                AlfaUniEntry entry = newEntry.SubEntries[j];
                AlfaUniEntry thisEntry = oldEntry.FindEntryByName(entry.Name);
                if (thisEntry != null)
                    MergeMenuItem(thisEntry, entry);
                else
                    oldEntry.AddEntry(entry);
            }
        }
        /// <summary>
        /// Parts are paired by position as in MergeMenu but walked from last to first. For each
        /// first-level branch of aMenu, the entries GetAllSubEntries collects are removed from this
        /// part, and their items come off the top-level collections of both strips.
        /// </summary>
        public void RemoveMenu(AlfaMenuToolbar aMenu)
        {
            RescanID();
            aMenu.RescanID();

            AlfaUniEntryArray rootItems = GetRootItems();
            AlfaUniEntryArray rootItems1 = aMenu.GetRootItems();

            for (int i = rootItems.Count - 1; i >= 0; i--)
            {
                AlfaUniEntry oldEntry = rootItems[i];
                AlfaUniEntry newEntry = rootItems1[i];

                for (int j = 0; j < newEntry.SubEntries.Count; j++)
                {
                    AlfaUniEntryArray allSubEntries = new AlfaUniEntryArray();
                    AlfaUniEntry entry = newEntry.SubEntries[j];
                    entry.GetAllSubEntries(allSubEntries);
                    for (int k = 0; k < allSubEntries.Count; k++)
                    {
                        AlfaUniEntry entry1 = allSubEntries[k];
                        oldEntry.RemoveEntry(entry1);
                        if (entry1.MenuItem != null)
                            menuStrip.Items.Remove(entry1.MenuItem);
                        if (entry1.ToolbarItem != null)
                            toolStrip.Items.Remove(entry1.ToolbarItem);
                    }
                    
                    // Drops a separator left at the end of the toolbar once a removed branch's
                    // buttons are gone.
                    if (toolStrip.Items.Count > 0 && toolStrip.Items[toolStrip.Items.Count - 1] is ToolStripSeparator)
                        toolStrip.Items.RemoveAt(toolStrip.Items.Count - 1);
                }
            }
        }
        /// <summary>
        /// Full rebuild: both strips are cleared, so items from earlier merges are replaced by what
        /// the six parts now hold. Layout is suspended so the strips lay out once at the end.
        /// </summary>
        public void Apply()
        {
            RescanID();

            menuStrip.SuspendLayout();
            toolStrip.SuspendLayout();

            menuStrip.Items.Clear();
            toolStrip.Items.Clear();

            AlfaUniEntryArray rootItems = GetRootItems();

            for (int i = 0; i < rootItems.Count; i++)
            {
                AlfaUniEntry entry = rootItems[i];
                CreateMenuItems(entry);
                // Button, not menu item
                AlfaUniEntryArray buttonItems = entry.GetButtons();
                if (buttonItems.Count > 0)
                {
                    // As in MergeMenu, separators only go between button groups, never before the
                    // first.
                    if (toolStrip.Items.Count > 0) CreateToolbarSeparator();

                    for (int j = 0; j < buttonItems.Count; j++)
                    {
                        AlfaUniEntry anEntry = buttonItems[j];
                        // Every entry GetButtons returns gets a toolbar item; ShowInToolbar is not
                        // consulted on this path.
                        CreateToolbarItem(anEntry);
                    }
                }
            }
            menuStrip.ResumeLayout();
            toolStrip.ResumeLayout();
        }
        /// <summary>
        /// Copies the part's PartID onto each first-level entry; GetMenuEntryIndex later reads it
        /// from the Tag of top-level items.
        /// </summary>
        private void CreateMenuItems(AlfaUniEntry aPart)
        {
            for (int i = 0; i < aPart.SubEntries.Count; i++)
            {
                AlfaUniEntry x = aPart.SubEntries[i];
                x.PartID = aPart.PartID;
                CreateMenuItem(null, x, -1);
            }
        }
        /// <summary>
        /// With aRootItem null the item goes on the menu bar at iPlace, where -1 or a position past
        /// the end appends. Otherwise it joins the parent's drop-down and iPlace is ignored.
        /// </summary>
        private void CreateMenuItem(ToolStripMenuItem aRootItem, AlfaUniEntry anEntry, int iPlace)
        {
            AlfaMenuItemType type = anEntry.ItemType;
            switch (type)
            {
                case AlfaMenuItemType.MenuItem:
                    {
                        // A hidden entry also hides its whole sub-tree, since the recursion below
                        // is never reached.
                        if (!anEntry.ShowInMenu) break;

                        ToolStripMenuItem item = new ToolStripMenuItem(anEntry.ShowName);
                        anEntry.MenuItem = item;
                        item.Name = anEntry.Name;
                        item.Tag = anEntry;
                        if (aRootItem == null)
                        {
                            if (iPlace == -1 || iPlace >= menuStrip.Items.Count)
                                menuStrip.Items.Add(item);
                            else
                                menuStrip.Items.Insert(iPlace, item);
                        }
                        else
                        {
                            aRootItem.DropDownItems.Add(item);
                        }

                        if (anEntry.Image != null)
                        {
                            Image image = anEntry.Image;
                            // The bottom-left pixel becomes the transparent color; the image must
                            // be a Bitmap for this cast.
                            item.ImageTransparentColor = ((Bitmap)image).GetPixel(0, image.Height - 1);
                            item.Image = anEntry.Image;
                        }
                        if (anEntry.HasHandler)
                            item.Click += new EventHandler(OnClickItem);

                        if (anEntry.Shortcut != 0)
                        {
                            item.ShowShortcutKeys = true;
                            // The stored shortcut value is cast straight to a Keys combination, so
                            // it must already be in Keys encoding.
                            item.ShortcutKeys = (Keys)anEntry.Shortcut;
                        }
                        // Only items with children get a drop-down and the DropDownOpening
                        // refresh.
                        if (anEntry.SubEntries.Count == 0) break;
                        for (int i = 0; i < anEntry.SubEntries.Count; i++)
                        {
                            CreateMenuItem(item, anEntry.SubEntries[i], -1);
                        }

                        item.DropDownOpening += new EventHandler(OnDropDownOpening);

                        break;
                    }
                case AlfaMenuItemType.Separator:
                    {
                        ToolStripSeparator item = new ToolStripSeparator();
                        anEntry.MenuItem = item;
                        // A top-level separator is created and stored on the entry but never
                        // placed on the menu bar.
                        if (aRootItem == null)
                            break;

                        aRootItem.DropDownItems.Add(item);
                        break;
                    }
                // Labels go to the toolbar even when met in a menu tree, and get no Tag, so the
                // idle refresh skips them.
                case AlfaMenuItemType.Label:
                    {
                        ToolStripLabel item = new ToolStripLabel();
                        anEntry.MenuItem = item;
                        item.Name = anEntry.Name;
                        item.Text = anEntry.Text;
                        toolStrip.Items.Add(item);
                        break;
                    }
            }

        }
        private void CreateToolbarSeparator()
        {
            ToolStripSeparator item = new ToolStripSeparator();
            toolStrip.Items.Add(item);
        }
        /// <summary>
        /// Entry types other than MenuItem and Label, such as separators, create nothing here.
        /// </summary>
        private void CreateToolbarItem(AlfaUniEntry anEntry)
        {
            AlfaMenuItemType type = anEntry.ItemType;
            switch (type)
            {
                case AlfaMenuItemType.MenuItem:
                    {
                        // The DropDown flag chooses a drop-down button with images sized to fit;
                        // any other entry becomes a plain button.
                        if ((anEntry.ButtonType & AlfaMenuButtonType.DropDown) != 0)
                        {
                            ToolStripDropDownButton item = new ToolStripDropDownButton();
                            anEntry.ToolbarItem = item;
                            item.Tag = anEntry;
                            item.Name = anEntry.Name;
                            item.Text = anEntry.Text;
                            item.ToolTipText = anEntry.Text;
                            item.Enabled = anEntry.Enabled;
                            item.ImageScaling = ToolStripItemImageScaling.SizeToFit;
                            // Color.Empty means no color was set, so the toolbar's own back color
                            // is left in place.
                            if (anEntry.BackColor != Color.Empty)
                                item.BackColor = anEntry.BackColor;

                            item.DisplayStyle = GetButtonDisplayStyle(anEntry);
                            if (anEntry.Image != null)
                            {
                                Image image = anEntry.Image;
                                item.ImageTransparentColor = (((Bitmap)image).GetPixel(0, image.Height - 1));
                                item.Image = anEntry.Image;
                            }
                            if (anEntry.HasHandler)
                                item.Click += new EventHandler(OnClickItem);

                            toolStrip.Items.Add(item);
                        }
                        else
                        {
                            // The constructor takes ShowName, but Text is then overwritten with
                            // the entry's Text, which is also the tooltip.
                            ToolStripButton item = new ToolStripButton(anEntry.ShowName);
                            anEntry.ToolbarItem = item;
                            item.Tag = anEntry;
                            item.Name = anEntry.Name;
                            item.Text = anEntry.Text;
                            item.ToolTipText = anEntry.Text;
                            item.Enabled = anEntry.Enabled;
                            if (anEntry.BackColor != Color.Empty)
                                item.BackColor = anEntry.BackColor;

                            item.DisplayStyle = GetButtonDisplayStyle(anEntry);
                            if (anEntry.Image != null)
                            {
                                Image image = anEntry.Image;
                                item.ImageTransparentColor = (((Bitmap)image).GetPixel(0, image.Height - 1));
                                item.Image = anEntry.Image;
                            }
                            if (anEntry.HasHandler)
                                item.Click += new EventHandler(OnClickItem);

                            toolStrip.Items.Add(item);
                        }

                        break;
                    }
                case AlfaMenuItemType.Label:
                    {
                        ToolStripLabel item = new ToolStripLabel();
                        anEntry.ToolbarItem = item;
                        item.Name = anEntry.Name;
                        item.Text = anEntry.Text;
                        toolStrip.Items.Add(item);
                        break;
                    }
            }

        }

        /// <summary>
        /// Image is the default, so no flags gives Image. Text alone gives Text, and Image plus
        /// Text gives ImageAndText, because the combined check runs last.
        /// </summary>
        private ToolStripItemDisplayStyle GetButtonDisplayStyle(AlfaUniEntry anEntry)
        {
            ToolStripItemDisplayStyle style = ToolStripItemDisplayStyle.Image;

            if ( (anEntry.ButtonType & AlfaMenuButtonType.Image) != 0 )
                style = ToolStripItemDisplayStyle.Image;

            if ( (anEntry.ButtonType & AlfaMenuButtonType.Text) != 0 )
                style = ToolStripItemDisplayStyle.Text;

            if ((anEntry.ButtonType & AlfaMenuButtonType.Image) != 0 &&
                (anEntry.ButtonType & AlfaMenuButtonType.Text) != 0 )
                style = ToolStripItemDisplayStyle.ImageAndText;

            return style;
        }

        /// <summary>
        /// Shared by menu items and toolbar buttons. MouseDownHandler takes precedence, and only
        /// one handler runs. EvSender and EvParent are set just for the call, so a handler can find
        /// the clicked item and its strip.
        /// </summary>
        private void OnClickItem(object sender, EventArgs e)
        {
            ToolStripItem control = (ToolStripItem)sender;
            AlfaUniEntry entry = (AlfaUniEntry)control.Tag;
            if (entry == null)
                return;

            // Here could be two conditions (Normal event and MouseDown)
            if (entry.MouseDownHandler != null)
            {
                entry.EvSender = control;
                entry.EvParent = control.Owner;
                entry.MouseDownHandler(entry);
                entry.EvSender = null;
                entry.EvParent = null;
                return;
            }
            if (entry.Handler != null)
            {
                entry.EvSender = control;
                entry.EvParent = control.Owner;
                entry.Handler(entry);
                entry.EvSender = null;
                entry.EvParent = null;
                return;
            }

        }

        /// <summary>
        /// Refreshes the direct children right before the drop-down shows. Deeper levels are
        /// refreshed when their own drop-down opens, so Enablers of closed sub-menus do not run.
        /// </summary>
        private void OnDropDownOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            for (int i = 0; i < item.DropDownItems.Count; i++)
            {
                ToolStripItem itemChild = item.DropDownItems[i];
                if (itemChild is ToolStripSeparator)
                    continue;

                AlfaUniEntry entry = (AlfaUniEntry)itemChild.Tag;
                if (entry != null && itemChild is ToolStripMenuItem)
                {
                    ToolStripMenuItem itemChild1 = (ToolStripMenuItem)itemChild;
                    if (entry.Enabler != null)
                        entry.Enabler(entry);
                    itemChild1.Enabled = entry.Enabled;
                    itemChild1.Checked = entry.Checked;
                }
            }

        }

        /// <summary>
        /// Runs whenever the message loop goes idle, so Enablers must be cheap. Only top-level menu
        /// items are refreshed here; items inside drop-downs rely on OnDropDownOpening.
        /// </summary>
        protected void IdleEventHandler(object sender, System.EventArgs e)
        {
            AlfaUniEntryArray allEntries = new AlfaUniEntryArray();
            for (int i = 0; i < menuStrip.Items.Count; i++)
            {
                ToolStripItem item = menuStrip.Items[i];
                if (item is ToolStripMenuItem)
                {
                    AlfaUniEntry entry = (AlfaUniEntry)item.Tag;
                    if (entry != null)
                    {
                        allEntries.Add(entry);
                        if (entry.Enabler != null)
                            entry.Enabler(entry);
                        item.Enabled = entry.Enabled;
                        ((ToolStripMenuItem)item).Checked = entry.Checked;
                    }
                }
            }

            // Toolbar items without a Tag, such as separators and labels, are left alone.
            for (int i = 0; i < toolStrip.Items.Count; i++)
            {
                ToolStripItem item = toolStrip.Items[i];
                AlfaUniEntry entry = (AlfaUniEntry)item.Tag;
                if (entry != null)
                {
                    // We don't want to process the same events twice
                    if (allEntries.IndexOf(entry) == -1 && entry.Enabler != null)
                        entry.Enabler(entry);
                    item.Enabled = entry.Enabled;
                }
            }
        }

        /// <summary>
        /// Searches the parts in order and returns the first match at any depth, or null if no part
        /// has that name.
        /// </summary>
        public AlfaUniEntry FindEntryByName(string aName)
        {
            AlfaUniEntryArray items = GetRootItems();
            for (int i = 0; i < items.Count; i++)
            {
                AlfaUniEntry item = items[i];
                AlfaUniEntry item1 = item.FindEntryByNameRecursive(aName);
                if (item1 != null)
                    return item1;
            }
            return null;
        }

        /// <summary>
        /// With both strips visible at their designer sizes, the height is 24 plus 25, giving 49.
        /// Apply runs here only when both strips are still empty, so menus built before the control
        /// loads are not rebuilt.
        /// </summary>
        private void OnLoad(object sender, System.EventArgs e)
        {
            int iHeight = 0;
            if (menuStrip.Visible)
                iHeight += menuStrip.Height;
            if (toolStrip.Visible)
                iHeight += toolStrip.Height;

            Height = iHeight;

            if (menuStrip.Items.Count == 0 && toolStrip.Items.Count == 0)
                Apply();
        }

        /// <summary>
        /// Passing a zero proposed size asks for the width the strip needs for its current items.
        /// </summary>
        public int GetPreferredToolbarWidth()
        {
            System.Drawing.Size proposedSize = new System.Drawing.Size(0, 0);
            proposedSize = toolStrip.GetPreferredSize(proposedSize);
            return proposedSize.Width;
        }

        public int GetPreferredMenuWidth()
        {
            System.Drawing.Size proposedSize = new System.Drawing.Size(0, 0);
            proposedSize = menuStrip.GetPreferredSize(proposedSize);
            return proposedSize.Width;
        }


        /// <summary>
        /// Scans the menu bar from the end and returns the position just after the last item whose
        /// PartID is at most aPartID, or 0 if none is. With item PartIDs 0, 0, 1, 3 and aPartID 2,
        /// index 2 (PartID 1) matches first, so the result is 3: after part 1 and before part 3.
        /// </summary>
        private int GetMenuEntryIndex(int aPartID)
        {
            for (int i = menuStrip.Items.Count - 1; i >= 0; i--)
            {
                // Every top-level menu item is expected to carry its TorlafenUniEntry in Tag, as
                // CreateMenuItem sets it.
                AlfaUniEntry entry = (AlfaUniEntry)menuStrip.Items[i].Tag;
                if (entry.PartID <= aPartID)
                    return i + 1;
            }
            return 0;
        }
        #endregion
        /// <summary>
        /// Application.Idle is static and holds a reference to this control, so it is unsubscribed
        /// here whatever the disposing flag is. Otherwise idle events would keep reaching a
        /// disposed control.
        /// </summary>
        protected override void Dispose(bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            Application.Idle -= new EventHandler(IdleEventHandler);
            base.Dispose( disposing );

        }

        /// <summary>
        /// Creates both strips at 16x16 image size with designer sizes; OnLoad then replaces the
        /// 50-pixel height with the sum of the visible strips' heights.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.SuspendLayout();
            //
            // toolStrip
            //
            this.toolStrip.Location = new System.Drawing.Point(0, 24);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.ImageScalingSize = new System.Drawing.Size(16, 16);
            this.toolStrip.Size = new System.Drawing.Size(776, 25);
            this.toolStrip.TabIndex = 3;
            this.toolStrip.TabStop = true;
            this.toolStrip.Text = "";
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            //
            // menuStrip
            //
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.ImageScalingSize = new System.Drawing.Size(16, 16);
            this.menuStrip.Size = new System.Drawing.Size(776, 24);
            this.menuStrip.TabIndex = 2;
            this.menuStrip.TabStop = true;
            this.menuStrip.Text = "";
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            //
            // TorlafenMenuToolbar
            //
            this.BackColor = System.Drawing.Color.Transparent;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.menuStrip);
            this.Name = "AlfaMenuToolbar";
            this.Size = new System.Drawing.Size(776, 50);
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
