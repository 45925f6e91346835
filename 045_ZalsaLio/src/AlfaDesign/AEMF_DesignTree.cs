/*
 * A design-explorer tree panel that sets up its image list and look, then hands focus, selection,
 * double-click and mouse events to an AEMF_DesignTreeManager. The constructor copies a few named
 * images out of the list it inherits, lets InitializeComponent reload that list from the designer
 * stream, and then appends the copied images. Each focus or selection change sends the node to the
 * property grid through the manager. A right click first selects the node and lets the manager see
 * the click, then builds a new context menu for that node.
 */
namespace AlfaDesign;

using QuanoLix;
using QuanoLix.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BellaTra;

/// <summary>Design Tree - a panel listing the objects defined in the solution structure</summary>
public class AEMF_DesignTree: AlfaDesignExplorer
{
	private System.ComponentModel.IContainer components;

	/// <summary>TreeView constructor</summary>
	public AEMF_DesignTree(BellaTra.AlfaDesignManager aDesignManager) : base(aDesignManager)
	{
		//Additional form initializations
		{
			// Include into full image list all res images referenced by panel tree constructor
			var baseInstImages = fullImageList.Images;
			// Only images that the inherited list already holds under these names can be carried
			// across.
			var resListToTransfer = new[] { "TableUsage", "TableReadUsage", "TableWriteUsage", "TableUsage" }.ToEnumerable();
			var resNamesExist = resListToTransfer.Where(imgName => baseInstImages.ContainsKey(imgName)).ToArray();
			// Images are collected here, before InitializeComponent replaces the list's image
			// stream; names the list does not hold are skipped.
			var resListExist = resNamesExist.Select(imgName => new KeyValuePair<string, Image>(imgName, baseInstImages[imgName])).ToArray();

			// This loads the designer image stream, which replaces every image that was in
			// fullImageList.
			InitializeComponent();

			this.Cursor = Cursors.Default;
			this.Dock = DockStyle.Fill;
			this.Font = new Font("Microsoft Sans Serif", 8.25f);
			this.FullRowSelect = true;
			// Keeps the selected node highlighted while another control has focus.
			this.HideSelection = false;
			// Dock is Fill, so once the tree has a parent this size only serves as the starting
			// size.
			this.Size = new System.Drawing.Size(192, 309);
			this.BackColor = ColorTranslator.FromHtml("#FFFFF5");
			this.AllowDrop = true;

			// Add missing res images
			var thisImages = fullImageList.Images;
			// The key check keeps a name already in the designer set, or listed twice, from being
			// added again.
			foreach (var kv in resListExist.Where(kv => !thisImages.ContainsKey(kv.Key)))
			{
				// New images go after the designer keys, so the designer indices 0 to 214 stay
				// valid.
				thisImages.Add(kv.Key, kv.Value);
			}
		}
		// Set component properties
		this.ImageList = fullImageList;       // Need because of particular sorting order
											  // Get managers
		dtm = new AEMF_DesignTreeManager(ms, this);
		AllowRereadFromDb = true;
	}

	/// <summary>Handle gain of focus</summary>
	protected override void OnGotFocus(System.EventArgs e)
	{
		base.OnGotFocus(e);
		TreeNode tn = this.SelectedNode;
		// The grid follows this tree's selection each time focus returns; tn is null when no node
		// is selected.
		dtm.SetPropertyGridObject(tn);
		this.Focus();       // Set focus immediately
	}

	/// <summary>Handle selection</summary>
	protected override void OnAfterSelect(TreeViewEventArgs e)
	{
		base.OnAfterSelect(e);
		TreeNode tn = e.Node;
		// Uses the node from the event arguments, which is the node that has just been selected.
		dtm.SetPropertyGridObject(tn);
		SetGridCaption();
		this.Focus();       // Set focus immediately
	}

	/// <summary>Handle double click</summary>
	protected override void OnDoubleClick(System.EventArgs e)
	{
		base.OnDoubleClick(e);
		// The base handler runs first, then the manager handles the double-click.
		dtm.OnDoubleClick(e);
	}

