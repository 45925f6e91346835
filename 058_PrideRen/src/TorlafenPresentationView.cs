/*
 * Embeds another view (a graphic view, widget, report, data workbench or bookmarked view) inside a
 * host control by building that view, initializing it and taking over its first presentation
 * object. Init refuses nesting, hides its own caption bar, toolbar and preview, then resolves the
 * control's Source either through a bookmark (GetViewFromBookmark) or by parsing a view link into
 * a view definition. It then picks a base reference for the new view, passes on the host view's
 * scheme, globals and hash state, and initializes it. Finally it rewires the first presentation
 * object so that View and Control point at the host while CreatorView and CreatorControl keep the
 * referenced ones. GetViewFromBookmark temporarily changes shared settings on ms and ms.Solution
 * and resets them in a finally block.
 */
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using AlfaCore.Exceptions;
using System;

namespace PrideRen
{
    public class AlfaPresentationView : AlfaPresentationObject
    {
        /// <summary>
        /// presentation object aangemaakt op basis van referenced view
        /// </summary>
        AlfaPresentationObject internalPO;
        public AlfaPresentationView()
            : base()
        {
        }

        public AlfaPresentationView(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
        }

        /// <summary>
        /// Null until Init adopts the referenced view's first presentation object; it stays null
        /// when Source is empty, resolution fails, or the referenced view ends in an error.
        /// </summary>
        public AlfaPresentationObject InternalPresentationObject { get { return internalPO; } }

