/*
 * Shows one debug entry. Its Info text goes to the caption box, a debug object that implements
 * IAlfaXmlSerializable is written as XML into the top editor, and the Tag fills the lower pane.
 * The lower pane holds a text box and a grid in the same panel, and SetDebugInfo and Clear switch
 * between them by visibility. An exception is reduced to the innermost one's message and stack
 * trace.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using BellaTra;
using BellaTra.SpecialControls;

namespace ADIF_Debugger
{
	public class ADIF_DebugWindow : System.Windows.Forms.UserControl
	{
		private AlfaXMLTextBox edtXml;
		private TextBox edtResText;
		private AlfaGrid gridRes;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private SplitContainer splitContainer1;
		private TextBox edtCaption;
		private Panel topPanel;

		public ADIF_DebugWindow()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Must follow InitializeComponent, because CreateControls adds controls to topPanel
			// and splitContainer1, and those are null until the designer code creates them.
			CreateControls();
		}
		
		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);
		}

		public void CreateControls()
		{
			edtXml = new AlfaXMLTextBox();
			edtXml.Dock = DockStyle.Fill;
			edtXml.ShowErrors=false;
			edtXml.ShowLineNumber=false;
			topPanel.Controls.Add(edtXml);

			// The text box and the grid both fill Panel2, so only the visible one is seen. The
			// text box starts visible and the grid hidden.
			edtResText=new TextBox();
			edtResText.Dock = DockStyle.Fill;
			edtResText.Multiline=true;
			edtResText.ScrollBars=ScrollBars.Both;
			this.splitContainer1.Panel2.Controls.Add(edtResText);

			gridRes = new AlfaGrid();
			gridRes.Dock = DockStyle.Fill;
			gridRes.Visible=false;
			this.splitContainer1.Panel2.Controls.Add(gridRes);
		}

		
		//############################################################
		//Set Object that can to be displayed
		//############################################################
		public void SetDebugInfo(ADIF_DebugInfo anInfo)
		{			
			//set caption
			edtCaption.Text = anInfo.Info;
			//set object that can be serialized
			if( anInfo.DebugObject is IAlfaXmlSerializable )
			{
				// A debug object that is not serializable leaves the editor's previous XML in
				// place.
				string xml = XmlSerializableUtils.WriteXml( (IAlfaXmlSerializable)anInfo.DebugObject );
				edtXml.Text = xml;
			}
			//Exception
			if (anInfo.Tag != null) 
			{
				// Each branch shows exactly one of the text box and the grid. A null Tag skips all
				// of them and keeps the previous result.
				if( anInfo.Tag is System.Exception )
				{
					edtResText.Visible = true;
					// The grid's data set is dropped, not just hidden.
					gridRes.SetDataSet(null);
					gridRes.Visible = false;
					edtResText.Text = GetExceptionText((System.Exception)anInfo.Tag);
				}
				else if (anInfo.Tag is AlfaDataSet)
				{
					edtResText.Visible = false;
					gridRes.Visible = true;
					gridRes.SetDataSet((AlfaDataSet)anInfo.Tag);
					AlfaResizeableForm.ForceResize(null);
				}
				else
				{
					edtResText.Visible = true;
					gridRes.Visible = false;
					edtResText.Text = anInfo.Tag.ToString();
				}
			}
		}

		/// <summary>
		/// Leaves the XML editor visible and both result controls hidden and empty, so the lower
		/// pane stays blank until SetDebugInfo picks one.
		/// </summary>
		public void Clear()
		{
			edtCaption.Text = "";
			edtXml.Text="";
			edtXml.Visible=true;
			edtResText.Text="";
			edtResText.Visible=false;
			gridRes.SetDataSet(null);
			gridRes.Visible=false;
			Refresh();
		}

		/// <summary>
		/// Follows InnerException down to the innermost exception and returns only its Message and
		/// StackTrace, each followed by CRLF. For Outer wrapping Mid wrapping Root, the text is
		/// Root's alone. A null ex returns an empty string.
		/// </summary>
		private string GetExceptionText(Exception ex)
		{
			string result="";
			while( ex != null )
			{
				//print only lowest exception
				if( ex.InnerException == null )
				{
					result = result + ex.Message + "\r\n" + ex.StackTrace + "\r\n";
					break;
				}
				ex = ex.InnerException;
			}
			return result;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.splitContainer1 = new SplitContainer();
			this.topPanel = new System.Windows.Forms.Panel();
			this.edtCaption = new TextBox();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = DockStyle.Fill;
			this.splitContainer1.Location = new Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = Orientation.Horizontal;
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.topPanel);
			this.splitContainer1.Panel1.Controls.Add(this.edtCaption);
			this.splitContainer1.Size = new Size(1024, 748);
			this.splitContainer1.SplitterDistance = 481;
			this.splitContainer1.TabIndex = 0;
			// 
			// topPanel
			// 
			this.topPanel.Dock = DockStyle.Fill;
			this.topPanel.Location = new Point(0, 145);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new Size(1024, 336);
			this.topPanel.TabIndex = 2;
			// 
			// edtCaption
			// 
			this.edtCaption.Dock = DockStyle.Top;
			this.edtCaption.Location = new Point(0, 0);
			this.edtCaption.Multiline = true;
			this.edtCaption.Name = "edtCaption";
			this.edtCaption.ScrollBars = ScrollBars.Vertical;
			this.edtCaption.Size = new Size(1024, 145);
			this.edtCaption.TabIndex = 1;
			// 
			// ADIF_DebugWindow
			// 
			this.Controls.Add(this.splitContainer1);
			this.Name = "aDIF Debug Window";
			this.Size = new Size(1024, 748);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
