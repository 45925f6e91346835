/*
 * Builds and maintains a designer tree for diagram definitions and diagram item templates, and
 * turns tree commands into edits of the model held by dm. RescanTree lays out the whole tree from
 * dm, and the Build* and Create* helpers add nodes whose Tag holds a model object, a model
 * collection or one of the tag strings. Menus, grid editors, clipboard handling and deletion then
 * choose their branch by that Tag type. Property grid edits come back through OnNodeChanged and
 * OnNodeMethodChanged, which refresh node text and set change flags. The Modified flag, stored in
 * bModified, gates SaveMetaModel, which writes dm to the database and then resets the per-group
 * modified state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using AlfaCore;
using PrideRen;
using BellaTra;
using QuanoLix;
using ZendeLin;
using System.Xml;

namespace AlfaDesign
{
	/// <summary>
	/// Node identity rule: structural folders carry string tags, category folders carry a model
	/// collection, and leaves carry the model object itself. Matching against a selection object is
	/// by reference, so passing an object as aSelObj selects only the node built for that exact
	/// instance.
	/// </summary>
	public class DesignDiagramToolTreeManager : DesignTreeManager
	{
		/// <summary>
		/// Runtime environment given to the constructors. It supplies dm, the options used for new
		/// toolbox items, and the design manager that receives opened diagram panels.
		/// </summary>
		private AlfaDiagramRTE diagramRTE;
		/// <summary>
		/// Backing field for Modified. SetMetaModelChanged writes it directly, without raising the
		/// ExpandManager change flag that the property setter raises. SaveMetaModel clears it only
		/// after a successful save.
		/// </summary>
		private bool bModified;
		private AlfaCore.AlfaDiagramManager dm;
		/// <summary>
		/// Obtained through DiagramDesignerInfo.GetFromDB in each constructor, and copied into
		/// designInfo before every property grid descriptor is built.
		/// </summary>
		private PrideRen.DiagramDesignerInfo xmlDiagramDesigner;
		/// <summary>
		/// One instance shared by all descriptors. SetPropertyGridObject overwrites its
		/// DiagramManager and XmlDiagramDesigner on each selection, and for child items its
		/// DiagramDef, so DiagramDef reflects the definition of the most recently selected child
		/// item.
		/// </summary>
		private AlfaDesignDiagramDefInfo designInfo = new AlfaDesignDiagramDefInfo();

		/// <summary>
		/// These strings are stored in TreeNode.Tag to mark structural nodes, and several are also
		/// passed to Tr.Translate as node captions. Changing a value changes both the caption
		/// source and every comparison that locates the node.
		/// </summary>
		private const string tagToolDiagramsRoot = "Diagram Tools";
		private const string tagToolboxItems = "Toolbox Items";
		private const string tagDiagramDefRoot = "Descriptions";
		private const string tagPseudoNode = "PseudoNode";
		private const string tagNodes = "Nodes";
		private const string tagConnections = "Connections";
		private const string tagButtons = "Shapes";
		/// <summary>
		/// Used as an image key for folder-like nodes, not as a node tag.
		/// </summary>
		private const string tagGroupNode = "Group";
		/// <summary>
		/// Tag for design-group folders under the custom item templates group. The folder text is
		/// the design group name that CmNewCustomItem and PasteInDiagramDesignGroup read back.
		/// </summary>
		private const string tagTBItemGroupNode = "TBItemGroup";
		/// <summary>
		/// Tag for definition group folders. The folder text is the group name given to new or
		/// pasted definitions.
		/// </summary>
		private const string tagDDGroupNode = "DDGroup";
		private const string tagQueries = "Default Objects Queries";
		private const string tagConnectedDiagrams = "Connected Diagrams";

		/// <summary>
		/// Set by RescanTree. OnNodeChanged rebuilds descrRoot when a definition's Group changes,
		/// and rebuilds customItemsRoot when a template's DesignGroup changes.
		/// </summary>
		private TreeNode descrRoot;
		private TreeNode toolboxItemsRoot;
		private TreeNode customItemsRoot;

		/// <summary>
		/// Fetched from dm on every RescanTree. BuildGroupNode compares against it by reference to
		/// give the custom items group its design-group layout, and the custom template commands
		/// add their diagrams to it.
		/// </summary>
		private AlfaDiagramGroup customItemsGroup;

		public DesignDiagramToolTreeManager(AlfaModelSource aMS, AlfaDesignExplorer aTree, AlfaDiagramRTE aDiagramRTE)
			: base(aMS, aTree)
		{

			diagramRTE = aDiagramRTE;
			dm = diagramRTE.DiagramManager;
			// Unlike the second constructor, this one reads the designer info through ms.Context
			// rather than through dm.
			xmlDiagramDesigner = PrideRen.DiagramDesignerInfo.GetFromDB(ms.Context);

		}
		/// <summary>
		/// Passes no model source to the base, so the designer info context is taken from
		/// dm.ModelSource instead.
		/// </summary>
		public DesignDiagramToolTreeManager(AlfaDesignExplorer aTree, AlfaDiagramRTE aDiagramRTE)
			: base(null, aTree)
		{
			diagramRTE = aDiagramRTE;
			dm = diagramRTE.DiagramManager;
			xmlDiagramDesigner = DiagramDesignerInfo.GetFromDB(dm.ModelSource.Context);
		}


		/// <summary>
		/// Writes each image of a temporary AlfaAdminTree image list to a fixed folder, one file
		/// per index. The image key is used unchanged as the file name. An image with an empty key
		/// is saved under its index instead, so index 3 with key "" becomes the file "3".
		/// </summary>
		public void SaveImageList()
		{
			AlfaAdminTree tmpTree = new AlfaAdminTree(new AlfaDesignManager(ms, null));
			ImageList list = tmpTree.ImageList;
			System.Collections.Specialized.StringCollection keys = list.Images.Keys;
			for (int i = 0; i < list.Images.Count; i++)
			{
				Image img = list.Images[i];
				string imgName = keys[i];
				if (imgName == "")
				{
					imgName = i.ToString();
				}
				string name = @"e:\tmp\images\save\AdminTree\" + imgName;
				img.Save(name);
			}
		}

		/// <summary>
		/// Setting true also raises ExpandManager.Changed. Setting false leaves that flag as it is.
		/// </summary>
		public bool Modified
		{
			get
			{
				return bModified;
			}
			set
			{
				bModified = value;
				if (value == true)
				{
					ms.ExpandManager.Changed = true;
				}
			}
		}

		private AlfaDiagramGroup GetCustomItemsGroup()
		{
			return dm.GetCustomItemsGroup();
		}

		/// <summary>
		/// Discards every node and rebuilds the tree from dm. aSelObj is passed down to every
		/// Create* call, and the node whose Tag is that exact object becomes selected. Design mode
		/// adds a Toolbox Items folder of toolbox groups. Outside design mode the definitions
		/// folder is relabelled and a custom item templates folder is added directly under the
		/// root.
		/// </summary>
		public override void RescanTree(object aSelObj)
		{
			// BeginUpdate and EndUpdate bracket the rebuild. The early return below also calls
			// EndUpdate to keep them paired.
			BeginUpdate();
			Nodes.Clear();
			TreeNode rootNode = Nodes.Add(Tr.Translate(tagToolDiagramsRoot));
			rootNode.Tag = tagToolDiagramsRoot;
			rootNode.ImageKey = tagGroupNode;
			rootNode.SelectedImageKey = tagGroupNode;
			descrRoot = rootNode.Nodes.Add(Tr.Translate("Diagram Definitions"));
			descrRoot.Tag = tagDiagramDefRoot;

			descrRoot.ImageKey = tagGroupNode;
			descrRoot.SelectedImageKey = tagGroupNode;

			// Must be assigned before the Build* calls, because BuildGroupNode identifies the
			// custom items group by comparing against this field.
			customItemsGroup = GetCustomItemsGroup();

			if (this.IsDesignMode)
			{
				toolboxItemsRoot = rootNode.Nodes.Add(Tr.Translate(tagToolboxItems));
				toolboxItemsRoot.Tag = tagToolboxItems;
				toolboxItemsRoot.ImageKey = tagGroupNode;
				toolboxItemsRoot.SelectedImageKey = tagGroupNode;

				// Without a runtime model source, the definitions and toolbox folders are left
				// empty.
				if (AlfaRunTimeEnv.ModelSource == null)
				{
					EndUpdate();
					return;
				}

				BuildDescriptionNodes(descrRoot, aSelObj);

				BuildToolboxItemsNodes(toolboxItemsRoot, aSelObj);

				// The custom items group is reachable here only if it is a toolbox group, since
				// BuildToolboxItemsNodes adds no other groups. Otherwise customItemsRoot is null.
				customItemsRoot = FindGroupNode(customItemsGroup);
				rootNode.Expand();
			}
			else
			{
				descrRoot.Text = Tr.Translate("Custom Diagram Definitions");

				BuildDescriptionNodes(descrRoot, aSelObj);

				customItemsRoot = rootNode.Nodes.Add(Tr.Translate("Custom Diagram Item Templates"));
				// Tagged with the group object itself, so context menus, paste and GetParentGroup
				// treat this folder as that group.
				customItemsRoot.Tag = customItemsGroup;
				customItemsRoot.ImageKey = tagGroupNode;
				customItemsRoot.SelectedImageKey = tagGroupNode;
				if (customItemsRoot.Tag == aSelObj)
				{
					SelectedNode = customItemsRoot;
				}
				BuildGroupNode(customItemsRoot, customItemsGroup, aSelObj);
				// When the definitions folder is empty, the templates folder is expanded.
				// Otherwise only the root is expanded.
				if (descrRoot.Nodes.Count == 0)
				{
					customItemsRoot.Expand();
				}
				else
				{
					rootNode.Expand();
				}
			}
			EndUpdate();
		}

		/// <summary>
		/// Groups definitions by group name into folders tagged tagDDGroupNode, in sorted key
		/// order. Ungrouped definitions (key "") are appended directly under aParentNode after all
		/// folders. With keys "B", "" and "A", the sorted order is "", "A", "B": the empty key is
		/// held back, folders A and B are added, and then the ungrouped items follow.
		/// </summary>
		private void BuildDescriptionNodes(TreeNode aParentNode, object aSelObj)
		{
			aParentNode.Nodes.Clear();

			Dictionary<string, AlfaDiagramDescriptionArray> groups = dm.GetDescriptionGroupDictionary(this.IsDesignMode);

			List<string> keys = new List<string>(groups.Keys);
			keys.Sort();
			AlfaDiagramDescriptionArray rootItems = null;
			foreach (string key in keys)
			{
				AlfaDiagramDescriptionArray groupItems;
				// Each key was taken from this same dictionary, so TryGetValue succeeds here.
				if (groups.TryGetValue(key, out groupItems))
				{
					if (key == "")
						rootItems = groupItems;
					else
					{
						TreeNode groupNode = aParentNode.Nodes.Add(key);
						groupNode.Tag = tagDDGroupNode;
						groupNode.ImageKey = tagGroupNode;
						groupNode.SelectedImageKey = groupNode.ImageKey;
						// Each group's items are sorted before their nodes are added, so
						// definitions inside a folder appear in sort order.
						groupItems.Sort();
						foreach (AlfaDiagramDescription diagramDescription in groupItems)
						{
							CreateDescriptionNode(groupNode, diagramDescription, aSelObj);
						}
					}
				}
			}
			if (rootItems != null)
			{
				rootItems.Sort();
				foreach (AlfaDiagramDescription diagramDescription in rootItems)
				{
					CreateDescriptionNode(aParentNode, diagramDescription, aSelObj);
				}
			}

		}

		/// <summary>
		/// Adds one node per group of dm in sorted order. Groups whose Toolbox flag is false get no
		/// node.
		/// </summary>
		private void BuildToolboxItemsNodes(TreeNode aParentNode, object aSelObj)
		{
			AlfaDiagramGroupArray groups = new AlfaDiagramGroupArray(dm.Groups);
			groups.Sort();
			for (int i = 0; i < groups.Count; i++)
			{
				AlfaDiagramGroup group = groups[i];
				if (group.Toolbox == true)
				{
					CreateGroupNode(aParentNode, group, aSelObj);
				}
			}
		}

		/// <summary>
		/// Adds a definition node and its six category folders. The node becomes selected when
		/// aSelObj is this definition.
		/// </summary>
		private TreeNode CreateDescriptionNode(TreeNode aParentNode, AlfaDiagramDescription obj, object aSelObj)
		{
			TreeNode sNode = aParentNode.Nodes.Add(obj.Name);
			this.SetNodeProperties(sNode, obj);
			if (aSelObj == obj)
			{
				SelectedNode = sNode;
			}

			BuildDescriptionNode(sNode, obj, aSelObj);

			return sNode;

		}

		/// <summary>
		/// Leaf node for a diagram template. SetNodeProperties replaces the text given at Add
		/// (Name) with ItemName.
		/// </summary>
		private TreeNode CreateDiagramNode(TreeNode aParentNode, AlfaDiagram obj, object aSelObj)
		{
			TreeNode sNode = aParentNode.Nodes.Add(obj.Name);
			sNode.Tag = obj;
			this.SetNodeProperties(sNode, obj);
			if (aSelObj == obj)
			{
				SelectedNode = sNode;
			}
			return sNode;
		}

		/// <summary>
		/// Sets Tag and picks the image key and text by the object's type. The first matching type
		/// test wins, and an unlisted type keeps only the Tag. Diagram and definition image keys
		/// embed the accessibility name, so a definition with AlfaAccessibility.Protected uses
		/// "DiagramDefinition_Protected".
		/// </summary>
		private void SetNodeProperties(TreeNode aNode, object anObj)
		{
			aNode.Tag = anObj;

			if (anObj is AlfaDiagram)
			{
				AlfaDiagram dgm = (AlfaDiagram)anObj;
				aNode.ImageKey = "Property" + dgm.Accessibility.ToString();
				aNode.SelectedImageKey = aNode.ImageKey;
				aNode.Text = dgm.ItemName;
			}
			else if (anObj is AlfaDiagramDescription)
			{
				AlfaDiagramDescription dgrmDesc = (AlfaDiagramDescription)anObj;
				aNode.ImageKey = "DiagramDefinition_" + dgrmDesc.Accessibility.ToString();
				aNode.SelectedImageKey = aNode.ImageKey;
				aNode.Text = dgrmDesc.Name;
			}
			else if (anObj is AlfaDiagramGroup)
			{
				aNode.ImageKey = tagGroupNode;
				aNode.SelectedImageKey = aNode.ImageKey;
				AlfaDiagramGroup aDiagramGroup = (AlfaDiagramGroup)anObj;
				aNode.Text = aDiagramGroup.Name;
			}
			else if (anObj is AlfaNodeDescription)
			{
				aNode.ImageKey = "MenuItem";
				aNode.SelectedImageKey = aNode.ImageKey;
				AlfaNodeDescription aNodeDescription = (AlfaNodeDescription)anObj;
				aNode.Text = aNodeDescription.ShowName;
			}
			else if (anObj is AlfaNodeGroup)
			{
				aNode.ImageKey = "InheritProperty";
				aNode.SelectedImageKey = aNode.ImageKey;
				AlfaNodeGroup aNodeGroup = (AlfaNodeGroup)anObj;
				aNode.Text = aNodeGroup.ShowName;
			}
			else if (anObj is DecorationDescription)
			{
				aNode.ImageKey = "InheritProperty";
				aNode.SelectedImageKey = aNode.ImageKey;
				DecorationDescription decDescr = (DecorationDescription)anObj;
				aNode.Text = decDescr.ShowName;
			}
			else if (anObj is AlfaConnectionDescription)
			{
				aNode.ImageKey = "MenuItem";
				aNode.SelectedImageKey = aNode.ImageKey;
				AlfaConnectionDescription aConnectionDescr = (AlfaConnectionDescription)anObj;
				aNode.Text = aConnectionDescr.ShowName;
			}
			else if (anObj is AlfaButtonDescription)
			{
				aNode.ImageKey = "MenuItem";
				aNode.SelectedImageKey = aNode.ImageKey;
				AlfaButtonDescription aButtonDescr = (AlfaButtonDescription)anObj;
				// Button text comes from GetDesignCaption rather than ShowName, matching the text
				// used when the node is created and when it is refreshed in OnNodeChanged.
				aNode.Text = aButtonDescr.GetDesignCaption();
			}
			else if (anObj is AlfaDiagramQueryDescription)
			{
				aNode.ImageKey = "MenuItem";
				aNode.SelectedImageKey = aNode.ImageKey;
				AlfaDiagramQueryDescription aQueryDescr = (AlfaDiagramQueryDescription)anObj;
				aNode.Text = aQueryDescr.ShowName;
			}
			else if (anObj is ConnectedDiagramDescription)
			{
				aNode.ImageKey = "MenuItem";
				aNode.SelectedImageKey = aNode.ImageKey;
				ConnectedDiagramDescription aConnectedDiagramDescr = (ConnectedDiagramDescription)anObj;
				aNode.Text = aConnectedDiagramDescr.ShowName;
			}
		}

		/// <summary>
		/// Adds a group node, selects it when aSelObj is this group, then fills it with the group's
		/// diagrams.
		/// </summary>
		private TreeNode CreateGroupNode(TreeNode aParentNode, AlfaDiagramGroup obj, object aSelObj)
		{
			TreeNode sNode = aParentNode.Nodes.Add(obj.Name);
			this.SetNodeProperties(sNode, obj);
			if (aSelObj == obj)
			{
				SelectedNode = sNode;
			}
			BuildGroupNode(sNode, obj, aSelObj);
			return sNode;
		}

		/// <summary>
		/// Clears and refills aGroupNode. The custom items group is laid out like the definitions
		/// list: one folder per DesignGroup key, tagged tagTBItemGroupNode, then ungrouped
		/// templates (key "") directly under the group node. Every other group gets a flat, sorted
		/// list of its diagrams.
		/// </summary>
		private void BuildGroupNode(TreeNode aGroupNode, AlfaDiagramGroup obj, object aSelObj)
		{
			aGroupNode.Nodes.Clear();

			// Compared by reference with the field set in RescanTree. If the field is stale, the
			// custom group falls into the flat layout.
			if (obj == this.customItemsGroup)
			{
				Dictionary<string, AlfaDiagramArray> groups = dm.GetCustomItemsGroupDictionary(this.IsDesignMode);

				List<string> keys = new List<string>(groups.Keys);
				keys.Sort();
				QuanoLix.AlfaDiagramArray rootItems = null;
				foreach (string key in keys)
				{
					AlfaDiagramArray groupItems;
					if (groups.TryGetValue(key, out groupItems))
					{
						if (key == "")
							rootItems = groupItems;
						else
						{
							TreeNode groupNode = aGroupNode.Nodes.Add(key);
							groupNode.Tag = tagTBItemGroupNode;
							groupNode.ImageKey = tagGroupNode;
							groupNode.SelectedImageKey = groupNode.ImageKey;
							groupItems.Sort();
							foreach (AlfaDiagram diagram in groupItems)
							{
								CreateDiagramNode(groupNode, diagram, aSelObj);
							}
						}
					}
				}
				if (rootItems != null)
				{
					rootItems.Sort();
					foreach (AlfaDiagram diagram in rootItems)
					{
						CreateDiagramNode(aGroupNode, diagram, aSelObj);
					}
				}
			}
			else
			{
				AlfaDiagramArray diagrams = new AlfaDiagramArray(obj.Diagrams);
				diagrams.Sort();
				for (int i = 0; i < diagrams.Count; i++)
				{
					AlfaDiagram diagram = diagrams[i];
					CreateDiagramNode(aGroupNode, diagram, aSelObj);
				}
			}
		}

		/// <summary>
		/// Adds a node type entry under sNode, then its node groups followed by its decorations.
		/// </summary>
		private TreeNode CreateNodeDescriptionNode(TreeNode sNode, AlfaNodeDescription obj, object aSelObj)
		{
			TreeNode nodeNode = sNode.Nodes.Add(obj.ShowName);
			this.SetNodeProperties(nodeNode, obj);
			if (aSelObj == obj)
			{
				SelectedNode = nodeNode;
			}

			BuildNodeDescriptionNode(nodeNode, obj, aSelObj);
			return nodeNode;
		}

		/// <summary>
		/// On a rebuild, groups come before decorations. CmNewNodeGroup, by contrast, appends a new
		/// group node after any decoration nodes until the next rebuild.
		/// </summary>
		private void BuildNodeDescriptionNode(TreeNode aNode, AlfaNodeDescription obj, object aSelObj)
		{
			aNode.Nodes.Clear();
			foreach (AlfaNodeGroup item in obj.Groups)
			{
				CreateNodeGroupNode(aNode, item, aSelObj);
			}
			foreach (DecorationDescription item in obj.Decorations)
			{
				CreateDecorationDescriptionNode(aNode, item, aSelObj);
			}

		}

		private TreeNode CreateNodeGroupNode(TreeNode sNode, AlfaNodeGroup obj, object aSelObj)
		{
			TreeNode nodeNode = sNode.Nodes.Add(obj.ShowName);
			this.SetNodeProperties(nodeNode, obj);
			if (aSelObj == obj)
			{
				SelectedNode = nodeNode;
			}
			return nodeNode;
		}

		private TreeNode CreateDecorationDescriptionNode(TreeNode sNode, DecorationDescription obj, object aSelObj)
		{
			TreeNode nodeNode = sNode.Nodes.Add(obj.ShowName);
			this.SetNodeProperties(nodeNode, obj);
			if (aSelObj == obj)
			{
				SelectedNode = nodeNode;
			}
			return nodeNode;
		}

		/// <summary>
		/// Adds a connection node with its decoration children beneath it.
		/// </summary>
		private TreeNode CreateConnectionDescriptionNode(TreeNode sNode, AlfaConnectionDescription obj, object aSelObj)
		{
			TreeNode nodeNode = sNode.Nodes.Add(obj.ShowName);
			this.SetNodeProperties(nodeNode, obj);
			if (aSelObj == obj)
			{
				SelectedNode = nodeNode;
			}

			this.BuildConnectionDescriptionNode(nodeNode, obj, aSelObj);
			return nodeNode;

		}

		private void BuildConnectionDescriptionNode(TreeNode aNode, AlfaConnectionDescription obj, object aSelObj)
		{
			aNode.Nodes.Clear();

			foreach (DecorationDescription item in obj.Decorations)
			{
				CreateDecorationDescriptionNode(aNode, item, aSelObj);
			}
		}

		private TreeNode CreateButtonDescriptionNode(TreeNode sNode, AlfaButtonDescription obj, object aSelObj)
		{
			TreeNode nodeNode = sNode.Nodes.Add(obj.GetDesignCaption());
			this.SetNodeProperties(nodeNode, obj);
			if (aSelObj == obj)
			{
				SelectedNode = nodeNode;
			}
			return nodeNode;

		}

		private TreeNode CreateQueryDescriptionNode(TreeNode sNode, AlfaDiagramQueryDescription obj, object aSelObj)
		{
			TreeNode nodeNode = sNode.Nodes.Add(obj.ShowName);
			this.SetNodeProperties(nodeNode, obj);
			if (aSelObj == obj)
			{
				SelectedNode = nodeNode;
			}
			return nodeNode;
		}

		private TreeNode CreateConnectedDiagramDescriptionNode(TreeNode sNode, ConnectedDiagramDescription obj, object aSelObj)
		{
			TreeNode nodeNode = sNode.Nodes.Add(obj.ShowName);
			this.SetNodeProperties(nodeNode, obj);
			if (aSelObj == obj)
			{
				SelectedNode = nodeNode;
			}
			return nodeNode;
		}

		/// <summary>
		/// Each Create*Descriptions helper clears sNode and adds one child per item of the matching
		/// collection of obj. It passes aSelObj on, so a matching item becomes selected.
		/// </summary>
		private void CreateNodeDescriptions(TreeNode sNode, AlfaDiagramDescription obj, object aSelObj)
		{
			sNode.Nodes.Clear();

			AlfaNodeDescriptionArray list = obj.Nodes;

			for (int i = 0; i < list.Count; i++)
			{
				AlfaNodeDescription item = (AlfaNodeDescription)list[i];
				this.CreateNodeDescriptionNode(sNode, item, aSelObj);
			}
		}

		private void CreateConnectionDescriptions(TreeNode sNode, AlfaDiagramDescription obj, object aSelObj)
		{
			sNode.Nodes.Clear();

			AlfaConnectionDescriptionArray list = obj.Connections;

			for (int i = 0; i < list.Count; i++)
			{
				AlfaConnectionDescription item = (AlfaConnectionDescription)list[i];

				this.CreateConnectionDescriptionNode(sNode, item, aSelObj);
			}
		}

		/// <summary>
		/// Only buttons that are neither standard nor designed shapes go under the toolbox items
		/// folder; CreateButtonDescriptions takes the complement. A button with IsStandard false
		/// and IsDesignedShape false appears here; one with either flag set does not.
		/// </summary>
		private void CreateToolboxItemDescriptions(TreeNode sNode, AlfaDiagramDescription obj, object aSelObj)
		{
			sNode.Nodes.Clear();

			QuanoLix.CustomButtonDescriptionArray list = obj.CustomButtons;

			for (int i = 0; i < list.Count; i++)
			{
				AlfaButtonDescription item = (AlfaButtonDescription)list[i];
				if (!item.IsStandard && !item.IsDesignedShape)
				{
					this.CreateButtonDescriptionNode(sNode, item, aSelObj);
				}
			}
		}
		/// <summary>
		/// Shows standard buttons and designed shapes only. A plain toolbox-style button left in
		/// Buttons gets no node.
		/// </summary>
		private void CreateButtonDescriptions(TreeNode sNode, AlfaDiagramDescription obj, object aSelObj)
		{
			sNode.Nodes.Clear();

			QuanoLix.AlfaButtonDescriptionArray list = obj.Buttons;

			for (int i = 0; i < list.Count; i++)
			{
				AlfaButtonDescription item = (AlfaButtonDescription)list[i];
				if (item.IsStandard || item.IsDesignedShape)
				{
					this.CreateButtonDescriptionNode(sNode, item, aSelObj);
				}
			}
		}

		private void CreateQueryDescriptions(TreeNode sNode, AlfaDiagramDescription obj, object aSelObj)
		{
			sNode.Nodes.Clear();

			AlfaDiagramQueryDescriptionArray list = obj.Queries;

			for (int i = 0; i < list.Count; i++)
			{
				AlfaDiagramQueryDescription item = (AlfaDiagramQueryDescription)list[i];
				this.CreateQueryDescriptionNode(sNode, item, aSelObj);
			}

		}
		private void CreateConnectedDiagramDescriptions(TreeNode sNode, AlfaDiagramDescription obj, object aSelObj)
		{
			sNode.Nodes.Clear();

			ConnectedDiagramDescriptionArray list = obj.ConnectedDiagrams;

			for (int i = 0; i < list.Count; i++)
			{
				ConnectedDiagramDescription item = (ConnectedDiagramDescription)list[i];
				this.CreateConnectedDiagramDescriptionNode(sNode, item, aSelObj);
			}
		}

		/// <summary>
		/// Rebuilds the six category folders under a definition node in a fixed order: tagNodes,
		/// tagConnections, tagToolboxItems, tagButtons, tagQueries, tagConnectedDiagrams. The
		/// expanded state is saved by position before clearing and reapplied afterwards, which
		/// relies on any existing children being the six folders from an earlier call.
		/// </summary>
		private void BuildDescriptionNode(TreeNode aParentNode, AlfaDiagramDescription obj, object aSelObj)
		{
			// Index i holds the expanded state of the i-th folder. On a first build all are false,
			// so nothing is expanded.
			bool[] arrayNodesExpanded = new bool[6];
			if (aParentNode.Nodes.Count > 0)
			{
				arrayNodesExpanded[0] = aParentNode.Nodes[0].IsExpanded;
				arrayNodesExpanded[1] = aParentNode.Nodes[1].IsExpanded;
				arrayNodesExpanded[2] = aParentNode.Nodes[2].IsExpanded;
				arrayNodesExpanded[3] = aParentNode.Nodes[3].IsExpanded;
				arrayNodesExpanded[4] = aParentNode.Nodes[4].IsExpanded;
				arrayNodesExpanded[5] = aParentNode.Nodes[5].IsExpanded;
			}
			aParentNode.Nodes.Clear();

			TreeNode treeNode = aParentNode.Nodes.Add(Tr.Translate(tagNodes));
			// The category folder is tagged with the collection itself, which is what
			// FillContextMenu, CmPaste and CmDelete test for.
			treeNode.Tag = obj.Nodes;
			treeNode.ImageKey = "PresentationItem";
			treeNode.SelectedImageKey = "PresentationItem";
			CreateNodeDescriptions(treeNode, obj, aSelObj);
			if (arrayNodesExpanded[0])
			{
				treeNode.Expand();
			}

			treeNode = aParentNode.Nodes.Add(Tr.Translate(tagConnections));
			treeNode.Tag = obj.Connections;
			treeNode.ImageKey = "PresentationItem";
			treeNode.SelectedImageKey = "PresentationItem";
			CreateConnectionDescriptions(treeNode, obj, aSelObj);
			if (arrayNodesExpanded[1])
			{
				treeNode.Expand();
			}

			treeNode = aParentNode.Nodes.Add(Tr.Translate(tagToolboxItems));
			treeNode.Tag = obj.CustomButtons;
			treeNode.ImageKey = "PresentationItem";
			treeNode.SelectedImageKey = "PresentationItem";
			CreateToolboxItemDescriptions(treeNode, obj, aSelObj);
			if (arrayNodesExpanded[2])
			{
				treeNode.Expand();
			}

			treeNode = aParentNode.Nodes.Add(Tr.Translate(tagButtons));
			treeNode.Tag = obj.Buttons;
			treeNode.ImageKey = "PresentationItem";
			treeNode.SelectedImageKey = "PresentationItem";
			CreateButtonDescriptions(treeNode, obj, aSelObj);
			if (arrayNodesExpanded[3])
			{
				treeNode.Expand();
			}

			treeNode = aParentNode.Nodes.Add(Tr.Translate(tagQueries));
			treeNode.Tag = obj.Queries;
			treeNode.ImageKey = "PresentationItem";
			treeNode.SelectedImageKey = "PresentationItem";
			CreateQueryDescriptions(treeNode, obj, aSelObj);
			if (arrayNodesExpanded[4])
			{
				treeNode.Expand();
			}

			//Connected Diagrams node
			treeNode = aParentNode.Nodes.Add(Tr.Translate(tagConnectedDiagrams));
			treeNode.Tag = obj.ConnectedDiagrams;
			treeNode.ImageKey = "PresentationItem";
			treeNode.SelectedImageKey = "PresentationItem";
			CreateConnectedDiagramDescriptions(treeNode, obj, aSelObj);
			if (arrayNodesExpanded[5])
			{
				treeNode.Expand();
			}
		}

		/// <summary>
		/// Finds the diagram group of a template node. If the parent is a string-tagged
		/// design-group folder, the lookup steps one level up. The group is returned only when the
		/// next parent's Tag is an AlfaDiagramGroup. A template under folder X under the custom
		/// items node resolves to the custom items group, a template directly under a group node
		/// resolves to that group, and anything else gives null.
		/// </summary>
		private AlfaDiagramGroup GetParentGroup(TreeNode aNode)
		{
			AlfaDiagramGroup gr = null;
			if (aNode.Parent != null)
			{
				if (aNode.Parent.Tag is string)
					aNode = aNode.Parent;
				if (aNode.Parent != null && aNode.Parent.Tag is AlfaDiagramGroup)
					gr = (AlfaDiagramGroup)aNode.Parent.Tag;
			}
			return gr;
		}

		/// <summary>
		/// Looks only two levels below the Toolbox Items root: group nodes, then their direct
		/// children. Templates inside design-group folders are therefore not found, and null is
		/// returned for them.
		/// </summary>
		private TreeNode FindDiagramNode(AlfaDiagram aDiagram)
		{

			TreeNode sNode = this.FindGroupRoot(tagToolboxItems);
			if (sNode != null)
			{
				for (int i = 0; i < sNode.Nodes.Count; i++)
				{
					TreeNode groupNode = sNode.Nodes[i];
					if (groupNode.Tag is AlfaDiagramGroup)
					{
						for (int dgmIndex = 0; dgmIndex < groupNode.Nodes.Count; dgmIndex++)
						{
							TreeNode chNode = groupNode.Nodes[dgmIndex];
							if (chNode.Tag == aDiagram)
							{
								return chNode;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Searches only the direct children of the node found for the panel's group.
		/// </summary>
		private TreeNode FindDiagramNode(AlfaDesignDiagramPanel aPanel)
		{
			TreeNode sNode = this.FindGroupNode(aPanel.DiagramGroup);
			if (sNode != null)
			{
				for (int i = 0; i < sNode.Nodes.Count; i++)
				{
					TreeNode chNode = sNode.Nodes[i];
					if (chNode.Tag == aPanel.Diagram)
					{
						return chNode;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the direct child of the Toolbox Items root whose Tag is this group. Returns null
		/// when there is no such root, as outside design mode.
		/// </summary>
		private TreeNode FindGroupNode(AlfaDiagramGroup aGroup)
		{
			TreeNode sNode = this.FindGroupRoot(tagToolboxItems);
			if (sNode != null)
			{
				for (int i = 0; i < sNode.Nodes.Count; i++)
				{
					TreeNode chNode = sNode.Nodes[i];
					if (chNode.Tag == aGroup)
					{
						return chNode;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Scans only the direct children of the first top-level node for a string tag equal to
		/// tagGroupRoot. Nodes[0] must exist, so the tree must already be built.
		/// </summary>
		private TreeNode FindGroupRoot(string tagGroupRoot)
		{
			TreeNode rootNode = Nodes[0];
			for (int i = 0; i < rootNode.Nodes.Count; i++)
			{
				TreeNode chNode = rootNode.Nodes[i];
				if (chNode.Tag is string && (string)chNode.Tag == tagGroupRoot)
				{
					return chNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Walks up from the parent, not from aNode itself, and returns the first enclosing
		/// definition. A top-level definition node passed in therefore yields null.
		/// </summary>
		private AlfaDiagramDescription GetParentDescription(TreeNode aNode)
		{
			for (TreeNode testNode = aNode.Parent; testNode != null; testNode = testNode.Parent)
			{
				if (testNode.Tag is AlfaDiagramDescription)
					return (AlfaDiagramDescription)testNode.Tag;
			}
			return null;
		}

		/// <summary>
		/// Puts the diagram in design mode with a ToolboxItemEngine, wraps it in a design panel and
		/// adds that panel to the design manager. CloseOpenedDiagram later swaps the engine to
		/// AlfaEmptySemanticEngine. The wait cursor is restored in finally even if building the
		/// panel throws.
		/// </summary>
		private void OpenDesignDiagram(AlfaDiagram diagram, AlfaDiagramGroup group)
		{
			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				diagram.DesignMode = true;
				diagram.Engine = new ToolboxItemEngine(diagram);

				AlfaDesignDiagramPanel diagramPanel = new AlfaDesignDiagramPanel(diagram, diagramRTE);
				diagramPanel.DiagramGroup = group;
				diagramPanel.BaseObject = new DesignObjectInfo(diagram.ItemName, typeof(AlfaDiagram));
				diagramPanel.Dock = DockStyle.Fill;
				diagramPanel.Text = diagram.ItemName;
				diagramPanel.Tag = diagram;
				// Removing the handler before adding it keeps exactly one OnDiagramChanged
				// subscription when the same diagram is opened again.
				diagram.ModifiedEvent -= new AlfaDiagramOperationEventHandler(OnDiagramChanged);
				diagram.ModifiedEvent += new AlfaDiagramOperationEventHandler(OnDiagramChanged);

				diagramRTE.DesignManager.AddDocument(diagramPanel);
			}
			finally
			{
				Cursor.Current = oldCursor;
			}
		}

		/// <summary>
		/// Matches open documents by Tag reference. As a side effect it makes the found document
		/// the selected one, so callers that only test for an open panel still switch documents.
		/// </summary>
		private AlfaDesignDiagramPanel FindOpenedDiagram(AlfaDiagram obj)
		{
			for (int i = 0; i < designManager.Documents.Count; i++)
			{
				Control ctrl = (Control)designManager.Documents[i];
				if ((ctrl is AlfaDiagramControlPanel) &&
					(ctrl.Tag == obj))
				{
					designManager.SelectDocument(ctrl);
					return (AlfaDesignDiagramPanel)ctrl;
				}
			}
			return null;
		}

		/// <summary>
		/// Only an open diagram gets its engine replaced. A diagram with no open panel is left
		/// untouched.
		/// </summary>
		private void CloseOpenedDiagram(AlfaDiagram diagram)
		{
			AlfaDesignDiagramPanel panel = FindOpenedDiagram(diagram);

			if (panel != null)
			{
				designManager.RemoveDocument(panel);
				diagram.Engine = new AlfaEmptySemanticEngine(diagram);
			}
		}

		/// <summary>
		/// Called after a successful save. It clears each group's modified state, then calls
		/// DocumentChanged for every open design panel and recomputes that diagram's undo-based
		/// modification state.
		/// </summary>
		private void ResetModifiedDiagramState()
		{
			for (int i = 0; i < dm.Groups.Count; i++)
			{
				AlfaDiagramGroup gr = dm.Groups[i];
				gr.ResetModified();
			}

			for (int i = 0; i < designManager.Documents.Count; i++)
			{
				Control ctrl = (Control)designManager.Documents[i];
				if (ctrl is AlfaDesignDiagramPanel)
				{
					AlfaDesignDiagramPanel panel = (AlfaDesignDiagramPanel)ctrl;
					designManager.DocumentChanged(panel);
					panel.Diagram.RecalculateUndoManagersModification();
				}
			}
		}

		/// <summary>
		/// Marks the model object behind aNode as changed. Leaf items inside a definition mark the
		/// enclosing definition instead, found through GetParentDescription. Connection and
		/// connected-diagram nodes also get their text refreshed from ShowName. A null node is
		/// ignored.
		/// </summary>
		private void SetNodeModified(TreeNode aNode)
		{
			if (aNode == null)
				return;
			if (aNode.Tag is AlfaDiagramDescription)
			{
				AlfaDiagramDescription dd = (AlfaDiagramDescription)aNode.Tag;
				dd.Changed = true;
			}
			else if (aNode.Tag is AlfaDiagramGroup)
			{
				AlfaDiagramGroup gr = (AlfaDiagramGroup)aNode.Tag;
				gr.Modified = true;
			}
			if (aNode.Tag is AlfaDiagram)
			{
				AlfaDiagram diagram = (AlfaDiagram)aNode.Tag;
				diagram.Modified = true;
			}
			if (aNode.Tag is AlfaNodeDescription ||
				aNode.Tag is AlfaNodeGroup ||
				aNode.Tag is DecorationDescription ||
				aNode.Tag is AlfaConnectionDescription ||
				aNode.Tag is AlfaDiagramQueryDescription ||
				aNode.Tag is AlfaButtonDescription ||
				aNode.Tag is ConnectedDiagramDescription)
			{
				AlfaDiagramDescription dd = GetParentDescription(aNode);
				if (dd != null)
					dd.Changed = true;

				if (aNode.Tag is AlfaConnectionDescription)
				{
					AlfaConnectionDescription aConDescr = (AlfaConnectionDescription)aNode.Tag;
					aNode.Text = aConDescr.ShowName;
				}

				if (aNode.Tag is ConnectedDiagramDescription)
				{
					ConnectedDiagramDescription aConDiagDecr = aNode.Tag as ConnectedDiagramDescription;
					aNode.Text = aConDiagDecr.ShowName;
				}
			}
		}


		/// <summary>
		/// Only a double click on a template node opens it. CmEditDiagram reads SelectedNode, not
		/// the event.
		/// </summary>
		public override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);

			if (SelectedNode == null ||
				SelectedNode.Tag == null ||
				!(SelectedNode.Tag is AlfaDiagram))
			{
				return;
			}

			CmEditDiagram(null);
		}

		/// <summary>
		/// Builds the menu from the clicked node's Tag. Some branches set objAdded, which adds Save
		/// As in design mode. Others set isModifying, which adds whichever of cut, copy, paste and
		/// delete the CanCreate* checks allow. Navigation entries are added last for every node.
		/// </summary>
		public override void FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
		{
			AlfaUniEntry separator = new AlfaUniEntry("-", "-", null, false);

			AlfaUniEntry anEntry = null;

			bool isModifying = false;
			bool objAdded = false;

			// The root gets file commands only in design mode. Outside design mode this branch
			// adds nothing, and the later catch-all string branch is not reached for the root.
			if (aNode.Tag is string && (string)aNode.Tag == tagToolDiagramsRoot)
			{
				if (IsDesignMode)
				{
					anEntry = new AlfaUniEntry("loadMenu", "Read from File...", null, false);
					anEntry.Handler += new ActionHandler(this.CmReadFromFile);
					cMenu.AddEntry(anEntry);

					anEntry = new AlfaUniEntry("mergeMenu", "Merge from File...", null, false);
					anEntry.Handler += new ActionHandler(this.CmMergeFromFile);
					cMenu.AddEntry(anEntry);

					anEntry = new AlfaUniEntry("saveChangesMenu", "Save Changes for Date...", null, false);
					anEntry.Handler += new ActionHandler(this.CmSaveChangesByDate);
					cMenu.AddEntry(anEntry);

					anEntry = new AlfaUniEntry("optionsMenu", "Default Diagram Options...", null, false);
					anEntry.Handler += new ActionHandler(this.CmDefaultDiagramOptions);
					cMenu.AddEntry(anEntry);

					anEntry = new AlfaUniEntry("importMenu", "Import 4.1 Static Diagrams...", null, false);
					anEntry.Handler += new ActionHandler(this.CmImportStaticDiagrams);
					cMenu.AddEntry(anEntry);

					anEntry = new AlfaUniEntry("deleteMenu", "Delete Static Diagrams...", null, false);
					anEntry.Handler += new ActionHandler(this.CmDeleteStaticDiagrams);
					cMenu.AddEntry(anEntry);

					objAdded = true;
				}
			}
			else if (aNode.Tag is string && (string)aNode.Tag as string == tagDiagramDefRoot)
			{
				if (IsDesignMode)
				{
					anEntry = new AlfaUniEntry("newObjMenu", "New Definition", null, false);
					anEntry.Handler += new ActionHandler(this.CmNewDescription);
					cMenu.AddEntry(anEntry);
				}

				string newCusomTemplateCaption = Tr.Translate("Create New Custom Diagram Definition") + "...";
				anEntry = new AlfaUniEntry("newObjMenu", newCusomTemplateCaption, null, false);
				anEntry.Handler += new ActionHandler(this.CmNewCustomDefinition);
				cMenu.AddEntry(anEntry);

				isModifying = true;
				objAdded = true;
			}
			else if (aNode.Tag is string && (string)aNode.Tag as string == tagDDGroupNode)
			{
				if (IsDesignMode)
				{
					anEntry = new AlfaUniEntry("newObjMenu", Tr.Translate("New Definition"), null, false);
					anEntry.Handler += new ActionHandler(this.CmNewDescription);
					cMenu.AddEntry(anEntry);
				}

				string newCusomTemplateCaption = Tr.Translate("Create New Custom Diagram Definition") + "...";
				anEntry = new AlfaUniEntry("newObjMenu", newCusomTemplateCaption, null, false);
				anEntry.Handler += new ActionHandler(this.CmNewCustomDefinition);
				cMenu.AddEntry(anEntry);

				isModifying = true;
				objAdded = true;
			}
			else if (aNode.Tag is string && (string)aNode.Tag as string == tagTBItemGroupNode)
			{
				string newCusomTemplateCaption = Tr.Translate("Create New Custom Diagram Item Template") + "...";
				anEntry = new AlfaUniEntry("newObjMenu", newCusomTemplateCaption, null, false);
				anEntry.Handler += new ActionHandler(this.CmNewCustomItem);
				cMenu.AddEntry(anEntry);

				isModifying = true;
				objAdded = true;
			}
			else if (aNode.Tag is string)
			{
				anEntry = new AlfaUniEntry("newObjMenu", Tr.Translate("New Group"), null, false);
				anEntry.Handler += new ActionHandler(this.CmNewGroup);
				cMenu.AddEntry(anEntry);
				objAdded = true;
			}
			else if (aNode.Tag is AlfaDiagramGroup)
			{
				AlfaDiagramGroup aGroup = (AlfaDiagramGroup)aNode.Tag;
				string newItemCaption = "";
				newItemCaption = Tr.Translate("New Item");
				// The group named "CustomItems" gets the custom template command instead of a
				// plain new item. CeDelete uses the same name to block deleting that group.
				if (aGroup.Name == "CustomItems")
				{
					newItemCaption = Tr.Translate("Create New Custom Diagram Item Template") + "...";
					anEntry = new AlfaUniEntry("newObjMenu", newItemCaption, null, false);
					anEntry.Handler += new ActionHandler(this.CmNewCustomItem);
				}
				else
				{
					anEntry = new AlfaUniEntry("newObjMenu", newItemCaption, null, false);
					anEntry.Handler += new ActionHandler(this.CmNewDiagram);
				}
				cMenu.AddEntry(anEntry);
				isModifying = true;
				objAdded = true;
			}
			else if (aNode.Tag is AlfaDiagramDescription)
			{
				cMenu.Add(Tr.Translate("Show Usage..."), new ActionHandler(this.CmShowObjectUsage));
				cMenu.AddSeparator();
				isModifying = true;
				objAdded = true;
			}

			else if (aNode.Tag is AlfaNodeDescriptionArray)
			{
				anEntry = new AlfaUniEntry("newObjMenu", Tr.Translate("New Node") + "...", null, false);
				anEntry.Handler += new ActionHandler(this.CmNewNode);
				cMenu.AddEntry(anEntry);
				isModifying = true;
			}
			else if (aNode.Tag is AlfaConnectionDescriptionArray)
			{
				anEntry = new AlfaUniEntry("newObjMenu", Tr.Translate("New Connection") + "...", null, false);
				anEntry.Handler += new ActionHandler(this.CmNewConnection);
				cMenu.AddEntry(anEntry);
				isModifying = true;
			}
			else if (aNode.Tag is CustomButtonDescriptionArray)
			{
				anEntry = new AlfaUniEntry("newObjMenu", Tr.Translate("New Toolbox Item") + "...", null, false);
				anEntry.Handler += new ActionHandler(this.CmNewCustomButton);
				cMenu.AddEntry(anEntry);
				isModifying = true;
			}
			else if (aNode.Tag is AlfaButtonDescriptionArray)
			{
				anEntry = new AlfaUniEntry("newStdObjMenu", Tr.Translate("New Shape") + "...", null, false);
				anEntry.Handler += new ActionHandler(this.CmNewStandardButton);
				cMenu.AddEntry(anEntry);
				isModifying = true;
			}
			else if (aNode.Tag is AlfaDiagramQueryDescriptionArray)
			{
				anEntry = new AlfaUniEntry("newObjMenu", Tr.Translate("New Default Objects Query"), null, false);
				anEntry.Handler += new ActionHandler(this.CmNewDiagramQuery);
				cMenu.AddEntry(anEntry);
				isModifying = true;
			}
			else if (aNode.Tag is ConnectedDiagramDescriptionArray)
			{
				anEntry = new AlfaUniEntry("newObjMenu", Tr.Translate("New Connected Diagram"), null, false);
				anEntry.Handler += new ActionHandler(this.CmNewConnectedDiagram);
				cMenu.AddEntry(anEntry);
				isModifying = true;
			}
			else if (aNode.Tag is AlfaDiagram)
			{
				cMenu.Add(Tr.Translate("Show Usage..."), new ActionHandler(this.CmShowObjectUsage));
				cMenu.AddSeparator();
				anEntry = new AlfaUniEntry("Edit", Tr.Translate("Design Diagram Item Template") + "...", null, false);
				anEntry.Handler = new ActionHandler(this.CmEditDiagram);
				cMenu.AddEntry(anEntry);

				isModifying = true;
				objAdded = true;
			}
			else if (aNode.Tag is AlfaNodeDescription)
			{
				anEntry = new AlfaUniEntry("newNGMenu", Tr.Translate("New Node Group"), null, false);
				anEntry.Handler += new ActionHandler(this.CmNewNodeGroup);
				cMenu.AddEntry(anEntry);
				anEntry = new AlfaUniEntry("newDDMenu", Tr.Translate("New Decoration"), null, false);
				anEntry.Handler += new ActionHandler(this.CmNewDecoration);
				cMenu.AddEntry(anEntry);
				isModifying = true;
			}
			else if (aNode.Tag is AlfaConnectionDescription)
			{
				anEntry = new AlfaUniEntry("newDDMenu", Tr.Translate("New Decoration"), null, false);
				anEntry.Handler += new ActionHandler(this.CmNewDecoration);
				cMenu.AddEntry(anEntry);
				isModifying = true;
			}
			else if (aNode.Tag is AlfaToolboxItemDescription)
			{
				isModifying = true;
			}
			else if (aNode.Tag is AlfaButtonDescription)
			{
				isModifying = true;
			}
			else if (aNode.Tag is AlfaDiagramQueryDescription)
			{
				isModifying = true;
			}
			else if (aNode.Tag is ConnectedDiagramDescription)
			{
				isModifying = true;
			}
			else if (aNode.Tag is AlfaNodeGroup)
			{
				isModifying = true;
			}
			else if (aNode.Tag is DecorationDescription)
			{
				isModifying = true;
			}

			if (objAdded && this.IsDesignMode)
			{
				// Each separator is added only when the menu already has entries, so the menu
				// never starts with one.
				if (cMenu.Items.Count > 0)
				{
					cMenu.AddEntry(separator);
				}
				anEntry = new AlfaUniEntry("saveMenu", Tr.Translate("Save As") + "...", null, false);
				anEntry.Handler += new ActionHandler(this.CmSaveAs);
				cMenu.AddEntry(anEntry);
			}

			if (isModifying == true)
			{
				if (cMenu.Items.Count > 0)
				{
					cMenu.AddEntry(separator);
				}
				if (this.CanCreateCutEntry(aNode))
				{
					anEntry = AlfaMenuManager.CreateCutEntry();
					anEntry.Handler += new ActionHandler(this.CmCut);
					anEntry.Enabler += new ItemEnabler(this.CeCut);
					cMenu.AddEntry(anEntry);
				}

				if (this.CanCreateCopyEntry(aNode))
				{
					anEntry = AlfaMenuManager.CreateCopyEntry();
					anEntry.Handler += new ActionHandler(this.CmCopy);
					anEntry.Enabler += new ItemEnabler(this.CeCopy);
					cMenu.AddEntry(anEntry);
				}

				if (this.CanCreatePasteEntry(aNode))
				{
					anEntry = AlfaMenuManager.CreatePasteEntry();
					anEntry.Handler += new ActionHandler(this.CmPaste);
					anEntry.Enabler += new ItemEnabler(this.CePaste);
					cMenu.AddEntry(anEntry);
				}

				if (this.CanCreateDeleteEntry(aNode))
				{
					anEntry = AlfaMenuManager.CreateDeleteEntry();
					anEntry.Handler += new ActionHandler(this.CmDelete);
					anEntry.Enabler += new ItemEnabler(this.CeDelete);
					cMenu.AddEntry(anEntry);
				}
			}
			if (cMenu.Items.Count > 0)
			{
				cMenu.AddEntry(separator);
			}
			this.AddNavigationMenu(cMenu);
		}

		/// <summary>
		/// Nodes with string tags or no tag cannot be cut, copied or deleted; any node tagged with
		/// an object or collection can.
		/// </summary>
		public override bool CanCreateCutEntry(TreeNode aNode)
		{
			if (aNode.Tag != null && !(aNode.Tag is string))
				return true;
			return false;
		}

		public override bool CanCreateCopyEntry(TreeNode aNode)
		{
			if (aNode.Tag != null && !(aNode.Tag is string))
				return true;
			return false;
		}
		public override bool CanCreateDeleteEntry(TreeNode aNode)
		{
			if (aNode.Tag != null && !(aNode.Tag is string))
				return true;
			return false;
		}

		/// <summary>
		/// Paste is offered everywhere except on the Toolbox Items folder and on standard shape
		/// nodes. Whether the clipboard holds usable XML is checked later, by CePaste and the
		/// PasteIn* methods.
		/// </summary>
		public override bool CanCreatePasteEntry(TreeNode aNode)
		{
			if (aNode.Tag is string &&
				(string)aNode.Tag == tagToolboxItems)
				return false;
			if (aNode.Tag is AlfaButtonDescription &&
				((AlfaButtonDescription)aNode.Tag).IsStandard == true)
				return false;
			return true;
		}

		/// <summary>
		/// Handles a member edit reported by a grid descriptor. It acts on SelectedNode, so the
		/// grid must still show the selected node's object. Node text and grid caption are
		/// refreshed and Modified is set. Some properties also trigger a partial rebuild of the
		/// tree.
		/// </summary>
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
				return;

			object obj = aNode.Tag;
			if (obj is AlfaDiagramDescription)
			{
				AlfaDiagramDescription dd = (AlfaDiagramDescription)obj;
				aNode.Text = dd.Name;
				designManager.SetGridCaption(dd.Name);
				this.SetNodeProperties(aNode, dd);
				Modified = true;
				// A new group moves the definition to another folder, so the whole definitions
				// list is rebuilt with dd reselected. The old aNode is no longer in the tree
				// afterwards.
				if (e.Property.Name == "Group")
				{
					BuildDescriptionNodes(descrRoot, dd);
				}
				else if (
					e.Property.Name == "CustomButtons" ||
					e.Property.Name == "Buttons" ||
					e.Property.Name == "Queries" ||
					e.Property.Name == tagNodes ||
					e.Property.Name == tagConnections ||
					e.Property.Name == "ConnectedDiagrams"
					)
				{
					// Collection edits rebuild only this definition's category folders, keeping
					// their expanded state.
					this.BuildDescriptionNode(aNode, dd, dd);
				}
			}
			else if (obj is AlfaDiagramGroup)
			{
				AlfaDiagramGroup dd = (AlfaDiagramGroup)obj;
				aNode.Text = dd.Name;
				designManager.SetGridCaption(dd.Name);
				Modified = true;
			}

			else if (obj is AlfaDiagram)
			{
				AlfaDiagram diagram = (AlfaDiagram)obj;
				if (e.Property.Name == "ItemName")
				{
					// The name is trimmed on every ItemName edit, so a name entered as " Item1 "
					// is stored as "Item1".
					diagram.ItemName = diagram.ItemName.Trim();
				}
				aNode.Text = diagram.ItemName;
				designManager.SetGridCaption(diagram.ItemName);
				Modified = true;

				//UNDO
				if (this.FindOpenedDiagram(diagram) != null)
				{
					// For an open diagram, the edit is pushed to its undo manager as a property
					// command. The command holds the old value from the event and the value read
					// back now.
					DesignObjectInfo objInfo = (DesignObjectInfo)e.Field.Owner.BaseObject;
					AlfaDiagramPropertyInfo eInfo = new AlfaDiagramPropertyInfo(objInfo, e.Field.Getter, e.Field.Setter);
					eInfo.SourceValue = e.OldValue;
					eInfo.TargetValue = eInfo.GetValue();
					AlfaDiagramCommand cmd = new AlfaDiagramCommandDiagramModifyProperty(diagram, eInfo);
					diagram.UndoManager.AddCommand(cmd);
				}

				if (e.Property.Name == "DesignGroup")
				{
					// A new design group moves the template between folders, so the custom items
					// group is rebuilt with the template reselected.
					this.BuildGroupNode(this.customItemsRoot, this.customItemsGroup, diagram);
				}
			}
			else if (obj is AlfaNodeGroup)
			{
				AlfaNodeGroup nodeGroup = (AlfaNodeGroup)aNode.Tag;
				aNode.Text = nodeGroup.ShowName;
				Modified = true;

			}

			else if (obj is DecorationDescription)
			{
				DecorationDescription decoration = (DecorationDescription)aNode.Tag;
				aNode.Text = decoration.ShowName;
				Modified = true;
			}

			else if (obj is AlfaDiagramQueryDescription)
			{
				AlfaDiagramQueryDescription aQuery = (AlfaDiagramQueryDescription)aNode.Tag;
				aNode.Text = aQuery.ShowName;
				Modified = true;
			}

			else if (obj is AlfaNodeDescription)
			{
				AlfaNodeDescription nodeDescr = (AlfaNodeDescription)aNode.Tag;
				aNode.Text = nodeDescr.ShowName;
				Modified = true;
			}

			else if (obj is AlfaConnectionDescription)
			{
				AlfaConnectionDescription aConnection = (AlfaConnectionDescription)obj;
				aNode.Text = aConnection.ShowName;
				Modified = true;
			}

			else if (obj is AlfaButtonDescription)
			{
				AlfaButtonDescription aButton = (AlfaButtonDescription)obj;
				aNode.Text = aButton.GetDesignCaption();
				Modified = true;
			}

			else if (obj is ConnectedDiagramDescription)
			{
				ConnectedDiagramDescription connDiagModel = (ConnectedDiagramDescription)aNode.Tag;
				aNode.Text = connDiagModel.ShowName;
				Modified = true;
			}

			// Runs for every tag type, setting the change flag on the object or on its enclosing
			// definition.
			SetNodeModified(aNode);
			propGrid.Refresh();
		}


		/// <summary>
		/// Reacts to edits made inside an open diagram designer. A "Name" operation on a modified
		/// diagram marks the tree modified and updates its tree text.
		/// </summary>
		protected void OnDiagramChanged(object sender, AlfaDiagramOperationEventArgs e)
		{
			if (sender is AlfaDiagram)
			{
				AlfaDiagram diagram = (AlfaDiagram)sender;
				// A "Diagram" operation raises Modified whatever the diagram's own flag says.
				if (e.Operation == "Diagram")
				{
					Modified = true;
				}

				if (e.Operation == "Name")
				{
					if (diagram.Modified)
					{
						Modified = true;
						TreeNode diagramNode = this.FindDiagramNode(diagram);
						if (diagramNode != null)
						{
							diagramNode.Text = diagram.Name;
						}
					}
				}
			}
		}

		public override void SetMetaModelChanged()
		{
			this.bModified = true;
		}

		/// <summary>
		/// Saves only when something is pending. On success the flag is cleared before
		/// ResetModifiedDiagramState runs. On failure the error is shown and bModified stays true,
		/// so a later call tries again.
		/// </summary>
		public override void SaveMetaModel()
		{
			if (!bModified)
				return;
			try
			{

				diagramRTE.DiagramManager.SaveIntoDatabase();
				this.bModified = false;
				ResetModifiedDiagramState();
			}
			catch (Exception e)
			{
				AlfaGui.ShowError("Can't save Diagram Model\r\n" + e.Message);
			}
		}


		/// <summary>
		/// Method edits change no displayed text, so only the change flags are set.
		/// </summary>
		public void OnNodeMethodChanged(object sender, AlfaDEventArgs e)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
				return;

			SetNodeModified(aNode);
			Modified = true;
		}

		/// <summary>
		/// Shows a descriptor for the selected node's object and wires its change events to
		/// OnNodeChanged and OnNodeMethodChanged. The grid is cleared first, so it stays empty for
		/// a node with no matching branch, or for a child item without an enclosing definition.
		/// </summary>
		public override void SetPropertyGridObject(TreeNode aNode)
		{
			propGrid.SelectedObject = null;

			if (aNode == null)
				return;

			// The shared designInfo is refreshed on each selection. Child branches also set
			// DiagramDef to their enclosing definition before building a descriptor.
			this.designInfo.DiagramManager = this.dm;
			this.designInfo.XmlDiagramDesigner = this.xmlDiagramDesigner;

			if (aNode.Tag is AlfaNodeGroup)
			{
				AlfaNodeGroup nodeGroup = aNode.Tag as AlfaNodeGroup;
				AlfaDiagramDescription aParent = GetParentDescription(aNode);
				if (aParent != null)
				{
					this.designInfo.DiagramDef = aParent;
					AlfaDiagramDefNodeGroupDescriptor descr = new AlfaDiagramDefNodeGroupDescriptor(propGrid, nodeGroup, this.designInfo);
					propGrid.SelectedObject = descr;
					descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
					descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeMethodChanged);
				}
			}
			else if (aNode.Tag is DecorationDescription)
			{
				DecorationDescription decoration = aNode.Tag as DecorationDescription;
				AlfaDiagramDescription aParent = GetParentDescription(aNode);
				if (aParent != null)
				{
					// The decoration descriptor also receives its owner: the node or connection
					// description directly above it. Any other parent leaves objParent null.
					object objParent = null;
					if (aNode.Parent.Tag is AlfaNodeDescription)
						objParent = (AlfaNodeDescription)aNode.Parent.Tag;
					else if (aNode.Parent.Tag is AlfaConnectionDescription)
						objParent = (AlfaConnectionDescription)aNode.Parent.Tag;

					this.designInfo.DiagramDef = aParent;
					AlfaDiagramDefDecorationDescriptor descr = new AlfaDiagramDefDecorationDescriptor(propGrid,
						decoration, objParent, this.designInfo);
					propGrid.SelectedObject = descr;
					descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
					descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeMethodChanged);
				}
			}
			else if (aNode.Tag is AlfaDiagramDescription)
			{
				AlfaDiagramDescription descr = (AlfaDiagramDescription)aNode.Tag;
				AlfaDiagramDefDescriptor sc = new AlfaDiagramDefDescriptor(propGrid, descr, this.designInfo);
				propGrid.SelectedObject = sc;
				sc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
				sc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeMethodChanged);
				designManager.SetGridCaption(descr.Name);
			}

			else if (aNode.Tag is AlfaNodeDescription)
			{
				AlfaDiagramDescription aParent = GetParentDescription(aNode);
				if (aParent != null)
				{
					this.designInfo.DiagramDef = aParent;
					AlfaNodeDescription nodeDescr = (AlfaNodeDescription)aNode.Tag;
					AlfaDiagramDefNodeDescriptor desc = new AlfaDiagramDefNodeDescriptor(propGrid, nodeDescr, this.designInfo);
					propGrid.SelectedObject = desc;
					desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
					desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeMethodChanged);
					designManager.SetGridCaption(aParent.Name);
				}
			}

			else if (aNode.Tag is AlfaConnectionDescription)
			{
				AlfaDiagramDescription aParent = GetParentDescription(aNode);
				if (aParent != null)
				{
					this.designInfo.DiagramDef = aParent;
					AlfaConnectionDescription aConnection = (AlfaConnectionDescription)aNode.Tag;
					AlfaDiagramDefConnectionDescriptor desc = new AlfaDiagramDefConnectionDescriptor(propGrid, aConnection, this.designInfo);
					propGrid.SelectedObject = desc;
					desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
					desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeMethodChanged);
					designManager.SetGridCaption(aParent.Name);
				}
			}

			else if (aNode.Tag is AlfaButtonDescription)
			{
				AlfaButtonDescription aButton = (AlfaButtonDescription)aNode.Tag;
				AlfaDiagramDescription aParent = GetParentDescription(aNode);
				if (aParent != null)
				{
					this.designInfo.DiagramDef = aParent;
					AlfaDiagramDefButtonDescriptor desc = null;
					// The button's Type picks the descriptor class: "Custom" for toolbox items,
					// "Standard" and "DesignedShape" for the two kinds of shape.
					switch (aButton.Type)
					{
						case "Custom":
							desc = new AlfaDiagramDefButtonDescriptor(propGrid, aButton, this.designInfo);
							break;
						case "Standard":
							desc = new AlfaDiagramDefStdButtonDescriptor(propGrid, aButton, this.designInfo);
							break;
						case "DesignedShape":
							desc = new AlfaDiagramDefDesignedButtonDescriptor(propGrid, aButton, this.designInfo);
							break;
					}

					propGrid.SelectedObject = desc;
					desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
					desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeMethodChanged);
					designManager.SetGridCaption(aButton.Name);
				}
			}

			else if (aNode.Tag is AlfaDiagramQueryDescription)
			{
				AlfaDiagramDescription aParent = this.GetParentDescription(aNode);
				if (aParent != null)
				{
					this.designInfo.DiagramDef = aParent;
					AlfaDiagramQueryDescription query = (AlfaDiagramQueryDescription)aNode.Tag;
					AlfaDiagramDefQueryDescriptor desc = new AlfaDiagramDefQueryDescriptor(propGrid, query, this.designInfo);
					propGrid.SelectedObject = desc;
					desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
					desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeMethodChanged);
					this.designManager.SetGridCaption(aParent.Name);
				}
			}

			else if (aNode.Tag is ConnectedDiagramDescription)
			{
				AlfaDiagramDescription aParent = GetParentDescription(aNode);
				if (aParent != null)
				{
					this.designInfo.DiagramDef = aParent;
					ConnectedDiagramDescription connDiagm = (ConnectedDiagramDescription)aNode.Tag;
					ConnectedDiagramDescriptor desc = new ConnectedDiagramDescriptor(propGrid, connDiagm, this.designInfo);
					propGrid.SelectedObject = desc;
					desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
					desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeMethodChanged);
					this.designManager.SetGridCaption(aParent.Name);
				}
			}

			else if (aNode.Tag is AlfaDiagramGroup)
			{
				AlfaDiagramGroup group = (AlfaDiagramGroup)aNode.Tag;
				AlfaDiagramGroupDescriptor descr = new AlfaDiagramGroupDescriptor(propGrid, group, this.dm);
				propGrid.SelectedObject = descr;
				descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
				descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeMethodChanged);
				designManager.SetGridCaption(group.Name);
			}

			else if (aNode.Tag is AlfaDiagram)
			{
				AlfaDiagram diagram = (AlfaDiagram)aNode.Tag;
				AlfaDiagramGroup group = this.GetParentGroup(aNode);
				// The template descriptor is shown only for toolbox templates that resolve to a
				// group. The caption is set in either case.
				if (group != null && diagram.IsToolbox)
				{
					AlfaDesignDiagramDescriptor descr = new AlfaDesignDiagramDescriptor(propGrid, diagram, group);
					propGrid.SelectedObject = descr;
					descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
					descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeMethodChanged);
				}
				designManager.SetGridCaption(diagram.Name);
			}
		}

		/// <summary>
		/// Shows usage for the selected object when it implements IDefAttributes. Errors are shown
		/// to the user rather than thrown.
		/// </summary>
		protected void CmShowObjectUsage(AlfaUniEntry entry)
		{
			try
			{
				IDefAttributes refImage = null;
				if (SelectedNode.Tag is IDefAttributes)
					refImage = (IDefAttributes)SelectedNode.Tag;
				if (refImage != null)
				{
					List<IDefAttributes> objects = new List<IDefAttributes>();
					objects.Add(refImage);
					tree.ShowObjectsUsage(objects);
				}
			}
			catch (Exception e)
			{
				AlfaGui.ShowError(tree, e);
			}
		}



		/// <summary>
		/// Creates a template in the selected group. A toolbox group yields a toolbox item with
		/// defaults from diagramRTE.Options and a name from gr.GetDiagramUniqueName("ToolboxItem").
		/// Any other group yields a template diagram named from "TemplateDiagram". The diagram is
		/// added to the group, its node is selected, and it opens in the designer.
		/// </summary>
		private void CmNewDiagram(AlfaUniEntry anEntry)
		{
			if (SelectedNode.Tag is AlfaDiagramGroup)
			{
				AlfaDiagramGroup gr = (AlfaDiagramGroup)SelectedNode.Tag;
				AlfaDiagram diagram = new AlfaDiagram(dm, dm.ModelSource);
				string diagramDefault = "";
				if (gr.Toolbox)
				{
					diagram.SetStateFlags(QuanoLix.AlfaDiagramState.Toolbox, true);
					diagram.SetToolboxDefaultValues(diagramRTE.Options);
					diagramDefault = "ToolboxItem";
				}
				else
				{
					diagram.SetStateFlags(QuanoLix.AlfaDiagramState.Template, true);
					diagramDefault = "TemplateDiagram";
				}

				diagram.ItemName = gr.GetDiagramUniqueName(diagramDefault);
				diagram.DiagramGroupName = gr.Name;

				diagram.TechInfo.ChangeTechInfoAsCreated();
				gr.Diagrams.Add(diagram);

				TreeNode anode = CreateDiagramNode(SelectedNode, diagram, diagram);
				if (anode != null)
				{
					Modified = true;

					SelectedNode = anode;
				}
				OpenDesignDiagram(diagram, gr);
			}
		}

		/// <summary>
		/// Creates a custom definition from a base definition chosen in a selector dialog. The
		/// group is the selected folder's text when a definition group folder is selected,
		/// otherwise "" for the root. The new definition is Protected and Hidden. A failed creation
		/// throws AlfaSolutionException.
		/// </summary>
		private void CmNewCustomDefinition(AlfaUniEntry anEntry)
		{
			string group = "";
			if (SelectedNode.Tag is string &&
				(string)SelectedNode.Tag as string == tagDDGroupNode)
			{
				group = this.SelectedNode.Text;
			}
			IAlfaContext context = this.MS.Context;
			AlfaDataSet ds = AlfaDMDesigner.CreateBaseDefinitionsDataSet(context);
			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				AlfaGui.ShowInfo(Tr.Translate("There are no diagram definitions to select"));
				return;
			}
			DataSetSelectorDlg sDlg = new DataSetSelectorDlg(MS);
			sDlg.DataSet = ds;
			sDlg.Text = Tr.TranslateMM("Diagram Definition Selector");
			DialogResult dlgResult = sDlg.ShowDialog(tree);
			sDlg.Dispose();
			if (dlgResult != DialogResult.OK)
			{
				return;
			}

			if (sDlg.Selection.Count == 0)
			{
				return;
			}

			// Only the first selected row is used; its Name column gives the base definition
			// passed to CreateCustomDefinition.
			string qualifiedItem = ds.GetString(sDlg.Selection[0], "Name");

			AlfaDiagramDescription obj = AlfaDMDesigner.CreateCustomDefinition(MS, qualifiedItem);

			if (obj == null)
			{
				throw new QuanoLix.AlfaSolutionException(Tr.Translate("Cannot create custom definition"));
			}

			obj.Accessibility = AlfaAccessibility.Protected;
			obj.Visibility = Visibility.Hidden;
			obj.Group = group;
			obj.TechInfo.ChangeTechInfoAsCreated();

			TreeNode newNode = CreateDescriptionNode(SelectedNode, obj, obj);
			if (newNode != null)
			{
				Modified = true;
				SelectedNode = newNode;
			}
		}
		/// <summary>
		/// Same flow as CmNewCustomDefinition, for item templates. The design group comes from a
		/// selected design-group folder and the base item from the selector. The created template
		/// is added under the selected node and opened in the designer.
		/// </summary>
		private void CmNewCustomItem(AlfaUniEntry anEntry)
		{
			string group = "";
			if (SelectedNode.Tag is string &&
				(string)SelectedNode.Tag as string == tagTBItemGroupNode)
			{
				group = this.SelectedNode.Text;
			}

			IAlfaContext context = this.MS.Context;

			AlfaDiagramGroup diagramGroup = this.customItemsGroup;

			AlfaDataSet ds = AlfaDMDesigner.CreateCombinedBaseItemsDataSet(context, false);

			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				AlfaGui.ShowInfo(Tr.Translate("There are no diagram items to select"));
				return;
			}
			DataSetSelectorDlg sDlg = new DataSetSelectorDlg(MS);
			sDlg.DataSet = ds;
			sDlg.Text = Tr.TranslateMM("Diagram Item Template Selector");
			DialogResult dlgResult = sDlg.ShowDialog(tree);
			sDlg.Dispose();
			if (dlgResult != DialogResult.OK)
			{
				return;
			}
			if (sDlg.Selection.Count == 0)
			{
				return;
			}

			string qualifiedItem = AlfaDMDesigner.GetQualifiedBaseItem(ds, sDlg.Selection[0]);

			AlfaDiagram obj = AlfaDMDesigner.CreateCustomItemDiagram(MS, qualifiedItem, diagramGroup);

			if (obj == null)
			{
				throw new QuanoLix.AlfaSolutionException(Tr.Translate("Cannot create custom item"));
			}

			obj.Accessibility = AlfaAccessibility.Protected;
			obj.Visibility = Visibility.Hidden;
			obj.DesignGroup = group;
			obj.TechInfo.ChangeTechInfoAsCreated();

			TreeNode newNode = CreateDiagramNode(SelectedNode, obj, obj);
			if (newNode != null)
			{
				Modified = true;
				SelectedNode = newNode;
			}

			OpenDesignDiagram(obj, diagramGroup);
		}

		/// <summary>
		/// Switches to the template's panel when it is already open. Otherwise it opens the
		/// template only when GetParentGroup finds its group.
		/// </summary>
		private void CmEditDiagram(AlfaUniEntry anEntry)
		{
			if (SelectedNode.Tag is AlfaDiagram)
			{
				AlfaDiagram diagram = (AlfaDiagram)SelectedNode.Tag;

				AlfaDesignDiagramPanel panel = FindOpenedDiagram(diagram);

				if (panel != null)
				{
					diagramRTE.DesignManager.SelectDocument(panel);
					return;
				}

				AlfaDiagramGroup aDiagramGroup = GetParentGroup(SelectedNode);

				if (aDiagramGroup != null)
				{
					OpenDesignDiagram(diagram, aDiagramGroup);
				}
			}
		}

		/// <summary>
		/// Adds a toolbox group named through dm.GetGroupUniqueName("ToolboxGroup") under any
		/// string-tagged node. The menu offers this command on the Toolbox Items folder.
		/// </summary>
		private void CmNewGroup(AlfaUniEntry anEntry)
		{

			object objTag = SelectedNode.Tag;
			if (objTag is string)
			{
				string tagGroupRoot = (string)objTag;
				AlfaDiagramGroup gr = null;
				{
					gr = new AlfaDiagramGroup(dm.GetGroupUniqueName("ToolboxGroup"), dm);
					gr.Toolbox = true;
					dm.Groups.Add(gr);

					if (gr != null)
					{
						Modified = true;
						TreeNode anode = CreateGroupNode(SelectedNode, gr, gr);
						if (anode != null)
						{
							SelectedNode = anode;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds an empty definition named through dm.GetDiagramDefUniqueName("DiagramDefinition"),
		/// placed in the selected folder's group or at the root. The new object is passed as
		/// aSelObj, so its node becomes SelectedNode, which is what EnsureVisible then scrolls to.
		/// </summary>
		private void CmNewDescription(AlfaUniEntry anEntry)
		{
			string group = "";
			if (SelectedNode.Tag is string &&
				(string)SelectedNode.Tag as string == tagDDGroupNode)
			{
				group = this.SelectedNode.Text;
			}

			AlfaDiagramDescription obj = new AlfaDiagramDescription();
			string descrUniqueName = dm.GetDiagramDefUniqueName("DiagramDefinition");
			obj.Name = descrUniqueName;
			obj.Group = group;
			obj.TechInfo.ChangeTechInfoAsCreated();

			dm.DiagramDefs.Add(obj);

			BeginUpdate();

			this.CreateDescriptionNode(SelectedNode, obj, obj);
			Modified = true;

			EndUpdate();

			SelectedNode.EnsureVisible();

		}

		/// <summary>
		/// The new node group takes the class name of the node type it is added to.
		/// GetParentDescription must find an enclosing definition, since its Changed flag is set
		/// directly.
		/// </summary>
		private void CmNewNodeGroup(AlfaUniEntry anEntry)
		{
			TreeNode sNode = SelectedNode;
			AlfaDiagramDescription aDiagramDescription = GetParentDescription(sNode);

			AlfaNodeDescription parentNode = sNode.Tag as AlfaNodeDescription;
			AlfaNodeGroup nodeGroup = new AlfaNodeGroup(parentNode.ClassName);

			parentNode.Groups.Add(nodeGroup);

			aDiagramDescription.Changed = true;

			BeginUpdate();

			this.CreateNodeGroupNode(sNode, nodeGroup, nodeGroup);
			Modified = true;

			EndUpdate();

			SelectedNode.EnsureVisible();
		}

		/// <summary>
		/// A node type gets a decoration at position None; a connection gets one at position End.
		/// The enclosing definition is marked changed in both cases.
		/// </summary>
		private void CmNewDecoration(AlfaUniEntry anEntry)
		{
			TreeNode sNode = SelectedNode;
			AlfaDiagramDescription aDiagramDescription = this.GetParentDescription(sNode);

			DecorationDescription decDescr = null;
			if (sNode.Tag is AlfaNodeDescription)
			{
				decDescr = ((AlfaNodeDescription)sNode.Tag).Decorations.AddNewItem(AlfaDecorationPosition.None);
			}
			else if (sNode.Tag is AlfaConnectionDescription)
			{
				decDescr = ((AlfaConnectionDescription)sNode.Tag).Decorations.AddNewItem(AlfaDecorationPosition.End);
			}

			aDiagramDescription.Changed = true;

			BeginUpdate();
			this.CreateDecorationDescriptionNode(sNode, decDescr, decDescr);
			Modified = true;

			EndUpdate();

			SelectedNode.EnsureVisible();
		}

		/// <summary>
		/// Lets the user pick a class and adds a node type for it. Each class may appear once per
		/// definition: if Nodes.Find already returns an entry for the class, a warning is shown and
		/// nothing is added.
		/// </summary>
		private void CmNewNode(AlfaUniEntry anEntry)
		{
			if (SelectedNode == null)
				return;

			TreeNode sNode = SelectedNode;
			AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;
			AlfaDiagramDescription aDiagramDescr = GetParentDescription(sNode);

			AlfaObjSelectComboDlg ssDlg = new AlfaObjSelectComboDlg();
			AlfaStrArray classNames = AlfaDMDesigner.GetSelectorClassNames(ms.Context);
			ssDlg.Items = classNames;
			ssDlg.Text = "Select Node Class";
			DialogResult dlgResult = ssDlg.ShowDialog();
			ssDlg.Dispose();
			if (dlgResult != DialogResult.OK || ssDlg.SelectionCount == 0)
				return;

			string selClassName = (string)ssDlg.Selection[0];

			if (aDiagramDescr.Nodes.Find(selClassName) != null)
			{
				AlfaGui.ShowWarning("Node for selected class already exists.");
				return;
			}

			AlfaNodeDescription nodeDescr = new AlfaNodeDescription();
			nodeDescr.ClassName = selClassName;
			aDiagramDescr.Nodes.Add(nodeDescr);

			BeginUpdate();
			TreeNode newSNode = CreateNodeDescriptionNode(sNode, nodeDescr, nodeDescr);
			EndUpdate();
			aDiagramDescr.Changed = true;
			Modified = true;

			newSNode.EnsureVisible();
		}

		/// <summary>
		/// Asks for the source class and then the target class in two dialogs; cancelling either
		/// adds nothing. No existing connection is looked up, so the same pair can be added more
		/// than once.
		/// </summary>
		private void CmNewConnection(AlfaUniEntry anEntry)
		{
			if (SelectedNode == null)
				return;

			TreeNode sNode = SelectedNode;
			AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;
			AlfaDiagramDescription aDiagramDescr = GetParentDescription(sNode);
			AlfaStrArray classNames = AlfaDMDesigner.GetSelectorClassNames(ms.Context);

			AlfaObjSelectComboDlg ssDlg = new AlfaObjSelectComboDlg();
			ssDlg.Items = (classNames);
			ssDlg.Text = "Select Connection from Class";
			DialogResult dlgResult = ssDlg.ShowDialog();
			ssDlg.Dispose();
			if (dlgResult != DialogResult.OK || ssDlg.SelectionCount == 0)
				return;

			string fromClassName = (string)ssDlg.Selection[0];

			ssDlg = new AlfaObjSelectComboDlg();
			ssDlg.Items = (classNames);
			ssDlg.Text = "Select Connection to Class";
			dlgResult = ssDlg.ShowDialog();
			ssDlg.Dispose();
			if (dlgResult != DialogResult.OK || ssDlg.SelectionCount == 0)
				return;

			string toClassName = (string)ssDlg.Selection[0];

			AlfaConnectionDescription aObj = new AlfaConnectionDescription();
			aObj.FromClass = fromClassName;
			aObj.ToClass = toClassName;
			aDiagramDescr.Connections.Add(aObj);

			BeginUpdate();

			TreeNode newSNode = CreateConnectionDescriptionNode(sNode, aObj, aObj);

			EndUpdate();
			aDiagramDescr.Changed = true;
			Modified = true;

			newSNode.EnsureVisible();
		}

		/// <summary>
		/// Adds shapes picked in a multi-select dialog, skipping any whose qualified name
		/// Buttons.FindByName already finds. Rows of category "STD" become standard buttons named
		/// by that qualified name. Other rows become designed shapes named through
		/// Buttons.GetUniqueName("DS_Button"), with the qualified name as ShapeTemplate.
		/// </summary>
		private void CmNewStandardButton(AlfaUniEntry anEntry)
		{
			if (SelectedNode == null)
				return;

			TreeNode sNode = SelectedNode;
			AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(sNode);

			AlfaDataSet allDs = AlfaDMDesigner.CreateCombinedStandardButtonsDataSet(this.MS.Context, true);

			DataSetSelectorDlg sDlg = new DataSetSelectorDlg(MS);
			sDlg.DataSet = allDs;
			sDlg.MultiSelect = true;
			sDlg.Text = Tr.TranslateMM("Diagram Shapes Selector");
			DialogResult dlgRes = sDlg.ShowDialog(tree);
			sDlg.Dispose();
			if (dlgRes != DialogResult.OK)
			{
				return;
			}

			if (sDlg.Selection.Count == 0)
			{
				return;
			}

			// Example: rows 2, 5 and 7 are chosen and the shape for row 5 already exists, so
			// selection holds 2 and 7.
			AlfaIntArray selection = new AlfaIntArray();
			for (int iSel = 0; iSel < sDlg.Selection.Count; iSel++)
			{
				string qButton = AlfaDMDesigner.GetQualifiedBaseItem(allDs, sDlg.Selection[iSel]);
				if (aDiagramDescr.Buttons.FindByName(qButton) == null)
					selection.Add(sDlg.Selection[iSel]);
			}
			if (selection.Count == 0)
				return;

			this.BeginUpdate();

			TreeNode newSNode = null;
			for (int iSel = 0; iSel < selection.Count; iSel++)
			{
				string qButton = AlfaDMDesigner.GetQualifiedBaseItem(allDs, selection[iSel]);
				AlfaButtonDescription aButton = new AlfaButtonDescription();

				if (allDs[selection[iSel]].Category == "STD")
				{
					aButton.Name = qButton;
					aButton.IsStandard = true;
				}
				else
				{
					aButton.IsDesignedShape = true;
					aButton.Name = aDiagramDescr.Buttons.GetUniqueName("DS_Button");
					aButton.ShapeTemplate = qButton;
				}

				aDiagramDescr.Buttons.Add(aButton);

				// Only the last new node is passed as the selection object, so the tree selects
				// just that node. Continuing the example, row 7's node is selected and row 2's is
				// not.
				if (iSel == selection.Count - 1)
				{
					newSNode = this.CreateButtonDescriptionNode(sNode, aButton, aButton);
				}
				else
				{
					newSNode = this.CreateButtonDescriptionNode(sNode, aButton, null);
				}
			}

			this.EndUpdate();

			aDiagramDescr.Changed = true;
			Modified = true;

			newSNode.EnsureVisible();
		}

		/// <summary>
		/// Adds a toolbox item for a class chosen from all class names. If the dialog is cancelled,
		/// className stays empty and the item is still created, named through
		/// CustomButtons.GetUniqueName("ToolboxItem").
		/// </summary>
		private void CmNewCustomButton(AlfaUniEntry anEntry)
		{
			TreeNode sNode = SelectedNode;
			AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(sNode);

			AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;
			AlfaObjSelectComboDlg sDlg = new AlfaObjSelectComboDlg();
			sDlg.Text = Tr.Translate("Select Class");
			AlfaStrArray classNames = ms.GetAllClassNames();
			classNames.Sort();
			sDlg.Items = (classNames);
			DialogResult dlgResult = sDlg.ShowDialog();
			sDlg.Dispose();
			string className = "";
			if (dlgResult == DialogResult.OK &&
				sDlg.SelectionCount > 0)
			{
				className = (string)sDlg.Selection[0];
			}

			this.BeginUpdate();

			AlfaButtonDescription aButton = new AlfaButtonDescription(className);
			aButton.IsStandard = false;
			aButton.Name = aDiagramDescr.CustomButtons.GetUniqueName("ToolboxItem");
			aDiagramDescr.CustomButtons.Add(aButton);
			CreateButtonDescriptionNode(sNode, aButton, aButton);

			EndUpdate();

			aDiagramDescr.Changed = true;
			Modified = true;
		}
		/// <summary>
		/// Adds an empty default objects query and selects its node, without showing any dialog.
		/// </summary>
		private void CmNewDiagramQuery(AlfaUniEntry anEntry)
		{
			TreeNode sNode = SelectedNode;
			AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(sNode);

			AlfaDiagramQueryDescription query = new AlfaDiagramQueryDescription();
			aDiagramDescr.Queries.Add(query);

			Modified = true;
			TreeNode nNode = CreateQueryDescriptionNode(SelectedNode, query, query);
			this.SelectedNode = nNode;
		}

		private void CmNewConnectedDiagram(AlfaUniEntry anEntry)
		{
			TreeNode sNode = SelectedNode;
			AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(sNode);

			ConnectedDiagramDescription connDescr = new ConnectedDiagramDescription();
			aDiagramDescr.ConnectedDiagrams.Add(connDescr);

			Modified = true;
			TreeNode nNode = this.CreateConnectedDiagramDescriptionNode(SelectedNode, connDescr, connDescr);
			this.SelectedNode = nNode;
		}


		/// <summary>
		/// Pastes a template into the custom items group from a design-group folder. The folder is
		/// read from SelectedNode, and the method returns without action when that node is not a
		/// design-group folder. The first AlfaDiagram element is used: its Toolbox flag follows the
		/// custom items group, its name goes through the group's GetDiagramUniqueName, and its
		/// DesignGroup is the folder name.
		/// </summary>
		private void PasteInDiagramDesignGroup(XmlReader xmlReader, TreeNode aNode)
		{
			string designGroup = "";
			if (SelectedNode.Tag is string &&
				(string)SelectedNode.Tag as string == tagTBItemGroupNode)
			{
				designGroup = this.SelectedNode.Text;
			}

			if (designGroup == "")
			{
				return;
			}

			bool read = false;
			AlfaDiagramGroup group = this.customItemsGroup;
			// Reading stops at the first matching element and other elements are skipped. Reaching
			// the end without a match shows the warning below.
			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaDiagram")
				{
					AlfaDiagram dgrm = new AlfaDiagram(dm, dm.ModelSource);
					dgrm.ReadXml(xmlReader);
					dgrm.SetStateFlags(QuanoLix.AlfaDiagramState.Toolbox, group.Toolbox);
					dgrm.DiagramGroupName = group.Name;
					dgrm.ItemName = group.GetDiagramUniqueName(dgrm.ItemName);
					dgrm.DesignGroup = designGroup;
					group.Diagrams.Add(dgrm);
					aNode = CreateDiagramNode(aNode, dgrm, dgrm);
					aNode.EnsureVisible();

					// Clearing first makes the assignment a selection change even if aNode was
					// already selected, so selection handling runs again for the new node.
					SelectedNode = null;
					SelectedNode = aNode;
					read = true;
					dgrm.Modified = true;
					this.Modified = true;
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}

		}

		/// <summary>
		/// Pastes the first AlfaDiagram element as a new template of the group on aNode. Template
		/// and Toolbox flags come from the group, and the name is run through the group's
		/// GetDiagramUniqueName.
		/// </summary>
		private void PasteInDiagramGroup(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramGroup gr = (AlfaDiagramGroup)aNode.Tag;
			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaDiagram")
				{
					AlfaDiagram dgrm = new AlfaDiagram(dm, dm.ModelSource);
					dgrm.ReadXml(xmlReader);
					dgrm.SetStateFlags(QuanoLix.AlfaDiagramState.Template, gr.Template);
					dgrm.SetStateFlags(QuanoLix.AlfaDiagramState.Toolbox, gr.Toolbox);
					dgrm.DiagramGroupName = gr.Name;
					dgrm.ItemName = gr.GetDiagramUniqueName(dgrm.ItemName);
					gr.Diagrams.Add(dgrm);
					aNode = CreateDiagramNode(aNode, dgrm, dgrm);
					aNode.EnsureVisible();

					SelectedNode = null;
					SelectedNode = aNode;
					read = true;
					dgrm.Modified = true;
					this.Modified = true;
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}

		/// <summary>
		/// Replaces the template on aNode with the pasted one after confirmation. The new diagram
		/// keeps the old item name, caption, flags, group name and reference, and takes the old
		/// one's index in the group. The old diagram is closed in the designer and disposed.
		/// </summary>
		private void PasteInDiagram(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagram dgrm = (AlfaDiagram)aNode.Tag;
			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaDiagram")
				{
					//Question 'Would you like to replace diagram definition'
					if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the diagram definition?")))
						return;

					AlfaDiagram newDgrm = new AlfaDiagram(dm, dm.ModelSource);
					newDgrm.ReadXml(xmlReader);
					newDgrm.ItemName = dgrm.ItemName;
					newDgrm.Caption = dgrm.Caption;
					newDgrm.SetStateFlags(QuanoLix.AlfaDiagramState.Template, dgrm.IsTemplate);
					newDgrm.SetStateFlags(QuanoLix.AlfaDiagramState.Toolbox, dgrm.IsToolbox);
					newDgrm.DiagramGroupName = dgrm.DiagramGroupName;
					newDgrm.Reference = dgrm.Reference;
					aNode.Tag = newDgrm;

					AlfaDiagramGroup gr = dm.Groups.FindByName(dgrm.DiagramGroupName);

					if (gr != null)
					{
						CloseOpenedDiagram(dgrm);
						int index = gr.Diagrams.IndexOf(dgrm);

						// the index must be !=-1
						if (index == -1)
						{
							// The old object goes back on the node and the unused new copy is
							// disposed, leaving the model unchanged.
							aNode.Tag = dgrm;
							newDgrm.Dispose();
							AlfaGui.ShowError(Tr.Translate("Cannot remove previous content object."));
							return;
						}

						gr.Diagrams.RemoveAt(index);
						dgrm.Dispose();
						gr.Diagrams.Insert(index, newDgrm);
						aNode.Tag = newDgrm;
						this.SetNodeProperties(aNode, newDgrm);
						SetChanges(newDgrm);
						read = true;

						SelectedNode = null;
						SelectedNode = aNode;
						newDgrm.Modified = true;
						Modified = true;
					}

				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}

		/// <summary>
		/// Pastes a definition into the root folder or a definition group; a null or empty aGroup
		/// files it at the root. The pasted name is passed through dm.GetDiagramDefUniqueName
		/// before the definition is added to dm.DiagramDefs.
		/// </summary>
		private void PasteInDiagramDescriptionGroup(XmlReader xmlReader, TreeNode aNode, string aGroup)
		{
			bool read = false;
			if (string.IsNullOrEmpty(aGroup))
			{
				aGroup = "";
			}
			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name == "AlfaDiagramDescription")
					{
						AlfaDiagramDescription descr = new AlfaDiagramDescription();
						descr.ReadXml(xmlReader);

						string descrUniqueName = dm.GetDiagramDefUniqueName(descr.Name);
						descr.Name = descrUniqueName;
						descr.Group = aGroup;
						dm.DiagramDefs.Add(descr);
						this.CreateDescriptionNode(aNode, descr, descr);
						read = true;
						descr.Changed = true;
						Modified = true;
					}
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}


		/// <summary>
		/// Two kinds of paste onto a definition node. A whole AlfaDiagramDescription replaces it
		/// after confirmation, keeping its name, Guid, reference and position in dm.DiagramDefs.
		/// One of the six arrays is merged into the matching collection instead: CompareContent
		/// reports overlapping items in text, the user may cancel, and MergeContent returning true
		/// triggers a rebuild of the category folders.
		/// </summary>
		private void PasteInDiagramDescription(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramDescription obj = (AlfaDiagramDescription)aNode.Tag;
			string oldName = obj.Name;
			string oldGuid = obj.Guid;

			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name == "AlfaDiagramDescription")
					{
						//Question 'Would you like to replace diagram description'
						if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the diagram description?")))
							return;

						AlfaDiagramDescription newDescr = new AlfaDiagramDescription();
						newDescr.ReadXml(xmlReader);
						newDescr.Name = oldName;
						newDescr.Guid = oldGuid;
						newDescr.Reference = obj.Reference;
						aNode.Tag = newDescr;
						int index = dm.DiagramDefs.IndexOf(obj);
						dm.DiagramDefs.RemoveAt(index);
						dm.DiagramDefs.Insert(index, newDescr);

						BuildDescriptionNode(aNode, newDescr, newDescr);

						SelectedNode = null;
						SelectedNode = aNode;
						read = true;
						newDescr.Changed = true;
						Modified = true;
					}

					if (xmlReader.Name == "NodeArray")
					{
						AlfaNodeDescriptionArray list = new AlfaNodeDescriptionArray();
						list.ReadXml(xmlReader);
						string text = "";
						if (obj.Nodes.CompareContent(list, ref text))
						{
							if (!AlfaGui.ShowText(Tr.Translate("You are about to substitute the following nodes:"), ref text, false))
								return;
						}

						// Set before merging, so a paste that changes nothing still counts as read
						// and shows no warning.
						read = true;

						if (obj.Nodes.MergeContent(list))
						{
							this.BuildDescriptionNode(aNode, obj, obj);
							obj.Changed = true;
							Modified = true;
						}
					}

					if (xmlReader.Name == "ConnectionArray")
					{
						AlfaConnectionDescriptionArray list = new AlfaConnectionDescriptionArray();
						list.ReadXml(xmlReader);
						string text = "";
						if (obj.Connections.CompareContent(list, ref text))
						{
							if (!AlfaGui.ShowText(Tr.Translate("You are about to substitute the following connections:"), ref text, false))
								return;
						}

						read = true;

						if (obj.Connections.MergeContent(list))
						{
							this.BuildDescriptionNode(aNode, obj, obj);
							obj.Changed = true;
							Modified = true;
						}
					}

					if (xmlReader.Name == "ButtonArray")
					{
						AlfaButtonDescriptionArray list = new AlfaButtonDescriptionArray();
						list.ReadXml(xmlReader);
						string text = "";
						if (obj.Buttons.CompareContent(list, ref text))
						{
							if (!AlfaGui.ShowText(Tr.Translate("You are about to substitute the following shapes:"), ref text, false))
								return;
						}

						read = true;

						if (obj.Buttons.MergeContent(list))
						{
							this.BuildDescriptionNode(aNode, obj, obj);
							obj.Changed = true;
							Modified = true;
						}
					}

					if (xmlReader.Name == "ToolboxItemArray")
					{
						CustomButtonDescriptionArray list = new CustomButtonDescriptionArray();
						list.ReadXml(xmlReader);
						string text = "";
						if (obj.CustomButtons.CompareContent(list, ref text))
						{
							if (!AlfaGui.ShowText(Tr.Translate("You are about to substitute the following toolbox items:"), ref text, false))
								return;
						}

						read = true;

						if (obj.CustomButtons.MergeContent(list))
						{
							this.BuildDescriptionNode(aNode, obj, obj);
							obj.Changed = true;
							Modified = true;
						}
					}

					if (xmlReader.Name == "QueryArray")
					{
						AlfaDiagramQueryDescriptionArray list = new AlfaDiagramQueryDescriptionArray();
						list.ReadXml(xmlReader);
						string text = "";
						if (obj.Queries.CompareContent(list, ref text))
						{
							if (!AlfaGui.ShowText(Tr.Translate("You are about to substitute the following default object queries:"), ref text, false))
							{
								return;
							}
						}

						read = true;

						if (obj.Queries.MergeContent(list))
						{
							this.BuildDescriptionNode(aNode, obj, obj);
							obj.Changed = true;
							Modified = true;
						}
					}

					if (xmlReader.Name == "ConnectedDiagramArray")
					{
						ConnectedDiagramDescriptionArray list = new ConnectedDiagramDescriptionArray();
						list.ReadXml(xmlReader);
						string text = "";
						if (obj.ConnectedDiagrams.CompareContent(list, ref text))
						{
							if (!AlfaGui.ShowText(Tr.Translate("You are about to substitute the following connected diagrams:"), ref text, false))
							{
								return;
							}
						}

						read = true;

						if (obj.ConnectedDiagrams.MergeContent(list))
						{
							this.BuildDescriptionNode(aNode, obj, obj);
							obj.Changed = true;
							Modified = true;
						}
					}
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}

		/// <summary>
		/// Accepts a whole node description, which replaces the current one after confirmation
		/// while keeping its class name and position. It also accepts a node group or a decoration,
		/// which is appended along with a new child tree node.
		/// </summary>
		private void PasteInNodeDescription(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramDescription dd = GetParentDescription(aNode);
			if (dd == null)
				return;
			AlfaNodeDescription obj = (AlfaNodeDescription)aNode.Tag;

			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name == "NodeDescription")
					{
						//Question 'Would you like to replace node description'
						if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the node description?")))
							return;

						AlfaNodeDescription newDescr = new AlfaNodeDescription();
						newDescr.ReadXml(xmlReader);

						newDescr.ClassName = obj.ClassName;

						aNode.Tag = newDescr;
						int index = dd.Nodes.IndexOf(obj);
						dd.Nodes.RemoveAt(index);
						dd.Nodes.Insert(index, newDescr);

						SelectedNode = null;
						SelectedNode = aNode;
						read = true;
						dd.Changed = true;
						Modified = true;
					}

					if (xmlReader.Name == "NodeGroup")
					{
						// The pasted group is created for this node type's class before its XML is
						// read.
						AlfaNodeGroup descr = new AlfaNodeGroup(obj.ClassName);

						descr.ReadXml(xmlReader);
						obj.Groups.Add(descr);
						this.CreateNodeGroupNode(aNode, descr, descr);
						read = true;
						dd.Changed = true;
						Modified = true;
					}

					if (xmlReader.Name == "Decoration")
					{
						DecorationDescription descr = new DecorationDescription();

						descr.ReadXml(xmlReader);
						obj.Decorations.AddNewItem(descr);

						this.CreateDecorationDescriptionNode(aNode, descr, descr);
						read = true;
						dd.Changed = true;
						Modified = true;
					}
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}

		/// <summary>
		/// Works like PasteInNodeDescription, but a replacement keeps both FromClass and ToClass of
		/// the existing connection, and only decorations can be appended.
		/// </summary>
		private void PasteInConnectionDescription(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramDescription dd = GetParentDescription(aNode);
			if (dd == null)
				return;
			AlfaConnectionDescription obj = (AlfaConnectionDescription)aNode.Tag;

			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name == "ConnectionDescription")
					{
						//Question 'Would you like to replace connection description'
						if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the connection description?")))
							return;

						AlfaConnectionDescription newDescr = new AlfaConnectionDescription();
						newDescr.ReadXml(xmlReader);

						newDescr.FromClass = obj.FromClass;
						newDescr.ToClass = obj.ToClass;

						aNode.Tag = newDescr;
						int index = dd.Connections.IndexOf(obj);
						dd.Connections.RemoveAt(index);
						dd.Connections.Insert(index, newDescr);

						SelectedNode = null;
						SelectedNode = aNode;
						read = true;
						dd.Changed = true;
						Modified = true;
					}

					if (xmlReader.Name == "Decoration")
					{
						DecorationDescription descr = new DecorationDescription();

						descr.ReadXml(xmlReader);
						obj.Decorations.AddNewItem(descr);

						CreateDecorationDescriptionNode(aNode, descr, descr);
						read = true;
						dd.Changed = true;
						Modified = true;
					}
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}

		/// <summary>
		/// Replaces a shape while keeping its name. A pasted Button of another Type is not used;
		/// reading continues, and the warning is shown if no later Button matches.
		/// </summary>
		private void PasteInButtonDescription(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramDescription dd = GetParentDescription(aNode);
			if (dd == null)
				return;
			AlfaButtonDescription obj = (AlfaButtonDescription)aNode.Tag;

			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Button")
				{
					//Question 'Would you like to replace button description'
					if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the shape description?")))
						return;

					AlfaButtonDescription newDescr = new AlfaButtonDescription();
					newDescr.ReadXml(xmlReader);

					newDescr.Name = obj.Name;
					if (newDescr.Type == obj.Type)
					{
						aNode.Tag = newDescr;
						int index = dd.Buttons.IndexOf(obj);
						dd.Buttons.RemoveAt(index);
						dd.Buttons.Insert(index, newDescr);

						SelectedNode = null;
						SelectedNode = aNode;
						read = true;
						dd.Changed = true;
						Modified = true;
					}
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}

		/// <summary>
		/// Replaces a toolbox item with a pasted Button of the same Type. Unlike shapes, the pasted
		/// name is kept. SetNodeProperties moves the node's Tag to the new object and refreshes its
		/// text.
		/// </summary>
		private void PasteInToolboxItemDescription(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramDescription dd = GetParentDescription(aNode);
			if (dd == null)
				return;
			AlfaButtonDescription obj = (AlfaButtonDescription)aNode.Tag;

			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Button")
				{
					//Question 'Would you like to replace button description'
					if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the toolbox item description?")))
						return;

					AlfaButtonDescription newDescr = new AlfaButtonDescription();
					newDescr.ReadXml(xmlReader);

					if (newDescr.Type == obj.Type)
					{
						int index = dd.CustomButtons.IndexOf(obj);
						dd.CustomButtons.RemoveAt(index);
						dd.CustomButtons.Insert(index, newDescr);
						SetNodeProperties(aNode, newDescr);

						SelectedNode = null;
						SelectedNode = aNode;
						read = true;
						dd.Changed = true;
						Modified = true;
					}
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}
		/// <summary>
		/// Replaces the query at the same index in Queries after confirmation, and
		/// SetNodeProperties rebinds the node to the new object.
		/// </summary>
		private void PasteInQueryDescription(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramDescription dd = GetParentDescription(aNode);
			if (dd == null)
				return;
			AlfaDiagramQueryDescription obj = (AlfaDiagramQueryDescription)aNode.Tag;

			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Query")
				{
					//Question 'Would you like to replace query description'
					if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the query description?")))
						return;

					AlfaDiagramQueryDescription newDescr = new AlfaDiagramQueryDescription();
					newDescr.ReadXml(xmlReader);

					int index = dd.Queries.IndexOf(obj);
					dd.Queries.RemoveAt(index);
					dd.Queries.Insert(index, newDescr);
					SetNodeProperties(aNode, newDescr);

					SelectedNode = null;
					SelectedNode = aNode;
					read = true;
					dd.Changed = true;
					Modified = true;
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}

		/// <summary>
		/// Same replacement pattern as PasteInQueryDescription, applied to connected diagrams.
		/// </summary>
		private void PasteInConnectedDiagramDescription(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramDescription dd = this.GetParentDescription(aNode);
			if (dd == null)
				return;
			ConnectedDiagramDescription obj = (ConnectedDiagramDescription)aNode.Tag;

			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ConnectedDiagram")
				{
					//Question 'Would you like to replace a connected diagram description'
					if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the connected diagram description?")))
					{
						return;
					}

					ConnectedDiagramDescription newDescr = new ConnectedDiagramDescription();
					newDescr.ReadXml(xmlReader);

					int index = dd.ConnectedDiagrams.IndexOf(obj);
					dd.ConnectedDiagrams.RemoveAt(index);
					dd.ConnectedDiagrams.Insert(index, newDescr);
					this.SetNodeProperties(aNode, newDescr);

					this.SelectedNode = null;
					this.SelectedNode = aNode;
					read = true;
					dd.Changed = true;
					this.Modified = true;
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}
		/// <summary>
		/// On a Nodes folder, a NodeArray replaces the whole collection, asking first only when the
		/// collection is not empty. A single NodeDescription replaces the entry that Nodes.Find
		/// matches, or is appended with a new tree node when there is no match.
		/// </summary>
		private void PasteInNodeDescriptionArray(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramDescription dd = GetParentDescription(aNode);
			if (dd == null)
				return;

			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name == "NodeArray")
					{
						//Question 'Would you like to replace node descriptions'
						if (dd.Nodes.Count > 0 &&
							!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the definition of all nodes?")))
						{
							return;
						}
						AlfaNodeDescriptionArray newDescrs = new AlfaNodeDescriptionArray();
						newDescrs.ReadXml(xmlReader);
						dd.Nodes.Clear();

						for (int i = 0; i < newDescrs.Count; i++)
						{
							dd.Nodes.Add(newDescrs[i]);
						}
						// The folder's own Tag is passed as the selection object. No child carries
						// that Tag, so no child gets selected.
						CreateNodeDescriptions(aNode, dd, aNode.Tag);

						read = true;
						dd.Changed = true;
						Modified = true;
					}

					else if (xmlReader.Name == "NodeDescription")
					{
						AlfaNodeDescription newDescr = new AlfaNodeDescription();
						newDescr.ReadXml(xmlReader);

						AlfaNodeDescription oldDescr = dd.Nodes.Find(newDescr);
						if (oldDescr != null)
						{
							//Question 'Would you like to replace node description'
							if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to the substitute node definition?")))
								return;

							// A replaced entry keeps its index in Nodes. The tree is not rebuilt,
							// and aNode stays the folder, so the folder is reselected.
							int index = dd.Nodes.IndexOf(oldDescr);
							dd.Nodes.RemoveAt(index);
							dd.Nodes.Insert(index, newDescr);
						}
						else
						{
							dd.Nodes.Add(newDescr);
							aNode = CreateNodeDescriptionNode(aNode, newDescr, newDescr);
							aNode.EnsureVisible();
						}

						SelectedNode = null;
						SelectedNode = aNode;
						read = true;
						dd.Changed = true;
						Modified = true;
					}
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}


		/// <summary>
		/// Same pattern as PasteInNodeDescriptionArray, for the Connections folder with
		/// ConnectionArray and ConnectionDescription elements.
		/// </summary>
		private void PasteInConnectionDescriptionArray(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramDescription dd = GetParentDescription(aNode);
			if (dd == null)
				return;

			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name == "ConnectionArray")
					{
						//Question 'Would you like to replace connection descriptions'
						if (dd.Connections.Count > 0 &&
							!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the definition of all connections?")))
						{
							return;
						}
						AlfaConnectionDescriptionArray newDescrs = new AlfaConnectionDescriptionArray();
						newDescrs.ReadXml(xmlReader);
						dd.Connections.Clear();

						for (int i = 0; i < newDescrs.Count; i++)
						{
							dd.Connections.Add(newDescrs[i]);
						}
						CreateConnectionDescriptions(aNode, dd, aNode.Tag);

						read = true;
						dd.Changed = true;
						Modified = true;
					}

					if (xmlReader.Name == "ConnectionDescription")
					{
						AlfaConnectionDescription newDescr = new AlfaConnectionDescription();
						newDescr.ReadXml(xmlReader);

						AlfaConnectionDescription oldDescr = dd.Connections.Find(newDescr);
						if (oldDescr != null)
						{
							//Question 'Would you like to replace connection description'
							if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to substitute the connection definition?")))
								return;

							int index = dd.Connections.IndexOf(oldDescr);
							dd.Connections.RemoveAt(index);
							dd.Connections.Insert(index, newDescr);
						}
						else
						{
							dd.Connections.Add(newDescr);
							aNode = CreateConnectionDescriptionNode(aNode, newDescr, newDescr);
							aNode.EnsureVisible();
						}

						SelectedNode = null;
						SelectedNode = aNode;
						read = true;
						dd.Changed = true;
						Modified = true;
					}
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}

		/// <summary>
		/// Same pattern, for the toolbox items folder. A single Button is accepted only when it is
		/// neither standard nor a designed shape; otherwise it is skipped and reading continues.
		/// </summary>
		private void PasteInCustomButtonDescriptionArray(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramDescription dd = GetParentDescription(aNode);
			if (dd == null)
				return;

			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name == "ToolboxItemArray")
					{
						//Question 'Would you like to replace button descriptions'
						if (dd.CustomButtons.Count > 0 &&
							!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the definition of all toolbox items?")))
						{
							return;
						}
						CustomButtonDescriptionArray newDescrs = new CustomButtonDescriptionArray();
						newDescrs.ReadXml(xmlReader);
						dd.CustomButtons.Clear();

						for (int i = 0; i < newDescrs.Count; i++)
						{
							dd.CustomButtons.Add(newDescrs[i]);
						}
						CreateToolboxItemDescriptions(aNode, dd, aNode.Tag);

						read = true;
						dd.Changed = true;
						Modified = true;
					}

					if (xmlReader.Name == "Button")
					{
						AlfaButtonDescription newDescr = new AlfaButtonDescription();
						newDescr.ReadXml(xmlReader);

						if (!newDescr.IsStandard && !newDescr.IsDesignedShape)
						{
							AlfaButtonDescription oldDescr = dd.CustomButtons.Find(newDescr);
							if (oldDescr != null)
							{
								//Question 'Would you like to replace a button description'
								if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to substitute the toolbox item definition?")))
									return;

								int index = dd.CustomButtons.IndexOf(oldDescr);
								dd.CustomButtons.RemoveAt(index);
								dd.CustomButtons.Insert(index, newDescr);
							}
							else
							{
								dd.CustomButtons.Add(newDescr);
								aNode = CreateButtonDescriptionNode(aNode, newDescr, newDescr);
								aNode.EnsureVisible();
							}

							SelectedNode = null;
							SelectedNode = aNode;
							read = true;
							dd.Changed = true;
							Modified = true;
						}
					}
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}

		/// <summary>
		/// Same pattern, for the shapes folder. A single Button is accepted only when it is
		/// standard or a designed shape.
		/// </summary>
		private void PasteInButtonDescriptionArray(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramDescription dd = GetParentDescription(aNode);
			if (dd == null)
				return;

			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name == "ButtonArray")
					{
						//Question 'Would you like to replace button descriptions'
						if (dd.Buttons.Count > 0 &&
							!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the definition of all shapes?")))
						{
							return;
						}
						AlfaButtonDescriptionArray newDescrs = new AlfaButtonDescriptionArray();
						newDescrs.ReadXml(xmlReader);
						dd.Buttons.Clear();

						for (int i = 0; i < newDescrs.Count; i++)
						{
							dd.Buttons.Add(newDescrs[i]);
						}
						CreateButtonDescriptions(aNode, dd, aNode.Tag);

						read = true;
						dd.Changed = true;
						Modified = true;
					}

					if (xmlReader.Name == "Button")
					{
						AlfaButtonDescription newDescr = new AlfaButtonDescription();
						newDescr.ReadXml(xmlReader);

						if (newDescr.IsStandard || newDescr.IsDesignedShape)
						{
							AlfaButtonDescription oldDescr = dd.Buttons.Find(newDescr);
							if (oldDescr != null)
							{
								//Question 'Would you like to replace a button description'
								if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to substitute the shape definition?")))
									return;

								int index = dd.Buttons.IndexOf(oldDescr);
								dd.Buttons.RemoveAt(index);
								dd.Buttons.Insert(index, newDescr);
							}
							else
							{
								dd.Buttons.Add(newDescr);
								aNode = CreateButtonDescriptionNode(aNode, newDescr, newDescr);
								aNode.EnsureVisible();
							}

							SelectedNode = null;
							SelectedNode = aNode;
							read = true;
							dd.Changed = true;
							Modified = true;
						}
					}
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}

		/// <summary>
		/// Same pattern, for the default objects queries folder, with QueryArray and Query
		/// elements.
		/// </summary>
		private void PasteInQueryDescriptionArray(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramDescription dd = GetParentDescription(aNode);
			if (dd == null)
				return;

			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name == "QueryArray")
					{
						//Question 'Would you like to replace query descriptions'
						if (dd.Queries.Count > 0 &&
							!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the definition of all default objects queries?")))
						{
							return;
						}
						AlfaDiagramQueryDescriptionArray newDescrs = new AlfaDiagramQueryDescriptionArray();
						newDescrs.ReadXml(xmlReader);
						dd.Queries.Clear();

						for (int i = 0; i < newDescrs.Count; i++)
						{
							dd.Queries.Add(newDescrs[i]);
						}
						CreateQueryDescriptions(aNode, dd, aNode.Tag);

						read = true;
						dd.Changed = true;
						Modified = true;
					}
					if (xmlReader.Name == "Query")
					{
						AlfaDiagramQueryDescription newDescr = new AlfaDiagramQueryDescription();
						newDescr.ReadXml(xmlReader);

						AlfaDiagramQueryDescription oldDescr = dd.Queries.Find(newDescr);
						if (oldDescr != null)
						{
							//Question 'Would you like to replace the query description'
							if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to the substitute default object queries definition?")))
								return;

							int index = dd.Queries.IndexOf(oldDescr);
							dd.Queries.RemoveAt(index);
							dd.Queries.Insert(index, newDescr);
						}
						else
						{
							dd.Queries.Add(newDescr);
							aNode = CreateQueryDescriptionNode(aNode, newDescr, newDescr);
							aNode.EnsureVisible();
						}

						SelectedNode = null;
						SelectedNode = aNode;
						read = true;
						dd.Changed = true;
						Modified = true;
					}
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}
		/// <summary>
		/// Same pattern, for the connected diagrams folder, with ConnectedDiagramArray and
		/// ConnectedDiagram elements.
		/// </summary>
		private void PasteInConnectedDiagramDescriptionArray(XmlReader xmlReader, TreeNode aNode)
		{
			bool read = false;
			AlfaDiagramDescription dd = GetParentDescription(aNode);
			if (dd == null)
				return;

			while (!read && xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name == "ConnectedDiagramArray")
					{
						//Question 'Would you like to replace connected diagram descriptions'
						if (dd.ConnectedDiagrams.Count > 0 &&
							!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the definition of all connected diagrams?")))
						{
							return;
						}

						ConnectedDiagramDescriptionArray newDescrs = new ConnectedDiagramDescriptionArray();
						newDescrs.ReadXml(xmlReader);
						dd.ConnectedDiagrams.Clear();

						for (int i = 0; i < newDescrs.Count; i++)
						{
							dd.ConnectedDiagrams.Add(newDescrs[i]);
						}
						this.CreateConnectedDiagramDescriptions(aNode, dd, aNode.Tag);
						read = true;
						dd.Changed = true;
						Modified = true;
					}

					if (xmlReader.Name == "ConnectedDiagram")
					{
						ConnectedDiagramDescription newDescr = new ConnectedDiagramDescription();
						newDescr.ReadXml(xmlReader);

						ConnectedDiagramDescription oldDescr = dd.ConnectedDiagrams.Find(newDescr);
						if (oldDescr != null)
						{
							//Question 'Would you like to replace the connected diagram description'
							if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to the substitute conected diagram definition?")))
								return;

							int index = dd.ConnectedDiagrams.IndexOf(oldDescr);
							dd.ConnectedDiagrams.RemoveAt(index);
							dd.ConnectedDiagrams.Insert(index, newDescr);
						}
						else
						{
							dd.ConnectedDiagrams.Add(newDescr);
							aNode = this.CreateConnectedDiagramDescriptionNode(aNode, newDescr, newDescr);
							aNode.EnsureVisible();
						}

						SelectedNode = null;
						SelectedNode = aNode;
						read = true;
						dd.Changed = true;
						Modified = true;
					}
				}
			}
			if (!read)
			{
				AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid description."));
			}
		}

		/// <summary>
		/// Saves the selected node's object to an XML file whose default name comes from
		/// AlfaDMDesigner.GetFileName. On the root, the whole model is written through dm.WriteXml;
		/// any other node goes through WriteObjectXmlDocument. Write errors are shown, not thrown.
		/// </summary>
		private void CmSaveAs(AlfaUniEntry anEntry)
		{
			TreeNode curNode = SelectedNode;
			SaveFileDialog saveDialog = new SaveFileDialog();
			saveDialog.Filter = "xml files (*.xml)|*.xml";
			saveDialog.RestoreDirectory = true;
			string fileName = AlfaDMDesigner.GetFileName(curNode.Tag, curNode.Text);
			saveDialog.FileName = fileName;
			DialogResult dlgResult = saveDialog.ShowDialog();
			saveDialog.Dispose();
			if (dlgResult != DialogResult.OK)
			{
				return;
			}

			if (curNode.Tag is string &&
				(string)curNode.Tag == tagToolDiagramsRoot)
			{
				try
				{
					dm.WriteXml(saveDialog.FileName);
				}
				catch (Exception e)
				{
					AlfaGui.ShowError(e.Message);
				}
				return;
			}

			try
			{
				AlfaDMDesigner.WriteObjectXmlDocument(dm, saveDialog.FileName, curNode.Tag, curNode.Text);
			}
			catch (Exception e)
			{
				AlfaGui.ShowError(e.Message);
			}
		}


		/// <summary>
		/// Exports definitions and templates changed after a date the user enters, with today's
		/// date as the default. An unparsable date shows the error and stops, and an empty result
		/// shows a message instead of a file dialog.
		/// </summary>
		private void CmSaveChangesByDate(AlfaUniEntry anEntry)
		{
			DateTime aDate = System.DateTime.Today;

			string strDate = aDate.ToShortDateString();

			if (!AlfaGui.ShowText(Tr.Translate("Enter Date"), ref strDate, true))
				return;

			try
			{
				aDate = DateTime.Parse(strDate);
			}

			catch (Exception e)
			{
				AlfaGui.ShowError(e.Message);
				return;
			}

			QuanoLix.IxviDexInfoFilter tFilter = new QuanoLix.IxviDexInfoFilter();
			tFilter.UpdatedAfter = aDate;

			ArrayList objects = dm.GetChangedObjectsByFilter(tFilter);
			if (objects.Count == 0)
			{
				AlfaGui.ShowInfo(Tr.Translate("No changes have been found."));
				return;
			}

			// Day and month are padded to two digits, so day 7 of month 3 gives "07_03_" followed
			// by the year.
			strDate = aDate.Day.ToString("D2") + "_" +
					   aDate.Month.ToString("D2") + "_" +
					   aDate.Year.ToString();

			SaveFileDialog saveDialog = new SaveFileDialog();
			saveDialog.Filter = Tr.Translate("XML files") + " (*.xml)|*.xml";
			saveDialog.RestoreDirectory = true;
			saveDialog.FileName = "DiagramModel_Changes_" + strDate + ".xml";
			DialogResult dlgResult = saveDialog.ShowDialog();
			saveDialog.Dispose();
			if (dlgResult != DialogResult.OK)
			{
				return;
			}

			AlfaXmlWriter xmlTextWriter = null;
			try
			{
				xmlTextWriter = new AlfaXmlWriter(saveDialog.FileName, Encoding.UTF8);
				xmlTextWriter.WriteStartDocument();
				xmlTextWriter.WriteStartElement("AlfaDiagramModel");
				{
					// Only definitions and templates are written from the change list; other
					// object types in it are skipped.
					for (int i = 0; i < objects.Count; i++)
					{
						if (objects[i] is AlfaDiagramDescription)
							((AlfaDiagramDescription)objects[i]).WriteXml(xmlTextWriter);
						if (objects[i] is AlfaDiagram)
							((AlfaDiagram)objects[i]).WriteXml(xmlTextWriter);
					}
				}
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteEndDocument();


			}
			catch (Exception e)
			{
				AlfaGui.ShowError(e.Message);
			}
			finally
			{
				// The writer is closed in finally, so the file is released even after a failed
				// write.
				if (xmlTextWriter != null)
				{
					xmlTextWriter.Close();
				}
			}
		}

		/// <summary>
		/// Passes the single chosen file to MergeFromFiles.
		/// </summary>
		private void CmMergeFromFile(AlfaUniEntry anEntry)
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.Filter = "xml files (*.xml)|*.xml";
			openDialog.CheckFileExists = true;
			openDialog.RestoreDirectory = true;


			DialogResult dlgResult = openDialog.ShowDialog();
			openDialog.Dispose();
			if (dlgResult != DialogResult.OK)
				return;

			AlfaStrArray files = new AlfaStrArray(openDialog.FileName);
			MergeFromFiles(files);
		}

		/// <summary>
		/// Merges each XML file into dm. An entry whose attributes are exactly Directory is
		/// expanded by appending its *.XML files to the same list. The loop reads files.Count on
		/// every pass, so those files are processed later in this same call. Entries whose
		/// extension, compared without regard to case, is not .xml are skipped.
		/// </summary>
		private void MergeFromFiles(QuanoLix.AlfaStrArray files)
		{
			int mergedFiles = 0;
			for (int i = 0; i < files.Count; i++)
			{
				try
				{
					FileInfo aFile = new FileInfo(files[i]);
					if (aFile.Attributes == FileAttributes.Directory)
					{
						DirectoryInfo aDir = new DirectoryInfo(aFile.FullName);
						FileInfo[] filesInDir = aDir.GetFiles("*.XML");
						for (int j = 0; j < filesInDir.Length; j++)
						{
							files.Adjoin(filesInDir[j].FullName);
						}
						continue;
					}
					if (!aFile.Extension.ToUpperInvariant().Equals(".XML")) continue;
					try
					{
						// Each file is read into a separate AlfaDiagramManager built from dm, so
						// dm itself changes only through MergeContent.
						AlfaDiagramManager dm = new AlfaDiagramManager(this.dm);


						dm.ReadXml(aFile.FullName);

						string text = "";
						// CompareContent fills text with the items the file would overwrite.
						// Declining discards that file's content and moves on to the next entry.
						if (this.dm.CompareContent(dm, ref text))
						{
							if (!AlfaGui.ShowText(Tr.Translate("You are about to overload the following items from ") + aFile.Name, ref text, true))
							{
								dm.DisposeContent();
								continue;
							}
						}
						if (this.dm.MergeContent(dm))
						{
							mergedFiles++;
						}

						// After a merge, the temporary manager's group and definition lists are
						// cleared. DisposeContent is called only when the user declines.
						dm.Groups.Clear();
						dm.DiagramDefs.Clear();
					}
					catch (Exception e)
					{
						AlfaGui.ShowError(e.Message);
					}

				}
				catch (Exception e)
				{
					// Errors outside the per-file handler, such as reading file attributes, are
					// written only to the console.
					Console.WriteLine(e.Message);
				}
			}
			// The tree is rebuilt only when at least one file changed dm. Example: of three files,
			// one declined and one with nothing to merge, the count reported is 1.
			if (mergedFiles > 0)
			{
				AlfaGui.ShowInfo(Tr.Translate("Merge has been executed from ") + mergedFiles + Tr.Translate(" file(s)."));
				Modified = true;
				RescanTree(null);
			}
			else
			{
				AlfaGui.ShowInfo(Tr.Translate("A merge is not required."));
			}
		}

		/// <summary>
		/// Replaces the whole model from a file, only on the root node and only after confirmation.
		/// The tree is rebuilt, the root selected, dm.EmptyOnSave set and Modified raised. On any
		/// other node the chosen file is ignored.
		/// </summary>
		private void CmReadFromFile(AlfaUniEntry anEntry)
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.Filter = Tr.Translate("XML files") + " (*.xml)|*.xml";
			openDialog.CheckFileExists = true;
			openDialog.RestoreDirectory = true;

			if (openDialog.ShowDialog() != DialogResult.OK)
			{
				openDialog.Dispose();
				return;
			}
			openDialog.Dispose();
			TreeNode sNode = SelectedNode;
			Cursor oldCursor = System.Windows.Forms.Cursor.Current;
			if (sNode.Tag is string &&
				(string)sNode.Tag == tagToolDiagramsRoot)
			{
				try
				{
					if (!AlfaGui.ShowWarningYesNo("Would you like to reload all definitions?"))
						return;

					// The return on a declined question also runs the finally block, so the cursor
					// saved above is restored on every path.
					Cursor.Current = Cursors.WaitCursor;
					dm.ReadXml(openDialog.FileName);
					this.RescanTree(null);
					this.SelectedNode = this.Nodes[0];

					dm.EmptyOnSave = true;
					Modified = true;

				}
				catch (Exception e)
				{
					AlfaGui.ShowError(e.Message);
				}
				finally
				{
					Cursor.Current = oldCursor;
				}
				return;
			}

		}

		/// <summary>
		/// Imports static diagrams from a chosen file through AlfaImport41, only from the root node
		/// and only after confirmation. On other nodes the chosen file is ignored.
		/// </summary>
		private void CmImportStaticDiagrams(AlfaUniEntry anEntry)
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.Filter = "xml files (*.xml)|*.xml";
			openDialog.CheckFileExists = true;
			openDialog.RestoreDirectory = true;

			if (openDialog.ShowDialog() != DialogResult.OK)
			{
				openDialog.Dispose();
				return;
			}
			openDialog.Dispose();
			TreeNode curNode = SelectedNode;
			if (curNode.Tag is string &&
				(string)curNode.Tag == tagToolDiagramsRoot)
			{
				try
				{
					if (!AlfaGui.ShowWarningYesNo("Would you like to import all static diagrams from 4.1?"))
						return;
					AlfaImport41 importer = new AlfaImport41(dm.ModelSource);
					importer.ImportStaticDiagrams(openDialog.FileName);
					AlfaGui.ShowInfo(Tr.Translate("Import complete"));
				}
				catch (Exception e)
				{
					AlfaGui.ShowError(e.Message);
				}
				return;
			}
		}

		/// <summary>
		/// Cut and copy stay enabled for every node except diagram groups.
		/// </summary>
		private void CeCut(AlfaUniEntry entry)
		{
			entry.Enabled = true;
			TreeNode aNode = SelectedNode;
			if (aNode == null) return;

			if (aNode.Tag is AlfaDiagramGroup)
			{
				entry.Enabled = false;
			}
		}

		private void CeCopy(AlfaUniEntry entry)
		{
			entry.Enabled = true;
			TreeNode aNode = SelectedNode;
			if (aNode == null) return;

			if (aNode.Tag is AlfaDiagramGroup)
			{
				entry.Enabled = false;
			}
		}

		/// <summary>
		/// Paste is enabled only when the clipboard offers text; clipboard errors leave it
		/// disabled. The text is not parsed here.
		/// </summary>
		private void CePaste(AlfaUniEntry entry)
		{
			entry.Enabled = false;
			TreeNode aNode = SelectedNode;
			if (aNode == null ||
				aNode.Tag == null)
				return;
			try
			{
				if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
				{
					entry.Enabled = true;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Deleting is disabled only for the group named "CustomItems".
		/// </summary>
		private void CeDelete(AlfaUniEntry entry)
		{
			entry.Enabled = true;
			TreeNode aNode = SelectedNode;
			if (aNode != null && aNode.Tag is AlfaDiagramGroup &&
				((AlfaDiagramGroup)aNode.Tag).Name == "CustomItems")
			{
				entry.Enabled = false;
			}
		}

		/// <summary>
		/// Cut copies first and then runs the ordinary delete, including its confirmation.
		/// Declining the delete still leaves the copy on the clipboard.
		/// </summary>
		private void CmCut(AlfaUniEntry anEntry)
		{
			CmCopy(anEntry);
			CmDelete(anEntry);
		}

		/// <summary>
		/// Serializes the selected object to UTF-8 XML in memory and puts it on the clipboard as
		/// text. Groups and other unlisted types are not copied. WorkspaceReadFlagSet and
		/// WorkspaceReadFlagReSet bracket the work for every node, whether or not it is copied.
		/// </summary>
		private void CmCopy(AlfaUniEntry anEntry)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null) return;
			WorkspaceReadFlagSet(aNode.Tag);
			if (aNode.Tag is AlfaDiagram ||
				aNode.Tag is AlfaDiagramDescription ||
				aNode.Tag is AlfaNodeDescription ||
				aNode.Tag is AlfaConnectionDescription ||
				aNode.Tag is AlfaButtonDescription ||
				aNode.Tag is AlfaDiagramQueryDescription ||
				aNode.Tag is ConnectedDiagramDescription ||
				aNode.Tag is AlfaNodeDescriptionArray ||
				aNode.Tag is AlfaConnectionDescriptionArray ||
				aNode.Tag is AlfaButtonDescriptionArray ||
				aNode.Tag is CustomButtonDescriptionArray ||
				aNode.Tag is AlfaDiagramQueryDescriptionArray ||
				aNode.Tag is ConnectedDiagramDescriptionArray ||
				aNode.Tag is DecorationDescription ||
				aNode.Tag is AlfaNodeGroup)
			{
				MemoryStream memStream = new MemoryStream(1024);
				AlfaXmlWriter xmlTextWriter = new AlfaXmlWriter(memStream, Encoding.UTF8);
				{
					xmlTextWriter.WriteStartDocument();
					((IAlfaXmlSerializable)aNode.Tag).WriteXml(xmlTextWriter);
					xmlTextWriter.WriteEndDocument();
				}
				xmlTextWriter.Flush();
				// The stream is rewound so the reader starts at the first byte written.
				memStream.Position = 0;
				string buffer = new StreamReader(memStream, Encoding.UTF8).ReadToEnd();
				xmlTextWriter.Close();
				// The second argument keeps the data on the clipboard after the application exits.
				Clipboard.SetDataObject(buffer, true);
			}
			WorkspaceReadFlagReSet(aNode.Tag);
		}

		/// <summary>
		/// Reads clipboard text as UTF-8 XML and passes the reader to the PasteIn* method for the
		/// selected node's Tag type, with DTD processing prohibited. Any exception, whether from
		/// parsing or from the model, is shown as a warning, and the reader is closed in finally.
		/// </summary>
		private void CmPaste(AlfaUniEntry anEntry)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null) return;

			XmlTextReader xmlTextReader = null;
			try
			{
				IDataObject iData = Clipboard.GetDataObject();
				// Without text on the clipboard, the paste ends with no message.
				if (!iData.GetDataPresent(DataFormats.Text))
				{
					return;
				}
				string text = (string)iData.GetData(DataFormats.Text);
				MemoryStream memStream = new MemoryStream(1024);
				byte[] bArray = Encoding.UTF8.GetBytes(text);
				memStream.Write(bArray, 0, bArray.Length);
				memStream.Seek(0, SeekOrigin.Begin);

				xmlTextReader = new XmlTextReader(memStream);
				xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;

				if (aNode.Tag is AlfaDiagramGroup)
				{
					PasteInDiagramGroup(xmlTextReader, aNode);
				}
				else if (aNode.Tag is AlfaDiagram)
				{
					PasteInDiagram(xmlTextReader, aNode);
				}
				else if (aNode.Tag is AlfaDiagramDescription)
				{
					PasteInDiagramDescription(xmlTextReader, aNode);
				}
				else if (aNode.Tag is AlfaNodeDescription)
				{
					PasteInNodeDescription(xmlTextReader, aNode);
				}
				else if (aNode.Tag is AlfaConnectionDescription)
				{
					PasteInConnectionDescription(xmlTextReader, aNode);
				}
				else if (aNode.Tag is AlfaButtonDescription)
				{
					// A button under the toolbox items folder is treated as a toolbox item;
					// elsewhere it is a shape. The two paste methods differ in whether the
					// existing name is kept.
					if (aNode.Parent.Tag is CustomButtonDescriptionArray)
						PasteInToolboxItemDescription(xmlTextReader, aNode);
					else
						PasteInButtonDescription(xmlTextReader, aNode);
				}
				else if (aNode.Tag is AlfaNodeDescriptionArray)
				{
					PasteInNodeDescriptionArray(xmlTextReader, aNode);
				}

				else if (aNode.Tag is AlfaDiagramQueryDescription)
				{
					PasteInQueryDescription(xmlTextReader, aNode);
				}

				else if (aNode.Tag is ConnectedDiagramDescription)
				{
					PasteInConnectedDiagramDescription(xmlTextReader, aNode);
				}

				else if (aNode.Tag is AlfaConnectionDescriptionArray)
				{
					PasteInConnectionDescriptionArray(xmlTextReader, aNode);
				}
				else if (aNode.Tag is CustomButtonDescriptionArray)
				{
					PasteInCustomButtonDescriptionArray(xmlTextReader, aNode);
				}
				else if (aNode.Tag is AlfaButtonDescriptionArray)
				{
					PasteInButtonDescriptionArray(xmlTextReader, aNode);
				}
				else if (aNode.Tag is AlfaDiagramQueryDescriptionArray)
				{
					PasteInQueryDescriptionArray(xmlTextReader, aNode);
				}

				else if (aNode.Tag is ConnectedDiagramDescriptionArray)
				{
					PasteInConnectedDiagramDescriptionArray(xmlTextReader, aNode);
				}

				else if (aNode.Tag is string)
				{
					// Root and definition-group folders take definitions, with the group taken
					// from the folder text; design-group folders take templates. Other
					// string-tagged folders ignore the paste.
					string tagGroupNode = (string)aNode.Tag;
					if (tagGroupNode == tagDiagramDefRoot)
						this.PasteInDiagramDescriptionGroup(xmlTextReader, aNode, null);

					else if (tagGroupNode == tagDDGroupNode)
						this.PasteInDiagramDescriptionGroup(xmlTextReader, aNode, aNode.Text);
					else if (tagGroupNode == tagTBItemGroupNode)
						this.PasteInDiagramDesignGroup(xmlTextReader, aNode);
				}
			}
			catch (Exception e)
			{
				AlfaGui.ShowWarning(e.Message);
			}
			finally
			{
				if (xmlTextReader != null)
				{
					xmlTextReader.Close();
				}
			}
		}

		/// <summary>
		/// Deletes the selected object after confirmation, choosing the branch by Tag type;
		/// declining leaves everything as it was. Single items remove their node. Collection
		/// folders clear the collection and their child nodes but keep the folder itself.
		/// </summary>
		private void CmDelete(AlfaUniEntry anEntry)
		{
			TreeNode aNode = SelectedNode;

			if (aNode.Tag is AlfaDiagramGroup)
			{
				AlfaDiagramGroup gr = (AlfaDiagramGroup)aNode.Tag;
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The diagram group '{0}' and all its diagrams will be irrevocably deleted. Are you sure to delete the diagram group?"), gr.Name)))
					return;
				// Open designer panels of the group's diagrams are closed before the group is
				// removed from dm.
				for (int i = 0; i < gr.Diagrams.Count; i++)
				{
					AlfaDiagram dgrm = gr.Diagrams[i];
					CloseOpenedDiagram(dgrm);
				}
				dm.RemoveGroup(gr);
				aNode.Remove();
				Modified = true;
			}

			if (aNode.Tag is AlfaDiagram)
			{
				AlfaDiagram dgrm = (AlfaDiagram)aNode.Tag;
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The diagram '{0}' will be irrevocably deleted. Are you sure that you want to delete the diagram?"), dgrm.Name)))
					return;
				CloseOpenedDiagram(dgrm);
				dm.RemoveDiagram(dgrm);
				aNode.Remove();
				Modified = true;
			}

			if (aNode.Tag is AlfaDiagramDescription)
			{
				AlfaDiagramDescription dgrmDesc = (AlfaDiagramDescription)aNode.Tag;
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The diagram description '{0}' will be irrevocably deleted. Are you sure that you want to delete the diagram description?"), dgrmDesc.Name)))
					return;
				dm.RemoveDiagramDef(dgrmDesc);
				aNode.Remove();
				Modified = true;
			}

			if (aNode.Tag is AlfaNodeDescription)
			{
				AlfaNodeDescription nodeDescr = (AlfaNodeDescription)aNode.Tag;
				AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(aNode);
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The node description '{0}' will be irrevocably deleted. Are you sure that you want to delete the node description?"), nodeDescr.ShowName)))
					return;
				aDiagramDescr.Nodes.Remove(nodeDescr);
				aDiagramDescr.Changed = true;
				aNode.Remove();
				Modified = true;
			}

			if (aNode.Tag is AlfaNodeGroup)
			{
				AlfaNodeGroup nodeGroup = (AlfaNodeGroup)aNode.Tag;
				AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(aNode);
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The node group description '{0}' will be irrevocably deleted. Are you sure that you want to delete the node group description?"), nodeGroup.ShowName)))
					return;

				((AlfaNodeDescription)aNode.Parent.Tag).Groups.Remove(nodeGroup);
				aDiagramDescr.Changed = true;
				aNode.Remove();
				Modified = true;
			}

			if (aNode.Tag is DecorationDescription)
			{
				DecorationDescription decDescr = (DecorationDescription)aNode.Tag;
				AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(aNode);
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The decoration description '{0}' will be irrevocably deleted. Are you sure that you want to delete the decoration description?"), decDescr.ShowName)))
					return;

				if (aNode.Parent.Tag is AlfaNodeDescription)
				{
					((AlfaNodeDescription)aNode.Parent.Tag).Decorations.Remove(decDescr);
				}
				else if (aNode.Parent.Tag is AlfaConnectionDescription)
				{
					((AlfaConnectionDescription)aNode.Parent.Tag).Decorations.Remove(decDescr);
				}

				aDiagramDescr.Changed = true;
				aNode.Remove();
				Modified = true;
			}

			if (aNode.Tag is AlfaNodeDescriptionArray)
			{
				AlfaNodeDescriptionArray nodeDescrs = (AlfaNodeDescriptionArray)aNode.Tag;
				AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(aNode);
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("All node descriptions in '{0}' will be irrevocably deleted. Are you sure that you want to delete node descriptions?"), aDiagramDescr.ShowName)))
					return;
				aDiagramDescr.Nodes.Clear();
				aDiagramDescr.Changed = true;
				aNode.Nodes.Clear();
				Modified = true;
			}

			if (aNode.Tag is AlfaConnectionDescription)
			{
				AlfaConnectionDescription aConnectionDescr = (AlfaConnectionDescription)aNode.Tag;
				AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(aNode);
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The connection description '{0}' will be irrevocably deleted. Are you sure that you want to delete the connection description?"), aConnectionDescr.ShowName)))
					return;
				aDiagramDescr.Connections.Remove(aConnectionDescr);
				aDiagramDescr.Changed = true;
				aNode.Remove();
				Modified = true;
			}

			if (aNode.Tag is AlfaConnectionDescriptionArray)
			{
				AlfaConnectionDescriptionArray aConnectionDescrs = (AlfaConnectionDescriptionArray)aNode.Tag;
				AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(aNode);
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("All connection descriptions in '{0}' will be irrevocably deleted. Are you sure that you want to delete connection descriptions?"), aDiagramDescr.ShowName)))
					return;

				aDiagramDescr.Connections.Clear();
				aDiagramDescr.Changed = true;
				aNode.Nodes.Clear();
				Modified = true;
			}

			if (aNode.Tag is AlfaButtonDescription)
			{
				AlfaButtonDescription aButtonDescr = (AlfaButtonDescription)aNode.Tag;
				AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(aNode);
				string messageString = string.Format(Tr.Translate("The button description '{0}' will be irrevocably deleted. Are you sure that you want to delete the button description?"), aButtonDescr.ShowName);
				// The confirmation wording and the collection removed from both depend on the
				// button kind. Toolbox items live in CustomButtons; standard buttons and designed
				// shapes live in Buttons.
				if (!aButtonDescr.IsStandard && !aButtonDescr.IsDesignedShape)
				{
					messageString = string.Format(Tr.Translate("The toolbox item description '{0}' will be irrevocably deleted. Are you sure that you want to delete the toolbox item?"), aButtonDescr.ShowName);
				}
				if (!AlfaGui.ShowWarningYesNo(messageString))
					return;

				if (aButtonDescr.IsStandard || aButtonDescr.IsDesignedShape)
				{
					aDiagramDescr.Buttons.Remove(aButtonDescr);
				}
				else
				{
					aDiagramDescr.CustomButtons.Remove(aButtonDescr);
				}
				aDiagramDescr.Changed = true;
				aNode.Remove();
				Modified = true;
			}

			if (aNode.Tag is CustomButtonDescriptionArray)
			{
				CustomButtonDescriptionArray aButtonDescrs = (CustomButtonDescriptionArray)aNode.Tag;
				AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(aNode);
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("All toolbox item descriptions in '{0}' will be irrevocably deleted. Are you sure that you want to delete toolbox item descriptions?"), aDiagramDescr.ShowName)))
					return;

				aDiagramDescr.CustomButtons.Clear();
				aDiagramDescr.Changed = true;
				aNode.Nodes.Clear();
				Modified = true;
			}
			else if (aNode.Tag is AlfaButtonDescriptionArray)
			{
				AlfaButtonDescriptionArray aButtonDescrs = (AlfaButtonDescriptionArray)aNode.Tag;
				AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(aNode);
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("All button descriptions in '{0}' will be irrevocably deleted. Are you sure that you want to delete button descriptions?"), aDiagramDescr.ShowName)))
					return;

				aDiagramDescr.Buttons.Clear();
				aDiagramDescr.Changed = true;
				aNode.Nodes.Clear();
				Modified = true;
			}

			if (aNode.Tag is AlfaDiagramQueryDescription)
			{
				AlfaDiagramQueryDescription query = (AlfaDiagramQueryDescription)aNode.Tag;
				AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(aNode);
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The query description '{0}' will be irrevocably deleted. Are you sure that you want to delete the query description?"), query.ShowName)))
					return;

				aDiagramDescr.Queries.Remove(query);
				aDiagramDescr.Changed = true;
				aNode.Remove();
				Modified = true;
			}

			if (aNode.Tag is AlfaDiagramQueryDescriptionArray)
			{
				AlfaDiagramQueryDescriptionArray queries = (AlfaDiagramQueryDescriptionArray)aNode.Tag;
				AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(aNode);
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("All query descriptions in '{0}' will be irrevocably deleted. Are you sure that you want to delete query descriptions?"), aDiagramDescr.ShowName)))
					return;

				aDiagramDescr.Queries.Clear();
				aDiagramDescr.Changed = true;
				aNode.Nodes.Clear();
				Modified = true;
			}

			if (aNode.Tag is ConnectedDiagramDescription)
			{
				ConnectedDiagramDescription query = (ConnectedDiagramDescription)aNode.Tag;
				AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(aNode);
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The connected diagram description '{0}' will be irrevocably deleted. Are you sure that you want to delete the query description?"), query.ShowName)))
					return;

				aDiagramDescr.ConnectedDiagrams.Remove(query);
				aDiagramDescr.Changed = true;
				aNode.Remove();
				Modified = true;
			}

			if (aNode.Tag is ConnectedDiagramDescriptionArray)
			{
				ConnectedDiagramDescriptionArray diagrams = (ConnectedDiagramDescriptionArray)aNode.Tag;
				AlfaDiagramDescription aDiagramDescr = this.GetParentDescription(aNode);
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("All connected diagram descriptions in '{0}' will be irrevocably deleted. Are you sure that you want to delete query descriptions?"), aDiagramDescr.ShowName)))
					return;

				aDiagramDescr.ConnectedDiagrams.Clear();
				aDiagramDescr.Changed = true;
				aNode.Nodes.Clear();
				Modified = true;
			}
		}

		/// <summary>
		/// Edits the default diagram options stored as the "DiagramOptions" XML object of the view
		/// manager. If the stored definition fails to load, the error is shown and nothing else
		/// happens. On OK, a missing object is created, added and the list sorted; then the object
		/// gets the new XML and is passed to ChangeObject.
		/// </summary>
		public void CmDefaultDiagramOptions(AlfaUniEntry entry)
		{
			AlfaDiagramOptions options = new AlfaDiagramOptions();
			AlfaViewManager vMan = dm.ModelSource.ViewManager;
			AlfaXmlObject xmlObj = vMan.GetXmlObjectDef("DiagramOptions");
			if (xmlObj != null)
			{
				try
				{
					options.ReadXml(xmlObj.XmlDef);
				}
				catch (Exception e)
				{
					AlfaGui.ShowError(e.Message);
					return;
				}
			}
			AlfaDiagramOptionsDlg aDlg = new AlfaDiagramOptionsDlg(ms, options);
			DialogResult dlgRes = aDlg.ShowDialog(tree);
			aDlg.Dispose();
			if (dlgRes == DialogResult.OK)
			{
				if (xmlObj == null)
				{
					xmlObj = new AlfaXmlObject();
					xmlObj.Name = "DiagramOptions";
					vMan.XmlObjects.Add(xmlObj);
					vMan.XmlObjects.Sort();
				}

				xmlObj.XmlDef = options.GetXmlString();
				vMan.ChangeObject(xmlObj);

				ms.ExpandManager.Changed = true;
			}
		}

		/// <summary>
		/// Lets the user pick static diagram nodes from dm and deletes them through
		/// dm.DeleteDiagramNodes. An empty list, a cancelled dialog or an empty selection stops
		/// without change, and a failed delete shows the error.
		/// </summary>
		public void CmDeleteStaticDiagrams(AlfaUniEntry anEntry)
		{
			AlfaRefImageArray list = dm.GetDiagramNodes();
			if (list.Count == 0)
				return;

			AlfaSelectObjectsDlg aDlg = new AlfaSelectObjectsDlg(list, new AlfaRefImageArray());
			aDlg.ShowDialog(tree);
			aDlg.Dispose();
			if (aDlg.DialogResult != DialogResult.OK)
				return;
			ArrayList selection = aDlg.Selection;
			AlfaRefArray references = new AlfaRefArray(selection.Count);

			for (int i = 0; i < selection.Count; i++)
			{
				// Each selected image contributes its Reference, so two selected images give two
				// references.
				references.Add(((AlfaRefImage)selection[i]).Reference);
			}

			if(references.Count == 0)
				return;
			try
			{
				dm.DeleteDiagramNodes(references);
			}
			catch (Exception e)
			{
				AlfaGui.ShowError(e.Message);
			}
		}
	}
}
