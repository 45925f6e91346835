/*
 * Commands that add, delete and reset view definitions held by the model's view manager, and keep
 * the designer's explorer tree in step with them. Each command edits a view-manager collection or
 * the entry list of a definition, marks the affected definition with SetChanges (null for
 * manager-wide changes), and then removes, rescans or selects tree nodes. Most handlers catch
 * exceptions and report them through state.SetError instead of throwing. File import checks the
 * XML in a separate view manager before replacing the live one, merging folds several files into
 * the live manager, and the translation command exports strings from XML objects to a spreadsheet
 * in the temp directory.
 */
using PrideRen.Expand;
using PrideRen;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.IO;
using QuanoLix.Widgets;
using System.Linq;
using System.CodeDom.Compiler;
using System.Text.RegularExpressions;
using gudusoft.gsqlparser;

namespace ZendeLin.Expand
{
    public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
    {
        /// <summary>
        /// Removes a view entry from whichever container owns it; the owner is chosen from the
        /// parent node's tag, tested in order: explorer node definition, object view, cockpit,
        /// workspace entry, content page.
        /// </summary>
        void CmDeleteViewEntry(AlfaExplNode aNode)
        {
            var viewManager = ms.ViewManager;
            AlfaViewEntry viewEntry = (AlfaViewEntry)aNode.Tag;
            AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
            if (parentNode.Tag is AlfaExplNodeDef)
            {
                AlfaExplNodeDef us = (AlfaExplNodeDef)parentNode.Tag;
                // The change is recorded against the explorer definition held by the grandparent
                // node, not against the node definition that lost the entry.
                AlfaExplorerDef exp = (AlfaExplorerDef)parentNode.Parent.Tag;
                us.Entries.Remove(viewEntry);
                SetChanges(exp);
                aNode.Remove();
                SelectNode(parentNode);
            }
            else if (parentNode.Tag is AlfaObjectViewDef)
            {
                AlfaObjectViewDef ov = (AlfaObjectViewDef)parentNode.Tag;
                ov.Entries.RemoveObject(viewEntry);
                SetChanges(ov);
                // Deleting a workspace entry from a public object view also deletes the workspace
                // definition with that name from the view manager; if no workspace has that name,
                // only the entry goes.
                if (ov.IsPublic && viewEntry.Type == AlfaViewEntry.Types.Workspace)
                {
                    AlfaWorkSpaceDef wsDef = viewManager.GetWorkSpaceDef(viewEntry.Name);
                    if (wsDef != null)
                    {
                        viewManager.WorkSpaces.Remove(wsDef);
                        viewManager.RemoveObject(wsDef);
                    }
                }
            }
            else if (parentNode.Tag is AlfaObjectCockpitDef)
            {
                ((AlfaObjectCockpitDef)parentNode.Tag).Entries.RemoveObject(viewEntry);
                // The cockpit itself is not marked; the change is recorded on the object view held
                // by the cockpit's parent node.
                SetChanges((AlfaObjectViewDef)parentNode.Parent.Tag);
            }
            else if (IsViewEntryWorkspace(parentNode))
            {
                AlfaWorkSpaceDef ws = GetWorkspace(parentNode);
                ws.Entries.RemoveObject(viewEntry);
                SetChanges(ws);
            }
            else if (IsViewEntryContentPage(parentNode))
            {
                // The page's parent may hold something other than an object view; then only the
                // page is marked changed and the content-area layout is not adapted.
                AlfaObjectViewDef masterOv = null;
                if (parentNode.Parent.Tag is AlfaObjectViewDef)
                    masterOv = (AlfaObjectViewDef)parentNode.Parent.Tag;
                AlfaViewEntry page = (AlfaViewEntry)parentNode.Tag;
                page.SubEntries.RemoveObject(viewEntry);

                if (masterOv != null)
                {
                    SetChanges(masterOv);
                    ContentAreaRepository.CA_ExpandCustomizationManager.AdaptCaLayout(masterOv, page, viewEntry, false);
                }
                SetChanges(page);
            }

            aNode.Remove();
        }

        /// <summary>
        /// Deletes the workspace found from the selected node, then deletes what refers to it and
        /// prunes its nodes from every tree root that exists.
        /// </summary>
        void CmDeleteWorkSpace()
        {
            if (SelectedNode == null)
                return;
            AlfaExplNode node = SelectedNode;
            var viewManager = ms.ViewManager;
            AlfaWorkSpaceDef wsDef = GetWorkspace(node);
            if (wsDef == null)
                return;
            viewManager.WorkSpaces.Remove(wsDef);
            viewManager.RemoveObject(wsDef);
            SetChanges(null);

            // The entry is built only from the deleted workspace's name and the Workspace type, so
            // references are matched by that pair.
            AlfaViewEntry wsEntry = new AlfaViewEntry(wsDef.Name, AlfaViewEntry.Types.Workspace);
            viewManager.DeleteObjectByViewEntry(wsEntry);

            if (explorersRoot != null)
                RemoveNodes(explorersRoot, wsEntry);
            if (applRoot != null)
                RemoveNodes(applRoot, wsEntry);
            if (_contentAreaRoot != null)
                RemoveNodes(_contentAreaRoot, wsEntry);
        }

        /// <summary>
        /// Editor views live in either CustomEditors or EditViews; the definition is removed from
        /// whichever list holds it, then CmRemoveGraphicView takes the selected node out of the
        /// tree.
        /// </summary>
        void CmDeleteEditorView()
        {
            if (SelectedNode == null)
                return;

            var viewManager = ms.ViewManager;

            AlfaViewDef ev = (AlfaViewDef)SelectedNode.Tag;
            if (viewManager.CustomEditors.Contains(ev))
                viewManager.CustomEditors.Remove(ev);
            else
                viewManager.EditViews.Remove(ev);
            viewManager.RemoveObject(ev);
            SetChanges(null);
            CmRemoveGraphicView();
        }

        /// <summary>
        /// Widgets are handed to CmDeleteWidget because they are kept in the Widgets list rather
        /// than Views.
        /// </summary>
        void CmDeleteGraphicView()
        {
            if (SelectedNode == null)
                return;


            var viewManager = ms.ViewManager;
            AlfaViewDef gv = GetGraphicView(SelectedNode);

            if (gv.Type == AlfaViewDef.Types.Widget)
            {
                CmDeleteWidget();
                return;
            }

            viewManager.Views.Remove(gv);
            viewManager.RemoveObject(gv);
            SetChanges(null);
            // An entry of type GraphicView with the view's name is used to delete referencing
            // objects and to remove matching nodes under the explorer and content-area roots.
            AlfaViewEntry ve = new AlfaViewEntry(gv.Name, AlfaViewEntry.Types.GraphicView);
            viewManager.DeleteObjectByViewEntry(ve);
            RemoveNodes(explorersRoot, ve);

            RemoveNodes(_contentAreaRoot, ve);
        }
        /// <summary>
        /// Works on the current selection; after the node is removed, selection moves to its parent
        /// node.
        /// </summary>
        void CmDeleteWidget()
        {
            AlfaExplNode node = SelectedNode;
            AlfaExplNode parentNode = (AlfaExplNode)node.Parent;
            var viewManager = ms.ViewManager;
            AlfaWidget widget = (AlfaWidget)node.Tag;
            viewManager.Widgets.Remove(widget);
            SetChanges(widget);
            node.Remove();
            viewManager.RemoveObject(widget);
            SelectNode(parentNode);
        }

        /// <summary>
        /// Takes the selected node out of the tree and, when it is a view entry, out of the
        /// container that holds it.
        /// </summary>
        void CmRemoveGraphicView()
        {
            if (SelectedNode == null)
                return;
            var viewManager = ms.ViewManager;
            AlfaExplNode node = SelectedNode;
            if (node.Tag is AlfaViewEntry ve)
            {
                AlfaExplNode parentNode = node.Parent as AlfaExplNode;
                // A parent holding either a workspace definition or a workspace view entry is
                // resolved through GetWorkspace to the definition whose entries change.
                if (parentNode.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(parentNode))
                {
                    AlfaWorkSpaceDef us = GetWorkspace(parentNode);
                    us.Entries.RemoveObject(ve);
                    SetChanges(us);
                }
                else if (parentNode.Tag is AlfaObjectViewDef)
                {
                    AlfaObjectViewDef ov = (AlfaObjectViewDef)parentNode.Tag;
                    ov.Entries.RemoveObject(ve);
                    SetChanges(ov);
                }
                else if (parentNode.Tag is AlfaObjectCockpitDef)
                {
                    ((AlfaObjectCockpitDef)parentNode.Tag).Entries.RemoveObject(ve);
                    // For a cockpit, parentNode is moved up to the object view node, so that view
                    // is marked changed and becomes the new selection.
                    parentNode = parentNode.Parent as AlfaExplNode;
                    SetChanges((AlfaObjectViewDef)parentNode.Tag);
                }
                node.Remove();
                SelectNode(parentNode);
            }
            else
            {
                // A node that is not a view entry is only removed from the tree; the model is not
                // touched here.
                AlfaExplNode parentNode = node.Parent as AlfaExplNode;
                node.Remove();
                SelectNode(parentNode);
            }
        }
        /// <summary>
        /// Creates an object view for the named class, gives it a unique name and adds it to the
        /// sorted ObjectViews list before returning it.
        /// </summary>
        public AlfaObjectViewDef CreateObjectView(string aClassName, string aGroup)
        {
            var viewManager = ms.ViewManager;

            AlfaObjectViewDef ovd = new AlfaObjectViewDef();

            AlfaClass alfaClass = ms.FindClassByName(aClassName);
            if (alfaClass != (AlfaClass)null)
            {
                ovd.ClassName = aClassName;

                // The name base is the class's IDPrefix unless that is blank, else the class name:
                // class "Order" with a blank prefix gives "Order_ContentArea". An unknown class
                // leaves ClassName unset and uses "NC_ContentArea".
                string idPrefix = string.IsNullOrWhiteSpace(alfaClass.IDPrefix)
                    ? alfaClass.Name
                    : alfaClass.IDPrefix;

                ovd.Name = idPrefix + "_ContentArea";
            }
            else
            {
                ovd.Name = "NC_ContentArea";
            }

            // GetObjectViewUniqueName replaces the name when another object view already uses it.
            ovd.Name = viewManager.GetObjectViewUniqueName(ovd.Name);
            ovd.Group = aGroup;

            ovd.TechInfo.ChangeTechInfoAsCreated(false);
            // In design light mode a new object view starts read-only and hidden.
            if (IsDesignLightMode)
            {
                ovd.Accessibility = AlfaAccessibility.ReadOnly;
                ovd.Visibility = Visibility.Hidden;
            }

            viewManager.ObjectViews.Add(ovd);
            viewManager.ObjectViews.Sort();

            return ovd;
        }

        void CmGSStyleFlowPanelsON(PresentationEvent ev)
        {
            ToggleGSStyleFlowPanelsFlag(true);
        }

        void CmGSStyleFlowPanelsOFF(PresentationEvent ev)
        {
            ToggleGSStyleFlowPanelsFlag(false);
        }

        /// <summary>
        /// The view manager returns the object views whose flag it changed, and each is passed to
        /// SetChanges on its own.
        /// </summary>
        private void ToggleGSStyleFlowPanelsFlag(bool bOn)
        {
            var ovdsChanged = ModelSource.ViewManager.ToggleGSStyleFlowPanels(bOn);
            for (int i = 0; i < ovdsChanged.Count; i++)
            {
                var ovd = ovdsChanged[i];
                this.SetChanges(ovd);
            }
        }

        void CmNewObjectViewButton(PresentationEvent ev)
        {
            state.Clear();
            AlfaExplNode node = SelectedNode;
            try
            {
                var viewManager = ms.ViewManager;
                AlfaObjectViewDef ovd = (AlfaObjectViewDef)node.Tag;

                AlfaButton menuItem = new AlfaButton();
                // The default name counts existing buttons: with two buttons present the new one
                // is "MenuItem3". The caption starts equal to the name.
                menuItem.Name = "MenuItem" + (ovd.Buttons.Count + 1).ToString();
                menuItem.Caption = menuItem.Name;
                ovd.Buttons.Add(menuItem);
                SetChanges(ovd);

                // The content-area node is rescanned for the new button before the tree update is
                // prepared for it.
                PresentationModelDesignerHelpers.RescanContentAreaNode(this, node, menuItem);
                PrepareTreeUpdate(node, menuItem);
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        void CmNewContentPage(PresentationEvent ev)
        {
            state.Clear();
            AlfaExplNode node = SelectedNode;
            try
            {
                AlfaObjectViewDef ovd = node.Tag as AlfaObjectViewDef;
                // The page name is made unique among Page entries from the base "Page"; the new
                // page is passed to CreateViewEntryNode as both arguments.
                AlfaViewEntry page = ovd.Entries.AddPage(ovd.Entries.GetUniqueName(AlfaViewEntry.Types.Page, "Page"));
                CreateViewEntryNode(node, page, page);
                SetChanges(ovd);

                PresentationModelDesignerHelpers.RescanContentAreaNode(this, node, page);
                this.PrepareTreeUpdate(node, page);
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Restores the selected GUI scheme to the defaults of a freshly built scheme, keeping its
        /// name, default flag, accessibility and visibility. Any other selection is ignored.
        /// </summary>
        void CmResetGuiScheme(PresentationEvent ev)
        {
            if (this.SelectedNode == null || !(this.SelectedNode.Tag is AlfaGuiScheme))
                return;
            AlfaExplNode node = this.SelectedNode;
            try
            {

                AlfaGuiScheme guiScheme = node.Tag as AlfaGuiScheme;

                // get original names since they should not be changed on reset
                bool isDefault = guiScheme.Default;
                var accessibility = guiScheme.Accessibility;
                var visibility = guiScheme.Visibility;
                var originalName = guiScheme.Name;

                // reset GuiScheme to werksseitig from xml
                var xmlFromScratch = new AlfaGuiScheme(guiScheme.Name).WriteXml();
                guiScheme.ReadXml(nameof(AlfaGuiScheme), xmlFromScratch);

                // revert changes
                guiScheme.Default = isDefault;
                guiScheme.Accessibility = accessibility;
                guiScheme.Visibility = visibility;

                this.SetChanges(guiScheme);

                // repaint and loose frozen column flags
                SelectNode(node);
                this.state.GridChanged = true;
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }
        /// <summary>
        /// Decides whether the view behind a node may be edited; a null node or tag, or no graphic
        /// view, gives false.
        /// </summary>
        bool CanEditView(AlfaExplNode aNode)
        {
            if (aNode == null || aNode.Tag == null)
                return false;

            AlfaViewDef gv = GetGraphicView(aNode);
            if (gv != null)
            {
                // Design mode allows every graphic view. Outside it, a cockpit follows its parent
                // object view (public or protected), a selector view follows its selector
                // definition's IsPublic, and any other view follows its own IsPublic.
                if (IsDesignMode)
                    return true;
                if (aNode.Tag is AlfaObjectCockpitDef)
                {
                    AlfaObjectViewDef ovd = (AlfaObjectViewDef)aNode.Parent.Tag;
                    return ovd.IsPublic() || ovd.IsProtected();
                }
                if (gv.DesignType == AlfaViewDef.DesignTypes.Selector)
                {
                    AlfaSelectorDef sel = GetSelectorDefFromNode(aNode);
                    if (sel != null && sel.IsPublic)
                        return true;
                }
                else if (gv.IsPublic)
                    return true;
            }

            return false;
        }

        public void CmReadFromFile(PresentationEvent ev, Stream aStream)
        {
            state.Clear();
            try
            {
                var viewManager = ms.ViewManager;
                // The file is first read into a separate manager, so a file that cannot be read
                // leaves the live model untouched and only the error is reported.
                MemoryStream buffer = new MemoryStream();
                // The stream is copied to memory so it can be read twice, once for the check and
                // once for the real load, with the position reset to 0 before each read.
                aStream.CopyTo(buffer);
                buffer.Position = 0;
                XmlTextReader checkReader = new XmlTextReader(new StreamReader(buffer, Encoding.UTF8, true, 1024, true));
                // Clearing XmlResolver stops the reader from resolving external resources named in
                // the file.
                checkReader.XmlResolver = null;
                new AlfaViewManager(ModelSource).ReadXml(checkReader);
                buffer.Position = 0;
                // Clear runs before ReadXml so the file replaces the whole model rather than
                // adding to it.
                viewManager.Clear();
                viewManager.EmptyBySave = true;
                XmlTextReader reader = new XmlTextReader(new StreamReader(buffer, Encoding.UTF8));
                reader.XmlResolver = null;
                viewManager.ReadXml(reader);
                // The tree is rebuilt from the new model, then the root is selected, expanded and
                // scrolled into view.
                RescanTree(null);
                SetChanges(null);

                AlfaExplNode node = RootNode as AlfaExplNode;
                SelectNode(node);
                node.IsExpanded = true;
                node.EnsureVisible();
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Merges each stream into the live view manager in turn; each file is first read into its
        /// own manager, and MergeContent reports whether it changed anything.
        /// </summary>
        public void CmMergeFromFiles(PresentationEvent ev, List<Stream> streams)
        {
            state.Clear();
            try
            {
                var viewManager = ms.ViewManager;
                int nChanged = 0;

                for (int i = 0; i < streams.Count; i++)
                {
                    AlfaViewManager viewManagerToBeMerged = new AlfaViewManager(ModelSource);
                    XmlTextReader reader = new XmlTextReader(new StreamReader(streams[i], Encoding.UTF8));
                    reader.XmlResolver = null;
                    viewManagerToBeMerged.ReadXml(reader);

                    // An exception on any stream stops the loop, but merges from earlier streams
                    // stay in the live model.
                    if (viewManager.MergeContent(viewManagerToBeMerged))
                        nChanged++;
                }

                // The tree is rescanned and the model marked changed only when at least one file
                // changed something.
                if (nChanged > 0)
                {
                    RescanTree(null);

                    AlfaExplNode node = RootNode as AlfaExplNode;
                    SelectNode(node);
                    node.IsExpanded = true;
                    node.EnsureVisible();

                    SetChanges(null);
                }
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Collects translatable strings from XML objects into a two-column spreadsheet and returns
        /// it to the client as a file download.
        /// </summary>
        void CmTranslateXmlObject(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                var viewManager = ms.ViewManager;
                AlfaStrArray names = new AlfaStrArray(10000);

                for (int i = 0; i < viewManager.XmlObjects.Count; i++)
                {
                    AlfaXmlObject xmlObject = viewManager.XmlObjects[i];
                    // Profiles and previews are both read as ObjectProfileDef, selectors as
                    // ObjectSelectorDef; XML objects in other groups add nothing.
                    switch (xmlObject.Group)
                    {
                        case "ObjectProfiles":
                        case "ObjectPreviews":
                            {
                                ObjectProfileDef pDef = new ObjectProfileDef();
                                pDef.ReadXml(xmlObject.XmlDef);
                                names.Adjoin(pDef.GetTranslatableStrings()); // caption, description
                            }
                            break;
                        case "ObjectSelectors":
                            {
                                ObjectSelectorDef oDef = new ObjectSelectorDef();
                                oDef.ReadXml(xmlObject.XmlDef, null);
                                names.Adjoin(oDef.GetTranslatableStrings()); // caption, description
                            }
                            break;
                    }
                }

                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Native", AlfaValueType.String, true);
                ds.AddColumn("Translation", AlfaValueType.String, true);

                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo("Native", ds.GetColIndex("Native"));
                ds.Info.CreateColInfo("Translation", ds.GetColIndex("Translation"));

                // Only the Native column is filled; Translation stays empty for the translator to
                // fill in.
                for (int i = 0; i < names.Count; i++)
                {
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row[0].Set(names[i]);
                }

                // When no strings were found, an info message is set and no file is written.
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    state.InfoMessage = Tr.Translate("No translation for XML objects required.");
                    return;
                }

                ds.Sort();

                // The file name is fixed, so each run writes to the same path in the temp
                // directory; the path is kept in tmpFiles.
                string fn = "XmlObjects_Translation.xlsx";
                fn = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, fn);

                PORenderSettings poSetting = new PORenderSettings();
                AlfaDataSetExcelWriter writer = new AlfaDataSetExcelWriter(ms, poSetting);
                writer.WriteXls(fn, ds);
                tmpFiles.Add(fn);

                // An ExportToFile action with the file as its result is attached to the event,
                // which is how the spreadsheet reaches the caller.
                AlfaButton btn = new AlfaButton(ButtonOperation.ExportToFile);
                ev.ActionInfo = new AlfaActionInfo(btn);
                ev.ActionInfo.ResultFile = fn;
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }
    }
}
