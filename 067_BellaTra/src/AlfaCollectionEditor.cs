using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using AlfaCore;
using PrideRen;

namespace BellaTra
{
    /// <summary>
    /// Property grid dialog for a collection member (AlfaPropGridEditorTypes.CollectionEditor): the
    /// items in a list, the selected one in a grid of its own. It edits a copy of the items that the
    /// owner's descriptor gives (GetObjectsForCollectionEditor); new items come from the collection
    /// descriptor (the owner or its parent, IAlfaCollectionObjDescriptor). On OK the copy goes back
    /// through SetObjectsFromCollectionEditor and its result is the edited value; Cancel keeps the
    /// value. The web designer's collection editor (ZendeLin.PropGridCollectionHandler) works alike.
    /// </summary>
    public class AlfaCollectionEditor : Form, AlfaIDEditor
    {
        private readonly AlfaModelSource ms;
        private readonly ListBox lbxObjects;
        private readonly AlfaPropertyGrid itemGrid;
        private readonly Button btnAdd, btnRemove, btnUp, btnDown, btnOk;
        private readonly ArrayList items = new ArrayList();

        public AlfaCollectionEditor(AlfaModelSource aMS)
        {
            ms = aMS;
            lbxObjects = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            lbxObjects.SelectedIndexChanged += OnSelectItem;
            itemGrid = new AlfaPropertyGrid(aMS) { Dock = DockStyle.Right, Width = 340 };
            itemGrid.PropertyValueChanged += (s, e) => RefreshItemText();

            FlowLayoutPanel itemButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
            btnAdd = AddButton(itemButtons, "Add", OnAdd);
            btnRemove = AddButton(itemButtons, "Remove", OnRemove);
            btnUp = AddButton(itemButtons, "Up", OnUp);
            btnDown = AddButton(itemButtons, "Down", OnDown);

            FlowLayoutPanel dialogButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            Button btnCancel = AddButton(dialogButtons, "Cancel", null);
            btnCancel.DialogResult = DialogResult.Cancel;
            btnOk = AddButton(dialogButtons, "OK", null);
            btnOk.DialogResult = DialogResult.OK;

            Panel listPanel = new Panel { Dock = DockStyle.Fill };
            listPanel.Controls.Add(lbxObjects);
            listPanel.Controls.Add(itemButtons);
            Controls.Add(listPanel);
            Controls.Add(itemGrid);
            Controls.Add(dialogButtons);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(640, 420);
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Collection";
            FormsTr.TranslateControl(this);
        }

        public IWindowsFormsEditorService Service { get; set; }

        public AlfaModelSource ModelSource
        {
            get { return ms; }
        }

        public AlfaObjDescriptor Descriptor { get; set; }

        public AlfaObjPropDescriptor Property { get; set; }

        /// <summary>The member's value; after OK, what the descriptor made of the edited items.</summary>
        public object EditValue { get; set; }

        public bool ReadOnly
        {
            get { return !btnOk.Enabled; }
            set
            {
                btnOk.Enabled = btnAdd.Enabled = btnRemove.Enabled = btnUp.Enabled = btnDown.Enabled = !value;
            }
        }

        /// <summary>The owner when it describes the collection, else its parent when that does.</summary>
        private AlfaObjDescriptor CollectionDescriptor
        {
            get
            {
                if (Descriptor is IAlfaCollectionObjDescriptor)
                    return Descriptor;
                if (Descriptor != null && Descriptor.Parent is IAlfaCollectionObjDescriptor)
                    return Descriptor.Parent as AlfaObjDescriptor;
                return null;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Property != null)
                Text = Property.DisplayName;
            items.Clear();
            if (Descriptor != null)
            {
                IList collection = Descriptor.GetObjectsForCollectionEditor(Property, new ArrayList());
                if (collection != null)
                    items.AddRange(collection);
            }
            FillList(items.Count > 0 ? 0 : -1);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                AlfaObjDescriptor descr = CollectionDescriptor;
                EditValue = descr != null ? descr.SetObjectsFromCollectionEditor(Property, items) : null;
            }
            base.OnFormClosing(e);
        }

        private Button AddButton(Control aParent, string aText, EventHandler aClick)
        {
            Button btn = new Button { Text = aText, Size = new Size(75, 23) };
            if (aClick != null)
                btn.Click += aClick;
            aParent.Controls.Add(btn);
            return btn;
        }

        private void FillList(int aSelIndex)
        {
            lbxObjects.BeginUpdate();
            lbxObjects.Items.Clear();
            foreach (object item in items)
                lbxObjects.Items.Add(item);
            lbxObjects.EndUpdate();
            lbxObjects.SelectedIndex = aSelIndex;
            if (aSelIndex < 0)
                itemGrid.SelectedObject = null;
        }

        private void RefreshItemText()
        {
            int index = lbxObjects.SelectedIndex;
            if (index >= 0)
                lbxObjects.Items[index] = items[index];
        }

        private void OnSelectItem(object sender, EventArgs e)
        {
            int index = lbxObjects.SelectedIndex;
            IAlfaCollectionObjDescriptor descr = CollectionDescriptor as IAlfaCollectionObjDescriptor;
            itemGrid.SelectedObject = index >= 0 && descr != null ? descr.CreatePropertyObjectDescriptor(itemGrid, items[index]) : null;
        }

        private void OnAdd(object sender, EventArgs e)
        {
            try
            {
                object collectionDescr = CollectionDescriptor;
                // The creator gets a copy of the current items, not the working list itself.
                ArrayList current = new ArrayList(items);
                object item = null;
                if (collectionDescr is IAlfaCollectionObjDescriptorEx)
                    item = ((IAlfaCollectionObjDescriptorEx)collectionDescr).CreatePropertyInstance(Property, current, lbxObjects.SelectedIndex);
                else if (collectionDescr is IAlfaCollectionObjDescriptor)
                    item = ((IAlfaCollectionObjDescriptor)collectionDescr).CreatePropertyInstance(Property, current);
                if (item != null)
                {
                    items.Add(item);
                    FillList(items.Count - 1);
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        private void OnRemove(object sender, EventArgs e)
        {
            int index = lbxObjects.SelectedIndex;
            if (index < 0)
                return;
            items.RemoveAt(index);
            // The item that took the removed one's place is selected, or the new last one.
            FillList(Math.Min(index, items.Count - 1));
        }

        /// <summary>Moves the selected item up; the first one wraps to the end.</summary>
        private void OnUp(object sender, EventArgs e)
        {
            int index = lbxObjects.SelectedIndex;
            if (index < 0)
                return;
            object item = items[index];
            items.RemoveAt(index);
            int newIndex = index > 0 ? index - 1 : items.Count;
            items.Insert(newIndex, item);
            FillList(newIndex);
        }

        /// <summary>Moves the selected item down; the last one wraps to the front.</summary>
        private void OnDown(object sender, EventArgs e)
        {
            int index = lbxObjects.SelectedIndex;
            if (index < 0)
                return;
            object item = items[index];
            items.RemoveAt(index);
            int newIndex = index < items.Count ? index + 1 : 0;
            items.Insert(newIndex, item);
            FillList(newIndex);
        }
    }
}
