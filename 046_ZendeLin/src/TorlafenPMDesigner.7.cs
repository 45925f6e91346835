using System;
using System.ComponentModel;
using QuanoLix;
using PrideRen;

using MibeNor;
using TorlafenCore;
using ZendeLin.ExpandWeb_Old;

namespace ZendeLin
{
	public partial class TorlafenPMDesigner : ExpandDesignerBase_OLD
	{
		#region Event handling
		/// <summary>
		/// Handles a property edit for the selected tree node: syncs the node text, marks the
		/// owning definition as changed through SetChanges, and rebuilds the affected branch. The
		/// first matching branch wins, so a type must be tested before any type it derives from.
		/// </summary>
		public void OnNodeChanged(object sender, TorlafenDEventArgs e)
		{
			// The state is reset on every call so that tree flags from an earlier edit never carry
			// over. The grid is always flagged as changed, even when the method returns early.
			state.Clear();
			state.GridChanged = true;

            PrideRen.TorlafenExplNode selnode = SelectedNode as PrideRen.TorlafenExplNode;
            // Nothing is done with no selection or with a grouping node, because a string tag
            // stands for a folder and has no definition behind it.
            if (selnode == null || selnode.Tag is string) return;
			state.Node = selnode;

            TorlafenViewManager ms = this.ms.ViewManager;
			object target = e.Descriptor.BaseObject;
			// Tech info has no name of its own, so the node's tag stands in as the object to
			// rename and to mark.
			if (target is IxviDexInfo)
				target = selnode.Tag; // get owner object

			IDefAttributes da = target as IDefAttributes;
			if (da != null)
			{
				// The node text may end in spaces or asterisks, presumably marking unsaved
				// changes. TrimEnd removes any run of them, so "Orders *" becomes "Orders".
				string name = selnode.Text.TrimEnd(" *");

				// The rename is only done when the trimmed node text differs from the definition
				// name.
				if (!da.Name.Equals(name))
					RenameObject(da, name);
			}

			if (target is IIxviDexInfo)
				(target as IIxviDexInfo).TechInfo.ChangeTechInfo();

			if (selnode.Tag is TorlafenAppEnvDef)
			{
				// Only the environment definition is marked here; its tree is neither rescanned
				// nor reselected.
				SetChanges(selnode.Tag as TorlafenObjectDef);
			}
			else if (selnode.Tag is TorlafenAppDef)
			{
				// Node names are refreshed from the application root first. The node is then
				// reselected so that SelectedNode points at a live node before EnsureVisible is
				// called.
				RescanNodeNames(applRoot, selnode.Tag);
				SelectNode(selnode);
				SetChanges(selnode.Tag as TorlafenObjectDef);
				state.TreeChanged = true;
				state.Node = applRoot;
				SelectedNode.EnsureVisible();
			}
			else if (selnode.Tag is TorlafenExplorerDef)
			{
				TorlafenExplorerDef def = selnode.Tag as TorlafenExplorerDef;
				// An explorer node is expected to sit directly under its application node; any
				// other parent throws on this cast.
				TorlafenAppDef app = (TorlafenAppDef)selnode.Parent.Tag;

				// The loop runs backwards so that RemoveAt does not shift entries that have not
				// been checked yet. It drops explorer names that no longer resolve in the view
				// manager.
				for (int i = app.Explorers.Count - 1; i >= 0; i--)
					if (ms.Explorers.FindByName(app.Explorers[i]) == null)
						app.Explorers.RemoveAt(i);

				// The new name is added only when missing, so the list stays free of duplicates.
				// It is kept sorted, and the application is marked only when the list actually
				// changed.
				if (app.Explorers.IndexOf(def.Name) == -1)
				{
					app.Explorers.Add(def.Name);
					app.Explorers.Sort();
					SetChanges(app);
				}
				TorlafenExplNode parNode = selnode.Parent as TorlafenExplNode;
				// The rescan replaces the child nodes, so the node for def has to be found again
				// by its tag and reselected.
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
			else if (selnode.Tag is TorlafenExplNodeDef)
			{
				RescanNodeNames(applRoot, selnode.Tag);
				SelectNode(selnode);
				// An explorer node definition is saved through its parent, so the parent's tag is
				// the definition that gets marked.
				SetChanges(selnode.Parent.Tag as TorlafenObjectDef);
				SelectedNode.EnsureVisible();
			}
			else if (target is TorlafenWorkSpaceDef)
			{
				TorlafenWorkSpaceDef definition = (TorlafenWorkSpaceDef)target;
				
					string newtext = definition.Name;

					// The workspace name is pushed to both the node text and the view entry,
					// keeping the two in step before the node is rescanned.
					selnode.Text = newtext;

					if (selnode.Tag is TorlafenViewEntry)
						((TorlafenViewEntry)selnode.Tag).Name = newtext;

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
				if (curtext != newtext)
					selnode.Text = newtext;

				// the group field has changed, so rebuild the tree
				if (e.Property.Name == GROUP)
				{
					CreateVisualizationItemsTree(definition);
					state.TreeChanged = true;
					state.Node = visualizationRoot;
				}

				SetChanges(definition);
			}
			else if (target is TorlafenViewDef)
			{
				TorlafenViewDef definition = (TorlafenViewDef)target;

                // A view shown under a selector belongs to that selector. The selector is marked
                // and nothing else is touched, so the node text is left unchanged as well.
                PrideRen.TorlafenExplNode selectorNode = FindParentNodeByType(selnode, typeof(TorlafenSelectorDef));
				if (selectorNode != null)
				{
					SetChanges(selectorNode.Tag as TorlafenSelectorDef);
					return;
				}

				SetChanges(definition);

				string newtext = definition.Name;
				selnode.Text = newtext;

				switch (definition.Type)
				{
					case TorlafenViewDef.Types.EditView:
						// When this is not the root manager there are no per-type roots, so the
						// parent node is marked for redraw instead. This needs state.Node to have
						// a non-null parent, or the cast throws.
						if (!bIsRootManager)
						{
							state.TreeChanged = true;
							state.Node = (PrideRen.TorlafenExplNode)state.Node.Parent;
							SelectedNode = (PrideRen.TorlafenExplNode)state.Node.Parent;
                        }
						else
						{
							ms.EditViews.Sort();
							// A rescan is needed when the group changes. That covers an ungrouped
							// view that now has a group, and a grouped view whose group folder no
							// longer matches. Both cases move the node to another branch.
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
					case TorlafenViewDef.Types.CustomEditor:
						if (!bIsRootManager)
						{
							state.TreeChanged = true;
							state.Node = (PrideRen.TorlafenExplNode)state.Node.Parent;
							SelectedNode = (PrideRen.TorlafenExplNode)state.Node.Parent;
						}
						else
						{
							ms.CustomEditors.Sort();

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
						ms.Views.Sort();
						break;
				}
			}
			else if (target is ObjectProfileDef)
			{
                PrideRen.TorlafenExplNode objectNode = selnode.Parent as PrideRen.TorlafenExplNode;
				// A profile sits either directly under an object view or under a cockpit. In the
				// cockpit case the object view is the cockpit's parent.
				if (objectNode.Tag is TorlafenObjectViewDef)
				{
					TorlafenObjectViewDef definition = (TorlafenObjectViewDef)objectNode.Tag;

					SetChanges(definition);

					RescanProfileNode(selnode, definition);
					SelectNode(selnode);
					state.TreeChanged = true;
				}
				else if (objectNode.Tag is TorlafenObjectCockpitDef)
				{
					TorlafenObjectViewDef definition = (TorlafenObjectViewDef)objectNode.Parent.Tag;

					SetChanges(definition);
					RescanProfileNode(objectNode, definition);
				}
			}
			else if (target is ProfileGroupDef)
			{
				selnode.Text = ((ProfileGroupDef)target).Caption;

                PrideRen.TorlafenExplNode objectNode = selnode.Parent.Parent as PrideRen.TorlafenExplNode;
				// A view entry can sit between a group and its owner, so the lookup walks up one
				// more level to reach the object view or cockpit.
				if (objectNode.Tag is TorlafenViewEntry)
					objectNode = selnode.Parent.Parent.Parent as PrideRen.TorlafenExplNode;

				if (objectNode.Tag is TorlafenObjectViewDef)
				{
					TorlafenObjectViewDef definition = (TorlafenObjectViewDef)objectNode.Tag;

					SetChanges(definition);

					RescanProfileGroupNode(selnode, (ProfileGroupDef)target, target);
				}
				else if (objectNode.Tag is TorlafenObjectCockpitDef)
				{
					TorlafenObjectViewDef definition = (TorlafenObjectViewDef)objectNode.Parent.Tag;

					SetChanges(definition);

					RescanProfileGroupNode(selnode, (ProfileGroupDef)target, target);
				}
			}
			else if (target is ProfilePropertyDef)
			{
				selnode.Text = ((ProfilePropertyDef)target).Caption;

                PrideRen.TorlafenExplNode objectNode = selnode.Parent.Parent as PrideRen.TorlafenExplNode;
				// A property can sit below a group or a view entry. In that case one more level is
				// climbed to reach the owning view or cockpit.
				if (objectNode.Tag is ProfileGroupDef || objectNode.Tag is TorlafenViewEntry)
					objectNode = objectNode.Parent as PrideRen.TorlafenExplNode;

				if (objectNode.Tag is TorlafenObjectViewDef)
				{
					TorlafenObjectViewDef definition = (TorlafenObjectViewDef)objectNode.Tag;

					SetChanges(definition);
				}
				else if (objectNode.Tag is TorlafenObjectCockpitDef)
				{
					TorlafenObjectViewDef definition = (TorlafenObjectViewDef)objectNode.Parent.Tag;

					SetChanges(definition);
				}
			}
			else if (selnode.Tag is TorlafenViewEntry)
			{
				TorlafenViewEntry definition = (TorlafenViewEntry)selnode.Tag;
                PrideRen.TorlafenExplNode objectNode;

				// A view entry can belong to a workspace or a graphic view, and that owner is
				// marked first. The parent-based checks below then also mark the enclosing
				// definition, so one edit can mark two definitions.
				if (IsViewEntryWorkspace(selnode))
				{
					TorlafenWorkSpaceDef ws = GetWorkspace(selnode);
					if (ws != null)
					{
						SetChanges(ws);
					}
				}
				else if (IsViewEntryGraphicView(selnode))
				{
					TorlafenViewDef vw = GetGraphicView(selnode);
					if (vw != null)
					{
						SetChanges(vw);
					}
				}

				objectNode = selnode.Parent as PrideRen.TorlafenExplNode;
				if (objectNode.Tag is TorlafenObjectViewDef)
				{
					TorlafenObjectViewDef definition2 = (TorlafenObjectViewDef)objectNode.Tag;

					SetChanges(definition2);
				}
				else if (objectNode.Tag is TorlafenObjectCockpitDef)
				{
					TorlafenObjectViewDef definition2 = (TorlafenObjectViewDef)objectNode.Parent.Tag;

					SetChanges(definition2);
				}
				else if (objectNode.Tag is TorlafenExplNodeDef)
				{
					SetChanges(objectNode.Parent.Tag as TorlafenObjectDef);
				}
				else if(IsViewEntryWorkspace(objectNode))
				{
					TorlafenWorkSpaceDef ws = GetWorkspace(objectNode);
					SetChanges(ws);
				}
				else if (definition.IsWorkspace)
				{
					TorlafenWorkSpaceDef ws = GetWorkspace(selnode);
					SetChanges(ws);
				}
			}
			else if (selnode.Tag is TorlafenVisibilityRule)
			{
				TorlafenVisibilityRule definition = (TorlafenVisibilityRule)selnode.Tag;
				TorlafenViewDef viewDef = (TorlafenViewDef)selnode.Parent.Tag;

				SetChanges(viewDef);

				selnode.Text = definition.Name;
			}
			else if (selnode.Tag is TorlafenClassPropSettings)
			{
				TorlafenClassPropSettings definition = selnode.Tag as TorlafenClassPropSettings;
				TorlafenClassSettings owner = selnode.Parent.Parent.Tag as TorlafenClassSettings;

				SetChanges(owner);

				// Rebuilding the settings branch replaces the nodes. Afterward the node text is
				// taken from whatever node ends up selected.
				BuildClassSettingsPropsNode((PrideRen.TorlafenExplNode)selnode.Parent.Parent, definition);
				if (selnode != null && SelectedNode != null)
					selnode.Text = SelectedNode.Text;
			}
			else if (selnode.Tag is TorlafenClassSettings)
			{
				TorlafenClassSettings definition = (TorlafenClassSettings)selnode.Tag;
				selnode.Text = definition.Name;

				SetChanges(selnode.Tag as TorlafenObjectDef);

				TorlafenObjDescriptor oldDesc = null;
				if (grid.SelectedObject is TorlafenObjDescriptor)
					oldDesc = grid.SelectedObject as TorlafenObjDescriptor;

				// Changing IsDefault affects every class settings entry, so all of them are
				// rescanned. Any other property only rebuilds this node.
				if (e.Property.Name == "IsDefault")
					RescanClassSettings(definition);
				else
					RescanClassSettingsNode(selnode, definition);

				SelectedNode.EnsureVisible();

				TorlafenObjDescriptor newDesc = null;
				if (grid.SelectedObject is TorlafenObjDescriptor)
					newDesc = grid.SelectedObject as TorlafenObjDescriptor;

				// The grid gets a new descriptor after the rescan. When it still describes the
				// same template class, the category and member expansion states are copied over so
				// the grid keeps its layout.
				if (oldDesc != null && newDesc != null && oldDesc.TemplateClassName == newDesc.TemplateClassName)
				{
					foreach (string key in oldDesc.MemberCategories.Keys) // keep the expansion state of the categories in the new descriptor
						newDesc.MemberCategories[key] = oldDesc.MemberCategories[key];

					foreach (string key in oldDesc.MethodCategories.Keys)
						newDesc.MethodCategories[key] = oldDesc.MethodCategories[key];

					for (int i = 0; i < oldDesc.Members.Count; i++)
					{
						PropertyDescriptor src = oldDesc.Members[i];
						PropertyDescriptor dst = newDesc.FindMember(src.Name);

						// Expansion is copied only for members that exist in both descriptors and
						// are of the object property descriptor type.
						if (dst != null && src is TorlafenObjPropDescriptor && dst is TorlafenObjPropDescriptor)
							((TorlafenObjPropDescriptor)dst).IsExpanded = ((TorlafenObjPropDescriptor)src).IsExpanded;
					}
				}
			}
			else if (selnode.Tag is TorlafenViewScheme)
			{
				TorlafenViewScheme definition = (TorlafenViewScheme)selnode.Tag;
				if (e.Property.Name == "Name")
				{
					selnode.Text = definition.Name;
				}
				// The icon file name is built from the accessibility value, for example
				// "ViewScheme" + "Public" + ".png". An image file has to exist for each value.
				selnode.Picture = "ViewScheme" + definition.Accessibility.ToString() + ".png";
				SetChanges(definition);
			}
			else if (selnode.Tag is TorlafenPresentationDef)
			{
				TorlafenPresentationDef definition = (TorlafenPresentationDef)selnode.Tag;
                // A presentation shown inside a view is saved with that view. A standalone
                // presentation is saved on its own and is re-sorted only when CompareTag reports a
                // difference.
                PrideRen.TorlafenExplNode viewNode = GetViewNode(selnode);
				if (viewNode == null)
				{
					SetChanges(definition);

					// CompareTag is used here as the test for whether the sort position or tree
					// placement may have changed. When it fails, the list is re-sorted and the
					// branch rebuilt.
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
					TorlafenViewDef viewDef = GetViewDefFromNode(viewNode);
					SetChanges(viewDef);
					RescanPresentationObjectNode(selnode, definition);
					state.TreeChanged = true;
					state.Node = selnode;
				}
			}
			else if (selnode.Tag is TorlafenPresentationItemDef)
			{
                PrideRen.TorlafenExplNode definitionNode = GetPresentationObjectNode(selnode);
				TorlafenPresentationDef definition = (TorlafenPresentationDef)definitionNode.Tag;
				TorlafenPresentationItemDef itemDef = (TorlafenPresentationItemDef)selnode.Tag;
                PrideRen.TorlafenExplNode viewNode = GetViewNode(selnode);
				if (viewNode == null)
					SetChanges(definition);
				else
				{
					TorlafenViewDef viewDef = GetViewDefFromNode(viewNode);
					SetChanges(viewDef);
				}

				RescanPresentationObjectNode(definitionNode, itemDef);
				state.TreeChanged = true;
				state.Node = definitionNode;
			}
			else if (selnode.Tag is TorlafenButton)
			{
                PrideRen.TorlafenExplNode definitionNode = GetPresentationObjectNode(selnode);
				// A button belongs either to a presentation or directly to an object view. The
				// presentation owner is tried first.
				if (definitionNode != null)
				{
					TorlafenPresentationDef definitionParent = GetPresentationObjectFromNode(selnode);
					TorlafenButton definition = (TorlafenButton)selnode.Tag;
                    PrideRen.TorlafenExplNode viewNode = GetViewNode(selnode);
					if (viewNode == null)
						SetChanges(definitionParent);
					else
					{
						TorlafenViewDef viewDef = GetViewDefFromNode(viewNode);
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
						TorlafenObjectViewDef definitionParent = (TorlafenObjectViewDef)definitionNode.Tag;
						TorlafenButton definition = (TorlafenButton)selnode.Tag;
						SetChanges(definitionParent);

						RescanObjectViewNode(definitionNode, definition);
					}
				}
			}
			else if (selnode.Tag is TorlafenStateMonitorDef)
			{
				TorlafenStateMonitorDef definition = (TorlafenStateMonitorDef)selnode.Tag;
                    selnode.Text = definition.Name;

				SetChanges(definition);

				if (!definition.CompareTag())
				{
					ms.Monitors.Sort();
					RescanMonitors(definition);
					state.TreeChanged = true;
					state.Node = monitorRoot;
					// With nothing selected after the rescan there is nothing to scroll to, so the
					// method returns.
					if (SelectedNode == null)
						return;
					SelectedNode.EnsureVisible();
				}
			}
			else if (selnode.Tag is TorlafenStateMonitorItemDef)
			{
				TorlafenStateMonitorItemDef definition = (TorlafenStateMonitorItemDef)selnode.Tag;
				selnode.Text = definition.Name;
				TorlafenStateMonitorDef parent = (TorlafenStateMonitorDef)selnode.Parent.Tag;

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
			else if (selnode.Tag is TorlafenSolutionManagerDef)
			{
				selnode.Text = ((TorlafenSolutionManagerDef)selnode.Tag).Name;
				SelectedNode = selnode;
				SetChanges(selnode.Tag as TorlafenObjectDef);
			}
			else if (selnode.Tag is TorlafenGuiScheme)
			{
				selnode.Text = ((TorlafenGuiScheme)selnode.Tag).Name;
				selnode.Picture = "GuiScheme_" + ((TorlafenGuiScheme)selnode.Tag).Accessibility.ToString().ToLower();
				SelectedNode = selnode;
				SetChanges(selnode.Tag as TorlafenGuiScheme);
			}
			else if (selnode.Tag is TorlafenXmlObject)
			{
				TorlafenXmlObject definition = (TorlafenXmlObject)selnode.Tag;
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
				if (selnode.Tag is TorlafenObjectViewDef)
			{
				TorlafenObjectViewDef definition = (TorlafenObjectViewDef)selnode.Tag;
				string curtext = selnode.Text;
				string newtext = definition.Name;
				// A rename only updates the node text. With the text unchanged, some other
				// property changed, so the node's children are rebuilt or, outside the root
				// manager, flagged for redraw.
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

				// A re-sort only happens in the root manager, since only there is objectViewRoot
				// the place that lists the definitions.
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
			else if (selnode.Tag is TorlafenObjectCockpitDef)
			{
				TorlafenObjectCockpitDef definition = (TorlafenObjectCockpitDef)selnode.Tag;
				string curtext = selnode.Text;
				string newtext = definition.Name;
				// With the name unchanged, the cockpit's content may have changed, so its node is
				// rebuilt.
				if (curtext != newtext)
					selnode.Text = newtext;
				else
				{
					RescanObjectCockpitNode(selnode, definition);
				}

				TorlafenObjectViewDef viewDefinition = (TorlafenObjectViewDef)selnode.Parent.Tag;
				SetChanges(viewDefinition);
			}
			else if (selnode.Tag is TorlafenObjectCockpitViewEntry)
			{
				TorlafenObjectViewDef definition = (TorlafenObjectViewDef)selnode.Parent.Parent.Tag;
				SetChanges(definition);
			}
			else if (selnode.Tag is TorlafenTextTemplate)
			{
				TorlafenTextTemplate definition = (TorlafenTextTemplate)selnode.Tag;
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
			else if (selnode.Tag is TorlafenLocaleTextTemplate)
			{
				TorlafenTextTemplate parent = (TorlafenTextTemplate)selnode.Parent.Tag;
				selnode.Text = ((TorlafenLocaleTextTemplate)selnode.Tag).DisplayName;
				SetChanges(parent);
			}
			else if (selnode.Tag is TorlafenTextTemplateQuery)
			{
				TorlafenTextTemplate parent = (TorlafenTextTemplate)selnode.Parent.Tag;
				selnode.Text = ((TorlafenTextTemplateQuery)selnode.Tag).Name;
				SetChanges(parent);
			}
			else if (selnode.Tag is TorlafenWizardDef)
			{
				TorlafenWizardDef definition = (TorlafenWizardDef)selnode.Tag;
				SetChanges(definition);

				if (!definition.CompareTag())
				{
					if (!bIsRootManager)
					{
						state.TreeChanged = true;
						string newtext = definition.Name;
						selnode.Text = newtext;
						// Outside the root manager the node text is set directly, and redraw is
						// flagged on the grandparent of the current state node.
						state.Node = (PrideRen.TorlafenExplNode)state.Node.Parent;
						SelectedNode = (PrideRen.TorlafenExplNode)state.Node.Parent;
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
			else if (selnode.Tag is TorlafenWizardStep)
			{
				TorlafenWizardStep definition = (TorlafenWizardStep)selnode.Tag;
				TorlafenWizardDef parent = (TorlafenWizardDef)GetWizardNode(selnode).Tag;
				SetChanges(parent);

				selnode.Text = definition.Name;

				// Only an edit to the step list changes the children, so the subtree is cleared
				// before it is rebuilt from the definition.
				if (e.Property.Name.Equals("Steps"))
				{
					selnode.Nodes.Clear();
					RescanWizardStepNode(selnode, definition, definition);
					state.TreeChanged = true;
					state.Node = selnode;
				}
			}
			else if (selnode.Tag is TorlafenWizardCheck)
			{
				TorlafenWizardCheck definition = (TorlafenWizardCheck)selnode.Tag;
				TorlafenWizardDef owner = (TorlafenWizardDef)GetWizardNode(selnode).Tag;
				SetChanges(owner);
				selnode.Text = definition.ToString();
			}
			else if (selnode.Tag is TorlafenWizardCondition)
			{
				TorlafenWizardCondition definition = (TorlafenWizardCondition)selnode.Tag;
				TorlafenWizardDef owner = (TorlafenWizardDef)GetWizardNode(selnode).Tag;
				SetChanges(owner);
				selnode.Text = definition.ToString();
			}
			else if (selnode.Tag is TorlafenWizardAction)
			{
				TorlafenWizardAction definition = (TorlafenWizardAction)selnode.Tag;
				TorlafenWizardDef owner = (TorlafenWizardDef)GetWizardNode(selnode).Tag;
				SetChanges(owner);
				selnode.Text = definition.ToString();
			}
			else
				if (selnode.Tag is TorlafenWizardActionArray)
			{
				TorlafenWizardDef owner = (TorlafenWizardDef)GetWizardNode(selnode).Tag;
				TorlafenWizardStep parent = (TorlafenWizardStep)selnode.Parent.Tag;

				// The node tag is swapped for the step's live action array of the matching event
				// type. A property edit may have replaced the array instance, and the rescan must
				// read the current one. Any event type other than pre or post maps to the cancel
				// actions.
				if (((TorlafenWizardActionArray)selnode.Tag).EventType == WizardActionEventType.PreAction)
					selnode.Tag = parent.PreActions;
				else if (((TorlafenWizardActionArray)selnode.Tag).EventType == WizardActionEventType.PostAction)
					selnode.Tag = parent.PostActions;
				else selnode.Tag = parent.CancelActions;

				SetChanges(owner);
				RescanWizardStepActions(selnode);
				state.TreeChanged = true;
			}
			else if (selnode.Tag is TorlafenWizardConditionArray)
			{
				TorlafenWizardDef owner = (TorlafenWizardDef)GetWizardNode(selnode).Tag;
				TorlafenWizardStep parent = (TorlafenWizardStep)selnode.Parent.Tag;
				// The tag is rebound to the step's current condition list before the rescan, for
				// the same reason as the action arrays.
				selnode.Tag = parent.PreConditions;
				SetChanges(owner);
				RescanWizardStepConditions(selnode, null);
				state.TreeChanged = true;
			}
			else if (selnode.Tag is TorlafenWizardCheckArray)
			{
				TorlafenWizardDef owner = (TorlafenWizardDef)GetWizardNode(selnode).Tag;
				TorlafenWizardStep parent = (TorlafenWizardStep)selnode.Parent.Tag;
				selnode.Tag = parent.CheckEntries;
				SetChanges(owner);
				RescanWizardStepCheckEntries(selnode);
				state.TreeChanged = true;
			}
			else if (selnode.Tag is TorlafenSelectorDef)
			{
				TorlafenSelectorDef definition = (TorlafenSelectorDef)selnode.Tag;
				selnode.Text = definition.Name;
				SetChanges(definition);
			}
			else if (selnode.Tag is TorlafenSelectorClassEntry)
			{
				TorlafenSelectorDef parent = (TorlafenSelectorDef)selnode.Parent.Tag;
				selnode.Text = ((TorlafenSelectorClassEntry)selnode.Tag).ClassName;
				SetChanges(parent);
			}
			else
				if (selnode.Tag is SecondaryViewDef)
			{
				SecondaryViewDef definition = (SecondaryViewDef)selnode.Tag;

                    selnode.Text = definition.Name;

				// A secondary view is saved with its primary view and also with the enclosing
				// object view or wizard, whichever is found first.
				TorlafenViewDef vd = definition.PrimaryDef as TorlafenViewDef;
				SetChanges(vd);

				TorlafenObjectViewDef ovd = GetParentObjectView(selnode);
				if (ovd != null)
				{
					SetChanges(ovd);
				}
				else 
				{
					PrideRen.TorlafenExplNode node = GetWizardNode(selnode);
					if (node != null)
					{
						TorlafenWizardDef wizardDef = node.Tag as TorlafenWizardDef;
						if (wizardDef != null)
							SetChanges(wizardDef);
					}
				}
			}
			else if (selnode.Tag is TorlafenConditionDef)
			{
				TorlafenConditionDef definition = (TorlafenConditionDef)selnode.Tag;
				SetChanges(definition);

				// Conditions are always rescanned, with no CompareTag check.
				RescanConditions(definition);
				state.TreeChanged = true;
				state.Node = conditionRoot;
			}
		}
		#endregion
	}
}
