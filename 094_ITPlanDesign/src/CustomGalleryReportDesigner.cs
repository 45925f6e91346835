/*
 * Opens a modal property-grid editor for the gallery diagram settings of a report. Start checks
 * that the report has a view, shows the dialog and reports whether it was cancelled. On load, the
 * first gallery-diagram presentation control in the view is read from its XML into an editable
 * definition, which is wrapped for the grid. On closing with OK, the edited definition is written
 * back into that control's XML, so nothing is written on Cancel.
 */
using System;
using System.Windows.Forms;

using BellaTra;
using QuanoLix;
using PrideRen;
using AlfaCore;
using ITPlanSolution;

namespace ITPlanDesign
{
	public class CustomGalleryReportDesigner : ReportDesignerBase
	{
		private System.Windows.Forms.Panel btnPanel;
		private BellaTra.AlfaButtonControl btnCancel;
		private BellaTra.AlfaButtonControl btnOk;
		private BellaTra.AlfaPropertyGrid propGrid;

		/// <summary>
		/// Working copy edited through the grid; it stays null when the view has no gallery-diagram
		/// control, and OnClosing then skips the write-back.
		/// </summary>
		private GalleryDiagramDef			report;

		private System.ComponentModel.IContainer components;


		public	CustomGalleryReportDesigner()
		{
			InitializeComponent();										// Required for Windows Form Designer support

			InitBase(propGrid,null);									// Initialise the base class
		}

		public	CustomGalleryReportDesigner(AlfaModelSource aMS, AlfaReport aReport) : base(aMS, aReport)
		{
			InitializeComponent();										// Required for Windows Form Designer support

			InitBase(propGrid,null);									// Initialise the base class
		}
		
		public	static	bool	Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
	    {
			// An empty view name aborts before any dialog is created.
			if (aReport.View == "")										// We must have an active view
	        {
				throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
	        }

			CustomGalleryReportDesigner dlg = new CustomGalleryReportDesigner(ms,aReport); 

			System.Windows.Forms.DialogResult dlgResult = dlg.ShowDialog(aParent); 

			dlg.Dispose(); 

			// Only Cancel yields false; OK or any other dialog result returns true.
			if (dlgResult == DialogResult.Cancel)
			    return false;

			return(true);
	    }
		
		private void OnLoad(object sender, System.EventArgs e)
		{
			AlfaViewDef	viewDef = alfaReport.ViewDef;

			if (viewDef == null)										// View definition does not exist?
				viewDef = alfaReport.CreateCustomReportView(ms);		// Create it...

			AlfaControlDefArray	all	= viewDef.GetAllControls();

			for (int a=0; a < all.Count; a++)							// Go thru all of the control definitions...
			    {
				AlfaControlDef		cNext = all[a];						// Next control definition...

				// Both Type and SubType must match exactly, and the break keeps the first match
				// when several controls qualify.
				if (cNext.Type.Equals("Presentation") && cNext.SubType.Equals("GalleryDiagram"))
				    {
					controlDef = cNext;									// Our control...

					break;
					}
			    }

		    if (controlDef != null)    
		    	{
				report = new GalleryDiagramDef();						// For our report...

				report.ReadXml(controlDef.XmlDef);						// Read from XML...

			    // The name comes from the report and replaces whatever name the XML held.
			    report.Name = alfaReport.Name;							// The report name...

			    CustomGalleryReportDescriptor	prop = new CustomGalleryReportDescriptor(propGrid,report);	

			    propGrid.SelectedObject = prop;							// Tell property grid about our description...
		    	}

	    }
		
		private void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
		    // The buttons' DialogResult values set this before the form closes, so Cancel or
		    // Escape leave the control's XML unchanged.
		    if (DialogResult == DialogResult.OK)						// OK Button pressed?  Continue with dialog...
		    	{
				if (controlDef != null && report != null)				// We have new property values for this report? 
				    controlDef.XmlDef = report.WriteXml();				// Write back to the control
			    }
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null) 
			    {
				components.Dispose();
			    }
			
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.btnPanel = new System.Windows.Forms.Panel();
			this.btnCancel = new BellaTra.AlfaButtonControl();
			this.btnOk = new BellaTra.AlfaButtonControl();
			this.propGrid = new BellaTra.AlfaPropertyGrid();
			this.btnPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// propGrid
			// 
			this.propGrid.CategoryForeColor = System.Drawing.SystemColors.InactiveCaptionText;
			this.propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propGrid.Location = new System.Drawing.Point(0, 0);
			this.propGrid.Name = "propGrid";
			this.propGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this.propGrid.Size = new System.Drawing.Size(518, 482);
			this.propGrid.TabIndex = 1;
			this.propGrid.ToolbarVisible = false;
			// 
			// btnPanel
			// 
			this.btnPanel.Controls.Add(this.btnCancel);
			this.btnPanel.Controls.Add(this.btnOk);
			this.btnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.btnPanel.Location = new System.Drawing.Point(0, 482);
			this.btnPanel.Name = "btnPanel";
			this.btnPanel.Size = new System.Drawing.Size(834, 57);
			this.btnPanel.TabIndex = 4;
			// 
			// btnCancel
			// 
			this.btnCancel.Active = false;
			this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
			this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.DrawPictureFrame = true;
			this.btnCancel.DropDownList = null;
			this.btnCancel.FlatAppearance.BorderSize = 0;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Font = new System.Drawing.Font("Arial", 8.25F);
			this.btnCancel.Location = new System.Drawing.Point(742, 20);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Picture = null;
			this.btnCancel.PopupAlignment = System.Windows.Forms.DockStyle.Right;
			this.btnCancel.PushButton = false;
			this.btnCancel.Size = new System.Drawing.Size(80, 25);
			this.btnCancel.StringAlignment = System.Drawing.StringAlignment.Center;
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Type = BellaTra.AlfaButtonControlType.Simple;
			this.btnCancel.UserData = null;
			this.btnCancel.UseVisualStyleBackColor = false;

			// 
			// btnOk
			// 
			this.btnOk.Active = false;
			this.btnOk.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
			this.btnOk.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.DrawPictureFrame = true;
			this.btnOk.DropDownList = null;
			this.btnOk.FlatAppearance.BorderSize = 0;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOk.Font = new System.Drawing.Font("Arial", 8.25F);
			this.btnOk.Location = new System.Drawing.Point(657, 20);
			this.btnOk.Name = "btnOk";
			this.btnOk.Picture = null;
			this.btnOk.PopupAlignment = System.Windows.Forms.DockStyle.Right;
			this.btnOk.PushButton = false;
			this.btnOk.Size = new System.Drawing.Size(80, 25);
			this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
			this.btnOk.TabIndex = 9;
			this.btnOk.Text = "OK";
			this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
			this.btnOk.UserData = null;
			this.btnOk.UseVisualStyleBackColor = false;

			// 
			// ObjectGalleryReportDesigner
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(834, 539);
			this.Controls.Add(this.propGrid);
			this.Controls.Add(this.btnPanel);
			this.Name = "ObjectGalleryReportDesigner";
			this.Text = "Object Gallery Report Assistant";
			this.FormClosing += OnClosing;
			this.Load += OnLoad;
			this.btnPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
