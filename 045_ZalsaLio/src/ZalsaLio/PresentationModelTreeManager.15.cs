using System;
using QuanoLix.Widgets;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Xml.Serialization;
using BellaTra;
using TorlafenCore;
using ObdaLix;
using ZendeLin;
using QuanoLix;
using TorlafenWin;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ZalsaLio
{
	public partial class PresentationModelTreeManager : DesignTreeManager
	{
		internal void CmDelete(TorlafenUniEntry anEntry)
		{
			TreeNode treeNode = base.SelectedNode;
			if (treeNode == null)
			{
				return;
			}
			TorlafenViewManager vM = base.VM;
			// Stays true until the usage warning below has been confirmed. Branches that test it
			// then skip their own prompt, so the user is asked only once. Branches that do not
			// test it still show their own prompt.
			bool flag = true;
			if (treeNode.Tag is IDefAttributes)
			{
				// The usage analysis walks the whole model and can take noticeable time, so a wait
				// cursor is shown until the message has been chosen.
				Cursor = Cursors.WaitCursor;
				TorlafenDataSet objectUsage = new TorlafenMMAnalyzer(ms).GetObjectUsage(treeNode.Tag as IDefAttributes);
				string aMessage = "";
				// A null or empty usage set picks the softer message, but deletion is still
				// offered in both cases.
				if (objectUsage != null && objectUsage.Count > 0)
				{
					aMessage = Tr.Translate("This object is still referenced in other configuration objects. Deleting it might result in an inconsistent configuration. Do you want to proceed?");
				}
				else
				{
					aMessage = Tr.Translate("This object might be referenced in other configuration objects. Do you want to proceed?");
				}
				Cursor = Cursors.Default;
				if (!TorlafenGui.ShowWarningYesNo(aMessage))
				{
					return;
				}
				// Clears the flag so later branches treat deletion as already confirmed.
				flag = false;
			}
			// Each branch below handles one Tag type and returns, so the order of the checks
			// decides which handler wins when a Tag matches several types.
			if (treeNode.Tag is TorlafenAppDef)
			{
				TorlafenAppDef anAppDef = treeNode.Tag as TorlafenAppDef;
				// The application is detached from the view manager's list before the node goes.
				// RemoveObject on the view manager comes last, after SetChanges has recorded the
				// owner.
				vM.Applications.RemoveObject(anAppDef);
				treeNode.Parent.Nodes.Remove(treeNode);
				SetChanges(anAppDef);
				vM.RemoveObject(anAppDef);
				return;
			}
			if (treeNode.Tag is TorlafenExplorerDef)
			{
				// The parent is kept before the node is removed because it becomes the new
				// selection afterwards.
				TreeNode treeNode2 = treeNode.Parent;
				TorlafenExplorerDef torlafenExplorerDef = (TorlafenExplorerDef)treeNode.Tag;
				string aMessage2 = string.Format(Tr.Translate("The explorer '{0}' will be irrevocably deleted."), torlafenExplorerDef.Name);
				TorlafenStrArray explorerReferences = vM.GetExplorerReferences(torlafenExplorerDef.Name);
				// The list of applications is added only when there is more than one reference.
				// With a single entry (for example, only the owning application) the plain message
				// is shown.
				if (explorerReferences.Count > 1)
				{
					aMessage2 = aMessage2 + "\r\n\r\n" + Tr.Translate("This explorer is used in following applications:") + "\r\n";
					for (int i = 0; i < explorerReferences.Count; i++)
					{
						aMessage2 = aMessage2 + "    " + explorerReferences[i] + "\r\n";
					}
				}
				if (!TorlafenGui.ShowWarningYesNo(aMessage2))
				{
					return;
				}
				vM.Explorers.RemoveObject(torlafenExplorerDef);
				// Other applications can list this explorer by name, so its name is removed from
				// every application's explorer list. Each application is marked as changed even if
				// it never listed the explorer.
				for (int j = 0; j < vM.Applications.Count; j++)
				{
					vM.Applications[j].Explorers.Remove(torlafenExplorerDef.Name);
					SetChanges(vM.Applications[j]);
				}
				// BeginUpdate/EndUpdate suppress repainting while the node is removed and the
				// application subtrees are rebuilt from the root node.
				BeginUpdate();
				treeNode2.Nodes.Remove(treeNode);
				// Application nodes show their explorers, so they are rescanned from the first
				// root node to drop stale child entries.
				RescanApplications(base.Nodes[0]);
				base.SelectedNode = treeNode2;
				treeNode2.EnsureVisible();
				EndUpdate();
				vM.RemoveObject(torlafenExplorerDef);
				return;
			}
			if (treeNode.Tag is TorlafenExplNodeDef)
			{
				// The owning explorer is taken from the parent node's Tag, so an explorer node is
				// expected to sit directly under its explorer.
				TreeNode parent = base.SelectedNode.Parent;
				TorlafenExplNodeDef torlafenExplNodeDef = (TorlafenExplNodeDef)base.SelectedNode.Tag;
				TorlafenExplorerDef torlafenExplorerDef2 = (TorlafenExplorerDef)parent.Tag;
				if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The explorer node '{0}' will be irrevocably deleted. Are you sure that you want to delete the explorer node?"), torlafenExplNodeDef.ClassName)))
				{
					return;
				}
				torlafenExplorerDef2.Nodes.RemoveObject(torlafenExplNodeDef);
				// Clears the back reference after removal so the node no longer points at the
				// explorer it was taken from.
				torlafenExplNodeDef.Explorer = null;
				BeginUpdate();
				// The tree is rebuilt from the model rather than having the single node removed,
				// so every place that shows this explorer is refreshed.
				RescanExplorers(base.Nodes[0], torlafenExplorerDef2);
				base.SelectedNode = parent;
				parent.EnsureVisible();
				EndUpdate();
				SetChanges(torlafenExplorerDef2);
				return;
			}
			if (treeNode.Tag is TorlafenObjectCockpitViewEntry)
			{
				TorlafenObjectCockpitViewEntry torlafenObjectCockpitViewEntry = (TorlafenObjectCockpitViewEntry)treeNode.Tag;
				if (TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("Are you sure that you want to remove the view {0} from the cockpit?"), torlafenObjectCockpitViewEntry.Name)))
				{
					TreeNode parent2 = base.SelectedNode.Parent;
					((TorlafenObjectCockpitDef)parent2.Tag).Entries.RemoveObject(torlafenObjectCockpitViewEntry);
					TorlafenObjectViewDef anObjectView = (TorlafenObjectViewDef)parent2.Parent.Tag;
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
				// The workspace branch runs only in design mode. A view entry that stands for a
				// workspace is deleted here only when the command entry is named
				// "DeleteWorkspace".
				if (IsDesignMode && (treeNode.Tag is TorlafenWorkSpaceDef || (IsViewEntryWorkspace(treeNode) && anEntry.Name == "DeleteWorkspace")))
				{
					TorlafenWorkSpaceDef workspace = GetWorkspace(treeNode);
					if (flag)
					{
						string aMessage3 = string.Format(Tr.Translate("The workspace '{0}' will be irrevocably deleted. Are you sure that you want to delete the workspace?"), workspace.Name);
						TorlafenStrArray workSpaceReferences = vM.GetWorkSpaceReferences(workspace.Name);
						// As with explorers, references are listed only when there is more than
						// one of them.
						if (workSpaceReferences.Count > 1)
						{
							aMessage3 = aMessage3 + "\r\n\r\n" + Tr.Translate("The selected workspace is used in the following explorers:") + "\r\n";
							for (int k = 0; k < workSpaceReferences.Count; k++)
							{
								aMessage3 = aMessage3 + "    " + workSpaceReferences[k] + "\r\n";
							}
						}
						if (!TorlafenGui.ShowWarningYesNo(aMessage3))
						{
							return;
						}
					}
					// The actual removal and tree update are delegated once confirmation is
					// settled.
					CmDeleteWorkSpace(anEntry);
					return;
				}
				// A view entry standing for a graphic view takes this path only for the
				// "DeleteView" command.
				if (treeNode.Tag is TorlafenViewDef || (IsViewEntryGraphicView(treeNode) && anEntry.Name == "DeleteView"))
				{
					TorlafenViewDef graphicView = GetGraphicView(treeNode);
					if (flag)
					{
						string aMessage4 = string.Format(Tr.Translate("The view '{0}' will be irrevocably deleted."), graphicView.Name);
						TorlafenStrArray viewReferences = vM.GetViewReferences(graphicView.Name);
						if (viewReferences.Count > 1)
						{
							aMessage4 = aMessage4 + "\r\n\r\n" + Tr.Translate("The selected view is used in the following configuration objects:") + "\r\n";
							for (int l = 0; l < viewReferences.Count; l++)
							{
								aMessage4 = aMessage4 + "    " + viewReferences[l] + "\r\n";
							}
						}
						if (!TorlafenGui.ShowWarningYesNo(aMessage4))
						{
							return;
						}
					}
					TorlafenViewDef.Types type = graphicView.Type;
					// Type 0 is deleted as a graphic view. For values 1 and 2 the unsigned check
					// below is true because type - 1 is 0 or 1. Any other type value deletes
					// nothing, yet still returns.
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
				// Content repository entries are view entries too, so they must be checked before
				// the general view entry branch below catches them.
				if (IsContentRepositoryEntry(treeNode))
				{
					TorlafenViewEntry torlafenViewEntry = (TorlafenViewEntry)treeNode.Tag;
					TreeNode parent3 = treeNode.Parent;
					if (flag && !TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("Are you sure that you want to remove the {0} {1}?"), torlafenViewEntry.Type, torlafenViewEntry.Name)))
					{
						return;
					}
					CmDeleteContentRepositoryEntry(treeNode);
					// The parent is captured before deletion and selected afterwards, so the
					// selection never rests on the removed node.
					base.SelectedNode = parent3;
					base.SelectedNode.EnsureVisible();
					return;
				}
				if (treeNode.Tag is TorlafenViewEntry)
				{
					TorlafenViewEntry torlafenViewEntry2 = (TorlafenViewEntry)treeNode.Tag;
					TreeNode parent4 = treeNode.Parent;
					if (flag && !TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("Are you sure that you want to remove the {0} {1}?"), torlafenViewEntry2.Type, torlafenViewEntry2.Name)))
					{
						return;
					}
					CmDeleteViewEntry(treeNode);
					base.SelectedNode = parent4;
					base.SelectedNode.EnsureVisible();
					return;
				}
				if (treeNode.Tag is TorlafenVisibilityRule)
				{
					// The visibility rule's owning view is taken from the parent node's Tag.
					TreeNode parent5 = base.SelectedNode.Parent;
					TorlafenVisibilityRule anObject = (TorlafenVisibilityRule)treeNode.Tag;
					TorlafenViewDef torlafenViewDef = (TorlafenViewDef)parent5.Tag;
					torlafenViewDef.ControlVisibilityRules.RemoveObject(anObject);
					BeginUpdate();
					parent5.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges(torlafenViewDef);
					base.SelectedNode = parent5;
					return;
				}
				if (treeNode.Tag is TorlafenClassSettings)
				{
					TreeNode parent6 = base.SelectedNode.Parent;
					TorlafenClassSettings torlafenClassSettings = (TorlafenClassSettings)base.SelectedNode.Tag;
					// When the default settings for a class are deleted, the first other settings
					// with the same ClassName and Stereotype become the default. If none exists,
					// no default remains for that pair.
					if (torlafenClassSettings.IsDefault)
					{
						for (int m = 0; m < vM.ClassSettingsArray.Count; m++)
						{
							TorlafenClassSettings torlafenClassSettings2 = vM.ClassSettingsArray[m];
							if (torlafenClassSettings2 != torlafenClassSettings && torlafenClassSettings2.ClassName == torlafenClassSettings.ClassName && torlafenClassSettings2.Stereotype == torlafenClassSettings.Stereotype)
							{
								torlafenClassSettings2.IsDefault = true;
								vM.ChangeObject(torlafenClassSettings2);
								// Without a class settings subtree, or a node for the new default,
								// only the model is updated. The loop still stops after the first
								// match.
								if (classSettingsRoot == null)
								{
									break;
								}
								TreeNode treeNode3 = FindNode(classSettingsRoot, torlafenClassSettings2);
								if (treeNode3 == null)
								{
									break;
								}
								// The " *" suffix marks the default entry in the tree text.
								treeNode3.Text = torlafenClassSettings2.Name + " *";
								break;
							}
						}
					}
					vM.ClassSettingsArray.RemoveObject(torlafenClassSettings);
					vM.RemoveObject(torlafenClassSettings);
					BeginUpdate();
					parent6.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					// Open view scheme designers show class settings, so each one is rescanned to
					// drop the deleted entry.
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
				TorlafenClassPropSettings torlafenClassPropSettings;
				if ((torlafenClassPropSettings = treeNode.Tag as TorlafenClassPropSettings) != null)
				{
					// In the class settings branches, the owning class settings are found by
					// walking up from the node and are marked as changed before the child is
					// detached.
					TorlafenClassSettings classSettings = GetClassSettings(treeNode);
					SetChanges(classSettings);
					classSettings.Properties.Remove(torlafenClassPropSettings);
					BeginUpdate();
					// Selection moves to the parent before Remove so that Windows Forms does not
					// move the selection to a sibling on its own.
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				TorlafenClassPropGroups torlafenClassPropGroups;
				if ((torlafenClassPropGroups = treeNode.Tag as TorlafenClassPropGroups) != null)
				{
					TorlafenClassSettings classSettings2 = GetClassSettings(treeNode);
					SetChanges(classSettings2);
					classSettings2.PropertyGroups.Remove(torlafenClassPropGroups);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				ClassOperSettings classOperSettings;
				if ((classOperSettings = (treeNode.Tag as ClassOperSettings)) != null)
				{
					TorlafenClassSettings classSettings3 = GetClassSettings(treeNode);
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
					TorlafenClassSettings classSettings4 = GetClassSettings(treeNode);
					SetChanges(classSettings4);
					// Presentation object settings can belong directly to class settings
					// (grandparent node) or to a view setting (parent node). The owner list is
					// chosen by position in the tree.
					if (treeNode.Parent.Parent.Tag is TorlafenClassSettings)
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
					TorlafenClassSettings classSettings5 = GetClassSettings(treeNode);
					SetChanges(classSettings5);
					// A button setting is removed from both possible owners, a presentation object
					// setting and a content area. Each call is made only when that owner is found.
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
					TorlafenClassSettings classSettings6 = GetClassSettings(treeNode);
					SetChanges(classSettings6);
					ClassCustomEditorSettings customEditorSettings;
					// The derived settings types are tested from most to least specific, so each
					// kind is removed from its own list. Anything else falls back to Views.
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
					(TorlafenViewDef, ClassViewSettings) viewSettings = GetViewSettings(base.SelectedNode.Parent);
					TorlafenViewDef torlafenViewDef2 = viewSettings.Item1;
					ClassViewSettings item = viewSettings.Item2;
					// If the enclosing view or view setting cannot be resolved, nothing is changed
					// and the node stays.
					if (torlafenViewDef2 == null || item == null)
					{
						return;
					}
					TorlafenClassSettings classSettings7 = GetClassSettings(treeNode);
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
					TorlafenClassSettings classSettings8 = GetClassSettings(treeNode);
					SetChanges(classSettings8);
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
					TorlafenClassSettings classSettings9 = GetClassSettings(treeNode);
					SetChanges(classSettings9);
					// Pages live in the enclosing content area, which is looked up from the tree
					// rather than from the direct parent.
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
					TorlafenClassSettings classSettings10 = GetClassSettings(treeNode);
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
					TorlafenClassSettings classSettings11 = GetClassSettings(treeNode);
					SetChanges(classSettings11);
					GetClassContentPageSettings(treeNode).Items.Remove(classContentItemSettings);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				// Content repository entries are already handled by the earlier branch, so this
				// check is reached only when that earlier test returns false for the same node.
				if (IsContentRepositoryEntry(treeNode))
				{
					TorlafenViewEntry vRI = treeNode.Tag as TorlafenViewEntry;
					// Class level repository items and extension reports sit under a group node,
					// so their class settings are the grandparent.
					TorlafenClassSettings torlafenClassSettings3 = (TorlafenClassSettings)treeNode.Parent.Parent.Tag;
					torlafenClassSettings3.SystemContentRepoItems.Remove(vRI);
					SetChanges(torlafenClassSettings3);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				TorlafenClassExtReportSettings torlafenClassExtReportSettings;
				if ((torlafenClassExtReportSettings = (treeNode.Tag as TorlafenClassExtReportSettings)) != null)
				{
					TorlafenClassSettings torlafenClassSettings4 = (TorlafenClassSettings)treeNode.Parent.Parent.Tag;
					torlafenClassSettings4.ExtensionReports.Remove(torlafenClassExtReportSettings);
					SetChanges(torlafenClassSettings4);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					return;
				}
				if (treeNode.Tag is TorlafenViewScheme)
				{
					TreeNode parent7 = base.SelectedNode.Parent;
					TorlafenViewScheme torlafenViewScheme = (TorlafenViewScheme)base.SelectedNode.Tag;
					vM.ViewSchemes.RemoveObject(torlafenViewScheme);
					vM.RemoveObject(torlafenViewScheme);
					BeginUpdate();
					parent7.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					return;
				}
				if (treeNode.Tag is TorlafenPresentationDef)
				{
					TreeNode parent8 = base.SelectedNode.Parent;
					TorlafenPresentationDef torlafenPresentationDef = (TorlafenPresentationDef)base.SelectedNode.Tag;
					string aMessage5 = string.Format(Tr.Translate("The presentation object '{0}' will be irrevocably deleted. Are you sure that you want to delete the presentation object?"), torlafenPresentationDef.Name);
					// A presentation object shown inside a view belongs to that view and is
					// removed only from it. A top-level one is removed from the whole model and
					// lists the views that use it.
					TreeNode viewNode = GetViewNode(treeNode);
					if (viewNode != null)
					{
						if (flag && !TorlafenGui.ShowWarningYesNo(aMessage5))
						{
							return;
						}
						TorlafenViewDef viewDefFromNode = GetViewDefFromNode(viewNode);
						viewDefFromNode.PresentationObjects.RemoveObject(torlafenPresentationDef);
						SetChanges(viewDefFromNode);
						// The view node is rebuilt from the model instead of removing the single
						// child.
						RescanViewNode(viewNode, viewNode);
					}
					else
					{
						TorlafenStrArray presentationReferences = vM.GetPresentationReferences(torlafenPresentationDef.Name);
						// References are listed only when there is more than one.
						if (presentationReferences.Count > 1)
						{
							aMessage5 = aMessage5 + "\r\n\r\n" + Tr.Translate("The selected presentation object is used in the following views:") + "\r\n";
							for (int num = 0; num < presentationReferences.Count; num++)
							{
								aMessage5 = aMessage5 + "    " + presentationReferences[num] + "\r\n";
							}
						}
						if (flag && !TorlafenGui.ShowWarningYesNo(aMessage5))
						{
							return;
						}
						vM.Presentations.RemoveObject(torlafenPresentationDef);
						vM.RemoveObject(torlafenPresentationDef);
						BeginUpdate();
						parent8.Nodes.Remove(treeNode);
						EndUpdate();
						SetChanges();
					}
					return;
				}
				if (treeNode.Tag is TorlafenButton)
				{
					TorlafenButton torlafenButton = (TorlafenButton)base.SelectedNode.Tag;
					if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The button '{0}' will be irrevocably deleted. Are you sure that you want to delete the button?"), torlafenButton.Name)))
					{
						return;
					}
					// Selection moves up first. The button is then removed from whichever owner
					// holds it: a presentation object, a content page entry, or a content area
					// object view.
					base.SelectedNode = treeNode.Parent;
					TreeNode presentationObjectNode = GetPresentationObjectNode(treeNode);
					if (presentationObjectNode != null)
					{
						TorlafenPresentationDef torlafenPresentationDef2 = (TorlafenPresentationDef)presentationObjectNode.Tag;
						// A button directly under the presentation object is top level. Otherwise
						// it is a menu item of the parent button.
						if (treeNode.Parent.Tag is TorlafenPresentationDef)
						{
							torlafenPresentationDef2.Buttons.RemoveObject(torlafenButton);
						}
						else
						{
							((TorlafenButton)treeNode.Parent.Tag).MenuItems.RemoveObject(torlafenButton);
						}
						// A presentation object inside a view is saved with that view, so the view
						// is marked as changed rather than the presentation object.
						TreeNode viewNode2 = GetViewNode(presentationObjectNode);
						if (viewNode2 != null)
						{
							TorlafenViewDef anObject = GetViewDefFromNode(viewNode2);
							SetChanges(anObject);
						}
						else
						{
							SetChanges(torlafenPresentationDef2);
						}
						BeginUpdate();
						treeNode.Parent.Nodes.Remove(treeNode);
						EndUpdate();
						return;
					}
					if (IsViewEntryContentPage(treeNode.Parent))
					{
						TreeNode treeNode4 = base.SelectedNode.Parent;
						base.SelectedNode = treeNode4;
						TorlafenViewEntry torlafenViewEntry3 = (TorlafenViewEntry)treeNode.Parent.Tag;
						TorlafenReference reference = ((TorlafenObjectViewDef)treeNode4.Tag).Reference;
						// The view manager is told about the removal using the object view's
						// reference before the entry's own button list is changed.
						vM.DeleteButtonByViewSubEntry(reference, torlafenViewEntry3, torlafenButton);
						BeginUpdate();
						torlafenViewEntry3.Buttons.RemoveObject(torlafenButton);
						EndUpdate();
						SetChanges(torlafenViewEntry3);
						RescanContentAreaNode(treeNode4, torlafenViewEntry3);
						treeNode4.EnsureVisible();
						return;
					}
					presentationObjectNode = GetContentAreaNode(treeNode);
					if (presentationObjectNode != null)
					{
						TorlafenObjectViewDef torlafenObjectViewDef = (TorlafenObjectViewDef)presentationObjectNode.Tag;
						if (treeNode.Parent == presentationObjectNode)
						{
							torlafenObjectViewDef.Buttons.RemoveObject(torlafenButton);
						}
						else
						{
							// Anything other than a button or the content area itself as parent
							// leaves the model untouched.
							if (!(treeNode.Parent.Tag is TorlafenButton))
							{
								return;
							}
							((treeNode.Parent.Tag as TorlafenButton)?.MenuItems).RemoveObject(torlafenButton);
						}
						SetChanges(torlafenObjectViewDef);
						BeginUpdate();
						treeNode.Parent.Nodes.Remove(treeNode);
						EndUpdate();
					}
					return;
				}
				if (treeNode.Tag is TorlafenPresentationItemDef)
				{
					TreeNode parent9 = base.SelectedNode.Parent;
					TorlafenPresentationDef torlafenPresentationDef3 = (TorlafenPresentationDef)parent9.Tag;
					TorlafenPresentationItemDef itemDef = (TorlafenPresentationItemDef)base.SelectedNode.Tag;
					if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The item '{0}' will be irrevocably deleted. Are you sure that you want to delete the item?"), itemDef.ClassName)))
					{
						return;
					}
					torlafenPresentationDef3.Items.RemoveObject(itemDef);
					// Changes go to the enclosing view when there is one, otherwise to the
					// presentation object itself.
					TreeNode viewNode3 = GetViewNode(parent9);
					if (viewNode3 != null)
					{
						TorlafenViewDef viewDefFromNode2 = GetViewDefFromNode(viewNode3);
						SetChanges(viewDefFromNode2);
					}
					else
					{
						SetChanges(torlafenPresentationDef3);
					}
					base.SelectedNode = treeNode.Parent;
					BeginUpdate();
					parent9.Nodes.Remove(treeNode);
					EndUpdate();
					return;
				}
				if (treeNode.Tag is TorlafenStateMonitorDef)
				{
					TreeNode parent10 = base.SelectedNode.Parent;
					TorlafenStateMonitorDef torlafenStateMonitorDef = (TorlafenStateMonitorDef)base.SelectedNode.Tag;
					string text = "";
					// Deletion is refused while any item of another monitor names this monitor as
					// its ContextMonitor. Each such item adds a "monitor : item" line to the
					// error.
					for (int num2 = 0; num2 < vM.Monitors.Count; num2++)
					{
						TorlafenStateMonitorDef torlafenStateMonitorDef2 = vM.Monitors[num2];
						if (torlafenStateMonitorDef2 != torlafenStateMonitorDef)
						{
							for (int num3 = 0; num3 < torlafenStateMonitorDef2.Items.Count; num3++)
							{
								TorlafenStateMonitorItemDef torlafenStateMonitorItemDef = torlafenStateMonitorDef2.Items[num3];
								if (torlafenStateMonitorItemDef.ContextMonitor == torlafenStateMonitorDef.Name)
								{
									text = text + torlafenStateMonitorDef2.Name + " : " + torlafenStateMonitorItemDef.Name + "\r\n";
								}
							}
						}
					}
					// An empty text means no references were found, and only then is confirmation
					// asked for.
					if (text != "")
					{
						TorlafenGui.ShowError(string.Format(Tr.Translate("Cannot delete Monitor '{0}'"), torlafenStateMonitorDef.Name) + "\r\n" + Tr.Translate("The monitor is used by another monitors.) + \r\n") + text);
					}
					else
					{
						if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The monitor '{0}' will be irrevocably deleted. Are you sure that you want to delete the monitor?"), torlafenStateMonitorDef.Name)))
						{
							return;
						}
						vM.Monitors.RemoveObject(torlafenStateMonitorDef);
						vM.RemoveObject(torlafenStateMonitorDef);
						BeginUpdate();
						parent10.Nodes.Remove(treeNode);
						EndUpdate();
						SetChanges();
					}
					return;
				}
				if (treeNode.Tag is TorlafenStateMonitorItemDef)
				{
					TreeNode parent11 = base.SelectedNode.Parent;
					TorlafenStateMonitorDef torlafenStateMonitorDef3 = (TorlafenStateMonitorDef)parent11.Tag;
					TorlafenStateMonitorItemDef torlafenStateMonitorItemDef2 = (TorlafenStateMonitorItemDef)base.SelectedNode.Tag;
					if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The monitor item '{0}' will be irrevocably deleted. Are you sure that you want to delete the monitor item?"), torlafenStateMonitorItemDef2.Name)))
					{
						return;
					}
					torlafenStateMonitorDef3.Items.Remove(torlafenStateMonitorItemDef2);
					BeginUpdate();
					parent11.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges(torlafenStateMonitorDef3);
					return;
				}
				if (treeNode.Tag is TorlafenXmlObject)
				{
					TreeNode parent12 = base.SelectedNode.Parent;
					TorlafenXmlObject torlafenXmlObject = (TorlafenXmlObject)base.SelectedNode.Tag;
					vM.XmlObjects.RemoveObject(torlafenXmlObject);
					vM.RemoveObject(torlafenXmlObject);
					BeginUpdate();
					parent12.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					return;
				}
				TorlafenWidget torlafenWidget;
				if ((torlafenWidget = (treeNode.Tag as TorlafenWidget)) != null)
				{
					TreeNode parent13 = base.SelectedNode.Parent;
					vM.Widgets.RemoveObject(torlafenWidget);
					vM.RemoveObject(torlafenWidget);
					BeginUpdate();
					parent13.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					return;
				}
				if (treeNode.Tag is TorlafenObjectViewDef)
				{
					TreeNode parent14 = base.SelectedNode.Parent;
					TorlafenObjectViewDef torlafenObjectViewDef2 = (TorlafenObjectViewDef)base.SelectedNode.Tag;
					// Deleting a public object view also removes every public workspace named by
					// its workspace entries. Non-public or unknown workspaces are kept.
					if (torlafenObjectViewDef2.IsPublic)
					{
						for (int num4 = 0; num4 < torlafenObjectViewDef2.Entries.Count; num4++)
						{
							if (!torlafenObjectViewDef2.Entries[num4].IsWorkspace)
							{
								continue;
							}
							TorlafenWorkSpaceDef workSpaceDef = vM.GetWorkSpaceDef(torlafenObjectViewDef2.Entries[num4].Name);
							if (workSpaceDef != null && workSpaceDef.IsPublic)
							{
								vM.ObjectViews.RemoveObject(workSpaceDef);
								vM.RemoveObject(workSpaceDef);
							}
						}
					}
					vM.ObjectViews.RemoveObject(torlafenObjectViewDef2);
					vM.RemoveObject(torlafenObjectViewDef2);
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
				if (treeNode.Tag is TorlafenTextTemplate)
				{
					TreeNode parent17 = base.SelectedNode.Parent;
					TorlafenTextTemplate anObject4 = (TorlafenTextTemplate)base.SelectedNode.Tag;
					vM.TextTemplates.RemoveObject(anObject4);
					vM.RemoveObject(anObject4);
					BeginUpdate();
					parent17.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					return;
				}
				if (treeNode.Tag is TorlafenLocaleTextTemplate)
				{
					TreeNode parent18 = base.SelectedNode.Parent;
					TorlafenTextTemplate torlafenTextTemplate = (TorlafenTextTemplate)parent18.Tag;
					TorlafenLocaleTextTemplate obj = (TorlafenLocaleTextTemplate)base.SelectedNode.Tag;
					if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The locale text template '{0}' will be irrevocably deleted. Are you sure that you want to delete the locale text template?"), obj.DisplayName)))
					{
						return;
					}
					torlafenTextTemplate.LocaleTexts.RemoveObject(obj);
					BeginUpdate();
					parent18.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges(torlafenTextTemplate);
					return;
				}
				if (treeNode.Tag is TorlafenTextTemplateQuery)
				{
					TreeNode parent19 = base.SelectedNode.Parent;
					TorlafenTextTemplate torlafenTextTemplate2 = (TorlafenTextTemplate)parent19.Tag;
					TorlafenTextTemplateQuery obj2 = (TorlafenTextTemplateQuery)base.SelectedNode.Tag;
					if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The query for the text '{0}' will be irrevocably deleted. Are you sure that you want to delete the query?"), obj2.Name)))
					{
						return;
					}
					torlafenTextTemplate2.Queries.RemoveObject(obj2);
					BeginUpdate();
					parent19.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges(torlafenTextTemplate2);
					return;
				}
				if (treeNode.Tag is TorlafenIconGroupDef)
				{
					TreeNode parent20 = base.SelectedNode.Parent;
					TorlafenIconGroupDef torlafenIconGroupDef = (TorlafenIconGroupDef)base.SelectedNode.Tag;
					if (flag && !TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The icon group '{0}' will be irrevocably deleted. Are you sure that you want to delete the icon group?"), torlafenIconGroupDef.Name)))
					{
						return;
					}
					vM.IconGroups.RemoveObject(torlafenIconGroupDef);
					vM.RemoveObject(torlafenIconGroupDef);
					BeginUpdate();
					parent20.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges();
					return;
				}
				if (treeNode.Tag is TorlafenIconDef)
				{
					TreeNode parent21 = base.SelectedNode.Parent;
					TorlafenIconGroupDef torlafenIconGroupDef2 = (TorlafenIconGroupDef)parent21.Tag;
					TorlafenIconDef torlafenIconDef = (TorlafenIconDef)base.SelectedNode.Tag;
					if (flag && !TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The icon definition '{0}' will be irrevocably deleted. Are you sure that you want to delete the icon definition?"), torlafenIconDef.Name)))
					{
						return;
					}
					torlafenIconGroupDef2.Icons.RemoveObject(torlafenIconDef);
					BeginUpdate();
					parent21.Nodes.Remove(treeNode);
					EndUpdate();
					SetChanges(torlafenIconGroupDef2);
					return;
				}
				if (treeNode.Tag is TorlafenWizardDef)
				{
					TreeNode parent22 = base.SelectedNode.Parent;
					TorlafenWizardDef torlafenWizardDef = (TorlafenWizardDef)base.SelectedNode.Tag;
					vM.Wizards.RemoveObject(torlafenWizardDef);
					vM.RemoveObject(torlafenWizardDef);
					BeginUpdate();
					treeNode.Remove();
					// When the last wizard is removed from a grouping node, that node is removed
					// too and selection moves one level higher.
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
				if (treeNode.Tag is TorlafenWizardStep)
				{
					TorlafenWizardStep torlafenWizardStep = (TorlafenWizardStep)base.SelectedNode.Tag;
					TorlafenWizardDef torlafenWizardDef2 = (TorlafenWizardDef)GetWizardNode(base.SelectedNode).Tag;
					TreeNode parent23 = base.SelectedNode.Parent;
					if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The wizard step view definition '{0}' will be irrevocably deleted. Are you sure that you want to delete the wizard step view definition?"), torlafenWizardStep.Name)))
					{
						return;
					}
					// A step is owned either by the wizard itself or by a parent step, depending
					// on the parent node's Tag.
					if (parent23.Tag is TorlafenWizardDef)
					{
						torlafenWizardDef2.RemoveStep(torlafenWizardStep);
					}
					else if (parent23.Tag is TorlafenWizardStep)
					{
						((TorlafenWizardStep)parent23.Tag).RemoveStep(torlafenWizardStep);
					}
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent23;
					base.SelectedNode.EnsureVisible();
					SetChanges(torlafenWizardDef2);
					return;
				}
				if (treeNode.Tag is TorlafenWizardCheck)
				{
					TorlafenWizardCheck torlafenWizardCheck = (TorlafenWizardCheck)base.SelectedNode.Tag;
					TreeNode parent24 = treeNode.Parent;
					TreeNode wizardNode = GetWizardNode(base.SelectedNode);
					TorlafenWizardStep torlafenWizardStep2 = (TorlafenWizardStep)parent24.Parent.Tag;
					TorlafenWizardDef torlafenWizardDef3 = (TorlafenWizardDef)wizardNode.Tag;
					if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The wizard step check definition '{0}' will be irrevocably deleted. Are you sure that you want to delete the wizard step check?"), torlafenWizardCheck)))
					{
						return;
					}
					// The check's owning step is two levels up, because checks sit under a group
					// node below the step.
					torlafenWizardStep2.CheckEntries.Remove(torlafenWizardCheck);
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent24;
					base.SelectedNode.EnsureVisible();
					SetChanges(torlafenWizardDef3);
					return;
				}
				if (treeNode.Tag is TorlafenWizardCondition)
				{
					TorlafenWizardCondition torlafenWizardCondition = (TorlafenWizardCondition)base.SelectedNode.Tag;
					TreeNode parent25 = treeNode.Parent;
					TreeNode wizardNode2 = GetWizardNode(base.SelectedNode);
					TorlafenWizardStep torlafenWizardStep3 = (TorlafenWizardStep)parent25.Parent.Tag;
					TorlafenWizardDef torlafenWizardDef4 = (TorlafenWizardDef)wizardNode2.Tag;
					if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The wizard step condition '{0}' will be irrevocably deleted. Are you sure that you want to delete the wizard step condition?"), torlafenWizardCondition)))
					{
						return;
					}
					torlafenWizardStep3.PreConditions.Remove(torlafenWizardCondition);
					SetChanges(torlafenWizardDef4);
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent25;
					base.SelectedNode.EnsureVisible();
					return;
				}
				if (treeNode.Tag is TorlafenWizardAction)
				{
					TorlafenWizardAction torlafenWizardAction = (TorlafenWizardAction)base.SelectedNode.Tag;
					TreeNode parent26 = treeNode.Parent;
					TreeNode wizardNode3 = GetWizardNode(base.SelectedNode);
					TorlafenWizardStep torlafenWizardStep4 = (TorlafenWizardStep)parent26.Parent.Tag;
					TorlafenWizardDef torlafenWizardDef5 = (TorlafenWizardDef)wizardNode3.Tag;
					if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The wizard step action '{0}' will be irrevocably deleted. Are you sure that you want to delete the wizard step action?"), torlafenWizardAction.Name)))
					{
						return;
					}
					// An action is removed from all three action lists, because the tree node does
					// not say which list holds it. Lists that do not contain it are left as they
					// were.
					torlafenWizardStep4.PreActions.Remove(torlafenWizardAction);
					torlafenWizardStep4.PostActions.Remove(torlafenWizardAction);
					torlafenWizardStep4.CancelActions.Remove(torlafenWizardAction);
					SetChanges(torlafenWizardDef5);
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent26;
					base.SelectedNode.EnsureVisible();
					return;
				}
				if (treeNode.Tag is TorlafenSolutionManagerDef)
				{
					TorlafenSolutionManagerDef torlafenSolutionManagerDef = (TorlafenSolutionManagerDef)treeNode.Tag;
					vM.SolutionManagers.Remove(torlafenSolutionManagerDef);
					vM.RemoveObject(torlafenSolutionManagerDef);
					BeginUpdate();
					base.SelectedNode = treeNode.Parent;
					treeNode.Remove();
					EndUpdate();
					SetChanges();
					return;
				}
				if (treeNode.Tag is TorlafenObjectCockpitDef)
				{
					TorlafenObjectCockpitDef torlafenObjectCockpitDef = (TorlafenObjectCockpitDef)treeNode.Tag;
					TreeNode parent27 = treeNode.Parent;
					TorlafenObjectViewDef torlafenObjectViewDef3 = (TorlafenObjectViewDef)parent27.Tag;
					torlafenObjectViewDef3.Cockpits.RemoveObject(torlafenObjectCockpitDef);
					SetChanges(torlafenObjectViewDef3);
					// The cockpit's view definition, if any, is reported as deleted to the design
					// manager so that an open designer for it can react.
					TorlafenViewDef viewDef = torlafenObjectCockpitDef.ViewDef;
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
					TorlafenObjectViewDef torlafenObjectViewDef4 = (TorlafenObjectViewDef)GetContentAreaNode(treeNode).Tag;
					TreeNode parent28 = treeNode.Parent;
					((TorlafenViewEntry)parent28.Tag).Profile.Entries.Remove(itemDef2);
					SetChanges(torlafenObjectViewDef4);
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
					TorlafenObjectViewDef torlafenObjectViewDef5 = (TorlafenObjectViewDef)GetContentAreaNode(treeNode).Tag;
					TreeNode parent29 = treeNode.Parent;
					// A profile property belongs either to a view entry profile or to a group,
					// depending on its parent node.
					if (parent29.Tag is TorlafenViewEntry)
					{
						((TorlafenViewEntry)parent29.Tag).Profile.Entries.Remove(itemDef3);
					}
					else if (parent29.Tag is ProfileGroupDef)
					{
						((ProfileGroupDef)parent29.Tag).Entries.Remove(itemDef3);
					}
					SetChanges(torlafenObjectViewDef5);
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent29;
					base.SelectedNode.EnsureVisible();
					return;
				}
				if (treeNode.Tag is TorlafenSelectorDef)
				{
					_ = (TorlafenSelectorDef)treeNode.Tag;
					TreeNode parent30 = treeNode.Parent;
					CmDeleteSelectorDef(treeNode);
					base.SelectedNode = parent30;
					base.SelectedNode.EnsureVisible();
					return;
				}
				if (treeNode.Tag is TorlafenSelectorClassEntry)
				{
					TorlafenSelectorClassEntry anObject5 = (TorlafenSelectorClassEntry)treeNode.Tag;
					TorlafenSelectorDef torlafenSelectorDef = (TorlafenSelectorDef)treeNode.Parent.Tag;
					if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("Are you sure that you want to remove the {0} ?"), anObject5.ClassName)))
					{
						return;
					}
					torlafenSelectorDef.ClassEntries.Remove(anObject5);
					SetChanges(torlafenSelectorDef);
					TreeNode parent31 = treeNode.Parent;
					BeginUpdate();
					treeNode.Remove();
					EndUpdate();
					base.SelectedNode = parent31;
					base.SelectedNode.EnsureVisible();
					return;
				}
				if (treeNode.Tag is DecisionTreeDef)
				{
					DecisionTreeDef anObject6 = (DecisionTreeDef)treeNode.Tag;
					if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The decision tree {0} will be irrevocably deleted. Are you sure that you want to delete the decision tree?"), anObject6.Name)))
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
					if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The decision tree node {0} will be irrevocably deleted. Are you sure that you want to delete the decision tree node?"), decisionTreeNodeDef)))
					{
						return;
					}
					TreeNode parent32 = treeNode.Parent;
					// Deleting a decision tree node clears the link that pointed to it, the tree's
					// RootNode or a branch's NextNode. The node's subtree is dropped with it.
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
					if (!TorlafenGui.ShowWarningYesNo(string.Format(Tr.Translate("The decision tree branch {0} will be irrevocably deleted. Are you sure that you want to delete the decision tree branch?"), decisionTreeBranchDef)))
					{
						return;
					}
					TreeNode parent33 = treeNode.Parent;
					// A branch is detached from its node's branch list only when the parent node
					// is a decision tree node.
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
					if (!TorlafenGui.ShowWarningYesNo(Tr.Translate("Would you like to delete the visualization item?")))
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
					if (treeNode.Tag is TorlafenGuiScheme)
					{
						TreeNode parent35 = base.SelectedNode.Parent;
						TorlafenGuiScheme torlafenGuiScheme = (TorlafenGuiScheme)treeNode.Tag;
						// The default GUI scheme is never deleted; the command silently does
						// nothing for it.
						if (!torlafenGuiScheme.Default)
						{
							vM.GuiSchemes.RemoveObject(torlafenGuiScheme);
							vM.RemoveObject(torlafenGuiScheme);
							BeginUpdate();
							parent35.Nodes.Remove(treeNode);
							EndUpdate();
							SetChanges();
						}
					}
					if (treeNode.Tag is SecondaryViewDef)
					{
						SecondaryViewDef secondaryViewDef = treeNode.Tag as SecondaryViewDef;
						// A secondary view is owned by a view, a wizard, or a wizard step, tried
						// in that order through PrimaryDef.
						TorlafenViewDef torlafenViewDef3 = secondaryViewDef.PrimaryDef as TorlafenViewDef;
						TreeNode parent36;
						TorlafenObjectViewDef parentObjectView;
						if (torlafenViewDef3 != null)
						{
							torlafenViewDef3.SecondaryViews.Remove(secondaryViewDef);
							SetChanges(torlafenViewDef3);
						}
						else
						{
							TorlafenWizardDef torlafenWizardDef6 = secondaryViewDef.PrimaryDef as TorlafenWizardDef;
							if (torlafenWizardDef6 != null)
							{
								torlafenWizardDef6.SecondaryViews.Remove(secondaryViewDef);
								SetChanges(torlafenWizardDef6);
							}
							else
							{
								TorlafenWizardStep torlafenWizardStep5;
								torlafenWizardStep5 = secondaryViewDef.PrimaryDef as TorlafenWizardStep;
								torlafenWizardStep5.SecondaryViews.Remove(secondaryViewDef);
								SetChanges(torlafenWizardStep5);
							}
						}
						parent36 = treeNode.Parent;
						BeginUpdate();
						treeNode.Remove();
						EndUpdate();
						base.SelectedNode = parent36;
						base.SelectedNode.EnsureVisible();
						// The enclosing object view, or failing that the wizard, is also marked as
						// changed, because the secondary view is saved with it.
						parentObjectView = GetParentObjectView(parent36);
						if (parentObjectView != null)
						{
							SetChanges(parentObjectView);
                            return;
						}
						TreeNode wizardNode4 = GetWizardNode(parent36);
						if (wizardNode4 != null)
						{
							TorlafenWizardDef torlafenWizardDef7 = wizardNode4.Tag as TorlafenWizardDef;
							if (torlafenWizardDef7 != null)
							{
								SetChanges(torlafenWizardDef7);
							}
						}
					}
					else if (treeNode.Tag is TorlafenConditionDef)
					{
						TreeNode parent37 = base.SelectedNode.Parent;
						TorlafenConditionDef torlafenConditionDef = base.SelectedNode.Tag as TorlafenConditionDef;
						if (flag && !TorlafenGui.ShowWarningYesNo(Tr.Translate("Would you like to delete the condition?")))
						{
							return;
						}
						// Conditions and actions are first removed from the tree object and then
						// from the view manager's list and registry.
						tree.DeleteObject(torlafenConditionDef);
						vM.Conditions.Remove(torlafenConditionDef);
						vM.RemoveObject(torlafenConditionDef);
						BeginUpdate();
						parent37.Nodes.Remove(treeNode);
						EndUpdate();
						SetChanges();
					}
					else
					{
						TorlafenActionDef torlafenActionDef;
						if ((torlafenActionDef = (treeNode.Tag as TorlafenActionDef)) != null)
						{
							TreeNode parent38 = base.SelectedNode.Parent;
							if (flag && !TorlafenGui.ShowWarningYesNo(Tr.Translate("Would you like to delete the action?")))
							{
								return;
							}
							tree.DeleteObject(torlafenActionDef);
							vM.Actions.Remove(torlafenActionDef);
							vM.RemoveObject(torlafenActionDef);
							BeginUpdate();
							parent38.Nodes.Remove(treeNode);
							EndUpdate();
							SetChanges();
						}
						// Class content areas also reach this check; they are removed from the
						// class settings on the grandparent node.
						ClassContentAreaSettings classContentAreaSettings3;
						if ((classContentAreaSettings3 = (treeNode.Tag as ClassContentAreaSettings)) != null)
						{
							TorlafenClassSettings torlafenClassSettings5 = treeNode.Parent.Parent.Tag as TorlafenClassSettings;
							torlafenClassSettings5.ContentAreas.Remove(classContentAreaSettings3);
							SetChanges(torlafenClassSettings5);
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
