/*
 * Handles a group of presentation events for the web presentation manager: Gantt calendar changes,
 * data-set cell navigation, data-quality refresh in a data workbench, ADIF log downloads and ADIF
 * button operations, app-link and main-menu navigation, and main toolbar clicks. Most methods
 * rewrite the incoming PresentationEvent's type, action info, arguments or response parts, then
 * either return it or feed it back into HandleEvent or HandleEventInternal. The shared state is
 * the handler stack: curHandler runs events, PrepareFileDownload pushes the current handler and
 * installs a download handler, and ExecuteCurrentHandler pops back to the outer handler when an
 * event stops. PendingEvent carries follow-up work; when it is set after the current handler has
 * run, the client is told to call back for it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using AlfaCore.UserNotifications;
using PrideRen.DataWorkbench;
using PrideRen.Infrastructure;
using PrideRen.Model;
using PrideRen.NextGen;
using PrideRen.PresentationEventHandlers;
using PrideRen.SubViews;
using MibeNor.Model.Common;
using MibeNor.Model.Response;
using MibeNor.ResourceProviders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace PrideRen
{
    /// <summary>
    /// Torlafen presentation session.
    /// Driving portion of the Web/MVVM presentation model.
    /// </summary>
    /// <remarks>
    /// Coordinates page rendering and event handling.
    /// </remarks>
    public partial class AlfaPresentationManager
    {
        /// <summary>
        /// Load page dynamically when a method was called.
        /// </summary>
        private void GanttCalendarChanged(PresentationEvent e)
        {
            // Only a Gantt diagram sender is handled; any other sender makes the method do
            // nothing.
            var ganttPO = e.Sender as AlfaPresentationGanttDiagram;
            if (ganttPO != null)
            {
                try
                {
                    // The calendar unit is read from the event payload under "calendarunit"; an
                    // empty value skips the update.
                    var calendarunit = (string)e.EventPayload["calendarunit"];
                    if (!String.IsNullOrEmpty(calendarunit))
                    {
                        var path = AppDomain.CurrentDomain.BaseDirectory;
                        // The report logic is reached by reflection through the assembly
                        // registered as "FenmeTo" in the model's assembly manager, so there is no
                        // compile-time reference to it; when that assembly is not found, nothing
                        // happens.
                        var assembly = ModelSource.AssemblyManager.GetAssembly("FenmeTo");
                        if (assembly != null)
                        {
                            var type = assembly.GetType("FenmeTo.CustomGanttReport_DesignerWeb");
                            var methodInfo = type.GetMethod("UpdateReportCalendarStep");
                            var parameters = methodInfo.GetParameters();

                            if (type != null && !methodInfo.IsStatic)
                            {
                                // A new instance is created for each calendar change with the
                                // parameterless constructor, and the method is invoked with the
                                // diagram and the unit in that order, which must match the
                                // parameter list of UpdateReportCalendarStep.
                                var driver = Activator.CreateInstance(type);


                                // Подготовка параметров
                                var parametersArray = new object[] { ganttPO, calendarunit };

                                methodInfo.Invoke(driver, parametersArray);
                            }
                        }

                    }
                }
                catch (Exception e1)
                {
                    // Any failure, whether in the reflection lookup or inside the invoked method,
                    // is only logged, so the calendar event never fails towards the client.
                    LogHelper.WriteDebug(LogSubjects.Error, e1.Message, e1, false);
                }
            }
        }

        /// <summary>
        /// Executes an event that is either row navigation or, if not, submits to a current handler.
        /// </summary>
        private void ExecuteDsCellNavigation(PresentationEvent e)
        {
            var po = e.Sender;

            // Row navigation is handled only by HandleClickNavigationActionEvent; every other
            // event goes to the current handler.
            if (AlfaPresentationDataSet.IsRowNavigationEvent(e))
            {
                this.HandleClickNavigationActionEvent(e);

                // Don't emit HandleClickNavigationActionEvent and ExecuteCurrentHandler(e) where both will execute the handler
                return;
            }
            this.ExecuteCurrentHandler(e);
        }

        /// <summary>
        /// Performs the data quality refresh processing chain.
        /// </summary>
        /// <returns>True, if the processing has been successful, false, in which case the regular processing continues.</returns>
        private bool HandleDataWorkbenchDataQualityRefresh(AlfaPresentationDataSet pods, PresentationEvent e)
        {
            // Any exception in the rescan or in building the model is swallowed and the method
            // returns false, so the caller continues with its normal processing.
            try
            {
                if (pods.View != null && pods.View.IsDataWorkbench)
                {
                    var dw = pods.View.Tag as AlfaDataWorkbench;

                    // Applies only when the view is a data workbench whose Tag holds the
                    // AlfaDataWorkbench and whose current perspective is a data-quality
                    // definition; the business chart is rescanned before any model part is built
                    // from it.
                    if (dw != null && dw.CurrentPerspective is DataWorkbenchDataQualityDef)
                    {
                        // - rescan and update the pods
                        // - generate replacing model part
                        dw.RescanDataQualityBusinessChart(pods.View);

                        // A view whose hosting content-area item type is the default value gets
                        // the whole response replaced by a new view hosting model; a view hosted
                        // in a content area gets only that content item regenerated through
                        // UpdateContentItemModel.
                        if (pods.View.HostingContentAreaItemType == default)
                        {
                            // -- re-create new view from view hosting model factory

                            // clear all content items first
                            e.ResponseParts.Clear();

                            // Built from App.CurrentView for the MainContent location; since the
                            // response parts were just cleared, inserting at index 0 makes it the
                            // only and first part.
                            var viewHostingModelPart = this.GetModelFactory<ViewHostingModelFactory>().Create(this.App.CurrentView, ViewHostingLocation.MainContent);
                            // View Hosting Model Part has to be the first one
                            e.ResponseParts.Insert(0, viewHostingModelPart);
                        }
                        else
                        {
                            // - generate replacing model part
                            UpdateContentItemModel(e, pods.View.HostingContentAreaItemButton, pods.View.HostingContentArea.View, pods.View, null);
                        }

                        // True tells the caller that the event has been fully answered here.
                        return true;
                    }
                }
            }
            catch
            {
                // - carry on otherwise
            }

            return false;
        }

        /// <summary>
        /// Runs the handler for the current event 
        /// </summary>
        private void ExecuteCurrentHandler(PresentationEvent e)
        {
            // On an exception, all handler transactions are ended without committing, the event is
            // stopped, any follow-up button operation is cancelled and the event becomes an error
            // message for the client. The finally block still runs after the return in the catch,
            // so a failed event also goes through the handler unwinding below, but it returns
            // before the pending-event check at the end.
            try { 
             curHandler.HandleEvent(e);
            }
            catch (Exception ex)
            {
                curHandler.EndAllHandlerTransactions(false);

                e.Stop = true;
                if (e.ActionInfo != null)
                    e.ActionInfo.NextOperation = ButtonOperation.None;
                e.Message = ex.Message;
                e.Type = PresentationEventType.ExceptionMessage_Show;
                e.EventMessage = new EventMessage(e.Message, MessageType.Error);
                return;
            }
            finally
            {
                //Update the current handler, if this handler cannot continue
                if (e.Stop)
                {
                    // A stopped event first gets its pending event created; then, if an outer
                    // handler exists, the current one restores the context it saved, is disposed
                    // and is replaced by the one popped from the stack. For example, after
                    // PrepareFileDownload pushed handler A and made the download handler current,
                    // the stopped download event brings A back.
                    CreatePendingEvent(e);

                    if (handlerStack.Count > 0)
                    {
                        RestoreHandlerContext(curHandler);  //Restore the context secured by the handler

                        curHandler.Dispose();   //Release any resources
                        curHandler = (AlfaPresentationHandler)handlerStack.Pop();

                        if (curHandler.CurrentEvent != null)
                        {
                            // The module file extension on the resumed handler's current event is
                            // cleared.
                            curHandler.CurrentEvent.ModuleFileExt = string.Empty;
                        }
                    }

                    //Check if the workflow is finished
                    if (PendingEvent == null && workflowHandler.IsActive && workflowHandler.Activator == curHandler)
                    {
                        // A workflow is closed only when no pending event remains and the handler
                        // that started it is the one now current; a chained workflow then falls
                        // back to its previous workflow handler, undoing the chaining done for
                        // "New" in HandleMainAppToolbarClick.
                        workflowHandler.CloseWorkflowEvent(this, e);

                        if (workflowHandler.PreviousHandler != null)
                        {
                            workflowHandler = workflowHandler.PreviousHandler;
                        }
                    }

                    // Like the DW base view RescanObjects is never done after a PV change on server side, therefore if the new state is stopped, 
                    // we need to to it after the view has changed
                    if (AlfaDataWorkbench.IsSwitchPerspectiveEvent(e))
                    {
                        // NeedRescan is set before RescanObjects so that the rescan is actually
                        // carried out for a perspective switch.
                        e.NeedRescan = true;
                    }

                    this.RescanObjects(e);
                    
                    if (AlfaDataWorkbench.IsSwitchPerspectiveEvent(e))
                    {
                        // After the rescan, a perspective switch also gets a presentation model
                        // rebuilt for the current view.
                        CreatePresModelForRescan(e, App.CurrentView);
                    }
                }
            }

            // Checked after the finally block, so a pending event created during the unwinding
            // above is reported to the client in the same response.
            if (PendingEvent != null)
            {
                //If current handler could not be continued, then transfer the pending event back to client
                //to call back to server for the new context
                e.ResponseParts.Add(new ExecutePendingEventResponsePart());
            }
        }

        /// <summary>
        /// Handles the download/save of the ADIF log.
        /// </summary>
        
        protected virtual void ShowADIFLog(PresentationEvent ev)
        {
            // When the sender is a presentation object, it preprocesses the event before
            // ev.Message is read below as the log text.
            AlfaPresentationObject po = ev.Sender as AlfaPresentationObject;
            if (po != null)
            {
                po.PreprocessEvent(ev);
            }

            // The log text written to the file is ev.Message; an empty text produces an
            // informational "no log" message instead of a download.
            var aText = ev.Message;
            // The event-bus class is looked up so that event-bus references can be told apart from
            // ADIF session references when naming the file.
            var alfaEvcls = this.ModelSource.FindClassByName("ALFA_EVENT_BUS");
            if (!string.IsNullOrEmpty(aText))
            {
                string fileId;
                var fileName = "ADIF_LOG.txt";
                try{
                    AlfaReference selectedRef = null;
                    // The reference that names the file is the first selected entry of the first
                    // presentation object in the sender's activator view; a missing link anywhere
                    // in that chain leaves it null and the default file name is kept.
                    if (ev?.Sender?.Activator != null){
                        AlfaView view = ev.Sender.Activator as AlfaView;
                        if (view != null){
                            AlfaPresentationObject pso = view.GetFirstPresentationObject();
                            if(pso!=null){
                                var sel = pso.GetSelection();
                                if (sel != null && sel.Count > 0){
                                    selectedRef = sel[0];
                                }
                            }
                        }
                    }
                    if (!AlfaReference.IsNullOrEmpty(selectedRef)){
                        // Event-bus references are named from the event's NAME and the reference
                        // string, other references from the session's SCHEME_NAME and SESSION_ID,
                        // with colons turned into underscores. For example, NAME "Import:Orders"
                        // and reference string R give "Import_Orders_R.txt"; when the query
                        // returns no row the name stays "ALFA_EVENT_BUS.txt".
                        if (selectedRef.ClassId == alfaEvcls.Id){
                            fileName = "ALFA_EVENT_BUS.txt";
                            // Single quotes in the reference string are doubled so the text stays
                            // inside the SQL string literal.
                            AlfaNativeSql alfaEventSql = new AlfaNativeSql(@"SELECT NAME, OCCURRENCE_TIME FROM ALFA_EVENT_BUS WHERE REFSTR = '" + selectedRef.ToString().Replace("'", "''") + "'" );
                            AlfaDataSet alfaEventDataSet = this.ModelSource.GetDataSetSql(alfaEventSql);
                            if (alfaEventDataSet != null && alfaEventDataSet.Count > 0)
                            {
                                var pName = alfaEventDataSet.GetString(0, "NAME");
                                var pId = selectedRef.ToString();
                                var pDate = alfaEventDataSet.GetDate(0, "OCCURRENCE_TIME");
                                fileName = pName.Replace(":", "_") + "_" + pId + ".txt";
                            }
                        }
                        else { 
                            // Same lookup for ADIF sessions; with no matching row the name stays
                            // "ADIF_LOG.txt".
                            AlfaNativeSql asSql = new AlfaNativeSql(@"SELECT SESSION_ID, SCHEME_NAME, START_TIME FROM ALFA_ADIF_SESSION WHERE REFSTR = '" + selectedRef.ToString().Replace("'", "''") + "'");
                            AlfaDataSet asDs = this.ModelSource.GetDataSetSql(asSql);
                            if(asDs!=null && asDs.Count > 0)
                            {
                                var pName = asDs.GetString(0, "SCHEME_NAME");
                                var pId = asDs.GetString(0, "SESSION_ID");
                                var pDate = asDs.GetDate(0, "START_TIME");
                                fileName = pName.Replace(":", "_") + "_" + pId + ".txt";
                            }
                        }
                    } else
                    {
                        LogHelper.WriteDebug(LogSubjects.Error, "ShowADIFLog - The reference to read the ADIF log from has not been found.");
                    }
                }catch(Exception e)
                {
                    // Errors while choosing the file name are only logged; the log is still
                    // written under whatever name had been set by then.
                    LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
                }

                // The file is created in the upload/download storage, and .Result blocks until the
                // asynchronous creation returns the file id used as token and path.
                var fileStorage = BriritorServicesProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();
                fileId = fileStorage.CreateFileStorage(fileName).Result;

                // Both the writer and the stream are disposed by the using blocks, which flushes
                // the text before the download is prepared.
                using (Stream stream = fileStorage.CreateWriteStream(fileId))
                using (TextWriter tw = new StreamWriter(stream))
                {
                    tw.WriteLine(aText);
                }

                // The file token is registered with the presentation object when there is one,
                // otherwise with the session's upload/download storage tokens.
                if (po != null)
                {
                    po.TempFileTokens.Add(fileId);
                }
                else
                {
                    ms.UploadDownloadStorageTokens.Add(fileId);
                }

                var message = Tr.Translate("Log file is ready for download.");
                // PrepareFileDownload makes a download handler current and restarts this event for
                // it, so the file is delivered by that handler.
                PrepareFileDownload(ev, fileId, fileName, message);
            }
            else
            {
                var message = Tr.Translate("No log file is available.");
                // Without log text the event is stopped with NeedRescan false, so only the info
                // message reaches the client and the view is not rescanned.
                ev.Type = PresentationEventType.Message_Show;
                ev.SubType = ButtonOperation.Message;
                ev.Message = message;
                ev.EventMessage = new EventMessage(message, MessageType.Info);
                ev.NeedRescan = false;
                ev.Stop = true;
            }
        }

        /// <summary>
        /// Prepares the file download.
        /// </summary>
        internal void PrepareFileDownload(PresentationEvent e, string aPath, string aFinalName, string aPrompt)
        {
            // Resetting the type to Start and clearing Stop lets the new handler begin on this
            // same event; the previous handler is pushed so ExecuteCurrentHandler can restore it
            // when the download event stops. ShowADIFLog passes the storage file id as aPath.
            e.Type = PresentationEventType.Start;
            e.Stop = false;
            AlfaPresentationHandlerFileDownload h = new AlfaPresentationHandlerFileDownload(this, null, aPath, aFinalName, aPrompt);
            handlerStack.Push(curHandler);
            curHandler = h;
        }

        /// <summary>
        /// Handles an ADIF button executing an operation (probably on an ADIF File).
        /// </summary>
        /// <param name="ev"></param>
        /// <returns></returns>
        protected PresentationEvent HandleADIFOperation(PresentationEvent ev)
        {
            AlfaPresentationObject po = ev.Sender as AlfaPresentationObject;
            // A sender that is not a presentation object makes the method return null.
            if (po == null) return null;

            po.PreprocessEvent(ev);

            AlfaButton btn = ev.ActionInfo.Button;
            // For a button without Tag, only a Message_Show event, which PreprocessEvent may have
            // produced, is passed back; everything else returns null.
            if (btn.Tag == null)
            {
                if (ev.Type == PresentationEventType.Message_Show)
                {
                    return ev;
                }
                return null;
            }

            if (btn.Tag != null)
            {
                bool handled = false;

                // Tag must hold an ADIF_Button, while Tag1 may hold either a data capture info or
                // a control; each cast gives null for the other kind.
                ADIF_Button ab = btn.Tag as ADIF_Button;
                AlfaDataCaptureInfo dci = btn.Tag1 as AlfaDataCaptureInfo;
                AlfaControl ctrl = btn.Tag1 as AlfaControl;

                // For "Export", the original button's Tag is cleared on the presentation object
                // and a new download event is built with ab.File as the result file, carrying dci
                // or, when there is none, the ADIF button in Tag1.
                if (ab.Type.Equals("Export"))
                {
                    // This is obsolete, because "Export" ADIF_Buttons are not used anymore.

                    if (!string.IsNullOrEmpty(btn.Id))
                        po.FindButtonById(btn.Id).Tag = null;

                    btn = new AlfaButton();
                    btn.Type = AlfaButtonType.Action;
                    btn.Operation = ButtonOperation.ADIF_Operation;
                    btn.Tag1 = dci;

                    if (dci == null)
                        btn.Tag1 = ab;

                    ev = new PresentationEvent(po, PresentationEventType.Download_File);
                    ev.ActionInfo = new AlfaActionInfo(btn);
                    ev.ActionInfo.ResultFile = ab.File;
                    ev.NeedRescan = false;
                    handled = true;
                }
                else if (ab.FileRequired)
                {
                    // When a file is required, a copy of the button is turned into an
                    // ADIF_Operation action and stored as PendingEvent together with the file
                    // filter built below; the current event is neutralised with type None, and
                    // handled stays false.
                    btn = new AlfaButton(btn);
                    btn.Type = AlfaButtonType.Action;
                    btn.Operation = ButtonOperation.ADIF_Operation;
                    btn.Tag1 = dci;

                    PendingEvent = new PresentationEvent(po, btn);
                    PendingEvent.SenderControl = ev.SenderControl;
                    ev.Type = PresentationEventType.None;

                    //FileExt = (Comma-separated)
                    //  FileSpec
                    //  '|!'FileSpec{,FilterDescription}
                    if (!string.IsNullOrEmpty(ab.File))
                    {
                        // Each comma-separated entry of ab.File is trimmed and split on "|": an
                        // entry with one part is used whole, one with two parts contributes its
                        // second part, and entries with more parts are skipped.
                        foreach (string fs in new AlfaStrArray(ab.File, ","))
                        {
                            string filter = fs.Trim();
                            var filterParts = new AlfaStrArray(filter, "|");

                            if (filterParts.Count <= 2)
                            {
                                if (filterParts.Count > 1)
                                {
                                    filter = filterParts[1];
                                }

                                // Filters are joined with commas, with no leading comma before the
                                // first.
                                if (!string.IsNullOrEmpty(PendingEvent.FileExt))
                                {
                                    PendingEvent.FileExt += ",";
                                }

                                PendingEvent.FileExt += filter;
                            }
                        }
                    }
                }
                else
                {
                    handled = true;

                    // Whether a message was being shown is saved before the type is reset, so it
                    // can be shown again after the previous submit has been replayed.
                    bool messageSwitch = !string.IsNullOrEmpty(ev.Message) && ev.Type == PresentationEventType.Message_Show;
                    ev.Type = PresentationEventType.None;

                    // When the preceding event was a submit from an AlfaControl, that submit is
                    // carried out now through HandleRegularButtonSubmit.
                    if (ev.PreviousEvent != null && ev.PreviousEvent.Type == PresentationEventType.Control_Submit && ev.PreviousEvent.SenderControl != null && ev.PreviousEvent.SenderControl is AlfaControl)
                    {
                        AlfaControl keyControl = ev.PreviousEvent.SenderControl as AlfaControl;

                        HandleRegularButtonSubmit(ev.PreviousEvent, keyControl);
                    }

                    // The message is shown again only if it was showing before and ev.Message is
                    // still non-empty afterwards.
                    if (messageSwitch && !string.IsNullOrEmpty(ev.Message))
                    {
                        ev.Type = PresentationEventType.Message_Show;
                        ev.SubType = ButtonOperation.Message;
                    }
                }

                // No rescan by default; only the "CntxAdifJobs" branch below turns it back on.
                ev.NeedRescan = false;

                // Runs only for handled operations (Export or a plain operation) whose button
                // carried a control in Tag1.
                if (handled && ctrl != null)
                {
                    try
                    {
                        AlfaView view = ctrl.View;

                        // In the "CntxAdifJobs" context view, the first presentation object is
                        // rescanned, the new references are selected, the first new reference
                        // becomes the action reference, and all of them are passed on as Refs and
                        // Arg.
                        if (view != null && view.ContextInstance != null && view.ContextInstance.Class != null &&
                            view.ContextInstance.Class.Name == "CntxAdifJobs")
                        {
                            AlfaPresentationObject cntxPO = view.GetFirstPresentationObject();

                            if (cntxPO != null)
                            {
                                cntxPO.RescanObject();
                                view.SetSelection(view.NewReferences);

                                if (cntxPO.NewReferences.Count > 0)
                                {
                                    ev.ActionInfo.Reference = cntxPO.NewReferences[0];
                                }

                                ev.Refs = view.NewReferences;
                                ev.Arg = ev.Refs;
                                ev.NeedRescan = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures while refreshing the context view are only logged; the event is
                        // still returned.
                        LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
                    }
                }
            }
            else
            {
                return null;
            }

            return ev;
        }

        /// <summary>
        /// Either navigation with context into the NextGen dashboard, or Application View Link (APPLINK) navigation within a Portal page.
        /// </summary>
        /// <param name="ev"></param>
        private void NavigateGPAppLink(PresentationEvent ev)
        {
            var urlm = ms.ServiceProvider.GetRequiredService<AlfaUrlManager>();

            // ev.Arg holds an encrypted app-link query, which the URL manager decrypts into the
            // relative link.
            var encryptedAppLinkQuery = (string)ev.Arg;
            var relLink = urlm.DecryptUrlDataString(encryptedAppLinkQuery);

            // The tab name in the "keys" payload decides the navigation target.
            var navTargetOption = ev.SetEventTab((string)ev.EventPayload["keys"]);

            // The relative link is encrypted again, and that value is what the navigate model
            // receives.
            encryptedAppLinkQuery = urlm.EncryptUrlDataString(relLink);

            var npm = NextGen.NavigateUrlModelFactory.Create(encryptedAppLinkQuery, navTargetOption, null, NavigateUrlModel.NavigationUrlNature.Normal);

            // The navigate model is added to the response parts for the client to carry out.
            ev.ResponseParts.Add(npm);
        }


        /// <summary>
        /// Handles a navigation link from the main menu.
        /// </summary>
        /// <param name="ev"></param>
        /// <returns></returns>
        private PresentationEvent HandleMainNavigationMenuLink(PresentationEvent ev)
        {
            string navLink = (string)ev.Arg;
            string eventTabName = (string)ev.EventPayload["keys"];

            
            var sspo = ModelSource.ServiceProvider.GetRequiredService<IOptions<SharedPresentationServiceOptions>>();
            // The payload attribute name comes from the shared presentation options; only an
            // explicit true clears the breadcrumb, while false or a missing value leaves it as it
            // is.
            bool? isNavigationFromMainMenu = ev.EventPayload[sspo.Value.AppLinkHandler_IsNavigationFromMainMenuEventAttributeName]?.ToObject<bool?>();

            if (isNavigationFromMainMenu == true)
            {
                App.Breadcrumb.Clear();
            }

            var navTargetOption = ev.SetEventTab(eventTabName);

            // An empty link is replaced by the default navigation event for the home page, which
            // keeps the caller's SubSession and supplies the link through its Arg; this new event,
            // not the original, is what the method returns.
            if (string.IsNullOrEmpty(navLink))
            {
                string subsession = ev.SubSession;

                ev = CreateDefaultNavigationEvent(); //Go to home page
                ev.SubSession = subsession;

                navLink = (string)ev.Arg;
            }

            // SameWindow is turned into Partial, both in the local option and on the event.
            if (navTargetOption == NavigationTargetOptions.SameWindow)
                navTargetOption = ev.NavigationTarget = NavigationTargetOptions.Partial;

            // please refer to ClientSideServices.js->PreprocessEvent and the associated switch statement (in the int / NextGen args case)
            // for more details
            if ((int)navTargetOption == (int)NavigationTargetOptions.Partial || navTargetOption == NavigationTargetOptions.PartialReplace)
            {
                // For partial targets, the event becomes an initial page rendering whose URL query
                // is the link, and TryFillingEventByParsingQueryToOperation fills the event from
                // that query.
                ev.Type = PresentationEventType.None; //Initial page rendering
                ev.UrlQuery = navLink;
                TryFillingEventByParsingQueryToOperation(ev);
            }

            return ev;
        }

        /// <summary>
        /// Handles a click on a button on the main toolbar.
        /// </summary>
        /// <param name="e"></param>
        private void HandleMainAppToolbarClick(PresentationEvent e)
        {
            // Buttons found on the main toolbar are dispatched by name; ids not found there fall
            // through to the ButtonId switch below.
            var btn = App.MainToolBar.FindButtonById(e.ButtonId);
            if (btn != null)
            {
                string s = btn.Name;
                // For a profile button the text after "SetProfile_" is the profile id, so
                // "SetProfile_42" gives "42"; the saved left-menu state is removed, the breadcrumb
                // cleared, test mode reset and the skin refreshed before the default navigation is
                // handled and its response parts are copied onto e.
                if (s.StartsWith("SetProfile_"))
                {
                    ms.POConfigurationManager.Remove(ms.User.Name, "LeftNavMenuDiv", "MainNavigationSectionClientSideState");

                    string actProfId = s.Substring("SetProfile_".Length);

                    App.Breadcrumb.Clear();
                    App.ChangeUserProfile(actProfId);
                    App.TestMode = AlfaViewTestMode.None;

                    //Skin is set only when manager is created, so it must be updated after user profile was changed.
                    UpgradeSkinVersion();

                    var x = CreateDefaultNavigationEvent();
                    HandleEvent(x);
                    e.ResponseParts.AddRange(x.ResponseParts);
                }
                else if (s.StartsWith("SelectLanguage_"))
                {
                    // The part after the first underscore is parsed as a culture identifier; when
                    // it is not a number, the culture stays unchanged but the user is still sent
                    // to the main page.
                    var ss = new AlfaStrArray(s, "_");
                    int langId;

                    if (int.TryParse(ss[1], out langId))
                    {
                        // The culture's name becomes the login locale, and both model and data
                        // cultures are switched to the same identifier before the login detail is
                        // updated and voice support is recreated.
                        var cultureInfo = new CultureInfo(langId);
                        ms.LoginInfo.Locale = cultureInfo.Name;

                        ms.SetMMCulture(langId);
                        ms.SetDataCulture(langId);

                        ms.UserManager.UpdateUserLoginDetail_LassAccess(ms.User);
                        ms.RecreateVoiceSupportManager();
                    }

                    var useDefaultView = CreateDefaultNavigationEvent(); //Go to main page...
                    HandleEvent(useDefaultView);
                    e.ResponseParts.AddRange(useDefaultView.ResponseParts);
                }
                else
                {
                    switch (s)
                    {
                        case "Logout":
                            {
                                ms.POConfigurationManager.Remove(ms.User.Name, "LeftNavMenuDiv", "MainNavigationSectionClientSideState");

                                // The saved left-menu state is removed before the logout model is
                                // created.
                                CreateLogoutModel(e);
                                break;
                            }
                        case "New":
                            {
                                // The class to create comes from the "data" payload; a class with
                                // a workflow in its settings starts that workflow, any other gets
                                // a Create button.
                                var className = e.EventPayload["data"]?.ToObject<string>();

                                var classSettings = ms.Solution.GetClassSettings(className);

                                e.Type = PresentationEventType.Action;
                                e.Sender = App.MastheadClient;

                                if (!string.IsNullOrWhiteSpace(classSettings.Workflow))
                                {
                                    e.SubType = ButtonOperation.OpenWorkflow;
                                    var wft = ms.WorkflowManager.GetWorkflowTemplate(classSettings.Workflow);
                                    var btnx = new AlfaButton()
                                    {
                                        Name = classSettings.Workflow,
                                        Operation = ButtonOperation.OpenWorkflow,
                                        Tag = new AlfaWorkflowInfo(wft, wft.CanStartForNewObject)
                                    };

                                    e.ActionInfo = new AlfaActionInfo(classSettings.Workflow, ButtonOperation.OpenWorkflow) { Button = btnx };

                                    // When a workflow is already active, a new workflow handler is
                                    // chained in front of it so that closing the new one in
                                    // ExecuteCurrentHandler returns to the old one; Activator
                                    // records the current handler that the close check compares
                                    // against.
                                    if (workflowHandler.IsActive)
                                    {
                                        var oldWorkflowHandler = new AlfaWorkflowHandler(this);
                                        oldWorkflowHandler.PreviousHandler = workflowHandler;
                                        workflowHandler = oldWorkflowHandler;
                                    }

                                    workflowHandler.CreateWorkflowEvent(e);
                                    workflowHandler.Activator = curHandler;
                                }
                                else
                                {
                                    e.SubType = ButtonOperation.Create;

                                    var btnx = new AlfaButton(ButtonOperation.Create);

                                    btnx.Name = btn.Name;
                                    btnx.Transaction = btn.Transaction;

                                    btnx.EditAfterCreate = btn.EditAfterCreate;

                                    btnx.ClassName = className;

                                    string clsRef = null;
                                    // ParseClassName yields the short class name used for the
                                    // class lookup; the reference part goes into clsRef.
                                    string shortClassName = AlfaClass.ParseClassName(className, ref clsRef);
                                    var clsx = ms.FindClassByName(shortClassName);
                                    // The class's own Create operation, when there is one, is
                                    // attached through Tag and Tag1, so creating an object uses
                                    // the class's settings for it.
                                    var cwo = clsx?.Operations?.Find(o => o.Type == ButtonOperation.Create);
                                    if (cwo != null)
                                    {
                                        btnx.Tag = cwo;
                                        btnx.Tag1 = clsx;
                                    }

                                    e.ActionInfo = new AlfaActionInfo(btnx);
                                    e.ActionInfo.ClassName = className;
                                }

                                // The rewritten event is run through HandleEvent as a normal
                                // action.
                                HandleEvent(e);

                                break;
                            }
                        case "UserSettings":
                            {
                                var cls = App.ModelSource.FindClassByName("ALFA_USER_SETTINGS");
                                e.Sender = App;
                                e.Type = PresentationEventType.Action;
                                e.SubType = ButtonOperation.UserSettings;
                                var btnx = new AlfaButton("ALFA_USER_SETTINGS");
                                btnx.Operation = ButtonOperation.UserSettings;

                                btnx.ApplyTo = "System";

                                btnx.Transaction = false;
                                e.ActionInfo = new AlfaActionInfo(btnx);
                                // A temporary ALFA_USER_SETTINGS instance serves as the action
                                // instance, and Transaction false keeps the action outside a
                                // transaction.
                                e.ActionInfo.Instance = App.ModelSource.CreateTmpInstance(cls);
                                HandleEvent(e);
                                break;
                            }
                        case "User":
                            {
                                // "User" uses the same settings class as "UserSettings" but a
                                // personal-info button and operation.
                                var cls = App.ModelSource.FindClassByName("ALFA_USER_SETTINGS");
                                e.Sender = App;
                                e.Type = PresentationEventType.Action;
                                e.SubType = ButtonOperation.UserPersonalInfo;
                                var btnx = new AlfaButton("ALFA_PERSONAL_INFO");
                                btnx.Operation = ButtonOperation.UserPersonalInfo;

                                btnx.ApplyTo = "System";

                                btnx.Transaction = false;
                                e.ActionInfo = new AlfaActionInfo(btnx);
                                e.ActionInfo.Instance = App.ModelSource.CreateTmpInstance(cls);
                                HandleEvent(e);
                                break;
                            }
                        case "MyContentItems":
                            {
                                e.Sender = App;
                                e.Type = PresentationEventType.Action;
                                e.SubType = ButtonOperation.Navigate;

                                var btnx = new AlfaButton("MyContentItems");
                                btnx.Operation = ButtonOperation.Navigate;
                                btnx.ApplyTo = "System";

                                // Navigates outside a transaction to the fixed graphic view of the
                                // user's content repository items.
                                btnx.View = "GraphicView:USER_ContentRepositoryItems";

                                btnx.Transaction = false;

                                e.ActionInfo = new AlfaActionInfo(btnx);

                                HandleEvent(e);
                                break;
                            }
                        case "Search":
                        case "SearchMore":
                            {
                                
                                var searchString = e.EventPayload["data"]?.ToObject<string>();

                                // The search string is put into a link to the button's navigate
                                // view, and the event is turned into an open-graphic-view
                                // navigation carrying the raw "data" payload as context arguments.
                                string navigateToViewLink = ApplicationLinkFactory.GetLink(App.ModelSource, AlfaViewType.GraphicView, btn.NavigateView, null, searchString);

                                var evNav = e;
                                evNav.Type = PresentationEventType.Navigate_OpenObjectView;
                                evNav.Arg = navigateToViewLink;
                                evNav.HtmlOperation = new AlfaHtmlOperation();
                                evNav.HtmlOperation.View = btn.NavigateView;
                                evNav.HtmlOperation.Type = PresentationEventType.Navigate_OpenGraphicView;
                                evNav.EventPayload = e.EventPayload;

                                var requestBody = e.EventPayload["data"]?.ToObject<string>();

                                evNav.HtmlOperation.ContextArgs = requestBody;

                                // The breadcrumb is cleared so the search results start a new
                                // trail.
                                this.App.Breadcrumb.Clear();

                                HandleEventInternal(evNav);
                                break;
                            }
                        case "SearchItem":
                            {
                                // The "data" payload is parsed into key/value pairs; a missing
                                // "key", an unknown instance or a class without a navigation view
                                // ends the method without changing the event.
                                Dictionary<string, string> requestFormData = CommonUtil.GetKeyValueFromJArray(e.EventPayload["data"]?.ToObject<string>());
                                if (!requestFormData.TryGetValue("key", out var itemRefStr))
                                {
                                    return;
                                }

                                AlfaReference itemRef = new AlfaReference(itemRefStr);
                                AlfaInstance item = ms.GetInstance(itemRef);
                                if (item == null)
                                {
                                    return;
                                }

                                PresentationEventType viewType = PresentationEventType.Navigate_OpenObjectView;
                                (AlfaViewType viewType, string view) ci = ms.Solution.GetClassNavigationView(item.ClassAndStereotypeName);
                                if (string.IsNullOrWhiteSpace(ci.view))
                                {
                                    return;
                                }
                                // Classes whose navigation view is a guided data view open as a guided data
                                // view; all others open as an object view.
                                if (ci.viewType == AlfaViewType.GuidedDataView)
                                {
                                    viewType = PresentationEventType.Navigate_OpenGuidedDataView;
                                }

                                // The link points to the class's navigation view for the found
                                // item, and the item reference string becomes the operation
                                // target.
                                string navigateToViewLink = ApplicationLinkFactory.GetLink(ms, ci.viewType, ci.view, itemRef);

                                e.Type = viewType;
                                e.Arg = navigateToViewLink;
                                e.HtmlOperation = new AlfaHtmlOperation();
                                e.HtmlOperation.Type = viewType;
                                e.HtmlOperation.View = ci.view;
                                e.HtmlOperation.Target = itemRefStr;

                                this.App.Breadcrumb.Clear();

                                HandleEventInternal(e);
                                break;
                            }
                    }
                }
            }
            else
            {
                // Ids not found on the main toolbar are matched directly by ButtonId; unmatched
                // ids leave the event unchanged.
                switch (e.ButtonId)
                {
                    case "About":
                        {
                            e.Type = PresentationEventType.AboutDialog_Show;
                            break;
                        }
                    case "Help":
                        {
                            var culture = CultureInfo.CurrentCulture;
                            string cultureName = culture.TwoLetterISOLanguageName;
                            // The help address is the help server, the two-letter language of the
                            // current culture and "index.html"; for server H and a German culture
                            // this gives "H/de/index.html".
                            string uri = ms.GetHelpServer() + "/" + cultureName + "/index.html";
                            NextGen.NavigateUrlModelFactory.Create(null, NavigationTargetOptions.NewTab, uri);

                            // ShowHelpContext fills the event for the help request.
                            ShowHelpContext(e);
                            break;
                        }
                    case "Suggestions":
                        {
                            var npm = NextGen.NavigateUrlModelFactory.Create(null, NavigationTargetOptions.NewTab, ms.GetSuggestionUrl());
                            e.ResponseParts.Add(npm);
                            break;
                        }
                    case "Support":
                        {
                            var npm = NextGen.NavigateUrlModelFactory.Create(null, NavigationTargetOptions.NewTab, ms.GetSupportUrl());
                            e.ResponseParts.Add(npm);
                            break;
                        }
                    case "CreateBookmark":
                        {
                            // The bookmark array built for the current context travels as a whole
                            // in ActionInfo.Tag for a Create on the bookmark class with its editor
                            // view; an empty array turns the event into a message instead.
                            AppBookMarkArray bookmarks = App.CreateBookmark();
                            if (bookmarks.Count > 0)
                            {
                                var bookmark = bookmarks[0];

                                e.Type = PresentationEventType.Action;
                                e.SubType = ButtonOperation.Create;
                                e.Sender = App.MastheadClient;

                                var btnx = new AlfaButton(ButtonOperation.Create);
                                btnx.Name = "createBookmark";
                                btnx.Transaction = true;
                                btnx.ApplyTo = "System";
                                btnx.View = AppBookMark.BookmarkClass_Editor;
                                btnx.EditAfterCreate = true;
                                btnx.ClassName = AppBookMark.BookmarkClass;

                                e.ActionInfo = new AlfaActionInfo(btnx);
                                e.ActionInfo.ClassName = AppBookMark.BookmarkClass;

                                e.ActionInfo.Tag = bookmarks;
                            }
                            else
                            {
                                e.Type = PresentationEventType.Message_Show;
                                e.Message = Tr.Translate("Any favorites couldn't be created for the current context.");
                            }

                            // HandleEvent runs in both cases, for the create action or for the
                            // message.
                            HandleEvent(e);
                            break;
                        }
                    case "ShowBookmarkView":
                        {
                            e.Type = PresentationEventType.NavigateAppLink;
                            e.SubType = ButtonOperation.Select;
                            e.Sender = App;

                            // The event becomes an app-link navigation to the bookmark
                            // administration graphic view and is handled internally.
                            e.Arg = AlfaHtmlOperation.CreateViewNavigationLink(ms, AlfaViewType.GraphicView, AppBookMark.BMK_Administration, null, "");
                            HandleEventInternal(e);
                            break;
                        }
                    case "MastHeadNotificationsButton":
                        {
                            // An existing notifications subview is refreshed in place; otherwise a
                            // new subview model part is built from the default parameters and
                            // added to the response.
                            var v = App.SubViews.FindExistingSubView<EventNotificationsBoxSubview>();
                            if (v != null)
                            {
                                var vmFactory = BriritorServicesProvider.GetRequiredService<IViewModelFactory>();

                                v.RefreshView(e, vmFactory);
                            }
                            else
                            {
                                var par = BriritorServicesProvider.GetRequiredService<ISubViewFactory<UserNotificationsParameters>>().Create(UserNotificationsParameters.Default);

                                // add new model part
                                var rsmp = BriritorServicesProvider.GetRequiredService<PrideRen.Model.SubViewModelFactory>().Create(par);
                                e.ResponseParts.Add(rsmp);
                            }

                            break;
                        }
                }
            }
        }
    }
}
