/*
 * Command handlers for a presentation-model design tree. Most handlers take the selected or given
 * TreeNode and cast its Tag, and often the Tag of its parent or grandparent, to the definition
 * type the command expects. They then edit that definition: they add, link or remove applications,
 * explorers, explorer nodes, workspaces, content pages, property groups, buttons and reports. Each
 * edit is flagged with SetChanges, and the tree is updated between BeginUpdate and EndUpdate.
 * Handlers that open a selection dialog stop without changes unless it returns OK with a
 * selection. Because branches are chosen by Tag type, a handler called on a node in an unexpected
 * position throws InvalidCastException.
 */
using System;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using AlfaCore.ContentAreaRepository;
using PrideRen;
using BellaTra;

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        #region Commands
        // ---------------------------------------------------------------------------------------------
        // CmDeleteSelectorDef(TreeNode aNode)
        // ---------------------------------------------------------------------------------------------
        private void CmDeleteSelectorDef(TreeNode aNode)
        {
            // The node's Tag must hold the selector definition; any other Tag type makes this cast
            // throw.
            AlfaSelectorDef aDef = (AlfaSelectorDef)aNode.Tag;

            // The selector is taken out of the Selectors list and also passed to RemoveObject.
            // Both happen, along with the change flag, before any tree work.
            VM.Selectors.Remove(aDef);
            VM.RemoveObject(aDef);
            SetChanges();

            // The parent must be read before Remove, because a removed TreeNode no longer has a
            // Parent.
            TreeNode parentNode = aNode.Parent;
            BeginUpdate();
            aNode.Remove();

            // A selector sits either directly under selectorRoot or under an intermediate node. A
            // parent left without children is removed as well, and selection then falls back to
            // selectorRoot.
            if (parentNode == selectorRoot)
            {
                SelectedNode = selectorRoot;
            }
            else
            {
                if (parentNode.Nodes.Count == 0)
                {
                    parentNode.Remove();
                    SelectedNode = selectorRoot;
                }
                else
                {
                    SelectedNode = parentNode;
                }
            }
            EndUpdate();
            // Every branch above sets SelectedNode, so this scrolls to selectorRoot, the remaining
            // parent, or selectorRoot again.
            SelectedNode.EnsureVisible();
        }


        // ---------------------------------------------------------------------------------------------
        // CmDeleteViewEntry(TreeNode aNode)
        // ---------------------------------------------------------------------------------------------
        private void CmDeleteViewEntry(TreeNode aNode)
        {
            // The parent node's Tag decides which collection owns the entry. The type checks run
            // in order and only the first match runs. If none matches, only the tree node is
            // removed at the end.
            AlfaViewEntry aDef = (AlfaViewEntry)aNode.Tag;
            TreeNode parentNode = aNode.Parent;

            // Explorer-node case: the entry is flagged on the explorer definition, which is the
            // grandparent's Tag. This is the only branch that moves the selection, and it moves it
            // to the parent node.
            if (parentNode.Tag is AlfaExplNodeDef)
            {
                AlfaExplNodeDef iDef = (AlfaExplNodeDef)parentNode.Tag;
                AlfaExplorerDef explDef = (AlfaExplorerDef)parentNode.Parent.Tag;
                iDef.Entries.Remove(aDef);
                SetChanges(explDef);

                BeginUpdate();
                aNode.Remove();
                EndUpdate();
                SelectedNode = parentNode;
                SelectedNode.EnsureVisible();
            }
            else if (parentNode.Tag is AlfaObjectViewDef)
            {
                AlfaObjectViewDef iDef = (AlfaObjectViewDef)parentNode.Tag;
                iDef.Entries.RemoveObject(aDef);
                SetChanges(iDef);
                // For a public object view, deleting a workspace entry also deletes the workspace
                // definition, found by the entry's Name. A null lookup means there is no
                // definition left to delete.
                if (iDef.IsPublic && aDef.Type == AlfaViewEntry.Types.Workspace)
                {
                    AlfaWorkSpaceDef wsDef = VM.GetWorkSpaceDef(aDef.Name);
                    if (wsDef != null)
                    {
                        VM.WorkSpaces.Remove(wsDef);
                        VM.RemoveObject(wsDef);
                    }
                }
            }
            else if (parentNode.Tag is AlfaObjectCockpitDef)
            {
                ((AlfaObjectCockpitDef)parentNode.Tag).Entries.RemoveObject(aDef);
                // Cockpit entries are flagged on the object view one level above. The cast
                // requires the cockpit node to sit directly under an object view node.
                SetChanges((AlfaObjectViewDef)parentNode.Parent.Tag);
            }
            else if (parentNode.Tag is GuidedDataViewDef)
            {
                GuidedDataViewDef iDef = (GuidedDataViewDef)parentNode.Tag;
                iDef.Entries.RemoveObject(aDef);
                SetChanges(iDef);
            }
            else if (IsViewEntryWorkspace(parentNode))
            {
                // GetWorkspace resolves the owning workspace from the parent node, and that
                // workspace is what gets flagged.
                AlfaWorkSpaceDef wsDef = GetWorkspace(parentNode);
                wsDef.Entries.RemoveObject(aDef);
                SetChanges(wsDef);
            }
            else if (IsViewEntryContentPage(parentNode))
            {
                AlfaViewEntry nvEntry = new AlfaViewEntry(aDef.Name, aDef.Type);
                AlfaObjectViewDef aViewDef = null;
                // A content page need not sit under an object view. When it does not, aViewDef
                // stays null, and only the page entry is flagged with no layout adaptation.
                if (parentNode.Parent.Tag is AlfaObjectViewDef)
                {
                    aViewDef = (AlfaObjectViewDef)parentNode.Parent.Tag;
                }

                AlfaViewEntry parentEntry = (AlfaViewEntry)parentNode.Tag;
                parentEntry.SubEntries.RemoveObject(aDef);

                if (aViewDef != null)
                {
                    SetChanges(aViewDef);
                    // The layout is adapted with isAdd false only after aDef has been removed from
                    // the page's SubEntries.
                    CA_ExpandCustomizationManager.AdaptCaLayout(aViewDef, parentEntry, aDef, isAdd: false);
                }
                SetChanges(parentEntry);
            }
            // This removal is shared by all branches, including the case where no Tag type
            // matched.
            BeginUpdate();
            aNode.Remove();
            EndUpdate();
        }


        // ------------------------------------------------------------------------------------------------------------
        private void CmDeleteContentRepositoryEntry(TreeNode aNode)
        {
            AlfaViewEntry aDef = (AlfaViewEntry)aNode.Tag;
            // Repository entries sit two levels below the class settings node. If the
            // grandparent's Tag is not AlfaClassSettings, the model is untouched and only the tree
            // node is removed.
            if (aNode.Parent.Parent.Tag is AlfaClassSettings classSettings)
            {
                classSettings.SystemContentRepoItems.Remove(aDef);
                
                SetChanges(classSettings);

                // The same class settings are flagged both here and on ms.ExpandManager.
                ms.ExpandManager.SetChanges(classSettings);
            }
            BeginUpdate();
            aNode.Remove();
            EndUpdate();
        }


        // ---------------------------------------------------------------------------------------------
        // CmNewApplication(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmNewApplication(AlfaUniEntry anEntry)
        {
            AlfaViewManager view = VM;
            AlfaAppDef newDef = new AlfaAppDef();
            // The name comes from GetApplicationUniqueName with "Application" as the base, and the
            // application gets a fresh Guid.
            newDef.Name = view.GetApplicationUniqueName("Application"); // Cs51436
            newDef.Guid = AlfaGuid.New();
            view.Applications.Add(newDef);

            // The Applications list is re-sorted after each addition, while the tree node is
            // simply appended under applRoot.
            view.Applications.Sort();

            TreeNode aNode = applRoot.Nodes.Add(newDef.Name);
            aNode.Tag = newDef;
            aNode.ImageKey = "Application";
            aNode.SelectedImageKey = "Application";

            // The new node is selected and scrolled into view before SetChanges is called on the
            // application.
            SelectedNode = aNode;
            aNode.EnsureVisible();

            SetChanges(newDef);
        }


        // ---------------------------------------------------------------------------------------------
        // CmAddExplorer(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmAddExplorer(AlfaUniEntry anEntry)
        {
            // The selected node's Tag must be an AlfaAppDef, because the explorer is added to that
            // application.
            if (SelectedNode == null)
            {
                return;
            }

            AlfaViewManager view = VM;
            AlfaAppDef iAppDef = (AlfaAppDef)SelectedNode.Tag;

            AlfaExplorerDefArray explorers = view.Explorers;
            // Explorers are sorted by name before being handed to the dialog as its items.
            explorers.SortByName();

            AlfaObjSelectComboDlg dlgSelect = new AlfaObjSelectComboDlg();
            dlgSelect.Text = Tr.Translate("Select Explorer");
            dlgSelect.Items = explorers;
            DialogResult result = dlgSelect.ShowDialog();
            // The dialog is disposed before SelectionCount and Selection are read, so both reads
            // depend on values still held by the disposed dialog.
            dlgSelect.Dispose();

            // A cancelled dialog or an empty selection leaves the application unchanged.
            if (result != DialogResult.OK || dlgSelect.SelectionCount == 0)
            {
                return;
            }

            AlfaExplorerDef explDef = (AlfaExplorerDef)dlgSelect.Selection[0];

            if (explDef == null)
            {
                return;
            }

            // Applications refer to explorers by name only, so a name already in the list is
            // refused with an error and nothing is added.
            if (iAppDef.Explorers.IndexOf(explDef.Name) != -1)
            {
                AlfaGui.ShowError("Selected explorer is already in application.");
                return;
            }

            iAppDef.Explorers.Add(explDef.Name);
            BeginUpdate();
            // The tree is rescanned from Nodes[0] rather than receiving one added node. FindNode
            // then looks for the explorer under the still-selected application node; if no node is
            // found, the selection stays on the application.
            RescanApplications(Nodes[0]);
            TreeNode childNode = FindNode(SelectedNode, explDef);
            if (childNode != null)
            {
                SelectedNode = childNode;
                childNode.EnsureVisible();
            }
            EndUpdate();
            SetChanges(iAppDef);
        } // CmAddExplorer()


        // ---------------------------------------------------------------------------------------------
        // CmNewExplorer(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmNewExplorer(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }

            AlfaViewManager view = VM;
            AlfaExplorerDef newDef = new AlfaExplorerDef();
            // The name comes from GetExplorerUniqueName with "Explorer" as the base.
            newDef.Name = view.GetExplorerUniqueName("Explorer"); // Cs51436
            newDef.Guid = AlfaGuid.New();

            // The selected node's Tag must be an AlfaAppDef. The new explorer is both referenced
            // by name in that application and registered in the global Explorers list.
            AlfaAppDef appDef = (AlfaAppDef)SelectedNode.Tag;
            appDef.Explorers.Add(newDef.Name);

            view.Explorers.Add(newDef);
            view.Explorers.Sort();

            // The child node is appended directly under the application node, with no rescan, and
            // then selected.
            TreeNode aNode = SelectedNode.Nodes.Add(newDef.Name);
            aNode.Tag = newDef;
            aNode.ImageKey = "Explorer";
            aNode.SelectedImageKey = "Explorer";

            SelectedNode = aNode;
            aNode.EnsureVisible();
            SetChanges(appDef);
        }


        // ---------------------------------------------------------------------------------------------
        // CmRemoveExplorer(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmRemoveExplorer(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }

            // The selected node must be an explorer whose parent node carries the owning
            // application.
            TreeNode appNode = SelectedNode.Parent;
            AlfaExplorerDef explDef = (AlfaExplorerDef)SelectedNode.Tag;

            AlfaAppDef appDef = (AlfaAppDef)appNode.Tag;
            // Only the application's name reference is removed. The explorer definition stays in
            // Explorers, so CmAddExplorer can offer it again.
            appDef.Explorers.Remove(explDef.Name);

            BeginUpdate();
            // The explorer's node is not removed here directly; the application node is refreshed
            // through RescanApplications and then selected.
            RescanApplications(appNode);
            SelectedNode = appNode;
            appNode.EnsureVisible();            
            EndUpdate();
            SetChanges(appDef);
        }


        // ---------------------------------------------------------------------------------------------
        // CmNewExplNode(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmNewExplNode(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }
            TreeNode explNode = SelectedNode;
            AlfaViewManager view = VM;
            AlfaModelSource ms = MS;
            // The selected node's Tag must be an explorer definition, which will own the new node.
            AlfaExplorerDef explDef = (AlfaExplorerDef)explNode.Tag;

            AlfaObjSelectComboDlg dlgSelect = new AlfaObjSelectComboDlg();
            dlgSelect.Text = Tr.Translate("Select Class");
            // The dialog lists every class name from GetAllClassNames, sorted. Its first selection
            // is read back as a string class name.
            AlfaStrArray classNames = ms.GetAllClassNames();
            classNames.Sort();
            dlgSelect.Items = classNames;
            DialogResult result = dlgSelect.ShowDialog();
            dlgSelect.Dispose();

            if (result != DialogResult.OK || dlgSelect.SelectionCount == 0)
            {
                return;
            }
            // The new node definition is built from the class name and linked back to its explorer
            // before it joins the explorer's Nodes.
            AlfaExplNodeDef newDef = new AlfaExplNodeDef((string)dlgSelect.Selection[0]);
            newDef.Explorer = explDef;
            explDef.Nodes.Add(newDef);

            BeginUpdate();
            // The tree is rescanned from Nodes[0] for this explorer. FindNode then looks for the
            // new node under the explorer node; if it is found, it is selected.
            RescanExplorers(Nodes[0], explDef);
            TreeNode childNode = FindNode(explNode, newDef);
            if (childNode != null)
            {
                SelectedNode = childNode;
                childNode.EnsureVisible();
            }
            EndUpdate();
            SetChanges(explDef);
        }


        private void CmNewObjectPresentation(AlfaUniEntry anEntry)
        {

        }

        // ---------------------------------------------------------------------------------------------
        // CmNewObjectViewButton(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmNewObjectViewButton(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }

            // Two placements are handled: the object view node itself, or a page entry directly
            // under an object view. Any other Tag leaves the command without effect.
            TreeNode objViewNode = SelectedNode;
            AlfaObjectViewDef objViewDef = objViewNode.Tag as AlfaObjectViewDef;
            AlfaButton aBtn;
            if (objViewDef != null)
            {
                aBtn = new AlfaButton();
                // The name is "MenuItem" plus the current button count plus one, so a view with 2
                // buttons gets "MenuItem3". The caption repeats the name, and no check against
                // existing names is made.
                aBtn.Name = "MenuItem" + (objViewDef.Buttons.Count + 1);
                aBtn.Caption = aBtn.Name;
                objViewDef.Buttons.Add(aBtn);

                BeginUpdate();
                // Instead of adding one node, all children of the view node are cleared and
                // rebuilt by BuildContentAreaNode, which is given the new button.
                objViewNode.Nodes.Clear();
                BuildContentAreaNode(objViewNode, objViewDef, aBtn);
                EndUpdate();
                SetChanges(objViewDef);
                return;
            }

            AlfaViewEntry aViewEntry = objViewNode.Tag as AlfaViewEntry;
            if (aViewEntry != null && aViewEntry.IsPage)
            {
                // For a page, the button joins the page's Buttons list. The rebuilt node and the
                // flagged definition, however, are the object view on the parent node.
                TreeNode objViewRootNode = objViewNode.Parent;
                objViewDef = objViewRootNode.Tag as AlfaObjectViewDef;
                aBtn = new AlfaButton();
                aBtn.Name = "MenuItem" + (aViewEntry.Buttons.Count + 1);
                aBtn.Caption = aBtn.Name;
                aViewEntry.Buttons.Add(aBtn);

                BeginUpdate();
                objViewRootNode.Nodes.Clear();
                BuildContentAreaNode(objViewRootNode, objViewDef, aBtn);
                EndUpdate();
                SetChanges(objViewDef);
            }
        } // CmNewObjectViewButton()


        // ---------------------------------------------------------------------------------------------
        // CmNewWorkSpace(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmNewWorkSpace(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }
            AlfaViewManager view = VM;
            // The workspace is created, named via GetWorkSpaceUniqueName and registered in
            // WorkSpaces before any check of which scenario applies. The three scenarios below
            // test the selected Tag independently.
            AlfaWorkSpaceDef newDef = new AlfaWorkSpaceDef(); // Cs51436
            newDef.Name = view.GetWorkSpaceUniqueName("WorkSpace");
            newDef.Guid = AlfaGuid.New();
            view.WorkSpaces.Add(newDef);
            view.WorkSpaces.Sort();

            BeginUpdate();
            TreeNode aNode = SelectedNode;

            #region Scenario 1 - TorlafenExplNodeDef
            // Under an explorer node, the workspace entry is added to that node's Entries and the
            // explorer (the parent's Tag) is flagged. The workspace definition is passed as the
            // node's third argument.
            if (aNode.Tag is AlfaExplNodeDef)      // быстрый способ добавить workspace в navbar
            {
                AlfaExplNodeDef iDef = (AlfaExplNodeDef)aNode.Tag;
                AlfaExplorerDef explDef = (AlfaExplorerDef)aNode.Parent.Tag;
                AlfaViewEntry aEntry = iDef.Entries.AddWorkspace(newDef.Name);
                SetChanges(explDef);
                CreateViewEntryNode(aNode, aEntry, newDef);
            }
            #endregion

            #region Scenario 2 - TorlafenObjectViewDef
            if (aNode.Tag is AlfaObjectViewDef)
            {
                AlfaObjectViewDef iDef = (AlfaObjectViewDef)aNode.Tag;

                // Cs51436 Если добавляем новое WS, то не проверяем добавление для новых WS в уже существующие View (если DesignFull)
                if (IsDesignLightMode || iDef.IsPublic)
                {
                    // In light design mode, or for a public view, the new workspace is made public
                    // and visible before it is referenced.
                    newDef.Accessibility = AlfaAccessibility.Public;
                    newDef.Visibility = Visibility.Visible;
                }

                AlfaViewEntry aEntry = iDef.Entries.AddWorkspace(newDef.Name);
                SetChanges(iDef);
                // Here the entry itself, not the workspace definition, is passed as the third
                // argument to CreateViewEntryNode.
                CreateViewEntryNode(aNode, aEntry, aEntry);

            }
            #endregion

            #region Scenario 3 - string (if Explorer was expanded)
            if (aNode.Tag is string) // Explorer was expanded
            {
                // With a string Tag, a workspace node is created directly and selected. aNode then
                // refers to that new node, so the Expand below applies to it.
                aNode = CreateWorkSpaceNode(aNode, newDef, null, newDef);
                SelectedNode = aNode;
            }
            #endregion

            aNode.Expand();
            EndUpdate();
        }


        // ---------------------------------------------------------------------------------------------
        // CmAddWorkSpace(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmAddWorkSpace(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }

            AlfaViewManager view = VM;
            // Candidates start empty. Explorer nodes and non-public views offer every workspace. A
            // public view offers the difference between the workspaces of its OriginalObjectView
            // and its own. If the original view is not found, the dialog shows an empty list.
            AlfaWorkSpaceDefArray candidates = new AlfaWorkSpaceDefArray();
            if (SelectedNode.Tag is AlfaExplNodeDef)
            {
                candidates = view.WorkSpaces;
            }
            else if (SelectedNode.Tag is AlfaObjectViewDef)
            {
                AlfaObjectViewDef iView = (AlfaObjectViewDef)SelectedNode.Tag;
                if (!iView.IsPublic)
                {
                    candidates = view.WorkSpaces;
                }
                else
                {
                    AlfaObjectViewDef parentView = view.GetObjectViewDef(iView.OriginalObjectView);
                    if (parentView != null)
                    {
                        AlfaWorkSpaceDefArray parentCandidates = view.GetObjectViewAllWorkspaces(iView);
                        AlfaWorkSpaceDefArray allCandidates = view.GetObjectViewAllWorkspaces(parentView);
                        candidates = allCandidates.Difference(parentCandidates);
                    }
                }
            }

            AlfaObjSelectComboDlg dlgSelect = new AlfaObjSelectComboDlg();
            dlgSelect.Text = Tr.Translate("Select a Workspace");
            dlgSelect.Items = candidates;
            // MultiSimple lets several workspaces be picked in one dialog, and the loop below
            // handles each of them.
            dlgSelect.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            DialogResult result = dlgSelect.ShowDialog();
            dlgSelect.Dispose();

            if (result != DialogResult.OK || dlgSelect.SelectionCount == 0)
            {
                return;
            }

            BeginUpdate();
            // Both nodes are captured once, so every picked workspace is added under the same
            // selected node.
            TreeNode parentNode = SelectedNode.Parent;
            TreeNode childRepNode = SelectedNode;

            for (int i = 0; i < dlgSelect.Selection.Count; i++)
            {
                AlfaWorkSpaceDef iDef = (AlfaWorkSpaceDef)dlgSelect.Selection[i];

                #region Some IFs
                if (SelectedNode.Tag is AlfaExplNodeDef)      // быстрый способ добавить workspace в navbar
                {
                    AlfaExplNodeDef nodeDef = (AlfaExplNodeDef)childRepNode.Tag;
                    AlfaExplorerDef explDef = (AlfaExplorerDef)parentNode.Tag;
                    // A workspace already present in the explorer node by type and name is skipped
                    // without a message.
                    if (nodeDef.Entries.IndexOf(AlfaViewEntry.Types.Workspace, iDef.Name) == -1)
                    {
                        AlfaViewEntry aEntry = nodeDef.Entries.AddWorkspace(iDef.Name);
                        SetChanges(explDef);
                        CreateViewEntryNode(childRepNode, aEntry, iDef);
                    }
                }
                else if (SelectedNode.Tag is AlfaObjectViewDef)
                {
                    AlfaObjectViewDef iView = (AlfaObjectViewDef)childRepNode.Tag;

                    if (!iView.Entries.Contains(AlfaViewEntry.Types.Workspace, iDef.Name))
                    {
                        // In light design mode the picked workspace is not referenced directly. A
                        // new definition built from its name gets a unique name from
                        // GetWorkSpaceUniqueName, is made public and visible, and is registered.
                        // The entry then points to it. The Contains check above uses the picked
                        // name, so picking the same workspace again creates another new
                        // definition.
                        if (IsDesignLightMode)
                        {
                            iDef = new AlfaWorkSpaceDef(iDef.Name);
                            iDef.Name = iDef.Name;
                            iDef.Name = view.GetWorkSpaceUniqueName(iDef.Name);
                            iDef.Accessibility = AlfaAccessibility.Public;
                            iDef.Visibility = Visibility.Visible;

                            view.WorkSpaces.Add(iDef);
                        }

                        AlfaViewEntry aAlias = iView.Entries.AddWorkspace(iDef.Name);
                        SetChanges(iView);
                        // The entry is passed as the node's third argument, as in CmNewWorkSpace's
                        // object-view case.
                        CreateViewEntryNode(childRepNode, aAlias, aAlias);
                    }
                }
                #endregion
            }

            childRepNode.Expand();
            EndUpdate();
        }

        // ---------------------------------------------------------------------------------------------
        // CmRemoveWorkSpace(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmRemoveWorkSpace(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }

            AlfaViewManager view = VM;
            BeginUpdate();
            TreeNode repNode = SelectedNode;
            TreeNode parentNode = repNode.Parent;

            // Under an explorer node, repNode's Tag is the workspace definition. Its entry is
            // removed by type and name, the explorer (grandparent Tag) is flagged, and the
            // explorer class node is rescanned rather than the node being removed.
            if (parentNode.Tag is AlfaExplNodeDef)
            {
                AlfaWorkSpaceDef wsDef = (AlfaWorkSpaceDef)repNode.Tag;
                AlfaExplNodeDef explNodeDef = (AlfaExplNodeDef)parentNode.Tag;
                AlfaExplorerDef explDef = (AlfaExplorerDef)parentNode.Parent.Tag;

                explNodeDef.Entries.Remove(AlfaViewEntry.Types.Workspace, wsDef.Name);
                SetChanges(explDef);
                RescanExplorerClassNode(parentNode);
            }
            else if (repNode.Tag is AlfaViewEntry)
            {
                // Under an object view, repNode's Tag is the entry itself. The parent's Tag must
                // be an AlfaObjectViewDef for the cast to succeed.
                AlfaViewEntry aEntry = (AlfaViewEntry)repNode.Tag;
                AlfaObjectViewDef iView = (AlfaObjectViewDef)parentNode.Tag;
                iView.Entries.RemoveObject(aEntry);
                SetChanges(iView);
                repNode.Remove();
            }
            else if (parentNode.Tag is string)
            {
                // Under a string-tagged node, only the tree node is dropped; no definition is
                // changed or flagged.
                parentNode.Nodes.Remove(repNode);
            }
            EndUpdate();
        }

        
        // ---------------------------------------------------------------------------------------------
        // CmNewContentPage(TorlafenUniEntry anEntry))
        // ---------------------------------------------------------------------------------------------
        private void CmNewContentPage(AlfaUniEntry anEntry)
        {
            BeginUpdate();
            TreeNode aNode = SelectedNode;
            // There is no null check here: SelectedNode must exist and carry an AlfaObjectViewDef.
            AlfaObjectViewDef iView = (AlfaObjectViewDef)aNode.Tag;

            // GetUniqueName picks a page name from the base "Page" among the view's ContentPage
            // entries.
            AlfaViewEntry nwEntry = iView.Entries.AddPage(iView.Entries.GetUniqueName(AlfaViewEntry.Types.ContentPage, "Page"));
            SetChanges(iView);
            CreateViewEntryNode(aNode, nwEntry, nwEntry);
            EndUpdate();
        }

        // ---------------------------------------------------------------------------------------------
        // CmAddContentPropertyGroup
        // ---------------------------------------------------------------------------------------------
        private void CmAddContentPropertyGroup(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }
            TreeNode aNode = SelectedNode;

            // The object view comes from the parent node, so the selected node is expected to be a
            // page directly under a view. The class is looked up by the view's ClassName and may
            // be null.
            AlfaObjectViewDef iDef = (AlfaObjectViewDef)aNode.Parent.Tag;
            AlfaClass alfaClass = ms.FindClassByName(iDef.ClassName);
            AlfaViewEntryArray existingGroups = new AlfaViewEntryArray();

            AlfaViewEntry aEntry = SelectedNode.Tag as AlfaViewEntry;
            // Only a content page passes its existing sub-entries to the selector; any other entry
            // passes an empty list.
            if (aEntry != null && aEntry.Type == AlfaViewEntry.Types.ContentPage)
            {
                existingGroups = aEntry.SubEntries;
            }

            PropGridGroupSelector selector = new PropGridGroupSelector(MS, existingGroups);
            DialogResult dlgResult = selector.ShowDialog(tree);
            // The selector is disposed before its result is used, and SelectedGrps is read
            // afterwards.
            selector.Dispose();

            if (dlgResult != DialogResult.OK)
            {
                return;
            }

            AlfaViewManager view = VM;
            BeginUpdate();
            selector.SelectedGrps.ForEach(selPropGroup =>
            {
                if (selPropGroup == null)
                {
                    return;
                }

                // A group whose name already appears among the page's PropertyGroup sub-entries is
                // skipped.
                AlfaViewEntry parentEntry = aNode.Tag as AlfaViewEntry;
                // Тажа самая группа уже была добавлена
                if (parentEntry.SubEntries.Find(AlfaViewEntry.Types.PropertyGroup, selPropGroup.Name) != null)
                {
                    return;
                }

                // Group members come from two sources: the class's own group and the class
                // settings' group. If class A, B and settings B, C are merged, duplicates are
                // removed so A, B and C each appear once. With no class found, the group is added
                // with no properties.
                var classPropertiesOfCurrentGroop = alfaClass != null ? MS.Solution.GetPropertiesByGroupFromClassSettings(alfaClass.Name, selPropGroup.Name) : new AlfaStrArray();
                var processPropertisOfCurrentGroop = alfaClass != null ? alfaClass.GetPropertiesByGroup(selPropGroup.Name) : new AlfaStrArray();
                processPropertisOfCurrentGroop.AddRange(classPropertiesOfCurrentGroop);
                processPropertisOfCurrentGroop.RemoveDuplications();
                AlfaViewEntry nwEntry = parentEntry.SubEntries.AddPropertyGroup(selPropGroup.Name, processPropertisOfCurrentGroop);

                // The layout is adapted with isAdd true after the entry exists, and only then is
                // the view flagged and the node created.
                CA_ExpandCustomizationManager.AdaptCaLayout(iDef, parentEntry, nwEntry, isAdd: true);
                SetChanges(iDef);
                CreateViewEntryNode(aNode, nwEntry, nwEntry);
            });
            EndUpdate();
        } // CmAddContentPropertyGroup()


        private void CmAddContentArea(AlfaUniEntry anEntry)
        {
            _ = SelectedNode;
        }

        // ---------------------------------------------------------------------------------------------
        // CmAddPropertyGroupToGDV
        // ---------------------------------------------------------------------------------------------
        private void CmAddPropertyGroupToGDV(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }
            TreeNode aNode = SelectedNode;

            // The selected node's Tag must be the guided data view that receives the groups.
            GuidedDataViewDef gdv = (GuidedDataViewDef)aNode.Tag;
            AlfaClass alfaClass = ms.FindClassByName(gdv.ClassName);


            // Unlike the page case, the selector gets no existing groups; duplicates are filtered
            // inside the loop instead.
            PropGridGroupSelector selector = new PropGridGroupSelector(MS);
            DialogResult dlgResult = selector.ShowDialog(tree);
            selector.Dispose();

            if (dlgResult != DialogResult.OK)
            {
                return;
            }

            AlfaViewManager view = VM;
            BeginUpdate();
            selector.SelectedGrps.ForEach(
                selPropGroup =>
                {
                    if (selPropGroup == null)
                    {
                        return;
                    }
                    // Тажа самая группа уже была добавлена
                    if (gdv.Entries.Find(AlfaViewEntry.Types.PropertyGroup, selPropGroup.Name) != null)
                    {
                        return;
                    }

                    var classPropertiesOfCurrentGroop = alfaClass != null ? MS.Solution.GetPropertiesByGroupFromClassSettings(alfaClass.Name, selPropGroup.Name) : new AlfaStrArray();
                    var processPropertisOfCurrentGroop = alfaClass != null ? alfaClass.GetPropertiesByGroup(selPropGroup.Name) : new AlfaStrArray();
                    processPropertisOfCurrentGroop.AddRange(classPropertiesOfCurrentGroop);
                    processPropertisOfCurrentGroop.RemoveDuplications();

                    AlfaViewEntry nwEntry = gdv.Entries.AddPropertyGroup(selPropGroup.Name, processPropertisOfCurrentGroop);
                    // Each group added to a guided data view gets Width 12, the same width given
                    // to reports there.
                    nwEntry.Width = 12;

                    SetChanges(gdv);
                    CreateViewEntryNode(aNode, nwEntry, nwEntry);
                });
            EndUpdate();
        } // CmAddPropertyGroupToGDV()


        // ---------------------------------------------------------------------------------------------
        // CmAddReportToGDV(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmAddReportToGDV(AlfaUniEntry aMenuEntry)
        {
            // The whole command runs inside a try block. Any exception is shown with ShowError,
            // owned by tree, and changes made before the failure remain.
            try
            {
                if (SelectedNode == null)
                {
                    return;
                }

                GuidedDataViewDef gdv = (GuidedDataViewDef)SelectedNode.Tag;

                // The report dialog is limited to the guided data view's class.
                SelectReportDlg repDlg = new SelectReportDlg(MS, gdv.ClassName);
                repDlg.ReportTypes.Add(AlfaReport.Types.Custom.ToString());
                repDlg.ReportTypes.Add(AlfaReport.Types.Custom.ToString());
                repDlg.ReportTypes.Add(AlfaReport.Types.Custom.ToString());
                repDlg.ReportTypes.Add(AlfaReport.Types.Custom.ToString());
                repDlg.ReportTypes.Add(AlfaReport.Types.Custom.ToString());

                DialogResult result = repDlg.ShowDialog(tree);
                repDlg.Dispose();
                if (result != DialogResult.OK)
                {
                    return;
                }

                // Picked reports are collected in a separate array first, so their Width and
                // Accessibility are set before they join the view. An empty collection returns
                // without changes.
                AlfaViewEntryArray gdvEntries = new AlfaViewEntryArray();
                for (int i = 0; i < repDlg.Selection.Count; i++)
                {
                    AlfaRefImage aReport = repDlg.Selection[i];
                    gdvEntries.AddReport(aReport.Image);
                }

                if (gdvEntries.Count == 0)
                {
                    return;
                }

                for (int i = 0; i < gdvEntries.Count; i++)
                {
                    gdvEntries[i].Width = 12;
                    // Each new report entry takes the guided data view's own Accessibility.
                    gdvEntries[i].Accessibility = gdv.Accessibility;
                }

                // After the entries are merged into gdv.Entries, the view node is rescanned and
                // given the first new entry. This is why the empty check above must come first.
                gdv.Entries.Adjoin(gdvEntries);
                SetChanges(gdv);
                BeginUpdate();
                RescanGuidedDataViewNode(SelectedNode, gdvEntries[0]);
                EndUpdate();
                // Expand and EnsureVisible run after EndUpdate on the rescanned guided data view
                // node.
                SelectedNode.Expand();
                SelectedNode.EnsureVisible();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(tree, ex);
            }
        } // CmAddReportToGDV()

        #endregion
    }
}