        public override void Init()
        {
            // Every parent object of the control is checked; if any is already an included view,
            // this object would sit inside another embedded view, so Init throws before changing
            // any state.
            PresentationObjectArray parentObjects = new PresentationObjectArray(); // prevent recursive embedding of cockpit report
            control.GetParentObjects(parentObjects);
            for (int i = 0; i < parentObjects.Count; i++)
            {
                if (parentObjects[i].IsIncludedView)
                {
                    throw new PrideRenException(Tr.Translate("Recursive use of cockpit reports is not allowed."));
                }
            }
            // do not show a toolbar
            objDef.HasCaptionBar = false;
            // These flags are set before the null and empty checks below, so even an unresolved
            // source leaves this object without preview and toolbar.
            HasPreview = false;
            HasToolBar = false;
            if (view == null || control == null)
                return;
            // Because of Trim, a Source of only whitespace counts as empty and Init stops without
            // embedding anything.
            string source = control.Source.Trim();
            if (string.IsNullOrEmpty(source))
                return;
            AlfaView referencedView = null;
            AppBookMark bookMark = null;
            // check for bookmark
            if (AlfaPresentationSplashScreenBuilder.IsBookmarkSource(ms, source))
            {
                AlfaReference modelSourceRef = new AlfaReference(source);
                // If no bookmark is read, referencedView stays null and Init ends without
                // embedding.
                bookMark = AppBookMarkManager.ReadBookmark(ms, modelSourceRef, null);
                if (bookMark != null)
                    referencedView = GetViewFromBookmark(bookMark);
            }
            else
            {
                AlfaViewDef referencedViewDef = null;
                // ParseViewLink takes source by ref, so after this call source holds the name
                // passed to the managers below, not the original link text.
                AlfaViewType referencedViewType = AlfaObjectDef.ParseViewLink(ref source);
                switch (referencedViewType)
                {
                    case AlfaViewType.GraphicView:
                        referencedViewDef = ms.ViewManager.GetGraphicViewDef(source);
                        break;
                    case AlfaViewType.Widget:
                        AlfaWidget widget = ms.ViewManager.GetWidgetDef(source);
                        if (widget != null)
                            referencedViewDef = widget.ViewDef;
                        break;
                    case AlfaViewType.Report:
                        AlfaReport report = ms.ReportManager.GetReport(source);
                        // A report that is missing, not Active or marked ExecuteOffline is not
                        // embedded; in browser web-app mode the control is switched to embedded
                        // HTML showing the report error, and in every case referencedViewDef stays
                        // null so Init returns below.
                        if (report == null || report.State != AlfaReport.States.Active || report.ExecuteOffline)
                        {
                            // report not completed
                            if (Application?.WebAppMode == AlfaWebAppMode.Browser)
                            {
                                control.Type = "Html";
                                control.SubType = "EmbeddedHtml";
                                control.Data = AlfaReport.GetReportErrorHtml(report, source);
                            }
                        }
                        else
                        {
                            referencedViewDef = report.CreateTmpView(ms);
                        }
                        break;
                    case AlfaViewType.DataWorkbench:
                        AlfaCore.DataWorkbench.DataWorkbenchDef dw = ms.DataWorkbenchManager.GetDataWorkbench(source);
                        referencedViewDef = new DataWorkbench.AlfaDataWorkbench(ms, dw).CreateViewDef();
                        break;
                    // InfoView, EditView and any other view type leave referencedViewDef null, so
                    // Init returns without embedding.
                    case AlfaViewType.InfoView:
                        break;
                    case AlfaViewType.EditView:
                        break;
                }
                if (referencedViewDef == null)
                    return;
                // The runtime id joins this object's id and the definition's RunTimeIdStr, e.g.
                // "po1" and "42" give "po1_42".
                referencedView = new AlfaView(ms, referencedViewDef, id + "_" + referencedViewDef.RunTimeIdStr);
                // Avoid reference storage of the view for two reasons:
                // 1) Recursive storing of all inlude references is not supported
                // 2) The embedding control derives from the stored reference
                referencedView.IsIncludedView = true;
                // The base reference is chosen in this order: the host view's base reference
                // (possibly replaced by a query result), else the GPTopic arguments, else the
                // control's CustomAttribute.
                if (!this.view.BaseReference.IsEmpty)
                {
                    //nested reports dashboard.
                    AlfaReference baseReference = this.view.BaseReference;
                    if (control != null && control.ControlDef != null && !string.IsNullOrWhiteSpace(control.ControlDef.BaseObjectQuery))
                    {
                        // The query runs against the host base reference and ContextReference, and
                        // only its first row is used; an empty result keeps the host reference and
                        // leaves LocalBaseReference unchanged.
                        AlfaDataSet alfaDataSet = new GeneralQueryExecutor(view.ModelSource).ExecuteQuery(control.ControlDef.BaseObjectQuery, "", baseReference, ContextReference, null);
                        if (alfaDataSet.Count > 0)
                        {
                            baseReference = alfaDataSet[0].Reference;
                            control.LocalBaseReference = baseReference;
                        }
                    }

                    referencedView.SetBaseReference(baseReference);
                }
                else if (control != null && control.ControlDef != null && control.ControlDef.TagObject != null && control.ControlDef.TagObject is GPTopic)
                {
                    //GP fix
                    try
                    {
                        // Arguments are split on '&' and each non-empty parsed reference is
                        // applied, so the last one wins; with "a&b" both valid, b becomes the base
                        // reference.
                        AlfaStrArray args = new AlfaStrArray((control.ControlDef.TagObject as GPTopic).Arguments, '&');
                        for (int i = 0; i < args.Count; i++)
                        {
                            AlfaReference argReference = AlfaViewDef.GetRefFromContextArgs(args[i]);
                            if (!argReference.IsEmpty)
                            {
                                referencedView.SetBaseReference(argReference);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception while reading the arguments is only logged, and the view
                        // keeps whatever base reference was set before it.
                        LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
                    }
                }
                else if(!String.IsNullOrEmpty(control?.CustomAttribute))
                {
                    AlfaReference argReference = AlfaViewDef.GetRefFromContextArgs(control.CustomAttribute);
                    if(!argReference.IsEmpty)
                    {
                        referencedView.SetBaseReference(argReference);
                    }
                }
            }
            if (referencedView != null)
            {
                // A bookmarked view was already initialized once in GetViewFromBookmark and is
                // initialized again below after receiving the host's state.
                referencedView.LocalViewScheme = view.LocalViewScheme;
                referencedView.Globals = view.Globals;
                // value hash state
                referencedView.ExternalValueHash = view.ContextValueHash;
                // viewism hash state
                referencedView.ChartViewsSupport = view.ChartViewsSupport;
                // Only views owned by a report or of type GraphicView are registered for usage;
                // other view types get no PresUsageInfo.
                AlfaReport report = referencedView.ViewDef.OwnerTag as AlfaReport;
                if (report != null)
                    referencedView.PresUsageInfo = ms.PresUsageManager.RegisterReport(report, referencedView.BaseReference);
                else if (referencedView.ViewType == AlfaViewType.GraphicView)
                    referencedView.PresUsageInfo = ms.PresUsageManager.RegisterView(referencedView.ViewDef, referencedView.BaseReference, false);
                //set parent view
                referencedView.HostingView = view;
                referencedView.Init();
                // The host's context hash is visible to the referenced view only during its Init
                // and is cleared right after.
                referencedView.ExternalValueHash = null;
                if (referencedView.ErrorState.IsError)
                {
                    // On an error the referenced view is disposed and internalPO stays null, so
                    // nothing is embedded.
                    referencedView.Dispose();
                    return;
                }
                internalPO = referencedView.GetFirstPresentationObject();
                if (internalPO == null)
                {
                    referencedView.Dispose();
                    return;
                }
                internalPO.IsRescaned = true;
                referencedView.GetFilterSummaryForCockpitEmbeddedView(internalPO.CockpitEmbeddedViewFilterSummary);
                // The embedded control takes the host's masters and caption frame, while the host
                // control takes the embedded type and subtype so it renders as that kind of
                // object.
                AlfaControl presentationObjectControl = internalPO.Control;
                presentationObjectControl.IsIncludedView = true;
                presentationObjectControl.Masters.Set(control.Masters);
                presentationObjectControl.HasCaptionFrame = control.HasCaptionFrame;
                control.IsIncludedView = true;
                control.Type = presentationObjectControl.Type;
                control.SubType = presentationObjectControl.SubType;
                internalPO.IsIncludedView = true;
                internalPO.HasToolBar = false;
                // The caption bar survives only when it was already on and the embedded object has
                // an error or a caption-bar exception, so errors stay visible.
                internalPO.ObjectDef.HasCaptionBar = internalPO.ObjectDef.HasCaptionBar && (internalPO.ErrorState.IsError || internalPO.CaptionBarException != null);
                internalPO.HasPreview = false;
                // CreatorView and CreatorControl keep the view and control that built the object,
                // while View and Control now point at the host, placing it in the host's layout.
                internalPO.CreatorView = referencedView;
                internalPO.CreatorControl = presentationObjectControl;
                internalPO.View = view;
                internalPO.Control = control;
                // Zoom and inline navigation come from the host control's definition, not from the
                // embedded one.
                internalPO.SetZoomFactor(control.ControlDef.ZoomFactor);
                internalPO.InlineNavigation = control.ControlDef.InlineNavigation;
            }
        }

        /// <summary>
        /// Builds and initializes a view from a bookmark, returning null when the bookmark's report
        /// or graphic view cannot be found or its type is neither Report nor GraphicView.
        /// </summary>
        private AlfaView GetViewFromBookmark(AppBookMark bm)
        {
            AlfaView result = null;
            if (bm.ViewScheme != "")
            {
                // The view scheme set here is not reset in the finally block below.
                ms.Solution.SetCurrentViewScheme(bm.ViewScheme);
            }
            // CacheInstancesTmp and CurrentBookMark are set only while the view is built; the
            // finally block resets them to false and null and ReadContext to its earlier value,
            // even when creation throws.
            ms.CacheInstancesTmp = true;
            ms.Solution.CurrentBookMark = bm;
            bool prev = ms.Solution.ReadContext;
            AlfaInstArray instances = new AlfaInstArray();
            try
            {
                AlfaPresentationApp.CreateBookMarkContextInstances(ms, bm, instances);
                // ReadContext is switched off only after the bookmark's context instances have
                // been created.
                ms.Solution.ReadContext = false;
                AlfaReference baseRef = new AlfaReference(bm.BaseReference);
                string src = "";
                switch (bm.BookmarkType)
                {
                    case BookmarkType.Report:
                        AlfaReport report = ms.ReportManager.GetReport(bm.ReportReference);
                        if (report != null)
                        {
                            AlfaPresentationApp.SetUserMandatesForBookMark(ms, baseRef);
                            // The source string has the form "Report:" plus the report reference,
                            // or "GraphicView:" plus the view name, and is handed to
                            // CreateFromString below.
                            src = "Report:" + bm.ReportReference;
                            result = new AlfaView(ms, id + "_report");
                        }
                        break;
                    case BookmarkType.GraphicView:
                        AlfaViewDef viewDef = AlfaPresentationApp.GetGraphicViewDefForNavigation(ms, bm.View);
                        if (viewDef != null)
                        {
                            AlfaPresentationApp.SetUserMandatesForBookMark(ms, baseRef);
                            src = "GraphicView:" + viewDef.Name;
                            result = new AlfaView(ms, id + "_view");
                        }
                        break;
                }
                if (result != null)
                {
                    // The base reference and context args are set before CreateFromString and Init
                    // so the view is built against them.
                    result.SetBaseReference(baseRef);
                    result.ContextArgs = bm.ContextArgs;
                    result.CreateFromString(src);
                    result.Init();
                }
            }
            finally
            {
                ms.CacheInstancesTmp = false;
                ms.Solution.CurrentBookMark = null;
                ms.Solution.ReadContext = prev;
                instances.Clear();
            }
            return result;
        }

        /// <summary>
        /// Adds nothing beyond the base implementation; the embedded view's settings are not saved
        /// separately here.
        /// </summary>
        public override void SaveRunTimeSettings()
        {
            base.SaveRunTimeSettings();
        }
    }
}
