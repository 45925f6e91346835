/*
 * A drop-down property-grid editor that lets the user choose an icon from the model source's icon
 * manager. The host hands over the editor service, the edited value and the read-only flag through
 * the AlfaIDEditor members. On load, a gallery list of icon types is ensured, and FillIcons lists
 * the icons of the selected type, preselecting the one whose name matches the current value.
 * Changing the gallery refills the list. A double-click or Return stores the chosen icon through
 * SetEditIcon and closes the drop-down. Subclasses change which galleries are offered and how the
 * value maps to an icon name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace BellaTra
{
    //-------------------------------------------------------------------
    /// <summary>
    /// Drop-down editor of the property grid to pick an icon: a combo box of icon galleries
    /// (icon types) above a list of the icons of the selected gallery. The edited value is the
    /// icon name; subclasses change that through GetEditIconName and SetEditIcon.
    /// </summary>
    public class AlfaPropGridIconSelector : System.Windows.Forms.UserControl, AlfaIDEditor
    {
        /// <summary>
        /// Source of the icon manager; when null the icon list stays empty.
        /// </summary>
        protected AlfaModelSource ms;
        /// <summary>
        /// The value being edited. The base class keeps an icon name here; subclasses may keep
        /// another kind of value by overriding the two virtual methods.
        /// </summary>
        protected object editValue;
        private IWindowsFormsEditorService edSvc;
        private AlfaObjDescriptor descriptor;
        private AlfaObjPropDescriptor property;
        /// <summary>
        /// When set, choosing an icon neither changes editValue nor closes the drop-down.
        /// </summary>
        private bool readOnly;
        private ComboBox cbxGalleries;
        private ListBox lbxIcons;

        //-------------------------------------------------------------------
        public AlfaPropGridIconSelector(AlfaModelSource aMS)
        {
            ms = aMS;
            InitializeComponent();
        }

        /// <summary>The combo box of the icon galleries (one AlfaIconType per entry).</summary>
        public ComboBox GalleriesComboBoxConrol
        {
            // Exposed so that subclasses can fill or hide the galleries before load, since OnLoad
            // adds its defaults only when the box is empty.
            get { return cbxGalleries; }
        }

        /// <summary>The list of the icons (AlfaIcon) of the selected gallery.</summary>
        public ListBox IconsListBoxControl
        {
            get { return lbxIcons; }
        }

        //-------------------------------------------------------------------
        /// <summary>The name of the icon being edited, selected in the list when it is shown.</summary>
        protected virtual string GetEditIconName()
        {
            // A value that is not a string yields null, which selects no icon.
            return editValue as string;
        }

        //-------------------------------------------------------------------
        /// <summary>Takes the icon selected in the list as the edited value.</summary>
        protected virtual void SetEditIcon()
        {
            AlfaIcon icon = lbxIcons.SelectedItem as AlfaIcon;
            // Without a selection the edited value is left unchanged.
            if (icon != null)
            {
                editValue = icon.Name;
            }
        }

        //-------------------------------------------------------------------
        protected override void OnLoad(EventArgs e)
        {
            // Subclasses fill the galleries before; without them every icon type that the
            // property grid edits is offered.
            if (cbxGalleries.Items.Count == 0)
            {
                cbxGalleries.Items.Add(AlfaIconType.Small);
                cbxGalleries.Items.Add(AlfaIconType.Large);
                cbxGalleries.Items.Add(AlfaIconType.Free);
                // Selecting the first type raises SelectedIndexChanged, which refills only once
                // the handle exists.
                cbxGalleries.SelectedIndex = 0;
            }
            // Fills explicitly because a gallery chosen before load, as by a subclass, may not
            // have triggered a refill through OnGalleryChanged.
            FillIcons();
            base.OnLoad(e);
        }

        //-------------------------------------------------------------------
        private void FillIcons()
        {
            lbxIcons.BeginUpdate();
            lbxIcons.Items.Clear();
            // Nothing is listed when no icon type is selected or there is no model source.
            if (cbxGalleries.SelectedItem is AlfaIconType && ms != null)
            {
                string editName = GetEditIconName();
                AlfaIconArray icons = ms.IconManager.GetAllIcons((AlfaIconType)cbxGalleries.SelectedItem);
                for (int i = 0; i < icons.Count; i++)
                {
                    int index = lbxIcons.Items.Add(icons[i]);
                    // Matching ignores case, so the value "save" selects an icon named "Save". If
                    // several names match, the last one stays selected.
                    if (editName != null && String.Equals(icons[i].Name, editName, StringComparison.OrdinalIgnoreCase))
                    {
                        lbxIcons.SelectedIndex = index;
                    }
                }
            }
            lbxIcons.EndUpdate();
        }

        //-------------------------------------------------------------------
        private void OnGalleryChanged(object sender, EventArgs e)
        {
            // Before the handle exists, the change is left to the fill in OnLoad.
            if (IsHandleCreated)
            {
                FillIcons();
            }
        }

        //-------------------------------------------------------------------
        private void OnIconChosen()
        {
            // When read-only or nothing is selected, the drop-down stays open and the value is
            // kept.
            if (readOnly || lbxIcons.SelectedItem == null)
            {
                return;
            }
            SetEditIcon();
            if (edSvc != null)
            {
                // Without an editor service the value is still set, but nothing is closed.
                edSvc.CloseDropDown();
            }
        }

        private void OnIconsDoubleClick(object sender, EventArgs e)
        {
            OnIconChosen();
        }

        private void OnIconsKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                OnIconChosen();
            }
        }

        //-------------------------------------------------------------------
        private void OnDrawIcon(object sender, DrawItemEventArgs e)
        {
            // A negative index has no item to draw.
            if (e.Index < 0)
            {
                return;
            }
            e.DrawBackground();
            AlfaIcon icon = (AlfaIcon)lbxIcons.Items[e.Index];
            int textLeft = e.Bounds.Left;
            if (icon.Image != null)
            {
                // The image is scaled to 16×16 at the left of the 18-pixel row, and the name
                // starts 18 pixels in (16 for the image plus a 2-pixel gap). Without an image, the
                // name starts at the left edge.
                e.Graphics.DrawImage(icon.Image, new Rectangle(e.Bounds.Left, e.Bounds.Top, 16, 16));
                textLeft += 18;
            }
            // Selected rows use the highlight text colour so the name stays readable on the
            // background drawn by DrawBackground.
            Brush brush = (e.State & DrawItemState.Selected) == DrawItemState.Selected ? SystemBrushes.HighlightText : SystemBrushes.ControlText;
            e.Graphics.DrawString(icon.Name, e.Font, brush, new RectangleF(textLeft, e.Bounds.Top, e.Bounds.Right - textLeft, e.Bounds.Height));
            e.DrawFocusRectangle();
        }

        #region AlfaIDEditor
        /// <summary>
        /// The AlfaIDEditor members are implemented explicitly, so they are reached only through
        /// the interface; apart from ModelSource, they store what the host sets.
        /// </summary>
        IWindowsFormsEditorService AlfaIDEditor.Service
        {
            get { return edSvc; }
            set { edSvc = value; }
        }

        AlfaModelSource AlfaIDEditor.ModelSource
        {
            get { return ms; }
        }

        AlfaObjDescriptor AlfaIDEditor.Descriptor
        {
            get { return descriptor; }
            set { descriptor = value; }
        }

        AlfaObjPropDescriptor AlfaIDEditor.Property
        {
            get { return property; }
            set { property = value; }
        }

        object AlfaIDEditor.EditValue
        {
            get { return editValue; }
            // FillIcons reads this through GetEditIconName to preselect, and SetEditIcon
            // overwrites it with the chosen name.
            set { editValue = value; }
        }

        bool AlfaIDEditor.ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; }
        }
        #endregion

        //-------------------------------------------------------------------
        private void InitializeComponent()
        {
            this.cbxGalleries = new System.Windows.Forms.ComboBox();
            this.lbxIcons = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // cbxGalleries
            // 
            this.cbxGalleries.Dock = System.Windows.Forms.DockStyle.Top;
            this.cbxGalleries.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxGalleries.Name = "cbxGalleries";
            this.cbxGalleries.TabIndex = 0;
            this.cbxGalleries.SelectedIndexChanged += new System.EventHandler(this.OnGalleryChanged);
            // 
            // lbxIcons
            // 
            this.lbxIcons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbxIcons.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.lbxIcons.IntegralHeight = false;
            this.lbxIcons.ItemHeight = 18;
            this.lbxIcons.Name = "lbxIcons";
            this.lbxIcons.TabIndex = 1;
            this.lbxIcons.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawIcon);
            this.lbxIcons.DoubleClick += new System.EventHandler(this.OnIconsDoubleClick);
            this.lbxIcons.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnIconsKeyDown);
            // 
            // AlfaPropGridIconSelector
            // 
            this.Controls.Add(this.lbxIcons);
            this.Controls.Add(this.cbxGalleries);
            this.Name = "AlfaPropGridIconSelector";
            this.Size = new System.Drawing.Size(220, 260);
            this.ResumeLayout(false);
        }
    }
}
