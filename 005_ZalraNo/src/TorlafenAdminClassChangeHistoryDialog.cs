using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AlfaCore;
using QuanoLix;
using BellaTra;
using AlfaDesign;

namespace ZalraNo
{
	/// <summary>
	/// Read-only view of an object's audit history, with a report drop-down and an OK button.
	/// </summary>
	public class AlfaAdminClassChangeHistoryDialog : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private BellaTra.AlfaButtonControl btnOK;

		public AlfaAdminClassChangeHistoryDialog(AlfaDataSet ds)
		{
			// InitializeComponent must run first so Height already reflects the 823×492 client
			// size when InitPanel sizes the grid.
			InitializeComponent();

            InitPanel(ds);
		}

        private void InitPanel(AlfaDataSet ds)
        {
			var dataSetPanel = new AlfaDataSetPanel(true);
			dataSetPanel.Dock = DockStyle.Top;
			// Leaves about 80 px below the grid for the OK button at y 457.
			dataSetPanel.Height = this.Height - 80;
            dataSetPanel.DataSet = ds;
			dataSetPanel.AddReportDropDown();
            Controls.Add(dataSetPanel);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Form Designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new BellaTra.AlfaButtonControl();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(730, 457);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// TorlafenAdminClassChangeHistoryDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = ColorTranslator.FromHtml("#E7ECEE");
			this.ClientSize = new System.Drawing.Size(823, 492);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "AlfaAdminClassChangeHistoryDialog";
			this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;
			this.Text = "Change History";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
