/*
 * Extension methods that build the designer's tree of content areas. Rescanning creates a "Content
 * Areas" root, then a node per object view group and per ungrouped object view. Each content area
 * node gets child nodes for its buttons, view entries and cockpits. View entries recurse into
 * workspaces, profiles, view containers and visibility rules. Every builder compares each
 * definition it places with aSelObj and calls SelectNode on a match; the Rescan methods clear a
 * node's children and rebuild them from the object read back from the node's Tag.
 */
using QuanoLix;
using AlfaCore;
using static AlfaCore.Design.ExpandModule;
using PrideRen;
using PrideRen.Expand;
using System;
using System.Collections.Generic;

namespace ZendeLin.Expand
{
    public static class PresentationModelDesignerHelpers
    {
		/// <summary>
		/// Always recreates the root node; the content area branch is built only for the
		/// BusinessFunction and Context designer types.
		/// </summary>
		public static void RescanDesignerTree(this IPresentationModelDesigner designer, object aSelObj)
		{
			designer.CreateRootNode();

			if (designer.DesignerType == Designers.BusinessFunction ||
				designer.DesignerType == Designers.Context)
			{
				RescanContentAreaTree(designer, aSelObj);
			}
		}

		public static void RescanContentAreaTree(this IPresentationModelDesigner designer, object aSelObj)
		{
			// The content area root is created once and reused on later rescans; only its text is
			// refreshed below.
			if (designer.ContentAreaRootNode == null)
			{
				designer.ContentAreaRootNode = designer.CreateSubNode(designer.RootNode, "CreateContentAreaRoot", Tr.Translate("Content Areas"), "ContentAreas", "Group");
			}
			// Developers see the count of object views appended, e.g. with three views the text is
			// the result of Tr.Translate("Content Areas") followed by "  - 3".
			if (designer.IsDeveloper)
			{
				designer.ContentAreaRootNode.Text = Tr.Translate("Content Areas") + "  - " + designer.VM.ObjectViews.Count.ToString();
			}
			else
			{
				designer.ContentAreaRootNode.Text = Tr.Translate("Content Areas");
			}


			// Each group gets its own node, filled by scanning every object view for that group
			// name, so a view appears under at most one group.
			AlfaStrArray viewGroups = designer.VM.GetObjectViewGroups();
			//Gruppen einfügen
			for (int i = 0; i < viewGroups.Count; i++)
			{
				IExpandDesignerTreeNode viewGroupNode = designer.CreateSubNode(designer.ContentAreaRootNode, viewGroups[i], viewGroups[i], "ObjectViewGroup", "Group");

				for (int j = 0; j < designer.VM.ObjectViews.Count; j++)
				{
					AlfaObjectViewDef def = designer.VM.ObjectViews[j];
					if (def.Group != viewGroups[i])
						continue;
					// Views that are not Visible are shown only to developers.
					if (!designer.MS.ExpandManager.IsDeveloper && def.Visibility != Visibility.Visible)
						continue;

					CreateContentAreaNode(designer, viewGroupNode, def, aSelObj);
				}
			}

			// Views with an empty Group are attached directly to the content area root, after all
			// group nodes.
			for (int i = 0; i < designer.VM.ObjectViews.Count; i++)
			{
				AlfaObjectViewDef def = designer.VM.ObjectViews[i];
				if (def.Group != "")
					continue;
				if (!designer.IsDeveloper && def.Visibility != Visibility.Visible)
					continue;

				CreateContentAreaNode(designer, designer.ContentAreaRootNode, def, aSelObj);
			}

			// In expand mode, group nodes that received no views are dropped. The loop runs
			// backwards so removing a node does not shift the indices still to be visited.
			if (designer.IsExpand)
			{
				for (int i = designer.ContentAreaRootNode.SubNodes.Count - 1; i >= 0; i--)
				{
					IExpandDesignerTreeNode viewGroupNode = designer.ContentAreaRootNode.SubNodes[i];
					// A null SubNodes makes the lifted comparison false, so such a node still
					// reaches the tag check. Ungrouped view nodes carry an AlfaObjectViewDef tag
					// rather than the string, so they are never removed here.
					if (viewGroupNode.SubNodes?.Count > 0) continue;
					if (viewGroupNode.Tag is string t && t.Equals("ObjectViewGroup"))
						viewGroupNode.Remove();
				}
			}
		}

