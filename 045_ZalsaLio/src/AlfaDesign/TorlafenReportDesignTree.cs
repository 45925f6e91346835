/*
 * Shows report definitions as a tree and hands node behaviour to the ReportDesignTreeManager
 * created in the constructor and kept in dtm. Focus, select, double-click and right-click events
 * reach that manager after base handling, so every handler relies on dtm being set.
 */
namespace AlfaDesign;

using QuanoLix;
using AlfaCore;
using BellaTra;
using System;
using System.Windows.Forms;

/// <summary>
/// Tree panel for report definitions; selection and focus push the chosen node to the property grid
/// through dtm, and right-click builds a context menu for the node under the cursor.
/// </summary>
public class AlfaReportDesignTree : AlfaDesignExplorer
{
	/// <summary> 
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer? components;

	/// <summary>
	/// InitializeComponent runs first so fullImageList has its key names before it becomes
	/// ImageList; bAllowPublications is only passed on to the manager.
	/// </summary>
	public AlfaReportDesignTree( AlfaDesignManager aDesignManager,bool bAllowPublications) : base(aDesignManager)
	{
		InitializeComponent();
		Cursor = Cursors.Default;
		Dock = DockStyle.Fill;
		Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F );
		FullRowSelect = true;
		HideSelection = false;
		Size = new System.Drawing.Size( 192, 309 );
		BackColor = System.Drawing.ColorTranslator.FromHtml( "#FFFFF5" );
		AllowDrop = true;
		// Node image keys are looked up by the names set in InitializeComponent, so a renamed key
		// leaves nodes without their icon.
		ImageList = fullImageList;
		dtm = new ReportDesignTreeManager( AlfaRunTimeEnv.ModelSource, this, bAllowPublications );				
	}

	public AlfaModelSource	MS 	{ get { return AlfaRunTimeEnv.ModelSource; } }

	protected override void OnGotFocus(EventArgs e)
	{
		base.OnGotFocus(e);
		TreeNode node = SelectedNode;
		// SelectedNode is null when nothing is selected, and that null is passed on as is.
		dtm.SetPropertyGridObject(node);
		Focus();
	}

	protected override void OnAfterSelect(TreeViewEventArgs e)
	{
		base.OnAfterSelect(e);
		TreeNode	node = e.Node;
		dtm.SetPropertyGridObject( node );
		// The caption is refreshed after the grid object changes, so it follows the newly selected
		// node.
		SetGridCaption();
		Focus();
	}

	protected override void OnDoubleClick( EventArgs e )
	{
		base.OnDoubleClick( e );
		dtm.OnDoubleClick( e );
	}


	protected override void OnMouseDown( MouseEventArgs e )
	{
		base.OnMouseDown( e );
		
		// Only the right button opens a menu; other clicks end after base handling.
		if( e.Button != System.Windows.Forms.MouseButtons.Right )
			return;
		TreeNode	node = GetNodeAt( e.X, e.Y ) ;
		// Clicking empty space yields no node, so no menu appears.
		if( node == null )
			return;
			
		// Selecting the node first runs OnAfterSelect, so the grid already shows this node before
		// its menu opens.
		SelectedNode = node;
		// Each right-click builds a fresh menu and keeps it in currentContextMenu.
		currentContextMenu = new AlfaContextMenu();
		dtm.FillContextMenu( currentContextMenu, node );
		currentContextMenu.Show( this, new System.Drawing.Point( e.X, e.Y ) );
	}

	public override object?	GetEmbeddedObjectOwner( IDefAttributes aDef )
	{
		// The cast holds only while dtm is the ReportDesignTreeManager set in the constructor.
		return( ((ReportDesignTreeManager)dtm).GetEmbeddedObjectOwner( aDef ) );
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// components is disposed only on an explicit dispose, while base.Dispose runs in both
		// cases.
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
		var resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaReportDesignTree));
		SuspendLayout();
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
		this.fullImageList.Images.SetKeyName(101, "ReportActive_private");
		this.fullImageList.Images.SetKeyName(102, "ReportActive_protected");
		this.fullImageList.Images.SetKeyName(103, "ReportActive_public");
		this.fullImageList.Images.SetKeyName(104, "ReportPlan_private");
		this.fullImageList.Images.SetKeyName(105, "ReportPlan_protected");
		this.fullImageList.Images.SetKeyName(106, "ReportPlan_public");
		this.fullImageList.Images.SetKeyName(107, "ReportRetired_private");
		this.fullImageList.Images.SetKeyName(108, "ReportRetired_protected");
		this.fullImageList.Images.SetKeyName(109, "ReportRetired_public");
		this.fullImageList.Images.SetKeyName(110, "StepAction");
		this.fullImageList.Images.SetKeyName(111, "StepCondition");
		this.fullImageList.Images.SetKeyName(112, "ReportFolder");
		this.fullImageList.Images.SetKeyName(113, "ReportFolder_private");
		this.fullImageList.Images.SetKeyName(114, "ReportFolder_protected");
		this.fullImageList.Images.SetKeyName(115, "SecView");
		this.fullImageList.Images.SetKeyName(116, "SecondaryView");
		this.fullImageList.Images.SetKeyName(117, "CustomEditorPrivate");
		this.fullImageList.Images.SetKeyName(118, "CustomEditorProtected");
		this.fullImageList.Images.SetKeyName(119, "CustomEditorPublic");
		this.fullImageList.Images.SetKeyName(120, "ObjectCockpit");
		this.fullImageList.Images.SetKeyName(121, "ObjectView");
		this.fullImageList.Images.SetKeyName(122, "ObjectViewPrivate");
		this.fullImageList.Images.SetKeyName(123, "ObjectViewProtected");
		this.fullImageList.Images.SetKeyName(124, "ObjectViewPublic");
		this.fullImageList.Images.SetKeyName(125, "View");
		this.fullImageList.Images.SetKeyName(126, "WizardPrivate");
		this.fullImageList.Images.SetKeyName(127, "WizardProtected");
		this.fullImageList.Images.SetKeyName(128, "WizardPublic");
		this.fullImageList.Images.SetKeyName(129, "Workspace");
		this.fullImageList.Images.SetKeyName(130, "ClassSettingsPrivate");
		this.fullImageList.Images.SetKeyName(131, "ClassSettingsProtected");
		this.fullImageList.Images.SetKeyName(132, "ClassSettingsPublic");
		this.fullImageList.Images.SetKeyName(133, "ViewSchemePrivate");
		this.fullImageList.Images.SetKeyName(134, "ViewSchemeProtected");
		this.fullImageList.Images.SetKeyName(135, "ViewSchemePublic");
		this.fullImageList.Images.SetKeyName(136, "AuditKeyPrivate");
		this.fullImageList.Images.SetKeyName(137, "AuditKeyProtected");
		this.fullImageList.Images.SetKeyName(138, "AuditKeyPublic");
		this.fullImageList.Images.SetKeyName(139, "ClassKeyPrivate");
		this.fullImageList.Images.SetKeyName(140, "ClassKeyProtected");
		this.fullImageList.Images.SetKeyName(141, "ClassKeyPublic");
		// 
		// TorlafenReportDesignTree
		// 
		this.AllowDrop = true;
		ResumeLayout(false);
	}
	#endregion
}
