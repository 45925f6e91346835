/*
 * Shows a workflow model as a tree in the designer, with icons loaded from resources and node
 * handling passed to a WorkflowTreeManager kept in dtm. Selecting a node or focusing the tree
 * sends the selected node to the manager's property grid. A right click selects the node under the
 * cursor and opens a context menu that the manager fills.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using BellaTra;

namespace AlfaDesign
{
	public class AlfaWorkflowTree : AlfaDesignExplorer
	{
		public AlfaWorkflowTree( AlfaDesignManager aMngr ) : base ( aMngr )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.Cursor = Cursors.Default;

			this.Dock = DockStyle.Fill;
			this.Font = new Font("Microsoft Sans Serif", 8.25F);
			FullRowSelect = true;
			HideSelection = false;
			Size = new System.Drawing.Size(192, 309);

			BackColor = System.Drawing.ColorTranslator.FromHtml( "#FFFFF5" );
			AllowDrop = false;

			this.ImageList = fullImageList;

			// Created last, after the image list is assigned, so the manager can use the tree's
			// icons when it builds nodes.
			dtm = new WorkflowTreeManager( AlfaCore.AlfaRunTimeEnv.ModelSource, this );
		}


		/// <summary>
		/// Loads the image strip from the class resources and names each slot, so node icons can be
		/// picked by key. ResumeLayout(false) skips an immediate layout pass.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaWorkflowTree));

			this.SuspendLayout();

			this.fullImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("fullImageList.ImageStream")));

			this.fullImageList.Images.SetKeyName(0, "Action");
			this.fullImageList.Images.SetKeyName(1, "Group");
			this.fullImageList.Images.SetKeyName(2, "ActiveClassKey");
			this.fullImageList.Images.SetKeyName(3, "Application");
			this.fullImageList.Images.SetKeyName(4, "C#");
			this.fullImageList.Images.SetKeyName(5, "Check");
			this.fullImageList.Images.SetKeyName(6, "Class");
			this.fullImageList.Images.SetKeyName(7, "Classes");
			this.fullImageList.Images.SetKeyName(8, "ClassKey");
			this.fullImageList.Images.SetKeyName(9, "ClassPrivate");
			this.fullImageList.Images.SetKeyName(10, "ClassProtected");
			this.fullImageList.Images.SetKeyName(11, "ClassPublic");
			this.fullImageList.Images.SetKeyName(12, "ClassWithoutTable");
			this.fullImageList.Images.SetKeyName(13, "ClassWithTable");
			this.fullImageList.Images.SetKeyName(14, "Confirm");
			this.fullImageList.Images.SetKeyName(15, "Delegate");
			this.fullImageList.Images.SetKeyName(16, "EnumPrivate");
			this.fullImageList.Images.SetKeyName(17, "EnumProtected");
			this.fullImageList.Images.SetKeyName(18, "EnumPublic");
			this.fullImageList.Images.SetKeyName(19, "Enums");
			this.fullImageList.Images.SetKeyName(20, "Event");
			this.fullImageList.Images.SetKeyName(21, "Explorer");
			this.fullImageList.Images.SetKeyName(22, "ExportDB");
			this.fullImageList.Images.SetKeyName(23, "ExportImport");
			this.fullImageList.Images.SetKeyName(24, "Folder_Closed");
			this.fullImageList.Images.SetKeyName(25, "Folder_Open");
			this.fullImageList.Images.SetKeyName(26, "Goto");
			this.fullImageList.Images.SetKeyName(27, "GuiScheme");
			this.fullImageList.Images.SetKeyName(28, "IconGroupPrivate");
			this.fullImageList.Images.SetKeyName(29, "IconGroupProtected");
			this.fullImageList.Images.SetKeyName(30, "IconGroupPublic");
			this.fullImageList.Images.SetKeyName(31, "ImportDB");
			this.fullImageList.Images.SetKeyName(32, "InheritProperty");
			this.fullImageList.Images.SetKeyName(33, "MailTo");
			this.fullImageList.Images.SetKeyName(34, "Menu");
			this.fullImageList.Images.SetKeyName(35, "WizardSubNode");
			this.fullImageList.Images.SetKeyName(36, "MenuItem");
			this.fullImageList.Images.SetKeyName(37, "MenuSeparator");
			this.fullImageList.Images.SetKeyName(38, "MMCulture");
			this.fullImageList.Images.SetKeyName(39, "Notify");
			this.fullImageList.Images.SetKeyName(40, "OwnProperty");
			this.fullImageList.Images.SetKeyName(41, "Perform");
			this.fullImageList.Images.SetKeyName(42, "Presentation");
			this.fullImageList.Images.SetKeyName(43, "PresentationItem");
			this.fullImageList.Images.SetKeyName(44, "PresentationObject");
			this.fullImageList.Images.SetKeyName(45, "PresentationParam");
			this.fullImageList.Images.SetKeyName(46, "Profile");
			this.fullImageList.Images.SetKeyName(47, "Properties");
			this.fullImageList.Images.SetKeyName(48, "PropertyPrivate");
			this.fullImageList.Images.SetKeyName(49, "PropertyProtected");
			this.fullImageList.Images.SetKeyName(50, "PropertyPublic");
			this.fullImageList.Images.SetKeyName(51, "Refuse");
			this.fullImageList.Images.SetKeyName(52, "Report");
			this.fullImageList.Images.SetKeyName(53, "ReportActive");
			this.fullImageList.Images.SetKeyName(54, "ReportPlan");
			this.fullImageList.Images.SetKeyName(55, "ReportRetired");
			this.fullImageList.Images.SetKeyName(56, "SolutionManager");
			this.fullImageList.Images.SetKeyName(57, "SqlQuery");
			this.fullImageList.Images.SetKeyName(58, "StartWorkflow");
			this.fullImageList.Images.SetKeyName(59, "StateMonitor");
			this.fullImageList.Images.SetKeyName(60, "Step");
			this.fullImageList.Images.SetKeyName(61, "TextTemplateLocale");
			this.fullImageList.Images.SetKeyName(62, "TextTemplatePrivate");
			this.fullImageList.Images.SetKeyName(63, "TextTemplateProtected");
			this.fullImageList.Images.SetKeyName(64, "TextTemplatePublic");
			this.fullImageList.Images.SetKeyName(65, "ViewEntry");
			this.fullImageList.Images.SetKeyName(66, "VisibilityRule");
			this.fullImageList.Images.SetKeyName(67, "Warning");
			this.fullImageList.Images.SetKeyName(68, "XmlObjectPublic");
			this.fullImageList.Images.SetKeyName(69, "WorkflowActive");
			this.fullImageList.Images.SetKeyName(70, "WorkflowExpand");
			this.fullImageList.Images.SetKeyName(71, "WorkflowPlan");
			this.fullImageList.Images.SetKeyName(72, "WorkflowRetired");
			this.fullImageList.Images.SetKeyName(73, "WorkflowTemplate");
			this.fullImageList.Images.SetKeyName(74, "XmlObjectPrivate");
			this.fullImageList.Images.SetKeyName(75, "XmlObjectProtected");
			this.fullImageList.Images.SetKeyName(76, "ToolboxDiagram");
			this.fullImageList.Images.SetKeyName(77, "DiagramDef");
			this.fullImageList.Images.SetKeyName(78, "DiagramDefObject");
			this.fullImageList.Images.SetKeyName(79, "DiagramDefSection");
			this.fullImageList.Images.SetKeyName(80, "Assembly");
			this.fullImageList.Images.SetKeyName(81, "BusinessModulePublic");
			this.fullImageList.Images.SetKeyName(82, "BusinessModuleProtected");
			this.fullImageList.Images.SetKeyName(83, "BusinessModulePrivate");
			this.fullImageList.Images.SetKeyName(84, "BusinessFunction");
			this.fullImageList.Images.SetKeyName(85, "UserProfile");
			this.fullImageList.Images.SetKeyName(86, "UserGroup");
			this.fullImageList.Images.SetKeyName(87, "User");
			this.fullImageList.Images.SetKeyName(88, "Environment");
			this.fullImageList.Images.SetKeyName(89, "MenuButton");
			this.fullImageList.Images.SetKeyName(90, "Mandate");
			this.fullImageList.Images.SetKeyName(91, "ObjectProfile");
			this.fullImageList.Images.SetKeyName(92, "DecisionTreeBranch");
			this.fullImageList.Images.SetKeyName(93, "DecisionTreeNode");
			this.fullImageList.Images.SetKeyName(94, "DecisionTreePublic");
			this.fullImageList.Images.SetKeyName(95, "DecisionTreePrivate");
			this.fullImageList.Images.SetKeyName(96, "DecisionTreeProtected");
			this.fullImageList.Images.SetKeyName(97, "Action_private.png");
			this.fullImageList.Images.SetKeyName(98, "Action_protected");
			this.fullImageList.Images.SetKeyName(99, "Action_public");
			this.fullImageList.Images.SetKeyName(100, "Attribute_active");
			this.fullImageList.Images.SetKeyName(101, "Attribute_plan");
			this.fullImageList.Images.SetKeyName(102, "Attribute_retired");
			this.fullImageList.Images.SetKeyName(103, "BindEntry_active");
			this.fullImageList.Images.SetKeyName(104, "BindEntry_plan");
			this.fullImageList.Images.SetKeyName(105, "BindEntry_retired");
			this.fullImageList.Images.SetKeyName(106, "BusinessFunction_private");
			this.fullImageList.Images.SetKeyName(107, "BusinessFunction_protected");
			this.fullImageList.Images.SetKeyName(108, "BusinessFunction_public");
			this.fullImageList.Images.SetKeyName(109, "CodeEntry_active");
			this.fullImageList.Images.SetKeyName(110, "CodeEntry_plan");
			this.fullImageList.Images.SetKeyName(111, "CodeEntry_retired");
			this.fullImageList.Images.SetKeyName(112, "Command_active");
			this.fullImageList.Images.SetKeyName(113, "Command_plan");
			this.fullImageList.Images.SetKeyName(114, "Command_retired");
			this.fullImageList.Images.SetKeyName(115, "DataEntry_active");
			this.fullImageList.Images.SetKeyName(116, "DataEntry_plan");
			this.fullImageList.Images.SetKeyName(117, "DataEntry_retired");
			this.fullImageList.Images.SetKeyName(118, "ExportScheme_private");
			this.fullImageList.Images.SetKeyName(119, "ExportScheme_protected");
			this.fullImageList.Images.SetKeyName(120, "ExportScheme_public");
			this.fullImageList.Images.SetKeyName(121, "Group_private");
			this.fullImageList.Images.SetKeyName(122, "Group_protected");
			this.fullImageList.Images.SetKeyName(123, "Group_public");
			this.fullImageList.Images.SetKeyName(124, "ImportScheme_private");
			this.fullImageList.Images.SetKeyName(125, "ImportScheme_protected");
			this.fullImageList.Images.SetKeyName(126, "ImportScheme_public");
			this.fullImageList.Images.SetKeyName(127, "Method_active");
			this.fullImageList.Images.SetKeyName(128, "Method_plan");
			this.fullImageList.Images.SetKeyName(129, "Method_retired");
			this.fullImageList.Images.SetKeyName(130, "ReportActive_private");
			this.fullImageList.Images.SetKeyName(131, "ReportActive_protected");
			this.fullImageList.Images.SetKeyName(132, "ReportActive_public");
			this.fullImageList.Images.SetKeyName(133, "ReportPlan_private");
			this.fullImageList.Images.SetKeyName(134, "ReportPlan_protected");
			this.fullImageList.Images.SetKeyName(135, "ReportPlan_public");
			this.fullImageList.Images.SetKeyName(136, "ReportRetired_private");
			this.fullImageList.Images.SetKeyName(137, "ReportRetired_protected");
			this.fullImageList.Images.SetKeyName(138, "ReportRetired_public");
			this.fullImageList.Images.SetKeyName(139, "Table_active");
			this.fullImageList.Images.SetKeyName(140, "Table_plan");
			this.fullImageList.Images.SetKeyName(141, "Table_retired");
			this.fullImageList.Images.SetKeyName(142, "WorkflowActive_private");
			this.fullImageList.Images.SetKeyName(143, "WorkflowActive_protected");
			this.fullImageList.Images.SetKeyName(144, "WorkflowActive_public");
			this.fullImageList.Images.SetKeyName(145, "WorkflowExpand_private");
			this.fullImageList.Images.SetKeyName(146, "WorkflowExpand_protected");
			this.fullImageList.Images.SetKeyName(147, "WorkflowExpand_public");
			this.fullImageList.Images.SetKeyName(148, "WorkflowPlan_private");
			this.fullImageList.Images.SetKeyName(149, "WorkflowPlan_protected");
			this.fullImageList.Images.SetKeyName(150, "WorkflowPlan_public");
			this.fullImageList.Images.SetKeyName(151, "WorkflowRetired_private");
			this.fullImageList.Images.SetKeyName(152, "WorkflowRetired_protected");
			this.fullImageList.Images.SetKeyName(153, "WorkflowRetired_public");
			this.fullImageList.Images.SetKeyName(154, "XML_active");
			this.fullImageList.Images.SetKeyName(155, "XML_plan");
			this.fullImageList.Images.SetKeyName(156, "XML_retired");
			this.fullImageList.Images.SetKeyName(157, "ActiveDirectory");
			this.fullImageList.Images.SetKeyName(158, "Attribute");
			this.fullImageList.Images.SetKeyName(159, "BindEntry");
			this.fullImageList.Images.SetKeyName(160, "CodeEntry");
			this.fullImageList.Images.SetKeyName(161, "Command");
			this.fullImageList.Images.SetKeyName(162, "DataEntry");
			this.fullImageList.Images.SetKeyName(163, "DB");
			this.fullImageList.Images.SetKeyName(164, "DebugEnd");
			this.fullImageList.Images.SetKeyName(165, "DebugState");
			this.fullImageList.Images.SetKeyName(166, "Empty");
			this.fullImageList.Images.SetKeyName(167, "ExecuteSql");
			this.fullImageList.Images.SetKeyName(168, "ExportScheme");
			this.fullImageList.Images.SetKeyName(169, "FileSource");
			this.fullImageList.Images.SetKeyName(170, "Folder");
			this.fullImageList.Images.SetKeyName(171, "ImportScheme");
			this.fullImageList.Images.SetKeyName(172, "Index");
			this.fullImageList.Images.SetKeyName(173, "KeyAttribute");
			this.fullImageList.Images.SetKeyName(174, "Method");
			this.fullImageList.Images.SetKeyName(175, "NewSql");
			this.fullImageList.Images.SetKeyName(176, "Relation");
			this.fullImageList.Images.SetKeyName(177, "StepOver");
			this.fullImageList.Images.SetKeyName(178, "Table");
			this.fullImageList.Images.SetKeyName(179, "WorkflowTemplate");
			this.fullImageList.Images.SetKeyName(180, "XML");
			this.fullImageList.Images.SetKeyName(181, "ActiveDirectory");
			this.fullImageList.Images.SetKeyName(182, "Attribute");
			this.fullImageList.Images.SetKeyName(183, "BindEntry");
			this.fullImageList.Images.SetKeyName(184, "CodeEntry");
			this.fullImageList.Images.SetKeyName(185, "Command");
			this.fullImageList.Images.SetKeyName(186, "DataEntry");
			this.fullImageList.Images.SetKeyName(187, "DebugEnd");
			this.fullImageList.Images.SetKeyName(188, "DebugState");
			this.fullImageList.Images.SetKeyName(189, "Empty");
			this.fullImageList.Images.SetKeyName(190, "ExecuteSql");
			this.fullImageList.Images.SetKeyName(191, "ExportScheme");
			this.fullImageList.Images.SetKeyName(192, "FileSource");
			this.fullImageList.Images.SetKeyName(193, "Folder");
			this.fullImageList.Images.SetKeyName(194, "ImportScheme");
			this.fullImageList.Images.SetKeyName(195, "Index");
			this.fullImageList.Images.SetKeyName(196, "KeyAttribute");
			this.fullImageList.Images.SetKeyName(197, "Method");
			this.fullImageList.Images.SetKeyName(198, "NewSql");
			this.fullImageList.Images.SetKeyName(199, "Relation");
			this.fullImageList.Images.SetKeyName(200, "StepOver");
			this.fullImageList.Images.SetKeyName(201, "Table");
			this.fullImageList.Images.SetKeyName(202, "WorkflowTemplate");
			this.fullImageList.Images.SetKeyName(203, "XML");
			this.fullImageList.Images.SetKeyName(204, "XmlAttribute");
			this.fullImageList.Images.SetKeyName(205, "BusinessFunction_private");
			this.fullImageList.Images.SetKeyName(206, "BusinessFunction_protected");
			this.fullImageList.Images.SetKeyName(207, "BusinessFunction_public");
			this.fullImageList.Images.SetKeyName(208, "Widget");
			this.fullImageList.Images.SetKeyName(209, "StepAction");
			this.fullImageList.Images.SetKeyName(210, "StepCondition");
			this.fullImageList.Images.SetKeyName(211, "CustomEditorPrivate");
			this.fullImageList.Images.SetKeyName(212, "CustomEditorProtected");
			this.fullImageList.Images.SetKeyName(213, "CustomEditorPublic");
			this.fullImageList.Images.SetKeyName(214, "ObjectCockpit");
			this.fullImageList.Images.SetKeyName(215, "ObjectView");
			this.fullImageList.Images.SetKeyName(216, "ObjectViewPrivate");
			this.fullImageList.Images.SetKeyName(217, "ObjectViewProtected");
			this.fullImageList.Images.SetKeyName(218, "ObjectViewPublic");
			this.fullImageList.Images.SetKeyName(219, "View");
			this.fullImageList.Images.SetKeyName(220, "WizardPrivate");
			this.fullImageList.Images.SetKeyName(221, "WizardProtected");
			this.fullImageList.Images.SetKeyName(222, "WizardPublic");
			this.fullImageList.Images.SetKeyName(223, "Workspace");
			this.fullImageList.Images.SetKeyName(224, "ClassSettingsPrivate");
			this.fullImageList.Images.SetKeyName(225, "ClassSettingsProtected");
			this.fullImageList.Images.SetKeyName(226, "ClassSettingsPublic");
			this.fullImageList.Images.SetKeyName(227, "ViewSchemePrivate");
			this.fullImageList.Images.SetKeyName(228, "ViewSchemeProtected");
			this.fullImageList.Images.SetKeyName(229, "ViewSchemePublic");
			this.fullImageList.Images.SetKeyName(230, "AuditKeyPrivate");
			this.fullImageList.Images.SetKeyName(231, "AuditKeyProtected");
			this.fullImageList.Images.SetKeyName(232, "AuditKeyPublic");
			this.fullImageList.Images.SetKeyName(233, "ClassKeyPrivate");
			this.fullImageList.Images.SetKeyName(234, "ClassKeyProtected");
			this.fullImageList.Images.SetKeyName(235, "ClassKeyPublic");
			this.ResumeLayout(false);
		}

		protected override void OnGotFocus(System.EventArgs e)
		{
			// Base got-focus handling runs first, then the grid is pointed at the current selection,
			// which may be null when nothing is selected.
			base.OnGotFocus( e );

			TreeNode lSelectedNode = SelectedNode;
			dtm.SetPropertyGridObject( lSelectedNode );

			this.Focus();
		}


		/// <summary>
		/// After the base raises AfterSelect, the grid and its caption are updated for the new
		/// node, then focus returns to the tree.
		/// </summary>
		protected override void OnAfterSelect( TreeViewEventArgs e )
		{
			base.OnAfterSelect(e);
			dtm.SetPropertyGridObject( SelectedNode );
			SetGridCaption();
			this.Focus();
		}

		// show context menu on mouse down
		// don't do this in OnMouseUp, its very misleading for the user
		protected override void OnMouseDown( System.Windows.Forms.MouseEventArgs e )
		{
			base.OnMouseDown( e );

			// Only the right button opens a menu; other buttons get just the base handling.
			if ( e.Button != MouseButtons.Right ) return;

			// Right click picks the node under the cursor; a click on empty space opens no menu
			// and leaves the current selection unchanged.
			TreeNode lSelectedNode = this.GetNodeAt( e.X, e.Y );
			if ( lSelectedNode == null ) return;

			// Select before filling the menu so the tree, property grid and caption show the same
			// node the menu acts on.
			SelectedNode = lSelectedNode;
			// A new menu is built on each right click, so its entries come from the clicked node
			// and not from an earlier one.
			currentContextMenu = new AlfaContextMenu();
            dtm.FillContextMenu( currentContextMenu, lSelectedNode );

			currentContextMenu.Show( (System.Windows.Forms.Control) this, new Point( e.X, e.Y ) );
		}
    }
}
