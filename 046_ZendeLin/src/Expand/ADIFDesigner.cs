/*
 * Builds the explorer tree for the ADIF designer from the model source `ms`. RescanTree is the
 * entry point: it replaces the root node, then adds an "ADIF Schemes" branch, a "Meta-Model"
 * branch, or both, depending on DesignerType. It fills those branches from the scheme manager, the
 * root classes and the enum manager. Each node's Tag holds either the model object it shows or a
 * marker string, and Picture/Icon pick its look. Scheme content is built in pairs: a Create method
 * adds a node and a Build method clears and refills it, so a Build method can also refresh an
 * existing node. The fields adifRoot and mmRoot are shared between RescanTree and the builders, so
 * they must be assigned before any scheme, group or class node is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Design;
using AlfaCore.ADIF.ADIF_SchemeAnalysis;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin.Expand
{
	public partial class ADIFDesigner : ExpandDesigner
	{
		public ADIFDesigner(AlfaModelSource ms, AlfaCore.Design.ExpandModule.Designers aDesignerType)
			: base(ms, aDesignerType)
		{ }

		/// <summary>
		/// Parent of all scheme and group nodes. RescanTree assigns it only for PgsqlADIF and
		/// MssqlADIF, and both CreateSchemeNode and RemoveEmptyGroups dereference it.
		/// </summary>
		private AlfaExplNode adifRoot;
		/// <summary>
		/// Parent of the Class Model and Enumerations folders. RescanTree assigns it only for
		/// PgsqlADIF and MssqlMM.
		/// </summary>
		private AlfaExplNode mmRoot;
		private ADIF_Scheme_TableUsageAnalyzer _tableUsageAnalyzer;
		private DatabaseTableUsageOrderingProvider _tableUsageOrderingProvider;

		private ADIF_Scheme_TableUsageAnalyzer TableUsageAnalyzer
		{
			get
			{
				// Created on first access from `ms` and then reused for the life of the designer.
				if (_tableUsageAnalyzer == null)
					_tableUsageAnalyzer = new ADIF_Scheme_TableUsageAnalyzer(ms);
				return _tableUsageAnalyzer;
			}
		}

		private DatabaseTableUsageOrderingProvider TableUsageOrderingProvider
		{
			get
			{
				// Created on the first call from BuildTableUsageNode, then shared by every table
				// usage node built afterwards.
				if (_tableUsageOrderingProvider == null)
					_tableUsageOrderingProvider = new DatabaseTableUsageOrderingProvider(ms);
				return _tableUsageOrderingProvider;
			}
		}

		/// <summary>
		/// This is used to hold the error message if something goes wrong, for example if the user
		/// tries to copy/paste a scheme within itself.
		/// </summary>
		string pasteErrorMsg = "";

		/// <summary>
		/// Collects exception messages from RescanTree. It is cleared at the start of each rescan,
		/// so it only reflects the latest rebuild.
		/// </summary>
		AlfaStrArray errors = new AlfaStrArray();

		/// <summary>
		/// A single instance is shared as the Tag of every Parameters folder, so a parameters
		/// folder is recognised by this object rather than by a string tag.
		/// </summary>
		NamedTObject<string> _paramsNode = new NamedTObject<string>("Parameters", "Parameters");

		/// <summary>
		/// Loads the currently displayed file again, and syncronizes the explorer and the
		/// displayed policy.
		/// <param name="aSelObj"> is the object that will be selected (highlighted in blue) after 
		///                         rescanning the tree.</param>
		/// </summary>
		public override void RescanTree(object aSelObj)
		{
			try
			{
				// Clearing first means messages from an earlier rescan never mix with the current
				// one.
				errors.Clear();
				// A fresh root replaces the whole previous tree, so every node below is rebuilt
				// from the current model state.
				base.Explorer.rootNode = new AlfaExplNode(Tr.Translate("ADIF"));
				base.Explorer.rootNode.Picture = "Folder";
				base.Explorer.rootNode.Icon = "dlt dlt-icon-folder-open";
				base.Explorer.rootNode.HasMenu = true;

				// PgsqlADIF gets both branches, MssqlADIF gets only schemes, and MssqlMM gets only
				// the meta-model.
				if ((DesignerType == AlfaCore.Design.ExpandModule.Designers.PgsqlADIF) ||
					(DesignerType == AlfaCore.Design.ExpandModule.Designers.MssqlADIF))
				{
					// String tags such as "ADIF" and "METAMODEL" mark folder nodes that carry no
					// model object.
					adifRoot = base.Explorer.rootNode.CreateNode(Tr.Translate("ADIF Schemes")) as AlfaExplNode;
					adifRoot.Tag = "ADIF";
					adifRoot.Picture = "Folder";
					adifRoot.Icon = "dlt dlt-icon-folder";
					adifRoot.HasMenu = true;
				}
				if ((DesignerType == AlfaCore.Design.ExpandModule.Designers.PgsqlADIF) ||
					(DesignerType == AlfaCore.Design.ExpandModule.Designers.MssqlMM))
				{
					mmRoot = base.Explorer.rootNode.CreateNode(Tr.Translate("Meta-Model")) as AlfaExplNode;
					mmRoot.Tag = "METAMODEL";
					mmRoot.Picture = "Folder";
					mmRoot.Icon = "dlt dlt-icon-folder";
					mmRoot.HasMenu = true;
				}

				// save current selected node and object before changes will be displayed
				AlfaExplNode curSelectedNode = base.Explorer.SelectedNode;

				// display new gui: rescan tree
				if (adifRoot != null)
					CreateSchemeTree(adifRoot);
				// The class tree is built before the enum tree, so the Class Model folder is
				// listed above Enumerations.
				if (mmRoot != null)
				{
					CreateClassTree(mmRoot);
					CreateEnumTree(mmRoot);
				}

				// ensure visibility of node and selection of node
				if (curSelectedNode == null)
				{
					(adifRoot ?? mmRoot).EnsureVisible();
					// With no prior selection, the schemes branch is preferred and the meta-model
					// branch is used only when adifRoot is null.
					base.SelectNode(adifRoot ?? mmRoot);
				}
				else
				{
					// This node was captured before the branches were filled, so the previous
					// selection is shown again after the rebuild.
					curSelectedNode.EnsureVisible();
					base.SelectNode(curSelectedNode);
				}
			}
			catch (Exception ex)
			{
				// Exceptions are stored rather than rethrown, so a failure leaves whatever part of
				// the tree was already built.
				errors.Add(ex.Message);
			}
		}
		/// <summary>
		/// Creates the tree displaying all schemes.
		/// </summary>
		/// <param name="aParentNode"></param>
		private void CreateSchemeTree(AlfaExplNode aParentNode)
		{
			// The manager's list is sorted in place, so the schemes appear in sorted order and the
			// list stays sorted afterwards.
			ms.ExpandManager.ADIFManager.Schemes.Sort();
			foreach (ADIF_Scheme so in ms.ExpandManager.ADIFManager.Schemes)
			{
				// Developers see every scheme; other users see only schemes marked Visible.
				if (ms.ExpandManager.IsDeveloper || so.Visibility == QuanoLix.Visibility.Visible)
				{
					// CreateSchemeNode attaches the node under adifRoot or a group folder, not
					// under the aParentNode argument.
					CreateSchemeNode(so);
				}
			}
		}

		/// <summary>
		/// Creates the tree displaying the whole Class Model.
		/// </summary>
		/// <param name="aParentNode"></param>
		private void CreateClassTree(AlfaExplNode aParentNode)
		{
			AlfaClass objClass;
			AlfaExplNode tmp;

			// The folder hangs directly under mmRoot, which is the same node RescanTree passes in.
			tmp = mmRoot.CreateNode(Tr.Translate("Class Model")) as AlfaExplNode;
			tmp.Tag = "CLASSMODEL";
			tmp.Picture = "Folder";
			tmp.Icon = "dlt dlt-icon-folder";
			tmp.HasMenu = true;

			// Each root class adds its whole subtree through the recursion in CreateClassNode.
			for (int i = 0; i < ms.RootClasses.Count; i++)
			{
				objClass = ms.RootClasses[i];
				CreateClassNode(tmp, objClass);
			}
		}
		/// <summary>
		/// Creates a node in tree recursively.
		/// </summary>
		/// <param name="aParentNode"></param>
		/// <param name="aClass"></param>
		private void CreateClassNode(AlfaExplNode aParentNode, AlfaClass aClass)
		{
			AlfaExplNode tmp, classKeys, newProp;

			// Add Class Node
			tmp = aParentNode.CreateNode(aClass.Name) as AlfaExplNode;
			tmp.Tag = aClass;
			tmp.HasMenu = true;
			// Classes backed by a table get the DataEntry picture; all others are shown as
			// folders.
			if (aClass.HasTable)
				tmp.Picture = "DataEntry";
			else
			{
				tmp.Picture = "Folder";
				tmp.Icon = "dlt dlt-icon-folder";
			}

			// Add Class Keys
			if (aClass.Keys.Count > 0)
			{
				// The key group folder is added only when the class has at least one key.
				classKeys = tmp.CreateNode(Tr.Translate("Class Key Group")) as AlfaExplNode;
				classKeys.Tag = "KEYS";
				classKeys.Picture = "Folder";
				classKeys.Icon = "dlt dlt-icon-folder";
				for (int i = 0; i < aClass.Keys.Count; i++)
				{
					AlfaClassKey key = aClass.Keys[i];
					newProp = classKeys.CreateNode(key.Name) as AlfaExplNode;
					newProp.Tag = key;
					newProp.Picture = "Index";
				}
			}

			// Add Properties
			if (aClass.GlobalProperties.Count > 0)
			{
				// This folder is created whenever GlobalProperties is non-empty, even if no
				// property passes the filter below, so it can end up with no children.
				AlfaExplNode tmpProp = tmp.CreateNode(Tr.Translate("Properties")) as AlfaExplNode;
				tmpProp.Tag = "PROPERTIES";
				tmpProp.Picture = "Folder";
				tmpProp.Icon = "dlt dlt-icon-folder";
				for (int i = 0; i < aClass.GlobalProperties.Count; i++)
				{
					AlfaProperty prop = aClass.GlobalProperties[i];
					// Only persistent, non-static properties are listed.
					if (prop.IsPersistent && !prop.IsStatic)
					{
						newProp = tmpProp.CreateNode(prop.Name) as AlfaExplNode;
						newProp.Tag = prop;
						// Reference properties get the Relation picture and plain values get
						// Attribute.
						if (prop.IsReference())
							newProp.Picture = "Relation";
						else
							newProp.Picture = "Attribute";
						if (prop.Mandatory)
							newProp.TextSpanStyle = AlfaExplNode.TextSpanStyles.None;
					}
				}
			}

			// Child classes are added after the key and property folders, so they follow those
			// folders among the children. The recursion depth equals the depth of the class
			// hierarchy.
			for (int i = 0; i < aClass.Children.Count; i++)
			{
				AlfaClass childClass = aClass.Children[i];
				CreateClassNode(tmp, childClass);
			}
		}
		/// <summary>
		/// Creates the tree displaying the enumerations.
		/// </summary>
		/// <param name="aParentNode"></param>
		private void CreateEnumTree(AlfaExplNode aParentNode)
		{
			AlfaEnum objType;
			AlfaExplNode tmp;
			AlfaExplNode enm;

			tmp = aParentNode.CreateNode(Tr.Translate("Enumerations")) as AlfaExplNode;
			tmp.Tag = "ENUMERATIONS";
			tmp.Picture = "Folder";
			tmp.Icon = "dlt dlt-icon-folder";

			// Every enum from EnumManager is listed in its stored order under one Enumerations
			// folder.
			for (int i = 0; i < ms.EnumManager.Enums.Count; i++)
			{
				objType = ms.EnumManager.Enums[i];
				enm = tmp.CreateNode(objType.Name) as AlfaExplNode;
				enm.Tag = objType;
				enm.Picture = "Attribute";
			}
		}

		/// <summary>
		/// Removes all empty subgroup nodes in Scheme Tree (void WFs for example)
		/// </summary>
		private void RemoveEmptyGroups()
		{
			// The loop runs backwards so that Remove does not shift indexes still to be visited.
			// For example, with children [empty group, scheme, empty group], i=2 removes the last
			// one and i=0 removes the first. Only direct children of adifRoot are checked.
			if (adifRoot.Nodes != null)
				for (int i = adifRoot.Nodes.Count - 1; i >= 0; i--)
				{
					AlfaExplNode schemeNode = adifRoot.Nodes[i];
					if ("Group".Equals(schemeNode.Tag) && (schemeNode.Nodes.Count == 0))
						schemeNode.Remove();
				}
		}

		void CreateSchemeNode(ADIF_Scheme anObj)
		{
			AlfaExplNode groupNode = null;
			// A scheme with an empty Group string is placed directly under adifRoot. Schemes with
			// equal Group text share one folder, which the first such scheme creates. For example,
			// two schemes both grouped "Imports" end up in the same folder.
			if (anObj.Group != "")
			{
				if (adifRoot.Nodes != null)
				{
					for (int i = 0; i < adifRoot.Nodes.Count; i++)
					{
						AlfaExplNode schemeNode = adifRoot.Nodes[i];
						// The Tag test keeps a scheme node whose name equals the group text from
						// being taken as the group folder.
						if ("Group".Equals(schemeNode.Tag) && anObj.Group.Equals(schemeNode.Text))
						{
							groupNode = schemeNode;
							break;
						}
					}
				}
				if (groupNode == null)
				{
					groupNode = adifRoot.CreateNode(anObj.Group) as AlfaExplNode;
					groupNode.Tag = "Group";
					groupNode.Picture = "Folder";
					groupNode.Icon = "dlt dlt-icon-folder";
					groupNode.HasMenu = true;
				}
			}
			else
			{
				groupNode = adifRoot;
			}

			// This name is only provisional: SetNodeImage later overwrites Text with the scheme's
			// ToString().
			AlfaExplNode tmp = groupNode.CreateNode(anObj.Name) as AlfaExplNode;

			// Runs for each scheme, so after CreateSchemeTree finishes, the last scheme created
			// holds this selection.
			base.SelectedNode = tmp;

			tmp.HasMenu = true;
			BuildSchemeNode(tmp, anObj);
		}

		private void BuildSchemeNode(AlfaExplNode aNode, ADIF_Scheme aScheme)
		{
			// Import is tested first. A scheme that is neither import nor export keeps a bare node
			// with no Tag and no children.
			if (aScheme is ADIF_ImportScheme)
			{
				BuildImportSchemeNode(aNode, (ADIF_ImportScheme)aScheme);
				return;
			}
			if (aScheme is ADIF_ExportScheme)
			{
				BuildExportSchemeNode(aNode, (ADIF_ExportScheme)aScheme);
				return;
			}
		}

		/// <summary>
		/// Sets icons for adif elements
		/// </summary>
		/// <param name="aNode"></param>
		/// <param name="aSemObj"></param>
		private void SetNodeImage(AlfaExplNode aNode, Object aSemObj)
		{
			// The display text comes from the object's ToString(), not from the name passed to
			// CreateNode. The picture is chosen by ExpandUtils from the tagged object.
			aNode.Tag = aSemObj;
			aNode.Text = aSemObj.ToString();
			aNode.Picture = ExpandUtils.GetAdifExplNodePicture(aNode.Tag);
		}

		private void CreateTableUsageNode(AlfaExplNode aParentNode, DatabaseTablesUsage aUsage)
		{
			// Inserting at index 0 keeps Table Usage as the first child of the scheme node.
			AlfaExplNode usageNode = aParentNode.CreateInsertNode(0, Tr.Translate("Table Usage")) as AlfaExplNode;

			BuildTableUsageNode(usageNode, aUsage);
		}

		private void BuildTableUsageNode(AlfaExplNode aUsageNode, DatabaseTablesUsage aUsage)
		{
			// Clearing first allows an existing usage node to be rebuilt in place.
			aUsageNode.ClearNodes();
			aUsageNode.Tag = aUsage;
			aUsageNode.Picture = "TableUsage.png";
			var entries = aUsage.ToArray();
			aUsageNode.HasMenu = true;

			// Entries are listed in the order the provider returns, not in the raw order of
			// aUsage.
			var orderedUsageEntries = TableUsageOrderingProvider.GetOrderedTableUsageEntries(aUsage);
			foreach (var entry in orderedUsageEntries)
			{
				var entryNode = aUsageNode.CreateNode(string.Empty) as AlfaExplNode;
				SetTableUsageEntryNodeProperties(entryNode, entry);
			}
		}

		private void SetTableUsageEntryNodeProperties(AlfaExplNode entryNode, DatabaseTableUsageEntry entry)
		{
			// For example, table ORDERS in Write mode is shown as "ORDERS (Write)"; every mode
			// other than Write is labelled Read.
			var usageText = " (" + (entry.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Write ? Tr.Translate("Write") : Tr.Translate("Read")) + ")";
			entryNode.Text = entry.TableName + usageText;
			entryNode.Tag = entry;
			// Read entries get the read icon; otherwise, entries that rebuild indices get the
			// general usage icon, and the rest get the write icon.
			entryNode.Picture = entry.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Read ? "TableReadUsage.png" :
				entry.RebuildIndicesAfterUsage ? "TableUsage.png" : "TableWriteUsage.png";
			// Only manually added entries get a context menu.
			entryNode.HasMenu = entry.IsManualEntry;
		}

		private void BuildImportSchemeNode(AlfaExplNode aNode, ADIF_ImportScheme aScheme)
		{
			aNode.ClearNodes();
			SetNodeImage(aNode, aScheme);

			CreateTableUsageNode(aNode, aScheme.TablesUsage);

			// In backward compatibility mode no Parameters folder is shown at all.
			if (!aScheme.ParamBackwardCompatibilityMode)
			{
				AlfaExplNode tmpParam = aNode.CreateNode(Tr.Translate("Parameters")) as AlfaExplNode;
				tmpParam.Tag = this._paramsNode;
				tmpParam.Picture = "Folder";
				tmpParam.Icon = "dlt dlt-icon-folder";
				tmpParam.HasMenu = true;

				for (int i = 0; i < aScheme.Parameters.Count; i++)
					CreateParameterNode(tmpParam, aScheme.Parameters[i]);
			}

			// Items may mix sets and standalone entries in their stored order; any other item type
			// is skipped.
			for (int i = 0; i < aScheme.Items.Count; i++)
			{
				if (aScheme.Items[i] is ADIF_ImportSet)
				{
					ADIF_ImportSet set = (ADIF_ImportSet)aScheme.Items[i];
					CreateImportSetNode(aNode, set);
				}
				else if (aScheme.Items[i] is ADIF_ImportEntry)
				{
					ADIF_ImportEntry so = (ADIF_ImportEntry)aScheme.Items[i];
					CreateImportEntryNode(aNode, so);
				}
			}

			// Workflows follow the items. Export schemes have no workflow section.
			for (int i = 0; i < aScheme.Workflows.Count; i++)
			{
				ADIF_WorkflowEntry anObj = aScheme.Workflows[i];
				CreateWorkflowEntryNode(aNode, anObj);
			}
		}

		/// <summary>
		/// Mirrors BuildImportSchemeNode except that export schemes add no workflow nodes.
		/// </summary>
		private void BuildExportSchemeNode(AlfaExplNode aNode, ADIF_ExportScheme aScheme)
		{
			aNode.ClearNodes();
			SetNodeImage(aNode, aScheme);

			CreateTableUsageNode(aNode, aScheme.TablesUsage);

			if (!aScheme.ParamBackwardCompatibilityMode)
			{
				AlfaExplNode tmpParam = aNode.CreateNode(Tr.Translate("Parameters")) as AlfaExplNode;
				tmpParam.Tag = this._paramsNode;
				tmpParam.Picture = "Folder";
				tmpParam.Icon = "dlt dlt-icon-folder";
				tmpParam.HasMenu = true;

				for (int i = 0; i < aScheme.Parameters.Count; i++)
					CreateParameterNode(tmpParam, aScheme.Parameters[i]);
			}

			for (int i = 0; i < aScheme.Items.Count; i++)
			{
				if (aScheme.Items[i] is ADIF_ExportSet)
				{
					ADIF_ExportSet set = (ADIF_ExportSet)aScheme.Items[i];
					CreateExportSetNode(aNode, set);
				}
				else if (aScheme.Items[i] is ADIF_ExportEntry)
				{
					ADIF_ExportEntry so = (ADIF_ExportEntry)aScheme.Items[i];
					CreateExportEntryNode(aNode, so);
				}
			}
		}

		void CreateExportSetNode(AlfaExplNode aParentNode, ADIF_ExportSet anObj)
		{
			AlfaExplNode tmp;

			tmp = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
			tmp.HasMenu = true;

			BuildExportSetNode(tmp, anObj);
		}

		void BuildExportSetNode(AlfaExplNode aNode, ADIF_ExportSet anObj)
		{
			aNode.ClearNodes();
			SetNodeImage(aNode, anObj);

			// Sets carry only an OnActivate command group, listed before their entries.
			CreateSqlNodes(aNode, anObj.SqlCommands, "OnActivate");

			// Nodes for each entry
			for (int i = 0; i < anObj.Entries.Count; i++)
			{
				ADIF_ExportEntry so = anObj.Entries[i];
				CreateExportEntryNode(aNode, so);
			}
		}

		void CreateImportSetNode(AlfaExplNode aParentNode, ADIF_ImportSet anObj)
		{
			AlfaExplNode tmp;

			tmp = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
			tmp.HasMenu = true;

			BuildImportSetNode(tmp, anObj);
		}

		void BuildImportSetNode(AlfaExplNode aNode, ADIF_ImportSet anObj)
		{
			aNode.ClearNodes();
			SetNodeImage(aNode, anObj);

			CreateSqlNodes(aNode, anObj.SqlCommands, "OnActivate");

			// Nodes for each entry
			for (int i = 0; i < anObj.Entries.Count; i++)
			{
				ADIF_ImportEntry so = anObj.Entries[i];
				CreateImportEntryNode(aNode, so);
			}
		}

		void CreateImportEntryNode(AlfaExplNode aParentNode, ADIF_ImportEntry anObj)
		{
			AlfaExplNode tmp;

			tmp = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
			tmp.HasMenu = true;

			BuildImportEntryNode(tmp, anObj);
		}

		void BuildImportEntryNode(AlfaExplNode aNode, ADIF_ImportEntry anObj)
		{
			aNode.ClearNodes();
			SetNodeImage(aNode, anObj);

			AlfaExplNode tmp = null;

			// Each of the five folders below uses its collection as its Tag.
			tmp = aNode.CreateNode(Tr.Translate("Attributes")) as AlfaExplNode;
			tmp.Picture = "Folder";
			tmp.Icon = "dlt dlt-icon-folder";
			tmp.Tag = anObj.Attributes;
			tmp.HasMenu = true;
			BuildEntryAttributes(tmp, anObj);

			tmp = aNode.CreateNode(Tr.Translate("Relations")) as AlfaExplNode;
			tmp.Picture = "Folder";
			tmp.Icon = "dlt dlt-icon-folder";
			tmp.Tag = anObj.Relations;
			tmp.HasMenu = true;
			for (int i = 0; i < anObj.Relations.Count; i++)
			{
				ADIF_Relation rel = anObj.Relations[i];
				CreateEntryGroupItemNode(tmp, rel);
			}

			tmp = aNode.CreateNode(Tr.Translate("Indexes")) as AlfaExplNode;
			tmp.Picture = "Folder";
			tmp.Icon = "dlt dlt-icon-folder";
			tmp.Tag = anObj.Indexes;
			tmp.HasMenu = true;
			for (int i = 0; i < anObj.Indexes.Count; i++)
			{
				ADIF_Index ind = anObj.Indexes[i];
				CreateEntryGroupItemNode(tmp, ind);
			}

			tmp = aNode.CreateNode(Tr.Translate("Indicators")) as AlfaExplNode;
			tmp.Picture = "Folder";
			tmp.Icon = "dlt dlt-icon-folder";
			tmp.Tag = anObj.Indicators;
			tmp.HasMenu = true;
			for (int i = 0; i < anObj.Indicators.Count; i++)
			{
				ADIF_Indicator rel = anObj.Indicators[i];
				CreateEntryGroupItemNode(tmp, rel);
			}

			tmp = aNode.CreateNode(Tr.Translate("Roles")) as AlfaExplNode;
			tmp.Picture = "Folder";
			tmp.Icon = "dlt dlt-icon-folder";
			tmp.Tag = anObj.Roles;
			tmp.HasMenu = true;
			for (int i = 0; i < anObj.Roles.Count; i++)
			{
				ADIF_Role rel = anObj.Roles[i];
				CreateEntryGroupItemNode(tmp, rel);
			}

			tmp = aNode.CreateNode(Tr.Translate("Events")) as AlfaExplNode;
			tmp.Picture = "Folder";
			tmp.Icon = "dlt dlt-icon-folder";
			tmp.Tag = anObj.Events;
			tmp.HasMenu = true;
			for (int i = 0; i < anObj.Events.Count; i++)
			{
				ADIF_EventEntry ind = anObj.Events[i];
				CreateEventEntryNode(tmp, ind);
			}

			// SQL groups are added in a fixed order: OnActivate, OnStart, an optional DataUpload,
			// DataBind, and OnComplete.
			CreateSqlNodes(aNode, anObj.SqlCommands, "OnActivate");

			CreateSqlNodes(aNode, anObj.SqlCommands, "OnStart");

			// Here tmp is the Events folder, so tmp.Parent.Parent is the node holding this entry:
			// a set node or the scheme node. That node's Tag was already set by SetNodeImage in
			// its own Build method before this entry was created. DataUpload appears only for
			// entries inside database or AD import sets.
			if(((tmp.Parent.Parent.Tag) is ADIF_DatabaseImportSet))
				CreateSqlNodes(aNode, anObj.SqlCommands, "DataUpload");

            if (((tmp.Parent.Parent.Tag) is ADIF_ADImportSet))
                CreateSqlNodes(aNode, anObj.SqlCommands, "DataUpload");

            CreateSqlNodes(aNode, anObj.SqlCommands, "DataBind");

			CreateSqlNodes(aNode, anObj.SqlCommands, "OnComplete");
		}

		/// <summary>
		/// Parameters get an empty Picture and no menu.
		/// </summary>
		void CreateParameterNode(IAlfaExplNode aParentNode, AlfaParameterDef aDef)
		{
			var tmp = aParentNode.CreateNode(aDef.Name);
			tmp.Tag = aDef;
			tmp.Picture = "";
		}

		void BuildEntryAttributes(AlfaExplNode aNode, ADIF_Entry anEntry)
		{
			// Clearing first lets this method refresh an existing Attributes folder.
			aNode.ClearNodes();
			for (int i = 0; i < anEntry.Attributes.Count; i++)
			{
				ADIF_Attribute att = anEntry.Attributes[i];
				CreateEntryGroupItemNode(aNode, att);
			}
		}

		void CreateWorkflowEntryNode(AlfaExplNode aParentNode, ADIF_WorkflowEntry anObj)
		{
			AlfaExplNode tmp;

			tmp = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
			tmp.HasMenu = true;

			BuildWorkflowEntryNode(tmp, anObj);
		}

		void CreateEventEntryNode(AlfaExplNode aParentNode, ADIF_EventEntry anObj)
		{
			AlfaExplNode tmp;

			tmp = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
			tmp.HasMenu = true;

			BuildEventEntryNode(tmp, anObj);
		}

		void BuildWorkflowEntryNode(AlfaExplNode aNode, ADIF_WorkflowEntry anObj)
		{
			aNode.HasMenu = true;
			aNode.ClearNodes();
			// Workflow entries show only an OnActivate SQL group.
			SetNodeImage(aNode, anObj);

			// sql commands
			CreateSqlNodes(aNode, anObj.SqlCommands, "OnActivate");
		}

		void BuildEventEntryNode(AlfaExplNode aNode, ADIF_EventEntry anObj)
		{
			aNode.HasMenu = true;
			aNode.ClearNodes();
			// Event entries are leaves with no children.
			SetNodeImage(aNode, anObj);
		}

		void CreateExportEntryNode(AlfaExplNode aParentNode, ADIF_ExportEntry anObj)
		{
			AlfaExplNode tmp;

			tmp = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
			tmp.HasMenu = true;

			BuildExportEntryNode(tmp, anObj);
		}

		void BuildExportEntryNode(AlfaExplNode aNode, ADIF_ExportEntry anObj)
		{
			aNode.ClearNodes();
			SetNodeImage(aNode, anObj);

			AlfaExplNode tmp = null;
			tmp = aNode.CreateNode(Tr.Translate("Attributes")) as AlfaExplNode;
			tmp.HasMenu = true;
			tmp.Picture = "Folder";
			tmp.Icon = "dlt dlt-icon-folder";
			tmp.Tag = anObj.Attributes;

			BuildEntryAttributes(tmp, anObj);

			CreateSqlNodes(aNode, anObj.SqlCommands, "OnActivate");

			CreateSqlNodes(aNode, anObj.SqlCommands, "OnStart");

			// Export entries use a DataExport group instead of the import groups DataUpload and
			// DataBind.
			CreateSqlNodes(aNode, anObj.SqlCommands, "DataExport");

			CreateSqlNodes(aNode, anObj.SqlCommands, "OnComplete");
		}

		private void CreateSqlNodes(AlfaExplNode aParentNode, ADIF_SqlCommandArray sqlCommands, String sqlType)
		{
			// Associate the commandcontainer, i.e. the importentry or exportentry with the new commandgroup
			ADIF_ICommandContainer commandContainer;
			commandContainer = GetCurrentCommandContainer(aParentNode);

			// Add Sql node group
			AlfaExplNode tmp = aParentNode.CreateNode(Tr.Translate("SQL Commands") + " - " + sqlType) as AlfaExplNode;
			tmp.Picture = "Folder";
			tmp.Icon = "dlt dlt-icon-folder";
			// The command group Tag stores the container resolved from aParentNode together with
			// sqlType, so the folder knows which object and command type its commands belong to. A
			// new group object is created on every build.
			tmp.Tag = new ADIF_CommandGroup(commandContainer, sqlType);
			tmp.HasMenu = true;

			// Add commands
			ADIF_SqlCommandArray nodes = sqlCommands.GetByType(sqlType);
			// Only commands whose type matches sqlType, as selected by GetByType, appear in this
			// folder.
			for (int i = 0; i < nodes.Count; i++)
			{
				ADIF_SqlCommand cmd = nodes[i];
				CreateEntryGroupItemNode(tmp, cmd);
			}
		}

		private AlfaExplNode CreateSqlCommandNode(AlfaExplNode aParentNode, ADIF_SqlCommand aCmd)
		{
			AlfaExplNode tmp = aParentNode.CreateNode(aCmd.Name) as AlfaExplNode;
			tmp.HasMenu = true;

			// Set node image
			SetNodeImage(tmp, aCmd);

			// Create subtrees 
			for (int i = 0; i < aCmd.SqlCommands.Count; i++)
			{
				ADIF_SqlCommand cmd = aCmd.SqlCommands[i];
				// The recursion mirrors nested commands, so each command's children become a
				// subtree under its node.
				CreateSqlCommandNode(tmp, cmd);
			}

			// Returns the new node so a caller can select or extend it.
			return tmp;
		}

	}
}