		/// <summary>
		/// The definition is passed as the node's tag, which RescanContentAreaNode later reads
		/// back.
		/// </summary>
		public static IExpandDesignerTreeNode CreateContentAreaNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aParentNode, AlfaObjectViewDef aDef, object aSelObj)
		{
			IExpandDesignerTreeNode contentNode = designer.CreateSubNode(aParentNode, aDef.Name, aDef.Name, aDef, "");
			BuildContentAreaNode(designer, contentNode, aDef, aSelObj);
			return contentNode;
		}

		/// <summary>
		/// Use this to refresh one content area after its definition changed. The node's text is
		/// reset to the current name before its children are rebuilt.
		/// </summary>
		public static void RescanContentAreaNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aNode, object aSelObj)
		{
			// The node must be tagged with a TorlafenObjectViewDef. The children are cleared so
			// that rebuilding does not duplicate buttons, entries or cockpits.
			AlfaObjectViewDef def = aNode.Tag as AlfaObjectViewDef;
			aNode.Text = def.Name;
			aNode.SubNodes.Clear();
			BuildContentAreaNode(designer, aNode, def, aSelObj);
		}

		/// <summary>
		/// Children are added in a fixed order: buttons, then view entries, then cockpits.
		/// CreateProfileNode relies on buttons coming first when it picks its insert index.
		/// </summary>
		public static void BuildContentAreaNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aNode, AlfaObjectViewDef aDef, object aSelObj)
		{
			for (int j = 0; j < aDef.Buttons.Count; j++)
			{
				AlfaButton button = aDef.Buttons[j];
				CreateButtonNode(designer, aNode, button, aSelObj);
			}

			for (int j = 0; j < aDef.Entries.Count; j++)
			{
				CreateViewEntryNode(designer, aNode, aDef.Entries[j], aSelObj);
			}

			for (int j = 0; j < aDef.Cockpits.Count; j++)
			{
				CreateObjectCockpitNode(designer, aNode, aDef.Cockpits[j], aSelObj);
			}

			// A TechInfo warning overrides the picture; otherwise the name of the Accessibility
			// enum member is appended to "ObjectView".
			if (aDef.TechInfo.Warning)
			{
				aNode.Picture = "Warning";
			}
			else
			{
				aNode.Picture = "ObjectView" + aDef.Accessibility.ToString();
			}
			if (aDef == aSelObj)
			{
				designer.SelectNode(aNode);
			}
		}

		/// <summary>
		/// Builds one button node and, recursively, nodes for its menu items, nested as deep as the
		/// menu data goes.
		/// </summary>
		public static void CreateButtonNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aParentNode, AlfaButton aButtonDef, object aSelObj)
        {
            string txt = aButtonDef.GetDesignName();

			IExpandDesignerTreeNode buttonNode = null;
			if (aParentNode.Tag is IButtonContainer)
			{
				buttonNode = designer.CreateSubNode(aParentNode, txt, txt, aButtonDef, "");
			}
			else
			{
				buttonNode = designer.CreateSubNode(aParentNode, txt, txt, aButtonDef, "");
			}

			buttonNode.HasMenu = true;
			buttonNode.Tag = aButtonDef;

			// A caption of exactly "-" marks a separator. Other buttons show "Menu" when they have
			// menu items and "MenuItem" when they have none.
			if (!aButtonDef.Caption.Equals("-"))
			{
				if (aButtonDef.MenuItems.Count != 0)
				{
					buttonNode.Picture = "Menu";
				}
				else
				{
					buttonNode.Picture = "MenuItem";
				}
			}
			else
			{
				buttonNode.Picture = "MenuSeparator";
			}
			if (aButtonDef == aSelObj)
			{
				designer.SelectNode(buttonNode);
			}

			// Menu items are added after the button itself is configured, so each item is a child
			// of its button node.
			for (int j = 0; j < aButtonDef.MenuItems.Count; j++)
			{

				AlfaButton mButtonDef = aButtonDef.MenuItems[j];
				CreateButtonNode(designer, buttonNode, mButtonDef, aSelObj);
			}
		}

		/// <summary>
		/// Returns null for hidden entries, creating no node; the loops that call this ignore the
		/// result. Entries whose target definition cannot be found still get a node, but it is
		/// flagged with error.
		/// </summary>
		public static IExpandDesignerTreeNode CreateViewEntryNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aParentNode, AlfaViewEntry aViewEntry, object aSelObj)
		{
			IExpandDesignerTreeNode viewEntryNode = null;
			bool error = false;

			if (aViewEntry.Visibility == Visibility.Hidden)
			{
				return null;
			}

			switch (aViewEntry.Type)
			{
				case AlfaViewEntry.Types.Workspace:
					{
						// A found workspace is built with its own nested entries; the workspace
						// builder handles selection for this case.
						AlfaWorkSpaceDef wsDef = designer.VM.GetWorkSpaceDef(aViewEntry.Name);
						if (wsDef != null)
						{
							viewEntryNode = CreateWorkSpaceNode(designer, aParentNode, wsDef, aViewEntry, aSelObj);
						}
						else
						{
							// A missing workspace still gets a plain node so the broken reference
							// stays visible in the tree.
							error = true;
							viewEntryNode = designer.CreateSubNode(aParentNode, aViewEntry.Name, aViewEntry.Name, null, "");
						}

						viewEntryNode.Tag = aViewEntry;
						break;
					}
				case AlfaViewEntry.Types.Profile:
					{
						if (aViewEntry.Profile != null)
						{
							viewEntryNode = CreateProfileNode(designer, aParentNode, aViewEntry);
						}
						else
						{
							error = true;
							viewEntryNode = designer.CreateSubNode(aParentNode, aViewEntry.Name, aViewEntry.Name, null, "");
						}

						viewEntryNode.Tag = aViewEntry;

						if (aViewEntry == aSelObj)
						{
							designer.SelectNode(viewEntryNode);
						}
						break;
					}
				case AlfaViewEntry.Types.GraphicView:
					{
						viewEntryNode = designer.CreateSubNode(aParentNode, aViewEntry.Name, aViewEntry.Name, aViewEntry, "");
						if (designer.VM.GetGraphicViewDef(aViewEntry.Name) == null) { error = true; }
						viewEntryNode.Tag = aViewEntry;
						if (aViewEntry == aSelObj)
						{
							designer.SelectNode(viewEntryNode);
						}
						break;
					}
				case AlfaViewEntry.Types.ObjectView:
					{
						viewEntryNode = designer.CreateSubNode(aParentNode, aViewEntry.Name, aViewEntry.Name, aViewEntry, "");
						if (designer.VM.GetObjectViewDef(aViewEntry.Name) == null) { error = true; }
						viewEntryNode.Tag = aViewEntry;
						if (aViewEntry == aSelObj)
						{
							designer.SelectNode(viewEntryNode);
						}
						break;
					}
				case AlfaViewEntry.Types.BusinessFunction:
					{
						viewEntryNode = designer.CreateSubNode(aParentNode, aViewEntry.Name, aViewEntry.Name, aViewEntry, "");
						if (designer.VM.GetBusinessFunctionDef(aViewEntry.Name) == null) { error = true; }
						viewEntryNode.Tag = aViewEntry;
						if (aViewEntry == aSelObj)
						{
							designer.SelectNode(viewEntryNode);
						}
						break;
					}
				case AlfaViewEntry.Types.Report:
					{
						viewEntryNode = designer.CreateSubNode(aParentNode, aViewEntry.Name, aViewEntry.Name, aViewEntry, "");
						AlfaReport report = null;
						// Any exception from GetReport is logged and treated like a missing
						// report, so one bad report does not stop the rescan.
						try
						{
							report = designer.MS.ReportManager.GetReport(aViewEntry.Name);
						}
						catch (Exception e)
						{
							LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
						}
						if (report == null) { error = true; }
						viewEntryNode.Tag = aViewEntry;
						if (aViewEntry == aSelObj)
						{
							designer.SelectNode(viewEntryNode);
						}
						break;
					}
				// The entry itself is the tag here. Its buttons are added before its sub-entries,
				// and sub-entries recurse through this same method.
				case AlfaViewEntry.Types.ViewContainer:
					{
						viewEntryNode = designer.CreateSubNode(aParentNode, aViewEntry.Name, aViewEntry.Name, aViewEntry, "");
						if (aViewEntry == aSelObj)
						{
							designer.SelectNode(viewEntryNode);
						}
						foreach (AlfaButton button in aViewEntry.Buttons)
						{
							CreateButtonNode(designer, viewEntryNode, button, aSelObj);
						}
						foreach (AlfaViewEntry subEntry in aViewEntry.SubEntries)
						{
							CreateViewEntryNode(designer, viewEntryNode, subEntry, aSelObj);
						}
						break;
					}
				default:
					viewEntryNode = designer.CreateSubNode(aParentNode, aViewEntry.Name, aViewEntry.Name, aViewEntry, "");
					viewEntryNode.Tag = aViewEntry;
					if (aViewEntry == aSelObj)
					{
						designer.SelectNode(viewEntryNode);
					}
					break;
			}

			// Example: Name "Orders" with ConfigName "Short" and an empty Caption gives
			// "Orders_Short"; with Caption "Detail" it gives "Orders_Detail".
			if (!string.IsNullOrEmpty(aViewEntry.ConfigName))
			{
				string sConfigName = string.IsNullOrEmpty(aViewEntry.Caption) ? aViewEntry.ConfigName : aViewEntry.Caption;
				// Name des Tab Artikel um den ConfigName erweitern
				viewEntryNode.Text += "_" + sConfigName;
			}

			// Visibility rules are listed only for entries without errors and with a parent.
			if (aParentNode != null && !error)
			{
				CreateVisibilityRuleNodes(designer, viewEntryNode, aViewEntry.VisibilityRules);
			}

			// The warning picture is set last, overriding any picture chosen while building the
			// node.
			if (error)
			{
				viewEntryNode.Picture = "Warning";
			}

			return viewEntryNode;
		}

		/// <summary>
		/// The node is tagged with the view entry when one is given, otherwise with the workspace
		/// definition. Selection therefore matches either of them.
		/// </summary>
		public static IExpandDesignerTreeNode CreateWorkSpaceNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aParentNode, AlfaWorkSpaceDef aDef, AlfaViewEntry anEntry, object aSelObj)
		{
			IExpandDesignerTreeNode wsNode = designer.CreateSubNode(aParentNode, aDef.Name, aDef.Name, null, "");

			if (anEntry != null)
			{
				wsNode.Tag = anEntry;
			}
			else
			{
				wsNode.Tag = aDef;
			}

			for (int j = 0; j < aDef.Entries.Count; j++)
			{
				CreateViewEntryNode(designer, wsNode, aDef.Entries[j], aSelObj);
			}

			if (aDef.TechInfo.Warning)
			{
				wsNode.Picture = "Warning";
			}
			else
			{
				wsNode.Picture = "Workspace";
			}
			if (aSelObj == aDef || aSelObj == anEntry)
			{
				designer.SelectNode(wsNode);
			}
			return wsNode;
		}

		/// <summary>
		/// Inserts rather than appends. With an IButtonContainer parent holding two buttons, the
		/// node goes at index 2, right after the button nodes; otherwise it becomes the first
		/// child.
		/// </summary>
		static public IExpandDesignerTreeNode CreateProfileNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aParentNode, AlfaViewEntry anEntry)
		{
			IExpandDesignerTreeNode node = null;
			string name = anEntry.Name;
			if (anEntry.Name == "Attribute Section")
				name = Tr.Translate("Attribute Section");

			if (aParentNode.Tag is IButtonContainer)
			{
				node = designer.InsertSubNode(aParentNode, (aParentNode.Tag as IButtonContainer).Buttons.Count, name, name, anEntry, "");
			}
			else
			{
				node = designer.InsertSubNode(aParentNode, 0, name, name, anEntry, "");
			}

			// Null is passed as the selection, so no profile child is selected when the node is
			// first built.
			RescanProfileNode(designer, node, null);

			return node;
		}

		public static void RescanProfileNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aParentNode, object aSelObj)
		{
			// The node's tag must be a TorlafenViewEntry. The subnodes are cleared before the
			// null-profile check, so a missing profile leaves the node empty rather than stale.
			ObjectProfileDef aDef = (aParentNode.Tag as AlfaViewEntry).Profile;

			aParentNode.SubNodes.Clear();

			if (aDef == null) return;

			for (int i = 0; i < aDef.Entries.Count; i++)
			{
				ProfileEntryDef entryDef = aDef.Entries[i];
				// Entries that are neither groups nor properties are skipped.
				if (entryDef is ProfileGroupDef) CreateProfileGroupNode(designer, aParentNode, (ProfileGroupDef)entryDef, aSelObj);
				else if (entryDef is ProfilePropertyDef) CreateProfilePropertyNode(designer, aParentNode, (ProfilePropertyDef)entryDef, aSelObj);
			}
		}

		public static void CreateProfileGroupNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aParentNode, ProfileGroupDef aDef, object aSelObj)
		{

			IExpandDesignerTreeNode groupNode = designer.CreateSubNode(aParentNode, aDef.Name, aDef.Name, aDef, "Presentation");

			RescanProfileGroupNode(designer, groupNode, aDef, aSelObj);


		}

		/// <summary>
		/// Clears the group's children first, so calling this repeatedly does not duplicate
		/// properties.
		/// </summary>
		public static void RescanProfileGroupNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aNode, ProfileGroupDef aDef,
			object aSelObj)
		{
			aNode.SubNodes.Clear();

			ProfileGroupDef groupDef = aDef;

			// Every group entry is cast straight to ProfilePropertyDef, so a group must hold only
			// property entries; any other type throws InvalidCastException.
			for (int i = 0; i < groupDef.Entries.Count; i++)
			{
				ProfileEntryDef entryDef = groupDef.Entries[i];
				CreateProfilePropertyNode(designer, aNode, (ProfilePropertyDef)entryDef, aSelObj);
			}

			if (aSelObj == aDef)
			{
				designer.SelectNode(aNode);
			}
		}

		/// <summary>
		/// Properties are leaf nodes with the "MenuItem" picture.
		/// </summary>
		public static void CreateProfilePropertyNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aParentNode, ProfilePropertyDef aDef, object aSelObj)
		{

			IExpandDesignerTreeNode propNode = designer.CreateSubNode(aParentNode, aDef.Name, aDef.Name, aDef, "MenuItem");

			if (aSelObj == aDef)
			{
				designer.SelectNode(propNode);
			}
		}

		public static IExpandDesignerTreeNode CreateObjectCockpitNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aParentNode, AlfaObjectCockpitDef aDef, object aSelObj)
		{
			IExpandDesignerTreeNode cockpitNode = designer.CreateSubNode(aParentNode, aDef.Name, aDef.Name, aDef, "");

			RescanObjectCockpitNode(designer, cockpitNode, aSelObj);

			return cockpitNode;
		}

		/// <summary>
		/// The cockpit definition is read back from the node's tag, and the node's children are
		/// rebuilt from its secondary views.
		/// </summary>
		public static void RescanObjectCockpitNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aNode, object aSelObj)
		{



			AlfaObjectCockpitDef def = aNode.Tag as AlfaObjectCockpitDef;

			aNode.Text = def.Name;

			aNode.SubNodes.Clear();

			if (def.ViewDef != null)
			{
				for (int i = 0; i < def.ViewDef.SecondaryViews.Count; i++)
				{
					CreateSecondaryViewNode(designer, aNode, def.ViewDef.SecondaryViews[i], aSelObj);
				}
			}
			// The cockpit is expanded whenever a secondary view is the selection, or the designer
			// is in expand mode.
			if (aSelObj is SecondaryViewDef || designer.IsExpand)
			{
				aNode.Expand();
			}

			// Scans the rebuilt children and selects the first whose tag equals the selection.
			for (int i = 0; i < aNode.SubNodes.Count; i++)
			{
				IExpandDesignerTreeNode view = aNode.SubNodes[i];
				if (view.Tag == aSelObj)
				{
					designer.SelectNode(view);
					break;
				}
			}

			// As with content areas, a TechInfo warning replaces the normal picture.
			if (def.TechInfo.Warning)
			{
				aNode.Picture = "Warning";
			}
			else
			{
				aNode.Picture = "ObjectCockpit";
			}
			if (aSelObj == def)
			{
				designer.SelectNode(aNode);
			}
		}

		/// <summary>
		/// Adds one leaf per rule, tagged with the rule and shown with the "VisibilityRule"
		/// picture.
		/// </summary>
		public static void CreateVisibilityRuleNodes(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aParentNode, AlfaVisibilityRuleArray rules)
		{
			for (int j = 0; j < rules.Count; j++)
			{
				AlfaVisibilityRule rule = rules[j];

				IExpandDesignerTreeNode visRuleNode = designer.CreateSubNode(aParentNode, rule.Name, rule.Name, rule, "VisibilityRule");
			}
		}

		/// <summary>
		/// Adds a leaf node tagged with the secondary view definition and selects it when it
		/// matches aSelObj.
		/// </summary>
		public static void CreateSecondaryViewNode(this IPresentationModelDesigner designer, IExpandDesignerTreeNode aParentNode, SecondaryViewDef aDef, object aSelObj)
		{
			IExpandDesignerTreeNode node = designer.CreateSubNode(aParentNode, aDef.Name, aDef.Name, aDef, "SecondaryView");

			if (aSelObj == aDef)
			{
				designer.SelectNode(node);
			}
		}

	}
}
