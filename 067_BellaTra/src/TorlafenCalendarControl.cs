/*
 * Pairs a text box with a small image button anchored at its right edge. Clicking the button moves
 * focus to the text box and raises OnCalendarButtonClick, with this control as sender. Text and
 * BackColor read and write the inner text box rather than the user control.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BellaTra
{
	/// <summary>
	/// Text box with a button that opens a calendar.
	/// </summary>
	public class AlfaCalendarControl : System.Windows.Forms.UserControl
	{
		protected GridEnabledTextBox edtText;
		protected GridEnabledButton btnCalender;
		private System.ComponentModel.Container components = null;
		public EventHandler OnCalendarButtonClick;

		public AlfaCalendarControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AlfaCalendarControl));
			this.edtText = new GridEnabledTextBox();
			this.btnCalender = new GridEnabledButton();
			this.SuspendLayout();
			// 
			// edtText
			// 
			this.edtText.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.edtText.Location = new System.Drawing.Point(0, 0);
			this.edtText.Name = "edtText";
			this.edtText.Size = new System.Drawing.Size(274, 20);
			this.edtText.TabIndex = 0;
			this.edtText.Text = "";
			// 
			// btnCalender
			// 
			this.btnCalender.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.btnCalender.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnCalender.Image = ((System.Drawing.Image) (resources.GetObject("btnCalender.Image")));
			this.btnCalender.Location = new System.Drawing.Point(275, 0);
			this.btnCalender.Name = "btnCalender";
			this.btnCalender.Size = new System.Drawing.Size(19, 19);
			this.btnCalender.TabIndex = 1;
			this.btnCalender.Click += new System.EventHandler(this.OnButtonClickInternal);
			// 
			// TorlafenCalendarControl
			// 
			BackColor = Color.White;
			this.Controls.Add(this.btnCalender);
			this.Controls.Add(this.edtText);
			this.Name = "AlfaCalendarControl";
			this.Size = new System.Drawing.Size(296, 20);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Focus goes to the text box before the handler runs, and with no handler set the click
		/// only moves focus.
		/// </summary>
		private void OnButtonClickInternal(object sender, EventArgs e)
		{
			edtText.Focus();
			if (OnCalendarButtonClick != null)
			{
				OnCalendarButtonClick(this, e);
			}

		}

		public TextBox TextBox
		{
			get
			{
				return edtText;
			}
		}
		public void SetBorderStyle(BorderStyle aStyle)
		{
			edtText.BorderStyle = aStyle;
		}
		public Control TextControl
		{
			get
			{
				return edtText;
			}
		}

		public override string Text
		{
			get
			{
				return edtText.Text;
			}
			set
			{
				edtText.Text = value;
			}
		}

		/// <summary>
		/// Because the setter forwards to the text box, the white BackColor assigned in
		/// InitializeComponent colours the text box.
		/// </summary>
		public override Color BackColor
		{
			get
			{
				return edtText.BackColor;
			}
			set
			{
				edtText.BackColor = value;
			}
		}

	}
}
