/*
 * Turns a navigation presentation event into its outcome: a confirmation prompt, a URL response
 * part, a bookmark rescan, a selector form, or a navigation link. HandleEvent calls
 * HandleEventInternal to do the routing and get a HandlingResult. If the result carries a link,
 * HandleEvent writes it to the event's UrlQuery and parses it into a follow-up pending event.
 * Confirmation prompts depend on call order: the Start event saves itself with SetModalEvent, and
 * the later Message_Close event restores those fields before going on.
 */
using System;
using Newtonsoft.Json.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using MibeNor.Model.Response;
using PrideRen.PresentationEventHandlers;
using PrideRen.NextGen;

namespace PrideRen.PresentationEventHandlers
{
    internal partial class NavigationEventHandler : AlfaPresentationHandler
    {
        /// <summary>
        /// Query is a navigation link built for the current view. CanContinueProcessing is true
        /// only on the paths that build such a link; all other paths return false with a null
        /// query.
        /// </summary>
        internal record HandlingResult(bool CanContinueProcessing, string? Query);
        public NavigationEventHandler(AlfaPresentationManager? aMngr) : base(aMngr, null)
        {
        }

        /// <summary>
        /// Outcomes: no usable query clears UrlQuery; a new tab or window leaves the event as it
        /// is; otherwise this event is neutralised and a pending event is chained from the parsed
        /// link.
        /// </summary>
        public override void HandleEvent(PresentationEvent e)
        {
            HandlingResult resultQuery = HandleEventInternal(e);
            if (!resultQuery.CanContinueProcessing || string.IsNullOrEmpty(resultQuery.Query))
            {
                e.UrlQuery = String.Empty;
                return;
            }

            // Of the results that carry a query, only the bookmark-creation link is returned
            // before HandleEventInternal resets the target to Partial. So this early return can
            // only skip that link.
            if (e.NavigationTarget == NavigationTargetOptions.NewTab
                || e.NavigationTarget == NavigationTargetOptions.NewWindow)
            {
                return;
            }

            // Type None stops this event from being handled again; the parsed operation moves the
            // work to the pending event.
            e.Type = PresentationEventType.None;
            e.UrlQuery = resultQuery.Query;

            AlfaHtmlOperation nextOp = new AlfaHtmlOperation();
            nextOp.Parse(e.UrlQuery, ModelSource);
            // A link that parses to no operation leaves no pending event, but UrlQuery stays set.
            if (nextOp.Type != PresentationEventType.None)
            {
                PresentationEvent nextEvent = new PresentationEvent(e.Sender, nextOp.Type);
                e.PendingEvent = nextEvent;
                nextEvent.PendingNavigation = true;
                nextEvent.HtmlOperation = nextOp;
                nextEvent.ActionInfo = e.ActionInfo;
                // The pending event takes its view name from the parsed link, not from the view
                // the action originally had.
                nextEvent.ActionInfo.View = nextOp.GetNameForObjectView();
            }
        }

