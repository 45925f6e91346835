using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using AlfaCore;
using MibeNor;
using PrideRen;

namespace BellaTra
{
	public class AlfaDbBrowserForm : System.Windows.Forms.Form 
	{
		public AlfaDbBrowserForm( AlfaCore.AlfaModelSource aMS )
		{
			InitializeComponent();

			browserGrid = new AlfaDataSetBrowserGrid(aMS);
			browserGrid.Dock=DockStyle.Fill;
			browserGrid.BackColor = SystemColors.Window;
			browserGrid.HorScrollMode = GridScrollMode.Smart;
			browserGrid.HorScrollStep=4;
			browserGrid.DefRowHeight=browserGrid.Font.Height+2; //default row height;
			browserGrid.DefColWidth=60; //default
			browserGrid.RowHeaderType=GridHeaderType.Flat;
			browserGrid.ColHeaderType=GridHeaderType.Flat;
			this.mainPanel.Controls.Add(browserGrid);
		}

		public AlfaCore.AlfaDataSet DataSet
		{
			get
			{
				return browserGrid.DataSet;
			}
			set
			{
				browserGrid.DataSet = value;
			}
		}
		public GridSelectionType SelectionType
		{
			get
			{
				return browserGrid.RowSelectionType;
			}
			set
			{
				browserGrid.RowSelectionType = value;
			}
		}



		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager res = new ComponentResourceManager(typeof(AlfaDbBrowserForm));
            this.mainPanel = new Panel();
            this.btnPanel = new Panel();
            this.btnCancel = new Button();
            this.btnOk = new Button();
            this.btnPanel.SuspendLayout();
            SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.mainPanel.BorderStyle = BorderStyle.Fixed3D;
            this.mainPanel.Location = new Point(8, 9);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new Size(854, 405);
            this.mainPanel.TabIndex = 0;
            // 
            // btnPanel
            // 
            this.btnPanel.Controls.Add(this.btnCancel);
            this.btnPanel.Controls.Add(this.btnOk);
            this.btnPanel.Dock = DockStyle.Bottom;
            this.btnPanel.Location = new Point(0, 419);
            this.btnPanel.Name = "btnPanel";
            this.btnPanel.Size = new Size(870, 51);
            this.btnPanel.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(785, 17);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(80, 25);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(700, 17);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(80, 25);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "OK";
            // 
            // TorlafenDbBrowserForm
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(870, 470);
            this.Controls.Add(this.btnPanel);
            this.Controls.Add(this.mainPanel);
            this.Icon = ((Icon)(res.GetObject("$this.Icon")));
            this.Name = "AlfaDbBrowserForm";
            this.Text = "Briritor Database Browser";
            this.btnPanel.ResumeLayout(false);
            ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.Panel mainPanel;
		private System.Windows.Forms.Panel btnPanel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private AlfaDataSetBrowserGrid browserGrid;
		private System.ComponentModel.Container components = null;

	}
}
