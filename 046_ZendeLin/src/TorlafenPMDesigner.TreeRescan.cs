/*
 * Builds and refreshes branches of the designer's explorer tree from ms.ViewManager: monitor
 * templates, text templates, edit views, custom editors, class settings, view schemes, widgets and
 * conditions. It also handles two condition commands: creating a condition and setting states to
 * Active. Each Create method adds one node tagged with its definition object, or with a marker
 * string for group nodes, and most of them select the new node when that object is the passed
 * selection, so a rebuild can restore the user's place. Rescan methods clear a branch and rebuild
 * it. RemoveNodes and RescanNodeNames walk the tree recursively to drop or relabel the nodes that
 * hold a given definition. In the grouped branches, group nodes come first and ungrouped items
 * follow directly under the branch root.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin.ExpandWeb_Old;
using AlfaCore.Design;
using System.Collections.Generic;

namespace ZendeLin
{
	public partial class AlfaPMDesigner : ExpandDesignerBase_OLD
	{
		#region Monitor

		/// <summary>
		/// Adds to monitorRoot without clearing it first, scanning the whole monitor list once per
		/// group name. Example: groups [A, B] with monitors m1 in A, m2 with an empty Group and m3
		/// in B give A→m1, then B→m3, then m2 directly under the root.
		/// </summary>
		private void CreateMonitorsTree(object aSelObj)
		{
			monitorRoot.Text = Tr.Translate("Monitor Templates");
			AlfaViewManager viewManager = ms.ViewManager;
			AlfaStrArray list = viewManager.GetMonitorGroups();

			for (int i = 0; i < list.Count; i++)
			{
				// Group nodes carry the marker string "MonitorGroup" as Tag instead of a
				// definition, which tells them apart from monitor nodes, whose Tag is the monitor
				// itself.
				AlfaExplNode node = monitorRoot.CreateNode(list[i]) as AlfaExplNode;
				node.Tag = "MonitorGroup";
				node.Picture = GROUP;
				node.HasMenu = true;

				for (int j = 0; j < viewManager.Monitors.Count; j++)
				{
					AlfaStateMonitorDef def = viewManager.Monitors[j];
					if (def.Group != list[i])
						continue;

					CreateMonitorNode(node, def, aSelObj);
				}
			}

			// Monitors with an empty Group are added straight under the root after all group
			// nodes, so they are listed below the groups.
			for (int i = 0; i < viewManager.Monitors.Count; i++)
			{
				AlfaStateMonitorDef def = viewManager.Monitors[i];
				if (def.Group != "")
					continue;

				CreateMonitorNode(monitorRoot, def, aSelObj);
			}
		}

		private void CreateMonitorNode(AlfaExplNode aParentNode, AlfaStateMonitorDef aDef, object aSelObj)
		{
			// In design light mode only Visible monitors get a node, and skipping a monitor also
			// skips all its items, because they are created beneath it.
			if (IsDesignLightMode && aDef.Visibility != Visibility.Visible)
				return;

			AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
			node.Tag = aDef;
			node.Text = aDef.Name;
			node.Picture = "StateMonitor";
			node.HasMenu = true;

			// Compares references with the selection object; on a match the new node is selected,
			// which is how a rebuild keeps the previous selection.
			if (aDef == aSelObj)
				SelectNode(node);

			for (int i = 0; i < aDef.Items.Count; i++)
				CreateMonitorItemNode(node, aDef.Items[i], aSelObj);
		}

		/// <summary>
		/// Item nodes are not filtered by visibility, unlike the monitors that contain them.
		/// </summary>
		private void CreateMonitorItemNode(AlfaExplNode aParentNode, AlfaStateMonitorItemDef aDef, object aSelObj)
		{
			AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
			node.Tag = aDef;
			node.Text = aDef.Name;
			node.Picture = "Presentation";
			node.HasMenu = true;

			if (aDef == aSelObj)
				SelectNode(node);
		}

		/// <summary>
		/// Rebuilds the child item nodes after a monitor has been edited. The node's Tag must be a
		/// TorlafenStateMonitorDef or the cast throws. It passes no selection, so no item gets
		/// reselected.
		/// </summary>
		private void RescanMonitorNode(AlfaExplNode aNode)
		{
			AlfaStateMonitorDef def = (AlfaStateMonitorDef)aNode.Tag;
			aNode.Text = def.Name;
			aNode.ClearNodes();

			for (int i = 0; i < def.Items.Count; i++)
				CreateMonitorItemNode(aNode, def.Items[i], null);

			// Expanding the node after the rebuild keeps the freshly created items visible.
			aNode.IsExpanded = true;
		}

		#endregion

		#region TextTemplates

		/// <summary>
		/// Same layout as the monitor tree: marker-tagged group nodes first, then templates with an
		/// empty Group under textTemplateRoot, which is not cleared here.
		/// </summary>
		private void CreateTextTemplateTree(object aSelObj)
		{
			textTemplateRoot.Text = Tr.Translate("Text Templates");
			AlfaViewManager viewManager = ms.ViewManager;
			AlfaStrArray list = viewManager.GetTextTemplatesGroups();

			for (int i = 0; i < list.Count; i++)
			{
				AlfaExplNode node = textTemplateRoot.CreateNode(list[i]) as AlfaExplNode;
				node.Tag = "TextTemplateGroup";
				node.Picture = GROUP;
				node.HasMenu = true;

				for (int j = 0; j < viewManager.TextTemplates.Count; j++)
				{
					AlfaTextTemplate def = viewManager.TextTemplates[j];
					if (def.Group != list[i])
						continue;

					CreateTextTemplateNode(node, def, aSelObj);
				}
			}

			for (int i = 0; i < viewManager.TextTemplates.Count; i++)
			{
				AlfaTextTemplate def = viewManager.TextTemplates[i];
				if (def.Group != "")
					continue;

				CreateTextTemplateNode(textTemplateRoot, def, aSelObj);
			}
		}

		private void CreateTextTemplateNode(AlfaExplNode aParentNode, AlfaTextTemplate aDef, object aSelObj)
		{
			if (IsDesignLightMode && aDef.Visibility != Visibility.Visible)
				return;

			AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
			node.Tag = aDef;
			node.Text = aDef.Name;
			node.HasMenu = true;
			// The picture name is built from the Accessibility enum's name. For example, a value
			// named Public gives "TextTemplatePublic".
			node.Picture = "TextTemplate" + aDef.Accessibility.ToString();

			if (aDef == aSelObj)
				SelectNode(node);

			// Locale text nodes are created before query nodes, so they always come first under
			// the template. Query nodes get a null selection, so this call never selects one.
			for (int i = 0; i < aDef.LocaleTexts.Count; i++)
			{
				AlfaLocaleTextTemplate textDef = aDef.LocaleTexts[i];
				CreateLocaleTextNode(node, textDef, aSelObj);
			}

			for (int i = 0; i < aDef.Queries.Count; i++)
			{
				AlfaTextTemplateQuery queryDef = aDef.Queries[i];
				CreateTextTemplateQueryNode(node, queryDef, null);
			}
		}

		/// <summary>
		/// The Tag must be a text template or the cast throws. Children are rebuilt with no
		/// selection, and unlike RescanMonitorNode the expansion state is left as it is.
		/// </summary>
		private void RescanTextTemplateNode(AlfaExplNode aNode)
		{
			AlfaTextTemplate def = (AlfaTextTemplate)aNode.Tag;
			aNode.Text = def.Name;
			aNode.ClearNodes();

			for (int i = 0; i < def.LocaleTexts.Count; i++)
			{
				AlfaLocaleTextTemplate textDef = def.LocaleTexts[i];
				CreateLocaleTextNode(aNode, textDef, null);
			}

			for (int i = 0; i < def.Queries.Count; i++)
			{
				AlfaTextTemplateQuery queryDef = def.Queries[i];
				CreateTextTemplateQueryNode(aNode, queryDef, null);
			}
		}

		/// <summary>
		/// The node label comes from DisplayName rather than Name. In light mode, non-Visible
		/// locale texts are left out.
		/// </summary>
		private void CreateLocaleTextNode(AlfaExplNode aParentNode, AlfaLocaleTextTemplate aTextDef, object aSelObj)
		{
			if (IsDesignLightMode && aTextDef.Visibility != Visibility.Visible)
				return;

			AlfaExplNode node = aParentNode.CreateNode(aTextDef.DisplayName) as AlfaExplNode;
			node.Tag = aTextDef;
			node.Picture = "TextTemplateLocale";
			node.HasMenu = true;

			if (aTextDef == aSelObj)
				SelectNode(node);
		}

		private void CreateTextTemplateQueryNode(AlfaExplNode aParentNode, AlfaTextTemplateQuery aDef, object aSelObj)
		{
			AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
			node.Tag = aDef;
			node.Picture = "SqlQuery";
			node.HasMenu = true;

			if (aDef == aSelObj)
				SelectNode(node);
		}
		#endregion

		/// <summary>
		/// Matching uses Equals, so an equal but distinct instance also counts. A matching node is
		/// removed together with its subtree and is not searched further, but the walk goes on
		/// through its siblings, so every match in the tree is removed.
		/// </summary>
		private void RemoveNodes(AlfaExplNode aNode, AlfaViewEntry anEntry)
		{
			if (aNode == null)
				return;

			if (aNode.Tag is AlfaViewEntry && aNode.Tag.Equals(anEntry))
			{
				aNode.Remove();
				return;
			}

			if (aNode.HasSubNodes == false)
				return;

			// Children are walked from the last to the first, so removing a child does not shift
			// the siblings that are still to be visited.
			for (int i = aNode.Nodes.Count - 1; i >= 0; i--)
				RemoveNodes(aNode.Nodes[i], anEntry);
		}

		/// <summary>
		/// Walks the whole subtree depth-first and updates each node whose Tag is the same
		/// reference as anObj. Each kind of definition has its own relabel rule. Nodes with a null
		/// Tag are not relabeled but are still descended into.
		/// </summary>
		private void RescanNodeNames(AlfaExplNode aNode, object anObj)
		{
			if (aNode.Tag != null)
			{
				AlfaExplNode extNode = aNode.Parent as AlfaExplNode;

				if (anObj is AlfaAppDef)
				{
					if (anObj == aNode.Tag && aNode.Text != ((AlfaAppDef)aNode.Tag).Name)
					{
						// Removing and re-adding the node moves it to the end of its parent's
						// children. This happens only when the label differs from the current
						// Name.
						aNode.Remove();
						aNode.Text = ((AlfaAppDef)aNode.Tag).Name;
						extNode.Nodes.Add(aNode);
					}
				}

				if (anObj is AlfaExplorerDef)
				{
					if (anObj == aNode.Tag && aNode.Text != ((AlfaExplorerDef)aNode.Tag).Name)
					{
						aNode.Remove();
						aNode.Text = ((AlfaExplorerDef)aNode.Tag).Name;
						extNode.Nodes.Add(aNode);
						// The parent's Tag must be a TorlafenAppDef. Its explorer list is rebuilt
						// from the sibling labels in their current tree order, and that order
						// includes the renamed node now being last.
						AlfaAppDef appDef = (AlfaAppDef)extNode.Tag;
						appDef.Explorers.Clear();

						for (int i = 0; i < extNode.Nodes.Count; i++)
							appDef.Explorers.Adjoin(extNode.Nodes[i].Text);
					}
				}

				if (anObj is AlfaExplNodeDef)
				{
					if (anObj == aNode.Tag)
					{
						AlfaExplNodeDef nodeDef = (AlfaExplNodeDef)anObj;
						// Example: ClassName "Order" with Type "Sales" gives the label
						// "Order/Sales"; an empty Type gives just "Order".
						string text = nodeDef.ClassName;

						if (nodeDef.Type != "")
							text += "/" + nodeDef.Type;

						aNode.Text = text;
					}
				}

				if (anObj is AlfaWorkSpaceDef)
				{
					if (anObj == aNode.Tag)
					{
						AlfaWorkSpaceDef wsDef = (AlfaWorkSpaceDef)aNode.Tag;

						if (extNode.Tag is AlfaExplNodeDef)
						{
							AlfaExplNodeDef extNodeDef = (AlfaExplNodeDef)extNode.Tag;

							// The entry is looked up under the node's old label, so this must run
							// before aNode.Text is changed. Relabeling first would make IndexOf
							// search for the new name. If the parent's Tag is not a node
							// definition, the label is not changed at all.
							int index = extNodeDef.Entries.IndexOf(AlfaViewEntry.Types.Workspace, aNode.Text);
							if (index >= 0)
								extNodeDef.Entries[index].Name = wsDef.Name;

							aNode.Text = wsDef.Name;
						}
					}
				}

				if (anObj is AlfaViewDef)
				{
					if (anObj == aNode.Tag)
						aNode.Text = ((AlfaViewDef)aNode.Tag).Name;
				}

				if (anObj is AlfaViewScheme)
				{
					if (anObj == aNode.Tag)
						aNode.Text = ((AlfaViewScheme)aNode.Tag).Name;
				}

			}

			if (aNode.HasSubNodes == false)
				return;

			// Recursion continues after a match, so duplicates tagged with the same object deeper
			// down are also relabeled.
			for (int i = 0; i < aNode.Nodes.Count; i++)
				RescanNodeNames(aNode.Nodes[i], anObj);
		}

		#region EditViews

		/// <summary>
		/// Sorts EditViews in place and collects the distinct group names, in sorted order, of
		/// views that are shown. Example: groups [B, A, B, ""] give [A, B]. Here light mode skips
		/// only Hidden views, whereas the Create methods above skip anything that is not Visible.
		/// </summary>
		public void RescanEditViews(object anObj)
		{
			if (editViewRoot == null)
				return;

			// Clearing first makes the rebuild repeatable without duplicating nodes.
			editViewRoot.ClearNodes();

			AlfaViewManager viewManager = ms.ViewManager;
			viewManager.EditViews.Sort();
			AlfaStrArray groups = new AlfaStrArray();

			for (int i = 0; i < viewManager.EditViews.Count; i++)
			{
				AlfaViewDef def = viewManager.EditViews[i];
				if (IsDesignLightMode && def.Visibility == Visibility.Hidden)
					continue;

				if (def.Group != "")
					groups.Add(def.Group);
			}

			groups.RemoveDuplications();
			groups.Sort();

			for (int i = 0; i < groups.Count; i++)
			{
				AlfaExplNode node = editViewRoot.CreateNode(groups[i]) as AlfaExplNode;
				node.Tag = "GROUP";
				node.HasMenu = true;

				for (int j = 0; j < viewManager.EditViews.Count; j++)
				{
					AlfaViewDef def = viewManager.EditViews[j];
					if (def.Group != groups[i])
						continue;

					if (IsDesignLightMode && def.Visibility == Visibility.Hidden)
						continue;

					CreateEditViewNode(node, def, anObj);
				}
			}

			for (int i = 0; i < viewManager.EditViews.Count; i++)
			{
				AlfaViewDef def = viewManager.EditViews[i];
				if (def.Group != "")
					continue;

				if (IsDesignLightMode && def.Visibility == Visibility.Hidden)
					continue;

				CreateEditViewNode(editViewRoot, def, anObj);
			}

			editViewRoot.IsExpanded = true;
			// Falls back to selecting the branch root only when SelectedNode is still null after
			// the rebuild.
			if (SelectedNode == null)
				SelectNode(editViewRoot);
		}
		#endregion

		#region CustomEditorsEditors

		/// <summary>
		/// A single pass over the sorted CustomEditors fills a map from group name to its views,
		/// keeping the sorted order within each group. A group is added to groups only when first
		/// seen, so no duplicate removal is needed. Unlike edit views, there is no light-mode
		/// filter.
		/// </summary>
		public void RescanCustomEditors(object anObj)
		{
			if (customEditorRoot == null)
				return;

			AlfaViewManager viewManager = ms.ViewManager;

			customEditorRoot.ClearNodes();

			viewManager.CustomEditors.Sort();
			AlfaStrArray groups = new AlfaStrArray();
			Dictionary<string, List<AlfaViewDef>> groupedViews = new Dictionary<string, List<AlfaViewDef>>();

			for (int i = 0; i < viewManager.CustomEditors.Count; i++)
			{
				var def = viewManager.CustomEditors[i];
				if (!groupedViews.TryGetValue(def.Group, out var vdList))
				{
					vdList = new List<AlfaViewDef>();
					groupedViews.Add(def.Group, vdList);
					
					if (def.Group != string.Empty)
						groups.Add(def.Group);
				}

				vdList.Add(def);
			}

			groups.Sort();

			for (int i = 0; i < groups.Count; i++)
			{
				if (!groupedViews.TryGetValue(groups[i], out var viewDefs))
					continue;

				AlfaExplNode node = customEditorRoot.CreateNode(groups[i]) as AlfaExplNode;
				// Custom editor group nodes get the marker "CE_GROUP" and, unlike the other group
				// nodes, HasMenu is not set.
				node.Tag = "CE_GROUP";

				foreach (var viewDef in viewDefs)
				{
					CreateEditViewNode(node, viewDef, anObj);
				}
			}

			// Views with an empty Group are added under the root last, after every group node.
			if (groupedViews.ContainsKey(string.Empty))
				foreach (var viewDef in groupedViews[string.Empty])
					CreateEditViewNode(customEditorRoot, viewDef, anObj);

			customEditorRoot.IsExpanded = true;
			if (SelectedNode == null)
				SelectNode(customEditorRoot);
		}

		#endregion

		#region ClassSettings

		/// <summary>
		/// Merges the class names from ms with the classes that already have settings, sorts them,
		/// and creates one node per name that has at least one settings entry. Names whose class is
		/// missing, or whose type is not one of its stereotypes, get a "Warning" picture.
		/// </summary>
		public void RescanClassSettings(object anObj)
		{
			if (classSettingsRoot == null)
				return;

			classSettingsRoot.ClearNodes();

			AlfaViewManager viewManager = ms.ViewManager;
			AlfaStrArray names;

			// Outside design mode GetAllClassNames is called with an extra true argument.
			if (IsDesignMode)
				names = ms.GetAllClassNames(true);
			else
				names = ms.GetAllClassNames(true,true);

			AlfaStrArray cssClasses = viewManager.ClassSettingsArray.GetAllClasses();
			names.Adjoin(cssClasses);
			names.Sort();

			for (int i = 0; i < names.Count; i++)
			{
				// typeName is reset to "" on each iteration, so a type parsed for one name cannot
				// carry over to the next one through the ref parameter.
				string typeName = "";
				string className = AlfaClass.ParseClassName(names[i], ref typeName);
				bool validType = true;

				AlfaClass aclass = ms.FindClassByName(className);

				if (aclass == null)
				{
					validType = false;
				}
				else if (!String.IsNullOrWhiteSpace(typeName) && aclass.Stereotypes.Find(typeName) == null)
				{
					validType = false;
				}

				AlfaClassSettingsArray csList = new AlfaClassSettingsArray();
				viewManager.ClassSettingsArray.FindByClass(className, typeName, csList);

				if (csList.Count == 0)
					continue;

				// Example: class "Order" with type "Sales" gives the label "Order:Sales" and the
				// Tag "ClassSettings_Order:Sales".
				string displayName=className;
				if(typeName!="")
					displayName+=":"+typeName;

				AlfaExplNode node = classSettingsRoot.CreateNode(displayName) as AlfaExplNode;
				node.Tag = "ClassSettings_" + displayName;
				node.HasMenu = true;

				if (validType)
					node.Picture = GROUP;
				else
					node.Picture = "Warning";

				for (int j = 0; j < csList.Count; j++)
				{
					AlfaClassSettings cs = csList[j];
					AlfaExplNode subNode = CreateClassSettingsNode(node, cs, anObj);

					// Settings nodes under an invalid class or type get the warning picture as
					// well.
					if (validType==false)
						subNode.Picture = "Warning";
				}

			}
		}
		#endregion

		/// <summary>
		/// Rebuilds the view scheme branch in ViewSchemes list order, with no sorting, grouping or
		/// visibility filter.
		/// </summary>
		private void RescanViewScheme(object aSelNode)
		{
			viewSchemeRoot.ClearNodes();
			AlfaViewManager viewManager = ms.ViewManager;

			for (int i = 0; i < viewManager.ViewSchemes.Count; i++)
			{
				AlfaViewScheme viewScheme = viewManager.ViewSchemes[i];
				CreateViewSchemeNode(viewSchemeRoot, viewScheme, aSelNode);
			}
		}
		
		private void RescanWidgets(object aSelNode)
		{
			widgetRoot.ClearNodes();
			// Widgets are cast to TorlafenViewDef, so an element of any other type throws
			// InvalidCastException. The Equals check lets a different but equal instance be
			// selected.
			foreach (var widget in ms.ViewManager.Widgets.Cast<AlfaViewDef>())
			{
				var node = widgetRoot.CreateNode(widget.Name) as AlfaExplNode;
				node.Tag = widget;
				node.Picture = "Widget.png";
				node.HasMenu = true;
				if (widget.Equals(aSelNode))
					SelectNode(node);
			}
		}

		#region Conditions

		/// <summary>
		/// Clears the condition branch, sorts Conditions in place and adds the conditions group by
		/// group. The groups come from GetAllGroups(IsDesignMode), and ungrouped conditions are
		/// added last. CreateConditionNode finds or creates each group node, so group nodes appear
		/// in the order of groups.
		/// </summary>
		public void RescanConditions(object aSelObj)
		{
			if (conditionRoot.Nodes != null)
			{
				conditionRoot.Nodes.Clear();
			}

			ms.ViewManager.Conditions.Sort();
			AlfaStrArray groups = ms.ViewManager.Conditions.GetAllGroups(IsDesignMode);

			for (int i = 0; i < groups.Count; i++)
			{
				for (int j = 0; j < ms.ViewManager.Conditions.Count; j++)
				{
					AlfaConditionDef aFuncDef = ms.ViewManager.Conditions[j];
					if (aFuncDef.Group == groups[i])
						CreateConditionNode(aFuncDef, aSelObj);
				}

			}
			for (int i = 0; i < ms.ViewManager.Conditions.Count; i++)
			{
				AlfaConditionDef aFuncDef = ms.ViewManager.Conditions[i];
				if (aFuncDef.Group == "")
					CreateConditionNode(aFuncDef, aSelObj);
			}
		}

		public void CreateConditionNode(AlfaConditionDef anObj, object aSelObj)
		{
			if (IsDesignLightMode && anObj.Visibility != Visibility.Visible)
				return;

			AlfaExplNode parentNode = null;

			// Looks for an existing group node among the root's children. Example: the first
			// condition in group "X" creates node X, and the second one finds and reuses it.
			if (anObj.Group != "")
			{
				if (conditionRoot.Nodes != null)
				{
					for (int i = 0; i < conditionRoot.Nodes.Count; i++)
					{
						// The literal is on the left, so a null Tag yields false instead of
						// throwing.
						if ("ConditionGroup".Equals (conditionRoot.Nodes[i].Tag) && 
							anObj.Group.Equals(conditionRoot.Nodes[i].Text))
						{
							parentNode = conditionRoot.Nodes[i];
							break;
						}
					}
				}

				if (parentNode == null)
				{
					parentNode = conditionRoot.CreateNode(anObj.Group) as AlfaExplNode;
					parentNode.HasMenu = true;
					parentNode.Tag = "ConditionGroup";
					parentNode.Picture = GROUP;
				}
			}
			else
			{
				parentNode = conditionRoot;
			}
			AlfaExplNode node = parentNode.CreateNode(anObj.Name) as AlfaExplNode;
			node.Tag = anObj;
			SetNodeImage(node);
			node.HasMenu = true;
		}

		/// <summary>
		/// Only nodes whose Tag is an exec object get a picture. ".png" is appended unless the name
		/// already ends in "gif" or ".png". Example: "Cond" becomes "Cond.png", and "x.gif" stays
		/// unchanged.
		/// </summary>
		private void SetNodeImage(AlfaExplNode aNode)
		{
			AlfaExecObjectDef execObject = aNode.Tag as AlfaExecObjectDef;
			if (execObject != null)
			{
				aNode.Picture = ExpandUtils.GetObjectExplNodePicture(execObject);
				if (!aNode.Picture.EndsWith("gif") && !aNode.Picture.EndsWith(".png"))
					aNode.Picture += ".png";
			}
		}

		/// <summary>
		/// Refreshes the pictures of the children of aRoot and of the conditions inside its group
		/// nodes.
		/// </summary>
		private void SetConditionNodeImages(AlfaExplNode aRoot)
		{
			// Reaches only two levels: the root's children and their direct children.
			for (int i = 0; i < aRoot.Nodes.Count; i++)
			{
				SetNodeImage(aRoot.Nodes[i]);
				if (aRoot.Nodes[i].HasSubNodes)
					for (int j = 0; j < aRoot.Nodes[i].Nodes.Count; j++)
						SetNodeImage(aRoot.Nodes[i].Nodes[j]);
			}
		}
		#endregion

		#region Commands handling

		#region CreateObject

		/// <summary>
		/// Clears the state first and does nothing without a selection. Any exception is recorded
		/// in state instead of propagating.
		/// </summary>
		private void CmNewCondition(PresentationEvent ec)
		{
			state.Clear();

			if (SelectedNode == null)
				return;

			try
			{
				AlfaViewManager viewManager = ModelSource.ViewManager;
				AlfaExplNode selNode = SelectedNode;

				AlfaConditionDef newObj = new AlfaConditionDef();
				// GetUniqueName is given "Condition" as the base for the new condition's name.
				newObj.Name = viewManager.Conditions.GetUniqueName("Condition");

				if (IsDesignLightMode)
					newObj.Accessibility = AlfaAccessibility.Public;

				newObj.TechInfo.ChangeTechInfoAsCreated(false);

				// "as string" yields null for a non-string Tag. So only a selected condition group
				// puts the new condition in a group; selecting a condition inside a group leaves
				// the new one ungrouped.
				if (selNode.Tag as string == "ConditionGroup")
				{
					newObj.Group = selNode.Text;
				}

				// The list is sorted before RescanConditions, which builds the branch in list
				// order and receives the new condition as its argument.
				viewManager.Conditions.Add(newObj);
				viewManager.Conditions.Sort();

				RescanConditions(newObj);

				SetChanges(newObj);
				state.TreeChanged = true;
				PrepareTreeUpdate(conditionRoot, newObj);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}
		#endregion

		#region Debug
		/// <summary>
		/// If the selected node holds an exec object, that object alone is set to Active and saved.
		/// If the condition root is selected, every condition is activated except private ones in
		/// light mode, with a single save. The follow-up calls after the branches run in either
		/// case, and also when neither applies. With no selection, the Tag access throws and the
		/// error goes into state.
		/// </summary>
		private void CmSetStateToActive(PresentationEvent ev)
		{
			state.Clear();

			try
			{
				AlfaExecObjectDef obj = SelectedNode.Tag as AlfaExecObjectDef;
				if (obj != null)
				{
					obj.State = DefStates.Active;
					// Changed is set before SaveIntoDatabase is called on the view manager.
					obj.Changed = true;
					ms.ViewManager.SaveIntoDatabase();
					SetNodeImage(SelectedNode);
				}
				else if (SelectedNode == conditionRoot)
				{
					for (int i = 0; i < ms.ViewManager.Conditions.Count; i++)
					{
						if (ms.ViewManager.Conditions[i].IsPrivate() && IsDesignLightMode)
							continue;
						ms.ViewManager.Conditions[i].State = DefStates.Active;
						ms.ViewManager.Conditions[i].Changed = true;
					}
					ms.ViewManager.SaveIntoDatabase();
					// The direct children and the conditions inside group nodes get their images
					// refreshed.
					SetConditionNodeImages(SelectedNode);
				}

				// Refreshes the property grid and change tracking for the selected node, then
				// queues a tree update for it.
				SetPropertyGridObject(SelectedNode);
				AlfaMMChangesTracker.SaveMMChangesTracking();
				PrepareTreeUpdate(SelectedNode, SelectedNode);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}
		#endregion
		#endregion
	}
}
