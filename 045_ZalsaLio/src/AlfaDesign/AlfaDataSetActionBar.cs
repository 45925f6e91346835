/*
 * A bar of tool buttons, docked at the top, for acting on a set of records. Callers add buttons,
 * drop-down buttons and drop-down items. Each item is tagged with a ButtonOperation, which sets
 * its name suffix and picks its image from the keyed imageList. Every created item is kept in
 * aButtonArray. Items that start disabled are also kept in buttonsToToggle, and those not allowed
 * with several rows selected are kept in buttonsSingleSelection. SetToggleButtonsStatus is then
 * called with the current selection count to enable or disable the toggled items.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using ZendeLin;



namespace AlfaDesign
{
	/// <summary>
	/// Summary description for AlfaDatasetActionBar.
	/// </summary>
	public class AlfaDataSetActionBar : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Pixel size of button images; it sets both the image scaling and the control height (22 +
		/// 6 = 28).
		/// </summary>
		protected int imgSize = 22;
		/// <summary>
		/// Items created disabled; only these are switched by SetToggleButtonsStatus.
		/// </summary>
		protected AlfaObjectArray buttonsToToggle = new AlfaObjectArray();
		/// <summary>
		/// Items created with bMultiSelectEnabled false; they stay disabled when more than one row
		/// is selected.
		/// </summary>
		protected AlfaObjectArray buttonsSingleSelection = new AlfaObjectArray();

        protected ImageList imActionBar;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
		/// <summary>
		/// Every item created through SetToolBarButtonProperies, drop-down items included, in
		/// creation order.
		/// </summary>
		protected AlfaObjectArray aButtonArray;

        protected ImageList imageList;
        private System.Windows.Forms.ToolStrip toolStrip;

        public AlfaDataSetActionBar()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Leaves 6 pixels of room around the images.
			Height = imgSize + 6;
			Dock = DockStyle.Top;

			toolStrip.ImageScalingSize = new Size(imgSize, imgSize);

			// Buttons ToolBar
			toolStrip.Location = new System.Drawing.Point(0, 0);
			// Colours come from the current GUI scheme when the control is built, so a later
			// scheme change does not reach an existing bar.
			toolStrip.BackColor = AlfaGuiScheme.CurrentScheme.DSToolBarBackColor;
			toolStrip.ForeColor = AlfaGuiScheme.CurrentScheme.DSToolBarForeColor;
			toolStrip.TabStop = true;

			aButtonArray = new AlfaObjectArray();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components such as imageList are released only on an explicit dispose, not
			// from the finalizer.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        private void OnClickMenuItem(object sender, EventArgs e)
        {
            // The focus must be given to the UserControl otherwise
            // the Yellow color of the fields will not go from alternate one row to the next one
            Focus();

            // The Tag is read from either a ToolStripItem or a Control; if the sender were both,
            // the Control cast runs last and wins.
            AlfaButton buttonTag = null;
            if (sender is ToolStripItem)
            {
                buttonTag = (AlfaButton)((ToolStripItem)sender).Tag;
            }
            if (sender is Control)
            {
                buttonTag = (AlfaButton)((Control)sender).Tag;
            }
        }

		// Create a button, add it to the toolbar and return a pointer to the button
        public ToolStripButton AddButton(ButtonOperation btnOperation, string buttonText, bool bDefaultEnabled, bool bMultiSelectEnabled)
		{
            // SetToolBarButtonProperies adds the new button to the tool strip, so callers receive
            // a button that is already shown.
            ToolStripButton button = new ToolStripButton();
			SetToolBarButtonProperies(button, btnOperation, buttonText, bDefaultEnabled, bMultiSelectEnabled);
			return button;
		}
        public ToolStripDropDownButton AddDropDownButton(ButtonOperation btnOperation, string buttonText, bool bDefaultEnabled, bool bMultiSelectEnabled)
        {
            ToolStripDropDownButton button = new ToolStripDropDownButton();
            SetToolBarButtonProperies(button, btnOperation, buttonText, bDefaultEnabled, bMultiSelectEnabled);
            return button;
        }
        public ToolStripItem AddDropDownItem(ToolStripDropDownButton dropDownButton, string text, bool bDefaultEnabled, bool bMultiSelectEnabled)
        {
            ToolStripItem item = null;
            // With no drop-down button, nothing is created and null is returned.
            if (dropDownButton != null)
            {
                item = dropDownButton.DropDown.Items.Add(text);
                // Drop-down items always get the Customize operation, and the flag keeps them off
                // the main tool strip.
                SetToolBarButtonProperies(item, ButtonOperation.Customize, text, bDefaultEnabled, bMultiSelectEnabled, true);
            }

            return item;
        }


        private ToolStripItem GetButtonByOperation(ButtonOperation operation)
        {
            ToolStripItem button = null;

            // Linear scan that returns the first item whose Tag matches, or null if none does.
            for (int buttonIndex = 0; buttonIndex < aButtonArray.Count; buttonIndex++)
			{
                ToolStripItem buttonToCheck = (ToolStripItem)aButtonArray[buttonIndex];
                if ((ButtonOperation)buttonToCheck.Tag == operation)
				{
                    button = buttonToCheck;
					break;
				}
			}
            return button;
        }

        public void SetToggleButtonsStatus(int selectedCount)
        {
            // Any non-zero count counts as a selection.
            bool bEnabledStatus = selectedCount != 0;

            for (int buttonIndex = 0; buttonIndex < buttonsToToggle.Count; buttonIndex++)
            {
                ToolStripItem button = (ToolStripItem)buttonsToToggle[buttonIndex];
                // Example: with a count of 0 every toggled item is disabled; with 1 all are
                // enabled; with 3 single-selection items are disabled and the rest enabled.
                if (buttonsSingleSelection.Contains(button))
                {
                    if (selectedCount > 1)
                        button.Enabled = false;
                    else
                        button.Enabled = bEnabledStatus;
                }
                else
                {
                    button.Enabled = bEnabledStatus;
                }
            }
        }


        private void SetToolBarButtonProperies(ToolStripItem button, ButtonOperation btnOperation, string buttonText, bool bDefaultEnabled, bool bMultiSelectEnabled)
        {
            SetToolBarButtonProperies(button, btnOperation, buttonText, bDefaultEnabled, bMultiSelectEnabled, false);
        }

        private void SetToolBarButtonProperies(ToolStripItem button, ButtonOperation btnOperation, string buttonText, bool bDefaultEnabled, bool bMultiSelectEnabled, bool bDropDownItem)
        {
            // The name is built as "btn", then an operation word, then a type suffix. For example,
            // a Create drop-down button becomes "btnCreateDropDown", and a Customize drop-down
            // item with text "Print" becomes "btnPrintDropDownItem".
            button.Name = "btn";

            switch (btnOperation)
			{
                case ButtonOperation.Create: // l’azione legata al creare un nuovo record
                    button.Name += "Create";
                    break;
                case ButtonOperation.Delete: // l’azione legata al cancellare un record
                    button.Name += "Delete";
                    break;
                case ButtonOperation.View: // l’azione legata al vedere il dettaglio di un record
                    button.Name += "View";
                    break;
                case ButtonOperation.Export:
                    button.Name += "Export";
                    break;
                case ButtonOperation.Copy:
                    button.Name += "Copy";
                    break;
                // Operations without their own case, including Customize, use the caller's text in
                // the name.
                default:
                    button.Name += buttonText;
                    break;
            }

            if (button is ToolStripDropDownButton)
            {
                button.Name += "DropDown";
            }

            if (bDropDownItem == true)
            {
                button.Name += "DropDownItem";
            }

            button.ForeColor = ColorTranslator.FromHtml("#415F72");
            button.AutoToolTip = false;
            button.ImageScaling = ToolStripItemImageScaling.SizeToFit;

            if (buttonText != null)
            {
                button.Text = buttonText;
            }
            // The Tag must be set before GetButtonImage runs, because it reads the operation back
            // from the Tag.
            button.Tag = btnOperation;

            button.MouseEnter += OnMouseEnter;
            button.MouseLeave += OnMouseLeave;

            if (bDropDownItem == false)
            {
                toolStrip.Items.Add(button);
            }
			aButtonArray.Add(button);

            // The coloured image is always used, even when the item starts disabled.
            button.Image = GetButtonImage(button, true);
            button.Enabled = bDefaultEnabled;

            // An item enabled by default is never added here, so SetToggleButtonsStatus leaves it
            // alone even if it is also single-selection.
            if (bDefaultEnabled == false)
            {
                buttonsToToggle.Add(button);
            }
            if (bMultiSelectEnabled == false)
            {
                buttonsSingleSelection.Add(button);
            }
        }

        private Image GetButtonImage(ToolStripItem toolStripItem, bool bEnabled)
        {
            ButtonOperation btnOperation = (ButtonOperation)toolStripItem.Tag;
            // The key is the enum name plus ".gif", for example "Delete.gif", or "Delete_bw.gif"
            // for the grey version.
            string strImage = btnOperation.ToString();
            if (bEnabled == false)
            {
                strImage += "_bw";
            }
            strImage += ".gif";
            return imageList.Images[strImage];
        }

        void OnMouseEnter(object sender, EventArgs e)
        {
            // The cursor is set on the whole control, not on the item.
            Cursor = Cursors.Hand;
        }

        void OnMouseLeave(object sender, EventArgs e)
        {
            Cursor = Cursors.Default;
        }


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaDataSetActionBar));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.SuspendLayout();
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, "Create.gif");
			this.imageList.Images.SetKeyName(1, "edit.gif");
			this.imageList.Images.SetKeyName(2, "export.gif");
			this.imageList.Images.SetKeyName(3, "Delete.gif");
			this.imageList.Images.SetKeyName(4, "Action.gif");
			this.imageList.Images.SetKeyName(5, "Create_bw.gif");
			this.imageList.Images.SetKeyName(6, "Edit_bw.gif");
			this.imageList.Images.SetKeyName(7, "Export_bw.gif");
			this.imageList.Images.SetKeyName(8, "Delete_bw.gif");
			this.imageList.Images.SetKeyName(9, "Action_bw.gif");
			this.imageList.Images.SetKeyName(10, "Detach.gif");
			this.imageList.Images.SetKeyName(11, "Detach_bw.gif");
			this.imageList.Images.SetKeyName(12, "Show.gif");
			this.imageList.Images.SetKeyName(13, "Show_bw.gif");
			this.imageList.Images.SetKeyName(14, "Copy.gif");
			this.imageList.Images.SetKeyName(15, "Copy_bw.gif");
			// 
			// toolStrip
			// 
			this.toolStrip.Location = new System.Drawing.Point(0, 0);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Size = new System.Drawing.Size(150, 25);
			this.toolStrip.TabIndex = 0;
			this.toolStrip.Text = "toolStrip";
			// 
			// AlfaDataSetActionBar
			// 
			this.Controls.Add(this.toolStrip);
			this.Name = "AlfaDataSetActionBar";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
