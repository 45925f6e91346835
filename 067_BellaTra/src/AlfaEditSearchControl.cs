using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
	/// <summary>
	/// Composite of a text box and a search button to its right; the text is forwarded to the
	/// text box, a click on the button raises OnSearchButtonClick. Its resources (the search
	/// button image) are shared with AutoSuggestSearchControl.
	/// </summary>
	public class AlfaEditSearchControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.TextBox edtText;
		private System.Windows.Forms.Button btnSearch;
		public EventHandler OnSearchButtonClick = null;

		public AlfaEditSearchControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>The text of the text box.</summary>
		public override string Text
		{
			get { return edtText.Text; }
			set { edtText.Text = value; }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.edtText = new System.Windows.Forms.TextBox();
			this.btnSearch = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// edtText
			// 
			this.edtText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.edtText.Location = new System.Drawing.Point(0, 0);
			this.edtText.Name = "edtText";
			this.edtText.Size = new System.Drawing.Size(276, 20);
			this.edtText.TabIndex = 0;
			// 
			// btnSearch
			// 
			this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSearch.Location = new System.Drawing.Point(276, 0);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Size = new System.Drawing.Size(20, 20);
			this.btnSearch.TabIndex = 1;
			this.btnSearch.Text = "...";
			this.btnSearch.Click += new System.EventHandler(this.OnButtonClickInternal);
			// 
			// AlfaEditSearchControl
			// 
			this.Controls.Add(this.btnSearch);
			this.Controls.Add(this.edtText);
			this.Name = "AlfaEditSearchControl";
			this.Size = new System.Drawing.Size(296, 20);
			this.ResumeLayout(false);
		}

		private void OnButtonClickInternal(object sender, System.EventArgs e)
		{
			if (OnSearchButtonClick != null)
			{
				OnSearchButtonClick(this, e);
			}
		}
	}
}
