/*
 * Handles the notification raised after a property of the node selected in the designer tree has
 * been edited. It keeps the tree text, the owning definitions and the tree layout in step with the
 * edit. One long type-test chain picks a branch from the node's Tag or from the edited object.
 * Each branch names the definition that owns the edit through SetChanges and may re-sort a manager
 * list or rescan part of the tree. It records in the shared state object whether the tree changed
 * and which node should be focused afterwards.
 */
using System;
using System.ComponentModel;
using QuanoLix;
using PrideRen;

using MibeNor;
using AlfaCore;
using ZendeLin.ExpandWeb_Old;

namespace ZendeLin
{
	public partial class AlfaPMDesigner : ExpandDesignerBase_OLD
	{
		#region Event handling
		/// <summary>
		/// Runs only for a selected AlfaExplNode whose Tag is not a string. Branches that climb
		/// Parent, Parent.Parent and similar cast the ancestors' tags without checks, so they
		/// assume the tree shape each branch expects.
		/// </summary>
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			// The shared state is reset on every call, so flags left from an earlier edit never
			// carry over. GridChanged is always raised, while TreeChanged is raised only by
			// branches that rebuild nodes.
			state.Clear();
			state.GridChanged = true;

            PrideRen.AlfaExplNode selnode = SelectedNode as PrideRen.AlfaExplNode;
            // String tags are compared with definition group names further down (the edit and
            // custom editor cases), so nodes tagged this way carry no definition to update.
            if (selnode == null || selnode.Tag is string) return;
			// State.Node starts as the edited node; many branches below point it at a root or
			// parent so that this node is focused after a rebuild.
			state.Node = selnode;

            AlfaViewManager ms = this.ms.ViewManager;
			// The object actually edited in the grid; the branches below test either this target
			// or the node's Tag, so both sources decide the branch.
			object target = e.Descriptor.BaseObject;
			if (target is IxviDexInfo)
				target = selnode.Tag; // get owner object

			// Any target exposing IDefAttributes is renamed from the node text before the
			// type-specific branch runs, so the branches below already see the new Name.
			IDefAttributes da = target as IDefAttributes;
			if (da != null)
			{
				// The node text, trimmed at its end, is the wanted name; RenameObject runs only
				// when it differs from the current Name.
				string name = selnode.Text.TrimEnd(" *");

				if (!da.Name.Equals(name))
					RenameObject(da, name);
			}

			if (target is IIxviDexInfo)
				(target as IIxviDexInfo).TechInfo.ChangeTechInfo();