        private HandlingResult HandleEventInternal(PresentationEvent e)
        {
            // Stop starts as true. Only the confirmation return below and
            // MakeNavigateReferenceEvent clear it.
            e.Stop = true;
            var app = manager.App;
            // This default result (false, null) is returned by most paths. It means the event was
            // fully handled here and no follow-up query exists.
            HandlingResult queryResult = new HandlingResult(false, null);
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    bool isGlobalSearch = false;
                    // For Start, Arg must hold a reference string; the cast throws on any other
                    // non-null type.
                    AlfaReference aRef = new AlfaReference((string)e.Arg);
                    if (IsGlobalSearchEvent(e))
                    {
                        //Is Report
                        if (AlfaReportBase.IsReportReference(ModelSource, aRef))
                        {
                            AlfaPresentationObject ao = DefaultPresentationObject.Create(ms, "");
                            CustomReportExecutor.SetupNavigateReportEvent(e, ao, "g_search", aRef, AlfaReference.Empty);
                        }
                        else if (AppBookMarkManager.IsBookmarkReference(ModelSource, aRef)) //bookmark
                        {
                            AlfaActionInfo actionInfo = new AlfaActionInfo(string.Empty, ButtonOperation.View);
                            actionInfo.Reference = aRef;
                            actionInfo.View = $"GraphicView:{"BMK_DGRM_Navigation"}";
                            e.Sender = app;
                            e.Arg = Model.ApplicationLinkFactory.CreateViewNavigationLink(ModelSource, actionInfo, string.Empty);
                            e.SubType = ButtonOperation.View;
                        }
                        else
                        {
                            // Only a global search hit that is neither a report nor a bookmark
                            // skips sender preprocessing. Report and bookmark hits still go
                            // through the sender.
                            isGlobalSearch = true;
                        }
                    }
                    if (!isGlobalSearch)
                    {
                        var sender = e.Sender;
                        // With no sender to preprocess the event, it is dropped as a no-op.
                        if (sender == null)
                        {
                            e.Type = PresentationEventType.None;
                            return queryResult;
                        }
                        sender.PreprocessEvent(e);
                        // A confirmation is shown only when no follow-up event is queued. The
                        // event becomes a Yes/No/Cancel question, and SetModalEvent keeps it so
                        // Message_Close can restore it.
                        if (e.ActionInfo.ShowConfirmation && manager.NextEvent == null)
                        {
                            e.Type = PresentationEventType.Message_Show;
                            e.EventMessage = new EventMessage(e.Message, MessageType.Question,
                                MessageBoxButtons.YesNoCancel, "");
                            e.EventMessage.ButtonNames = e.ActionInfo.Button.ButtonNames;
                            if (!string.IsNullOrEmpty(e.ActionInfo.Button.PopupCpation))
                            {
                                e.EventMessage.Caption = e.ActionInfo.Button.PopupCpation;
                            }
                            SetModalEvent(e);

                            // A Restore button also queues a restore event on the manager and
                            // keeps the event stopped.
                            if (e.ActionInfo.Button.Name == "Restore")
                            {
                                manager.CreateNextEventRestore(e);
                                e.Stop = true;
                            }
                        }
                    }
                    else
                    {
                        MakeNavigateReferenceEvent(e, aRef);
                    }

                    // This catches a confirmation still needed after either branch above. The ??=
                    // keeps a message built earlier, and Stop is cleared so the prompt is sent
                    // before returning.
                    if (e.ActionInfo.ShowConfirmation && manager.NextEvent == null)
                    {
                        SetModalEvent(e);
                        e.Type = PresentationEventType.Message_Show;
                        e.EventMessage ??= new EventMessage(e.Message, MessageType.Question, MessageBoxButtons.YesNoCancel, "");
                        e.Stop = false;
                        return queryResult;
                    }

                    break;
                case PresentationEventType.Message_Close:
                    // Arg holds the user's answer. e.Set overwrites the event with the saved modal
                    // event, so the answer is read first and written back afterwards.
                    var yesNo = (bool)e.Arg;
                    e.Set(modalEvent!, false);
                    e.Arg = yesNo;
                    e.Stop = true;
                    // A No answer ends the event. A Yes answer goes on with the restored action as
                    // if it had been confirmed.
                    if (!yesNo)
                    {
                        e.Type = PresentationEventType.None;
                        return queryResult;
                    }

                    break;
            }

            var actInfo = e.ActionInfo;
            // Reached by any other event type too. Nothing can be done without an operation.
            if (e.Type == PresentationEventType.None || actInfo.Operation == ButtonOperation.None)
            {
                e.Type = PresentationEventType.None;
                return queryResult;
            }
            switch (actInfo.Operation)
            {
                case ButtonOperation.NavigateToExternalUrl:
                    if(!string.IsNullOrEmpty(actInfo.View))
                    {
                        e.Arg = actInfo.View;
                        e.SubType = ButtonOperation.NavigateToExternalUrl;
                        // An explicit new tab or window target is kept; any other target is forced
                        // to a new tab.
                        if(e.NavigationTarget != NavigationTargetOptions.NewTab
                            && e.NavigationTarget != NavigationTargetOptions.NewWindow)
                        {
                            e.NavigationTarget = NavigationTargetOptions.NewTab;
                        }
                        var rmOpenUrl = NavigateUrlModelFactory.Create(null, e.NavigationTarget, actInfo.View, NavigateUrlModel.NavigationUrlNature.Normal);
                        e.ResponseParts.Add(rmOpenUrl);
                    }
                    // NavigateToExternalUrl ends here even with an empty View. OpenUrlWithCustomContext instead
                    // falls through to the general handling.
                    return queryResult;
                case ButtonOperation.OpenUrlWithCustomContext:
                    // With no View, this operation falls through to the general handling below
                    // instead of returning.
                    if (actInfo.View.HasContent())
                    {
                        e.Arg = actInfo.View;
                        e.SubType = ButtonOperation.NavigateToExternalUrl;
                        e.NavigationTarget = NavigationTargetOptions.NewTab;
                        e.Context = actInfo.Parameters;
                        var rmOpenUrlCustomCont = NavigateUrlModelFactory.Create(null, e.NavigationTarget, actInfo.View, NavigateUrlModel.NavigationUrlNature.Normal);
                        e.ResponseParts.Add(rmOpenUrlCustomCont);
                        return queryResult;
                    }
                    break;

                case ButtonOperation.CreateBookmark:
                    // The "keys" payload entry picks the tab. Globals are saved only when the
                    // sender is a data-workbench business view, so any other sender gets an empty
                    // state string in the report link.
                    if (actInfo.View.HasContent())
                    {
                        string keys = (string)e.EventPayload["keys"];
                        e.SetEventTab(keys);
                        string st = "";
                        if (e.Sender is AlfaPresentationBusinessGraphics fromBusinessView && fromBusinessView.View.IsDataWorkbench)
                        {
                            st = app.SaveGlobals(fromBusinessView.View);
                        }
                        string url = Model.ApplicationLinkFactory.CreateReportNavigationLink(ModelSource, e.ActionInfo, st);
                        e.Arg = url;
                        return new HandlingResult(true, url);
                    }
                    return queryResult;
                case ButtonOperation.OpenBookmark:
                    // This covers only the case where Operation and NextOperation are both
                    // OpenBookmark. The check after the switch covers the case where only one of
                    // them is.
                    if (actInfo.NextOperation == ButtonOperation.OpenBookmark)
                    {
                        e.ActionInfo.NextOperation = ButtonOperation.None;
                        e.SubType = ButtonOperation.OpenBookmark;
                        e.NeedRescan = true;
                        return queryResult;
                    }
                    break;
            }

