/*
 * Command handlers for the designer's view model tree. They delete view entries, workspaces,
 * editor views, graphic views and widgets; create object views, menu buttons and GUI schemes;
 * reset a scheme; load or merge view model XML; and export files for download. Each command takes
 * its target from SelectedNode and its Tag and edits the view manager. It then marks the edited
 * definition with SetChanges and brings the explorer tree in line by removing, rescanning or
 * selecting nodes. Most commands clear state first and report exceptions through state.SetError
 * instead of throwing. The export commands record the file in TmpFiles and hand its path to the
 * event as the result file of a DownloadFile action.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.IO;
using QuanoLix.Widgets;
using System.IO.Compression;
using System.Text;
using MibeNor;

namespace ZendeLin
{
// ###################################################################################################################

public partial class AlfaPMDesigner : ExpandWeb_Old.ExpandDesignerBase_OLD
    {
    // --------------------------------------------------------------------------------
    // interface
    // --------------------------------------------------------------------------------


    void CmDeleteViewEntry(AlfaExplNode aNode)
        {
        // Removes a view entry from the container that its parent tree node stands for. The
        // parent's Tag picks the case: an explorer group (AlfaExplNodeDef), an object view, a
        // cockpit under an object view, or a workspace entry node.
        AlfaViewManager vm = ms.ViewManager;
        AlfaViewEntry entry = (AlfaViewEntry)aNode.Tag;

        AlfaExplNode parent = aNode.Parent as AlfaExplNode;
        // In the explorer group case, the grandparent node's Tag is the explorer that owns the
        // group, and that explorer is what gets marked as changed.
        if (parent.Tag is AlfaExplNodeDef)
            {
            AlfaExplNodeDef groupDef = (AlfaExplNodeDef)parent.Tag;
            AlfaExplorerDef explorerDef = (AlfaExplorerDef)parent.Parent.Tag;
            groupDef.Entries.Remove(entry);
            SetChanges(explorerDef);
            aNode.Remove();
            SelectNode(parent);
            }
        else
            {
            if (parent.Tag is AlfaObjectViewDef)
                {
                AlfaObjectViewDef ov = (AlfaObjectViewDef)parent.Tag;
                ov.Entries.RemoveObject(entry);
                SetChanges(ov);
                // For a public object view, removing a workspace entry also deletes the workspace
                // definition of that name from the view manager, both from WorkSpaces and through
                // RemoveObject.
                if (ov.IsPublic)
                    {
                    if (entry.Type == AlfaViewEntry.Types.Workspace)
                        {
                        AlfaWorkSpaceDef wsDef = vm.GetWorkSpaceDef(entry.Name);
                        if (wsDef != null)
                            {
                            vm.WorkSpaces.Remove(wsDef);
                            vm.RemoveObject(wsDef);
                            }
                        }
                    }
                }
            else
                { 
                if (parent.Tag is AlfaObjectCockpitDef)
                    {
                    AlfaObjectCockpitDef cp = (AlfaObjectCockpitDef)parent.Tag;
                    cp.Entries.RemoveObject(entry);
                    // The cockpit is not marked itself; its owning object view, taken from the
                    // grandparent node, is passed to SetChanges instead.
                    SetChanges((AlfaObjectViewDef)parent.Parent.Tag);
                    }
                else
                    if (IsViewEntryWorkspace(parent))
                        {
                        AlfaWorkSpaceDef ws = GetWorkspace(parent);
                        ws.Entries.RemoveObject(entry);
                        SetChanges(ws);
                        }
                }
            }
        // In the object view, cockpit and workspace cases the node is removed here and no other
        // node is selected afterwards.
        aNode.Remove();
        }


    void CmDeleteWorkSpace()
        {
        // Deletes the workspace resolved from the selected node and then every reference to it:
        // model objects matched through DeleteObjectByViewEntry, and matching nodes under each
        // tree root that is set.
        if (this.SelectedNode == null) return;

        AlfaExplNode wsNode = this.SelectedNode;
        AlfaViewManager vm = ms.ViewManager;
        AlfaWorkSpaceDef workspace = GetWorkspace(wsNode);
        if (workspace == null) return;

        vm.WorkSpaces.Remove(workspace);
        vm.RemoveObject(workspace);
        SetChanges(null);

        // The entry only serves as a key that matches references by name and Workspace type; it is
        // not added to any collection.
        AlfaViewEntry vEntry = new AlfaViewEntry(workspace.Name, AlfaViewEntry.Types.Workspace );
        vm.DeleteObjectByViewEntry(vEntry);

        // Each of the three roots is searched only when it is non-null.
        if (explorersRoot != null)
            RemoveNodes(explorersRoot, vEntry );

        if (applRoot != null)
            RemoveNodes(applRoot, vEntry );

        if (objectViewRoot != null)
            RemoveNodes(objectViewRoot, vEntry );
        }


    void CmDeleteEditorView()
        {
        // An editor view lives in either CustomEditors or EditViews; the Contains check picks the
        // list to remove it from before RemoveObject detaches it from the manager.
        if (this.SelectedNode == null) return;

        AlfaViewManager viewManager = ms.ViewManager;
        AlfaViewDef viewDef = (AlfaViewDef)this.SelectedNode.Tag;
        if (viewManager.CustomEditors.Contains(viewDef))
            viewManager.CustomEditors.Remove(viewDef);
        else
            viewManager.EditViews.Remove(viewDef);
        viewManager.RemoveObject(viewDef);
        SetChanges(null);

        // CmRemoveGraphicView then drops the selected node from the tree and selects its parent,
        // also removing a view entry from its container when the node holds one.
        CmRemoveGraphicView();
        }


    void CmDeleteGraphicView()
        {
        // Widgets take the CmDeleteWidget path and return early. Other views are removed from
        // Views and the manager, and then GraphicView-typed references with the same name are
        // removed from the model and the tree.
        if (this.SelectedNode == null) return;

        AlfaViewManager viewManager = ms.ViewManager;
        AlfaViewDef viewDef = GetGraphicView( this.SelectedNode );

        if (viewDef.Type == AlfaViewDef.Types.Widget)
            {
            CmDeleteWidget();
            return;
            }

        viewManager.Views.Remove(viewDef);
        viewManager.RemoveObject(viewDef);
        SetChanges(null);

        AlfaViewEntry vEntry = new AlfaViewEntry(viewDef.Name, AlfaViewEntry.Types.GraphicView);
        viewManager.DeleteObjectByViewEntry(vEntry);

        // Only the explorer and object view subtrees are searched here, not the application root.
        RemoveNodes(explorersRoot, vEntry);
        RemoveNodes(objectViewRoot, vEntry);
        }


    void CmDeleteWidget()
        {
        // The parent is captured before the node is removed so that the selection can move up to
        // it afterwards.
        AlfaExplNode node = this.SelectedNode;
        AlfaExplNode parent = (AlfaExplNode)node.Parent;
        AlfaViewManager viewManager = ms.ViewManager;
        AlfaWidget wDef = (AlfaWidget)node.Tag;

        viewManager.Widgets.Remove(wDef);
        SetChanges(wDef);
        node.Remove();
        viewManager.RemoveObject(wDef);

        SelectNode(parent);
        }


    void CmRemoveGraphicView()
        {
        // Detaches the selected node from the tree. When its Tag is a view entry, the entry is
        // also removed from the workspace, object view or cockpit named by the parent node; for
        // any other Tag only the tree node goes.
        if (this.SelectedNode == null) return;

        AlfaViewManager vm = ms.ViewManager;
        AlfaExplNode node = this.SelectedNode;
        if (node.Tag is AlfaViewEntry)
            {
            AlfaViewEntry entry = (AlfaViewEntry)node.Tag;
            AlfaExplNode parent = node.Parent as AlfaExplNode;
            // The parent may hold the workspace definition directly or be a workspace view entry
            // node; GetWorkspace is called for both kinds.
            if (parent.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(parent))
                {
                AlfaWorkSpaceDef ws = GetWorkspace(parent);
                ws.Entries.RemoveObject(entry);
                SetChanges(ws);
                }
            else
                {
                if (parent.Tag is AlfaObjectViewDef)
                    {
                    AlfaObjectViewDef ov = (AlfaObjectViewDef)parent.Tag;
                    ov.Entries.RemoveObject(entry);
                    SetChanges(ov);
                    }
                else
                    { 
                    if (parent.Tag is AlfaObjectCockpitDef)
                        {
                        AlfaObjectCockpitDef cp = (AlfaObjectCockpitDef)parent.Tag;
                        cp.Entries.RemoveObject(entry);
                        // parent is moved up to the object view node, so that node, not the
                        // cockpit, is the one selected afterwards.
                        parent = parent.Parent as AlfaExplNode;
                        SetChanges((AlfaObjectViewDef)parent.Tag);
                        }
                    }
                }
            node.Remove();
            SelectNode((AlfaExplNode)parent);
            }
        else
            { 
            AlfaExplNode parent = node.Parent as AlfaExplNode;
            node.Remove();
            SelectNode(parent);
            }
        }

        
    void CmNewObjectView(PresentationEvent ev)
        {
        // The class name comes from the "String" value of tmpInstance, and a blank value ends the
        // command silently. The group is the selected node's text only when that node's Tag is the
        // string "ObjectViewGroup"; otherwise the group is empty.
        state.Clear();
        AlfaExplNode sNode = this.SelectedNode;
        try
            {
            AlfaViewManager vm = ms.ViewManager;
            string cn = "";

            string an = ms.Context.GetStrValue( tmpInstance, "String" );
            if (string.IsNullOrWhiteSpace(an)) return;

            if (this.SelectedNode.Tag is string && (string)sNode.Tag == "ObjectViewGroup") cn = this.SelectedNode.Text;
            AlfaObjectViewDef o = CreateObjectView(an, cn);
            SetChanges(o);
            // The new view's node is added under the selected node and the tree update is prepared
            // from the object view root.
            CreateObjectViewNode(this.SelectedNode, o, o);
            PrepareTreeUpdate(this.objectViewRoot, o );
            }
        catch (Exception e)
            {
            state.SetError(e);
            }
        }


    public AlfaObjectViewDef CreateObjectView(string aClassName, string aGroup)
        {
        // Naming example: a class with IDPrefix "ORD" gives "ORD_ObjectView", and with an empty
        // prefix a class named "Order" gives "Order_ObjectView". An unknown class gives
        // "_ObjectView" and leaves ClassName unset.
        AlfaViewManager vm = this.ms.ViewManager;
        AlfaObjectViewDef o = new AlfaObjectViewDef();
        AlfaClass c = this.ms.FindClassByName(aClassName);
        if (c != null)
            {
            o.ClassName = aClassName;
            if (c.IDPrefix != "")
                o.Name = c.IDPrefix + "_ObjectView";
            else
                o.Name = c.Name + "_ObjectView";
            }
        else
            o.Name = "_ObjectView";
        // The manager may change the proposed name so that it does not clash with existing object
        // views.
        o.Name = vm.GetObjectViewUniqueName(o.Name);
        o.Group = aGroup;

        // In design light mode a new object view starts public but hidden.
        if (IsDesignLightMode)
            {
            o.Accessibility = AlfaAccessibility.Public;
            o.Visibility = Visibility.Hidden;
            }

        // The list is sorted again after each addition.
        vm.ObjectViews.Add(o);
        vm.ObjectViews.Sort();
        return o;
        }


    void CmGSStyleFlowPanelsON(PresentationEvent ev)
        {
        this.ToggleGSStyleFlowPanelsFlag( true );
        }


    void CmGSStyleFlowPanelsOFF(PresentationEvent ev)
        {
        this.ToggleGSStyleFlowPanelsFlag( false );
        }


    void ToggleGSStyleFlowPanelsFlag( bool bOn )
        {
        // The view manager returns the object views it reports as affected by the toggle, and each
        // one is marked as changed so that the new flag is saved.
        List<AlfaObjectViewDef> lstFlagged = this.ModelSource.ViewManager.ToggleGSStyleFlowPanels( bOn );
        for (int i = 0; i<lstFlagged.Count; i++)
            {
            AlfaObjectViewDef oViewDef = lstFlagged[ i ];
            SetChanges( oViewDef );
            }
        }


    void CmNewObjectViewButton(PresentationEvent ev)
        {
        state.Clear();
        AlfaExplNode sNode = this.SelectedNode;
        try
            {
            AlfaViewManager vm = ms.ViewManager;
            // The selected node's Tag must be an object view; a failed cast ends up in
            // state.SetError.
            AlfaObjectViewDef viewDef = (AlfaObjectViewDef)sNode.Tag;
            AlfaButton button = new AlfaButton();
            // The name is numbered from the count before adding: a view with 2 buttons gets
            // "MenuItem3". The caption starts out equal to the name.
            button.Name = "MenuItem" + (viewDef.Buttons.Count + 1);
            button.Caption = button.Name;
            viewDef.Buttons.Add(button);
            SetChanges(viewDef);
            RescanObjectViewNode(sNode, button);
            PrepareTreeUpdate(sNode, button );
            }
        catch (Exception e)
            {
            state.SetError(e);
            }
        }


    void CmResetGuiScheme(PresentationEvent ev)
        {
        // Resets a scheme in place. A freshly constructed scheme with the same name is written to
        // XML and read into the existing instance, so the object the tree node refers to stays the
        // same. Default, Accessibility and Visibility are captured first and written back
        // afterwards, so those settings survive the reset.
        if (this.SelectedNode == null || !(this.SelectedNode.Tag is AlfaGuiScheme) ) return;
        AlfaExplNode sNode = this.SelectedNode;
        try
            {
            AlfaGuiScheme styleDef = sNode.Tag as AlfaGuiScheme;
            bool defFlag = styleDef.Default;
            AlfaAccessibility accessibility = styleDef.Accessibility;
            Visibility visibility = styleDef.Visibility;
            string name = styleDef.Name;
            string xmlSchema0 = XmlSerializableUtils.WriteXml(new AlfaGuiScheme(styleDef.Name));
            XmlSerializableUtils.ReadXml(styleDef, "AlfaGuiScheme", xmlSchema0);
            styleDef.Default = defFlag; // restore default flag
            styleDef.Accessibility = accessibility;
            styleDef.Visibility = visibility;
            SetChanges(styleDef);
            SelectNode(sNode);
            // The node is selected again and state.GridChanged is raised after the values have
            // been replaced.
            state.GridChanged = true;
            }
        catch (Exception e)
            {
            state.SetError(e);
            }
        }


    void CmCreateGuiScheme(PresentationEvent ev)
        {
        state.Clear();
        if (this.SelectedNode == null) return;
        try
            {
            AlfaViewManager vm = this.ModelSource.ViewManager;
            AlfaExplNode sNode = this.SelectedNode;

            // The new scheme is a copy of AlfaGuiScheme.CurrentScheme, made by writing it to XML
            // and reading that into an empty-named instance. Afterwards its tech info is marked as
            // created, it gets a fresh name, and it is never the default.
            string name = AlfaGuiScheme.GetNewName();
            AlfaGuiScheme newStyle = new AlfaGuiScheme("");
            string xmlSchema0 = XmlSerializableUtils.WriteXml(AlfaGuiScheme.CurrentScheme);
            XmlSerializableUtils.ReadXml(newStyle, "AlfaGuiScheme", xmlSchema0);
            newStyle.TechInfo.ChangeTechInfoAsCreated();
            newStyle.Name = name;
            newStyle.Default = false;

            // Same design light rule as for new object views: public but hidden.
            if (IsDesignLightMode)
                {
                newStyle.Accessibility = AlfaAccessibility.Public;
                newStyle.Visibility = Visibility.Hidden;
                }

            vm.GuiSchemes.Add(newStyle);
            SetChanges(newStyle);
            // The styles subtree is rescanned before the update is prepared, so a node exists for
            // the new scheme.
            RescanStylesRoot();
            PrepareTreeUpdate(this.styleRoot, newStyle);
            }
        catch (Exception e)
            {
            state.SetError(e);
            }
        }


    bool CanEditView(AlfaExplNode aNode)
        {
        // In design mode every node that resolves to a graphic view is editable. Otherwise
        // accessibility decides: a cockpit follows its parent object view being public or
        // protected, a selector view follows its selector's IsPublic, and other views follow their
        // own IsPublic. Nodes without a graphic view are never editable.
        if (aNode == null || aNode.Tag == null) return false;
        AlfaViewDef viewDef = GetGraphicView(aNode);
        if (viewDef != null)
            {
            if (IsDesignMode) return true;

            if (aNode.Tag is AlfaObjectCockpitDef)
                {
                AlfaObjectViewDef ovDef = (AlfaObjectViewDef)aNode.Parent.Tag;
                return ovDef.IsPublic() || ovDef.IsProtected();
                }
            else
                {
                if (viewDef.DesignType == AlfaViewDef.DesignTypes.Selector)
                    {
                    AlfaSelectorDef selector = GetSelectorDefFromNode(aNode);
                    if (selector != null && selector.IsPublic ) return true;
                    }
                else
                    {
                    if (viewDef.IsPublic) return true;
                    }
                }
            }
        return false;
        }


    /// <summary>
    /// Replaces the whole view model with the stream's content: the stream is first read into a
    /// separate manager, so a read failure leaves the live model untouched, and the exception is
    /// only reported through state.
    /// </summary>
    public void CmReadFromFile(PresentationEvent ev, Stream aStream )
        {
        state.Clear();
        try
            {
            AlfaViewManager viewManager = ms.ViewManager;
            // The input is buffered in memory so that it can be read twice: once for the check and
            // once for the real load.
            MemoryStream buffer = new MemoryStream();
            aStream.CopyTo(buffer);
            buffer.Position = 0;
            // The last StreamReader argument keeps the buffer open when the check reader is done,
            // so the second pass can rewind and reuse it.
            XmlTextReader checkReader = new XmlTextReader(new StreamReader( buffer, Encoding.UTF8, true, 1024, true ));
            checkReader.XmlResolver = null;
            new AlfaViewManager( this.ModelSource ).ReadXml(checkReader);
            buffer.Position = 0;
            // The live manager is cleared and EmptyBySave is set only after the check read has
            // succeeded.
            viewManager.Clear();
            viewManager.EmptyBySave = true;
            XmlTextReader r = new XmlTextReader(new StreamReader( buffer, Encoding.UTF8 ));
            r.XmlResolver = null;
            viewManager.ReadXml(r);

            // After loading, the whole tree is rebuilt and the root is selected, expanded and
            // scrolled into view.
            RescanTree();
            SetChanges((AlfaObjectDef)null);
            AlfaExplNode rootNode = (AlfaExplNode)(root as AlfaExplNode);
            SelectNode(rootNode);
            rootNode.IsExpanded = true;
            rootNode.EnsureVisible();
            }
        catch (Exception e)
            {
            state.SetError(e);
            }
        }


    public void CmMergeFromFiles(PresentationEvent ev, List<Stream> streams )
        {
        // Each stream is read into its own new manager and merged into the live one, and cc counts
        // the merges that return true. The tree is rebuilt and changes are marked only when at
        // least one merge returned true. An exception stops the loop, and merges already applied
        // stay in place.
        state.Clear();
        try
            {
            AlfaViewManager viewManager = ms.ViewManager;
            int cc = 0;
            for (int i = 0; i < streams.Count; i++) 
                {
                AlfaViewManager vm = new AlfaViewManager( this.ModelSource );
                XmlTextReader r = new XmlTextReader(new StreamReader( streams[ i ], Encoding.UTF8 ));
                r.XmlResolver = null;
                vm.ReadXml(r);
                if (viewManager.MergeContent(vm)) cc++;
                }
            if (cc  > 0)
                {
                RescanTree();
                AlfaExplNode rootNode = (AlfaExplNode)(root as AlfaExplNode);
                SelectNode(rootNode);
                rootNode.IsExpanded = true;
                rootNode.EnsureVisible();
                SetChanges((AlfaObjectDef)null);
                }
            }
        catch (Exception e)
            {
            state.SetError(e);
            }
        }


    void CmSaveChangesByDate(PresentationEvent ev)
    {
    state.Clear(); 
    // Requires tmpInstance. Its "Date" must be set and not later than today, otherwise an
    // AlfaSolutionException is raised and reported through state.
    if (this.tmpInstance == null) return;

    AlfaXmlWriter xw = null;
    try
        {
        DateTime date = ms.Context.GetDateTimeValue( this.tmpInstance, "Date" );
        if (date == DateTime.MinValue || date > DateTime.Today) throw new AlfaSolutionException( Tr.Translate("Invalid Date") );

        AlfaViewManager vm = this.ModelSource.ViewManager;
        IxviDexInfoFilter techInfoFilter = new IxviDexInfoFilter();
        techInfoFilter.UpdatedAfter = date;
        // Collects objects whose tech info shows an update after the date; when none are found,
        // only an info message is shown and no file is written.
        AlfaObjectArray changedObjects = vm.GetChangedObjectsByFilter(techInfoFilter);
        if (changedObjects.Count == 0)
            {
            state.InfoMessage = Tr.Translate( "No changes have been found." );
            return;
            }
        
        // The date part is day_month_year with two-digit day and month: day 5 of month 3 becomes
        // "05_03_" followed by the year.
        string sdate = date.Day.ToString("D2") + "_" + date.Month.ToString("D2") + "_" + date.Year;
        string fileName = "AppModel_Changes_" + sdate + ".xml";
        fileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, fileName);
        // The path is registered as a temp file and set as the download result before writing
        // starts.
        this.TmpFiles.Add(fileName);

        AlfaButton b = new AlfaButton(ButtonOperation.DownloadFile);
        ev.ActionInfo = new AlfaActionInfo(b);
        ev.ActionInfo.ResultFile = fileName;

        string str = DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
        xw = new AlfaXmlWriter(fileName, System.Text.Encoding.UTF8);
        xw.WriteStartDocument();
        // Each changed object writes its own XML inside one root element, and every changed object
        // is cast to IAlfaXmlSerializable for this.
        xw.WriteStartElement("BriritorViewModel");
        for (int i = 0; i < changedObjects.Count; i++) 
            ((IAlfaXmlSerializable)changedObjects[ i ]).WriteXml(xw);
        xw.WriteEndElement();
        xw.WriteEndDocument();
        }
    catch (Exception e)
        {
        state.SetError(e);
        }
    finally
        {
        // The writer is closed even when writing fails partway.
        if (xw != null) xw.Close();
        }
    }

    
    void CmTranslateXmlObject(PresentationEvent ev)
        {
        state.Clear();
        try
            {
            AlfaViewManager vm = this.ModelSource.ViewManager;
            // Gathers translatable strings from XML objects in the ObjectProfiles and
            // ObjectPreviews groups, both parsed as profile definitions, and in ObjectSelectors;
            // objects in other groups are skipped.
            AlfaStrArray statements = new AlfaStrArray(10000);
            for (int i = 0; i < vm.XmlObjects.Count; i++) 
                {
                AlfaXmlObject xmlObject = vm.XmlObjects[ i ];
                string group = xmlObject.Group;
                switch (group)
                    {
                    case "ObjectProfiles":
                    case "ObjectPreviews":
                        ObjectProfileDef profileDef = new ObjectProfileDef();
                        profileDef.ReadXml(xmlObject.XmlDef);
                        statements.Adjoin(profileDef.GetTranslatableStrings());
                        break;
                    case "ObjectSelectors":
                        ObjectSelectorDef selectorDef = new ObjectSelectorDef();
                        selectorDef.ReadXml(xmlObject.XmlDef, null);
                        statements.Adjoin( selectorDef.GetTranslatableStrings() );
                        break;
                    }
                }
    
            // Two text columns are set up: each string fills the Native cell of a new row, and the
            // Translation cell is left empty.
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Native", AlfaValueType.Text, true);
            ds.AddColumn("Translation", AlfaValueType.Text, true);
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo("Native", ds.GetColIndex("Native"));
            ds.Info.CreateColInfo("Translation", ds.GetColIndex("Translation"));
            for (int i = 0; i < statements.Count; i++) 
                ds.AddEmptyRow()[ 0 ].Set( statements[ i ] );
            // When no strings were found, an info message replaces the file.
            if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                state.InfoMessage = Tr.Translate("No translation for XML objects required.");
                return;
                }
            // Rows are sorted before being written to an xlsx file with a fixed name in the
            // runtime temp folder, which is then offered for download.
            ds.Sort();
            
            string fileName = "XmlObjects_Translation" + ".xlsx";
            fileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, fileName);
            PORenderSettings settings = new PORenderSettings();
            AlfaDataSetExcelWriter writer = new AlfaDataSetExcelWriter( this.ms, settings);
            writer.WriteXls(fileName, ds);
            this.TmpFiles.Add(fileName);

            AlfaButton b = new AlfaButton(ButtonOperation.DownloadFile);
            ev.ActionInfo = new AlfaActionInfo(b);
            ev.ActionInfo.ResultFile = fileName;
            }
            catch (Exception e)
                {
                state.SetError(e);
                }
            }



    // end of class
    }


// ###################################################################################################################
}
