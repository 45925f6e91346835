/*
 * A context menu built from a list of entries rather than from fixed items. Callers fill Entries
 * through the Add overloads, AddSeparator and the Create*Item helpers. Each time the menu opens,
 * its ToolStrip items are discarded and rebuilt from the entries, recursing into sub-entries, and
 * each entry's Enabler runs first so it can set Enabled and Checked. A click is routed back to the
 * entry's Handler, with EvSender and EvParent set only for the length of that call. Opening is
 * cancelled while the list is empty.
 */
using QuanoLix;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
    public class AlfaContextMenu : ContextMenuStrip
    {
        /// <summary>
        /// The list the menu is rebuilt from on each opening; changes here show up the next time
        /// the menu opens.
        /// </summary>
        private AlfaUniEntryArray entries = new AlfaUniEntryArray();

        #region class constructors & destructors
        public AlfaContextMenu() : base() {}
        #endregion

        public AlfaUniEntryArray Entries
        {
            get { return entries; }
        }

        public void AddEntry(AlfaUniEntry entry)
        {
            entries.Add(entry);
        }

        /// <summary>
        /// Add a separator to the context menu
        /// </summary>
        public void AddSeparator()
        {
            // A separator is skipped when the list is empty or already ends with one, so
            // separators never lead the list and never pile up back to back when added.
            if (entries.Count > 0 && entries[entries.Count - 1].ItemType != AlfaMenuItemType.Separator)
            {
                AlfaUniEntry entry = new AlfaUniEntry("-", "-");
                entry.ItemType = AlfaMenuItemType.Separator;
                this.AddEntry(entry);
            }
        }

        /// <summary>
        /// Each shorter overload fills the missing arguments with null and passes them on; in the
        /// end they all reach the five-argument Add.
        /// </summary>
        public AlfaUniEntry Add(string aShowName, ActionHandler aHandler)
        {
            return Add(aShowName, null, aHandler, null);
        }

        public AlfaUniEntry Add(string aShowName, string aName, ActionHandler aHandler)
        {
            return Add(aShowName, aName, null, aHandler, null);
        }

        public AlfaUniEntry Add(string aShowName, ActionHandler aHandler, ItemEnabler anEnabler)
        {
            return Add(aShowName, null, aHandler, anEnabler);
        }

        /// <summary>
        /// With no name given, the entry is named by TorlafenGuid.New().
        /// </summary>
        public AlfaUniEntry Add(string aShowName, Image image, ActionHandler aHandler, ItemEnabler anEnabler)
        {
            // The name comes from AlfaGuid.New() here.
            return Add(aShowName, AlfaGuid.New(), image, aHandler, anEnabler);
        }

        public AlfaUniEntry Add(string aShowName, string aName, Image image, ActionHandler aHandler, ItemEnabler anEnabler)
        {
            AlfaUniEntry entry       = new AlfaUniEntry();

            entry.Name               = aName;
            entry.Image              = image;
            entry.ShowName           = aShowName;
            // Entries added through these overloads are always marked as not shown in a toolbar.
            entry.ShowInToolbar      = false;

            // Delegates are combined with +=, so a null argument leaves the entry's delegate as it
            // was.
            if (aHandler != null)
                entry.Handler += aHandler;

            if (anEnabler != null)
                entry.Enabler += anEnabler;

            AddEntry(entry);

            return entry;
        }

        public void Clear()
        {
            entries.Clear();
        }

        protected override void OnOpening(CancelEventArgs e)
        {
            // The base handler runs first, and then the cancel flag is set from the entry count,
            // overriding any value set before.
            base.OnOpening(e);

            if (entries.Count == 0)
            {
                e.Cancel = true;
                return;
            }

            e.Cancel = false;

            // The old items are cleared so that a rebuild never duplicates them.
            this.Items.Clear();
            for (int i = 0; i < entries.Count; i++)
            {
                AlfaUniEntry item = entries[i];

                this.CreateMenuItem(null, item);
            }
        }

        /// <summary>
        /// Builds one item from an entry and recurses into its SubEntries; a null root adds to the
        /// menu itself, otherwise to the root's drop-down.
        /// </summary>
        protected void CreateMenuItem(ToolStripMenuItem aRootItem, AlfaUniEntry anEntry)
        {
            if (anEntry.ItemType == AlfaMenuItemType.Separator)
            {
                ToolStripSeparator separator = new ToolStripSeparator();

                if (aRootItem == null)
                    this.Items.Add(separator);
                else
                    aRootItem.DropDownItems.Add(separator);
            }
            else
            {
                // The enabler runs before Enabled and Checked are copied, so it can update the
                // entry's state on each opening.
                if (anEntry.Enabler != null)
                    anEntry.Enabler(anEntry);

                ToolStripMenuItem menuItem = new ToolStripMenuItem();
                // Tag stores the entry so OnClickMenuItem can map the clicked item back to it.
                menuItem.Tag = anEntry;
                menuItem.Name = anEntry.Name;
                menuItem.Text = anEntry.ShowName;
                menuItem.Enabled = anEntry.Enabled;
                menuItem.Checked = anEntry.Checked;
                menuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;

                if (anEntry.Image != null)
                {
                    menuItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                    Image image = anEntry.Image;
                    menuItem.Image = image;
                    // The bottom-left pixel sets the transparent color; for example, if that pixel
                    // is magenta, every magenta pixel in the image is drawn as transparent.
                    menuItem.ImageTransparentColor = ((Bitmap)image).GetPixel(0, image.Height - 1);
                }

                // The click handler is attached only if the entry has a Handler at build time; one
                // added later takes effect from the next opening.
                if (anEntry.Handler != null)
                    menuItem.Click += OnClickMenuItem;

                if (aRootItem == null)
                    this.Items.Add(menuItem);
                else
                    aRootItem.DropDownItems.Add(menuItem);

                for (int i = 0; i < anEntry.SubEntries.Count; i++)
                    CreateMenuItem(menuItem, anEntry.SubEntries[i]);
            }
        }

        /// <summary>
        /// Standard entry from TorlafenMenuManager. The given handler and enabler are added to it,
        /// and it is appended at the end of Entries.
        /// </summary>
        public AlfaUniEntry CreateCutItem(ActionHandler aHandler, ItemEnabler anEnabler = null)
        {
           // The entry comes from AlfaMenuManager, so the given handler and enabler are combined
           // with whatever delegates it already holds. The copy, paste and delete helpers below
           // follow the same pattern.
           AlfaUniEntry entry = AlfaMenuManager.CreateCutEntry();

            if (aHandler != null)
                entry.Handler += aHandler;

            if (anEnabler != null)
                entry.Enabler += anEnabler;

            AddEntry(entry);

            return entry;
        }
        public AlfaUniEntry CreateCopyItem(ActionHandler aHandler, ItemEnabler anEnabler = null)
        {
            AlfaUniEntry entry = AlfaMenuManager.CreateCopyEntry();

            if (aHandler != null)
                entry.Handler += aHandler;

            if (anEnabler != null)
                entry.Enabler += anEnabler;

            AddEntry(entry);

            return entry;
        }
        public AlfaUniEntry CreatePasteItem(ActionHandler aHandler, ItemEnabler anEnabler = null)
        {
            AlfaUniEntry entry = AlfaMenuManager.CreatePasteEntry();

            if (aHandler != null)
                entry.Handler += aHandler;

            if (anEnabler != null)
                entry.Enabler += anEnabler;

            AddEntry(entry);

            return entry;
        }
        public AlfaUniEntry CreateDeleteItem(ActionHandler aHandler, ItemEnabler anEnabler = null)
        {
            AlfaUniEntry entry = AlfaMenuManager.CreateDeleteEntry();

            if (aHandler != null)
                entry.Handler += aHandler;

            if (anEnabler != null)
                entry.Enabler += anEnabler;

            AddEntry(entry);

            return entry;
        }

        protected void OnClickMenuItem(object sender, EventArgs e)
        {
            ToolStripItem item      = (ToolStripItem)sender;
            AlfaUniEntry uniEntry   = (AlfaUniEntry)item.Tag;

            // A null Tag or a missing handler makes the click do nothing.
            if (uniEntry != null && uniEntry.Handler != null)
            {
                // The sender item and its owning strip are exposed on the entry only while the
                // handler runs.
                uniEntry.EvSender = item;
                uniEntry.EvParent = item.Owner;
                try
                {
                    uniEntry.Handler(uniEntry);
                }
                catch (Exception exc)
                {
                    // Handler exceptions are caught and shown as a warning, so the reset of
                    // EvSender and EvParent below still takes place.
                    AlfaGui.ShowWarning(exc.Message);
                }
                uniEntry.EvSender = null;
                uniEntry.EvParent = null;
            }
        }

    }
}