            // An event already typed as an external URL opens Arg in a new tab, whatever the
            // requested target was.
            if (e.Type == PresentationEventType.Navigate_ExternalUrl)
            {
                e.SubType = ButtonOperation.NavigateToExternalUrl;
                e.NavigationTarget = NavigationTargetOptions.NewTab;
                var rmNavUrl = NavigateUrlModelFactory.Create(null, e.NavigationTarget, (string)e.Arg, NavigateUrlModel.NavigationUrlNature.Normal);
                e.ResponseParts.Add(rmNavUrl);
                return queryResult;
            }

            if (e.ActionInfo.Operation == ButtonOperation.OpenBookmark || e.ActionInfo.NextOperation == ButtonOperation.OpenBookmark)
            {
                e.ActionInfo.NextOperation = ButtonOperation.None;
                e.SubType = ButtonOperation.OpenBookmark;
                e.NeedRescan = true;
                return queryResult;
            }

            // Builds a view name such as "DataWorkbench:Sales" from the enum name and the button's
            // workbench name.
            if (e.ActionInfo.Operation == ButtonOperation.NavigateToDataWorkbench && e.ActionInfo.Button != null)
            {
                try
                {
                    e.SubType = ButtonOperation.View;
                    e.ActionInfo.View = AlfaViewType.DataWorkbench.ToString()
                        + ":" + e.ActionInfo.Button.DataWorkbenchName;
                }
                catch (Exception)
                {

                }
            }

            var navigationTargetOptions = NavigationTargetOptions.Partial;
            if (manager.InEditMode
                 || e.NavigationTarget == NavigationTargetOptions.NewTab
                 || e.NavigationTarget == NavigationTargetOptions.NewWindow
                 )
            {
                e.NavigationTarget = NavigationTargetOptions.NewTab;
            }

            // When a document is opened, a message already on the event is raised as an exception
            // instead of opening anything.
            if (manager.CheckOpenDocumentEvent(e))
            {
                if (e.EventMessage != null)
                {
                    throw new AlfaSolutionException(e.EventMessage.Message);
                }
                e.NavigationTarget = NavigationTargetOptions.NewTab;
                #region OpenDocument
                // For viewer types other than Url and File, the file is served through the user
                // session. For example, file "C:\tmp\a b.pdf" with title "Report" gives
                // "C%3A%5Ctmp%5Ca%20b.pdf/Report".
                if (e.ShowViewerType != ShowViewerType.Url && e.ShowViewerType != ShowViewerType.File)
                {
                    // Message
                    string file, title;
                    // Without ResultFileInfo, the plain result file path is used as both the file
                    // and the title.
                    if (e.ActionInfo.ResultFileInfo == null)
                    {
                        file = e.ActionInfo.ResultFile!;
                        title = file;
                    }
                    else
                    {
                        file = e.ActionInfo.ResultFileInfo.PhysicalFilePath!;
                        title = e.ActionInfo.ResultFileInfo.TargetName!;
                    }
                    string url = Uri.EscapeDataString(file) + "/" + Uri.EscapeDataString(title);
                    var rmMsg = NavigateUrlModelFactory.Create(null, e.NavigationTarget, url, NavigateUrlModel.NavigationUrlNature.UserSessionFile);
                    e.ResponseParts.Add(rmMsg);
                    return queryResult;
                }

                e.Arg = e.ActionInfo.ResultFile;

                if (e.ShowViewerType == ShowViewerType.File)
                {
                    string? entry = (string?)e.Arg;
                    entry = "file:///" + entry!.Replace('\\', '/');
                    e.Arg = entry;
                }
                var rmArg = NavigateUrlModelFactory.Create(null, e.NavigationTarget, (string?)e.Arg, NavigateUrlModel.NavigationUrlNature.Normal);
                e.ResponseParts.Add(rmArg);
                return queryResult;
                #endregion
            }

