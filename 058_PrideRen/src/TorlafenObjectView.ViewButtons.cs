/*
 * Turns an object view definition into a tree of navigation buttons: CreateCockpitButtons adds one
 * page button under contentRoot for each cockpit that passes its visibility conditions and is not
 * excluded by the customization, and CreateCockpitItems hangs view buttons below each. The
 * view-entry methods resolve an entry to a report, data workbench, graphic view, object view,
 * business function or categorized visual item, and build a captioned button from it. Each button
 * carries its state in OvRuntimeOptions, which GetItemButtonViewTypeAndName later reads back as a
 * view type and name. The customization is built once and then cached in currentRTInfo.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen.DataWorkbench;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace PrideRen
{
public partial class AlfaObjectView : AlfaCodeHandler
{
#region Creating Cockpit Buttons

    void CreateCockpitButtons()
    {
        // The customization is fetched before the loop so that cockpits can be dropped by name; a
        // null result means that no cockpit is excluded.
        AlfaObjectViewCstm ovCstm = GetObjectViewCustomization(objViewDef.Name);    

        ms.Solution.GetClassSettings(FullClassName, false);

        AlfaObjectCockpitDefArray aCockpits = new AlfaObjectCockpitDefArray();
        for (int i = 0; i < objViewDef.Cockpits.Count; i++)
        {
            AlfaObjectCockpitDef cockpit = objViewDef.Cockpits[i];

            // The formatted text only names the cockpit for ExecutionConditions; a cockpit is kept
            // only when that call returns true and its name is not in ExcludedCockpits.
            if (ExecutionConditions(cockpit.VisibilityConditions,
                String.Format(Tr.Translate(@"Object View {0} Cockpit {1}"), objViewDef.Name, cockpit.Name)))
            {
                if (ovCstm == null || !ovCstm.ExcludedCockpits.Contains(cockpit.Name))
                    aCockpits.Add(cockpit);
            }
        }

        // Buttons are created in a second pass over the filtered list, so the index i counts only
        // the cockpits that survived.
        for (int i = 0; i < aCockpits.Count; i++)
        {
            AlfaObjectCockpitDef cockpit = aCockpits[i];
            AlfaButton cockpitBtn = contentRoot.CreateChildButton();
            cockpitBtn.View = "Page";
            cockpitBtn.Name = cockpit.Name;
            cockpitBtn.Caption = Tr.TranslateMM(cockpit.Caption);
            // Because i counts kept cockpits, the ids stay contiguous: if the middle one of three
            // cockpits is hidden, the other two get CP_0 and CP_1.
            cockpitBtn.Id = @"CP_" + i;
            cockpitBtn.OvRuntimeOptions().Cockpit = cockpit;
            CreateCockpitItems(cockpitBtn, cockpit);
        }
    }

    void CreateCockpitItems(AlfaButton aCockpitButton, AlfaObjectCockpitDef aCockpit)
    {
        Dictionary<string, AlfaControlDef> anchorCtrlDefs = new Dictionary<string, AlfaControlDef>();
        // This first pass collects the anchor texts, keyed by Source, so that a view control can
        // take its caption from the anchor that shares its Source; with two anchors on the same
        // Source, the later one wins.
        foreach (AlfaControlDef ctrlDef in aCockpit.ViewDef.GetAllControls().Cast<AlfaControlDef>().Where(c => c.Type == "StaticText" && c.SubType == "Anchor").ToArray())
        {
            if (string.IsNullOrEmpty(ctrlDef.Source) == false)
            {
                anchorCtrlDefs[ctrlDef.Source] = ctrlDef;
            }
        }

        // This second pass handles only presentation controls of subtype View, and each one that
        // resolves to a view definition becomes one child button of the cockpit.
        foreach (AlfaControlDef ctrlDef in aCockpit.ViewDef.GetAllControls().Cast<AlfaControlDef>().Where(c => c.Type == "Presentation" && c.SubType == "View").ToArray())
        {
            string viewName = ctrlDef.Source;
            string viewCaption;
            // An anchor's caption takes precedence over the control's own caption, even when the
            // anchor caption is empty.
            var cd = anchorCtrlDefs.ContainsKey(ctrlDef.Source) ? anchorCtrlDefs[ctrlDef.Source] : null;
            viewCaption = cd != null ? cd.Caption : ctrlDef.Caption;
            AlfaViewDef viewDef = null;
            object viewObject = null;
            // viewName is passed by ref, so the lookups below use the name as it stands after
            // parsing, and the returned type selects the branch.
            AlfaViewType vt = AlfaObjectDef.ParseViewLink(ref viewName);
            switch (vt)
            {
                case AlfaViewType.GraphicView:
                    viewDef = ms.ViewManager.GetGraphicViewDef(viewName);
                    viewObject = viewDef;
                    break;
                case AlfaViewType.Widget:
                    QuanoLix.Widgets.AlfaWidget wDef = ms.ViewManager.GetWidgetDef(viewName);
                    // A widget without a ViewDef leaves viewDef null, so no button is made for it.
                    if (wDef != null && wDef.ViewDef != null)
                        viewObject = viewDef = wDef.ViewDef;
                    break;
                case AlfaViewType.Report:
                    AlfaReport report = ms.ReportManager.GetReport(viewName);
                    // A missing report, an inactive one, or one marked for offline execution gets
                    // a placeholder view instead of the real one; viewObject stays null in that
                    // case.
                    if (report == null || report.State != AlfaReport.States.Active || report.ExecuteOffline)
                    {
                        if (string.IsNullOrEmpty(viewCaption))
                            viewCaption = (report != null && !string.IsNullOrEmpty(report.Caption)) ? report.Caption : Tr.Translate(@"Report Error");
                        viewDef = new AlfaViewDef();
                        viewDef.Name = @"error_view_def";
                        viewDef.Caption = Tr.Translate(@"Report Error");
                        // The placeholder holds a single static text at 20,20 that shows the
                        // report's error text.
                        AlfaControlDef cDef = new AlfaControlDef();
                        viewDef.Controls.Add(cDef);
                        cDef.Type = @"StaticText";
                        cDef.Left = 20;
                        cDef.Top = 20;
                        cDef.Caption = AlfaReport.GetReportErrorText(report, false);
                    }
                    else
                    {
                        // Only an active online report gets its temporary view, and the report
                        // itself is stored as the view object.
                        viewDef = report.CreateTmpView(ms);
                        viewObject = report;
                    }
                    break;
                case AlfaViewType.DataWorkbench:
                    DataWorkbenchDef wb = ms.DataWorkbenchManager.GetDataWorkbench(viewName);
                    viewDef = new AlfaDataWorkbench(ms, wb, true, "").CreateViewDef();
                    viewObject = wb;
                    break;
                case AlfaViewType.ODataSource:
                // OData sources and SQL queries, like any type with no case here, leave viewDef
                // null and therefore get no button.
                case AlfaViewType.SqlQuery:
                        break;
            }

            // Every path that produced a definition ends here; the control definition and the
            // current runtime info are stored for later use at runtime.
            if (viewDef != null)
            {
                var btn = CreateViewButton(aCockpitButton, viewDef, viewCaption);
                btn.OvRuntimeOptions().ViewObject = viewObject;
                btn.OvRuntimeOptions().CockpitItemControldef = ctrlDef;
                btn.OvRuntimeOptions().CAInfo = currentRTInfo;
            }
        }
    }

    /// <summary>
    /// aTypesStr is a comma-separated list of button View values. Tabs are grouped by the order of
    /// that list and then by content order, so "Page,GraphicView" puts every Page button first; a
    /// type listed twice yields its tabs twice.
    /// </summary>
    void CreateTabs(string aTypesStr)
    {
        AlfaStrArray aTypes = new AlfaStrArray(aTypesStr, ',');

        for (int i = 0; i < aTypes.Count; i++)
        {
            for (int j = 0; j < contentRoot.MenuItems.Count; j++)
            {
                AlfaButton cockpitBtn = contentRoot.MenuItems[j];
                // Each matching content button is mirrored under tabRoot, and the copy's MenuItems
                // are cleared so a tab carries no sub-items.
                if (cockpitBtn.View == aTypes[i])
                    tabRoot.CreateChildButton(cockpitBtn).MenuItems.Clear();
            }
        }
    }

    /// <summary>
    /// Returns the first selected tab, or null when there are no tabs or none is selected.
    /// </summary>
    public AlfaButton GetSelectedTabButton()
    {
        for (int i = 0; i < tabRoot.MenuItems.Count; i++)
        {
            if(tabRoot.MenuItems[i].Selected)
                return tabRoot.MenuItems[i];
        }
        return null;
    }
#endregion Creating Cockpit Buttons
    /// <summary>
    /// Returns null, and adds nothing to aParentBtn, when the entry or its resolved object fails
    /// the workspace match or when the entry resolves to no object.
    /// </summary>
    AlfaButton CreateViewButton(AlfaButton aParentBtn, AlfaViewEntry aViewEntry, AlfaViewEntryCstm aViewEntryCstm)
    {
        if (ms.Solution.IsMatchWorkspaces(aViewEntry) == false)
            return null;

        AlfaButton result = null;

        var (buttonCaption, buttonHint, buttonPicture, viewUserObject) = GetForButtonDataFromViewEntry(aViewEntry, aParentBtn.Name);

        if (viewUserObject != null)
        {
            if (viewUserObject is IIxviDexInfo && ms.Solution.IsMatchWorkspaces(viewUserObject as IIxviDexInfo) == false)
                return null;
            result = aParentBtn.CreateChildButton();
            result.Name = aViewEntry.Name;
            result.Caption = Tr.TranslateMM(buttonCaption);
            result.Hint = Tr.TranslateMM(buttonHint);
            result.Picture = buttonPicture;
            result.View = @"GraphicView";
            // A customization entry's ExpandInProfile overrides the one in the view entry.
            if (aViewEntryCstm != null)
                result.IsExpanded = aViewEntryCstm.ExpandInProfile;
            else
                result.IsExpanded = aViewEntry.ExpandInProfile;
            AlfaViewDef vd = null;
            // For a graphic view, the object returned by the lookup is used directly as the
            // button's view definition.
            if (viewUserObject is AlfaViewDef)
                vd = viewUserObject as AlfaViewDef;

            AlfaReport rep = viewUserObject as AlfaReport;
            if (rep != null)
            {
                // Report and workbench buttons are renamed to their reference string, so the
                // button name no longer equals the entry name.
                result.Name = rep.Reference.ToString();
                vd = rep.CreateTmpView(ms);
                if (string.IsNullOrEmpty(aViewEntry.ConfigName) == false)
                {
                    // With a configuration name, the temporary report view is tied to a repository
                    // configuration under the Report: prefix.
                    vd.ContentRepositoryConfigName = @"Report:" + aViewEntry.ConfigName;
                }
            }
            else
            {
                DataWorkbenchDef wb = viewUserObject as DataWorkbenchDef;
                if (wb != null)
                {
                    result.Name = wb.Reference.ToString();
                    vd = new AlfaDataWorkbench(ms, wb, true, "").CreateViewDef();
                }
                else if (viewUserObject is AlfaObjectViewDef)
                {
                    vd = CreateDummyViewDef();
                }
                else if (viewUserObject is AlfaBFunction)
                {
                    vd = CreateDummyViewDefForBusinessFunction();
                }
            }
            result.OvRuntimeOptions().ViewDef = vd;
            result.OvRuntimeOptions().ViewObject = viewUserObject;
            result.OvRuntimeOptions().CAInfo = currentRTInfo;
        }
        return result;
    }

    /// <summary>
    /// This is the same shape as CreateViewButton, but the resolved object must be a
    /// CategorizedVisualItem, and the button's ViewObject is the item's drill-down target rather
    /// than the item itself.
    /// </summary>
    AlfaButton CreateCategorizedVisualItemButton(AlfaButton aParentBtn, AlfaViewEntry aViewEntry)
    {
        if (ms.Solution.IsMatchWorkspaces(aViewEntry) == false)
            return null;

        AlfaButton result = null;

        var (buttonCaption, buttonHint, buttonPicture, viewUserObject) = GetForButtonDataFromViewEntry(aViewEntry, aParentBtn.Name);

        if (viewUserObject != null)
        {
            if (viewUserObject is IIxviDexInfo && ms.Solution.IsMatchWorkspaces(viewUserObject as IIxviDexInfo) == false)
                return null;
            result = aParentBtn.CreateChildButton();
            result.Name = aViewEntry.Name;
            result.Caption = Tr.TranslateMM(buttonCaption);
            result.Hint = Tr.TranslateMM(buttonHint);
            result.Picture = buttonPicture;
            result.View = @"CategorizedVisualItem";

            CategorizedVisualItem cvi = viewUserObject as CategorizedVisualItem;
            // The drill-down type is mapped to a view entry type by enum name; Enum.Parse throws
            // if that name has no counterpart.
            AlfaViewEntry.Types viewEntryType = (AlfaViewEntry.Types)Enum.Parse(typeof(AlfaViewEntry.Types), cvi.DrillDownType.ToString());
            // Types that GetViewObject does not handle give a null target, and the button is still
            // created.
            object targetObject = GetViewObject(viewEntryType, cvi.DrillDownTarget);

            result.OvRuntimeOptions().ViewObject = targetObject;
            result.OvRuntimeOptions().CVIObject = cvi;
            result.OvRuntimeOptions().ViewDef = CreateDummyViewDef();
            result.OvRuntimeOptions().CAInfo = currentRTInfo;
        }
        return result;
    }

    void FinalizePreviewItemsCreation()
    {
        // This is a static local function, so it can test only the button it is given, through its
        // runtime options.
        static bool isPreviewOrCategorizedView(AlfaButton btn)
        {
            ObjectViewRuntimeTagOptions rtOptions = btn.OvRuntimeOptions();
            if (rtOptions == null)
                return false;
            // A button qualifies when it has a preview view or a categorized visual item; buttons
            // with no runtime options are skipped.
            return rtOptions.PreviewView != null || rtOptions.CVIObject != null;
        }

        // The selection covers every button that contentRoot.TraverseButtons yields, not only the
        // top-level ones.
        var previewButtons = contentRoot.TraverseButtons().Where(isPreviewOrCategorizedView);
        foreach (var btn in previewButtons)
        {
            CreatePresentationObjectForRuntimeToolbar(btn);
        }
    }

    void CreatePresentationObjectForRuntimeToolbar(AlfaButton aBtn)
    {
        AlfaPresentationObject po = CreateDummyPresentatioObject(this, aBtn);
        AlfaPresentationObject.AdjustPresentationButtonsObjectForRenderingInCAItem(this, po.View, aBtn);
        po.View.HostingContentArea = this;
        aBtn.OvRuntimeOptions().DummyPO = po;
    }

    /// <summary>
    /// Maps a button's stored ViewObject back to a view type and name. A button with no Tag, or one
    /// whose object matches no case, yields (None, "").
    /// </summary>
    public static (AlfaViewType AvType, string viewName) GetItemButtonViewTypeAndName(AlfaButton aBtn)
    {
        string viewName = @"";
        AlfaViewType viewType = AlfaViewType.None;
        if (aBtn.Tag != null)
        {
            ObjectViewRuntimeTagOptions options = aBtn.OvRuntimeOptions();
            switch (options.ViewObject)
            {
                // Graphic views and reports both pass the GraphicView type, so for them the
                // configuration adjustment is made without the workbench flag.
                case AlfaViewDef:
                    viewType = AlfaViewType.GraphicView;
                    viewName = AdjustViewNameToConfiguration((options.ViewObject as AlfaViewDef).Name, aBtn, AlfaViewType.GraphicView);
                    break;
                case AlfaObjectViewDef:
                    viewType = AlfaViewType.ObjectView;
                    viewName = (options.ViewObject as AlfaObjectViewDef).Name;
                    break;
                case AlfaBFunction:
                    viewType = AlfaViewType.BusinessFunction;
                    viewName = (options.ViewObject as AlfaBFunction).Name;
                    break;
                case AlfaReport:
                    viewType = AlfaViewType.Report;
                    viewName = AdjustViewNameToConfiguration((options.ViewObject as AlfaReport).Name, aBtn, AlfaViewType.GraphicView);
                    break;
                case DataWorkbenchDef:
                    viewType = AlfaViewType.DataWorkbench;
                    viewName = (options.ViewObject as DataWorkbenchDef).Name;
                    // A workbench name is adjusted only when its view entry has a non-empty
                    // configuration name; otherwise the plain name is returned.
                    if(options.ViewEntry != null && string.IsNullOrEmpty(options.ViewEntry.ConfigName) == false)
                    {
                        viewName = AdjustViewNameToConfiguration((options.ViewObject as DataWorkbenchDef).Name, aBtn, viewType);
                    }
                    break;
            }
        }
        return (viewType, viewName);
    }

    /// <summary>
    /// A button without a view entry keeps its name unchanged. Otherwise the name is combined with
    /// the entry's configuration name, and only the DataWorkbench type sets the workbench flag.
    /// </summary>
    public static string AdjustViewNameToConfiguration(string viewName, AlfaButton aBtn, AlfaViewType aViewType = AlfaViewType.GraphicView)
    {
        if (aBtn.OvRuntimeOptions().ViewEntry == null)
            return viewName;
        return AlfaViewDef.AdjustViewNameToConfiguration(viewName, aBtn.OvRuntimeOptions().ViewEntry.ConfigName, aViewType == AlfaViewType.DataWorkbench);
    }

    /// <summary>
    /// This overload does the same thing but takes a view entry type, so callers holding
    /// AlfaViewEntry.Types need no conversion.
    /// </summary>
    public static string AdjustViewNameToConfiguration(string viewName, AlfaButton aBtn, AlfaViewEntry.Types aViewEntryType)
    {
        if (aBtn.OvRuntimeOptions().ViewEntry == null)
            return viewName;
        return AlfaViewDef.AdjustViewNameToConfiguration(viewName, aBtn.OvRuntimeOptions().ViewEntry.ConfigName, aViewEntryType == AlfaViewEntry.Types.DataWorkbench);
    }

    /// <summary>
    /// Splits a stored name at the separator literal. For a workbench, the parts are name, variant,
    /// configuration and a boolean flag; for example, parts Sales, V1, Cfg, True give (Sales, Cfg,
    /// V1, true). For any other type, the parts are name and configuration only.
    /// </summary>
    public static (string name, string configName, string variantName, bool caseOf) ParseViewNameForConfiguration(string aViewName, AlfaViewType aViewType)
    {
        AlfaStrArray names = new AlfaStrArray(aViewName, "_vcdlmtr");
        string name = names[0];
        string configName = "";
        string variantName = "";
        bool caseOf = false;
        if (aViewType == AlfaViewType.DataWorkbench)
        {
            variantName = names.Count > 1 ? names[1] : "";
            configName = names.Count > 2 ? names[2] : "";
            if(names.Count > 3)
            {
                // A flag that does not parse leaves caseOf false, because TryParse sets its out
                // value to false on failure.
                bool.TryParse(names[3], out caseOf);
            }
        }
        else
        {
            configName = names.Count > 1 ? names[1] : "";
        }
        return (name, configName, variantName, caseOf);
    }

    /// <summary>
    /// Works out the caption, hint and picture for an entry, and returns the resolved object. A
    /// null object tells callers to create no button.
    /// </summary>
    private (string Caption, string Hint, string Picture, object userObject) GetForButtonDataFromViewEntry(AlfaViewEntry aViewEntry, string pageName)
    {
        string buttonCaption = aViewEntry.Caption;
        if (string.IsNullOrEmpty(pageName) == false)
        {
            // Class settings key items by the page name without the view's own prefix: with Name
            // "Order", the page "Order_Main" is looked up as "Main".
            if (pageName.StartsWith(Name + "_"))
                pageName = pageName.Substring((Name + "_").Length);
            ClassContentItemSettings itemSettings = this?.ClassSettings?.GetCAItemSettings(pageName, aViewEntry.Name);

            // A non-empty caption from the class settings replaces the entry's caption; each type
            // below fills the caption only if it is still empty.
            if (itemSettings != null && string.IsNullOrEmpty(itemSettings.Caption) == false)
            {
                buttonCaption = itemSettings.Caption;
            }
        }

        string buttonHint = @"";
        string buttonPicture = @"";
        object viewUserObject = null;
        switch (aViewEntry.Type)
        {
            case AlfaViewEntry.Types.Report:
                viewUserObject = ms.ReportManager.GetReport(aViewEntry.Name);
                if (viewUserObject != null)
                {
                    if (string.IsNullOrEmpty(buttonCaption))
                        buttonCaption = (viewUserObject as AlfaReport).Caption;
                    buttonHint = (viewUserObject as AlfaReport).Description;
                }
                break;
            case AlfaViewEntry.Types.DataWorkbench:
                viewUserObject = ms.DataWorkbenchManager.GetDataWorkbench(aViewEntry.Name);
                if(viewUserObject != null)
                {
                    if (string.IsNullOrEmpty(buttonCaption))
                        buttonCaption = (viewUserObject as DataWorkbenchDef).Caption;
                    buttonHint = (viewUserObject as DataWorkbenchDef).Description;

                    // A configured workbench is replaced by a copy carrying the entry's
                    // configuration name and the original reference. ConfigName is set again after
                    // CopyTo so that the entry's value wins whatever CopyTo writes.
                    if(string.IsNullOrEmpty(aViewEntry.ConfigName) == false)
                    {
                        AlfaReference wbRef = (viewUserObject as DataWorkbenchDef).Reference;
                        DataWorkbenchDef wb = new DataWorkbenchDef();
                        wb.ConfigName = aViewEntry.ConfigName;
                        ((viewUserObject as DataWorkbenchDef)).CopyTo(wb);
                        wb.Reference = wbRef;
                        wb.ConfigName = aViewEntry.ConfigName;
                        viewUserObject = wb;
                    }
                }
                break;
            case AlfaViewEntry.Types.GraphicView:
                viewUserObject = ms.ViewManager.GetGraphicViewDef(aViewEntry.Name);
                if(viewUserObject != null)
                {
                    AlfaViewDef viewDef = new AlfaViewDef();
                    // The definition is copied, so reading and checking it does not touch the one
                    // held by ViewManager.
                    viewDef.Set(viewUserObject as AlfaViewDef);
                    // An expert user who lacks expert access to the view keeps the entry's caption
                    // and gets an empty hint and picture, but the view object is still returned.
                    if (ms.User.IsExpert == false || viewDef.HasAccessFor(FunctionUsageType.Expert))
                    {
                        if (LocalViewScheme != null)
                        {
                            // Caption precedence is: entry or class setting, then the local view
                            // customization, then the class view caption setting, then the view's
                            // own caption.
                            AlfaViewCstm viewCstm = LocalViewScheme.GetViewCustomization(aViewEntry.Name, AlfaViewDef.Types.GraphicView, true);
                            if (viewCstm != null)
                            {
                                if (string.IsNullOrEmpty(buttonCaption))
                                    buttonCaption = viewCstm.Caption;
                                buttonHint = viewCstm.Comment;
                            }
                        }
                        if(string.IsNullOrEmpty(buttonCaption))
                            buttonCaption = ms.Solution.GetClassViewCaptionSettings(FullClassName, aViewEntry.Name);
                        if(string.IsNullOrEmpty(buttonCaption))
                            buttonCaption = viewDef.Caption;

                        // The later hint fallbacks apply only when the hint is exactly the empty
                        // string.
                        if(buttonHint == "")
                            buttonHint = ms.Solution.GetClassViewDescriptionSettings(FullClassName, aViewEntry.Name);
                        if(buttonHint == "")
                            buttonHint = viewDef.Comment;

                        buttonPicture = viewDef.Picture;
                    }
                }
                break;
            case AlfaViewEntry.Types.ObjectView:
                viewUserObject = ms.ViewManager.GetObjectViewDef(aViewEntry.Name);
                if (viewUserObject != null)
                {
                    AlfaObjectViewDef ovDef = new AlfaObjectViewDef(viewUserObject as AlfaObjectViewDef);
                    if (string.IsNullOrEmpty(buttonCaption))
                        buttonCaption = string.IsNullOrEmpty(ovDef.Caption) ? ovDef.Name : ovDef.Caption;
                    if (buttonHint == "")
                        buttonHint = ovDef.Comment;
                }
                break;
            case AlfaViewEntry.Types.BusinessFunction:
                viewUserObject = ms.ViewManager.GetBusinessFunctionDef(aViewEntry.Name);
                if (viewUserObject != null)
                {
                    AlfaBFunction bfDef = new AlfaBFunction(viewUserObject as AlfaBFunction);
                    if (string.IsNullOrEmpty(buttonCaption))
                        buttonCaption = string.IsNullOrEmpty(bfDef.Caption) ? bfDef.Name : bfDef.Caption;
                    if (buttonHint == "")
                        buttonHint = bfDef.Comment;
                }
                break;
            case AlfaViewEntry.Types.CategorizedVisualItem:
                viewUserObject = ms.ViewManager.GetCateorizedVisualItem(aViewEntry.Name);
                if (viewUserObject != null)
                {
                    if (string.IsNullOrEmpty(buttonCaption))
                        buttonCaption = (viewUserObject as CategorizedVisualItem).Caption;
                    buttonHint = (viewUserObject as CategorizedVisualItem).Comment;
                }
                break;
        }
        return (buttonCaption, buttonHint, buttonPicture, viewUserObject);
    }

    /// <summary>
    /// Looks up a drill-down target by type and name; categorized visual items and any other types
    /// yield null.
    /// </summary>
    private object GetViewObject(AlfaViewEntry.Types viewEntryType, string viewName)
    {
        object result = null;
        switch (viewEntryType)
        {
            case AlfaViewEntry.Types.Report:
                result = ms.ReportManager.GetReport(viewName);
                break;
            case AlfaViewEntry.Types.DataWorkbench:
                result = ms.DataWorkbenchManager.GetDataWorkbench(viewName);
                break;
            case AlfaViewEntry.Types.GraphicView:
                result = ms.ViewManager.GetGraphicViewDef(viewName);
                break;
            case AlfaViewEntry.Types.ObjectView:
                result = ms.ViewManager.GetObjectViewDef(viewName);
                break;
            case AlfaViewEntry.Types.BusinessFunction:
                result = ms.ViewManager.GetBusinessFunctionDef(viewName);
                break;
        }
        return result;
    }

    /// <summary>
    /// Used for cockpit items. It does no workspace check, and it uses the caption as given,
    /// without the TranslateMM call that the entry overload applies.
    /// </summary>
    AlfaButton CreateViewButton(AlfaButton aParentBtn, AlfaViewDef aViewDef, string aCaption)
    {
        AlfaButton btn = aParentBtn.CreateChildButton();
        btn.Name = aViewDef.Name;
        btn.Caption = aCaption;
        btn.Hint = aViewDef.Comment;
        btn.Picture = aViewDef.Picture;
        btn.OvRuntimeOptions().ViewDef = aViewDef;
        btn.View = @"GraphicView";
        return btn;
    }

    #region Loading the associated Torlafen Instance

    /// <summary>
    /// Fields are reset first, so an empty BaseReference leaves FullClassName empty and Rights
    /// Unknown. A non-empty reference whose instance cannot be found throws instead of leaving the
    /// view half initialized.
    /// </summary>
    void ReadBaseReferenceInfo()
    {
        FullClassName = "";
        Rights = AccessRights.Unknown;
        if (BaseReference.IsEmpty == false)
        {
            AlfaInstance i = ms.GetActualInstance(BaseReference);
            if (i != null)
            {
                FullClassName = i.ClassAndStereotypeName;
                Rights = ms.RightsManager.GetInstanceRights(BaseReference);
                CreateProfileCaption(i);
            }
            else
                throw new AlfaSolutionException(Tr.Translate(@"Object does not exist. It might possibly be deleted."));
        }
    }

    #endregion Loading the associated Torlafen Instance
    /// <summary>
    /// Returns the cached customization when there is one. Otherwise it takes it from the local
    /// view scheme, or else builds it from the class settings. A null result is cached too but,
    /// because of the null check, it is rebuilt on the next call.
    /// </summary>
    public AlfaObjectViewCstm GetObjectViewCustomization(string ovName)
    { 
        if(currentRTInfo.Customization != null)
            return currentRTInfo.Customization;
        string ovBaseName = ovName;
        // Replace removes every occurrence, so "ObjectView:Orders" becomes "Orders"; the built
        // customization still carries the unstripped ovName.
        if (ovBaseName.StartsWith("ObjectView" + ":"))
            ovBaseName = ovBaseName.Replace("ObjectView" + ":", "");
        AlfaObjectViewCstm Cstm = null;
        if (LocalViewScheme != null)
        {
            Cstm = LocalViewScheme.GetObjectViewCustomization(ovBaseName, true);
        }
        else if (ClassSettings != null)
        {
            AlfaObjectViewCstm result = new AlfaObjectViewCstm();
            result.Name = ovName;
            Cstm = result;
            // Only workspaces that ViewManager still defines are included, and only items found
            // among their entries. NoAccess marks an entry as excluded rather than removing it.
            foreach(ClassObjectViewWorkspaceSettings wsSetting in ClassSettings.Workspaces)
            {
                AlfaWorkSpaceDef wsDef = ms.ViewManager.GetWorkSpaceDef(wsSetting.Name);
                if (wsDef != null)
                {
                    AlfaViewEntryCstm wsEntryCstm = new AlfaViewEntryCstm(AlfaViewEntry.Types.Workspace, wsSetting.Name);
                    wsEntryCstm.IsExcluded = wsSetting.AccessRight == ViewAccessRight.NoAccess;
                    result.Entries.Add(wsEntryCstm);
                    foreach (ClassContentItemSettings item in wsSetting.Items)
                    {
                        AlfaViewEntry wsEntry = wsDef.Entries.Find(item.Name);
                        if(wsEntry != null)
                        {
                            AlfaViewEntryCstm wsEntryItemCstm = new AlfaViewEntryCstm(wsEntry.Type, wsEntry.Name);
                            wsEntryItemCstm.IsExcluded = item.AccessRight == ViewAccessRight.NoAccess;
                            wsEntryCstm.Entries.Add(wsEntryItemCstm);
                        }
                    }
                }
            }
            foreach (ClassContentPageSettings pageSet in ClassSettings.Pages)
            {
                // Page settings are matched against the view's own page entries by name; settings
                // for pages that no longer exist are dropped, and captions are carried over.
                AlfaViewEntry pageEntry = objViewDef.Entries.Find(p => p.IsPage && p.Name == pageSet.Name);
                if (pageEntry != null)
                {
                    AlfaViewEntryCstm viewEntryCstm = new AlfaViewEntryCstm(AlfaViewEntry.Types.Page, pageSet.Name);
                    viewEntryCstm.Caption = pageSet.Caption;
                    viewEntryCstm.IsExcluded = pageSet.AccessRight == ViewAccessRight.NoAccess;
                    result.Entries.Add(viewEntryCstm);
                    foreach (ClassContentItemSettings item in pageSet.Items)
                    {
                        AlfaViewEntry itemEntry = pageEntry.SubEntries.Find(item.Name);
                        if(itemEntry != null)
                        {
                            AlfaViewEntryCstm viewEntryItemCstm = new AlfaViewEntryCstm(itemEntry.Type, itemEntry.Name);
                            viewEntryItemCstm.IsExcluded = item.AccessRight == ViewAccessRight.NoAccess;
                            viewEntryCstm.Entries.Add(viewEntryItemCstm);
                        }
                    }
                }
            }
        }

        currentRTInfo.Customization = Cstm;
        return Cstm;
    }

    /// <summary>
    /// Unlike GetObjectViewCustomization, this result is not cached, and item entries carry only a
    /// name and an exclusion flag; they are not checked against the workspace definition. Without a
    /// local scheme or class workspace settings, it returns null.
    /// </summary>
    protected AlfaWorkspaceCstm GetWorkspaceCustomization(string aName)
    {
        string wsName = aName;
        AlfaWorkspaceCstm wsCstm = null;
        if (LocalViewScheme != null)
        {
            wsCstm = LocalViewScheme.GetWorkspaceCustomization(wsName, true);
        }
        else
        {
            ClassObjectViewWorkspaceSettings workspace = ms.Solution.GetClassWorkspaceSettings(FullClassName, aName);
            if (workspace != null)
            {
                AlfaWorkspaceCstm result = new AlfaWorkspaceCstm();
                result.Name = workspace.Name;
                result.IsExcluded = workspace.AccessRight == ViewAccessRight.NoAccess;
                wsCstm = result;
                workspace.Items.ForEach(item =>
                {
                    AlfaViewEntryCstm viewEntityCstm = new AlfaViewEntryCstm();
                    viewEntityCstm.Name = item.Name;
                    viewEntityCstm.IsExcluded = item.AccessRight == ViewAccessRight.NoAccess;
                    result.Entries.Add(viewEntityCstm);
                });
            }
        }
        return wsCstm;
    }
}
}
