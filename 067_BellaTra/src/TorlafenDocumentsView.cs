/*
 * User control that hosts document tabs in an AlfaTabControl filling its area, with a placeholder
 * shown over them when no document is open. Tab delete and tab select events switch the
 * placeholder on and off through SetPlaceHolder. SetPlaceHolder creates the placeholder at most
 * once and disposes it when it is removed.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Resources;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using QuanoLix;
using AlfaCore;
using MibeNor;

namespace BellaTra
{	
	/// <summary>
	/// Summary description for TorlafenDocumentsView.
	/// </summary>
	public class AlfaDocumentsView : UserControl
	{
		private System.Windows.Forms.ImageList mainImageList;
		private System.Windows.Forms.ImageList toolboxImageList;
		private System.ComponentModel.IContainer components;

		private AlfaPlaceHolder placeHolder;	// show when there is nothing open yet
		private AlfaTabControl tabControl;
		private ObdaLixBaseEnv layoutEnv;

		#region Initialization and Termination
		public AlfaDocumentsView()
		{
			// Required for Windows Form Designer support
			InitializeComponent();
			tabControl = new AlfaTabControl();
			Controls.Add(tabControl);
			tabControl.Dock = DockStyle.Fill;
			tabControl.TabDelete += new AlfaTabActionHandler(this.OnTabDelete);
			tabControl.TabSelect += new AlfaTabActionHandler(this.OnTabSelect);

			placeHolder = null;
			SetPlaceHolder(true);
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AlfaDocumentsView));
			this.mainImageList = new System.Windows.Forms.ImageList(this.components);
			this.toolboxImageList = new System.Windows.Forms.ImageList(this.components);

			// 
			// mainImageList
			// 
			this.mainImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.mainImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.mainImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mainImageList.ImageStream")));
			this.mainImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.toolboxImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.toolboxImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.toolboxImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("toolboxImageList.ImageStream")));
			this.toolboxImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// TorlafenDocumentsView
			// 
			this.Name = "AlfaDocumentsView";
		}
		#endregion
		/// <summary>
		/// Stored for callers only; nothing in this control reads it.
		/// </summary>
		public ObdaLixBaseEnv LayoutEnvironment {
			set	 { layoutEnv = value; }
			get { return layoutEnv;   }
		}

		public AlfaTabControl DocViewTabControl {
			get { return tabControl; }
		}

		private void OnTabDelete(AlfaTabControl sender, int iTab)
		{
			// The placeholder returns when the tab count seen during the delete event is one or
			// less.
			SetPlaceHolder(tabControl.TabCount <= 1);
		}

		private void OnTabSelect(AlfaTabControl sender, int iTab)
		{
			SetPlaceHolder(false);
		}
		
		private void SetPlaceHolder(bool bSet)
		{	if (bSet) {
				// A repeat call while the placeholder is shown adds no second one.
				if (placeHolder != null)
					return;
				placeHolder = new AlfaPlaceHolder();
				placeHolder.Dock = DockStyle.Fill;
				Controls.Add(placeHolder);
				// Child index 0 puts the placeholder in front of the tab control, so it covers the
				// tabs.
				Controls.SetChildIndex(placeHolder, 0);
			} else {
				if (placeHolder == null)
					return;
				Controls.Remove(placeHolder);
				// The placeholder is disposed rather than hidden, and a new one is built the next
				// time it is needed.
				placeHolder.Dispose();
				placeHolder = null;
			}
		}
	}
}