			// Only the first matching test in this chain runs, so the order of the tests decides
			// which branch handles a tag that would match more than one.
			if (selnode.Tag is AlfaAppEnvDef)
			{
				SetChanges(selnode.Tag as AlfaObjectDef);
			}
			else if (selnode.Tag is AlfaAppDef)
			{
				// An application edit can change names shown elsewhere under applRoot, so the
				// names are refreshed there before the node is selected again and applRoot is set
				// as the focus node.
				RescanNodeNames(applRoot, selnode.Tag);
				SelectNode(selnode);
				SetChanges(selnode.Tag as AlfaObjectDef);
				state.TreeChanged = true;
				state.Node = applRoot;
				SelectedNode.EnsureVisible();
			}
			else if (selnode.Tag is AlfaExplorerDef)
			{
				AlfaExplorerDef def = selnode.Tag as AlfaExplorerDef;
				// An explorer node sits directly under its application node, so the parent's tag
				// is cast to AlfaAppDef without a check.
				AlfaAppDef app = (AlfaAppDef)selnode.Parent.Tag;

				// Names no longer found in the manager's explorers are dropped. The loop runs
				// backwards so RemoveAt does not shift unvisited entries: with 3 names, removing
				// index 1 leaves index 0 still to check.
				for (int i = app.Explorers.Count - 1; i >= 0; i--)
					if (ms.Explorers.FindByName(app.Explorers[i]) == null)
						app.Explorers.RemoveAt(i);

				// The edited explorer's name is added to the application if it is missing, and the
				// list is re-sorted. Only in that case is the application marked changed.
				if (app.Explorers.IndexOf(def.Name) == -1)
				{
					app.Explorers.Add(def.Name);
					app.Explorers.Sort();
					SetChanges(app);
				}
				AlfaExplNode parNode = selnode.Parent as AlfaExplNode;
				// RescanApplications rebuilds the parent's children, so the old node may be
				// replaced. The matching child is found again by comparing Tag with def by
				// reference.
				RescanApplications(parNode);
                for (int i = 0; i < parNode.Nodes.Count; i++)
					if (parNode.Nodes[i].Tag == def)
					{
						SelectNode(parNode.Nodes[i]);
						break;
					}
				SetChanges(def);
				state.TreeChanged = true;
				state.Node = parNode;
				if (SelectedNode != null)
				{
					SelectedNode.EnsureVisible();
				}
			}
			else if (selnode.Tag is AlfaExplNodeDef)
			{
				RescanNodeNames(applRoot, selnode.Tag);
				SelectNode(selnode);
				// A node definition is saved through the definition on its parent node, not
				// through itself.
				SetChanges(selnode.Parent.Tag as AlfaObjectDef);
				SelectedNode.EnsureVisible();
			}
			else if (target is AlfaWorkSpaceDef)
			{
				AlfaWorkSpaceDef definition = (AlfaWorkSpaceDef)target;
				
					// The node text, and the name of a view entry stored as the tag, follow the
					// workspace's new Name before the workspace subtree is rescanned.
					string newtext = definition.Name;

					selnode.Text = newtext;

					if (selnode.Tag is AlfaViewEntry)
						((AlfaViewEntry)selnode.Tag).Name = newtext;

				SetChanges(definition);
				RescanWorkSpaceNode(selnode, false);
				state.TreeChanged = true;
				state.Node = selnode;
				if (SelectedNode != null)
				{
					SelectedNode.EnsureVisible();
				}
			}
			else if (target is VisualizationItem)
			{
				VisualizationItem definition = (VisualizationItem)target;
				string curtext = selnode.Text;
				string newtext = definition.Name;
				// The text is written only when it really differs, so an unchanged name leaves the
				// node untouched.
				if (curtext != newtext)
					selnode.Text = newtext;

				// the group field has changed, so rebuild the tree
				if (e.Property.Name == GROUP)
				{
					// A GROUP edit can move the item to another group node, so the whole
					// visualization tree is rebuilt and its root becomes the focus node.
					CreateVisualizationItemsTree(definition);
					state.TreeChanged = true;
					state.Node = visualizationRoot;
				}

				SetChanges(definition);
			}
			else if (target is AlfaViewDef)
			{
				AlfaViewDef definition = (AlfaViewDef)target;

                PrideRen.AlfaExplNode selectorNode = FindParentNodeByType(selnode, typeof(AlfaSelectorDef));
				// A view nested under a selector belongs to that selector: only the selector is
				// marked changed, and the method returns before the node text or list order is
				// touched.
				if (selectorNode != null)
				{
					SetChanges(selectorNode.Tag as AlfaSelectorDef);
					return;
				}

				SetChanges(definition);

				string newtext = definition.Name;
				selnode.Text = newtext;

				switch (definition.Type)
				{
					case AlfaViewDef.Types.InstanceEditor:
						// In a non-root manager the focus moves up one level from the edited node,
						// and the selection moves up two levels. State.Node still holds selnode
						// here, so its parent and grandparent are used.
						if (!bIsRootManager)
						{
							state.TreeChanged = true;
							state.Node = (PrideRen.AlfaExplNode)state.Node.Parent;
							SelectedNode = (PrideRen.AlfaExplNode)state.Node.Parent;
                        }
						else
						{
							ms.EditViews.Sort();
							// A rescan is needed when the view sits directly under editViewRoot
							// but now has a group, or sits under a group node whose name differs
							// from the new Group. For example, Group changed from "A" to "B" under
							// node "A" triggers it; an unchanged group does not.
							if (selnode.Parent == editViewRoot && definition.Group != "")
								RescanEditViews(definition);
							else if (selnode.Parent.Tag is string && selnode.Parent.Tag.ToString() != definition.Group)
								RescanEditViews(definition);
							state.TreeChanged = true;
							state.Node = editViewRoot;
							if (SelectedNode != null)
							{
								SelectedNode.EnsureVisible();
							}
						}
						break;
					case AlfaViewDef.Types.CustomEditor:
						if (!bIsRootManager)
						{
							state.TreeChanged = true;
							state.Node = (PrideRen.AlfaExplNode)state.Node.Parent;
							SelectedNode = (PrideRen.AlfaExplNode)state.Node.Parent;
						}
						else
						{
							ms.CustomEditors.Sort();

							// This applies the same group-move test as for edit views, to custom
							// editors under customEditorRoot.
							if (selnode.Parent == customEditorRoot && definition.Group != "")
								RescanCustomEditors(definition);
							else if (selnode.Parent.Tag is string && selnode.Parent.Tag.ToString() != definition.Group)
								RescanCustomEditors(definition);
							
							state.TreeChanged = true;
							state.Node = customEditorRoot;
							if (SelectedNode != null)
							{
								SelectedNode.EnsureVisible();
							}
						}
						break;
					default:
						// Other view types only re-sort the manager's view list; the tree is not
						// rebuilt for them.
						ms.Views.Sort();
						break;
				}
			}
			else if (target is ObjectProfileDef)
			{
                PrideRen.AlfaExplNode objectNode = selnode.Parent as PrideRen.AlfaExplNode;
				// A profile hangs either straight under an object view or under a cockpit. In the
				// cockpit case the owning object view is the cockpit node's parent.
				if (objectNode.Tag is AlfaObjectViewDef)
				{
					AlfaObjectViewDef definition = (AlfaObjectViewDef)objectNode.Tag;

					SetChanges(definition);

					RescanProfileNode(selnode, definition);
					SelectNode(selnode);
					state.TreeChanged = true;
				}
				else if (objectNode.Tag is AlfaObjectCockpitDef)
				{
					AlfaObjectViewDef definition = (AlfaObjectViewDef)objectNode.Parent.Tag;

					SetChanges(definition);
					RescanProfileNode(objectNode, definition);
				}
			}
			else if (target is ProfileGroupDef)
			{
				selnode.Text = ((ProfileGroupDef)target).Caption;

                // A profile group is looked up two levels above its node. When that level is a
                // view entry node, one more level is climbed to reach the object view or cockpit.
                PrideRen.AlfaExplNode objectNode = selnode.Parent.Parent as PrideRen.AlfaExplNode;
				if (objectNode.Tag is AlfaViewEntry)
					objectNode = selnode.Parent.Parent.Parent as PrideRen.AlfaExplNode;

				if (objectNode.Tag is AlfaObjectViewDef)
				{
					AlfaObjectViewDef definition = (AlfaObjectViewDef)objectNode.Tag;

					SetChanges(definition);

					RescanProfileGroupNode(selnode, (ProfileGroupDef)target, target);
				}
				else if (objectNode.Tag is AlfaObjectCockpitDef)
				{
					AlfaObjectViewDef definition = (AlfaObjectViewDef)objectNode.Parent.Tag;

					SetChanges(definition);

					RescanProfileGroupNode(selnode, (ProfileGroupDef)target, target);
				}
			}
			else if (target is ProfilePropertyDef)
			{
				selnode.Text = ((ProfilePropertyDef)target).Caption;

                PrideRen.AlfaExplNode objectNode = selnode.Parent.Parent as PrideRen.AlfaExplNode;
				// A profile property can sit below a group or a view entry; in that case one more
				// level is climbed before the owner is tested.
				if (objectNode.Tag is ProfileGroupDef || objectNode.Tag is AlfaViewEntry)
					objectNode = objectNode.Parent as PrideRen.AlfaExplNode;

				if (objectNode.Tag is AlfaObjectViewDef)
				{
					AlfaObjectViewDef definition = (AlfaObjectViewDef)objectNode.Tag;

					SetChanges(definition);
				}
				else if (objectNode.Tag is AlfaObjectCockpitDef)
				{
					AlfaObjectViewDef definition = (AlfaObjectViewDef)objectNode.Parent.Tag;

					SetChanges(definition);
				}
			}
			else if (selnode.Tag is AlfaViewEntry)
			{
				AlfaViewEntry definition = (AlfaViewEntry)selnode.Tag;
                PrideRen.AlfaExplNode objectNode;

				// A view entry can belong to a workspace or a graphic view, which is marked
				// changed first. Its parent node's owner is then marked as well, by the tests that
				// follow.
				if (IsViewEntryWorkspace(selnode))
				{
					AlfaWorkSpaceDef ws = GetWorkspace(selnode);
					if (ws != null)
					{
						SetChanges(ws);
					}
				}
				else if (IsViewEntryGraphicView(selnode))
				{
					AlfaViewDef vw = GetGraphicView(selnode);
					if (vw != null)
					{
						SetChanges(vw);
					}
				}

				objectNode = selnode.Parent as PrideRen.AlfaExplNode;
				if (objectNode.Tag is AlfaObjectViewDef)
				{
					AlfaObjectViewDef definition2 = (AlfaObjectViewDef)objectNode.Tag;

					SetChanges(definition2);
				}
				else if (objectNode.Tag is AlfaObjectCockpitDef)
				{
					AlfaObjectViewDef definition2 = (AlfaObjectViewDef)objectNode.Parent.Tag;

					SetChanges(definition2);
				}
				else if (objectNode.Tag is AlfaExplNodeDef)
				{
					SetChanges(objectNode.Parent.Tag as AlfaObjectDef);
				}
				else if(IsViewEntryWorkspace(objectNode))
				{
					AlfaWorkSpaceDef ws = GetWorkspace(objectNode);
					SetChanges(ws);
				}
				else if (definition.IsWorkspace)
				{
					AlfaWorkSpaceDef ws = GetWorkspace(selnode);
					SetChanges(ws);
				}
			}
			else if (selnode.Tag is AlfaVisibilityRule)
			{
				AlfaVisibilityRule definition = (AlfaVisibilityRule)selnode.Tag;
				// A visibility rule is stored in the view on its parent node, so that view is
				// marked changed before the rule's node text is updated.
				AlfaViewDef viewDef = (AlfaViewDef)selnode.Parent.Tag;

				SetChanges(viewDef);

				selnode.Text = definition.Name;
			}
			else if (selnode.Tag is AlfaClassPropSettings)
			{
				AlfaClassPropSettings definition = selnode.Tag as AlfaClassPropSettings;
				// Class property settings sit two levels below their class settings node, which is
				// both the owner marked changed and the subtree that is rebuilt.
				AlfaClassSettings owner = selnode.Parent.Parent.Tag as AlfaClassSettings;

				SetChanges(owner);

				BuildClassSettingsPropsNode((PrideRen.AlfaExplNode)selnode.Parent.Parent, definition);
				// After the rebuild the selected node carries the refreshed caption, which is
				// copied back to the edited node.
				if (selnode != null && SelectedNode != null)
					selnode.Text = SelectedNode.Text;
			}
			else if (selnode.Tag is AlfaClassSettings)
			{
				AlfaClassSettings definition = (AlfaClassSettings)selnode.Tag;
				selnode.Text = definition.Name;

				SetChanges(selnode.Tag as AlfaObjectDef);

				// The grid descriptor is captured before the rescan because the rescan can leave a
				// new descriptor in the grid, read again afterwards.
				AlfaObjDescriptor oldDesc = null;
				if (grid.SelectedObject is AlfaObjDescriptor)
					oldDesc = grid.SelectedObject as AlfaObjDescriptor;

				// Changing IsDefault rescans all class settings; any other property only rebuilds
				// this node's subtree.
				if (e.Property.Name == "IsDefault")
					RescanClassSettings(definition);
				else
					RescanClassSettingsNode(selnode, definition);

				SelectedNode.EnsureVisible();

				AlfaObjDescriptor newDesc = null;
				if (grid.SelectedObject is AlfaObjDescriptor)
					newDesc = grid.SelectedObject as AlfaObjDescriptor;

				// Expansion state is carried over only when both descriptors exist and describe
				// the same template class, so the categories and members match by key and name.
				if (oldDesc != null && newDesc != null && oldDesc.TemplateClassName == newDesc.TemplateClassName)
				{
					foreach (string key in oldDesc.MemberCategories.Keys) // keep the expansion state of the categories in the new descriptor
						newDesc.MemberCategories[key] = oldDesc.MemberCategories[key];

					foreach (string key in oldDesc.MethodCategories.Keys)
						newDesc.MethodCategories[key] = oldDesc.MethodCategories[key];

					for (int i = 0; i < oldDesc.Members.Count; i++)
					{
						PropertyDescriptor src = oldDesc.Members[i];
						// Members are matched by name. Members missing from the new descriptor, or
						// not of the expandable descriptor type, keep their default state.
						PropertyDescriptor dst = newDesc.FindMember(src.Name);

						if (dst != null && src is AlfaObjPropDescriptor && dst is AlfaObjPropDescriptor)
							((AlfaObjPropDescriptor)dst).IsExpanded = ((AlfaObjPropDescriptor)src).IsExpanded;
					}
				}
			}
			else if (selnode.Tag is AlfaViewScheme)
			{
				AlfaViewScheme definition = (AlfaViewScheme)selnode.Tag;
				if (e.Property.Name == "Name")
				{
					selnode.Text = definition.Name;
				}
				// The icon follows the Accessibility value, so the picture name is "ViewScheme"
				// plus that value plus ".png".
				selnode.Picture = "ViewScheme" + definition.Accessibility.ToString() + ".png";
				SetChanges(definition);
			}
			else if (selnode.Tag is AlfaPresentationDef)
			{
				AlfaPresentationDef definition = (AlfaPresentationDef)selnode.Tag;
                PrideRen.AlfaExplNode viewNode = GetViewNode(selnode);
				// With no enclosing view node, the presentation is a top-level one. When
				// CompareTag returns false, the presentation list is re-sorted and rebuilt under
				// presentationRoot.
				if (viewNode == null)
				{
					SetChanges(definition);

					if (!definition.CompareTag())
					{
						ms.Presentations.Sort();
						RescanPresentationObjects(definition);
						state.TreeChanged = true;
						state.Node = presentationRoot;
						if (SelectedNode != null)
						{
							SelectedNode.EnsureVisible();
						}
					}
				}
				else
				{
					// A presentation nested in a view is saved through that view, and only its own
					// node subtree is rebuilt.
					AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
					SetChanges(viewDef);
					RescanPresentationObjectNode(selnode, definition);
					state.TreeChanged = true;
					state.Node = selnode;
				}
			}
			else if (selnode.Tag is AlfaPresentationItemDef)
			{
                // An item is saved with its presentation, or with the enclosing view when there is
                // one. The presentation node's subtree is rebuilt and becomes the focus node.
                PrideRen.AlfaExplNode definitionNode = GetPresentationObjectNode(selnode);
				AlfaPresentationDef definition = (AlfaPresentationDef)definitionNode.Tag;
				AlfaPresentationItemDef itemDef = (AlfaPresentationItemDef)selnode.Tag;
                PrideRen.AlfaExplNode viewNode = GetViewNode(selnode);
				if (viewNode == null)
					SetChanges(definition);
				else
				{
					AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
					SetChanges(viewDef);
				}

				RescanPresentationObjectNode(definitionNode, itemDef);
				state.TreeChanged = true;
				state.Node = definitionNode;
			}
			else if (selnode.Tag is AlfaButton)
			{
                PrideRen.AlfaExplNode definitionNode = GetPresentationObjectNode(selnode);
				// A button belongs either to a presentation or, when no presentation node is found
				// above it, to an object view. Only the object view case saves through that view
				// and rebuilds its node; if neither is found nothing is marked.
				if (definitionNode != null)
				{
					AlfaPresentationDef definitionParent = GetPresentationObjectFromNode(selnode);
					AlfaButton definition = (AlfaButton)selnode.Tag;
                    PrideRen.AlfaExplNode viewNode = GetViewNode(selnode);
					if (viewNode == null)
						SetChanges(definitionParent);
					else
					{
						AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
						SetChanges(viewDef);
					}

					RescanPresentationObjectNode(definitionNode, definition);
					state.TreeChanged = true;
					state.Node = definitionNode;
				}
				else
				{
					definitionNode = GetObjectViewNode(selnode);
					if (definitionNode != null)
					{
						AlfaObjectViewDef definitionParent = (AlfaObjectViewDef)definitionNode.Tag;
						AlfaButton definition = (AlfaButton)selnode.Tag;
						SetChanges(definitionParent);

						RescanObjectViewNode(definitionNode, definition);
					}
				}
			}
			else if (selnode.Tag is AlfaStateMonitorDef)
			{
				AlfaStateMonitorDef definition = (AlfaStateMonitorDef)selnode.Tag;
                    selnode.Text = definition.Name;

				SetChanges(definition);

				// The monitor list is re-sorted and rebuilt only when CompareTag returns false.
				// The method returns early when nothing is selected after the rebuild.
				if (!definition.CompareTag())
				{
					ms.Monitors.Sort();
					RescanMonitors(definition);
					state.TreeChanged = true;
					state.Node = monitorRoot;
					if (SelectedNode == null)
						return;
					SelectedNode.EnsureVisible();
				}
			}
			else if (selnode.Tag is AlfaStateMonitorItemDef)
			{
				AlfaStateMonitorItemDef definition = (AlfaStateMonitorItemDef)selnode.Tag;
				selnode.Text = definition.Name;
				// A monitor item's parent node carries its monitor, which is the definition saved
				// and, when needed, rebuilt.
				AlfaStateMonitorDef parent = (AlfaStateMonitorDef)selnode.Parent.Tag;

				SetChanges(parent);

				if (!parent.CompareTag())
				{
					ms.Monitors.Sort();
					RescanMonitors(parent);
					state.TreeChanged = true;
					state.Node = monitorRoot;
					if (SelectedNode == null)
						return;
					SelectedNode.EnsureVisible();
				}
			}
			else if (selnode.Tag is AlfaSolutionManagerDef)
			{
				selnode.Text = ((AlfaSolutionManagerDef)selnode.Tag).Name;
				SelectedNode = selnode;
				SetChanges(selnode.Tag as AlfaObjectDef);
			}
			else if (selnode.Tag is AlfaGuiScheme)
			{
				selnode.Text = ((AlfaGuiScheme)selnode.Tag).Name;
				// The icon name is "GuiScheme_" followed by the accessibility value in lower case.
				selnode.Picture = "GuiScheme_" + ((AlfaGuiScheme)selnode.Tag).Accessibility.ToString().ToLower();
				SelectedNode = selnode;
				SetChanges(selnode.Tag as AlfaGuiScheme);
			}
			else if (selnode.Tag is AlfaXmlObject)
			{
				AlfaXmlObject definition = (AlfaXmlObject)selnode.Tag;
				SetChanges(definition);
				if (!definition.CompareTag())
				{
					ms.XmlObjects.Sort();
					RescanXmlObjects(definition);
					state.TreeChanged = true;
					state.Node = xmlObjectRoot;
					if (SelectedNode != null)
					{
						SelectedNode.EnsureVisible();
					}
				}
			}
			else
				if (selnode.Tag is AlfaObjectViewDef)
			{
				AlfaObjectViewDef definition = (AlfaObjectViewDef)selnode.Tag;
				string curtext = selnode.Text;
				string newtext = definition.Name;
				// A name change only updates the text. With the name unchanged, a root manager
				// rebuilds this node's subtree, while other managers just flag the tree.
				if (curtext != newtext)
					selnode.Text = newtext;
				else
					if (!bIsRootManager)
				{
					state.TreeChanged = true;
					state.Node = selnode;
				}
				else
				{
					RescanObjectViewNode(selnode, null);
					state.TreeChanged = true;
					state.Node = selnode;
					if (SelectedNode != null)
					{
						SelectedNode.EnsureVisible();
					}
				}

				SetChanges(definition);

				// When CompareTag returns false, only the root manager re-sorts all object views
				// and rebuilds them under objectViewRoot.
				if (!definition.CompareTag() && bIsRootManager)
				{
					ms.ObjectViews.Sort();
					RescanObjectViews(definition);
					state.TreeChanged = true;
					state.Node = objectViewRoot;
					if (SelectedNode != null)
					{
						SelectedNode.EnsureVisible();
					}
				}
			}
			else if (selnode.Tag is AlfaObjectCockpitDef)
			{
				AlfaObjectCockpitDef definition = (AlfaObjectCockpitDef)selnode.Tag;
				string curtext = selnode.Text;
				string newtext = definition.Name;
				// The cockpit subtree is rebuilt only when the name did not change. The owning
				// object view on the parent node is marked changed in both cases.
				if (curtext != newtext)
					selnode.Text = newtext;
				else
				{
					RescanObjectCockpitNode(selnode, definition);
				}

				AlfaObjectViewDef viewDefinition = (AlfaObjectViewDef)selnode.Parent.Tag;
				SetChanges(viewDefinition);
			}
			else if (selnode.Tag is AlfaObjectCockpitViewEntry)
			{
				// A cockpit view entry sits two levels below the object view that owns it.
				AlfaObjectViewDef definition = (AlfaObjectViewDef)selnode.Parent.Parent.Tag;
				SetChanges(definition);
			}
			else if (selnode.Tag is AlfaTextTemplate)
			{
				AlfaTextTemplate definition = (AlfaTextTemplate)selnode.Tag;
				SetChanges(definition);

				if (!definition.CompareTag())
				{
					ms.TextTemplates.Sort();
					RescanTextTemplates(definition);
					state.TreeChanged = true;
					state.Node = textTemplateRoot;
					if (SelectedNode != null)
					{
						SelectedNode.EnsureVisible();
					}
				}
			}
			else if (selnode.Tag is AlfaLocaleTextTemplate)
			{
				// Locale texts and queries are saved through the text template on their parent
				// node.
				AlfaTextTemplate parent = (AlfaTextTemplate)selnode.Parent.Tag;
				selnode.Text = ((AlfaLocaleTextTemplate)selnode.Tag).DisplayName;
				SetChanges(parent);
			}
			else if (selnode.Tag is AlfaTextTemplateQuery)
			{
				AlfaTextTemplate parent = (AlfaTextTemplate)selnode.Parent.Tag;
				selnode.Text = ((AlfaTextTemplateQuery)selnode.Tag).Name;
				SetChanges(parent);
			}
			else if (selnode.Tag is AlfaWizardDef)
			{
				AlfaWizardDef definition = (AlfaWizardDef)selnode.Tag;
				SetChanges(definition);

				if (!definition.CompareTag())
				{
					// This mirrors the InstanceEditor case: outside the root manager, focus goes
					// up one level and the selection two levels. The root manager re-sorts and
					// rebuilds the wizards instead.
					if (!bIsRootManager)
					{
						state.TreeChanged = true;
						string newtext = definition.Name;
						selnode.Text = newtext;
						state.Node = (PrideRen.AlfaExplNode)state.Node.Parent;
						SelectedNode = (PrideRen.AlfaExplNode)state.Node.Parent;
					}
					else
					{
						ms.Wizards.Sort();
						RescanWizards(definition);
						state.TreeChanged = true;
						state.Node = wizardRoot;
						if (SelectedNode != null)
						{
							SelectedNode.EnsureVisible();
						}
					}
				}
			}
			else if (selnode.Tag is AlfaWizardStep)
			{
				AlfaWizardStep definition = (AlfaWizardStep)selnode.Tag;
				// Every wizard part is saved through the wizard found above it by GetWizardNode.
				AlfaWizardDef parent = (AlfaWizardDef)GetWizardNode(selnode).Tag;
				SetChanges(parent);

				selnode.Text = definition.Name;

				// Only a Steps edit changes the children, so the step node is cleared and rebuilt;
				// other edits just update the text.
				if (e.Property.Name.Equals("Steps"))
				{
					selnode.Nodes.Clear();
					RescanWizardStepNode(selnode, definition, definition);
					state.TreeChanged = true;
					state.Node = selnode;
				}
			}
			else if (selnode.Tag is AlfaWizardCheck)
			{
				AlfaWizardCheck definition = (AlfaWizardCheck)selnode.Tag;
				AlfaWizardDef owner = (AlfaWizardDef)GetWizardNode(selnode).Tag;
				SetChanges(owner);
				selnode.Text = definition.ToString();
			}
			else if (selnode.Tag is AlfaWizardCondition)
			{
				AlfaWizardCondition definition = (AlfaWizardCondition)selnode.Tag;
				AlfaWizardDef owner = (AlfaWizardDef)GetWizardNode(selnode).Tag;
				SetChanges(owner);
				selnode.Text = definition.ToString();
			}
			else if (selnode.Tag is AlfaWizardAction)
			{
				AlfaWizardAction definition = (AlfaWizardAction)selnode.Tag;
				AlfaWizardDef owner = (AlfaWizardDef)GetWizardNode(selnode).Tag;
				SetChanges(owner);
				selnode.Text = definition.ToString();
			}
			else
				if (selnode.Tag is AlfaWizardActionArray)
			{
				AlfaWizardDef owner = (AlfaWizardDef)GetWizardNode(selnode).Tag;
				AlfaWizardStep parent = (AlfaWizardStep)selnode.Parent.Tag;

				// The node tag is replaced with the step's live array for the array's event type.
				// StepEntered maps to PreActions and StepExited to PostActions, and any other
				// value to CancelActions, so the rescan reads the step's current list.
				if (((AlfaWizardActionArray)selnode.Tag).EventType == WizardActionEventType.StepEntered)
					selnode.Tag = parent.PreActions;
				else if (((AlfaWizardActionArray)selnode.Tag).EventType == WizardActionEventType.StepExited)
					selnode.Tag = parent.PostActions;
				else selnode.Tag = parent.CancelActions;

				SetChanges(owner);
				RescanWizardStepActions(selnode);
				state.TreeChanged = true;
			}
			else if (selnode.Tag is AlfaWizardConditionArray)
			{
				AlfaWizardDef owner = (AlfaWizardDef)GetWizardNode(selnode).Tag;
				AlfaWizardStep parent = (AlfaWizardStep)selnode.Parent.Tag;
				// Condition arrays always map to PreConditions, and check arrays always map to
				// CheckEntries.
				selnode.Tag = parent.PreConditions;
				SetChanges(owner);
				RescanWizardStepConditions(selnode, null);
				state.TreeChanged = true;
			}
			else if (selnode.Tag is AlfaWizardCheckArray)
			{
				AlfaWizardDef owner = (AlfaWizardDef)GetWizardNode(selnode).Tag;
				AlfaWizardStep parent = (AlfaWizardStep)selnode.Parent.Tag;
				selnode.Tag = parent.CheckEntries;
				SetChanges(owner);
				RescanWizardStepCheckEntries(selnode);
				state.TreeChanged = true;
			}
			else if (selnode.Tag is AlfaSelectorDef)
			{
				AlfaSelectorDef definition = (AlfaSelectorDef)selnode.Tag;
				selnode.Text = definition.Name;
				SetChanges(definition);
			}
			else if (selnode.Tag is AlfaSelectorClassEntry)
			{
				AlfaSelectorDef parent = (AlfaSelectorDef)selnode.Parent.Tag;
				selnode.Text = ((AlfaSelectorClassEntry)selnode.Tag).ClassName;
				SetChanges(parent);
			}
			else
				if (selnode.Tag is SecondaryViewDef)
			{
				SecondaryViewDef definition = (SecondaryViewDef)selnode.Tag;

                    selnode.Text = definition.Name;

				// A secondary view marks its primary view changed. It also marks the object view
				// above it or, when there is none, the wizard above it when one is found.
				AlfaViewDef vd = definition.PrimaryDef as AlfaViewDef;
				SetChanges(vd);

				AlfaObjectViewDef ovd = GetParentObjectView(selnode);
				if (ovd != null)
				{
					SetChanges(ovd);
				}
				else 
				{
					PrideRen.AlfaExplNode node = GetWizardNode(selnode);
					if (node != null)
					{
						AlfaWizardDef wizardDef = node.Tag as AlfaWizardDef;
						if (wizardDef != null)
							SetChanges(wizardDef);
					}
				}
			}
			else if (selnode.Tag is AlfaConditionDef)
			{
				AlfaConditionDef definition = (AlfaConditionDef)selnode.Tag;
				SetChanges(definition);

				// A condition edit always rebuilds the conditions under conditionRoot, which
				// becomes the focus node.
				RescanConditions(definition);
				state.TreeChanged = true;
				state.Node = conditionRoot;
			}
		}
		#endregion
	}
}
