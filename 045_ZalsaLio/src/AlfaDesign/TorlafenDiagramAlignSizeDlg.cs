/*
 * Shows a modal size dialog that edits a caller-supplied alignment options object. The width and
 * height groups each offer four choices, with every field starting from "No change". Each number
 * box is enabled only while its "set" choice is checked. When OK closes the form, the closing
 * handler parses both boxes, checks that they are positive, and then writes the sizes and chosen
 * modes back into the shared options object.
 */
using AlfaCore;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlfaDesign
{
	/// <summary>
	/// Summary description for TorlafenDiagramAlignSizeDlg.
	/// Allows the user to input alignment sizing options
	/// </summary>
	public class AlfaDiagramAlignSizeDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton rbHeightSet;
		private System.Windows.Forms.RadioButton rbHeightLargest;
		private System.Windows.Forms.RadioButton rbHeightSmallest;
		private System.Windows.Forms.RadioButton rbHeightNoChange;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton rbWidthSet;
		private System.Windows.Forms.RadioButton rbWidthLargest;
		private System.Windows.Forms.RadioButton rbWidthSmallest;
		private System.Windows.Forms.RadioButton rbWidthNoChange;
		private System.Windows.Forms.TextBox edtWidth;
		private System.Windows.Forms.TextBox edtHeight;

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// This object is shared with the caller. The constructor reads it and the closing handler
		/// writes it, so results reach the caller through it and not through return values.
		/// </summary>
		private AlfaDiagramAlignOptions alignOptions;

		public AlfaDiagramAlignSizeDlg(AlfaDiagramAlignOptions anAlignOptions)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// This must run after InitializeComponent, because it overwrites the designer texts on
			// controls created there.
			TranslateComponents();
			alignOptions = anAlignOptions;

			// Exactly one button per group starts checked, so one of the matching assignments at
			// closing always applies.
			rbWidthNoChange.Checked = true;
			rbHeightNoChange.Checked = true;
			edtWidth.Text = Convert.ToString(alignOptions.Width);
			edtHeight.Text = Convert.ToString(alignOptions.Height);
			// The boxes start disabled because the "set" buttons are unchecked, and the
			// CheckedChanged handlers enable them again.
			edtWidth.Enabled = false;
			edtHeight.Enabled = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void TranslateComponents()
		{
      button2.Text = Tr.Translate("Cancel");
      button1.Text = Tr.Translate("OK");
      groupBox2.Text = Tr.Translate("Height");
      rbHeightSet.Text = Tr.Translate("Height");
      rbHeightLargest.Text = Tr.Translate("Grow to largest");
      rbHeightSmallest.Text = Tr.Translate("Shrink to smallest");
      rbHeightNoChange.Text = Tr.Translate("No change");
      groupBox1.Text = Tr.Translate("Width");
      rbWidthSet.Text = Tr.Translate("Width");
      rbWidthLargest.Text = Tr.Translate("Grow to largest");
      rbWidthSmallest.Text = Tr.Translate("Shrink to smallest");
      rbWidthNoChange.Text = Tr.Translate("No change");
      Text = Tr.Translate("Size");
    }
    private void InitializeComponent()
    {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaDiagramAlignSizeDlg));
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.edtHeight = new System.Windows.Forms.TextBox();
            this.rbHeightSet = new System.Windows.Forms.RadioButton();
            this.rbHeightLargest = new System.Windows.Forms.RadioButton();
            this.rbHeightSmallest = new System.Windows.Forms.RadioButton();
            this.rbHeightNoChange = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.edtWidth = new System.Windows.Forms.TextBox();
            this.rbWidthSet = new System.Windows.Forms.RadioButton();
            this.rbWidthLargest = new System.Windows.Forms.RadioButton();
            this.rbWidthSmallest = new System.Windows.Forms.RadioButton();
            this.rbWidthNoChange = new System.Windows.Forms.RadioButton();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            //
            // button2
            //
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(267, 179);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(80, 26);
            this.button2.TabIndex = 19;
            this.button2.Text = "Cancel";
            //
            // button1
            //
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(179, 179);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(80, 26);
            this.button1.TabIndex = 18;
            this.button1.Text = "OK";
            //
            // groupBox2
            //
            this.groupBox2.Controls.Add(this.edtHeight);
            this.groupBox2.Controls.Add(this.rbHeightSet);
            this.groupBox2.Controls.Add(this.rbHeightLargest);
            this.groupBox2.Controls.Add(this.rbHeightSmallest);
            this.groupBox2.Controls.Add(this.rbHeightNoChange);
            this.groupBox2.Location = new System.Drawing.Point(187, 9);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(163, 162);
            this.groupBox2.TabIndex = 17;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Height";
            //
            // edtHeight
            //
            this.edtHeight.Location = new System.Drawing.Point(26, 128);
            this.edtHeight.Name = "edtHeight";
            this.edtHeight.Size = new System.Drawing.Size(68, 20);
            this.edtHeight.TabIndex = 16;
            //
            // rbHeightSet
            //
            this.rbHeightSet.Location = new System.Drawing.Point(8, 94);
            this.rbHeightSet.Name = "rbHeightSet";
            this.rbHeightSet.Size = new System.Drawing.Size(111, 26);
            this.rbHeightSet.TabIndex = 15;
            this.rbHeightSet.Text = "Height";
            this.rbHeightSet.CheckedChanged += new System.EventHandler(this.OnHeightSetCheckedChanged);
            //
            // rbHeightLargest
            //
            this.rbHeightLargest.Location = new System.Drawing.Point(8, 68);
            this.rbHeightLargest.Name = "rbHeightLargest";
            this.rbHeightLargest.Size = new System.Drawing.Size(111, 26);
            this.rbHeightLargest.TabIndex = 14;
            this.rbHeightLargest.Text = "Grow to largest";
            //
            // rbHeightSmallest
            //
            this.rbHeightSmallest.Location = new System.Drawing.Point(8, 42);
            this.rbHeightSmallest.Name = "rbHeightSmallest";
            this.rbHeightSmallest.Size = new System.Drawing.Size(137, 26);
            this.rbHeightSmallest.TabIndex = 13;
            this.rbHeightSmallest.Text = "Shrink to smallest";
            //
            // rbHeightNoChange
            //
            this.rbHeightNoChange.Location = new System.Drawing.Point(8, 17);
            this.rbHeightNoChange.Name = "rbHeightNoChange";
            this.rbHeightNoChange.Size = new System.Drawing.Size(111, 25);
            this.rbHeightNoChange.TabIndex = 12;
            this.rbHeightNoChange.Text = "No change";
            //
            // groupBox1
            //
            this.groupBox1.Controls.Add(this.edtWidth);
            this.groupBox1.Controls.Add(this.rbWidthSet);
            this.groupBox1.Controls.Add(this.rbWidthLargest);
            this.groupBox1.Controls.Add(this.rbWidthSmallest);
            this.groupBox1.Controls.Add(this.rbWidthNoChange);
            this.groupBox1.Location = new System.Drawing.Point(8, 9);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(163, 162);
            this.groupBox1.TabIndex = 16;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Width";
            //
            // edtWidth
            //
            this.edtWidth.Location = new System.Drawing.Point(26, 128);
            this.edtWidth.Name = "edtWidth";
            this.edtWidth.Size = new System.Drawing.Size(68, 20);
            this.edtWidth.TabIndex = 4;
            //
            // rbWidthSet
            //
            this.rbWidthSet.Location = new System.Drawing.Point(8, 94);
            this.rbWidthSet.Name = "rbWidthSet";
            this.rbWidthSet.Size = new System.Drawing.Size(111, 26);
            this.rbWidthSet.TabIndex = 3;
            this.rbWidthSet.Text = "Width";
            this.rbWidthSet.CheckedChanged += new System.EventHandler(this.OnWidthSetCheckChanged);
            //
            // rbWidthLargest
            //
            this.rbWidthLargest.Location = new System.Drawing.Point(8, 68);
            this.rbWidthLargest.Name = "rbWidthLargest";
            this.rbWidthLargest.Size = new System.Drawing.Size(111, 26);
            this.rbWidthLargest.TabIndex = 2;
            this.rbWidthLargest.Text = "Grow to largest";
            //
            // rbWidthSmallest
            //
            this.rbWidthSmallest.Location = new System.Drawing.Point(8, 42);
            this.rbWidthSmallest.Name = "rbWidthSmallest";
            this.rbWidthSmallest.Size = new System.Drawing.Size(137, 26);
            this.rbWidthSmallest.TabIndex = 1;
            this.rbWidthSmallest.Text = "Shrink to smallest";
            //
            // rbWidthNoChange
            //
            this.rbWidthNoChange.Location = new System.Drawing.Point(8, 17);
            this.rbWidthNoChange.Name = "rbWidthNoChange";
            this.rbWidthNoChange.Size = new System.Drawing.Size(111, 25);
            this.rbWidthNoChange.TabIndex = 0;
            this.rbWidthNoChange.Text = "No change";
            //
            // TorlafenDiagramAlignSizeDlg
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(430, 252);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AlfaDiagramAlignSizeDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Size";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
    }

		/// <summary>
		/// This tracks the checked state, so unchecking the button by picking another choice
		/// disables the box again.
		/// </summary>
		private void OnWidthSetCheckChanged(object sender, EventArgs e)
		{
			edtWidth.Enabled = rbWidthSet.Checked;
		}

		private void OnHeightSetCheckedChanged(object sender, EventArgs e)
		{
			edtHeight.Enabled = rbHeightSet.Checked;
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			// Cancel or any non-OK close skips validation and leaves the options untouched.
			if (this.DialogResult == System.Windows.Forms.DialogResult.OK)
			{
				bool lFail = false;
				int lWidth = 0, lHeight = 0;
				try
				{
					// "abc" or an empty box throws and is caught, while "0" parses and fails the
					// positive check. Both boxes are checked even when their group says "No
					// change".
					lWidth = Convert.ToInt32(edtWidth.Text);
					if (lWidth <= 0) lFail = true;
				}
				catch (Exception)
				{
					lFail = true;
				}
				if (lFail)
				{
					// Cancelling the close keeps the dialog open with no message, and height is
					// only checked after width passes.
					e.Cancel = true;
					return;
				}
				try
				{
					lHeight = Convert.ToInt32(edtHeight.Text);
					if (lHeight <= 0) lFail = true;
				}
				catch (Exception)
				{
					lFail = true;
				}
				if (lFail)
				{
					e.Cancel = true;
					return;
				}
				// Nothing is written until both values pass, so a rejected close leaves the
				// options unchanged.
				alignOptions.Width = lWidth;
				alignOptions.Height = lHeight;
				if (rbWidthNoChange.Checked) alignOptions.WidthAlign = AlfaSizeAlignment.NoChange;
				if (rbWidthSmallest.Checked) alignOptions.WidthAlign = AlfaSizeAlignment.Smallest;
				if (rbWidthLargest.Checked) alignOptions.WidthAlign = AlfaSizeAlignment.Largest;
				if (rbWidthSet.Checked) alignOptions.WidthAlign = AlfaSizeAlignment.UserDefined;
	
				if (rbHeightNoChange.Checked) alignOptions.HeightAlign = AlfaSizeAlignment.NoChange;
				if (rbHeightSmallest.Checked) alignOptions.HeightAlign = AlfaSizeAlignment.Smallest;
				if (rbHeightLargest.Checked) alignOptions.HeightAlign = AlfaSizeAlignment.Largest;
				if (rbHeightSet.Checked) alignOptions.HeightAlign = AlfaSizeAlignment.UserDefined;
			}
		}
	}
}
