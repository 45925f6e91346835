/*
 * An abstract tree-view base for design explorers that hands most tree work to a
 * DesignTreeManager, which it creates in the constructor and disposes with the control. The
 * constructor takes the model source and property grid from the design manager before it builds
 * the tree manager and runs InitializeComponent. InitializeComponent loads the image list and
 * wires the drag, drop and key handlers. Context-menu commands and keyboard shortcuts lead into
 * the same rescan, expand, collapse and find methods. Rename, delete and usage commands work on
 * the runtime model source and report failures in AlfaGui error dialogs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore.ClassModelDefs;
using AlfaCore;
using System.Collections.Generic;
using BellaTra;
using ZendeLin;

namespace AlfaDesign
{
	/// <summary>
	/// Implements INavigateTreeNode by passing each navigate call straight to the tree manager.
	/// Derived explorers can override the virtual menu, command, key and drag hooks.
	/// </summary>
	public abstract class AlfaDesignExplorer : TreeView, INavigateTreeNode
	{
		// Attributes
		protected AlfaDesignManager	designManager;
		/// <summary>
		/// Copied from the design manager at construction. The tree manager is built on this same
		/// source.
		/// </summary>
		protected AlfaModelSource	ms;
		/// <summary>
		/// Starts as the design manager's grid, but the PropertyGrid setter can replace it later.
		/// </summary>
		protected AlfaPropertyGrid	propGrid;

		/// <summary>
		/// Created in InitializeComponent inside the components container, so it is disposed along
		/// with that container.
		/// </summary>
		protected ImageList		fullImageList;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		protected DesignTreeManager dtm;
		protected AlfaDesignTreeContainer treeContainer;
		protected AlfaStrArray      errors = new AlfaStrArray();
		protected AlfaContextMenu   currentContextMenu ;
		/// <summary>
		/// False by default. Only explorers that set it get the "Reread from Database" menu entry.
		/// </summary>
		protected bool              AllowRereadFromDb;
		public string               Caption = "";

		// Contructors
		public AlfaDesignExplorer(AlfaDesignManager aMngr)
		{
			designManager	= aMngr;
			ms				= aMngr.ModelSource;
			propGrid		= aMngr.PropertyGrid;

			// The tree manager is created before InitializeComponent and is given this tree, so ms
			// must already be set from the manager.
			dtm = new DesignTreeManager(ms, this);

			InitializeComponent();
		}

		public DesignTreeManager TreeManager
		{
			get
			{
				return dtm;
			}
		}


		public AlfaModelSource ModelSource
		{
			get
			{
				return ms;
			}
		}

		/// <summary>
		/// Looked up through the expand manager on every call rather than cached, so it follows any
		/// change to that manager.
		/// </summary>
		public AlfaClassModelDesignManager MMManager
		{
			get
			{
				return ms.ExpandManager.ClassModelManager;
			}
		}

		/// <summary>
		/// Forwarded to the tree manager, which keeps the changed state.
		/// </summary>
		public virtual void SetMetaModelChanged()
		{
			dtm.SetMetaModelChanged();
		}

		public virtual void SaveMetaModel()
		{
			dtm.SaveMetaModel();
		}

		// Methods
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager r = new ComponentResourceManager(typeof(AlfaDesignExplorer));
			this.fullImageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// fullImageList
			// 
			this.fullImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(r.GetObject("fullImageList.ImageStream")));
			this.fullImageList.TransparentColor = System.Drawing.Color.Transparent;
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
			this.fullImageList.Images.SetKeyName(211, "LicenseItem");
			this.fullImageList.Images.SetKeyName(212, "LicensePolicyItem");
			this.fullImageList.Images.SetKeyName(213, "LicenseTemplate_Active");
			this.fullImageList.Images.SetKeyName(214, "LicenseTemplate_Retired");
			this.fullImageList.Images.SetKeyName(215, "TableReadUsage");
			this.fullImageList.Images.SetKeyName(216, "TableUsage");
			this.fullImageList.Images.SetKeyName(217, "TableWriteUsage");
			this.fullImageList.Images.SetKeyName(218, "TableWriteUsagewithIndexUpdates");
			this.fullImageList.Images.SetKeyName(219, "CustomEditorPrivate");
			this.fullImageList.Images.SetKeyName(220, "CustomEditorProtected");
			this.fullImageList.Images.SetKeyName(221, "CustomEditorPublic");
			this.fullImageList.Images.SetKeyName(222, "ObjectCockpit");
			this.fullImageList.Images.SetKeyName(223, "ObjectView");
			this.fullImageList.Images.SetKeyName(224, "ObjectViewPrivate");
			this.fullImageList.Images.SetKeyName(225, "ObjectViewProtected");
			this.fullImageList.Images.SetKeyName(226, "ObjectViewPublic");
			this.fullImageList.Images.SetKeyName(227, "View");
			this.fullImageList.Images.SetKeyName(228, "Workspace");
			this.fullImageList.Images.SetKeyName(229, "WizardPrivate");
			this.fullImageList.Images.SetKeyName(230, "WizardProtected");
			this.fullImageList.Images.SetKeyName(231, "WizardPublic");
			this.fullImageList.Images.SetKeyName(232, "ClassSettingsPrivate");
			this.fullImageList.Images.SetKeyName(233, "ClassSettingsProtected");
			this.fullImageList.Images.SetKeyName(234, "ClassSettingsPublic");
			this.fullImageList.Images.SetKeyName(235, "ViewSchemePrivate");
			this.fullImageList.Images.SetKeyName(236, "ViewSchemeProtected");
			this.fullImageList.Images.SetKeyName(237, "ViewSchemePublic");
			this.fullImageList.Images.SetKeyName(238, "AuditKeyPrivate.png");
			this.fullImageList.Images.SetKeyName(239, "AuditKeyProtected.png");
			this.fullImageList.Images.SetKeyName(240, "AuditKeyPublic.png");
			this.fullImageList.Images.SetKeyName(241, "ClassKeyPrivate.png");
			this.fullImageList.Images.SetKeyName(242, "ClassKeyProtected.png");
			this.fullImageList.Images.SetKeyName(243, "ClassKeyPublic.png");
			this.LineColor = System.Drawing.Color.Black;
			this.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnItemDrag);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.ResumeLayout(false);

		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
				// The tree manager is disposed with the control because it is created and owned
				// here.
				if (dtm != null)
				{
					dtm.Dispose();
				}
			}
			// The base TreeView is disposed on both paths, whether or not managed members were
			// released above.
			base.Dispose( disposing );
		}


		public AlfaDesignTreeContainer TreeContainer
		{
			get
			{
				return treeContainer;
			}
			set
			{
				treeContainer = value;
			}
		}

		public AlfaPropertyGrid PropertyGrid
		{
			get
			{
				return propGrid;
			}
			set
			{
				propGrid = value;
			}
		}

		public AlfaDesignManager DesignManager
		{
			get
			{
				return designManager;
			}
		}

		public string GetNodeHelpImage(TreeNode aNode)
		{
			// Returns "" when the tag is null, a TorlafenReference or a TorlafenRefImage.
			// Otherwise the name is the runtime explorer class name, an underscore, then the
			// string tag itself or the tag's type name, e.g. "MyExplorer_Table".
			string image = "";
			string className = GetType().Name;
			
			if ((aNode.Tag != null) && ((!(aNode.Tag is AlfaReference)) && (!(aNode.Tag is AlfaRefImage))))
			{
				image = className + "_";
				if (aNode.Tag is string)
				{
					image += aNode.Tag.ToString();
				}
				else
				{
					image += aNode.Tag.GetType().Name;
				}
			}
			return image;
		}

		private void GetNodeHelpImage(TreeNode aNode, Hashtable aHash)
		{
			string image = GetNodeHelpImage(aNode);
			
			// Each help image name is entered once, keyed by name with the value name + ".html",
			// so a node type that occurs many times yields one entry.
			if (!string.IsNullOrEmpty(image) && !aHash.Contains(image))
			{
				aHash.Add(image, image + ".html");
			}

			// Recurses into every child whether or not it is expanded, so the whole loaded subtree
			// is collected.
			for (int i = 0; i < aNode.Nodes.Count; i++)
			{
				GetNodeHelpImage(aNode.Nodes[i], aHash);
			}
		}

		/// <summary>
		/// Walks from each root node. The caller's hash collects entries across all roots and
		/// across repeated calls, because keys already present are skipped.
		/// </summary>
		public virtual void GetExplorerNodeHelpImages(Hashtable aHash)
		{
			for (int i = 0; i < this.Nodes.Count; i++)
			{
				GetNodeHelpImage(Nodes[i], aHash);
			}
		}

		protected virtual void SetGridCaption()
		{
			designManager.SetGridCaption("");

			if ((propGrid == null) || (propGrid.SelectedObject == null))
			 return;
			// The caption is cleared first so it stays empty when nothing is selected in the grid.
			// Developers also see the template grid name, e.g. "Orders (ClassDef_Grid)".
			string ctn = SelectedNode.Text;
			if ((ms.ExpandManager.IsDeveloper))
			{
				// The template class name comes from the grid's object descriptor, so it names the
				// grid template and not the tree node.
				string t = propGrid.ObjectDescriptor.TemplateClassName;
				designManager.SetGridCaption(ctn + " (" + t + "_Grid)");
			}
			else
			{
				designManager.SetGridCaption(ctn);
			}
		}

		/// <summary>
		/// Paired with ExpandSelectionPath around a rescan in CmRescanTree, so the selected
		/// position survives the rebuild.
		/// </summary>
		protected AlfaIntArray GetSelectionPath()
		{
			return dtm.GetSelectionPath();
		}

		protected void ExpandSelectionPath(AlfaIntArray anArray)
		{
			dtm.ExpandSelectionPath(anArray);
		}

		virtual public void	AddNavigationMenu(AlfaContextMenu aMenu)
		{
			// This one separator entry is created up front and added between the tree commands and
			// the Navigation submenu.
			AlfaUniEntry entry = new AlfaUniEntry("-", "-", null, false);

			// Tree
			AlfaUniEntry trMenu = new AlfaUniEntry("RescanTree", Tr.Translate("Rescan Tree"), null, false);
			trMenu.Handler += new ActionHandler(CmRescanTree);
			aMenu.AddEntry(trMenu);

			// The reread entry appears only in explorers that set AllowRereadFromDb.
			if (AllowRereadFromDb)
			{
				aMenu.Add(Tr.Translate("Reread from Database"), new ActionHandler(CmRereadFromDb), 
					new ItemEnabler(CeRereadFromDb));
			}

			aMenu.AddEntry(entry);

			// Navigation
			AlfaUniEntry gotToMenu = new AlfaUniEntry("Navigation", Tr.Translate("Navigation"), null, false);
			aMenu.AddEntry(gotToMenu);

			// Expand All, Collapse All and Find Node are children of the Navigation entry, not
			// top-level menu items.
			trMenu = new AlfaUniEntry("ExpandAll", Tr.Translate("Expand All"), null, false);
			trMenu.Handler += new ActionHandler(CmExpandAll);
			gotToMenu.AddEntry(trMenu);

			trMenu = new AlfaUniEntry("CollapseAll", Tr.Translate("Collapse All"), null, false);
			trMenu.Handler += new ActionHandler(CmCollapseAll);
			gotToMenu.AddEntry(trMenu);

			trMenu = new AlfaUniEntry("FindNode", Tr.Translate("Find Node"), null, false);
			trMenu.Shortcut = (Keys.Control | Keys.F);
			trMenu.Handler += new ActionHandler(CmFindNode);
			gotToMenu.AddEntry(trMenu);
		}

		virtual protected void CmCollapseAll(AlfaUniEntry anEntry)
		{
			if (SelectedNode != null)
			{
				// BeginUpdate/EndUpdate keep the tree from redrawing for every node while the
				// subtree is changed recursively.
				BeginUpdate();
				CollapseNode(SelectedNode);
				EndUpdate();
			}
		}

		/// <summary>
		/// Expands aNode and every descendant, depth first.
		/// </summary>
		virtual public void ExpandNode(TreeNode aNode)
		{
			aNode.Expand();
			for (int i = 0;i < aNode.Nodes.Count; i++)
			{
				ExpandNode(aNode.Nodes[i]);
			}
		}

		virtual public void CollapseNode(TreeNode aNode)
		{
			// The parent collapses before its children, so descendants are collapsed too and stay
			// collapsed when the parent is expanded again.
			aNode.Collapse();
			for (int i = 0; i < aNode.Nodes.Count; i++)
			{
				CollapseNode(aNode.Nodes[i]);
			}
		}

		virtual protected void CmExpandAll(AlfaUniEntry anEntry)
		{
			if (SelectedNode != null)
			{
				BeginUpdate();
				ExpandNode(SelectedNode);
				EndUpdate();
			}
		}

		public void CmStartAssistant(AlfaUniEntry entry)
		{
			try
			{
				// A preprocessing error aborts with an exception shown below. A non-empty,
				// non-error state is a warning the user may decline.
				ErrorState state = ms.ExpandManager.AssistantManager.PreprocessStartAssistant(SelectedNode.Tag as IAssistantOwner);
				if (state.IsError)
				{
					throw new Exception(state.Message);
				}
				else if (!state.IsEmpty && !AlfaGui.ShowWarningYesNo(state.Message))
				{
					return;
				}

				// Only definition tags open the design page. For other tags the command ends
				// quietly after preprocessing.
				if (SelectedNode.Tag is IDefAttributes)
				{
					IDefAttributes def = (IDefAttributes)SelectedNode.Tag;
					string defType = DefTypes.GetDefType(def);
					// Context is "<defType>|<name>&UserName=<user>", passed as the value of
					// Design_StartAssistant in the query string.
					string context = defType + "|" + def.Name + "&UserName=" + ms.User.Name;
					DesignManager.OpenWebAppDesignPage("?Design_StartAssistant=" + context);
				}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		virtual protected void CmFindNode(AlfaUniEntry anEntry)
		{
			// The dialog is modal and is disposed once it closes.
			FindTreeNodeDlg dlg = new FindTreeNodeDlg();
			dlg.Tree = this;
			dlg.ShowDialog();
			dlg.Dispose();
		}

		virtual protected void CmFindNextNode()
		{
			// This dialog is never shown. Its find-next handler runs directly against this tree
			// from the current selection.
			FindTreeNodeDlg dlg = new FindTreeNodeDlg();
			dlg.Tree = this;
			// Starting from the current selection lets F3 continue the search past the last found
			// node without opening the dialog.
			dlg.StartNode = SelectedNode;
			dlg.OnFindNext(dlg, new EventArgs());
		}


		/// <summary>
		/// The rescan commands pass null here. Derived explorers can override this to react to a
		/// specific object.
		/// </summary>
		virtual public void RescanTree(object anObj)
		{
			dtm.RescanTree(anObj);
		}

		/// <summary>
		/// This function rescans the tree but restores the expansion status and selection after the rescan.
		/// </summary>
		virtual public void RescanAndRestoreTree()
		{
			// get the current expanded nodes

			DesignObjectInfoArray expObjArray = new DesignObjectInfoArray();
			// Expanded nodes are recorded as design object infos before the rescan and re-expanded
			// by matching against the rebuilt nodes.
			dtm.GetExpandedNodes(dtm.Nodes, expObjArray);
			dtm.RescanTree(null);
			// Expansion is restored but the selection is not, since only expanded nodes were
			// recorded.
			ExpandNodes(expObjArray);

			// open the previosly opened nodes
		}

		/// <summary>
		/// Expand a branch of the tree.
		/// </summary>
		virtual public void ExpandNodes(DesignObjectInfoArray array)
		{
			dtm.ExpandNodes(dtm.Nodes, array);
		}

		virtual protected void CmRescanTree(AlfaUniEntry anEntry)
		{
			// The selection path is taken before the rescan, which rebuilds the nodes, and
			// replayed afterwards so the user keeps the selected position.
			AlfaIntArray selPath = GetSelectionPath();
			RescanTree(null);
			ExpandSelectionPath(selPath);
		}

		/// <summary>
		/// Does nothing in the base class. Explorers that set AllowRereadFromDb override this.
		/// </summary>
		virtual protected void CmRereadFromDb(AlfaUniEntry anEntry)
		{
		}

		virtual protected void CeRereadFromDb(AlfaUniEntry entry)
		{
			// Rereading is offered only while the expand manager exists and has no unsaved
			// changes, so pending edits cannot be overwritten.
			entry.Enabled =  (dtm.MS.ExpandManager != null) && (!dtm.MS.ExpandManager.Changed);
		}

		public virtual void CmShowObjectUsage(AlfaUniEntry entry)
		{
			try 
			{
				// Tags that are not definitions are ignored, so the command does nothing for
				// folder or text nodes.
				IDefAttributes obj = SelectedNode.Tag as IDefAttributes;
				if (obj != null)
				{
					List<IDefAttributes> objects = new List<IDefAttributes>();
					objects.Add(obj);
					ShowObjectsUsage(objects);
				}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		public virtual void ShowObjectsUsage(List<IDefAttributes> objects)
		{
			// Uses the runtime environment's model source rather than the explorer's ms field.
			MMObjectsUsageDlg dlg = new MMObjectsUsageDlg(AlfaRunTimeEnv.ModelSource, objects);
			dlg.ShowDialog(this);
			dlg.Dispose();
		}

		public virtual void RenameObject(IDefAttributes aDef, string oldName)
		{
			try
			{
				AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;
				// In the base class the owner is null. Derived explorers supply it for embedded
				// definitions.
				object owner = GetEmbeddedObjectOwner(aDef);
				// A non-blank result is shown to the user in a text dialog. An empty or whitespace
				// result shows nothing.
				string message = AlfaMMDesignManager.RenameObject(ms, aDef, oldName, owner);
				if (!string.IsNullOrWhiteSpace(message))
				{
					AlfaTextDlg dlg = new AlfaTextDlg();
					dlg.Content = message;
					dlg.ShowDialog();
					dlg.Dispose();
				}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Asks for no confirmation here. OnDeleteObjectConfirmation is a separate step with its
		/// own error handling.
		/// </summary>
		public virtual void DeleteObject(IDefAttributes aDef)
		{
			try
			{
				AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;

				object owner = GetEmbeddedObjectOwner(aDef);

				AlfaMMDesignManager.DeleteObject(ms, aDef, owner);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Returns null by default, meaning no owning object. Derived explorers return the owner of
		/// embedded definitions for rename and delete.
		/// </summary>
		virtual public object GetEmbeddedObjectOwner(IDefAttributes aDef)
		{
			return null;
		}

		public virtual bool OnDeleteObjectConfirmation(IDefAttributes aDef)
		{
			try
			{
				string objName = "'" + aDef.Name + "'";
				string objType = DefTypes.GetDefType(aDef);
				// For example, a def type X and a name Orders give the reference X 'Orders', which
				// is inserted into both warning texts.
				string objRef  = objType + " " + objName;

				AlfaMMAnalyzer mma = new AlfaMMAnalyzer(ms);
				// Usage is recomputed on each call by a new analyzer over the explorer's model
				// source.
				AlfaDataSet usage = mma.GetObjectUsage(aDef);
				// Either way the user must confirm. The wording only changes with whether any
				// references were found.
				if (usage.Count > 0)
				{
					return AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The object {0} is still referenced in other configuration objects. Deleting it might result in an inconsistent configuration. Do you want to proceed?"), objRef));
				}
				return AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The object {0} might be referenced in other configuration objects. Do you want to proceed?"), objRef));

			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}

			// Reached only after an exception was shown, so a failed usage check cancels the
			// deletion.
			return false;
		}

		virtual public void OnKeyDown(object sender, KeyEventArgs e)
		{
			// The tree manager gets first chance at every key. When it reports the key handled,
			// the explorer's own shortcuts are skipped.
			if (dtm.OnKeyDown(sender, e))
				return;

			// Ctrl+F is checked here as well as on the menu entry's Shortcut, so it also works
			// when the menu is not involved.
			if ((e.KeyCode == Keys.F) && ((Control.ModifierKeys & Keys.Control) == Keys.Control))
			{
				// A fresh, empty entry is passed because the find handler does not read its entry
				// argument.
				CmFindNode(new AlfaUniEntry());
				return;
			}
			else if (e.KeyCode == Keys.F3)
			{
				CmFindNextNode();
				return;
			}			
			else if (e.KeyCode == Keys.F5)
			{
				// F5 runs the same command as the Rescan Tree menu entry, so the selection path is
				// saved and restored here too.
				CmRescanTree(new AlfaUniEntry());
				return;
			}
		}

		virtual protected void AddNodeInfoMenu(TreeNode aNode, AlfaContextMenu aMenu)
		{
			dtm.AddNodeInfoMenu(aNode, aMenu);
		}

		public void ShowMessage(string aMsg)
		{
			AlfaGui.ShowInfo(aMsg);
		}

		virtual public void SetChanges(object anObj)
		{
			dtm.SetChanges(anObj);
		}

		public bool NavigateTreeNodeByText(string aNodeText)
		{
			return dtm.NavigateTreeNodeByText(aNodeText);
		}

		public bool NavigateTreeNodeByTag(object aNodeTag)
		{
			return dtm.NavigateTreeNodeByTag(aNodeTag);
		}

		public bool NavigateTreeNode(AlfaStrArray nodePath)
		{
			return dtm.NavigateTreeNode(nodePath);
		}

		protected virtual void OnItemDrag(object sender, ItemDragEventArgs e)
		{
			// Right-button drags never start a drag, and neither do nodes without a tag.
			if (e.Button == MouseButtons.Right)
			{
				return;
			}

			// TreeView raises ItemDrag with the dragged TreeNode as the item, which makes this
			// cast valid.
			TreeNode node = ((TreeNode)e.Item);
			if (node.Tag == null)
			{
				return;
			}
			dtm.OnItemDrag(node, sender, e);
		}

		protected virtual void OnDragEnter(object sender, DragEventArgs e)
		{
			// Any drag entering the tree is first offered Move. OnDragOver then decides for each
			// node whether the drop is allowed.
			e.Effect = DragDropEffects.Move;
		}

		protected virtual void OnDragOver(object sender, DragEventArgs e)
		{
			// The effect starts as None and stays so over empty space or tag-less nodes; only
			// dtm.OnDragOver may allow the drop.
			e.Effect = DragDropEffects.None;

			Point clientPoint = PointToClient(new Point(e.X, e.Y));
			TreeNode node = GetNodeAt(clientPoint);
			if ((node == null) || (node.Tag == null))
			{
				return;
			}

			// for scrolling
			int scroll = this.Height - clientPoint.Y;

			// The lower half of the client area (distance to the bottom between 0 and Height/2)
			// reveals the next visible node, so the tree scrolls down while dragging near the
			// bottom edge.
			if (scroll < this.Height / 2 && scroll > 0)
			{
				// Same point as the hit test above, so tn is the node already checked as non-null.
				TreeNode tn = this.GetNodeAt(clientPoint.X, clientPoint.Y);
				if (tn.NextVisibleNode != null)
				{
					tn.NextVisibleNode.EnsureVisible();   // for scrolling.
				}
			}

			// The upper half reveals the previous visible node, so the tree scrolls up near the
			// top. At exactly Height/2 neither branch runs.
			if (scroll > this.Height / 2 && scroll < this.Height)
			{
				TreeNode tn = this.GetNodeAt(clientPoint.X, clientPoint.Y);
				if (tn.PrevVisibleNode != null)
				{
					tn.PrevVisibleNode.EnsureVisible();   // for scrolling.
				}
			}

			// Scrolling happens before the tree manager sets the final effect for the node under
			// the pointer.
			dtm.OnDragOver(node, sender, e);
		}

		protected virtual void OnDragDrop(object sender, DragEventArgs e)
		{
			try
			{
				// Drop coordinates come in screen space and are mapped to the client area before
				// the hit test. Errors are shown by message only.
				Point clientPoint = PointToClient(new Point(e.X, e.Y));
				TreeNode node = GetNodeAt(clientPoint);
				if (node == null)
				{
					return;
				}

				// Unlike OnDragOver, a drop on a node with a null tag still reaches the tree
				// manager.
				dtm.OnDragDrop(node, sender, e);
			}
			catch (Exception ex)
			{
				// Only the exception message is shown here, while the other handlers pass the
				// whole exception with this control as owner.
				AlfaGui.ShowError(ex.Message);
			}
		}
	}
}
