/*
 * Shows a tree of meta-model analysis messages as a flat, indented, owner-drawn list and raises an
 * event when the user double-clicks one. Setting RootError clears the list and walks the tree
 * depth-first, adding each node before its children, so rows appear in pre-order. Icons for each
 * message type come from embedded bitmaps loaded in the constructor and released in Dispose.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using AlfaCore;

namespace AlfaDesign {
  public class AlfaAnalyzerViewer : Form {
    private Container components;

    private ListBox lbxErrors;

		Bitmap errorBmp;
		Bitmap warningBmp;
		Bitmap pointBmp;
		/// <summary>
		/// Root of the message tree last assigned through RootError; the list box holds it and all
		/// its descendants.
		/// </summary>
		private AlfaMMError rootError;

    public AlfaAnalyzerViewer() {
      InitializeComponent();
      Assembly myAssembly = Assembly.GetExecutingAssembly();
      Stream stream;
      string[] resNames = myAssembly.GetManifestResourceNames();
      // A missing resource makes GetManifestResourceStream return null, so the matching bitmap
      // field stays unset.
      stream = myAssembly.GetManifestResourceStream("AlfaDesign.Resources.Warning.bmp");
			if (stream != null) {
   		  warningBmp = new Bitmap(stream);
		  }
			stream = myAssembly.GetManifestResourceStream("AlfaDesign.Resources.Error.bmp");
			if (stream != null) {
  		  errorBmp = new Bitmap(stream);
		  }
			stream = myAssembly.GetManifestResourceStream("AlfaDesign.Resources.Point.bmp");
			if (stream != null) {
  		  pointBmp = new Bitmap(stream);
		  }
    }

  	public event AlfaAnalyzerHandler AnalyzerEvent;

    protected override void Dispose(bool disposing) {
		  if (disposing) {
			  if (components != null) components.Dispose();
				if (errorBmp != null) errorBmp.Dispose();
				if (warningBmp != null) warningBmp.Dispose();
				if (pointBmp != null) pointBmp.Dispose();
		  }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaAnalyzerViewer));
      this.lbxErrors = new System.Windows.Forms.ListBox();
      this.SuspendLayout();
      this.lbxErrors.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lbxErrors.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.lbxErrors.Location = new System.Drawing.Point(0, 0);
      this.lbxErrors.Name = "lbxErrors";
      this.lbxErrors.Size = new System.Drawing.Size(560, 389);
      this.lbxErrors.TabIndex = 0;
      this.lbxErrors.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.DrawErrorItem);
      this.lbxErrors.DoubleClick += new System.EventHandler(this.OnDoubleClickError);
      // AlfaAnalyzerViewer
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(560, 389);
      this.Controls.Add(this.lbxErrors);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "AlfaAnalyzerViewer";
      this.Text = "Meta-Model Scanner";
      this.TopMost = true;
      this.ResumeLayout(false);
    }	

		public AlfaMMError RootError {
			get { 	return rootError; }
			set { 
				rootError = value;  
				lbxErrors.Items.Clear();
				this.FillListBox(rootError);
			}
		}

		private void DrawErrorItem(object sender, DrawItemEventArgs e) {
      // The list box can ask to draw with index -1, for example when it has no items, so there is
      // nothing to paint.
      if (e.Index<0) return;
      AlfaMMError error = (AlfaMMError)lbxErrors.Items[e.Index];
      // Each nesting level indents 20 pixels, so a Level 2 entry starts 40 pixels in; the icon
      // width is then added so the text begins after the icon.
      int xoff = e.Bounds.Left+error.Level*20;
			if (error.MessageType == AlfaMMErrorMsgType.None) {
        e.Graphics.DrawImage(pointBmp, xoff, e.Bounds.Top+1);
        xoff += pointBmp.Width;
      }
      if (error.MessageType == AlfaMMErrorMsgType.Error) {
        e.Graphics.DrawImage(errorBmp, xoff, e.Bounds.Top+1);
        xoff += errorBmp.Width;
      }
			if (error.MessageType == AlfaMMErrorMsgType.Warning) {
        e.Graphics.DrawImage(warningBmp, xoff, e.Bounds.Top+1);
        xoff += warningBmp.Width;
      }
      // Selection only affects entries that reach the later branches: black when selected, gray
      // otherwise.
      bool selected = (e.State & DrawItemState.Selected)==DrawItemState.Selected;
			if (error.Category == AlfaMMErrorCategory.None) {
        e.Graphics.DrawString(error.Message, e.Font,Brushes.DarkBlue, new RectangleF(xoff, e.Bounds.Top, e.Bounds.Right - xoff, e.Bounds.Height));
      } else if (error.Category == AlfaMMErrorCategory.None) {
        e.Graphics.DrawString(error.Message, e.Font,Brushes.Blue, new RectangleF(xoff, e.Bounds.Top, e.Bounds.Right - xoff, e.Bounds.Height));
      } else if (selected) {
        e.Graphics.DrawString(error.Message, e.Font,Brushes.Black, new RectangleF(xoff, e.Bounds.Top, e.Bounds.Right - xoff, e.Bounds.Height));
      } else {
        e.Graphics.DrawString(error.Message, e.Font,Brushes.Gray, new RectangleF(xoff, e.Bounds.Top, e.Bounds.Right - xoff, e.Bounds.Height));
      }
    }

		/// <summary>
		/// Appends to the existing items without clearing them; the RootError setter clears them
		/// first.
		/// </summary>
		public void FillListBox(AlfaMMError anError) {  
			lbxErrors.Items.Add(anError); 
			// Recursing before moving to the next sibling places each child directly under its
			// parent in the list.
			for (int i = 0; i < anError.ChildrenCount(); i++) {
				AlfaMMError error = (AlfaMMError)anError.GetChild(i); 
				FillListBox(error);
			}
		}

		private void OnDoubleClickError(object sender, EventArgs e) {
      int i = lbxErrors.SelectedIndex;
      // SelectedIndex is -1 when nothing is selected, so no event is raised.
      if (i<0) return;
      AlfaMMError error = (AlfaMMError)lbxErrors.Items[i];
			// The check skips raising the event when nothing has subscribed.
			if (AnalyzerEvent!=null) {
				AlfaAnalyzerEventArgs args = new AlfaAnalyzerEventArgs(error);
				AnalyzerEvent(this, args);
			}
		}
	}

  public class AlfaAnalyzerEventArgs : EventArgs {

    private AlfaMMError error;
		
    public AlfaAnalyzerEventArgs(AlfaMMError anError) {error = anError;}

		public AlfaMMError Error { get {return error;} }	
	}

}
