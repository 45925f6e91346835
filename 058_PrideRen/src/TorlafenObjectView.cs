/*
 * Builds the navigation buttons and tabs of an object view from a link string, then opens a first
 * item. CreateFromString splits the link into a view type and a remainder and takes one of three
 * paths. A workspace link adds one child button per workspace entry. An object view link resolves
 * a content area, falling back to the class default, then builds its button groups, tabs and
 * filters and picks a button to select. A guided data view link converts its definition to an
 * object view definition and takes a shorter path. Building and navigation both run with
 * ms.CacheInstancesTmp set and reset it in finally; errors become an error view, and
 * NavigateToItem renders what a button's View string selects.
 */
using QuanoLix;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace PrideRen;

/// <summary>
///     Object view implementation
/// </summary>
public partial class AlfaObjectView : AlfaCodeHandler
{
    /// <summary>
    ///     Create object view from string definition
    /// </summary>
    /// <param name="aName"></param>
    /// <param name="aSelBtnName"></param>
    public void CreateFromString(string aName, string aSelBtnName)
    {
        // The state is cleared and creationStr keeps the raw link before anything is parsed, so a
        // rebuild never mixes with the previous definition.
        Clear();
        creationStr = aName;
        // Temporary instance caching stays on for the whole build; the finally block turns it off
        // again even when an exception has been turned into an error view.
        ms.CacheInstancesTmp = true;
        try
        {
            // These string properties are reset because some branches never assign them, and an
            // earlier value would otherwise remain.
            Name = "";
            FormatString = "";
            HelpFile = "";
            CustomHelpFile = "";
            AutomatedHelpFile = "";
            ProfileName = "";
            var viewManager = ms.ViewManager;

            string objViewMain = aName;
            // ParseViewLink returns the view type and takes objViewMain by reference, so only the
            // remainder it leaves there is parsed by the switch below.
            AlfaViewType linkType = AlfaObjectDef.ParseViewLink(ref objViewMain);
            objViewMain = objViewMain.Trim();
            // An empty remainder throws, and the outer catch turns the message into an error
            // object view.
            if (string.IsNullOrEmpty(objViewMain))
            {
                throw new PrideRenException(Tr.Translate("Invalid URL"));
            }

            
            // Only the WorkSpace, ObjectView and GuidedDataView cases build content; any other
            // type leaves the cleared view as it is and shows no error.
            switch (linkType)
            {
                case AlfaViewType.WorkSpace:
                    ReadBaseReferenceInfo();

                    // The remainder is split on ':' only when there are exactly two parts:
                    // "Main:Orders" gives workspace "Main" and objViewMain "Orders", while "Main"
                    // or "a:b:c" keep the whole string as the workspace name and leave objViewMain
                    // empty.
                    AlfaStrArray ss = new AlfaStrArray(objViewMain, ':');
                    String wspName = objViewMain;
                    objViewMain = "";
                    if (ss.Count == 2)
                    {
                        wspName = ss[0];
                        objViewMain = ss[1];
                    }

                    AlfaWorkSpaceDef wsr = ms.ViewManager.GetWorkSpaceDef(wspName);

                    // A missing or hidden workspace definition throws and ends in the error view.
                    if (wsr == null || !wsr.Visible)
                    {
                        throw new System.Exception(Tr.Translate("No visible content for content area defined."));
                    }

                    AlfaReference wsRef = wsr.Reference;

                    // The customized definition wsD is used for every step from here on, while
                    // wsRef (used for the legacy toolbar) still comes from the uncustomized
                    // definition.
                    var wsD = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>().GetObjectDefinitionForRender(this, wsr);
                    wsDef = wsD;
                    
                    Name = "WorkSpace:" + wspName;
                    QualifiedName = Name;

                    // One expanded parent button captioned "Views" holds one child per shown
                    // entry; its View value "WorkSpace" is what NavigateToItem switches on.
                    AlfaButton b = contentRoot.CreateChildButton();
                    b.Name = wsD.Name;
                    b.Caption = Tr.Translate("Views");
                    b.Hint = Tr.TranslateMM(wsD.Comment);
                    b.OvRuntimeOptions().WorkspaceDef = wsD;
                    b.IsExpanded = true;
                    b.View = "WorkSpace";

                    // The workspace customization can be null, in which case no entry is hidden by
                    // customization.
                    AlfaWorkspaceCstm wsCstmz = GetWorkspaceCustomization(wsD.Name);

                    for (var i = 0; i < wsD.Entries.Count; i++)
                    {
                      
                        AlfaViewEntry entry = wsD.Entries[i];

                        // The exclusion by the local view scheme or the solution is checked only
                        // for ObjectView entries; entries of other types skip it.
                        if (entry.Type == AlfaViewEntry.Types.ObjectView)
                        {
                            if (LocalViewScheme != null && LocalViewScheme.IsViewExcluded(entry.Name) || ms.Solution.IsViewExcluded(entry.Name))
                            {
                                continue;
                            }                            
                        }
                        
                        AlfaViewEntryCstm entryCstm = null;
                        if(wsCstmz != null)
                        {
                            // The entry's customization is looked up by the entry itself, and an
                            // entry marked excluded gets no button.
                            entryCstm = wsCstmz.Entries.Find(entry);
                        }
                        if (entryCstm != null && entryCstm.IsExcluded)
                        {
                            continue;
                        }
                        // CreateViewButton may return null; otherwise its persistent name joins
                        // workspace, entry type and entry name, e.g.
                        // "workspace_Main__ObjectView_Orders" before EnsureValidId.
                        AlfaButton v = CreateViewButton(b, entry, entryCstm);
                        if(v != null)
                            v.OvRuntimeOptions().PersistentNameForContentArea = $"workspace_{wsD.Name}__{entry.Type}_{entry.Name}".EnsureValidId();
                    }

                    // The root gets its fixed id "rc" before any item is opened.
                    contentRoot.SetId("rc");

                    // With no child buttons the branch ends here, so neither navigation nor the
                    // legacy toolbar happens.
                    if (b.MenuItems.Count == 0)
                    {
                        break;
                    }

                    // A single child is opened directly; with several, the parent becomes a "Page"
                    // button (a no-op in NavigateToItem), tabs are created and the first tab is
                    // opened.
                    if (b.MenuItems.Count == 1)
                    {
                        b.MenuItems[0].Selected = true;
                        NavigateToItem(b.MenuItems[0]);
                    }
                    else
                    {
                        b.View = "Page";
                        CreateTabs("Page");
                        if (TabRoot.MenuItems.Count > 0)
                        {
                            TabRoot.MenuItems[0].Selected = true;
                            NavigateToItem(TabRoot.MenuItems[0]);
                        }
                    }

                    // The legacy toolbar is built from the original workspace reference.
                    CreateLegacyToolbar(wsRef);
                    break;
                case AlfaViewType.ObjectView:
                    // testMode is true only when the application is in CustomizeObjectView test
                    // mode; a null View gives false through the null-conditional comparison.
                    bool testMode = View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;
                    // The remainder is "area[:button]", e.g. "Orders:Details" names content area
                    // "Orders" and the button "Details" to select later.
                    AlfaStrArray ss2 = new AlfaStrArray(objViewMain, ':');

                    String contentAreaName = ss2[0];
                    ReadBaseReferenceInfo();
                    AlfaObjectViewDef v2 = null;
                    String sMess = "";
                    // TORLAFEN_DEFAULT means use the content area assigned to the object's class;
                    // an unknown name also falls back to it, keeping the first message so both
                    // failures are reported together.
                    if (!contentAreaName.Equals("ALFA_DEFAULT"))
                    {
                        v2 = ms.ViewManager.GetObjectViewDef(contentAreaName);

                        if (v2 == null)
                        {
                            sMess = string.Format(Tr.Translate("Definition for content area '{0}' not found.{1}"),
                                contentAreaName, Environment.NewLine);
                            contentAreaName = "ALFA_DEFAULT";

                            // The requested button name belonged to the missing area, so it is
                            // blanked and not looked up in the fallback area.
                            if (ss2.Count > 1)
                            {
                                ss2[1] = "";
                            }
                        }
                    }

                    if (contentAreaName.Equals("ALFA_DEFAULT"))
                    {
                        // The class's assigned content area replaces the default marker; an empty
                        // result adds the second message instead.
                        var p = ms.Solution.GetClassContentArea(FullClassName);

                        if (!String.IsNullOrEmpty(p))
                        {
                            contentAreaName = p;
                            v2 = ms.ViewManager.GetObjectViewDef(contentAreaName);
                        }
                        else
                        {
                            sMess += string.Format(Tr.Translate("Content area for the class '{0}' is not defined either."), FullClassName);
                        }
                    }

                    // With both lookups failed the error shows both messages, e.g. "Definition for
                    // content area 'X' not found." followed by a newline and "Content area for the
                    // class 'Y' is not defined either."
                    if (v2 == null)
                    {
                        throw new AlfaCore.AlfaException(!String.IsNullOrEmpty(sMess) ? sMess : Tr.Translate("No content for content area defined."));
                    }

                    // The workspace authorization check runs only when the definition names a
                    // class.
                    if (!String.IsNullOrEmpty(v2.ClassName))
                    {
                        if(!ms.Solution.IsMatchWorkspaces(v2, v2.ClassName))
                            throw new AlfaCore.AlfaException(Tr.Translate("You are not authorized to view this object."));
                    }

                    
                       
                    AlfaReference v2ref = v2.Reference;

                    // TorlafenObjectViewCstm customization, create group layers
                    CA_CustomizationManager customizationManager = ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();

                    // Customization data is loaded for the uncustomized reference, and then v2 is
                    // replaced by the definition rendered through the same customization manager,
                    // so all later steps use the customized form.
                    ContentAreaCustomizationDataSet = customizationManager.GetAllCstmzDataSet(v2ref, testMode);

                    v2 =
                        customizationManager.GetObjectDefinitionForRender(this, v2);

                    // The resolved definition, help settings and mode are stored before
                    // SetFromObjectViewDef and the button builders run.
                    objViewDef = v2;
                    HelpIndex = v2.HelpIndex;
                    CustomHelpIndex = v2.CustomHelpIndex;
                    AutomatedHelpFile = v2.AutomatedHelpIndex;
                    StandardHelpVisible = v2.StandardHelpVisible;

                    objViewMode = ObjectViewMode.ObjectView;
                    SetFromObjectViewDef(v2);

                    // if there is a Method_GetBaseReference, get the BaseReference from there
                    AlfaReference getByMethodRef = GetBaseReferenceByMethod();
                    // Info for the base reference is read again only when the method gives a
                    // non-empty reference that differs from the current one.
                    if (!getByMethodRef.IsEmpty && !BaseReference.Equals(getByMethodRef))
                    {
                        BaseReference = getByMethodRef;
                        ReadBaseReferenceInfo();
                    }

                    Name = v2.Name;
                    // QualifiedName is built from the resolved name, so it differs from the
                    // requested link when the class default was used.
                    QualifiedName = AlfaObjectDef.CreateViewLink(linkType, Name);
                    FormatString = v2.FormatString;
                    FormatSql = v2.FormatSql;

                    // Both flags are answered by the content area menu provider through the helper
                    // methods below.
                    bEnableAddContent = IsAddPageContentEnabled();

                    bEnableUserPages = IsUserPagesEnabled();

                    // Get settings (ClassTle, Title) for a content area.
                    ClassSettings = ms.Solution.GetClassContentAreaSettings(FullClassName, Name);

                    AlfaReference stepFlowBase = AlfaReference.Empty;
                    bool wfsCombinedObjectView = false;
                    string stepFlowText = "";

                    // Combined object view (WFS + target method) for runtime.
                    // If BaseReference links WFS with a target method, we'll replace the Standard Object View with a WFS Object View.
                    if (!testMode
                        && FullClassName == AlfaWorkflowStep.CLASS_NAME)
                    {
                        (stepFlowBase, var stepType, stepFlowText) = AlfaWorkflow.ReadStepInfo(ms, BaseReference);

                        // The combined workflow step view is considered only outside test mode and
                        // only when the object is a workflow step.
                        wfsCombinedObjectView = IsWFSCombinedObjectView(stepFlowBase, stepType, stepFlowText);

                        if (wfsCombinedObjectView)
                        {
                            // we'll create administrative buttons inside of a combined object view separately
                            bAddAdministrativeButtons = false;
                            bAddDefaultWorkflowStepPropertyGroup = false;
                        }
                    }

                    // Profile, page and cockpit buttons are always created; root view and
                    // workspace buttons only when the object's rights are not NoAccess.
                    CreateProfileButton();

                    if (Rights != AccessRights.NoAccess)
                    {
                        CreateRootViewsButtons();
                        CreateWorkspaceButtons();
                    }

                    CreatePageButtons();

                    CreateCockpitButtons();

                    if (wfsCombinedObjectView)
                    {
                        // remove the buttons w/o any items
                        // (for WFS we create buttons always due to administrative buttons that aren't in the combined view
                        for (int i = contentRoot.MenuItems.Count - 1; i >= 0; i--)
                        {
                            if (contentRoot.MenuItems[i].MenuItems.Count == 0)
                            {
                                contentRoot.MenuItems.RemoveAt(i);
                            }
                        }
                    }

                    contentRoot.SetId("rc");
                    // Preview item creation is finalized after the root id is set and before the
                    // tabs are built from the buttons.
                    FinalizePreviewItemsCreation();

                    // Object views get Profile, Page and Customize tabs, whereas the guided data
                    // view branch creates only Page.
                    CreateTabs("Profile,Page,Customize");

                    // Standard filters are applied first and custom filters second.
                    ApplyObjectViewFilter("ObjectViewFilters");
                    ApplyObjectViewFilter("ObjectViewCustomFilters");

                    // OnEnterMethod and BuildWsViewsDefs run after the tabs exist and before empty
                    // workspace buttons are pruned.
                    OnEnterMethod();

                    BuildWsViewsDefs();

                    // remove unused WS's
                    for (int i = contentRoot.MenuItems.Count - 1; i >= 0; i--)
                    {
                        // The loop runs backwards so RemoveAt never shifts an unvisited item; only
                        // tagged workspace buttons with no children are removed.
                        AlfaButton bt = contentRoot.MenuItems[i];
                        if (bt.Tag != null
                            && bt.OvRuntimeOptions().WorkspaceDef != null
                            && bt.MenuItems.Count == 0)
                        {
                            contentRoot.MenuItems.RemoveAt(i);
                        }
                    }

                    // select the item to open
                    AlfaButton objectViewSelectedButton = null;

                    // The selection is tried in this order: a tab requested through the
                    // "_chat_bot_objviewtab" global, aSelBtnName, the button part of the link,
                    // GetDefaultButton, and finally the first tab.
                    if (view != null)
                    {
                        // special case for opening an ObjectView in a given tab
                        AlfaGlobalVars gvc = AlfaPresentationObject.GetGlobalsFromHierarchyByKey(view, "_chat_bot_objviewtab");
                        if (gvc != null)
                        {
                            string openInTabMenuName = (string)gvc["_chat_bot_objviewtab"];
                            // The global is removed once read, so the requested tab applies to
                            // this opening only.
                            gvc.Remove("_chat_bot_objviewtab");
                            objectViewSelectedButton = TabRoot.FindButtonByName(openInTabMenuName);
                        }
                    }

                    if (objectViewSelectedButton == null && !String.IsNullOrEmpty(aSelBtnName))
                    {
                        objectViewSelectedButton = TabRoot.FindButtonByName(aSelBtnName);
                        if (objectViewSelectedButton == null)
                        {
                            // A bare name is retried with the view name as prefix: Name "Orders"
                            // and aSelBtnName "Notes" look up "Orders_Notes".
                            objectViewSelectedButton = TabRoot.FindButtonByName(Name + "_" + aSelBtnName);
                        }
                    }
                    
                    
                    if (objectViewSelectedButton == null)
                    {
                        if (ss2.Count > 1)
                        {
                            // When the content area fell back to the default this part was blanked
                            // above, so the lookup finds nothing and moves on.
                            objectViewSelectedButton = TabRoot.FindButtonByName(ss2[1]);
                        }

                        if (objectViewSelectedButton == null)
                        {
                            objectViewSelectedButton = GetDefaultButton();
                        }
                    }

                    // All tab selections are cleared first so only the chosen button ends up
                    // selected.
                    TabRoot.SetSelectionRecursive(false);

                    if (objectViewSelectedButton == null && TabRoot.MenuItems.Count > 0)
                    {
                        objectViewSelectedButton = TabRoot.MenuItems[0];
                    }

                    if (objectViewSelectedButton != null)
                    {
                        objectViewSelectedButton.Selected = true;
                        NavigateToItem(objectViewSelectedButton);
                    }

                    // The legacy toolbar uses the reference of the uncustomized content area
                    // definition.
                    CreateLegacyToolbar(v2ref);

                    // find potentially violated data quality rules
                    ViolatedDataQualityRules = ms.DataQualityManager.GetViolatedDataQualityRules(BaseReference);

                    try
                    {
                        // Auto indicator sub-entries are collected from every entry; with a null
                        // Entries or SubEntries list the comparison with null is false and that
                        // loop does not run.
                        AlfaViewEntryArray lviewent = new AlfaViewEntryArray();
                        for (int i = 0; i < ObjectViewDef.Entries?.Count; i++)
                        {
                            for (int j = 0;
                                j < ObjectViewDef.Entries[i].SubEntries?.Count;
                                j++)
                            {
                                AlfaViewEntry vi = ObjectViewDef.Entries[i].SubEntries[j];
                                if (vi.Type == AlfaViewEntry.Types.AutoIndicator ||
                                    vi.Type == AlfaViewEntry.Types.AutoIndicatorWithHistory
                                   )
                                {
                                    lviewent.Add(ObjectViewDef.Entries[i].SubEntries[j]);
                                }
                            }
                        }

                        if (lviewent.Count > 0)
                        {
                            // The evaluation manager is created and asked for the minutes since
                            // last update only when at least one auto indicator was found.
                            EvaluationManager err2 = new EvaluationManager(ms.Context);
                            IndicatorMinutesFromLastUpdate =
                                err2.GetContentAreaAutoIndicatorsMinLastUpdate(lviewent, BaseReference);
                        }
                    }
                    catch (System.Exception e)
                    {
                        // A failure here is only logged at debug level, so the view is still shown
                        // without the indicator age.
                        LogHelper.WriteDebug(LogSubjects.Indicator, e.Message, e);
                    }
                    
                    // A combined workflow step view is built instead of the view switch menu and
                    // the content area usage registration.
                    if (wfsCombinedObjectView)
                    {
                        CreateCombinedObjectViewForWorkflowStep(stepFlowBase, objViewMain, aSelBtnName);
                    }
                    else
                    {
                        CreateViewSwitchMenu(AlfaViewType.ObjectView);
                        ms.PresUsageManager.RegisterContentArea(objViewDef, BaseReference);
                    }


                    break;

                case AlfaViewType.GuidedDataView:
                    {
                        // The guided data view name is resolved the same way as a content area,
                        // including the default marker and the class fallback.
                        AlfaStrArray ss3 = new AlfaStrArray(objViewMain, ':');

                        string guidedDataViewName = ss3[0];
                        ReadBaseReferenceInfo();
                        QuanoLix.GuidedDataViewDef v3 = null;
                        String sMess3 = "";
                        if (!guidedDataViewName.Equals("ALFA_DEFAULT"))
                        {
                            v3 = ms.ViewManager.GetGuidedDataViewDef(guidedDataViewName);

                            if (v3 == null)
                            {
                                sMess3 = string.Format(Tr.Translate("Definition for guided data view '{0}' not found.{1}"),
                                    guidedDataViewName, Environment.NewLine);
                                guidedDataViewName = "ALFA_DEFAULT";

                                if (ss3.Count > 1)
                                {
                                    ss3[1] = "";
                                }
                            }
                        }

                        if (guidedDataViewName.Equals("ALFA_DEFAULT"))
                        {
                            var p = ms.Solution.GetClassGuidedDataView(FullClassName);

                            if (!String.IsNullOrEmpty(p))
                            {
                                guidedDataViewName = p;
                                v3 = ms.ViewManager.GetGuidedDataViewDef(guidedDataViewName);
                            }
                            else
                            {
                                sMess3 += string.Format(Tr.Translate("Guided Data View for the class '{0}' is not defined either."), FullClassName);
                            }
                        }

                        if (v3 == null)
                        {
                            throw new AlfaCore.AlfaException(!String.IsNullOrEmpty(sMess3) ? sMess3 : Tr.Translate("No content for guided data view defined."));
                        }

                        if (!String.IsNullOrEmpty(v3.ClassName))
                        {
                            if (!ms.Solution.IsMatchWorkspaces(v3, v3.ClassName))
                                throw new AlfaCore.AlfaException(Tr.Translate("You are not authorized to view this object."));
                        }

                        // convert to old ObjectView on the fly
                        AlfaObjectViewDef av = CreateObjectViewDefFromGuidedDataViewDef(v3);

                        // The converted definition serves as objViewDef for the shared code, and
                        // the original guided definition is kept in GuidedDataViewDef.
                        objViewDef = av;
                        GuidedDataViewDef = v3;

                        objViewMode = ObjectViewMode.GuidedDataView;
                        HelpIndex = v3.HelpIndex;
                        CustomHelpIndex = v3.CustomHelpIndex;
                        AutomatedHelpFile = v3.AutomatedHelpIndex;
                        StandardHelpVisible = v3.StandardHelpVisible;
                        SetFromObjectViewDef(av);

                        // if there is a Method_GetBaseReference, get the BaseReference from there
                        getByMethodRef = GetBaseReferenceByMethod();
                        // As in the object view branch, info is read again only for a different
                        // non-empty reference.
                        if (!getByMethodRef.IsEmpty && !BaseReference.Equals(getByMethodRef))
                        {
                            BaseReference = getByMethodRef;
                            ReadBaseReferenceInfo();
                        }

                        Name = v3.Name;
                        QualifiedName = AlfaObjectDef.CreateViewLink(AlfaViewType.GuidedDataView, Name);
                        FormatString = v3.FormatString;
                        FormatSql = v3.FormatSql;

                        bEnableAddContent = IsAddPageContentEnabled();

                        bEnableUserPages = IsUserPagesEnabled();

                        // Get settings (ClassTle, Title) for a content area.
                        ClassSettings = ms.Solution.GetClassContentAreaSettings(FullClassName, Name);

                        // Unlike the object view branch, no cockpit buttons, filters, enter method
                        // or workflow step handling happen here.
                        CreateProfileButton();

                        if (Rights != AccessRights.NoAccess)
                        {
                            CreateRootViewsButtons();
                            CreateWorkspaceButtons();
                        }

                        CreatePageButtons();                       

                        contentRoot.SetId("rc");
                        FinalizePreviewItemsCreation();

                        CreateTabs("Page");
                        if (TabRoot.MenuItems.Count > 0)
                        {
                            // The first tab is marked through Select and is not opened with
                            // NavigateToItem.
                            TabRoot.MenuItems[0].Select();
                        }

                        // find potentially violated data quality rules
                        ViolatedDataQualityRules = ms.DataQualityManager.GetViolatedDataQualityRules(BaseReference);

                        try
                        {
                            AlfaViewEntryArray lviewent = new AlfaViewEntryArray();
                            for (int i = 0; i < ObjectViewDef.Entries?.Count; i++)
                            {
                                for (int j = 0;
                                    j < ObjectViewDef.Entries[i].SubEntries?.Count;
                                    j++)
                                {
                                    AlfaViewEntry vi = ObjectViewDef.Entries[i].SubEntries[j];
                                    if (vi.Type == AlfaViewEntry.Types.AutoIndicator ||
                                        vi.Type == AlfaViewEntry.Types.AutoIndicatorWithHistory
                                       )
                                    {
                                        lviewent.Add(ObjectViewDef.Entries[i].SubEntries[j]);
                                    }
                                }

                            }
                            if (lviewent.Count > 0)
                            {
                                EvaluationManager evmgr2 = new EvaluationManager(ms.Context);
                                IndicatorMinutesFromLastUpdate =
                                    evmgr2.GetContentAreaAutoIndicatorsMinLastUpdate(lviewent, BaseReference);
                            }
                        }
                        catch (System.Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Indicator, e.Message, e);
                        }
                        
                        // The view switch menu is created for the guided data view type, but no
                        // content area usage is registered.
                        CreateViewSwitchMenu(AlfaViewType.GuidedDataView);

                        break;
                    }
            }

        }
        catch (System.Exception e)
        {
            // Any exception during building, including the ones thrown above, replaces the content
            // with an error object view carrying the message.
            CreateErrorObjectView(e.Message);
        }
        finally
        {
            // The caching flag is reset here on every path, success or failure.
            ms.CacheInstancesTmp = false;
        }
    }

    /// <summary>
    /// Checks for which the AddPageContent action is enabled.
    /// </summary>
    /// <returns>True if AddPageContent context menu action is enabled, false otherwise.</returns>
    public bool IsAddPageContentEnabled()
    {
        var provider = _contentAreaMenuProvider;
        // Each check creates a fresh menu object from _contentAreaMenuProvider and returns its
        // IsEnabled result.
        return provider.Create<AddPageContentMenu>().IsEnabled();
    }

    /// <summary>
    /// Checks if the UserPages context menu action is enabled.
    /// </summary>
    /// <returns>True if UserPages context menu action is enabled, false otherwise.</returns> 
    public bool IsUserPagesEnabled()
    {
        var provider = _contentAreaMenuProvider;
        return provider.Create<UserPageMenu>().IsEnabled();
    }

    /// <summary>
    /// Checks if the HideButton context menu action should be enabled.
    /// </summary>
    /// <returns>True if HideButton context menu action is enabled, false otherwise.</returns> 
    public bool IsCIHideButtonEnabled(AlfaButton aBtn)
    {
        var provider = _contentAreaMenuProvider;
        return provider.Create<HideViewMenu>().IsEnabled(aBtn);
    }

    /// <summary>
    /// Tells whether the given button may be moved, by asking the move item menu through the same
    /// provider.
    /// </summary>
    public bool AllowContentItemMove(AlfaButton aBtn)
    {
        var provider = _contentAreaMenuProvider;
        return provider.Create<MoveItemViewMenu>().IsEnabled(aBtn);
    }

    public void NavigateToItem(AlfaButton aBtn, bool bFullView = true)
    {
        // The same temporary caching pattern as CreateFromString; the finally block also saves the
        // settings after any outcome.
        ms.CacheInstancesTmp = true;
        try
        {
            AlfaViewDef v = null;
            // Selection is cleared in both trees, then the tab whose Id matches the button is
            // marked if one exists.
            contentRoot.SetSelectionRecursive(false);
            TabRoot.SetSelectionRecursive(false);
            
            AlfaButton tab = TabRoot.FindButtonById(aBtn.Id);
            if (tab != null)
            {
                tab.Selected = true;
            }
            // find corresponding menu item
            
            switch (aBtn.View)
            {
                case "WorkSpace":                    
                    // For a workspace, the content item recorded in the saved settings is marked
                    // selected again.
                    ObjectViewSettings set = GetSettings();
                    if (set != null)
                    {
                        AlfaButton cbtn = contentRoot.FindButtonById(set.Item);
                        if (cbtn != null)
                        {
                            cbtn.Selected = true;
                        }
                    }

                    // A workspace is rendered from an empty view definition that only carries the
                    // bookmark and express view flags of objViewDef.
                    objViewMode = ObjectViewMode.Workspace;
                    v = new AlfaViewDef();
                    if (objViewDef != null)
                    {
                        v.CanCreateBookmark = objViewDef.CanCreateBookmark;
                        v.CanCreateExpressView = objViewDef.CanCreateExpressView;
                    }
                    CreateCurrentView(v, AlfaViewType.ObjectView, true);
                    break;
                case "Profile":
                    CreateProfileView();
                    break;

                case "GraphicView":
                    // A button's ViewDef is used first, a Report overrides it when present, and
                    // otherwise a data workbench definition is turned into a view.
                    if (aBtn.OvRuntimeOptions().ViewDef != null)
                    {
                        v = aBtn.OvRuntimeOptions().ViewDef;
                        view.PresUsageInfo = ms.PresUsageManager.RegisterView(v, BaseReference, false);

                    }

                    if (aBtn.OvRuntimeOptions().Report != null)
                    {
                        v = aBtn.OvRuntimeOptions().Report.CreateTmpView(ms);
                        view.PresUsageInfo = ms.PresUsageManager.RegisterReport(aBtn.OvRuntimeOptions().Report, BaseReference);
                    }
                    else if (aBtn.OvRuntimeOptions().DataWBDef != null)
                    {
                        var dataWb = new DataWorkbench.AlfaDataWorkbench(ms, aBtn.OvRuntimeOptions().DataWBDef, true);
                        v = dataWb.CreateViewDef();
                    }

                    // With none of the three sources set there is nothing to render, and the catch
                    // below shows an error view.
                    if (v == null)
                    {
                        throw new PrideRenException(Tr.Translate("Can not navigate to item"));
                    }

                    objViewMode = ObjectViewMode.GraphicView;
                    CreateCurrentView(v, AlfaViewType.GraphicView, true);
                    break;
                // Page buttons only group tabs, so navigating to one renders nothing.
                case "Page":
                    break;
                default:
                    // Any other View string throws and is caught below, so the user sees an error
                    // view.
                    throw new PrideRenException(
                        string.Format(Tr.Translate("{0} is not implemented"), aBtn.View));
            }

        }
        catch (System.Exception e)
        {
            // The error view definition is built with the presentation app's debug mode and
            // rendered in place of the requested view.
            AlfaPresentationApp app = ms.PresentationApp as AlfaPresentationApp;
            AlfaViewDef dv = AlfaView.CreateErrorViewDef(e, app.DebugMode);
            CreateCurrentView(dv);
        }
        finally
        {
            ms.CacheInstancesTmp = false;
            SaveSettings();
        }
    }


    /// <summary>
    /// Forwards to CreateNotEmbeddedView with the view field as the target, so every render in this
    /// class goes through one path.
    /// </summary>
    void CreateCurrentView(AlfaViewDef aViewDef, AlfaViewType aViewType = AlfaViewType.ObjectView, bool bGetData = true)
    {
        CreateNotEmbeddedView(view, aViewDef, aViewType, bGetData);
    }
}
