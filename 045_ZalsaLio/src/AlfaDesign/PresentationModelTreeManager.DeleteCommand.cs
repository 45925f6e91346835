/*
 * Deletes the configuration object attached to the selected design-tree node, choosing what to do
 * from the runtime type of the node's Tag. A typical branch asks for confirmation, removes the
 * object from its owning collection or from the view manager, takes the node out of the tree
 * between BeginUpdate and EndUpdate, records the change through SetChanges, and selects the parent
 * node. Objects implementing IDefAttributes first get a usage check and warning. Once that warning
 * is accepted, a local flag suppresses the second prompt in the branches that test it. Several
 * node kinds hand the work to other CmDelete helpers, and the workspace and view branches also
 * look at the name of the command entry passed in.
 */
using System;
using QuanoLix.Widgets;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Xml.Serialization;
using BellaTra;
using AlfaCore;
using ObdaLix;
using ZendeLin;
using QuanoLix;
using AlfaWin;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace AlfaDesign
{
	public partial class PresentationModelTreeManager : DesignTreeManager
	{
		/// <summary>
		/// Command handler for the current selection. anEntry is read only for its Name in the
		/// workspace and view branches, which accept the entries named "DeleteWorkspace" and
		/// "DeleteView", and is passed on to the workspace and view helpers. With no selected node
		/// the method returns without changing anything.
		/// </summary>
		internal void CmDelete(AlfaUniEntry anEntry)
		{
			// Every branch below works on this captured node. Some branches read base.SelectedNode
			// again, which is the same node until a branch moves the selection.
			TreeNode treeNode = base.SelectedNode;
			if (treeNode == null)
			{
				return;
			}
			AlfaViewManager vM = base.VM;
			// True means a branch still has to ask before deleting. It becomes false only after
			// the IDefAttributes usage warning has been accepted, so branches that test it don't
			// ask a second time. Branches that never test it, such as explorer, explorer node,
			// button or monitor, still show their own prompt.
			bool flag = true;
			if (treeNode.Tag is IDefAttributes)
			{
				// The wait cursor covers only the usage analysis. It is set back to the default
				// before the dialog appears.
				Cursor = Cursors.WaitCursor;
				AlfaDataSet objectUsage = new AlfaMMAnalyzer(ms).GetObjectUsage(treeNode.Tag as IDefAttributes);
				string aMessage = "";
				// The wording depends on the analysis result. A non-null, non-empty usage set
				// gives the stronger "still referenced" warning. A null or empty result still
				// warns that references are possible. Declining returns before anything is
				// removed.
				if (objectUsage != null && objectUsage.Count > 0)
				{
					aMessage = Tr.Translate("This object is still referenced in other configuration objects. Deleting it might result in an inconsistent configuration. Do you want to proceed?");
				}
				else
				{
					aMessage = Tr.Translate("This object might be referenced in other configuration objects. Do you want to proceed?");
				}
				Cursor = Cursors.Default;
				if (!AlfaGui.ShowWarningYesNo(aMessage))
				{
					return;
				}
				flag = false;
			}
			// Application definitions have no prompt of their own, only the IDefAttributes warning
			// above when that applies. The definition is taken from the applications list, its
			// node is removed, SetChanges runs, and only then is RemoveObject called on the view
			// manager.
			if (treeNode.Tag is AlfaAppDef)
			{
				AlfaAppDef anAppDef = treeNode.Tag as AlfaAppDef;
				vM.Applications.RemoveObject(anAppDef);
				treeNode.Parent.Nodes.Remove(treeNode);
				SetChanges(anAppDef);
				vM.RemoveObject(anAppDef);
				return;
			}
			if (treeNode.Tag is AlfaExplorerDef)
			{
				// The parent is captured before the node is removed, because a detached TreeNode
				// no longer has a Parent. The captured parent becomes the new selection.
				TreeNode treeNode2 = treeNode.Parent;
				AlfaExplorerDef alfaExplorerDef = (AlfaExplorerDef)treeNode.Tag;
				string aMessage2 = string.Format(Tr.Translate("The explorer '{0}' will be irrevocably deleted."), alfaExplorerDef.Name);
				AlfaStrArray explorerReferences = vM.GetExplorerReferences(alfaExplorerDef.Name);
				// The list of referencing applications is appended only when there are two or more
				// names. For example, references "A" and "B" add a heading and two indented lines,
				// while a single reference adds nothing to the message.
				if (explorerReferences.Count > 1)
				{
					aMessage2 = aMessage2 + "\r\n\r\n" + Tr.Translate("This explorer is used in following applications:") + "\r\n";
					for (int i = 0; i < explorerReferences.Count; i++)
					{
						aMessage2 = aMessage2 + "    " + explorerReferences[i] + "\r\n";
					}
				}
				if (!AlfaGui.ShowWarningYesNo(aMessage2))
				{
					return;
				}
				// The explorer leaves the global explorer list. Its name is then removed from
				// every application's Explorers list, and SetChanges runs for each application
				// whether or not it listed that name.
				vM.Explorers.RemoveObject(alfaExplorerDef);
				for (int j = 0; j < vM.Applications.Count; j++)
				{
					vM.Applications[j].Explorers.Remove(alfaExplorerDef.Name);
					SetChanges(vM.Applications[j]);
				}
				// All tree work for the explorer happens in one update batch. The node is removed,
				// RescanApplications runs from the first root node, and the old parent is selected
				// and scrolled into view. RemoveObject on the view manager comes last, after
				// EndUpdate.
				BeginUpdate();
				treeNode2.Nodes.Remove(treeNode);
				RescanApplications(base.Nodes[0]);
				base.SelectedNode = treeNode2;
				treeNode2.EnsureVisible();
				EndUpdate();
				vM.RemoveObject(alfaExplorerDef);
				return;
			}
			if (treeNode.Tag is AlfaExplNodeDef)
			{
				// The owning explorer is read from the parent node's Tag. This branch therefore
				// needs an explorer node to sit directly under its AlfaExplorerDef node.
				TreeNode parent = base.SelectedNode.Parent;
				AlfaExplNodeDef alfaExplNodeDef = (AlfaExplNodeDef)base.SelectedNode.Tag;
				AlfaExplorerDef alfaExplorerDef2 = (AlfaExplorerDef)parent.Tag;
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The explorer node '{0}' will be irrevocably deleted. Are you sure that you want to delete the explorer node?"), alfaExplNodeDef.ClassName)))
				{
					return;
				}
				alfaExplorerDef2.Nodes.RemoveObject(alfaExplNodeDef);
				// After removal from the explorer's Nodes, the back-reference to the explorer is
				// cleared, so the detached definition no longer points at its former owner. The
				// explorer subtree is then rescanned from the first root node before the parent is
				// selected.
				alfaExplNodeDef.Explorer = null;
				BeginUpdate();
				RescanExplorers(base.Nodes[0], alfaExplorerDef2);
				base.SelectedNode = parent;
				parent.EnsureVisible();
				EndUpdate();
				SetChanges(alfaExplorerDef2);
				return;
			}
			if (treeNode.Tag is AlfaObjectCockpitViewEntry)
			{
				AlfaObjectCockpitViewEntry alfaObjectCockpitViewEntry = (AlfaObjectCockpitViewEntry)treeNode.Tag;
				// A cockpit view is removed only from the parent cockpit's Entries. The change is
				// recorded on the AlfaObjectViewDef one level above the cockpit node. If the user
				// declines, the method simply ends, because no other branch follows this one.
				if (AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("Are you sure that you want to remove the view {0} from the cockpit?"), alfaObjectCockpitViewEntry.Name)))
				{
					TreeNode parent2 = base.SelectedNode.Parent;
					((AlfaObjectCockpitDef)parent2.Tag).Entries.RemoveObject(alfaObjectCockpitViewEntry);
					// The object view is two levels up from the view entry: the entry's parent is
					// the cockpit, and the cockpit's parent is the object view.
					AlfaObjectViewDef anObjectView = (AlfaObjectViewDef)parent2.Parent.Tag;
					SetChanges(anObjectView);
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent2;
					base.SelectedNode.EnsureVisible();
					return;
				}
			}
			else
			{
				// The workspace branch runs only in design mode. It applies either to a workspace
				// definition node, or to a workspace view entry when the command entry is named
				// "DeleteWorkspace". GetWorkspace resolves the definition from either kind of
				// node.
				if (IsDesignMode && (treeNode.Tag is AlfaWorkSpaceDef || (IsViewEntryWorkspace(treeNode) && anEntry.Name == "DeleteWorkspace")))
				{
					AlfaWorkSpaceDef workspace = GetWorkspace(treeNode);
					if (flag)
					{
						string aMessage3 = string.Format(Tr.Translate("The workspace '{0}' will be irrevocably deleted. Are you sure that you want to delete the workspace?"), workspace.Name);
						// As with explorers, the referencing explorers are listed only when more
						// than one reference comes back. A confirmed or already-approved deletion
						// is carried out entirely by CmDeleteWorkSpace.
						AlfaStrArray workSpaceReferences = vM.GetWorkSpaceReferences(workspace.Name);
						if (workSpaceReferences.Count > 1)
						{
							aMessage3 = aMessage3 + "\r\n\r\n" + Tr.Translate("The selected workspace is used in the following explorers:") + "\r\n";
							for (int k = 0; k < workSpaceReferences.Count; k++)
							{
								aMessage3 = aMessage3 + "    " + workSpaceReferences[k] + "\r\n";
							}
						}
						if (!AlfaGui.ShowWarningYesNo(aMessage3))
						{
							return;
						}
					}
					CmDeleteWorkSpace(anEntry);
					return;
				}
				// The view branch applies to a view definition node, or to a graphic-view entry
				// when the command is named "DeleteView". Unlike the workspace branch, it does not
				// require design mode.
				if (treeNode.Tag is AlfaViewDef || (IsViewEntryGraphicView(treeNode) && anEntry.Name == "DeleteView"))
				{
					// GetGraphicView resolves the definition from either kind of node, and its
					// Name is used both for the prompt and for the reference lookup.
					AlfaViewDef graphicView = GetGraphicView(treeNode);
					if (flag)
					{
						string aMessage4 = string.Format(Tr.Translate("The view '{0}' will be irrevocably deleted."), graphicView.Name);
						AlfaStrArray viewReferences = vM.GetViewReferences(graphicView.Name);
						if (viewReferences.Count > 1)
						{
							aMessage4 = aMessage4 + "\r\n\r\n" + Tr.Translate("The selected view is used in the following configuration objects:") + "\r\n";
							for (int l = 0; l < viewReferences.Count; l++)
							{
								aMessage4 = aMessage4 + "    " + viewReferences[l] + "\r\n";
							}
						}
						if (!AlfaGui.ShowWarningYesNo(aMessage4))
						{
							return;
						}
					}
					// The helper is chosen by the numeric view type. Type 0 goes to
					// CmDeleteGraphicView. Types 1 and 2 go to CmDeleteEditorView, because
					// (uint)(type - 1) is then 0 or 1. Type 3 gives 2, and any negative value
					// wraps to a large unsigned number, so those values reach neither helper after
					// the prompt.
					AlfaViewDef.Types type = graphicView.Type;
					if (type != 0)
					{
						if ((uint)(type - 1) <= 1u)
						{
							CmDeleteEditorView(anEntry);
						}
					}
					else
					{
						CmDeleteGraphicView(anEntry);
					}
					return;
				}
				// Content repository entries are tested before the general AlfaViewEntry branch,
				// because their Tag is also cast to AlfaViewEntry. The parent is saved first
				// because CmDeleteContentRepositoryEntry removes the node.
				if (IsContentRepositoryEntry(treeNode))
				{
					AlfaViewEntry alfaViewEntry = (AlfaViewEntry)treeNode.Tag;
					TreeNode parent3 = treeNode.Parent;
					// The prompt shows the entry's Type followed by its Name. It is skipped when
					// the IDefAttributes warning has already been accepted.
					if (flag && !AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("Are you sure that you want to remove the {0} {1}?"), alfaViewEntry.Type, alfaViewEntry.Name)))
					{
						return;
					}
					CmDeleteContentRepositoryEntry(treeNode);
					base.SelectedNode = parent3;
					base.SelectedNode.EnsureVisible();
					return;
				}
				// Any other view entry follows the same pattern. The entry is confirmed unless
				// already approved, CmDeleteViewEntry does the removal, and the parent saved
				// beforehand becomes the selection.
				if (treeNode.Tag is AlfaViewEntry)
				{
					AlfaViewEntry alfaViewEntry2 = (AlfaViewEntry)treeNode.Tag;
					TreeNode parent4 = treeNode.Parent;
					if (flag && !AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("Are you sure that you want to remove the {0} {1}?"), alfaViewEntry2.Type, alfaViewEntry2.Name)))
					{
						return;
					}
					CmDeleteViewEntry(treeNode);
					base.SelectedNode = parent4;
					base.SelectedNode.EnsureVisible();
					return;
				}
				// Visibility rules are deleted without a prompt. The parent node's Tag must be the
				// AlfaViewDef that owns the rule, and that view is marked changed after the node
				// is gone.
				if (treeNode.Tag is AlfaVisibilityRule)
				{
					TreeNode parent5 = base.SelectedNode.Parent;
					AlfaVisibilityRule anObject = (AlfaVisibilityRule)treeNode.Tag;
					AlfaViewDef alfaViewDef = (AlfaViewDef)parent5.Tag;
					alfaViewDef.ControlVisibilityRules.RemoveObject(anObject);
					BeginUpdate();
					parent5.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges(alfaViewDef);
					base.SelectedNode = parent5;
					return;
				}
				if (treeNode.Tag is AlfaClassSettings)
				{
					TreeNode parent6 = base.SelectedNode.Parent;
					AlfaClassSettings alfaClassSettings = (AlfaClassSettings)base.SelectedNode.Tag;
					// If the deleted settings were the default, the first other entry with the
					// same ClassName and Stereotype becomes the default. The view manager is told
					// about the change, and if the class-settings root exists and holds that
					// entry's node, its label becomes the name plus " *". For example, with A as
					// default and B sharing its class and stereotype, deleting A shows "B *". If
					// nothing matches, no default remains.
					if (alfaClassSettings.IsDefault)
					{
						for (int m = 0; m < vM.ClassSettingsArray.Count; m++)
						{
							AlfaClassSettings alfaClassSettings2 = vM.ClassSettingsArray[m];
							if (alfaClassSettings2 != alfaClassSettings && alfaClassSettings2.ClassName == alfaClassSettings.ClassName && alfaClassSettings2.Stereotype == alfaClassSettings.Stereotype)
							{
								alfaClassSettings2.IsDefault = true;
								vM.ChangeObject(alfaClassSettings2);
								if (classSettingsRoot == null)
								{
									break;
								}
								TreeNode treeNode3 = FindNode(classSettingsRoot, alfaClassSettings2);
								if (treeNode3 == null)
								{
									break;
								}
								treeNode3.Text = alfaClassSettings2.Name + " *";
								break;
							}
						}
					}
					// The settings are removed from the class-settings list and from the view
					// manager. SetChanges then runs without an argument.
					vM.ClassSettingsArray.RemoveObject(alfaClassSettings);
					vM.RemoveObject(alfaClassSettings);
					BeginUpdate();
					parent6.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					// Each open design document is checked, and those that are ViewSchemeDesigner
					// controls are asked to Rescan after the settings are gone. Every document is
					// cast to Control first.
					for (int n = 0; n < designManager.Documents.Count; n++)
					{
						Control control = (Control)designManager.Documents[n];
						if (control is ViewSchemeDesigner)
						{
							((ViewSchemeDesigner)control).Rescan();
						}
					}
					return;
				}
				// The class-settings sub-objects below follow one pattern. The owning
				// AlfaClassSettings is resolved from the tree and marked changed before the
				// removal. The item is then taken out of its collection, the parent is selected,
				// and the node is removed. None of these branches asks for confirmation.
				AlfaClassPropSettings alfaClassPropSettings;
				if ((alfaClassPropSettings = treeNode.Tag as AlfaClassPropSettings) != null)
				{
					AlfaClassSettings classSettings = GetClassSettings(treeNode);
					SetChanges(classSettings);
					classSettings.Properties.Remove(alfaClassPropSettings);
					BeginUpdate();
					// The parent is selected before the node is removed, so the selection never
					// points at a detached node.
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				AlfaClassPropGroups alfaClassPropGroups;
				if ((alfaClassPropGroups = treeNode.Tag as AlfaClassPropGroups) != null)
				{
					AlfaClassSettings classSettings2 = GetClassSettings(treeNode);
					SetChanges(classSettings2);
					classSettings2.PropertyGroups.Remove(alfaClassPropGroups);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				ClassOperSettings classOperSettings;
				if ((classOperSettings = (treeNode.Tag as ClassOperSettings)) != null)
				{
					AlfaClassSettings classSettings3 = GetClassSettings(treeNode);
					SetChanges(classSettings3);
					classSettings3.Operations.Remove(classOperSettings);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				ClassPOSettings classPOSettings;
				if ((classPOSettings = (treeNode.Tag as ClassPOSettings)) != null)
				{
					AlfaClassSettings classSettings4 = GetClassSettings(treeNode);
					SetChanges(classSettings4);
					// Placement decides which list owns the settings. If the grandparent node
					// carries the class settings, the item is in the class's POSettings. Otherwise
					// it is removed from the parent's ClassViewSettings if the parent is one, and
					// no list is touched if the parent is neither.
					if (treeNode.Parent.Parent.Tag is AlfaClassSettings)
					{
						classSettings4.POSettings.Remove(classPOSettings);
					}
					else
					{
						ClassViewSettings classViewSettings = treeNode.Parent.Tag as ClassViewSettings;
						if (classViewSettings != null)
						{
							classViewSettings.POSettings.Remove(classPOSettings);
						}
					}
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				ClassButtonSettings classButtonSettings;
				if ((classButtonSettings = (treeNode.Tag as ClassButtonSettings)) != null)
				{
					AlfaClassSettings classSettings5 = GetClassSettings(treeNode);
					SetChanges(classSettings5);
					// A button-settings item may belong to presentation-object settings or to a
					// content area directly above it. Removal is attempted on every owner that is
					// found: the one from GetClassPOSettings and the content area in the parent
					// node's Tag.
					ClassPOSettings classPOSettings2 = GetClassPOSettings(treeNode);
					if (classPOSettings2 != null)
					{
						classPOSettings2.ButtonSettings.Remove(classButtonSettings);
					}
					ClassContentAreaSettings classContentAreaSettings = base.SelectedNode.Parent.Tag as ClassContentAreaSettings;
					if (classContentAreaSettings != null)
					{
						classContentAreaSettings.ButtonSettings.Remove(classButtonSettings);
					}
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				ClassViewSettings classViewSettings2;
				if ((classViewSettings2 = (treeNode.Tag as ClassViewSettings)) != null)
				{
					AlfaClassSettings classSettings6 = GetClassSettings(treeNode);
					SetChanges(classSettings6);
					ClassCustomEditorSettings customEditorSettings;
					// The concrete subclass chooses the list. Custom editors, editors and reports
					// are tested in that order and the first match wins. Any other
					// ClassViewSettings is removed from Views.
					if ((customEditorSettings = (classViewSettings2 as ClassCustomEditorSettings)) != null)
					{
						classSettings6.CustomEditors.Remove(customEditorSettings);
					}
					else
					{
						ClassEditorSettings editorSettings;
						if ((editorSettings = (classViewSettings2 as ClassEditorSettings)) != null)
						{
							classSettings6.Editors.Remove(editorSettings);
						}
						else
						{
							ClassReportSettings reportSettings;
							if ((reportSettings = (classViewSettings2 as ClassReportSettings)) != null)
							{
								classSettings6.Reports.Remove(reportSettings);
							}
							else
							{
								classSettings6.Views.Remove(classViewSettings2);
							}
						}
					}
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				ClassViewControlSettings classViewControlSettings;
				if ((classViewControlSettings = (treeNode.Tag as ClassViewControlSettings)) != null)
				{
					(AlfaViewDef, ClassViewSettings) viewSettings = GetViewSettings(base.SelectedNode.Parent);
					AlfaViewDef alfaViewDef2 = viewSettings.Item1;
					ClassViewSettings item = viewSettings.Item2;
					if (alfaViewDef2 == null || item == null)
					{
						return;
					}
					AlfaClassSettings classSettings7 = GetClassSettings(treeNode);
					SetChanges(classSettings7);
					item.Controls.Remove(classViewControlSettings);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				ClassContentAreaSettings classContentAreaSettings2;
				if ((classContentAreaSettings2 = (treeNode.Tag as ClassContentAreaSettings)) != null)
				{
					AlfaClassSettings classSettings8 = GetClassSettings(treeNode);
					SetChanges(classSettings8);
					// Content areas hang directly on the class settings, while pages and
					// workspaces come from the enclosing content area and items from the enclosing
					// content page. Each of these owners is looked up from the node itself.
					classSettings8.ContentAreas.Remove(classContentAreaSettings2);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				ClassContentPageSettings classContentPageSettings;
				if ((classContentPageSettings = (treeNode.Tag as ClassContentPageSettings)) != null)
				{
					AlfaClassSettings classSettings9 = GetClassSettings(treeNode);
					SetChanges(classSettings9);
					GetClassContentAreaSettings(treeNode).Pages.Remove(classContentPageSettings);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				ClassObjectViewWorkspaceSettings classObjectViewWorkspaceSettings;
				if ((classObjectViewWorkspaceSettings = (treeNode.Tag as ClassObjectViewWorkspaceSettings)) != null)
				{
					AlfaClassSettings classSettings10 = GetClassSettings(treeNode);
					SetChanges(classSettings10);
					GetClassContentAreaSettings(treeNode).Workspaces.Remove(classObjectViewWorkspaceSettings);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				ClassContentItemSettings classContentItemSettings;
				if ((classContentItemSettings = (treeNode.Tag as ClassContentItemSettings)) != null)
				{
					AlfaClassSettings classSettings11 = GetClassSettings(treeNode);
					SetChanges(classSettings11);
					GetClassContentPageSettings(treeNode).Items.Remove(classContentItemSettings);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				if (IsContentRepositoryEntry(treeNode))
				{
					AlfaViewEntry vRI = treeNode.Tag as AlfaViewEntry;
					// Here the owning class settings are read from the grandparent node's Tag, and
					// SetChanges follows the removal rather than preceding it.
					AlfaClassSettings alfaClassSettings3 = (AlfaClassSettings)treeNode.Parent.Parent.Tag;
					alfaClassSettings3.SystemContentRepoItems.Remove(vRI);
					SetChanges(alfaClassSettings3);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				AlfaClassExtReportSettings alfaClassExtReportSettings;
				if ((alfaClassExtReportSettings = (treeNode.Tag as AlfaClassExtReportSettings)) != null)
				{
					AlfaClassSettings alfaClassSettings4 = (AlfaClassSettings)treeNode.Parent.Parent.Tag;
					alfaClassSettings4.ExtensionReports.Remove(alfaClassExtReportSettings);
					SetChanges(alfaClassSettings4);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				// This branch and the similar ones below delete a top-level definition without a
				// prompt. The definition is removed from its list on the view manager and through
				// RemoveObject, its node is dropped, and SetChanges runs without an argument.
				if (treeNode.Tag is AlfaViewScheme)
				{
					TreeNode parent7 = base.SelectedNode.Parent;
					AlfaViewScheme alfaViewScheme = (AlfaViewScheme)base.SelectedNode.Tag;
					vM.ViewSchemes.RemoveObject(alfaViewScheme);
					vM.RemoveObject(alfaViewScheme);
					BeginUpdate();
					parent7.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					return;
				}
				if (treeNode.Tag is AlfaPresentationDef)
				{
					TreeNode parent8 = base.SelectedNode.Parent;
					AlfaPresentationDef alfaPresentationDef = (AlfaPresentationDef)base.SelectedNode.Tag;
					string aMessage5 = string.Format(Tr.Translate("The presentation object '{0}' will be irrevocably deleted. Are you sure that you want to delete the presentation object?"), alfaPresentationDef.Name);
					// Where the presentation object sits decides how it is deleted. Under a view
					// node it is removed only from that view's PresentationObjects, the view is
					// marked changed, and the view node is rescanned. Otherwise it is a global
					// presentation, removed from the view manager after referencing views are
					// listed when there are more than one.
					TreeNode viewNode = GetViewNode(treeNode);
					if (viewNode != null)
					{
						if (flag && !AlfaGui.ShowWarningYesNo(aMessage5))
						{
							return;
						}
						AlfaViewDef viewDefFromNode = GetViewDefFromNode(viewNode);
						viewDefFromNode.PresentationObjects.RemoveObject(alfaPresentationDef);
						SetChanges(viewDefFromNode);
						// The view node is passed as both arguments, so the whole view subtree is
						// rebuilt instead of one node being removed.
						RescanViewNode(viewNode, viewNode);
					}
					else
					{
						AlfaStrArray presentationReferences = vM.GetPresentationReferences(alfaPresentationDef.Name);
						if (presentationReferences.Count > 1)
						{
							aMessage5 = aMessage5 + "\r\n\r\n" + Tr.Translate("The selected presentation object is used in the following views:") + "\r\n";
							for (int num = 0; num < presentationReferences.Count; num++)
							{
								aMessage5 = aMessage5 + "    " + presentationReferences[num] + "\r\n";
							}
						}
						if (flag && !AlfaGui.ShowWarningYesNo(aMessage5))
						{
							return;
						}
						vM.Presentations.RemoveObject(alfaPresentationDef);
						vM.RemoveObject(alfaPresentationDef);
						BeginUpdate();
						parent8.Nodes.Remove(treeNode);
						EndUpdate();
						SetChanges();
					}
					return;
				}
				if (treeNode.Tag is AlfaButton)
				{
					// A button can live in one of three places, checked in this order: below a
					// presentation object, under a content-page view entry, or below a content
					// area. The first case that applies performs the removal and returns. If none
					// applies, the prompt is shown but nothing is removed.
					AlfaButton alfaButton = (AlfaButton)base.SelectedNode.Tag;
					if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The button '{0}' will be irrevocably deleted. Are you sure that you want to delete the button?"), alfaButton.Name)))
					{
						return;
					}
					// The selection moves to the parent before the tree changes. treeNode.Parent
					// is still read afterwards, which works because the node stays attached until
					// its own removal.
					base.SelectedNode = treeNode.Parent;
					TreeNode presentationObjectNode = GetPresentationObjectNode(treeNode);
					if (presentationObjectNode != null)
					{
						AlfaPresentationDef alfaPresentationDef2 = (AlfaPresentationDef)presentationObjectNode.Tag;
						// Directly under the presentation, the button belongs to its Buttons.
						// Otherwise the parent node must be a button, and this button is one of
						// its MenuItems.
						if (treeNode.Parent.Tag is AlfaPresentationDef)
						{
							alfaPresentationDef2.Buttons.RemoveObject(alfaButton);
						}
						else
						{
							((AlfaButton)treeNode.Parent.Tag).MenuItems.RemoveObject(alfaButton);
						}
						// The change is recorded on the enclosing view when the presentation
						// object is part of one, and otherwise on the presentation object itself.
						TreeNode viewNode2 = GetViewNode(presentationObjectNode);
						if (viewNode2 != null)
						{
							AlfaViewDef anObject = GetViewDefFromNode(viewNode2);
							SetChanges(anObject);
						}
						else
						{
							SetChanges(alfaPresentationDef2);
						}
						BeginUpdate();
						treeNode.Parent.Nodes.Remove(treeNode);
						EndUpdate();
						return;
					}
					if (IsViewEntryContentPage(treeNode.Parent))
					{
						// SelectedNode is already the parent here, so treeNode4 is the button
						// node's grandparent, and its Tag must be the AlfaObjectViewDef. The view
						// manager is given the object view's reference, the entry and the button.
						// The button then leaves the entry's Buttons, and RescanContentAreaNode
						// rebuilds the area instead of the node being removed directly.
						TreeNode treeNode4 = base.SelectedNode.Parent;
						base.SelectedNode = treeNode4;
						AlfaViewEntry alfaViewEntry3 = (AlfaViewEntry)treeNode.Parent.Tag;
						AlfaReference reference = ((AlfaObjectViewDef)treeNode4.Tag).Reference;
						vM.DeleteButtonByViewSubEntry(reference, alfaViewEntry3, alfaButton);
						BeginUpdate();
						alfaViewEntry3.Buttons.RemoveObject(alfaButton);
						EndUpdate();
						SetChanges(alfaViewEntry3);
						RescanContentAreaNode(treeNode4, alfaViewEntry3);
						treeNode4.EnsureVisible();
						return;
					}
					presentationObjectNode = GetContentAreaNode(treeNode);
					if (presentationObjectNode != null)
					{
						AlfaObjectViewDef alfaObjectViewDef = (AlfaObjectViewDef)presentationObjectNode.Tag;
						// Directly under the content area node, the button belongs to the object
						// view's Buttons. Under another button it is a menu item. Any other parent
						// ends the method with nothing removed.
						if (treeNode.Parent == presentationObjectNode)
						{
							alfaObjectViewDef.Buttons.RemoveObject(alfaButton);
						}
						else
						{
							if (!(treeNode.Parent.Tag is AlfaButton))
							{
								return;
							}
							((treeNode.Parent.Tag as AlfaButton)?.MenuItems).RemoveObject(alfaButton);
						}
						SetChanges(alfaObjectViewDef);
						BeginUpdate();
						treeNode.Parent.Nodes.Remove(treeNode);
						EndUpdate();
					}
					return;
				}
				if (treeNode.Tag is AlfaPresentationItemDef)
				{
					TreeNode parent9 = base.SelectedNode.Parent;
					AlfaPresentationDef alfaPresentationDef3 = (AlfaPresentationDef)parent9.Tag;
					AlfaPresentationItemDef itemDef = (AlfaPresentationItemDef)base.SelectedNode.Tag;
					if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The item '{0}' will be irrevocably deleted. Are you sure that you want to delete the item?"), itemDef.ClassName)))
					{
						return;
					}
					// The item leaves its presentation's Items. The change is recorded on the
					// enclosing view if there is one, and otherwise on the presentation itself.
					alfaPresentationDef3.Items.RemoveObject(itemDef);
					TreeNode viewNode3 = GetViewNode(parent9);
					if (viewNode3 != null)
					{
						AlfaViewDef viewDefFromNode2 = GetViewDefFromNode(viewNode3);
						SetChanges(viewDefFromNode2);
					}
					else
					{
						SetChanges(alfaPresentationDef3);
					}
					base.SelectedNode = treeNode.Parent;
					BeginUpdate();
					parent9.Nodes.Remove(treeNode);
					EndUpdate();
					return;
				}
				if (treeNode.Tag is AlfaStateMonitorDef)
				{
					TreeNode parent10 = base.SelectedNode.Parent;
					AlfaStateMonitorDef alfaStateMonitorDef = (AlfaStateMonitorDef)base.SelectedNode.Tag;
					string text = "";
					// Before anything is deleted, every other monitor's items are scanned for a
					// ContextMonitor equal to this monitor's name. Each hit adds a "monitor :
					// item" line. For example, item I1 of monitor M2 pointing at M1 adds "M2 :
					// I1".
					for (int num2 = 0; num2 < vM.Monitors.Count; num2++)
					{
						AlfaStateMonitorDef alfaStateMonitorDef2 = vM.Monitors[num2];
						if (alfaStateMonitorDef2 != alfaStateMonitorDef)
						{
							for (int num3 = 0; num3 < alfaStateMonitorDef2.Items.Count; num3++)
							{
								AlfaStateMonitorItemDef alfaStateMonitorItemDef = alfaStateMonitorDef2.Items[num3];
								if (alfaStateMonitorItemDef.ContextMonitor == alfaStateMonitorDef.Name)
								{
									text = text + alfaStateMonitorDef2.Name + " : " + alfaStateMonitorItemDef.Name + "\r\n";
								}
							}
						}
					}
					// An empty collection means no monitor uses this one, and the normal
					// confirmation follows. Any hit shows an error with the collected lines
					// instead, and the monitor is kept.
					if (text != "")
					{
						AlfaGui.ShowError(string.Format(Tr.Translate("Cannot delete Monitor '{0}'"), alfaStateMonitorDef.Name) + "\r\n" + Tr.Translate("The monitor is used by another monitors.) + \r\n") + text);
					}
					else
					{
						if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The monitor '{0}' will be irrevocably deleted. Are you sure that you want to delete the monitor?"), alfaStateMonitorDef.Name)))
						{
							return;
						}
						vM.Monitors.RemoveObject(alfaStateMonitorDef);
						vM.RemoveObject(alfaStateMonitorDef);
						BeginUpdate();
						parent10.Nodes.Remove(treeNode);
						EndUpdate();
						SetChanges();
					}
					return;
				}
				if (treeNode.Tag is AlfaStateMonitorItemDef)
				{
					TreeNode parent11 = base.SelectedNode.Parent;
					AlfaStateMonitorDef alfaStateMonitorDef3 = (AlfaStateMonitorDef)parent11.Tag;
					AlfaStateMonitorItemDef alfaStateMonitorItemDef2 = (AlfaStateMonitorItemDef)base.SelectedNode.Tag;
					if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The monitor item '{0}' will be irrevocably deleted. Are you sure that you want to delete the monitor item?"), alfaStateMonitorItemDef2.Name)))
					{
						return;
					}
					// Monitor items, locale texts, queries and icon definitions are removed from
					// the parent definition found in the parent node's Tag. That parent is the
					// object passed to SetChanges.
					alfaStateMonitorDef3.Items.Remove(alfaStateMonitorItemDef2);
					BeginUpdate();
					parent11.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges(alfaStateMonitorDef3);
					return;
				}
				if (treeNode.Tag is AlfaXmlObject)
				{
					TreeNode parent12 = base.SelectedNode.Parent;
					AlfaXmlObject alfaXmlObject = (AlfaXmlObject)base.SelectedNode.Tag;
					vM.XmlObjects.RemoveObject(alfaXmlObject);
					vM.RemoveObject(alfaXmlObject);
					BeginUpdate();
					parent12.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					return;
				}
				AlfaWidget alfaWidget;
				if ((alfaWidget = (treeNode.Tag as AlfaWidget)) != null)
				{
					TreeNode parent13 = base.SelectedNode.Parent;
					vM.Widgets.RemoveObject(alfaWidget);
					vM.RemoveObject(alfaWidget);
					BeginUpdate();
					parent13.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					return;
				}
				if (treeNode.Tag is AlfaObjectViewDef)
				{
					TreeNode parent14 = base.SelectedNode.Parent;
					AlfaObjectViewDef alfaObjectViewDef2 = (AlfaObjectViewDef)base.SelectedNode.Tag;
					// Deleting a public object view also deletes every public workspace definition
					// named by its workspace entries. Those workspaces are removed from the same
					// ObjectViews list and through RemoveObject. Workspaces that are not public,
					// or that cannot be resolved, are left alone.
					if (alfaObjectViewDef2.IsPublic)
					{
						for (int num4 = 0; num4 < alfaObjectViewDef2.Entries.Count; num4++)
						{
							if (!alfaObjectViewDef2.Entries[num4].IsWorkspace)
							{
								continue;
							}
							AlfaWorkSpaceDef workSpaceDef = vM.GetWorkSpaceDef(alfaObjectViewDef2.Entries[num4].Name);
							if (workSpaceDef != null && workSpaceDef.IsPublic)
							{
								vM.ObjectViews.RemoveObject(workSpaceDef);
								vM.RemoveObject(workSpaceDef);
							}
						}
					}
					vM.ObjectViews.RemoveObject(alfaObjectViewDef2);
					vM.RemoveObject(alfaObjectViewDef2);
					BeginUpdate();
					parent14.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					return;
				}
				if (treeNode.Tag is GuidedDataViewDef)
				{
					TreeNode parent15 = base.SelectedNode.Parent;
					GuidedDataViewDef anObject2 = (GuidedDataViewDef)base.SelectedNode.Tag;
					vM.GuidedDataViews.RemoveObject(anObject2);
					vM.RemoveObject(anObject2);
					BeginUpdate();
					parent15.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					return;
				}
				if (treeNode.Tag is CategorizedVisualItem)
				{
					TreeNode parent16 = base.SelectedNode.Parent;
					CategorizedVisualItem anObject3 = (CategorizedVisualItem)base.SelectedNode.Tag;
					vM.CategorizedVisualItems.RemoveObject(anObject3);
					vM.RemoveObject(anObject3);
					BeginUpdate();
					parent16.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					return;
				}
				if (treeNode.Tag is AlfaTextTemplate)
				{
					TreeNode parent17 = base.SelectedNode.Parent;
					AlfaTextTemplate anObject4 = (AlfaTextTemplate)base.SelectedNode.Tag;
					vM.TextTemplates.RemoveObject(anObject4);
					vM.RemoveObject(anObject4);
					BeginUpdate();
					parent17.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					return;
				}
				if (treeNode.Tag is AlfaLocaleTextTemplate)
				{
					TreeNode parent18 = base.SelectedNode.Parent;
					AlfaTextTemplate alfaTextTemplate = (AlfaTextTemplate)parent18.Tag;
					AlfaLocaleTextTemplate obj = (AlfaLocaleTextTemplate)base.SelectedNode.Tag;
					if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The locale text template '{0}' will be irrevocably deleted. Are you sure that you want to delete the locale text template?"), obj.DisplayName)))
					{
						return;
					}
					alfaTextTemplate.LocaleTexts.RemoveObject(obj);
					BeginUpdate();
					parent18.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges(alfaTextTemplate);
					return;
				}
				if (treeNode.Tag is AlfaTextTemplateQuery)
				{
					TreeNode parent19 = base.SelectedNode.Parent;
					AlfaTextTemplate alfaTextTemplate2 = (AlfaTextTemplate)parent19.Tag;
					AlfaTextTemplateQuery obj2 = (AlfaTextTemplateQuery)base.SelectedNode.Tag;
					if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The query for the text '{0}' will be irrevocably deleted. Are you sure that you want to delete the query?"), obj2.Name)))
					{
						return;
					}
					alfaTextTemplate2.Queries.RemoveObject(obj2);
					BeginUpdate();
					parent19.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges(alfaTextTemplate2);
					return;
				}
				if (treeNode.Tag is AlfaIconGroupDef)
				{
					TreeNode parent20 = base.SelectedNode.Parent;
					AlfaIconGroupDef alfaIconGroupDef = (AlfaIconGroupDef)base.SelectedNode.Tag;
					// Icon groups and icon definitions honour the flag, so an already-accepted
					// usage warning is not followed by a second prompt.
					if (flag && !AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The icon group '{0}' will be irrevocably deleted. Are you sure that you want to delete the icon group?"), alfaIconGroupDef.Name)))
					{
						return;
					}
					vM.IconGroups.RemoveObject(alfaIconGroupDef);
					vM.RemoveObject(alfaIconGroupDef);
					BeginUpdate();
					parent20.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					return;
				}
				if (treeNode.Tag is AlfaIconDef)
				{
					TreeNode parent21 = base.SelectedNode.Parent;
					AlfaIconGroupDef alfaIconGroupDef2 = (AlfaIconGroupDef)parent21.Tag;
					AlfaIconDef alfaIconDef = (AlfaIconDef)base.SelectedNode.Tag;
					if (flag && !AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The icon definition '{0}' will be irrevocably deleted. Are you sure that you want to delete the icon definition?"), alfaIconDef.Name)))
					{
						return;
					}
					alfaIconGroupDef2.Icons.RemoveObject(alfaIconDef);
					BeginUpdate();
					parent21.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges(alfaIconGroupDef2);
					return;
				}
				if (treeNode.Tag is AlfaWizardDef)
				{
					TreeNode parent22 = base.SelectedNode.Parent;
					AlfaWizardDef alfaWizardDef = (AlfaWizardDef)base.SelectedNode.Tag;
					vM.Wizards.RemoveObject(alfaWizardDef);
					vM.RemoveObject(alfaWizardDef);
					BeginUpdate();
					// When removing the wizard leaves its parent node empty, that parent node is
					// removed too and its own parent is selected. Otherwise the parent stays and
					// becomes the selection.
					treeNode.Remove();
					if (parent22.Nodes.Count == 0)
					{
						base.SelectedNode = parent22.Parent;
						parent22.Remove();
					}
					else
					{
						base.SelectedNode = parent22;
					}
					EndUpdate();
					base.SelectedNode.EnsureVisible();
					SetChanges();
					return;
				}
				if (treeNode.Tag is AlfaWizardStep)
				{
					AlfaWizardStep alfaWizardStep = (AlfaWizardStep)base.SelectedNode.Tag;
					// The owning wizard is found through GetWizardNode, so steps nested at any
					// depth still mark the whole wizard changed.
					AlfaWizardDef alfaWizardDef2 = (AlfaWizardDef)GetWizardNode(base.SelectedNode).Tag;
					TreeNode parent23 = base.SelectedNode.Parent;
					if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The wizard step view definition '{0}' will be irrevocably deleted. Are you sure that you want to delete the wizard step view definition?"), alfaWizardStep.Name)))
					{
						return;
					}
					// A step may sit directly under its wizard or be nested under another step.
					// The parent node's Tag decides which RemoveStep is called. With any other
					// parent, no RemoveStep runs, but the node is still removed.
					if (parent23.Tag is AlfaWizardDef)
					{
						alfaWizardDef2.RemoveStep(alfaWizardStep);
					}
					else if (parent23.Tag is AlfaWizardStep)
					{
						((AlfaWizardStep)parent23.Tag).RemoveStep(alfaWizardStep);
					}
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent23;
					base.SelectedNode.EnsureVisible();
					SetChanges(alfaWizardDef2);
					return;
				}
				if (treeNode.Tag is AlfaWizardCheck)
				{
					AlfaWizardCheck alfaWizardCheck = (AlfaWizardCheck)base.SelectedNode.Tag;
					TreeNode parent24 = treeNode.Parent;
					TreeNode wizardNode = GetWizardNode(base.SelectedNode);
					// Checks, conditions and actions sit under an intermediate node whose parent
					// carries the owning step. The wizard itself, found through GetWizardNode, is
					// the object passed to SetChanges.
					AlfaWizardStep alfaWizardStep2 = (AlfaWizardStep)parent24.Parent.Tag;
					AlfaWizardDef alfaWizardDef3 = (AlfaWizardDef)wizardNode.Tag;
					if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The wizard step check definition '{0}' will be irrevocably deleted. Are you sure that you want to delete the wizard step check?"), alfaWizardCheck)))
					{
						return;
					}
					alfaWizardStep2.CheckEntries.Remove(alfaWizardCheck);
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent24;
					base.SelectedNode.EnsureVisible();
					SetChanges(alfaWizardDef3);
					return;
				}
				if (treeNode.Tag is AlfaWizardCondition)
				{
					AlfaWizardCondition alfaWizardCondition = (AlfaWizardCondition)base.SelectedNode.Tag;
					TreeNode parent25 = treeNode.Parent;
					TreeNode wizardNode2 = GetWizardNode(base.SelectedNode);
					AlfaWizardStep alfaWizardStep3 = (AlfaWizardStep)parent25.Parent.Tag;
					AlfaWizardDef alfaWizardDef4 = (AlfaWizardDef)wizardNode2.Tag;
					if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The wizard step condition '{0}' will be irrevocably deleted. Are you sure that you want to delete the wizard step condition?"), alfaWizardCondition)))
					{
						return;
					}
					alfaWizardStep3.PreConditions.Remove(alfaWizardCondition);
					SetChanges(alfaWizardDef4);
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent25;
					base.SelectedNode.EnsureVisible();
					return;
				}
				if (treeNode.Tag is AlfaWizardAction)
				{
					AlfaWizardAction alfaWizardAction = (AlfaWizardAction)base.SelectedNode.Tag;
					TreeNode parent26 = treeNode.Parent;
					TreeNode wizardNode3 = GetWizardNode(base.SelectedNode);
					AlfaWizardStep alfaWizardStep4 = (AlfaWizardStep)parent26.Parent.Tag;
					AlfaWizardDef alfaWizardDef5 = (AlfaWizardDef)wizardNode3.Tag;
					if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The wizard step action '{0}' will be irrevocably deleted. Are you sure that you want to delete the wizard step action?"), alfaWizardAction.Name)))
					{
						return;
					}
					// The action is removed from all three action lists, without first finding
					// which of them holds it.
					alfaWizardStep4.PreActions.Remove(alfaWizardAction);
					alfaWizardStep4.PostActions.Remove(alfaWizardAction);
					alfaWizardStep4.CancelActions.Remove(alfaWizardAction);
					SetChanges(alfaWizardDef5);
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent26;
					base.SelectedNode.EnsureVisible();
					return;
				}
				if (treeNode.Tag is AlfaSolutionManagerDef)
				{
					AlfaSolutionManagerDef alfaSolutionManagerDef = (AlfaSolutionManagerDef)treeNode.Tag;
					vM.SolutionManagers.Remove(alfaSolutionManagerDef);
					vM.RemoveObject(alfaSolutionManagerDef);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					SetChanges();
					return;
				}
				if (treeNode.Tag is AlfaObjectCockpitDef)
				{
					AlfaObjectCockpitDef alfaObjectCockpitDef = (AlfaObjectCockpitDef)treeNode.Tag;
					TreeNode parent27 = treeNode.Parent;
					AlfaObjectViewDef alfaObjectViewDef3 = (AlfaObjectViewDef)parent27.Tag;
					alfaObjectViewDef3.Cockpits.RemoveObject(alfaObjectCockpitDef);
					SetChanges(alfaObjectViewDef3);
					// Besides leaving the object view's Cockpits, a cockpit that has a view
					// definition reports that definition to designManager.ObjectDeleted.
					AlfaViewDef viewDef = alfaObjectCockpitDef.ViewDef;
					if (viewDef != null)
					{
						designManager.ObjectDeleted(viewDef);
					}
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent27;
					base.SelectedNode.EnsureVisible();
					return;
				}
				if (treeNode.Tag is ProfileGroupDef)
				{
					ProfileGroupDef itemDef2 = (ProfileGroupDef)treeNode.Tag;
					// Profile changes are recorded on the object view of the enclosing content
					// area, found by GetContentAreaNode. A group lives in the parent view entry's
					// profile.
					AlfaObjectViewDef alfaObjectViewDef4 = (AlfaObjectViewDef)GetContentAreaNode(treeNode).Tag;
					TreeNode parent28 = treeNode.Parent;
					((AlfaViewEntry)parent28.Tag).Profile.Entries.Remove(itemDef2);
					SetChanges(alfaObjectViewDef4);
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent28;
					base.SelectedNode.EnsureVisible();
					return;
				}
				if (treeNode.Tag is ProfilePropertyDef)
				{
					ProfilePropertyDef itemDef3 = (ProfilePropertyDef)treeNode.Tag;
					AlfaObjectViewDef alfaObjectViewDef5 = (AlfaObjectViewDef)GetContentAreaNode(treeNode).Tag;
					TreeNode parent29 = treeNode.Parent;
					// A profile property may sit directly in a view entry's profile or inside a
					// profile group. With any other parent, only the tree node is removed.
					if (parent29.Tag is AlfaViewEntry)
					{
						((AlfaViewEntry)parent29.Tag).Profile.Entries.Remove(itemDef3);
					}
					else if (parent29.Tag is ProfileGroupDef)
					{
						((ProfileGroupDef)parent29.Tag).Entries.Remove(itemDef3);
					}
					SetChanges(alfaObjectViewDef5);
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent29;
					base.SelectedNode.EnsureVisible();
					return;
				}
				if (treeNode.Tag is AlfaSelectorDef)
				{
					_ = (AlfaSelectorDef)treeNode.Tag;
					// The parent is saved before CmDeleteSelectorDef runs so it can be selected
					// afterwards.
					TreeNode parent30 = treeNode.Parent;
					CmDeleteSelectorDef(treeNode);
					base.SelectedNode = parent30;
					base.SelectedNode.EnsureVisible();
					return;
				}
				if (treeNode.Tag is AlfaSelectorClassEntry)
				{
					AlfaSelectorClassEntry anObject5 = (AlfaSelectorClassEntry)treeNode.Tag;
					// A class entry's selector is the parent node's Tag. The entry is removed from
					// its ClassEntries and the selector is marked changed.
					AlfaSelectorDef alfaSelectorDef = (AlfaSelectorDef)treeNode.Parent.Tag;
					if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("Are you sure that you want to remove the {0} ?"), anObject5.ClassName)))
					{
						return;
					}
					alfaSelectorDef.ClassEntries.Remove(anObject5);
					SetChanges(alfaSelectorDef);
					TreeNode parent31 = treeNode.Parent;
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent31;
					base.SelectedNode.EnsureVisible();
					return;
				}
				// From here the branches form a single if/else chain, so the method ends after
				// whichever of them matches.
				if (treeNode.Tag is DecisionTreeDef)
				{
					DecisionTreeDef anObject6 = (DecisionTreeDef)treeNode.Tag;
					if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The decision tree {0} will be irrevocably deleted. Are you sure that you want to delete the decision tree?"), anObject6.Name)))
					{
						return;
					}
					vM.DecisionTrees.RemoveObject(anObject6);
					vM.RemoveObject(anObject6);
					BeginUpdate();
					treeNode.Parent.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
				}
				else if (treeNode.Tag is DecisionTreeNodeDef)
				{
					DecisionTreeDef currentDecisionTree = GetCurrentDecisionTree(treeNode);
					DecisionTreeNodeDef decisionTreeNodeDef = (DecisionTreeNodeDef)treeNode.Tag;
					if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The decision tree node {0} will be irrevocably deleted. Are you sure that you want to delete the decision tree node?"), decisionTreeNodeDef)))
					{
						return;
					}
					TreeNode parent32 = treeNode.Parent;
					// Removing a decision node detaches it from what points at it. The tree's
					// RootNode or the parent branch's NextNode is set to null, and the change is
					// recorded on the tree returned by GetCurrentDecisionTree.
					if (parent32.Tag != null)
					{
						if (parent32.Tag is DecisionTreeDef)
						{
							((DecisionTreeDef)parent32.Tag).RootNode = null;
						}
						else if (parent32.Tag is DecisionTreeBranchDef)
						{
							((DecisionTreeBranchDef)parent32.Tag).NextNode = null;
						}
					}
					BeginUpdate();
					parent32.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges(currentDecisionTree);
				}
				else if (treeNode.Tag is DecisionTreeBranchDef)
				{
					DecisionTreeDef currentDecisionTree2 = GetCurrentDecisionTree(treeNode);
					DecisionTreeBranchDef decisionTreeBranchDef = (DecisionTreeBranchDef)treeNode.Tag;
					if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("The decision tree branch {0} will be irrevocably deleted. Are you sure that you want to delete the decision tree branch?"), decisionTreeBranchDef)))
					{
						return;
					}
					TreeNode parent33 = treeNode.Parent;
					// A branch is removed from the owning node's Branches only when the parent
					// node's Tag is a DecisionTreeNodeDef. The tree node itself is removed in
					// every case.
					if (parent33.Tag != null && parent33.Tag is DecisionTreeNodeDef)
					{
						((DecisionTreeNodeDef)parent33.Tag).Branches.RemoveObject(decisionTreeBranchDef);
					}
					BeginUpdate();
					parent33.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges(currentDecisionTree2);
				}
				else if (treeNode.Tag is VisualizationItem)
				{
					TreeNode parent34 = base.SelectedNode.Parent;
					VisualizationItem visualizationItem = (VisualizationItem)base.SelectedNode.Tag;
					if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to delete the visualization item?")))
					{
						return;
					}
					vM.VisualizationItems.RemoveObject(visualizationItem);
					vM.RemoveObject(visualizationItem);
					BeginUpdate();
					parent34.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
				}
				else
				{
					if (treeNode.Tag is AlfaGuiScheme)
					{
						TreeNode parent35 = base.SelectedNode.Parent;
						AlfaGuiScheme alfaGuiScheme = (AlfaGuiScheme)treeNode.Tag;
						// The default GUI scheme is never deleted. For it the command does nothing
						// and shows no message.
						if (!alfaGuiScheme.Default)
						{
							vM.GuiSchemes.RemoveObject(alfaGuiScheme);
							vM.RemoveObject(alfaGuiScheme);
							BeginUpdate();
							parent35.Nodes.Remove(treeNode);
							EndUpdate();
							SetChanges();
						}
					}
					// The owner of a secondary view is its PrimaryDef, tried as an AlfaViewDef,
					// then an AlfaWizardDef, and otherwise taken as an AlfaWizardStep. After the
					// node is removed, the enclosing object view is also marked changed, or
					// failing that the enclosing wizard.
					if (treeNode.Tag is SecondaryViewDef)
					{
						SecondaryViewDef secondaryViewDef = treeNode.Tag as SecondaryViewDef;
						AlfaViewDef alfaViewDef3 = secondaryViewDef.PrimaryDef as AlfaViewDef;
						TreeNode parent36;
						AlfaObjectViewDef parentObjectView;
						if (alfaViewDef3 != null)
						{
							alfaViewDef3.SecondaryViews.Remove(secondaryViewDef);
							SetChanges(alfaViewDef3);
						}
						else
						{
							AlfaWizardDef alfaWizardDef6 = secondaryViewDef.PrimaryDef as AlfaWizardDef;
							if (alfaWizardDef6 != null)
							{
								alfaWizardDef6.SecondaryViews.Remove(secondaryViewDef);
								SetChanges(alfaWizardDef6);
							}
							else
							{
								AlfaWizardStep alfaWizardStep5;
								alfaWizardStep5 = secondaryViewDef.PrimaryDef as AlfaWizardStep;
								alfaWizardStep5.SecondaryViews.Remove(secondaryViewDef);
								SetChanges(alfaWizardStep5);
							}
						}
						parent36 = treeNode.Parent;
						BeginUpdate();
						treeNode.Remove();
						EndUpdate();
						base.SelectedNode = parent36;
						base.SelectedNode.EnsureVisible();
						parentObjectView = GetParentObjectView(parent36);
						if (parentObjectView != null)
						{
							SetChanges(parentObjectView);
                            return;
						}
						TreeNode wizardNode4 = GetWizardNode(parent36);
						if (wizardNode4 != null)
						{
							AlfaWizardDef alfaWizardDef7 = wizardNode4.Tag as AlfaWizardDef;
							if (alfaWizardDef7 != null)
							{
								SetChanges(alfaWizardDef7);
							}
						}
					}
					else if (treeNode.Tag is AlfaConditionDef)
					{
						TreeNode parent37 = base.SelectedNode.Parent;
						AlfaConditionDef alfaConditionDef = base.SelectedNode.Tag as AlfaConditionDef;
						if (flag && !AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to delete the condition?")))
						{
							return;
						}
						// Conditions and actions are first passed to tree.DeleteObject. They are
						// then removed from the view manager's list and through RemoveObject,
						// before the node is removed.
						tree.DeleteObject(alfaConditionDef);
						vM.Conditions.Remove(alfaConditionDef);
						vM.RemoveObject(alfaConditionDef);
						BeginUpdate();
						parent37.Nodes.Remove(treeNode);
						EndUpdate();
						SetChanges();
					}
					else
					{
						AlfaActionDef alfaActionDef;
						if ((alfaActionDef = (treeNode.Tag as AlfaActionDef)) != null)
						{
							TreeNode parent38 = base.SelectedNode.Parent;
							if (flag && !AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to delete the action?")))
							{
								return;
							}
							tree.DeleteObject(alfaActionDef);
							vM.Actions.Remove(alfaActionDef);
							vM.RemoveObject(alfaActionDef);
							BeginUpdate();
							parent38.Nodes.Remove(treeNode);
							EndUpdate();
							SetChanges();
						}
						ClassContentAreaSettings classContentAreaSettings3;
						if ((classContentAreaSettings3 = (treeNode.Tag as ClassContentAreaSettings)) != null)
						{
							// The owning class settings for this content area are read from the
							// grandparent node's Tag.
							AlfaClassSettings alfaClassSettings5 = treeNode.Parent.Parent.Tag as AlfaClassSettings;
							alfaClassSettings5.ContentAreas.Remove(classContentAreaSettings3);
							SetChanges(alfaClassSettings5);
							BeginUpdate();
							base.SelectedNode = treeNode.Parent;
							treeNode.Remove();
							EndUpdate();
						}
					}
				}
			}
		}
	}
}