	///<summary>Handle mouse down (show menu)</summary>
	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		// A click on empty space selects nothing and opens no menu.
		TreeNode tn = this.GetNodeAt(e.X, e.Y);
		// The right-click menu is only built for a node under the cursor.
		if (tn == null) return;
		this.SelectedNode = tn;     // Unlike GetNodeInfo, GetNodeAt does not set selected
		dtm.OnMouseDown(e);             // First manager needs update
		// Only the right button opens a menu, and only after the manager has seen the click.
		if (e.Button != MouseButtons.Right) return;
		// Get list of context menu items
		currentContextMenu = new AlfaContextMenu();
		// A new menu is created on every right click and replaces the previous one, so its items
		// always match the clicked node.
		dtm.FillContextMenu(currentContextMenu, tn);
		// Display context menu
		currentContextMenu.Show(this, new Point(e.X, e.Y));
	}

	/// <summary>Reread from database</summary>
	protected override void CmRereadFromDb(AlfaUniEntry anEntry)
	{
		// Resources and global filters are reread before the rescan so the rebuilt tree uses the
		// fresh data.
		ms.ResourceBundleManager.ReadFromDatabase();        // Get all resources
        ms.GlobalFilterManager_design.ReadFromDatabase();    // Get global filters
        this.RescanTree(null);
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		// components is never assigned in this class, so it can be null here.
		if (disposing && (this.components != null))
		{
			this.components.Dispose();
		}
		// Base disposal runs after the local container, whether disposing is true or false.
		base.Dispose(disposing);
	}

	#region Component Designer generated code

	/// <summary>
	/// Each SetKeyName names the image at that position in the resource stream, so the keys are
	/// only correct while their order matches the stream.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AEMF_DesignTree));
		this.SuspendLayout();
		// 
		// fullImageList
		// 
		this.fullImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("fullImageList.ImageStream")));
		this.fullImageList.Images.SetKeyName(0, "Group");
		this.fullImageList.Images.SetKeyName(1, "Action");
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
		this.fullImageList.Images.SetKeyName(88, "ScriptExecutor");
		this.fullImageList.Images.SetKeyName(89, "MenuButton");
		this.fullImageList.Images.SetKeyName(90, "Mandate");
		this.fullImageList.Images.SetKeyName(91, "Environment");
		this.fullImageList.Images.SetKeyName(92, "PublicationEntry");
		this.fullImageList.Images.SetKeyName(93, "PublicationMapping");
		this.fullImageList.Images.SetKeyName(94, "WordTemplate");
		this.fullImageList.Images.SetKeyName(95, "PublicationDefActive");
		this.fullImageList.Images.SetKeyName(96, "PublicationDefPlan");
		this.fullImageList.Images.SetKeyName(97, "PublicationDefRetired");
		this.fullImageList.Images.SetKeyName(98, "BusinessFunction_private");
		this.fullImageList.Images.SetKeyName(99, "BusinessFunction_protected");
		this.fullImageList.Images.SetKeyName(100, "BusinessFunction_public");
		this.fullImageList.Images.SetKeyName(101, "Event_Adif");
		this.fullImageList.Images.SetKeyName(102, "Event_Adif_active");
		this.fullImageList.Images.SetKeyName(103, "Event_Adif_active_private");
		this.fullImageList.Images.SetKeyName(104, "Event_Adif_active_protected");
		this.fullImageList.Images.SetKeyName(105, "Event_Adif_plan");
		this.fullImageList.Images.SetKeyName(106, "Event_Adif_plan_private");
		this.fullImageList.Images.SetKeyName(107, "Event_Adif_plan_protected");
		this.fullImageList.Images.SetKeyName(108, "Event_Adif_retired");
		this.fullImageList.Images.SetKeyName(109, "Event_Adif_retired_private");
		this.fullImageList.Images.SetKeyName(110, "Event_Adif_retired_protected");
		this.fullImageList.Images.SetKeyName(111, "Event_Api");
		this.fullImageList.Images.SetKeyName(112, "Event_Api_active");
		this.fullImageList.Images.SetKeyName(113, "Event_Api_active_private");
		this.fullImageList.Images.SetKeyName(114, "Event_Api_active_protected");
		this.fullImageList.Images.SetKeyName(115, "Event_Api_plan");
		this.fullImageList.Images.SetKeyName(116, "Event_Api_plan_private");
		this.fullImageList.Images.SetKeyName(117, "Event_Api_plan_protected");
		this.fullImageList.Images.SetKeyName(118, "Event_Api_retired");
		this.fullImageList.Images.SetKeyName(119, "Event_Api_retired_private");
		this.fullImageList.Images.SetKeyName(120, "Event_Api_retired_protected");
		this.fullImageList.Images.SetKeyName(121, "Event_External");
		this.fullImageList.Images.SetKeyName(122, "Event_External_active");
		this.fullImageList.Images.SetKeyName(123, "Event_External_active_private");
		this.fullImageList.Images.SetKeyName(124, "Event_External_active_protected");
		this.fullImageList.Images.SetKeyName(125, "Event_External_plan");
		this.fullImageList.Images.SetKeyName(126, "Event_External_plan_private");
		this.fullImageList.Images.SetKeyName(127, "Event_External_plan_protected");
		this.fullImageList.Images.SetKeyName(128, "Event_External_retired");
		this.fullImageList.Images.SetKeyName(129, "Event_External_retired_private");
		this.fullImageList.Images.SetKeyName(130, "Event_External_retired_protected");
		this.fullImageList.Images.SetKeyName(131, "Event_Workflow");
		this.fullImageList.Images.SetKeyName(132, "Event_Workflow_active");
		this.fullImageList.Images.SetKeyName(133, "Event_Workflow_active_private");
		this.fullImageList.Images.SetKeyName(134, "Event_Workflow_active_protected");
		this.fullImageList.Images.SetKeyName(135, "Event_Workflow_plan");
		this.fullImageList.Images.SetKeyName(136, "Event_Workflow_plan_private");
		this.fullImageList.Images.SetKeyName(137, "Event_Workflow_plan_protected");
		this.fullImageList.Images.SetKeyName(138, "Event_Workflow_retired");
		this.fullImageList.Images.SetKeyName(139, "Event_Workflow_retired_private");
		this.fullImageList.Images.SetKeyName(140, "Event_Workflow_retired_protected");
		this.fullImageList.Images.SetKeyName(141, "ReportActive_private");
		this.fullImageList.Images.SetKeyName(142, "ReportActive_protected");
		this.fullImageList.Images.SetKeyName(143, "ReportActive_public");
		this.fullImageList.Images.SetKeyName(144, "ReportPlan_private");
		this.fullImageList.Images.SetKeyName(145, "ReportPlan_protected");
		this.fullImageList.Images.SetKeyName(146, "ReportPlan_public");
		this.fullImageList.Images.SetKeyName(147, "ReportRetired_private");
		this.fullImageList.Images.SetKeyName(148, "ReportRetired_protected");
		this.fullImageList.Images.SetKeyName(149, "ReportRetired_public");
		this.fullImageList.Images.SetKeyName(150, "Conditions_active");
		this.fullImageList.Images.SetKeyName(151, "Conditions_active_private");
		this.fullImageList.Images.SetKeyName(152, "Conditions_active_protected");
		this.fullImageList.Images.SetKeyName(153, "Conditions_plan");
		this.fullImageList.Images.SetKeyName(154, "Conditions_plan_private");
		this.fullImageList.Images.SetKeyName(155, "Conditions_plan_protected");
		this.fullImageList.Images.SetKeyName(156, "Conditions_retired");
		this.fullImageList.Images.SetKeyName(157, "Conditions_retired_private");
		this.fullImageList.Images.SetKeyName(158, "Conditions_retired_protected");
		this.fullImageList.Images.SetKeyName(159, "StepAction");
		this.fullImageList.Images.SetKeyName(160, "StepCondition");
		this.fullImageList.Images.SetKeyName(161, "Event_Task");
		this.fullImageList.Images.SetKeyName(162, "Event_Task_active");
		this.fullImageList.Images.SetKeyName(163, "Event_Task_active_private");
		this.fullImageList.Images.SetKeyName(164, "Event_Task_active_protected");
		this.fullImageList.Images.SetKeyName(165, "Event_Task_plan");
		this.fullImageList.Images.SetKeyName(166, "Event_Task_plan_private");
		this.fullImageList.Images.SetKeyName(167, "Event_Task_plan_protected");
		this.fullImageList.Images.SetKeyName(168, "Event_Task_retired");
		this.fullImageList.Images.SetKeyName(169, "Event_Task_retired_private");
		this.fullImageList.Images.SetKeyName(170, "Event_Task_retired_protected");
		this.fullImageList.Images.SetKeyName(171, "Event_Publication");
		this.fullImageList.Images.SetKeyName(172, "Event_Publication_active");
		this.fullImageList.Images.SetKeyName(173, "Event_Publication_active_protected");
		this.fullImageList.Images.SetKeyName(174, "Event_Publication_plan");
		this.fullImageList.Images.SetKeyName(175, "Event_Publication_plan_private");
		this.fullImageList.Images.SetKeyName(176, "Event_Publication_plan_protected");
		this.fullImageList.Images.SetKeyName(177, "Event_Publication_private");
		this.fullImageList.Images.SetKeyName(178, "Event_Publication_retired");
		this.fullImageList.Images.SetKeyName(179, "Event_Publication_retired_private");
		this.fullImageList.Images.SetKeyName(180, "Event_Publication_retired_protected");
		this.fullImageList.Images.SetKeyName(181, "Event_Publication_active_private");
		this.fullImageList.Images.SetKeyName(182, "CustomEditorPrivate");
		this.fullImageList.Images.SetKeyName(183, "CustomEditorProtected");
		this.fullImageList.Images.SetKeyName(184, "CustomEditorPublic");
		this.fullImageList.Images.SetKeyName(185, "ObjectCockpit");
		this.fullImageList.Images.SetKeyName(186, "ObjectCockpitDetail");
		this.fullImageList.Images.SetKeyName(187, "ObjectView");
		this.fullImageList.Images.SetKeyName(188, "ObjectViewPrivate");
		this.fullImageList.Images.SetKeyName(189, "ObjectViewProtected");
		this.fullImageList.Images.SetKeyName(190, "ObjectViewPublic");
		this.fullImageList.Images.SetKeyName(191, "View");
		this.fullImageList.Images.SetKeyName(192, "WizardPrivate");
		this.fullImageList.Images.SetKeyName(193, "WizardProtected");
		this.fullImageList.Images.SetKeyName(194, "WizardPublic");
		this.fullImageList.Images.SetKeyName(195, "Workspace");
		this.fullImageList.Images.SetKeyName(196, "ResourceBundles");
		this.fullImageList.Images.SetKeyName(197, "ResourceBundle");
		this.fullImageList.Images.SetKeyName(198, "EventTemplates2");
		this.fullImageList.Images.SetKeyName(199, "EventTemplates");
		this.fullImageList.Images.SetKeyName(200, "BundleResource");
		this.fullImageList.Images.SetKeyName(201, "BundleItem");
		this.fullImageList.Images.SetKeyName(202, "ClassSettingsPrivate");
		this.fullImageList.Images.SetKeyName(203, "ClassSettingsProtected");
		this.fullImageList.Images.SetKeyName(204, "ClassSettingsPublic");
		this.fullImageList.Images.SetKeyName(205, "ViewSchemePrivate");
		this.fullImageList.Images.SetKeyName(206, "ViewSchemeProtected");
		this.fullImageList.Images.SetKeyName(207, "ViewSchemePublic");
		this.fullImageList.Images.SetKeyName(208, "ClassKeyPrivate");
		this.fullImageList.Images.SetKeyName(209, "ClassKeyProtected");
		this.fullImageList.Images.SetKeyName(210, "ClassKeyPublic");
		this.fullImageList.Images.SetKeyName(211, "AuditKeyPrivate");
		this.fullImageList.Images.SetKeyName(212, "AuditKeyProtected");
		this.fullImageList.Images.SetKeyName(213, "AuditKeyPublic");
		this.fullImageList.Images.SetKeyName(214, "GlobalFilterRoot");
		this.AllowDrop = true;
		this.ResumeLayout(false);

	}

	#endregion
}
