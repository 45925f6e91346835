/*
 * Sets up a tree view for the design tools and passes its events to a
 * DesignDiagramToolTreeManager, which is created in the constructor and held in dtm. The
 * constructor loads the keyed image list, applies display settings, and reads an optional cursor
 * from an embedded resource. Gaining focus or selecting a node loads that node's object into the
 * property grid through the manager. Double clicks also go to the manager. A right click on a node
 * selects it, then shows a new context menu that the manager fills.
 */
namespace AlfaDesign
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Reflection;
	using AlfaCore;
	using BellaTra;
	using QuanoLix;

	/// <summary>
	/// The tree view for classifiers.
	/// </summary>
	public class AlfaDesignDiagramToolTree : AlfaDesignExplorer
	{
		private Cursor explorerCursor;

		/// <summary>
		/// Initializes a new instance of the <see cref="ZalsaLioDiagramToolTree"/> class.
		/// </summary>
		/// <param name="aDesignManager">A design manager.</param>
		/// <param name="aDiagramRTE">A diagram RTE.</param>
		public AlfaDesignDiagramToolTree(AlfaDesignManager aDesignManager, AlfaDiagramRTE aDiagramRTE) : base(aDesignManager)
		{
			InitializeComponent();

			this.Cursor = Cursors.Default;
			this.Dock = DockStyle.Fill;
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.FullRowSelect = true;
			// Keeping the selection visible leaves the node highlighted while focus is in the
			// property grid.
			this.HideSelection = false;
			this.Size = new System.Drawing.Size(192, 309);
			this.BackColor = ColorTranslator.FromHtml("#FFFFF5"); //3.17a

			// Dropping onto the tree is allowed only for developers.
			this.AllowDrop = ms.ExpandManager.IsDeveloper; // 5.30
			// If the cursor resource is missing, explorerCursor stays null and Dispose skips it.
			Stream aStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ZalsaLio.Resources.ApplExplorer.cur"); //Resources
			if (aStream != null)
				this.explorerCursor = new Cursor(aStream);

			// The list is assigned after InitializeComponent has loaded the images and set their
			// keys.
			this.ImageList = fullImageList;

			// The tree manager handles property grid content, double clicks and context menus for
			// this tree.
			dtm = new DesignDiagramToolTreeManager(AlfaRunTimeEnv.ModelSource, this, aDiagramRTE);
		}

		/// <summary>
		/// The model source.
		/// </summary>
		public AlfaModelSource MS
		{
			get { return AlfaRunTimeEnv.ModelSource; }
		}

		/// <summary>
		/// SetKeyName gives the image at a fixed position in the loaded stream a name, so each key
		/// must match that position. For example, index 4 lets a node use the key "C#" for the
		/// fifth image.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(AlfaDesignDiagramToolTree));
						
            this.SuspendLayout();

			this.fullImageList.ImageStream = ((ImageListStreamer)(resources.GetObject("fullImageList.ImageStream")));
			// Add keys to the ImageList
			this.fullImageList.Images.SetKeyName(0, "Group");
			this.fullImageList.Images.SetKeyName(1, "Action");
			this.fullImageList.Images.SetKeyName(2, "ActiveClassKey");
			this.fullImageList.Images.SetKeyName(3, "Application");
			this.fullImageList.Images.SetKeyName(4, "C#");
			this.fullImageList.Images.SetKeyName(5, "Check");
			this.fullImageList.Images.SetKeyName(6, "Class");
			this.fullImageList.Images.SetKeyName(7, "Classes");
			this.fullImageList.Images.SetKeyName(8, "ClassKey");
			this.fullImageList.Images.SetKeyName(9, "ClassKeyPrivate");
			this.fullImageList.Images.SetKeyName(10, "ClassKeyProtected");
			this.fullImageList.Images.SetKeyName(11, "ClassKeyPublic");
			this.fullImageList.Images.SetKeyName(12, "ClassPrivate");
			this.fullImageList.Images.SetKeyName(13, "ClassProtected");
			this.fullImageList.Images.SetKeyName(14, "ClassPublic");
			this.fullImageList.Images.SetKeyName(15, "ClassWithoutTable");
			this.fullImageList.Images.SetKeyName(16, "ClassWithTable");
			this.fullImageList.Images.SetKeyName(17, "Confirm");
			this.fullImageList.Images.SetKeyName(18, "Delegate");
			this.fullImageList.Images.SetKeyName(19, "EnumPrivate");
			this.fullImageList.Images.SetKeyName(20, "EnumProtected");
			this.fullImageList.Images.SetKeyName(21, "EnumPublic");
			this.fullImageList.Images.SetKeyName(22, "Enums");
			this.fullImageList.Images.SetKeyName(23, "Event");
			this.fullImageList.Images.SetKeyName(24, "Explorer");
			this.fullImageList.Images.SetKeyName(25, "ExportDB");
			this.fullImageList.Images.SetKeyName(26, "ExportImport");
			this.fullImageList.Images.SetKeyName(27, "Folder_Closed");
			this.fullImageList.Images.SetKeyName(28, "Folder_Open");
			this.fullImageList.Images.SetKeyName(29, "Goto");
			this.fullImageList.Images.SetKeyName(30, "GuiScheme");
			this.fullImageList.Images.SetKeyName(31, "IconGroupPrivate");
			this.fullImageList.Images.SetKeyName(32, "IconGroupProtected");
			this.fullImageList.Images.SetKeyName(33, "IconGroupPublic");
			this.fullImageList.Images.SetKeyName(34, "ImportDB");
			this.fullImageList.Images.SetKeyName(35, "InheritProperty");
			this.fullImageList.Images.SetKeyName(36, "MailTo");
			this.fullImageList.Images.SetKeyName(37, "Menu");
			this.fullImageList.Images.SetKeyName(38, "WizardSubNode");
			this.fullImageList.Images.SetKeyName(39, "MenuItem");
			this.fullImageList.Images.SetKeyName(40, "MenuSeparator");
			this.fullImageList.Images.SetKeyName(41, "MMCulture");
			this.fullImageList.Images.SetKeyName(42, "Notify");
			this.fullImageList.Images.SetKeyName(43, "OwnProperty");
			this.fullImageList.Images.SetKeyName(44, "Perform");
			this.fullImageList.Images.SetKeyName(45, "Presentation");
			this.fullImageList.Images.SetKeyName(46, "PresentationItem");
			this.fullImageList.Images.SetKeyName(47, "PresentationObject");
			this.fullImageList.Images.SetKeyName(48, "PresentationParam");
			this.fullImageList.Images.SetKeyName(49, "Profile");
			this.fullImageList.Images.SetKeyName(50, "Properties");
			this.fullImageList.Images.SetKeyName(51, "PropertyPrivate");
			this.fullImageList.Images.SetKeyName(52, "PropertyProtected");
			this.fullImageList.Images.SetKeyName(53, "PropertyPublic");
			this.fullImageList.Images.SetKeyName(54, "Refuse");
			this.fullImageList.Images.SetKeyName(55, "Report");
			this.fullImageList.Images.SetKeyName(56, "ReportActive");
			this.fullImageList.Images.SetKeyName(57, "ReportPlan");
			this.fullImageList.Images.SetKeyName(58, "ReportRetired");
			this.fullImageList.Images.SetKeyName(59, "SolutionManager");
			this.fullImageList.Images.SetKeyName(60, "SqlQuery");
			this.fullImageList.Images.SetKeyName(61, "StartWorkflow");
			this.fullImageList.Images.SetKeyName(62, "StateMonitor");
			this.fullImageList.Images.SetKeyName(63, "Step");
			this.fullImageList.Images.SetKeyName(64, "TextTemplateLocale");
			this.fullImageList.Images.SetKeyName(65, "TextTemplatePrivate");
			this.fullImageList.Images.SetKeyName(66, "TextTemplateProtected");
			this.fullImageList.Images.SetKeyName(67, "TextTemplatePublic");
			this.fullImageList.Images.SetKeyName(68, "ViewEntry");
			this.fullImageList.Images.SetKeyName(69, "VisibilityRule");
			this.fullImageList.Images.SetKeyName(70, "Warning");
			this.fullImageList.Images.SetKeyName(71, "XmlObjectPublic");
			this.fullImageList.Images.SetKeyName(72, "WorkflowActive");
			this.fullImageList.Images.SetKeyName(73, "WorkflowExpand");
			this.fullImageList.Images.SetKeyName(74, "WorkflowPlan");
			this.fullImageList.Images.SetKeyName(75, "WorkflowRetired");
			this.fullImageList.Images.SetKeyName(76, "WorkflowTemplate");
			this.fullImageList.Images.SetKeyName(77, "XmlObjectPrivate");
			this.fullImageList.Images.SetKeyName(78, "XmlObjectProtected");
			this.fullImageList.Images.SetKeyName(79, "ReportActive_private");
			this.fullImageList.Images.SetKeyName(80, "ReportActive_protected");
			this.fullImageList.Images.SetKeyName(81, "ReportActive_public");
			this.fullImageList.Images.SetKeyName(82, "ReportPlan_private");
			this.fullImageList.Images.SetKeyName(83, "ReportPlan_protected");
			this.fullImageList.Images.SetKeyName(84, "ReportPlan_public");
			this.fullImageList.Images.SetKeyName(85, "ReportRetired_private");
			this.fullImageList.Images.SetKeyName(86, "ReportRetired_protected");
			this.fullImageList.Images.SetKeyName(87, "ReportRetired_public");
			this.fullImageList.Images.SetKeyName(88, "StepAction");
			this.fullImageList.Images.SetKeyName(89, "StepCondition");
			this.fullImageList.Images.SetKeyName(90, "DiagramDefinition_Private");
			this.fullImageList.Images.SetKeyName(91, "DiagramDefinition_Protected");
			this.fullImageList.Images.SetKeyName(92, "DiagramDefinition_Public");
			this.fullImageList.Images.SetKeyName(93, "CustomEditorPrivate");
			this.fullImageList.Images.SetKeyName(94, "CustomEditorProtected");
			this.fullImageList.Images.SetKeyName(95, "CustomEditorPublic");
			this.fullImageList.Images.SetKeyName(96, "ObjectCockpit");
			this.fullImageList.Images.SetKeyName(97, "ObjectView");
			this.fullImageList.Images.SetKeyName(98, "ObjectViewPrivate");
			this.fullImageList.Images.SetKeyName(99, "ObjectViewProtected");
			this.fullImageList.Images.SetKeyName(100, "ObjectViewPublic");
			this.fullImageList.Images.SetKeyName(101, "View");
			this.fullImageList.Images.SetKeyName(102, "Wizard");
			this.fullImageList.Images.SetKeyName(103, "WizardPrivate");
			this.fullImageList.Images.SetKeyName(104, "WizardProtected");
			this.fullImageList.Images.SetKeyName(105, "WizardPublic");
			this.fullImageList.Images.SetKeyName(106, "Workspace");
			this.fullImageList.Images.SetKeyName(107, "ClassSettingsPrivate");
			this.fullImageList.Images.SetKeyName(108, "ClassSettingsProtected");
			this.fullImageList.Images.SetKeyName(109, "ClassSettingsPublic");
			this.fullImageList.Images.SetKeyName(110, "ViewSchemePrivate");
			this.fullImageList.Images.SetKeyName(111, "ViewSchemeProtected");
			this.fullImageList.Images.SetKeyName(112, "ViewSchemePublic"); 
            this.ResumeLayout(false);
        }

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="ZalsaLioDiagramToolTree"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// The cursor is released only on the disposing path, and base disposal runs in either
			// case.
			if (disposing && explorerCursor != null)
			{
				explorerCursor.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// On got focus.
		/// </summary>
		/// <param name="e">An event argument.</param>
		protected override void OnGotFocus(EventArgs e)
		{
			// GotFocus is raised, and the selected node's object is loaded into the property grid.
			base.OnGotFocus(e);
			System.Windows.Forms.TreeNode tn = this.SelectedNode;
			dtm.SetPropertyGridObject(tn);
			this.Focus();
		}

		/// <summary>
		/// On after select.
		/// </summary>
		/// <param name="e">An event argument.</param>
		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect(e);
			TreeNode tn = e.Node;
			dtm.SetPropertyGridObject(tn);
			SetGridCaption();
			this.Focus();
		}

		/// <summary>
		/// On double click.
		/// </summary>
		/// <param name="e">An event argument.</param>
		protected override void OnDoubleClick(EventArgs e)
		{
			// Base handling runs first, so ordinary DoubleClick subscribers fire before the
			// manager acts.
			base.OnDoubleClick(e);
			dtm.OnDoubleClick(e);
		}

		/// <summary>
		/// Raises the MouseDown event.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Context menus need the expand manager; without it right clicks do nothing.
			if (ms.ExpandManager == null)
				return;
			
			if (e.Button != System.Windows.Forms.MouseButtons.Right)
				return;
			// A right click on empty space finds no node and returns, so the selection and grid
			// stay unchanged.
			TreeNode clickedNode = this.GetNodeAt(e.X, e.Y);
			if (clickedNode == null)
				return;
			// The clicked node becomes selected before the menu is filled, so menu and property
			// grid refer to the same node.
			this.SelectedNode = clickedNode;
			// A new menu is built on each right click and shown at the click point, in the tree's
			// coordinates.
			this.currentContextMenu = new AlfaContextMenu();
			dtm.FillContextMenu(currentContextMenu, clickedNode);
			currentContextMenu.Show(this, new Point(e.X, e.Y));

			return;
		}
	}
}
