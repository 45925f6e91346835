/*
 * Implements the tree commands of a presentation-model designer that add, copy and remove
 * workspaces, graphic views, reports, cockpits, content areas, attribute sections and profile
 * groups. Most handlers start from SelectedNode and branch on the type of its Tag, or its parent's
 * Tag: an explorer node definition, a content area (AlfaObjectViewDef) or a workspace. They then
 * change the ViewManager collections or the owning definition's Entries and call SetChanges on
 * that owner. Last, they rebuild or insert tree nodes and call PrepareTreeUpdate or SelectNode.
 * Nearly every handler clears the shared `state` first and routes any exception into
 * state.SetError, and design light mode makes newly created items public and visible.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;


using QuanoLix;
using AlfaCore;

using PrideRen;
using PrideRen.Expand;
using MibeNor;
using PrideRen.DesignSupport;

namespace ZendeLin.Expand
{
	public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
	{
		#region Workspaces

		//-------------------------------- Workspace Creating (1st Level) ------------------------------------------
		private void CmNewWorkSpace(PresentationEvent ev)
		{
			// Clearing first means only this command's failure is reported; with no selection the
			// command silently does nothing.
			state.Clear();
			if (SelectedNode == null)
				return;
			try
			{
				AlfaViewManager vm = ModelSource.ViewManager;
				AlfaWorkSpaceDef workspace = new AlfaWorkSpaceDef();
				// The entry added below refers to the workspace by name, so the name must be
				// settled before AddWorkspace is called.
				workspace.Name = vm.GetWorkSpaceUniqueName("WorkSpace");
				workspace.Guid = AlfaGuid.New();
				vm.WorkSpaces.Add(workspace);
				// The collection is re-sorted after each insertion, so code reading vm.WorkSpaces
				// sees it ordered.
				vm.WorkSpaces.Sort();

				AlfaExplNode destNode = SelectedNode;
				AlfaExplNode newNode = null;

				// For an explorer node, the parent node's tag is the explorer definition, and that
				// is what gets marked changed rather than the node definition itself.
				if (destNode.Tag is AlfaExplNodeDef)
				{
					AlfaExplNodeDef explNode = (AlfaExplNodeDef)destNode.Tag;
					AlfaExplorerDef explDef = (AlfaExplorerDef)destNode.Parent.Tag;

					AlfaViewEntry entry = explNode.Entries.AddWorkspace(workspace.Name);
					SetChanges(explDef);

					// The third argument differs between branches: the workspace definition here,
					// the view entry itself in the content-area branch.
					newNode = CreateViewEntryNode(destNode, entry, workspace);
				}
				if (destNode.Tag is AlfaObjectViewDef)
				{
					AlfaObjectViewDef def = (AlfaObjectViewDef)destNode.Tag;
					// A workspace attached to a public content area, or created in light mode, is
					// made public and visible to match.
					if (IsDesignLightMode || def.IsPublic)
					{
						workspace.Accessibility = AlfaAccessibility.Public;
						workspace.Visibility = QuanoLix.Visibility.Visible;
					}

					AlfaViewEntry entry = def.Entries.AddWorkspace(workspace.Name);
					SetChanges(def);
					newNode = CreateViewEntryNode(destNode, entry, entry);
				}

				// If the tag matched neither type, no tree node is created, but the workspace
				// remains in vm.WorkSpaces.
				if (newNode != null)
					PrepareTreeUpdate(destNode, newNode.Tag);
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		private void CmAddWorkSpaces(PresentationEvent ev)
		{
			state.Clear();
			if (SelectedNode == null)
				return;
			try
			{
				AlfaViewManager vm = ModelSource.ViewManager;
				// The names chosen for this command are read from the "StringArray" value of
				// tmpInstance; an empty list ends the command with no change.
				AlfaStrArray workspaceNames = ModelSource.Context.GetStrArrayValue(tmpInstance, "StringArray");

				if (workspaceNames.Count == 0)
					return;

				// parentNode is used only in the explorer branch, where its tag is the explorer
				// definition to mark changed.
				AlfaExplNode parentNode = SelectedNode.Parent as AlfaExplNode;
				AlfaExplNode newNode = SelectedNode;

				for (int i = 0; i < workspaceNames.Count; i++)
				{
					var relName = workspaceNames[i];
					// Names with no matching workspace in the view manager are skipped without
					// error.
					AlfaWorkSpaceDef def = vm.WorkSpaces.FindByName(relName);
					if (def != null)
					{
						if (newNode.Tag is AlfaExplNodeDef)
						{
							AlfaExplNodeDef explNode = (AlfaExplNodeDef)newNode.Tag;
							AlfaExplorerDef  explDef = (AlfaExplorerDef)parentNode.Tag;

							// A workspace already listed on the explorer node is not added twice;
							// with names [A, A], the second A finds the first entry and is
							// skipped.
							if (!(explNode.Entries.IndexOf(AlfaViewEntry.Types.Workspace, def.Name) != -1))
							{
								AlfaViewEntry entry = explNode.Entries.AddWorkspace(def.Name);
								SetChanges(explDef);
								CreateViewEntryNode(newNode, entry, def);
							}
						}

						if (newNode.Tag is AlfaObjectViewDef)
						{
							AlfaObjectViewDef def2 = (AlfaObjectViewDef)newNode.Tag;
							if (!def2.Entries.Contains(AlfaViewEntry.Types.Workspace, def.Name))
							{
								// In light mode the content area gets a new public, visible
								// workspace built from the chosen one under a unique name, and the
								// entry refers to that new workspace instead.
								if ( IsDesignLightMode)
								{
									//Generate unique name
									def = new AlfaWorkSpaceDef(def);
									def.Name = def.Name;
									def.Name = vm.GetWorkSpaceUniqueName(def.Name);
									def.Accessibility = AlfaAccessibility.Public;
									def.Visibility = QuanoLix.Visibility.Visible;
									vm.WorkSpaces.Add(def);
								}

								AlfaViewEntry entry = def2.Entries.AddWorkspace(def.Name);
								SetChanges(def2);
								CreateViewEntryNode(newNode, entry, entry);
							}
						}
					}
				}
				// The selected node is expanded and reselected even if every name was skipped.
				newNode.IsExpanded = true;
				SelectNode(newNode);
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		//-------------------------------- Workspace/View removing (2nd level) ------------------------------------------

		private void CmRemoveWorkSpace(PresentationEvent ev)
		{
			state.Clear();
			if (SelectedNode == null)
				return;
			try
			{
				AlfaViewManager vm = ModelSource.ViewManager;

				AlfaExplNode node  = SelectedNode;
				AlfaExplNode pNode = node.Parent as AlfaExplNode;

				// Under an explorer node the entry is removed by type and name, and the whole
				// explorer class node is rescanned. Under a content area only the single tree node
				// is removed. In both branches the workspace definition stays in the view manager.
				if (pNode.Tag is AlfaExplNodeDef)
				{
					AlfaViewEntry     entry = node.Tag as AlfaViewEntry;
					AlfaExplNodeDef explNode = (AlfaExplNodeDef)pNode.Tag;
					AlfaExplorerDef  explDef = (AlfaExplorerDef)pNode.Parent.Tag;

					explNode.Entries.Remove(AlfaViewEntry.Types.Workspace, entry.Name);
					SetChanges(explDef);
					RescanExplorerClassNode(pNode);
				}
				else if (node.Tag is AlfaViewEntry)
				{
					AlfaViewEntry entry     = (AlfaViewEntry)node.Tag;
					AlfaObjectViewDef def   = (AlfaObjectViewDef)pNode.Tag;
					ArrayExtensions.RemoveObject(def.Entries, entry);
					SetChanges(def);

					node.Remove();
				}

				// Selection moves to the parent because the removed node no longer exists.
				SelectNode(pNode);
				pNode.IsExpanded = true;
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		private void CmRemoveView(PresentationEvent ev)
		{
			state.Clear();
			if (SelectedNode == null)
				return;
			try
			{
				AlfaViewManager vm = ModelSource.ViewManager;
				AlfaExplNode node = SelectedNode;
				// The selected node's tag must be a view entry; any other tag makes this cast
				// throw, and the error lands in state.
				AlfaViewEntry entry  = (AlfaViewEntry)node.Tag;
				AlfaExplNode pNode = node.Parent as AlfaExplNode;

				if (pNode.Tag is AlfaExplNodeDef)
				{
					AlfaExplNodeDef explNode = (AlfaExplNodeDef)pNode.Tag;
					AlfaExplorerDef  explDef = (AlfaExplorerDef)pNode.Parent.Tag;

					// Here the entry object itself is removed, unlike CmRemoveWorkSpace, which
					// removes by type and name.
					explNode.Entries.Remove(entry);
					SetChanges(explDef);
				}
				else if (pNode.Tag is AlfaObjectViewDef)
				{
					AlfaObjectViewDef def  = (AlfaObjectViewDef)pNode.Tag;
					ArrayExtensions.RemoveObject(def.Entries, entry);
					SetChanges(def);

					// Only for public content areas does removing a workspace entry also delete
					// the workspace definition, both from vm.WorkSpaces and through
					// vm.RemoveObject.
					if ( def.IsPublic && (entry.Type == AlfaViewEntry.Types.Workspace) )
					{
						AlfaWorkSpaceDef wdef = vm.GetWorkSpaceDef(entry.Name);
						if ( wdef != null )
						{
							vm.WorkSpaces.Remove(wdef);
							vm.RemoveObject(wdef);
						}
					}
				}
				else if (IsViewEntryWorkspace(pNode))
				{
					AlfaWorkSpaceDef def = GetWorkspace(pNode);
					ArrayExtensions.RemoveObject(def.Entries, entry);
					SetChanges(def);
				}
				// The tree node is removed and the parent selected even when none of the three
				// branches matched.
				node.Remove();
				SelectNode(pNode);
				pNode.IsExpanded = true;
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		//------------------------------- Graphic View & Report Creating (2nd level) ------------------------------------------

		private void CmAddGraphicViews(PresentationEvent ev)
		{
			state.Clear();
			if (SelectedNode == null)
				return;
			try
			{
				AlfaViewManager vm = ModelSource.ViewManager;
				AlfaStrArray viewNames = ModelSource.Context.GetStrArrayValue(tmpInstance, "StringArray");

				if (viewNames.Count == 0)
					return;
				AlfaExplNode newNode = SelectedNode;
				// GetWorkspace resolves both a workspace definition tag and a workspace view entry
				// to the definition. The early return below keeps the content-area branch from
				// running as well.
				if (newNode.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(newNode))
				{
					var workspace = GetWorkspace(newNode);
					if (workspace != null)
					{
						// New entries are gathered first and adjoined in one step, so there is a
						// single SetChanges and rescan. For example, with names [V1, V2] and V1
						// already present as a graphic view, only V2 is added.
						var newEntries = new AlfaViewEntryArray();
						
						for (int i = 0; i < viewNames.Count; i++)
						{
							var relName = viewNames[i];
							var def = vm.Views.FindByName(relName);
							if (def != null)
							{
								var existingEntry = workspace.Entries.Find(AlfaViewEntry.Types.GraphicView, def.Name);
								if (existingEntry == null)
								{
									var entry = new AlfaViewEntry(def.Name, AlfaViewEntry.Types.GraphicView);
									// Each new entry copies the accessibility of the workspace
									// that holds it.
									entry.Accessibility = workspace.Accessibility;
									newEntries.Add(entry);
								}
							}
						}
						if (newEntries.Count > 0)
						{
							workspace.Entries.Adjoin(newEntries);
							SetChanges(workspace);
							RescanWorkSpaceNode(newNode, workspace);
						}
						SelectNode(newNode);
						newNode.IsExpanded = true;
					}
					return;
				}

				if (SelectedNode.Tag is AlfaObjectViewDef)
				{
					AlfaObjectViewDef def = GetContentArea(newNode);
					if (def != null)
					{
						var newEntries = new AlfaViewEntryArray();

						for (int i = 0; i < viewNames.Count; i++)
						{
							var relName = viewNames[i];
							var viewDef = vm.Views.FindByName(relName);
							if (viewDef != null)
							{
								var existingEntry = def.Entries.Find(AlfaViewEntry.Types.GraphicView, viewDef.Name);
								if (existingEntry == null)
								{
									var entry = new AlfaViewEntry(viewDef.Name, AlfaViewEntry.Types.GraphicView);
									// Each new entry copies the content area's accessibility.
									entry.Accessibility = def.Accessibility;
									newEntries.Add(entry);
								}
							}
						}
						if (newEntries.Count > 0)
						{
							def.Entries.Adjoin(newEntries);
							SetChanges(def);
							PresentationModelDesignerHelpers.RescanContentAreaNode(this, newNode, def);
						}
						// PrepareTreeUpdate runs even when no new entry was added.
						PrepareTreeUpdate(newNode, def);
					}
				}
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		private void CmAddReports(PresentationEvent ev)
		{
			state.Clear();
			if (SelectedNode == null)
				return;
			try
			{
				AlfaViewManager vm = ModelSource.ViewManager;
				AlfaStrArray reportNames = ModelSource.Context.GetStrArrayValue(tmpInstance, "StringArray");

				if (reportNames.Count == 0)
					return;

				AlfaExplNode newNode = SelectedNode;
				var contentAreaNode = GetContentAreaNode(newNode);
				// The content area node is checked only in debug builds.
				Debug.Assert( contentAreaNode != null );

				// Report names are not looked up in the view manager. Each selected name becomes a
				// new Report entry, and the tree is rescanned once per name.
				for ( int i = 0; i < reportNames.Count; i ++ )
				{
					var repName = reportNames[i];
					var entry = new AlfaViewEntry(repName, AlfaViewEntry.Types.Report);
					if ( IsDesignLightMode )
						entry.Accessibility = AlfaAccessibility.Public;
				
					if (newNode.Tag is AlfaObjectViewDef)
					{
						var def = (AlfaObjectViewDef)newNode.Tag;
						// In the content-area branch the entry takes the content area's
						// accessibility, replacing the light-mode public setting. In the workspace
						// branch that setting is kept.
						entry.Accessibility = def.Accessibility;
						def.Entries.Adjoin(entry);
						SetChanges(def);
						PresentationModelDesignerHelpers.RescanContentAreaNode(this, newNode, def);
						PrepareTreeUpdate(newNode, def);
					}
					else if (IsViewEntryWorkspace(newNode))
					{
						var def = GetWorkspace(newNode);
						def.Entries.Adjoin(entry);
						SetChanges(def);
						RescanWorkSpaceNode(newNode, def);
						PrepareTreeUpdate(newNode, def);
					}
				}
				
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		private void CmNewGraphicView(PresentationEvent ev)
		{
			state.Clear();
			if (SelectedNode == null)
				return;
			try
			{
				AlfaViewManager vm = ModelSource.ViewManager;
				AlfaExplNode node = SelectedNode;

				// The view is created and added to the view manager before the target is examined,
				// so it exists in vm.Views even if neither branch below matches.
				AlfaViewDef view = new AlfaViewDef();
				view.Name        = vm.GetViewUniqueName("View");
				view.Guid        = AlfaGuid.New();
				view.Type        = AlfaViewDef.Types.GraphicView;
				if (IsDesignLightMode)
				{
					view.Accessibility = AlfaAccessibility.Public;
					view.Visibility = QuanoLix.Visibility.Visible;
				}
				vm.Views.Add(view);
				vm.Views.Sort();
				SetChanges(view);

				// A workspace definition tag and a workspace view entry are both accepted;
				// GetWorkspace returns the definition in either case.
				if (node.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(node))
				{
					AlfaWorkSpaceDef def  = GetWorkspace(node);
					var entry = def.Entries.AddGraphicView(view.Name);
					SetChanges(def);

					RescanWorkSpaceNode(node, entry);
					PrepareTreeUpdate(node, entry);
				}

				else if (node.Tag is AlfaObjectViewDef)
				{
					AlfaObjectViewDef def = (AlfaObjectViewDef)node.Tag;
					var entry = def.Entries.AddGraphicView(view.Name);
					SetChanges(def);
					PresentationModelDesignerHelpers.RescanContentAreaNode(this, node, entry);
					PrepareTreeUpdate(node, entry);
				}
			}
			catch (Exception e )
			{
				state.SetError(e);
			}
		}

		private void CmTestObjectView(PresentationEvent ev)
		{
			if (SelectedNode == null)
				return;
			try
			{
				AlfaViewManager vm = ModelSource.ViewManager;
				AlfaObjectViewDef def = (AlfaObjectViewDef)SelectedNode.Tag;

				if (def != null)
				{
					// refO stays Empty in this method, so the test link carries an empty object
					// reference.
					AlfaReference refO = AlfaReference.Empty;
					// The class checks only validate: a named class must exist and have a table.
					// An empty ClassName skips both checks.
					if (!string.IsNullOrEmpty(def.ClassName))
					{
						AlfaClass cl = ms.FindClassByName(def.ClassName);
						if (cl == null)
						{
							throw new Exception(string.Format(Tr.Translate("Class '{0}' not found"), def.ClassName));
						}
						if (!cl.HasTable)
						{
							throw new Exception(string.Format(Tr.Translate("Invalid class '{0}' defined for the content area"), def.ClassName));
						}
					}

					var refProf = ms.User.CurrentProfile.Reference;
					var nameProf = ms.User.CurrentProfile.Name;
					// A current profile reference is required. The query string joins the
					// direct-invoke action with the content-area name, the user name, the object
					// reference and the profile name.
					if (!AlfaReference.IsNullOrEmpty(refProf))
					{
						string s =
							$"?{PresentationEventType.DirectActionInvoke.ToString()}={def.Name}&{DesignContextDefinitions.ParamUserName}={ms.User.Name}&{DesignContextDefinitions.
								ParamObjectReference}={refO.ToString()}&{DesignContextDefinitions.UserprofileParamName}={nameProf}";
						PresentationEvent ev2 = new PresentationEvent();
						ev2.Type =PresentationEventType.ClientScript;
						ev2.SubType = ButtonOperation.OpenDiagram;
						ev2.Arg = s;
					}
					else
					{
						throw new Exception(Tr.Translate("No Expand profile found for the current session."));
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		#endregion

		#region New Object Cockpit

		private void CmNewObjectCockpit(PresentationEvent ev)
		{
			state.Clear();
			if (SelectedNode == null)
				return;
			try
			{
				AlfaViewManager vm = ModelSource.ViewManager;
				AlfaExplNode node = SelectedNode;
				AlfaObjectViewDef def = (AlfaObjectViewDef)node.Tag;

				AlfaObjectCockpitDef cockpit    = new AlfaObjectCockpitDef();
				// The cockpit gets a name unique within this content area and is added to
				// def.Cockpits before its default view definition is created.
				cockpit.Name                    = def.GetUniqueCockpitName();
				cockpit.ClassName               = def.ClassName;
				def.Cockpits.Add(cockpit);
				cockpit.ObjectView              = def.Name;
				SolutionOptions so							= SolutionOptionsManager.GetOptions(ms.Context);
				// The solution options decide whether the default view definition uses the GUI
				// scheme style.
				cockpit.ViewDef                 = cockpit.CreateDefaultViewDef(def.Accessibility,so.UseGUISchemeStyleForNewCockpits);
				// Owner links run both ways: the view definition points to the cockpit, and the
				// cockpit points to the content area.
				cockpit.ViewDef.OwnerTag        = cockpit;
				cockpit.ViewDef.ClassName       = cockpit.ClassName;
				cockpit.OwnerTag                = def;
				// The content area is marked changed because the cockpit is stored in its Cockpits
				// collection.
				SetChanges(def);

				PresentationModelDesignerHelpers.CreateObjectCockpitNode(this, node, cockpit, cockpit);
				PrepareTreeUpdate(node, cockpit);
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		#endregion

		#region New Content Area

		protected void CmNewContentArea_ClassBased(PresentationEvent ev)
		{
			// Opens a single-selector editor for the new content area; the choices it offers are
			// published below through Globals.
			CreateEditEvent(ev, "CmNewObjectView_ClassBased", "PM_Single_Selector", DefaultEditorType.SimpleEditor, true);

			AlfaViewManager vm = ModelSource.ViewManager;
			AlfaStrArray classNames = new AlfaStrArray();
			foreach ( var cl in ms.Classes )
			{
				// In design mode every class is offered; otherwise only classes marked visible are
				// listed, sorted by name.
				if (IsDesignMode || cl.Visibility == QuanoLix.Visibility.Visible)
					classNames.Add(cl.Name);
			}
			classNames.Sort();

			Globals["PM_Selector_Range"] = classNames;
		}

		private void CmNewContentArea_ClassBased_AfterEdit(PresentationEvent ev, bool bRes)
		{
			// The chosen class name is read from the "String" value of the edited instance. A
			// blank name creates nothing, and bRes is not consulted.
			string className = ms.Context.GetStrValue(ev.ActionInfo.Instance, "String");
			if (!string.IsNullOrWhiteSpace(className))
			{
				NewObjectView(className);
			}
		}

		private void CmNewContentArea_NonClassBased(PresentationEvent ev, bool bRes)
		{
			// A content area without a class is created with an empty class name.
			NewObjectView("");
		}

		private void NewObjectView(string aClassName = "")
		{
			state.Clear();

			AlfaExplNode node = SelectedNode;
			try
			{
				AlfaViewManager vm = ModelSource.ViewManager;
				string group = "";
				// When the selected node is a group node, with the string tag "ObjectViewGroup",
				// the node's text becomes the new content area's group.
				if ( SelectedNode.Tag is string && (String)node.Tag == "ObjectViewGroup")
				{
					group = SelectedNode.Text;
				}

				AlfaObjectViewDef def = CreateObjectView(aClassName, group);
				SetChanges(def);

				PresentationModelDesignerHelpers.CreateContentAreaNode(this, SelectedNode, def, def);
				// The tree update is anchored on the content-area root, not the node that was
				// selected.
				PrepareTreeUpdate(_contentAreaRoot, def);
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		private void CmNewObjectViewAsCopy(PresentationEvent ev)
		{
			state.Clear();
			if (SelectedNode == null)
				return;
			try
			{
				AlfaViewManager vm = ModelSource.ViewManager;
				AlfaObjectViewDef oldDef = (AlfaObjectViewDef)SelectedNode.Tag;

				AlfaObjectViewDef def = new AlfaObjectViewDef(oldDef);
				// OriginalObjectView always points to the first source in a chain of copies. For
				// example, if A is copied to B (original A) and B is copied to C, C's original is
				// A.
				if (oldDef.OriginalObjectView != "")
				{
					def.OriginalObjectView = oldDef.OriginalObjectView;
				}
				else
				{
					def.OriginalObjectView = oldDef.Name;
				}
				// The copy is made public and visible under a unique name, and its tech info is
				// reset as newly created.
				def.Accessibility = AlfaAccessibility.Public;
				def.Visibility = QuanoLix.Visibility.Visible;
				def.Name = def.Name;
				def.Name = vm.GetObjectViewUniqueName(def.Name);
				def.TechInfo.ChangeTechInfoAsCreated(false);
				vm.ObjectViews.Add(def);
				// Entries are walked backwards so that RemoveAt does not shift entries the loop
				// has yet to visit.
				for (int i = def.Entries.Count - 1; i >= 0; i--)
				{
					def.Entries[i].Accessibility = AlfaAccessibility.Public;
					if (def.Entries[i].Type == AlfaViewEntry.Types.Workspace)
					{
						var oldWorkspace = vm.GetWorkSpaceDef(def.Entries[i].Name);
						// Exception fix - if someone for dev reasons removes the workspace, these objoview would contain reference to it
						if (oldWorkspace == null)
						{
							def.Entries.RemoveAt(i);
							continue;
						}

						// Each workspace entry gets a new workspace built from the old one under a
						// unique name. The entry is renamed to point to it, so the source content
						// area's workspaces are not shared.
						var newWorkspace = new AlfaWorkSpaceDef(oldWorkspace);
						newWorkspace.TechInfo.ChangeTechInfoAsCreated(false);
						newWorkspace.Name = newWorkspace.Name;
						newWorkspace.Name = vm.GetWorkSpaceUniqueName(newWorkspace.Name);
						newWorkspace.Accessibility = AlfaAccessibility.Public;
						newWorkspace.Visibility = QuanoLix.Visibility.Visible;

						for (int j = 0; j < newWorkspace.Entries.Count; j++)
							newWorkspace.Entries[j].Accessibility = AlfaAccessibility.Public;

						vm.WorkSpaces.Add(newWorkspace);

						def.Entries[i].Name = newWorkspace.Name;
					}
				}

				// Every control in every cockpit view definition of the copy is made public and
				// visible.
				for (int i = 0; i < def.Cockpits.Count; i++)
				{
					if (def.Cockpits[i].ViewDef != null)
					{
						AlfaControlDefArray controlArr = def.Cockpits[i].ViewDef.GetAllControls();
						for (int j = 0; j < controlArr.Count; j++)
						{
							controlArr[j].Accessibility = AlfaAccessibility.Public;
							controlArr[j].Visibility = QuanoLix.Visibility.Visible;
						}
					}
				}
				SetChanges(def);
				// The content-area list is rescanned instead of adding a single node.
				RescanObjectViews(def);
				PrepareTreeUpdate(_contentAreaRoot, def);
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		private void CmNewAttributeSection(PresentationEvent ev)
		{
			state.Clear();
			if (SelectedNode == null)
				return;
			try
			{
				AlfaViewManager vm = ModelSource.ViewManager;
				AlfaExplNode node = SelectedNode;

				if (node.Tag is AlfaObjectViewDef)
				{
					AlfaObjectViewDef obj = (AlfaObjectViewDef)node.Tag;

					AlfaViewEntry entry = new AlfaViewEntry();
					entry.Name = "Attribute Section";
					entry.Type = AlfaViewEntry.Types.Profile;
					entry.Profile = new ObjectProfileDef();

					// Inserting at index 0 places the attribute section ahead of all other
					// entries. It is a Profile entry with an empty profile definition.
					obj.Entries.Insert(0, entry);
					SetChanges(obj);

					PresentationModelDesignerHelpers.RescanContentAreaNode(this, node, entry);
					PrepareTreeUpdate(node, entry);
				}
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		#endregion

		#region Profile Group

		//------------------------------- Profile Group (3rd level) ------------------------------------------

		private void CmNewProfileGroup(PresentationEvent ev)
		{
			state.Clear();
			if (SelectedNode == null)
				return;
			try
			{
				AlfaViewManager vm = ModelSource.ViewManager;
				AlfaExplNode node = SelectedNode;
				// The content area is found from the selected node's ancestors, and the selected
				// node's tag must be a view entry. If that entry has no profile, nothing happens.
				AlfaObjectViewDef def = (AlfaObjectViewDef)(GetContentAreaNode(node).Tag);
				AlfaViewEntry entry = (AlfaViewEntry)node.Tag;
				if (entry.Profile != null)
				{
					ProfileGroupDef info = new ProfileGroupDef();
					info.Caption = "New Group";
					entry.Profile.Entries.Add(info);

					// The content area is marked changed because the profile group lives inside
					// one of its entries.
					SetChanges(def);

					RescanProfileNode(node, info);

					PrepareTreeUpdate(node, info);
				}
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		#endregion

	}
}
