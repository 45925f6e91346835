/*
 * Command handlers for a designer that edit the view manager's definitions (workspaces, graphic
 * views, reports, object views and their cockpits, attribute profiles, edit views and widgets) and
 * keep an explorer tree in step with them. Every Cm handler first clears the shared `state`,
 * returns at once when no tree node is selected, and records any exception in `state` instead of
 * letting it escape. The selected node's Tag decides which definition is changed. The handler then
 * marks the owning definition with SetChanges and rebuilds, adds or removes tree nodes, usually
 * ending with PrepareTreeUpdate or SelectNode. The batch handlers take their names from the string
 * array stored under "StringArray" on tmpInstance, and an empty array leaves everything untouched.
 */
using QuanoLix;
using QuanoLix.Widgets;
using System;
using System.Collections.Generic;
using AlfaCore;
using ZendeLin.ExpandWeb_Old;
using PrideRen;
namespace ZendeLin
{
	public partial class AlfaPMDesigner : ExpandDesignerBase_OLD
	{
		/// <summary>
		/// Creates a new workspace and registers it in the view manager, then adds a workspace
		/// entry for it under the selected explorer node definition or object view.
		/// </summary>
		private void CmNewWorkSpace(PresentationEvent ev)
		{
			// Clearing first means an error from an earlier command does not survive a successful
			// run; a failure in this run is stored at the catch below.
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				AlfaWorkSpaceDef ws = new AlfaWorkSpaceDef();
				// The name comes from the view manager, starting from the base "WorkSpace", and
				// the workspace gets a fresh Guid before it is added.
				ws.Name = viewManager.GetWorkSpaceUniqueName("WorkSpace");
				ws.Guid = AlfaGuid.New();
				viewManager.WorkSpaces.Add(ws);
				// The collection is re-sorted after the add; later code keeps using the `ws`
				// reference, not a list position.
				viewManager.WorkSpaces.Sort();
				PrideRen.AlfaExplNode parentNode = base.SelectedNode;
				PrideRen.AlfaExplNode newNode = null;
				// The two type checks are separate ifs. A Tag of neither type leaves newNode null,
				// so the workspace stays registered but no entry, node or tree update follows.
				if (parentNode.Tag is AlfaExplNodeDef)
				{
					AlfaExplNodeDef nodeDef = (AlfaExplNodeDef)parentNode.Tag;
					// The owning explorer definition is the Tag of the grandparent node, and
					// SetChanges marks that explorer rather than the node definition.
					AlfaExplorerDef explorerDef = (AlfaExplorerDef)parentNode.Parent.Tag;
					AlfaViewEntry entry = nodeDef.Entries.AddWorkspace(ws.Name);
					SetChanges(explorerDef);
					newNode = CreateViewEntryNode(parentNode, entry, ws);
				}
				if (parentNode.Tag is AlfaObjectViewDef)
				{
					AlfaObjectViewDef view = (AlfaObjectViewDef)parentNode.Tag;
					
						// In light design mode, or under a public object view, the workspace is
						// made public and visible; otherwise it keeps its default accessibility
						// and visibility.
						if(base.IsDesignLightMode||view.IsPublic){
							ws.Accessibility = AlfaAccessibility.Public;
							ws.Visibility = Visibility.Visible;
						}
						
					AlfaViewEntry entry1 = view.Entries.AddWorkspace(ws.Name);
					SetChanges(view);
					// For object views the new node is tagged with the entry itself, while the
					// explorer branch above tags it with the workspace definition.
					newNode = CreateViewEntryNode(parentNode, entry1, entry1);
				}
				if (newNode != null)
				{
					PrepareTreeUpdate(parentNode, newNode.Tag);
				}
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Attaches existing workspaces, chosen by name from the string array, to the selected
		/// explorer node definition or object view.
		/// </summary>
		private void CmAddWorkSpaces(PresentationEvent ev)
		{
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				// The value is cast to List<string> below, so the array is read as a plain list of
				// workspace names.
				AlfaStrArray strArray = base.ModelSource.Context.GetStrArrayValue(tmpInstance, "StringArray");
				if ((((List<string>)strArray).Count == 0))
				{
					return;
				}
				// The parent node is used only in the explorer branch, where its Tag must be the
				// owning explorer definition.
				PrideRen.AlfaExplNode parentNode = base.SelectedNode.Parent as PrideRen.AlfaExplNode;
				PrideRen.AlfaExplNode selectNode = base.SelectedNode;
				int i = 0;
				for (; (i < ((List<string>)strArray).Count); i++)
				{
					string sName = ((List<string>)strArray)[i];
					// Names that match no registered workspace are skipped silently.
					AlfaWorkSpaceDef ws = viewManager.WorkSpaces.FindByName(sName);
					if (ws == null)
					{
						continue;
					}
					if (selectNode.Tag is AlfaExplNodeDef)
					{
						AlfaExplNodeDef nodeDef = (AlfaExplNodeDef)selectNode.Tag;
						AlfaExplorerDef explorerDef = (AlfaExplorerDef)parentNode.Tag;
						// IndexOf returns -1 only when no workspace entry of that name exists yet,
						// so a name already listed is not added twice.
						if (nodeDef.Entries.IndexOf(AlfaViewEntry.Types.Workspace, ws.Name) == -1)
						{
							AlfaViewEntry entry = nodeDef.Entries.AddWorkspace(ws.Name);
							SetChanges(explorerDef);
							CreateViewEntryNode(selectNode, entry, ws);
						}
					}
					else
					{
						if (!(selectNode.Tag is AlfaObjectViewDef))
						{
							continue;
						}
						AlfaObjectViewDef view = (AlfaObjectViewDef)selectNode.Tag;
						if (view.Entries.Contains(AlfaViewEntry.Types.Workspace, ws.Name))
						{
							continue;
						}
						// In light design mode the object view gets its own copy of the workspace,
						// renamed through the view manager, made public and visible and
						// registered, and the entry then refers to the copy's name.
						if (base.IsDesignLightMode)
						{
							ws = new AlfaWorkSpaceDef(ws);
							ws.Name = ws.Name;
							ws.Name = viewManager.GetWorkSpaceUniqueName(ws.Name);
							ws.Accessibility = AlfaAccessibility.Public;
							ws.Visibility = Visibility.Visible;
							viewManager.WorkSpaces.Add(ws);
						}
						AlfaViewEntry entry1 = view.Entries.AddWorkspace(ws.Name);
						SetChanges(view);
						CreateViewEntryNode(selectNode, entry1, entry1);
					}
				}
				// The selected node is expanded and reselected after the loop even when every name
				// was skipped.
				selectNode.IsExpanded = true;
				SelectNode(selectNode);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Removes the selected workspace entry from its parent container; the workspace definition
		/// itself stays in the view manager.
		/// </summary>
		private void CmRemoveWorkSpace(PresentationEvent ev)
		{
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				PrideRen.AlfaExplNode wsNode = base.SelectedNode;
				PrideRen.AlfaExplNode parentNode = wsNode.Parent as PrideRen.AlfaExplNode;
				// Under an explorer node definition the entry is removed by type and name, and the
				// parent node is rescanned rather than the single node being removed.
				if (parentNode.Tag is AlfaExplNodeDef)
				{
					// `as` yields null when the Tag is not a view entry; then entry.Name throws,
					// and the exception ends up in `state`.
					AlfaViewEntry entry = wsNode.Tag as AlfaViewEntry;
					AlfaExplNodeDef nodeDef = (AlfaExplNodeDef)parentNode.Tag;
					AlfaExplorerDef explorerDef = (AlfaExplorerDef)parentNode.Parent.Tag;
					nodeDef.Entries.Remove(AlfaViewEntry.Types.Workspace, entry.Name);
					SetChanges(explorerDef);
					RescanExplorerClassNode(parentNode);
				}
				else if (wsNode.Tag is AlfaViewEntry)
				{
					AlfaViewEntry entry1 = (AlfaViewEntry)wsNode.Tag;
					// This branch assumes that a view-entry node always sits under an object view;
					// any other parent makes the cast throw.
					AlfaObjectViewDef view = (AlfaObjectViewDef)parentNode.Tag;
					ArrayExtensions.RemoveObject(view.Entries, entry1);
					SetChanges(view);
					wsNode.Remove();
				}
				SelectNode(parentNode);
				parentNode.IsExpanded = true;
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Removes the selected view entry from whichever container owns it: an explorer node
		/// definition, an object view, or a workspace entry node.
		/// </summary>
		private void CmRemoveView(PresentationEvent ev)
		{
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				PrideRen.AlfaExplNode viewNode = base.SelectedNode;
				AlfaViewEntry entry = (AlfaViewEntry)viewNode.Tag;
				PrideRen.AlfaExplNode parentNode = viewNode.Parent as PrideRen.AlfaExplNode;
				if (parentNode.Tag is AlfaExplNodeDef)
				{
					AlfaExplNodeDef nodeDef = (AlfaExplNodeDef)parentNode.Tag;
					AlfaExplorerDef explorerDef = (AlfaExplorerDef)parentNode.Parent.Tag;
					nodeDef.Entries.Remove(entry);
					SetChanges(explorerDef);
				}
				else
				{
					if (parentNode.Tag is AlfaObjectViewDef)
					{
						AlfaObjectViewDef view = (AlfaObjectViewDef)parentNode.Tag;
						ArrayExtensions.RemoveObject(view.Entries, entry);
						SetChanges(view);
						// Only under a public object view does removing a workspace entry also
						// delete the workspace definition, both from WorkSpaces and through
						// RemoveObject.
						if (view.IsPublic && entry.Type == AlfaViewEntry.Types.Workspace)
						{
							AlfaWorkSpaceDef ws = viewManager.GetWorkSpaceDef(entry.Name);
							if (ws != null)
							{
								viewManager.WorkSpaces.Remove(ws);
								viewManager.RemoveObject(ws);
							}
						}
					}
					else
					{
						// The third case covers an entry that sits under a workspace node;
						// GetWorkspace resolves that node to its definition.
						if (IsViewEntryWorkspace(parentNode))
						{
							AlfaWorkSpaceDef ws1 = GetWorkspace(parentNode);
							ArrayExtensions.RemoveObject(ws1.Entries, entry);
							SetChanges(ws1);
						}
					}
				}
				// The tree node is removed and the parent reselected in every branch, including a
				// parent of none of the three kinds.
				viewNode.Remove();
				SelectNode(parentNode);
				parentNode.IsExpanded = true;
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Adds graphic-view entries for the named views to the selected workspace or object view.
		/// </summary>
		private void CmAddGraphicViews(PresentationEvent ev)
		{
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				AlfaStrArray strArray = base.ModelSource.Context.GetStrArrayValue(tmpInstance, "StringArray");
				if ((((List<string>)strArray).Count == 0))
				{
					return;
				}
				PrideRen.AlfaExplNode selectNode = base.SelectedNode;
				// A workspace target may be the workspace definition itself or a workspace entry
				// node; GetWorkspace resolves either case.
				if ((selectNode.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(selectNode)))
				{
					AlfaWorkSpaceDef ws = GetWorkspace(selectNode);
					if ((ws != null))
					{
						AlfaViewEntryArray entries = new AlfaViewEntryArray();
						int i = 0;
						for (; (i < ((List<string>)strArray).Count); i++)
						{
							// Names that resolve to no view are skipped, and views already present
							// as graphic-view entries in the container are not added again.
							AlfaViewDef view = viewManager.Views.FindByName(((List<string>)strArray)[i]);
							if ((view != null))
							{
								AlfaViewEntry viewEntry = ws.Entries.Find(AlfaViewEntry.Types.GraphicView, view.Name);
								if ((viewEntry == null))
								{
									viewEntry = new AlfaViewEntry(view.Name, AlfaViewEntry.Types.GraphicView);
									// New entries take the container's accessibility, so a public
									// workspace produces public entries.
									viewEntry.Accessibility = ws.Accessibility;
									entries.Add(viewEntry);
								}
							}
						}
						// Adjoin, SetChanges and the rescan run only when at least one entry is
						// new, while the node is reselected and expanded either way.
						if ((entries.Count > 0))
						{
							ws.Entries.Adjoin(entries);
							SetChanges(ws);
							RescanWorkSpaceNode(selectNode, ws);
						}
						SelectNode(selectNode);
						selectNode.IsExpanded = true;
					}
				}
				else
				{
					if ((base.SelectedNode.Tag is AlfaObjectViewDef))
					{
						AlfaObjectViewDef objView = GetObjectView(selectNode);
						if ((objView != null))
						{
							AlfaViewEntryArray entries = new AlfaViewEntryArray();
							int i = 0;
							for (; (i < ((List<string>)strArray).Count); i++)
							{
								AlfaViewDef view = viewManager.Views.FindByName(((List<string>)strArray)[i]);
								if ((view != null))
								{
									AlfaViewEntry viewEntry = objView.Entries.Find(AlfaViewEntry.Types.GraphicView, view.Name);
									if ((viewEntry == null))
									{
										viewEntry = new AlfaViewEntry(view.Name, AlfaViewEntry.Types.GraphicView);
										viewEntry.Accessibility = objView.Accessibility;
										entries.Add(viewEntry);
									}
								}
							}
							if ((entries.Count > 0))
							{
								objView.Entries.Adjoin(entries);
								SetChanges(objView);
								RescanObjectViewNode(selectNode, objView);
							}
							// Unlike the workspace branch, the object-view branch ends with
							// PrepareTreeUpdate instead of SelectNode.
							PrepareTreeUpdate(selectNode, objView);
						}
					}
				}
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Adds one report entry per name to the selected object view or workspace entry node, with
		/// no check for existing entries.
		/// </summary>
		private void CmAddReports(PresentationEvent ev)
		{
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				AlfaStrArray strArray = base.ModelSource.Context.GetStrArrayValue(tmpInstance, "StringArray");
				if ((((List<string>)strArray).Count == 0))
				{
					return;
				}
				PrideRen.AlfaExplNode selectNode = base.SelectedNode;
				PrideRen.AlfaExplNode objViewNode = GetObjectViewNode(selectNode);
				int i = 0;
				for (; (i < ((List<string>)strArray).Count); i++)
				{
					AlfaViewEntry reportEntry = new AlfaViewEntry(((List<string>)strArray)[i], AlfaViewEntry.Types.Report);
					// Light mode makes the entry public, but the object-view branch then
					// overwrites that with the view's own accessibility, so light mode matters
					// only for workspaces.
					if ((base.IsDesignLightMode))
					{
						reportEntry.Accessibility = AlfaAccessibility.Public;
					}
					if ((selectNode.Tag is AlfaObjectViewDef))
					{
						AlfaObjectViewDef objView = (AlfaObjectViewDef)selectNode.Tag;
						reportEntry.Accessibility = objView.Accessibility;
						objView.Entries.Adjoin(reportEntry);
						SetChanges(objView);
						// The rescan and tree update run once per name, inside the loop.
						RescanObjectViewNode(selectNode, objView);
						PrepareTreeUpdate(selectNode, objView);
					}
					else
					{
						if (IsViewEntryWorkspace(selectNode))
						{
							AlfaWorkSpaceDef ws = GetWorkspace(selectNode);
							ws.Entries.Adjoin(reportEntry);
							SetChanges(ws);
							RescanWorkSpaceNode(selectNode, ws);
							PrepareTreeUpdate(selectNode, ws);
						}
					}
				}
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Creates a graphic view with a unique name based on "View" and links it into the selected
		/// workspace or object view.
		/// </summary>
		private void CmNewGraphicView(PresentationEvent ev)
		{
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				PrideRen.AlfaExplNode parentNode = base.SelectedNode;
				AlfaViewDef view = new AlfaViewDef();
				view.Name = viewManager.GetViewUniqueName("View");
				view.Guid = AlfaGuid.New();
				view.Type = AlfaViewDef.Types.GraphicView;
				if(base.IsDesignLightMode){
				view.Accessibility = AlfaAccessibility.Public;
				view.Visibility = Visibility.Visible;
				}
				viewManager.Views.Add(view);
				viewManager.Views.Sort();
				// The new view is marked changed on its own, then the container is marked after
				// the entry is added.
				SetChanges(view);
				// When the node is neither a workspace nor an object view, the view stays
				// registered in Views without any entry.
				if (parentNode.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(parentNode))
				{
					AlfaWorkSpaceDef ws = GetWorkspace(parentNode);
					AlfaViewEntry viewEntry = ws.Entries.AddGraphicView(view.Name);
					SetChanges(ws);
					RescanWorkSpaceNode(parentNode, viewEntry);
					PrepareTreeUpdate(parentNode, viewEntry);
				}
				else
				{
					if (parentNode.Tag is AlfaObjectViewDef)
					{
						AlfaObjectViewDef objView = (AlfaObjectViewDef)parentNode.Tag;
						AlfaViewEntry viewEntry = objView.Entries.AddGraphicView(view.Name);
						SetChanges(objView);
						RescanObjectViewNode(parentNode, viewEntry);
						PrideRen.AlfaExplNode selectNode = base.SelectedNode;
						PrepareTreeUpdate(parentNode, viewEntry);
					}
				}
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Adds a cockpit to the selected object view; a Tag of any other type makes the cast
		/// throw, and the error goes to `state`.
		/// </summary>
		private void CmNewObjectCockpit(PresentationEvent ev)
		{
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				PrideRen.AlfaExplNode parentNode = base.SelectedNode;
				AlfaObjectViewDef view = (AlfaObjectViewDef)parentNode.Tag;
				AlfaObjectCockpitDef cockpit = new AlfaObjectCockpitDef();
				cockpit.Name = view.GetUniqueCockpitName();
				cockpit.ClassName = view.ClassName;
				view.Cockpits.Add(cockpit);
				cockpit.ObjectView = view.Name;
				// The solution options decide whether the default view definition of the new
				// cockpit uses the GUI scheme style.
				SolutionOptions options = SolutionOptionsManager.GetOptions(ms.Context);
				cockpit.ViewDef = cockpit.CreateDefaultViewDef(view.Accessibility, options.UseGUISchemeStyleForNewCockpits);
				// Owner links are set so that the view definition points to the cockpit and the
				// cockpit points to its object view.
				cockpit.ViewDef.OwnerTag = cockpit;
				cockpit.ViewDef.ClassName = cockpit.ClassName;
				cockpit.OwnerTag = view;
				SetChanges(view);
				CreateObjectCockpitNode(parentNode, cockpit, cockpit);
				PrepareTreeUpdate(parentNode, cockpit);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Copies the selected object view into a new public, visible object view with its own
		/// copies of the workspaces it references.
		/// </summary>
		private void CmNewObjectViewAsCopy(PresentationEvent ev)
		{
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				AlfaObjectViewDef sourceObjView = (AlfaObjectViewDef)base.SelectedNode.Tag;
				AlfaObjectViewDef newObjView = new AlfaObjectViewDef(sourceObjView);
				// OriginalObjectView always names the first view in a chain of copies. Copying "A"
				// gives a copy whose origin is "A", and copying that copy again gives "A" as well.
				if ((sourceObjView.OriginalObjectView != ""))
				{
					newObjView.OriginalObjectView = sourceObjView.OriginalObjectView;
				}
				else
				{
					newObjView.OriginalObjectView = sourceObjView.Name;
				}
				newObjView.Accessibility = AlfaAccessibility.Public;
				newObjView.Visibility = Visibility.Visible;
				newObjView.Name = newObjView.Name;
				newObjView.Name = viewManager.GetObjectViewUniqueName(newObjView.Name);
				newObjView.TechInfo.ChangeTechInfoAsCreated(false);
				viewManager.ObjectViews.Add(newObjView);
				// The loop runs backwards because RemoveAt happens inside it; a forward loop would
				// skip the entry after each removal.
				for (int i = (newObjView.Entries.Count - 1); (i >= 0); i--)
				{
					newObjView.Entries[i].Accessibility = AlfaAccessibility.Public;
					if (newObjView.Entries[i].Type == AlfaViewEntry.Types.Workspace)
					{
						// Workspace entries whose workspace is missing are dropped. Each existing
						// workspace is copied under a unique name, made public, and the entry is
						// renamed to the copy, so the new view shares no workspace with its
						// source.
						AlfaWorkSpaceDef ws = viewManager.GetWorkSpaceDef(newObjView.Entries[i].Name);
						if (ws == null)
						{
							newObjView.Entries.RemoveAt(i);
						}
						else
						{
							AlfaWorkSpaceDef newWS = new AlfaWorkSpaceDef(ws);
							newWS.TechInfo.ChangeTechInfoAsCreated(false);
							newWS.Name = newWS.Name;
							newWS.Name = viewManager.GetWorkSpaceUniqueName(newWS.Name);
							newWS.Accessibility = AlfaAccessibility.Public;
							newWS.Visibility = Visibility.Visible;
							int k = 0;
							for (; (k < newWS.Entries.Count); k++)
							{
								newWS.Entries[k].Accessibility = AlfaAccessibility.Public;
							}
							viewManager.WorkSpaces.Add(newWS);
							newObjView.Entries[i].Name = newWS.Name;
						}
					}
				}
				// All controls of every cockpit view definition become public and visible;
				// cockpits without a view definition are skipped.
				for (int i = 0; (i < newObjView.Cockpits.Count); i++)
				{
					if ((newObjView.Cockpits[i].ViewDef != null))
					{
						List<AlfaControlDef> controlDefs = newObjView.Cockpits[i].ViewDef.GetAllControls();
						int j = 0;
						for (; (j < controlDefs.Count); j++)
						{
							controlDefs[j].Accessibility = AlfaAccessibility.Public;
							controlDefs[j].Visibility = Visibility.Visible;
						}
					}
				}
				SetChanges(newObjView);
				RescanObjectViews(newObjView);
				PrepareTreeUpdate(objectViewRoot, newObjView);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Adds an attribute section, a Profile entry with an empty profile, to the selected object
		/// view.
		/// </summary>
		private void CmNewAttributeSection(PresentationEvent ev)
		{
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				PrideRen.AlfaExplNode selectNode = base.SelectedNode;
				if (selectNode.Tag is AlfaObjectViewDef)
				{
					AlfaObjectViewDef view = (AlfaObjectViewDef)selectNode.Tag;
					AlfaViewEntry viewEntry = new AlfaViewEntry();
					viewEntry.Name = "Attribute Section";
					viewEntry.Type = AlfaViewEntry.Types.Profile;
					viewEntry.Profile = new ObjectProfileDef();
					// Inserting at index 0 puts the section ahead of every existing entry of the
					// view.
					view.Entries.Insert(0, viewEntry);
					SetChanges(view);
					RescanObjectViewNode(selectNode, viewEntry);
					PrepareTreeUpdate(selectNode, viewEntry);
				}
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Adds a group to the profile of the selected view entry; the owning object view node is
		/// found so that the view can be marked changed.
		/// </summary>
		private void CmNewProfileGroup(PresentationEvent ev)
		{
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				PrideRen.AlfaExplNode selectNode = base.SelectedNode;
				PrideRen.AlfaExplNode viewNode = GetObjectViewNode(selectNode);
				AlfaObjectViewDef view = (AlfaObjectViewDef)viewNode.Tag;
				AlfaViewEntry viewEntry = (AlfaViewEntry)selectNode.Tag;
				// Entries without a profile are left unchanged and produce no tree update.
				if (viewEntry.Profile != null)
				{
					ProfileGroupDef pGroup = new ProfileGroupDef();
					pGroup.Caption = "New Group";
					viewEntry.Profile.Entries.Add(pGroup);
					SetChanges(view);
					RescanProfileNode(selectNode, pGroup);
					PrepareTreeUpdate(selectNode, pGroup);
				}
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Adds a property either to the selected entry's profile or to the selected profile group.
		/// </summary>
		private void CmNewProfileProperty(PresentationEvent ev)
		{
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				PrideRen.AlfaExplNode selectNode = base.SelectedNode;
				PrideRen.AlfaExplNode viewNode = GetObjectViewNode(selectNode);
				AlfaObjectViewDef view = (AlfaObjectViewDef)viewNode.Tag;
				ProfilePropertyDef pProperty = new ProfilePropertyDef();
				pProperty.Caption = "New Property";
				if (selectNode.Tag is AlfaViewEntry)
				{
					((AlfaViewEntry)selectNode.Tag).Profile.Entries.Add(pProperty);
				}
				else
				{
					if (selectNode.Tag is ProfileGroupDef)
					{
						((ProfileGroupDef)selectNode.Tag).Entries.Add(pProperty);
						// For a group the node moves up to the profile node, so the rescan below
						// rebuilds the whole profile branch.
						selectNode = selectNode.Parent as PrideRen.AlfaExplNode;
					}
				}
				// A Tag of neither type leaves the property attached nowhere, but the view is
				// still marked changed and rescanned.
				SetChanges(view);
				RescanProfileNode(selectNode, pProperty);
				PrepareTreeUpdate(selectNode, pProperty);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		private void CmNewEditView(PresentationEvent ev)
		{
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				PrideRen.AlfaExplNode selectNode = base.SelectedNode;
				string grp = "";
				// Only a node whose Tag is the string "GROUP" supplies a group name, taken from
				// the node text; any other node gives the empty group.
				if (selectNode.Tag is string && ((string)selectNode.Tag).ToString() == "GROUP")
				{
					grp = selectNode.Text;
				}
				// An empty class name means the unique name starts from the base "Dialog".
				AlfaViewDef newView = CreateEditView("", grp);
				RescanEditViews(newView);
				SetChanges(newView);
				PrepareTreeUpdate(editViewRoot, newView);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Builds and registers an instance-editor view; SetChanges is left to the caller. A class
		/// name "Order" gives the base name "OrderDialog" for the unique-name lookup.
		/// </summary>
		public AlfaViewDef CreateEditView(string aClassName, string aGroup)
		{
			AlfaViewManager viewManager = base.ModelSource.ViewManager;
			AlfaViewDef view = new AlfaViewDef();
			view.Type = AlfaViewDef.Types.InstanceEditor;
			view.ClassName = aClassName;
			view.Name = viewManager.GetEditViewUniqueName(aClassName + "Dialog");
			view.Guid = AlfaGuid.New();
			view.Group = aGroup;
			viewManager.EditViews.Add(view);
			viewManager.EditViews.Sort();
			return view;
		}

		/// <summary>
		/// Creates a widget and its view, then rescans the widget branch and marks the new view
		/// changed.
		/// </summary>
		private void CmNewWidget(PresentationEvent ev)
		{
			state.Clear();
			if (base.SelectedNode == null)
			{
				return;
			}
			try
			{
				AlfaViewManager viewManager = base.ModelSource.ViewManager;
				PrideRen.AlfaExplNode selectNode = base.SelectedNode;
				AlfaViewDef newView = CreateWidget();
				RescanWidgets(newView);
				SetChanges(newView);
				PrepareTreeUpdate(widgetRoot, newView);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Wraps a new public widget-type view in an AlfaWidget, links the view back to the widget
		/// through OwnerTag, registers and sorts the widgets, and returns the view, not the widget.
		/// </summary>
		private QuanoLix.AlfaViewDef CreateWidget()
		{
			AlfaViewManager viewManager = ms.ViewManager;
			AlfaViewDef view = new AlfaViewDef() { Type = AlfaViewDef.Types.Widget };
			view.Name = viewManager.GetWidgetUniqueName("widget");
			view.Accessibility = AlfaAccessibility.Public;
			view.TechInfo.ChangeTechInfoAsCreated(false);
			AlfaWidget widget = new AlfaWidget() { Type = AlfaWidget.Types.View };
			widget.SetFromView(view);
			view.OwnerTag = widget;
			viewManager.Widgets.Add(widget);
			viewManager.Widgets.Sort();
			return view;
		}
	}
}