            // From here on the navigation is partial, inside the current page.
            e.NavigationTarget = navigationTargetOptions;
            #region View Interface

            if (e.EventPayload != null)
            {
                e.SetEventTab((string)e.EventPayload["keys"]);
            }

            // A non-empty data set means the user must first choose among several targets. The
            // selector form is shown, and the event ends without a link.
            if (!AlfaDataSet.IsNullOrEmpty(e.ActionInfo.DataSet))
            {
                CreateNavigationSelectorForm(e);
                e.Type = PresentationEventType.None;
                return queryResult;
            }

            // Reference must be non-null here; the null-forgiving operator means nothing guards
            // it.
            AlfaClass? targetClass = ModelSource.FindClassById(e.ActionInfo.Reference!.ClassId);
            // Navigating to a bookmark object builds a "Bookmark:<reference>" view link and
            // returns it for chaining.
            if (targetClass != null && targetClass.Name!.Equals(AppBookMark.BookmarkClass))
            {
                app.CheckBookmark(e.ActionInfo.Reference);
                e.ActionInfo.View = "Bookmark:" + e.ActionInfo.Reference?.ToString();
                string urlBk = Model.ApplicationLinkFactory.CreateViewNavigationLink(ModelSource, e.ActionInfo, null);
                e.Arg = urlBk;
                return new HandlingResult(true, (string?)e.Arg);
            }

            if (!string.IsNullOrEmpty(e.ActionInfo.View))
            {
                AlfaReference? aRef = e.ActionInfo.Reference;

                // A chatbot action with a chatbot sender swaps in that client's report base
                // reference.
                if (e.ActionInfo?.Operation == ButtonOperation.StartNavigateWithNewChatBotCategory
                    && e.Sender is PrideRen.ChatBot.ChatBotClient chatBotClient)
                {
                    aRef = PrideRen.ChatBot.ChatBotClient.GetReportBaseReference(e);
                }
                else if (targetClass != null && targetClass.Name!.Equals("ALFA_REPORT")
                        && app.CurrentView != null && !e.ActionInfo.View.StartsWith("ObjectView:"))
                {
                    AlfaReference curRef = app.CurrentView.BaseReference;
                    if (!aRef.Equals(curRef))
                    {
                        aRef = curRef;
                    }
                    else
                    {
                        aRef = AlfaReference.Empty;
                    }
                }
                // Global search keeps its own reference unless it names a report, in which case it
                // is cleared. Other events take the reference chosen above.
                if (IsGlobalSearchEvent(e))
                {
                    if (AlfaReportBase.IsReportReference(app.ModelSource, e.ActionInfo.Reference))
                    {
                        e.ActionInfo.Reference = AlfaReference.Empty;
                    }
                }
                else
                {
                    e.ActionInfo.Reference = aRef;
                }
                // An empty reference falls back to the current view's base reference. That is null
                // when no view is open.
                if (AlfaReference.IsNullOrEmpty(e.ActionInfo.Reference))
                {
                    e.ActionInfo.Reference = app.CurrentView?.BaseReference;
                }

                // The current globals are saved into the link, so the target view starts from the
                // same state.
                string saveGlob = app.SaveGlobals();
                String url = Model.ApplicationLinkFactory.CreateViewNavigationLink(ModelSource, e.ActionInfo, saveGlob);
                e.Arg = url;
                return new HandlingResult(true, (string?)e.Arg);
            }
            // With no view to open, the event is marked as a plain view operation and no link is
            // returned.
            e.SubType = ButtonOperation.View;
            return queryResult;
            #endregion
        }

        /// <summary>
        /// Used for global search hits that are neither reports nor bookmarks. It rewrites the
        /// event as navigation to the reference, sends it from the app, and clears Stop.
        /// </summary>
        private void MakeNavigateReferenceEvent(PresentationEvent ev, AlfaReference aRef)
        {
            PrideRen.Model.ApplicationLinkFactory.MakeNavigateToReferenceEvent(ev, aRef, ModelSource);
            ev.Sender = manager.App;
            ev.Stop = false;
        }

        /// <summary>
        /// True only when a payload exists and its "glob_srch" entry is a non-empty string.
        /// </summary>
        private bool IsGlobalSearchEvent(PresentationEvent ev)
        {
            return ev.EventPayload != null && !String.IsNullOrEmpty(ev.EventPayload.Value<string>("glob_srch"));
        }
    }
}
