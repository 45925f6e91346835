using System;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.PropGridDescriptors;
using TorlafenCore;
using TorlafenCore.ContentAreaRepository;
using ZalsaLio.Properties;
using PrideRen;
using BellaTra;

namespace ZalsaLio
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        #region Commands
        // ---------------------------------------------------------------------------------------------
        // CmDeleteSelectorDef(TreeNode aNode)
        // ---------------------------------------------------------------------------------------------
        private void CmDeleteSelectorDef(TreeNode aNode)
        {
            TorlafenSelectorDef aDef = (TorlafenSelectorDef)aNode.Tag;

            // The selector is taken out of the selector list and out of the object registry, so it
            // can no longer be found by either route.
            VM.Selectors.Remove(aDef);
            VM.RemoveObject(aDef);
            SetChanges();

            // Read before the node is removed, because a removed node no longer has a parent.
            TreeNode parentNode = aNode.Parent;
            BeginUpdate();
            aNode.Remove();

            if (parentNode == selectorRoot)
            {
                SelectedNode = selectorRoot;
            }
            else
            {
                // A group node left without children is pruned as well, and the selection falls
                // back to the selector root.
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
            // Runs after EndUpdate so the tree has its final layout when it scrolls to the
            // selected node.
            SelectedNode.EnsureVisible();
        }


        // ---------------------------------------------------------------------------------------------
        // CmDeleteViewEntry(TreeNode aNode)
        // ---------------------------------------------------------------------------------------------
        private void CmDeleteViewEntry(TreeNode aNode)
        {
            TorlafenViewEntry aDef = (TorlafenViewEntry)aNode.Tag;
            TreeNode parentNode = aNode.Parent;

            // The parent node's tag type decides which collection holds the entry and which
            // definition must be marked as changed; a parent of none of these types only loses the
            // tree node.
            if (parentNode.Tag is TorlafenExplNodeDef)
            {
                TorlafenExplNodeDef iDef = (TorlafenExplNodeDef)parentNode.Tag;
                TorlafenExplorerDef explDef = (TorlafenExplorerDef)parentNode.Parent.Tag;
                iDef.Entries.Remove(aDef);
                SetChanges(explDef);

                BeginUpdate();
                aNode.Remove();
                EndUpdate();
                SelectedNode = parentNode;
                SelectedNode.EnsureVisible();
            }
            else if (parentNode.Tag is TorlafenObjectViewDef)
            {
                TorlafenObjectViewDef iDef = (TorlafenObjectViewDef)parentNode.Tag;
                iDef.Entries.RemoveObject(aDef);
                SetChanges(iDef);
                // A public view owns the workspace its entry names, so deleting the entry also
                // drops that workspace from the model; a private view only loses the reference.
                if (iDef.IsPublic && aDef.Type == TorlafenViewEntry.Types.WorkSpace)
                {
                    TorlafenWorkSpaceDef wsDef = VM.GetWorkSpaceDef(aDef.Name);
                    if (wsDef != null)
                    {
                        VM.WorkSpaces.Remove(wsDef);
                        VM.RemoveObject(wsDef);
                    }
                }
            }
            else if (parentNode.Tag is TorlafenObjectCockpitDef)
            {
                ((TorlafenObjectCockpitDef)parentNode.Tag).Entries.RemoveObject(aDef);
                // A cockpit has no change tracking of its own here; the object view two levels up
                // is marked as changed in its place.
                SetChanges((TorlafenObjectViewDef)parentNode.Parent.Tag);
            }
            else if (parentNode.Tag is GuidedDataViewDef)
            {
                GuidedDataViewDef iDef = (GuidedDataViewDef)parentNode.Tag;
                iDef.Entries.RemoveObject(aDef);
                SetChanges(iDef);
            }
            else if (IsViewEntryWorkspace(parentNode))
            {
                TorlafenWorkSpaceDef wsDef = GetWorkspace(parentNode);
                wsDef.Entries.RemoveObject(aDef);
                SetChanges(wsDef);
            }
            else if (IsViewEntryContentPage(parentNode))
            {
                // Only the entry itself is removed from the parent page below, so this copy takes
                // no part in the removal.
                TorlafenViewEntry nvEntry = new TorlafenViewEntry(aDef.Name, aDef.Type);
                TorlafenObjectViewDef aViewDef = null;
                if (parentNode.Parent.Tag is TorlafenObjectViewDef)
                {
                    aViewDef = (TorlafenObjectViewDef)parentNode.Parent.Tag;
                }

                // A content-page node carries the page entry itself, so the removed entry is one
                // of its sub-entries and not a top-level view entry.
                TorlafenViewEntry parentEntry = (TorlafenViewEntry)parentNode.Tag;
                parentEntry.SubEntries.RemoveObject(aDef);

                if (aViewDef != null)
                {
                    SetChanges(aViewDef);
                    // Runs after the sub-entry is gone from the parent page, so the layout is
                    // adapted against the page as it now stands; only done when the page hangs
                    // directly under an object view.
                    CA_ExpandCustomizationManager.AdaptCaLayout(aViewDef, parentEntry, aDef, isAdd: false);
                }
                SetChanges(parentEntry);
            }
            // Every branch ends here, so the tree node is removed even when the entry's owner was
            // not recognised.
            BeginUpdate();
            aNode.Remove();
            EndUpdate();
        }


        // ------------------------------------------------------------------------------------------------------------
        private void CmDeleteContentRepositoryEntry(TreeNode aNode)
        {
            TorlafenViewEntry aDef = (TorlafenViewEntry)aNode.Tag;
            // The entry sits two levels under the class-settings node; under any other grandparent
            // only the tree node is removed.
            if (aNode.Parent.Parent.Tag is TorlafenClassSettings classSettings)
            {
                classSettings.SystemContentRepoItems.Remove(aDef);
                
                SetChanges(classSettings);

                // The expand manager keeps its own change state, so it must be told about the
                // class settings as well.
                ms.ExpandManager.SetChanges(classSettings);
            }
            BeginUpdate();
            aNode.Remove();
            EndUpdate();
        }


        // ---------------------------------------------------------------------------------------------
        // CmNewApplication(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmNewApplication(TorlafenUniEntry anEntry)
        {
            TorlafenViewManager view = VM;
            TorlafenAppDef newDef = new TorlafenAppDef();
            // A unique name is asked for before the definition joins the collection, so the new
            // name cannot clash with an existing application.
            newDef.Name = view.GetApplicationUniqueName("Application"); // Cs51436
            newDef.Guid = TorlafenGuid.New();
            view.Applications.Add(newDef);

            // The collection is sorted again after every add; the tree node, however, is appended
            // at the end and keeps that place until the tree is rebuilt.
            view.Applications.Sort();

            TreeNode aNode = applRoot.Nodes.Add(newDef.Name);
            aNode.Tag = newDef;
            aNode.ImageKey = "Application";
            aNode.SelectedImageKey = "Application";

            SelectedNode = aNode;
            aNode.EnsureVisible();

            SetChanges(newDef);
        }


        // ---------------------------------------------------------------------------------------------
        // CmAddExplorer(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmAddExplorer(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }

            TorlafenViewManager view = VM;
            // The selected node must be an application node; any other tag throws at this cast.
            TorlafenAppDef iAppDef = (TorlafenAppDef)SelectedNode.Tag;

            TorlafenExplorerDefArray explorers = view.Explorers;
            explorers.SortByName();

            TorlafenObjSelectComboDlg dlgSelect = new TorlafenObjSelectComboDlg();
            dlgSelect.Text = Tr.Translate("Select Explorer");
            dlgSelect.Items = explorers;
            DialogResult result = dlgSelect.ShowDialog();
            // The dialog is disposed before its selection is read, so SelectionCount and Selection
            // must stay readable after Dispose.
            dlgSelect.Dispose();

            if (result != DialogResult.OK || dlgSelect.SelectionCount == 0)
            {
                return;
            }

            TorlafenExplorerDef explDef = (TorlafenExplorerDef)dlgSelect.Selection[0];

            if (explDef == null)
            {
                return;
            }

            // An application refers to explorers by name, so the same name twice would show the
            // explorer twice.
            if (iAppDef.Explorers.IndexOf(explDef.Name) != -1)
            {
                TorlafenGui.ShowError("Selected explorer is already in application.");
                return;
            }

            iAppDef.Explorers.Add(explDef.Name);
            BeginUpdate();
            // Rebuilding the applications rebuilds the child nodes, so the new explorer node is
            // looked up again afterwards instead of being created here.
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
        private void CmNewExplorer(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }

            TorlafenViewManager view = VM;
            TorlafenExplorerDef newDef = new TorlafenExplorerDef();
            newDef.Name = view.GetExplorerUniqueName("Explorer"); // Cs51436
            newDef.Guid = TorlafenGuid.New();

            TorlafenAppDef appDef = (TorlafenAppDef)SelectedNode.Tag;
            // The application stores only the explorer's name, while the definition itself goes
            // into the manager's explorer collection.
            appDef.Explorers.Add(newDef.Name);

            view.Explorers.Add(newDef);
            view.Explorers.Sort();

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
        private void CmRemoveExplorer(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }

            TreeNode appNode = SelectedNode.Parent;
            TorlafenExplorerDef explDef = (TorlafenExplorerDef)SelectedNode.Tag;

            TorlafenAppDef appDef = (TorlafenAppDef)appNode.Tag;
            // Only the name reference is dropped from the application; the explorer definition
            // stays in the model and can still be used by other applications.
            appDef.Explorers.Remove(explDef.Name);

            BeginUpdate();
            RescanApplications(appNode);
            SelectedNode = appNode;
            appNode.EnsureVisible();            
            EndUpdate();
            SetChanges(appDef);
        }


        // ---------------------------------------------------------------------------------------------
        // CmNewExplNode(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmNewExplNode(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }
            TreeNode explNode = SelectedNode;
            TorlafenViewManager view = VM;
            TorlafenModelSource ms = MS;
            TorlafenExplorerDef explDef = (TorlafenExplorerDef)explNode.Tag;

            TorlafenObjSelectComboDlg dlgSelect = new TorlafenObjSelectComboDlg();
            dlgSelect.Text = Tr.Translate("Select Class");
            TorlafenStrArray classNames = ms.GetAllClassNames();
            classNames.Sort();
            dlgSelect.Items = classNames;
            DialogResult result = dlgSelect.ShowDialog();
            dlgSelect.Dispose();

            if (result != DialogResult.OK || dlgSelect.SelectionCount == 0)
            {
                return;
            }
            // The new class node is created from the selected class name and is linked back to its
            // explorer before it is added.
            TorlafenExplNodeDef newDef = new TorlafenExplNodeDef((string)dlgSelect.Selection[0]);
            newDef.Explorer = explDef;
            explDef.Nodes.Add(newDef);

            BeginUpdate();
            // Rebuilds the explorer's nodes everywhere it is shown under the root, and the new
            // node is found under the node that was selected.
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


        private void CmNewObjectPresentation(TorlafenUniEntry anEntry)
        {

        }

        // ---------------------------------------------------------------------------------------------
        // CmNewObjectViewButton(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmNewObjectViewButton(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }

            TreeNode objViewNode = SelectedNode;
            TorlafenObjectViewDef objViewDef = objViewNode.Tag as TorlafenObjectViewDef;
            TorlafenButton aBtn;
            if (objViewDef != null)
            {
                aBtn = new TorlafenButton();
                // The button name is built from the count, so a view with 2 buttons gets
                // "MenuItem3"; this can repeat a name after a button has been deleted.
                aBtn.Name = "MenuItem" + (objViewDef.Buttons.Count + 1);
                aBtn.Caption = aBtn.Name;
                objViewDef.Buttons.Add(aBtn);

                BeginUpdate();
                // The children are cleared and built again from the view definition, so the tree
                // follows the new button order.
                objViewNode.Nodes.Clear();
                BuildContentAreaNode(objViewNode, objViewDef, aBtn);
                EndUpdate();
                SetChanges(objViewDef);
                return;
            }

            TorlafenViewEntry aViewEntry = objViewNode.Tag as TorlafenViewEntry;
            // On a page node the button goes to the page entry, while the tree is rebuilt from the
            // object view on the parent node.
            if (aViewEntry != null && aViewEntry.IsPage)
            {
                TreeNode objViewRootNode = objViewNode.Parent;
                objViewDef = objViewRootNode.Tag as TorlafenObjectViewDef;
                aBtn = new TorlafenButton();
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
        private void CmNewWorkSpace(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }
            TorlafenViewManager view = VM;
            TorlafenWorkSpaceDef newDef = new TorlafenWorkSpaceDef(); // Cs51436
            newDef.Name = view.GetWorkSpaceUniqueName("WorkSpace");
            newDef.Guid = TorlafenGuid.New();
            // The workspace definition is registered before the selected node is checked, so it
            // stays in the model even when no scenario below links it anywhere.
            view.WorkSpaces.Add(newDef);
            view.WorkSpaces.Sort();

            BeginUpdate();
            TreeNode aNode = SelectedNode;

            #region Scenario 1 - TorlafenExplNodeDef
            if (aNode.Tag is TorlafenExplNodeDef)      // быстрый способ добавить workspace в navbar
            {
                TorlafenExplNodeDef iDef = (TorlafenExplNodeDef)aNode.Tag;
                TorlafenExplorerDef explDef = (TorlafenExplorerDef)aNode.Parent.Tag;
                TorlafenViewEntry aEntry = iDef.Entries.AddWorkspace(newDef.Name);
                SetChanges(explDef);
                CreateViewEntryNode(aNode, aEntry, newDef);
            }
            #endregion

            #region Scenario 2 - TorlafenObjectViewDef
            if (aNode.Tag is TorlafenObjectViewDef)
            {
                TorlafenObjectViewDef iDef = (TorlafenObjectViewDef)aNode.Tag;

                // Cs51436 Если добавляем новое WS, то не проверяем добавление для новых WS в уже существующие View (если DesignFull)
                if (IsDesignLightMode || iDef.IsPublic)
                {
                    newDef.Accessibility = TorlafenAccessibility.Public;
                    newDef.Visibility = Visibility.OnScreen;
                }

                TorlafenViewEntry aEntry = iDef.Entries.AddWorkspace(newDef.Name);
                SetChanges(iDef);
                CreateViewEntryNode(aNode, aEntry, aEntry);

            }
            #endregion

            #region Scenario 3 - string (if Explorer was expanded)
            // A string tag marks the node of an expanded explorer, and only in this case does the
            // selection move to the new node.
            if (aNode.Tag is string) // Explorer was expanded
            {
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
        private void CmAddWorkSpace(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }

            TorlafenViewManager view = VM;
            TorlafenWorkSpaceDefArray candidates = new TorlafenWorkSpaceDefArray();
            if (SelectedNode.Tag is TorlafenExplNodeDef)
            {
                // A class node and a private view may pick from every workspace; a public view may
                // pick only the workspaces of its original view that it does not have yet; any
                // other node gets an empty list.
                candidates = view.WorkSpaces;
            }
            else if (SelectedNode.Tag is TorlafenObjectViewDef)
            {
                TorlafenObjectViewDef iView = (TorlafenObjectViewDef)SelectedNode.Tag;
                if (!iView.IsPublic)
                {
                    candidates = view.WorkSpaces;
                }
                else
                {
                    TorlafenObjectViewDef parentView = view.GetObjectViewDef(iView.OriginalObjectView);
                    if (parentView != null)
                    {
                        TorlafenWorkSpaceDefArray parentCandidates = view.GetObjectViewAllWorkspaces(iView);
                        TorlafenWorkSpaceDefArray allCandidates = view.GetObjectViewAllWorkspaces(parentView);
                        candidates = allCandidates.Difference(parentCandidates);
                    }
                }
            }

            TorlafenObjSelectComboDlg dlgSelect = new TorlafenObjSelectComboDlg();
            dlgSelect.Text = Tr.Translate("Select a Workspace");
            dlgSelect.Items = candidates;
            // Several workspaces may be chosen at once; each one is added on its own in the loop
            // below.
            dlgSelect.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            DialogResult result = dlgSelect.ShowDialog();
            dlgSelect.Dispose();

            if (result != DialogResult.OK || dlgSelect.SelectionCount == 0)
            {
                return;
            }

            BeginUpdate();
            TreeNode parentNode = SelectedNode.Parent;
            TreeNode childRepNode = SelectedNode;

            for (int i = 0; i < dlgSelect.Selection.Count; i++)
            {
                TorlafenWorkSpaceDef iDef = (TorlafenWorkSpaceDef)dlgSelect.Selection[i];

                #region Some IFs
                if (SelectedNode.Tag is TorlafenExplNodeDef)      // быстрый способ добавить workspace в navbar
                {
                    TorlafenExplNodeDef nodeDef = (TorlafenExplNodeDef)childRepNode.Tag;
                    TorlafenExplorerDef explDef = (TorlafenExplorerDef)parentNode.Tag;
                    // Workspaces that are already present are skipped, so picking the same
                    // workspace twice adds it only once.
                    if (nodeDef.Entries.IndexOf(TorlafenViewEntry.Types.WorkSpace, iDef.Name) == -1)
                    {
                        TorlafenViewEntry aEntry = nodeDef.Entries.AddWorkspace(iDef.Name);
                        SetChanges(explDef);
                        CreateViewEntryNode(childRepNode, aEntry, iDef);
                    }
                }
                else if (SelectedNode.Tag is TorlafenObjectViewDef)
                {
                    TorlafenObjectViewDef iView = (TorlafenObjectViewDef)childRepNode.Tag;

                    if (!iView.Entries.Contains(TorlafenViewEntry.Types.WorkSpace, iDef.Name))
                    {
                        if (IsDesignLightMode)
                        {
                            // In light mode the view gets its own public copy under a fresh unique
                            // name, instead of a shared reference to the chosen workspace.
                            iDef = new TorlafenWorkSpaceDef(iDef.Name);
                            iDef.Name = iDef.Name;
                            iDef.Name = view.GetWorkSpaceUniqueName(iDef.Name);
                            iDef.Accessibility = TorlafenAccessibility.Public;
                            iDef.Visibility = Visibility.OnScreen;

                            view.WorkSpaces.Add(iDef);
                        }

                        TorlafenViewEntry aAlias = iView.Entries.AddWorkspace(iDef.Name);
                        SetChanges(iView);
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
        private void CmRemoveWorkSpace(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }

            TorlafenViewManager view = VM;
            BeginUpdate();
            TreeNode repNode = SelectedNode;
            TreeNode parentNode = repNode.Parent;

            if (parentNode.Tag is TorlafenExplNodeDef)
            {
                TorlafenWorkSpaceDef wsDef = (TorlafenWorkSpaceDef)repNode.Tag;
                TorlafenExplNodeDef explNodeDef = (TorlafenExplNodeDef)parentNode.Tag;
                TorlafenExplorerDef explDef = (TorlafenExplorerDef)parentNode.Parent.Tag;

                // Under a class node the tag is the workspace definition, and its entry is found
                // by type and name; the class node is then rebuilt instead of removing one tree
                // node.
                explNodeDef.Entries.Remove(TorlafenViewEntry.Types.WorkSpace, wsDef.Name);
                SetChanges(explDef);
                RescanExplorerClassNode(parentNode);
            }
            else if (repNode.Tag is TorlafenViewEntry)
            {
                TorlafenViewEntry aEntry = (TorlafenViewEntry)repNode.Tag;
                TorlafenObjectViewDef iView = (TorlafenObjectViewDef)parentNode.Tag;
                iView.Entries.RemoveObject(aEntry);
                SetChanges(iView);
                repNode.Remove();
            }
            else if (parentNode.Tag is string)
            {
                parentNode.Nodes.Remove(repNode);
            }
            EndUpdate();
        }

        
        // ---------------------------------------------------------------------------------------------
        // CmNewContentPage(TorlafenUniEntry anEntry))
        // ---------------------------------------------------------------------------------------------
        private void CmNewContentPage(TorlafenUniEntry anEntry)
        {
            BeginUpdate();
            TreeNode aNode = SelectedNode;
            TorlafenObjectViewDef iView = (TorlafenObjectViewDef)aNode.Tag;

            // The page name is made unique among the view's content pages, starting from "Page".
            TorlafenViewEntry nwEntry = iView.Entries.AddPage(iView.Entries.GetUniqueName(TorlafenViewEntry.Types.ContentPage, "Page"));
            SetChanges(iView);
            CreateViewEntryNode(aNode, nwEntry, nwEntry);
            EndUpdate();
        }

        // ---------------------------------------------------------------------------------------------
        // CmAddContentPropertyGroup
        // ---------------------------------------------------------------------------------------------
        private void CmAddContentPropertyGroup(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }
            TreeNode aNode = SelectedNode;

            // A property group is added from a page node whose parent holds the object view; the
            // class lookup may return null, and then the group gets an empty property list.
            TorlafenObjectViewDef iDef = (TorlafenObjectViewDef)aNode.Parent.Tag;
            TorlafenClass torlafenClass = ms.FindClassByName(iDef.ClassName);
            TorlafenViewEntryArray existingGroups = new TorlafenViewEntryArray();

            TorlafenViewEntry aEntry = SelectedNode.Tag as TorlafenViewEntry;
            if (aEntry != null && aEntry.Type == TorlafenViewEntry.Types.ContentPage)
            {
                // Groups already on the page are handed to the selector, so the selector can take
                // them into account.
                existingGroups = aEntry.SubEntries;
            }

            PropGridGroupSelector selector = new PropGridGroupSelector(MS, existingGroups);
            DialogResult dlgResult = selector.ShowDialog(tree);
            // The selector is disposed before SelectedGrps is read below, so that list must stay
            // readable after Dispose.
            selector.Dispose();

            if (dlgResult != DialogResult.OK)
            {
                return;
            }

            TorlafenViewManager view = VM;
            BeginUpdate();
            selector.SelectedGrps.ForEach(selPropGroup =>
            {
                if (selPropGroup == null)
                {
                    return;
                }

                // The cast gives null if the node is not a view entry, and the next line would
                // then throw; the command is meant for page nodes only.
                TorlafenViewEntry parentEntry = aNode.Tag as TorlafenViewEntry;
                // Тажа самая группа уже была добавлена
                if (parentEntry.SubEntries.Find(TorlafenViewEntry.Types.PropertyGroup, selPropGroup.Name) != null)
                {
                    return;
                }

                // The properties of the group are merged from the class and from the class
                // settings, and duplicates are then dropped; for example [A,B] plus [B,C] gives
                // [A,B,C].
                var classPropertiesOfCurrentGroop = torlafenClass != null ? MS.Solution.GetPropertiesByGroupFromClassSettings(torlafenClass.Name, selPropGroup.Name) : new TorlafenStrArray();
                var processPropertisOfCurrentGroop = torlafenClass != null ? torlafenClass.GetPropertiesByGroup(selPropGroup.Name) : new TorlafenStrArray();
                processPropertisOfCurrentGroop.AddRange(classPropertiesOfCurrentGroop);
                processPropertisOfCurrentGroop.RemoveDuplications();
                TorlafenViewEntry nwEntry = parentEntry.SubEntries.AddPropertyGroup(selPropGroup.Name, processPropertisOfCurrentGroop);

                // The layout is adapted after the new entry is in the page, using the same
                // add/remove hook as the delete path.
                CA_ExpandCustomizationManager.AdaptCaLayout(iDef, parentEntry, nwEntry, isAdd: true);
                SetChanges(iDef);
                CreateViewEntryNode(aNode, nwEntry, nwEntry);
            });
            EndUpdate();
        } // CmAddContentPropertyGroup()


        private void CmAddContentArea(TorlafenUniEntry anEntry)
        {
            _ = SelectedNode;
        }

        // ---------------------------------------------------------------------------------------------
        // CmAddPropertyGroupToGDV
        // ---------------------------------------------------------------------------------------------
        private void CmAddPropertyGroupToGDV(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null)
            {
                return;
            }
            TreeNode aNode = SelectedNode;

            GuidedDataViewDef gdv = (GuidedDataViewDef)aNode.Tag;
            TorlafenClass torlafenClass = ms.FindClassByName(gdv.ClassName);


            PropGridGroupSelector selector = new PropGridGroupSelector(MS);
            DialogResult dlgResult = selector.ShowDialog(tree);
            selector.Dispose();

            if (dlgResult != DialogResult.OK)
            {
                return;
            }

            TorlafenViewManager view = VM;
            BeginUpdate();
            selector.SelectedGrps.ForEach(
                selPropGroup =>
                {
                    if (selPropGroup == null)
                    {
                        return;
                    }
                    // Тажа самая группа уже была добавлена
                    if (gdv.Entries.Find(TorlafenViewEntry.Types.PropertyGroup, selPropGroup.Name) != null)
                    {
                        return;
                    }

                    var classPropertiesOfCurrentGroop = torlafenClass != null ? MS.Solution.GetPropertiesByGroupFromClassSettings(torlafenClass.Name, selPropGroup.Name) : new TorlafenStrArray();
                    var processPropertisOfCurrentGroop = torlafenClass != null ? torlafenClass.GetPropertiesByGroup(selPropGroup.Name) : new TorlafenStrArray();
                    processPropertisOfCurrentGroop.AddRange(classPropertiesOfCurrentGroop);
                    processPropertisOfCurrentGroop.RemoveDuplications();

                    TorlafenViewEntry nwEntry = gdv.Entries.AddPropertyGroup(selPropGroup.Name, processPropertisOfCurrentGroop);
                    // Property groups added to a guided data view are given a width of 12.
                    nwEntry.Width = 12;

                    SetChanges(gdv);
                    CreateViewEntryNode(aNode, nwEntry, nwEntry);
                });
            EndUpdate();
        } // CmAddPropertyGroupToGDV()


        // ---------------------------------------------------------------------------------------------
        // CmAddReportToGDV(TorlafenUniEntry anEntry)
        // ---------------------------------------------------------------------------------------------
        private void CmAddReportToGDV(TorlafenUniEntry aMenuEntry)
        {
            try
            {
                if (SelectedNode == null)
                {
                    return;
                }

                GuidedDataViewDef gdv = (GuidedDataViewDef)SelectedNode.Tag;

                SelectReportDlg repDlg = new SelectReportDlg(MS, gdv.ClassName);
                repDlg.ReportTypes.Add(TorlafenReport.Types.UniGrid.ToString());
                repDlg.ReportTypes.Add(TorlafenReport.Types.Form.ToString());
                repDlg.ReportTypes.Add(TorlafenReport.Types.Flow.ToString());
                repDlg.ReportTypes.Add(TorlafenReport.Types.Mind.ToString());
                repDlg.ReportTypes.Add(TorlafenReport.Types.Map.ToString());

                DialogResult result = repDlg.ShowDialog(tree);
                repDlg.Dispose();
                if (result != DialogResult.OK)
                {
                    return;
                }

                // Reports are first collected in a separate list, so that an empty selection can
                // return before the view is changed.
                TorlafenViewEntryArray gdvEntries = new TorlafenViewEntryArray();
                for (int i = 0; i < repDlg.Selection.Count; i++)
                {
                    TorlafenRefImage aReport = repDlg.Selection[i];
                    gdvEntries.AddReport(aReport.Image);
                }

                if (gdvEntries.Count == 0)
                {
                    return;
                }

                for (int i = 0; i < gdvEntries.Count; i++)
                {
                    gdvEntries[i].Width = 12;
                    // Each new report entry takes the width 12 and the accessibility of the view
                    // it joins.
                    gdvEntries[i].Accessibility = gdv.Accessibility;
                }

                gdv.Entries.Adjoin(gdvEntries);
                SetChanges(gdv);
                BeginUpdate();
                // The first new entry is passed to the rescan, which takes it as the entry to
                // focus on.
                RescanGuidedDataViewNode(SelectedNode, gdvEntries[0]);
                EndUpdate();
                SelectedNode.Expand();
                SelectedNode.EnsureVisible();
            }
            catch (Exception ex)
            {
                // Any failure while adding reports is shown to the user instead of escaping the
                // command handler.
                TorlafenGui.ShowError(tree, ex);
            }
        } // CmAddReportToGDV()

        #endregion
    }
}
