/*
 * Handles the server side of view editing: closing edit forms, finishing in-place edit searches,
 * opening selector, editor and customize dialogs, reporting exceptions, offering a log as a
 * download and routing control submits. Most paths produce their result by queueing content
 * objects through AddContentObject, either a rendered control whose HTML goes into a client
 * element or a bare JavaScript snippet with an empty id. Control refreshes follow one order: get
 * the dependent controls from GetControlsForRescanOnSubmit, re-render each, then queue
 * AssignHandlers on the view's JS variable and a focus call, so handlers bind to the new markup.
 * PresentationManager supplies the shared state these methods read: the modal level, the pending
 * event and the current presentation object.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using TelbeVo;
using SolnoLor.Common;

namespace SolnoLor
{
    public partial class ApplicationContentProvider : ContentProvider
    {
        /// <summary>
        /// Decides how the client closes an edit form and returns null on every path. The checks
        /// run in order: one operation value exits early, an application sender reloads everything,
        /// a customize editor or any nested modal level rescans the sender and closes the JS form
        /// object, and only at modal level zero can the page be rebuilt.
        /// </summary>
        protected virtual PresentationEvent CloseEditForm(PresentationEvent ev)
        {
            // Queued before any branch is chosen, so the focus-restore script is part of every
            // outcome.
            AddRestoreLastFocusedScript();
            // Name of the client-side JS object for the form; every close script calls
            // Close('false') on it.
            var js_var_name = ev.XmlAttributes["js_var_name"];
            // For this operation value handling stops here, with only the focus-restore script
            // queued.
            if (ev.ActionInfo?.Operation == ButtonOperation.None + 7)
                return null;

            // When the application itself sent the event, a full reload takes the place of the
            // per-form close.
            if (ev.Sender is AlfaPresentationApp)
            {
                Reload();
                return null;
            }

            // Customize editors get the same rescan-and-close treatment as forms at a nested modal
            // level.
            if (AlfaPresentationHandlerCustomize.IsCustomizeEditor(ev))
            {
                RescanSender(ev);
                AddContentObject("", null, string.Format("{0}.Close('false');", js_var_name));
                return null;
            }

            // At level zero the page is regenerated only when no pending event exists, the
            // provider is not a diagram designer and the event is not in test mode; otherwise the
            // form object is just closed.
            if (PresentationManager.ModalLevel == 0)
            {
                // The pending event takes over this event's rescan flag, so the flag carries over
                // when that event is handled.
                if (PresentationManager.PendingEvent != null)
                    PresentationManager.PendingEvent.NeedRescan = ev.NeedRescan;

                if (this is IDiagramDesignProvider || PresentationManager.PendingEvent != null)
                    AddContentObject("", null, string.Format("{0}.Close('false');", js_var_name));
                else
                {
                    if (ev.TestMode != 0)
                        AddContentObject("", null, string.Format("{0}.Close('false');", js_var_name));
                    else
                    {
                        // The page HTML is built first; help, secondary views, feedback and help
                        // bot checks then run against it in this order.
                        CreatePageHtml();
                        AddAutomatedHelpToClent();
                        CheckForSecondaryViews();
                        CheckFeedbackForSameObject(true);
                        CheckHelpBot(true);
                    }
                    // Runs after both the test-mode close and the page rebuild, but not in the
                    // designer or pending-event branch.
                    FocusSender(ev);
                }
            }
            else
            {
                // At a nested modal level the sender is rescanned first and then the edit form's
                // JS object is closed.
                RescanSender(ev);
                AddContentObject("", null, string.Format("{0}.Close('false');", js_var_name));
            }

            return null;
        }

        /// <summary>
        /// Refreshes the controls touched by a finished edit search. On a negative result only
        /// automated help is sent. Otherwise the control named by ev.ButtonId is re-rendered
        /// together with the controls GetControlsForRescanOnSubmit returns, and then focus and
        /// AssignHandlers scripts are queued.
        /// </summary>
        protected void CompleteEditSearch(PresentationEvent ev)
        {
            if (!ev.IsResultPositive)
            {
                AddAutomatedHelpToClent();
                return;
            }

            // A wizard sender resolves to its current page view; any other sender type leaves
            // aView null and ends in the exception below.
            AlfaView aView = null;
            if (ev.Sender is AlfaView) aView = (AlfaView)ev.Sender;
            else if (ev.Sender is AlfaWizard) aView = ((AlfaWizard)ev.Sender).CurrentView;

            if (aView == null) {
                // The exception is logged before it is thrown, so the failure is recorded even if
                // a caller swallows it.
                AlfaException e = new AlfaException(Tr.Translate("CurrentObject is neither AlfaWizard nor AlfaView"));
                LogHelper.WriteDebug(LogSubjects.Exception, "aView object is null", e, false);
                throw e;
            }

            // ButtonId holds the id of the control that started the search; an unknown id ends the
            // method with nothing queued.
            AlfaControl aCtrl = aView.FindControlById(ev.ButtonId);

            if (aCtrl == null)
                return;

            // Selector-based presentations are refreshed by rescanning the sender instead of
            // rendering each control.
            if (aCtrl.PresentationObject is SelectorBasedObjectView)
            {
                RescanSender(ev);
                AddAutomatedHelpToClent();
                return;
            }

            AlfaControlArray aCtrlArray = aView.GetControlsForRescanOnSubmit(aCtrl);

            // The triggering control is added to the list so it is re-rendered together with its
            // dependents.
            aCtrlArray.Add(aCtrl);

            for (int i = 0; i < aCtrlArray.Count; i++)
            {
                var ctrl = aCtrlArray[i];


                GenericControl ajaxCtrl = null;
                // Only the triggering control, and only when it is bound to a data set, gets the
                // in-place edit search rendering built from the event; all other controls use the
                // generic builder.
                if (ctrl == aCtrl && ctrl.PresentationObject is AlfaPresentationDataSet dataSet)
                {
                    ajaxCtrl = DataSetControlBase.CreateInplaceEditSearchFromEvent((IContentProvider)this, ev, dataSet);
                }
                else
                {
                    // tabIndex is a local copy passed by ref, so whatever the builder does to it
                    // leaves the control's RunTimeTabIndex unchanged.
                    int tabIndex = ctrl.RunTimeTabIndex;
                    ajaxCtrl = ViewPanel.CreateControl(this, aCtrlArray[i], false, ref tabIndex);
                }

                // A builder may return null, and that control is then skipped. InnerHtml insertion
                // with an OuterHtml source puts the control's full markup inside the client
                // element with the same id, and the visual state from ActionInfo is applied again
                // afterwards.
                if (ajaxCtrl != null)
                {
                    ContentObject co = AddContentObject(ajaxCtrl.ID, ajaxCtrl, "");
                    co.HtmlInsertType = HtmlInsertType.InnerHtml;
                    co.HtmlSourceType = HtmlSourceType.OuterHtml;
                    ajaxCtrl.RestoreVisualState(ev.ActionInfo);
                }
            }

            // Focus goes back to the control that started the search.
            ContentObject cos = AddContentObject("", null, string.Format("ViewUtil.SetFocusControlById(\"{0}\");", aCtrl.Id));

            // AssignHandlers is queued after all replacements so the handlers bind to the new
            // elements.
            string jsVarName = GetObjectJsVarName(aView);
            AddContentObject("", null, string.Format("{0}.AssignHandlers();", jsVarName));

            AddAutomatedHelpToClent();
        }

        /// <summary>
        /// Follows the same refresh sequence as CompleteEditSearch, except that no automated help
        /// is sent on any path and every control, the triggering one included, goes through the
        /// generic ViewPanel builder.
        /// </summary>
        protected void CompleteRoleEditSearch(PresentationEvent ev)
        {
            // A negative result sends nothing at all.
            if (!ev.IsResultPositive) return;

            AlfaView aView = null;
            if (ev.Sender is AlfaView) aView = (AlfaView)ev.Sender;
            else if (ev.Sender is AlfaWizard) aView = ((AlfaWizard)ev.Sender).CurrentView;

            if (aView == null)
            {
                AlfaException e = new AlfaException(Tr.Translate("CurrentObject is neither AlfaWizard nor AlfaView"));
                LogHelper.WriteDebug(LogSubjects.Exception, "aView object is null", e, false);
                throw e;
            }

            AlfaControl aCtrl = aView.FindControlById(ev.ButtonId);

            if (aCtrl == null)
                return;

            if (aCtrl.PresentationObject is SelectorBasedObjectView)
            {
                RescanSender(ev);
                return;
            }

            AlfaControlArray aCtrlArray = aView.GetControlsForRescanOnSubmit(aCtrl);
            aCtrlArray.Add(aCtrl);
            // Dependents are rendered first and the triggering control last, each with its own
            // run-time tab index.
            for (int i = 0; i < aCtrlArray.Count; i++)
            {
                int tabIndex = aCtrlArray[i].RunTimeTabIndex;
                GenericControl ajaxCtrl = ViewPanel.CreateControl(this, aCtrlArray[i], false, ref tabIndex);

                if (ajaxCtrl != null)
                {
                    ContentObject co = AddContentObject(ajaxCtrl.ID, ajaxCtrl, "");
                    co.HtmlInsertType = HtmlInsertType.InnerHtml;
                    co.HtmlSourceType = HtmlSourceType.OuterHtml;
                    ajaxCtrl.RestoreVisualState(ev.ActionInfo);
                }
            }

            AddContentObject("", null, string.Format("ViewUtil.SetFocusControlById(\"{0}\");", aCtrl.Id));

            string jsVarName = GetObjectJsVarName(aView);
            AddContentObject("", null, string.Format("{0}.AssignHandlers();", jsVarName));
        }

        /// <summary>
        /// Opens a modal selector dialog for the current presentation object, or the upload form
        /// when the event asks for a file selector.
        /// </summary>
        protected void CreateSelectorForm(PresentationEvent ev)
        {
            if (ev.SelectorType == SelectorType.File) {
                CreateUploadFileForm(ev);
                return;
            }

            IPresentationObject presObj = PresentationManager.GetCurrentPresentationObject();
            // An internal selector as the current object is rejected with a translated exception
            // before any dialog is built.
            if (presObj is AlfaInternalSelector)
                throw new Exception(Tr.Translate("Selector is not defined"));

            var aView = presObj as AlfaView;
            var SelectorForm = new SelectorForm(this, aView);
            // Tab indexes are banded by modal level. At level 0 this gives 1*3000+1000 = 4000 and
            // at level 1 it gives 7000, so each dialog level starts 3000 higher.
            SelectorForm.TabIndex = (PresentationManager.ModalLevel + 1) * 3000 + 1000;
            SelectorForm.CreateContent();
            // The z-index is the Editor value plus the modal level, so deeper dialogs stack
            // higher. The sum is cast back to ControlZIndex and rendered with ToString.
            SelectorForm.Style["z-index"] = ((ControlZIndex)(ControlZIndex.Editor + PresentationManager.ModalLevel)).ToString();
            ContentObject js = ModalDialogForm.ShowDialog((IContentProvider)this, SelectorForm);

            // When the view has controls, the first control's presentation object decides the
            // focus target: the selector's search view or the document desktop. That script is
            // queued after ShowDialog.
            if (aView.Controls.Count > 0)
            {
                AlfaPresentationObject control = aView.Controls[0].PresentationObject;
                if (control is AlfaPresentationSelector)
                {
                    var sel = control as AlfaPresentationSelector;
                    js = AddContentObject("", null, string.Format("ViewUtil.SetFocusByJsObject('{0}');", GetObjectJsVarName(sel.SearchView)));
                }
                else if (control is AlfaDocumentDesktop)
                {
                    var desktop = control as AlfaDocumentDesktop;
                    js = AddContentObject("", null, string.Format("ViewUtil.SetFocusByJsObject('{0}');", GetObjectJsVarName(desktop)));
                }

                // Automated help is sent only when the view has at least one control.
                AddAutomatedHelpToClent();

            }
        }

        /// <summary>
        /// Writes the stereotypes from Arg into the event's XML as stereotype elements, each with a
        /// translated caption and the raw name. A null Arg does nothing, and a non-null Arg of any
        /// other type throws.
        /// </summary>
        protected void CreateStereotypeSelector(PresentationEvent ev)
        {
            if (ev.Arg != null)
            {
                if (ev.Arg is AlfaStereotypeArray)
                {
                    AlfaStereotypeArray StArr = (AlfaStereotypeArray)ev.Arg;

                    for (int i = 0; i < StArr.Count; i++)
                    {
                        var stereoEl = ev.AddXmlElement("stereotype");
                        stereoEl.SetAttribute("caption", Tr.TranslateMM(StArr[i].Caption));
                        stereoEl.SetAttribute("name", StArr[i].Name);
                    }

                    return;
                }

                throw new Exception(Tr.Translate("Decision tree dialog has not been implemented"));
            }
        }

        /// <summary>
        /// Writes the cultures from Arg into the event's XML as culture elements, in the same way
        /// as the stereotype selector: a null Arg does nothing and any other type throws.
        /// </summary>
        protected void CreateLeadLanguangeSelector(PresentationEvent ev)
        {
            if (ev.Arg != null)
            {
                if (ev.Arg is AlfaMMCultureArray)
                {
                    AlfaMMCultureArray culArr = (AlfaMMCultureArray)ev.Arg;

                    for (int i = 0; i < culArr.Count; i++)
                    {
                        var cultureEl = ev.AddXmlElement("culture");
                        // A null entry becomes a selectable None option, with the translated word
                        // None used as both caption and name.
                        if (culArr[i] == null)
                        {
                            cultureEl.SetAttribute("caption", Tr.Translate("None"));
                            cultureEl.SetAttribute("name", Tr.Translate("None"));
                        }
                        else
                        {
                            cultureEl.SetAttribute("caption", Tr.TranslateMM(culArr[i].DisplayName));
                            cultureEl.SetAttribute("name", culArr[i].Name);
                        }
                    }

                    return;
                }

                throw new Exception(Tr.Translate("Decision tree dialog has not been implemented"));
            }
        }

        /// <summary>
        /// Opens a modal editor form for the instance passed in Arg.
        /// </summary>
        protected void CreateInternalEditor(PresentationEvent ev)
        {
            var instance = (AlfaInstance)ev.Arg;
            // Without an instance no editor is opened, and the event type is reset to 0, the same
            // value HandleViewControlEvents leaves on events it has finished.
            if (instance == null)
            {
                ev.Type = 0;
                return;
            }
            var editorForm = new ExEditorForm(this, instance);
            // Uses the same banding as the selector form, so at level 0 the value is 4000.
            editorForm.TabIndex = (PresentationManager.ModalLevel + 1) * 3000 + 1000;

            editorForm.CreateContent();
            ModalDialogForm.ShowDialog((IContentProvider)this, editorForm);
        }

        /// <summary>
        /// Opens the customize dialog only when the current presentation object is a view;
        /// otherwise nothing is queued.
        /// </summary>
        protected void CreateCustomizeForm(PresentationEvent ev)
        {
            AlfaView aView = PresentationManager.GetCurrentPresentationObject() as AlfaView;
            if (aView != null)
            {
                var customizeForm = new CustomizeForm(this, aView);
                // The band starts at (level+1)*3000+5000, which is 8000 at level 0, 4000 above the
                // selector and editor forms at the same level.
                customizeForm.TabIndex = (PresentationManager.ModalLevel + 1) * 3000 + 5000;
                customizeForm.CreateContent();
                ModalDialogForm.ShowDialog((IContentProvider)this, customizeForm);
            }
        }

        /// <summary>
        /// An AlfaAfterEditException keeps the content objects already queued; every other
        /// exception discards them before the error is shown.
        /// </summary>
        protected virtual void HandleException(Exception ex)
        {
            var clearContentObjects = !(ex is AlfaAfterEditException);
            HandleException(ex, clearContentObjects);
        }

        /// <summary>
        /// Logs the error, builds the message text and creates a message form.
        /// </summary>
        protected virtual void HandleException(Exception ex, bool bClearContentObjects)
        {
            ErrorState es = new ErrorState(ex);
            AlfaErrorManager.LogError(es);

            EventMessage eventMessage = null;
            // A non-empty Guid on the error state selects the error manager's text for that logged
            // error; otherwise the message is built straight from the exception.
            if (!string.IsNullOrEmpty(es.Guid))
            {
                string errorText = AlfaErrorManager.GetErrorText(es);
                eventMessage = new EventMessage(errorText, MessageType.Error, MessageBoxButtons.OK);
            }
            else
            {
                eventMessage = new EventMessage(ex);
            }

            // Done before MessageForm.Create, so only content queued before the error is dropped.
            if (bClearContentObjects)
                ContentObjects.Clear();

            MessageForm form = MessageForm.Create(this, eventMessage, null);
            // Solution exceptions close with no event; all others raise ExceptionMessage_Close
            // when the form closes.
            if (ex is AlfaSolutionException)
                form.CloseEvent = PresentationEventType.None;
            else
                form.CloseEvent = PresentationEventType.ExceptionMessage_Close;
        }

        /// <summary>
        /// Shows the exception as a message whose close raises no event, without logging it or
        /// clearing queued content.
        /// </summary>
        protected virtual void ShowDesignError(Exception ex)
        {
            EventMessage eventMessage = new EventMessage(ex);
            MessageForm form = MessageForm.Create(this, eventMessage, null);
            form.CloseEvent = PresentationEventType.None;
        }

        /// <summary>
        /// Writes the log text in ev.Message to a temporary file and offers it for download, or
        /// shows an info message when the text is empty. The download name comes from the first
        /// selected reference of the activating view: an event bus reference gives
        /// NAME_reference.txt, and any other reference looks up an ADIF session row and gives
        /// SCHEME_NAME_SESSION_ID.txt.
        /// </summary>
        protected virtual void ShowADIFLog(PresentationEvent ev)
        {
            AlfaPresentationObject context = ev.Sender as AlfaPresentationObject;
            if (context != null)
            {
                // Preprocessing runs before ev.Message is read, so the text used below includes
                // any change the sender makes.
                context.PreprocessEvent(ev);
            }

            string adifLog = ev.Message;
            AlfaClass alfaEventBusClass = PresentationManager.ModelSource.FindClassByName("ALFA_EVENT_BUS");
            if (!string.IsNullOrEmpty(adifLog))
            {
                Guid g = Guid.NewGuid();
                // A new GUID with its dashes removed prefixes the physical name, so separate
                // requests write separate temp files; fileName is only the name offered for
                // download.
                string filePath = AlfaRunTimeEnv.GetTmpPhysFileName(g.ToString().Replace("-", "") + "ADIF_LOG.txt");
                string fileName = "ADIF_LOG.txt";

                // Any failure while resolving the reference or querying is only logged, and the
                // file is still written under the names set so far.
                try
                {
                    AlfaReference alfaReference = null;
                    if (ev.Sender != null && ev.Sender.Activator != null)
                    {
                        var alfaView = ev.Sender.Activator as AlfaView;
                        if (alfaView != null)
                        {
                            var presentationObject = alfaView.GetFirstPresentationObject();
                            if (presentationObject != null)
                            {
                                var alfaReferenceArray = presentationObject.GetSelection();
                                if (alfaReferenceArray != null && alfaReferenceArray.Count > 0)
                                    alfaReference = alfaReferenceArray[0];
                            }
                        }
                    }

                    // Without a selected reference the default names stay in place.
                    if (!AlfaReference.IsNullOrEmpty(alfaReference))
                    {
                        // Only a reference to the event bus class switches both the physical
                        // suffix and the download name to the event bus variant.
                        if (alfaReference.ClassId == alfaEventBusClass.Id)
                        {
                            filePath = AlfaRunTimeEnv.GetTmpPhysFileName(g.ToString().Replace("-", "") + "ALFA_EVENT_BUS.txt");
                            fileName = "ALFA_EVENT_BUS.txt";

                            // Single quotes in the reference string are doubled so the string
                            // stays inside the SQL string literal.
                            string sql = "SELECT NAME, OCCURRENCE_TIME FROM ALFA_EVENT_BUS WHERE REFSTR = '" + alfaReference.ToString().Replace("'", "''") + "'";
                            var command = new AlfaNativeSql(sql);
                            var dataset = PresentationManager.ModelSource.GetDataSetSql(command);

                            if (dataset != null && dataset.Count > 0)
                            {
                                string name = dataset.GetString(0, "NAME");
                                string oid = alfaReference.ToString();
                                DateTime startTime = dataset.GetDate(0, "OCCURRENCE_TIME");

                                // Colons are replaced. For example, a NAME of A:B with reference
                                // string R becomes A_B_R.txt.
                                name = name.Replace(":", "_");
                                fileName = name + "_" + oid + ".txt";
                            }
                        }
                        else
                        {
                            string sql = "SELECT SESSION_ID, SCHEME_NAME, START_TIME FROM ALFA_ADIF_SESSION WHERE REFSTR = '" + alfaReference.ToString().Replace("'", "''") + "'";
                            var command = new AlfaNativeSql(sql);
                            var dataset = PresentationManager.ModelSource.GetDataSetSql(command);

                            if (dataset != null && dataset.Count > 0)
                            {
                                string name = dataset.GetString(0, "SCHEME_NAME");
                                string sessionId = dataset.GetString(0, "SESSION_ID");
                                DateTime startTime = dataset.GetDate(0, "START_TIME");

                                // Same rule as for the event bus: scheme S:1 with session 7 gives
                                // S_1_7.txt.
                                name = name.Replace(":", "_");
                                fileName = name + "_" + sessionId + ".txt";
                            }
                        }
                    }
                    else
                        LogHelper.WriteDebug(LogSubjects.Debug, "ShowADIFLog - The reference to read the ADIF log from has not been found.", null, false);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex, false);
                }

                // Both branches end with the file holding only the log text. A missing file is
                // first created empty, and StreamWriter then overwrites the contents in either
                // case.
                if (!System.IO.File.Exists(filePath))
                {
                    using (System.IO.File.Create(filePath))
                    {
                    }

                    System.IO.TextWriter txt = new System.IO.StreamWriter(filePath);
                    txt.WriteLine(adifLog);
                    txt.Close();
                }
                else
                {
                    System.IO.TextWriter txt = new System.IO.StreamWriter(filePath);
                    txt.WriteLine(adifLog);
                    txt.Close();
                }

                // Only a sender that is a presentation object receives the path in its TmpFiles
                // list.
                if (context != null)
                    context.TmpFiles.Add(filePath);

                PrepareFileDownload(filePath, fileName, Tr.Translate("Log file is ready for download."));
            }
            else
            {
                // An empty log gives an info message whose close raises no event.
                string msgTxt = Tr.Translate("No log file is available.");
                EventMessage em = new EventMessage(msgTxt);
                em.MessageType = MessageType.Info;
                MessageForm form = MessageForm.Create(this, em, null);
                form.CloseEvent = PresentationEventType.None;
            }
        }

        /// <summary>
        /// Resolves the sender to a view and dispatches control-level events. Paths that finish
        /// here set ev.Type to 0 and return ev; paths that need the presentation manager's reply
        /// return HandlePresentationManagerResponse instead.
        /// </summary>
        protected PresentationEvent HandleViewControlEvents(PresentationEvent ev)
        {
            // The type checks are not else-chained, so the last match wins; a sender of none of
            // these types leaves aView null, and that null becomes the new ev.Sender.
            AlfaView aView = null;
            if (ev.Sender is AlfaView) aView = (AlfaView)ev.Sender;
            if (ev.Sender is AlfaWizard) aView = ((AlfaWizard)ev.Sender).CurrentView;
            if (ev.Sender is AlfaControl) aView = ((AlfaControl)ev.Sender).View;
            ev.Sender = aView;

            switch (ev.Type)
            {
                case PresentationEventType.CTRL_Tab_SelectPage:
                    SwitchViewPage(aView, ev);
                    break;

                case PresentationEventType.Control_Submit:
                    // For a submit the control id arrives in Arg and is copied into ButtonId, the
                    // field the rest of the handling reads.
                    ev.ButtonId = (string)ev.Arg;
                    AlfaControl aCtrl = aView?.FindControlById(ev.ButtonId);
                    if (aCtrl == null)
                    {
                        break;
                    }

                    // Client control values are put into the view before any handling, so the
                    // handlers see the current input.
                    ViewPanel.PutControlValues(aView, ev);
                    // Special buttons are handled locally, and the manager response is processed
                    // only when that handling leaves a non-zero type.
                    if (aCtrl.Type == "Button" && aCtrl.ControlDef.IsSpecialButton)
                    {
                        ev.SenderControl = aCtrl;
                        ev = HandleSpecialButtonEvent(ev, aView, aCtrl);
                        if (ev.Type != 0)
                            HandlePresentationManagerResponse(ev);
                    }
                    else
                    {
                        // After the manager handles the submit, a tree-rescan button refreshes the
                        // whole application; any other control refreshes only its dependent
                        // controls.
                        PresentationManager.HandleEvent(ev);

                        if (aCtrl.Type == "Button" && aCtrl.ControlDef.TreeRescan)
                            RescanApplication(ev);
                        else
                            UpdateViewAfterSubmit(aCtrl);

                        // A pending manager state or an offline setup message returns the
                        // manager's response instead of the cleared event.
                        if (ev.Type == PresentationEventType.PMGR_PENDING)
                            return HandlePresentationManagerResponse(ev);

                        if (OfflineExecutionStateManager.IsOfflineSetupMessageEvent(ev, aView))
                        {
                            return HandlePresentationManagerResponse(ev);
                        }
                    }

                    break;

                case PresentationEventType.SimpleTab_SetSelectedIndex:
                    // The tab control is found by ButtonId and then goes through the same put,
                    // handle and refresh steps as a plain submit.
                    AlfaSimpleTabControl tabCtrl = (AlfaSimpleTabControl)aView.FindControlById(ev.ButtonId);

                    ViewPanel.PutControlValues(aView, ev);
                    PresentationManager.HandleEvent(ev);
                    UpdateViewAfterSubmit(tabCtrl);

                    if (ev.Type == PresentationEventType.PMGR_PENDING)
                        return HandlePresentationManagerResponse(ev);

                    if (OfflineExecutionStateManager.IsOfflineSetupMessageEvent(ev, aView))
                    {
                        return HandlePresentationManagerResponse(ev);
                    }

                    break;

                // These actions are passed to the manager, and each of them returns its response.
                case PresentationEventType.MENU_ACTION:
                case PresentationEventType.DIALOG_ACTION:
                case PresentationEventType.SCROLL_VIEW:
                case PresentationEventType.CHAT_ACTION:
                    PresentationManager.HandleEvent(ev);
                    return HandlePresentationManagerResponse(ev);

                // These types do no work here and reach the final reset like unmatched types.
                case PresentationEventType.SUBMIT_ACTIVITY:
                case PresentationEventType.SUBMIT_TREE_NODE:
                case PresentationEventType.SUBMIT_DIAGRAM:
                case PresentationEventType.SUBMIT_ACTIVE_REFS:
                    break;
            }

            ev.Type = 0;
            return ev;
        }

        /// <summary>
        /// Selects the page named by ev.Result and re-renders the whole tab control containing it,
        /// replacing the client element outright, then binds handlers, restores focus and runs the
        /// help checks again.
        /// </summary>
        protected void SwitchViewPage(AlfaView aView, PresentationEvent ev)
        {
            ViewPanel.PutControlValues(aView, ev);

            var pageId = ev.Result;

            AlfaControl aPage = aView.SelectPage(pageId);
            // The page's parent is used as the tab control and is rendered again as a whole.
            AlfaControl tabControl = (AlfaControl)aPage.Parent;
            var webTabControl = new WebTabControl(this, tabControl);
            webTabControl.TabIndex = tabControl.RunTimeTabIndex;
            webTabControl.CreateContent();
            var co = AddContentObject(webTabControl.ID, webTabControl, "");
            // OuterHtml insertion replaces the element itself, unlike the InnerHtml refreshes in
            // the other methods.
            co.HtmlInsertType = HtmlInsertType.OuterHtml;

            string jsVarName = GetObjectJsVarName(aView);
            AddContentObject("", null, string.Format("{0}.AssignHandlers();", jsVarName));

            // Applied after AssignHandlers for views that ignore user input.
            if (aView.IgnoreUserInput)
                AddContentObject("", null, string.Format("{0}.SetIgnoreInput();", jsVarName));

            AddContentObject("", null, string.Format("ViewUtil.SetFocusControl('{0}');", webTabControl.ID));

            AddAutomatedHelpToClent();

            // Secondary views are checked again only for embedded dialog views.
            if (aView.ViewType == AlfaViewType.EmbeddedDialog)
                CheckForSecondaryViews();

            CheckFeedbackForSameObject(true);
            CheckHelpBot(true);
        }

        /// <summary>
        /// Queues handler binding on the presentation object's view and then focus on its control.
        /// </summary>
        private void UpdatePresentationObjectViewAfterSubmitControl(AlfaPresentationObject po) {
            string jsVarName = GetObjectJsVarName(po.View);
            AddContentObject("", null, string.Format("{0}.AssignHandlers();", jsVarName));

            AddContentObject("", null, string.Format("ViewUtil.SetFocusControlById(\"{0}\");", po.Control.Id));
        }

        /// <summary>
        /// Re-renders the controls that depend on a submitted control; when there are none it
        /// returns without even queueing focus. Controls in a stacked layout are rendered as
        /// container divs that replace the client element, and the rest are rendered as controls
        /// with visibility, flow panel, docking and caption handling.
        /// </summary>
        private void UpdateViewAfterSubmit(AlfaControl aCtrl)
        {
            AlfaView aView = aCtrl.View;
            bool setUpFlowPanelsPresObjs = false;

            // Unlike the edit search refreshes, the submitted control is not appended here; only
            // the returned list is rendered.
            AlfaControlArray aCtrlArray = aView.GetControlsForRescanOnSubmit(aCtrl);

            if (aCtrlArray.Count == 0)
                return;

            for (int i = 0; i < aCtrlArray.Count; i++)
            {
                AlfaControl crnCtrl = aCtrlArray[i];
                int tabIndex = crnCtrl.RunTimeTabIndex;

                bool isControlInStackedLayout = IsControlInStackedLayout(crnCtrl);
                if (isControlInStackedLayout)
                {
                    GenericControl control = null;
                    if (crnCtrl.Type == "GroupBox")
                    {
                        control = ViewPanel.CreateStackGroupContDiv(this, crnCtrl, ref tabIndex);
                    }
                    else
                    {
                        // A Presentation control sitting directly inside a Panel is rendered
                        // through that panel, so the panel's container div is rebuilt.
                        var parentControl = crnCtrl.Parent as AlfaControl;
                        if (parentControl != null && parentControl.Type == "Panel" && crnCtrl.Type == "Presentation")
                            crnCtrl = parentControl;
                        control = ViewPanel.CreateStackCtrlContDiv(this, crnCtrl, ref tabIndex);
                    }
                    var contDiv = AddContentObject(control.ID, control, "");
                    contDiv.HtmlInsertType = HtmlInsertType.OuterHtml;
                    contDiv.HtmlSourceType = HtmlSourceType.OuterHtml;
                }
                else
                {
                    GenericControl ajaxCtrl = ViewPanel.CreateControl(this, crnCtrl, false, ref tabIndex);

                    if (ajaxCtrl != null)
                    {
                        // Presentation children of flow panels get a hide class and turn on the
                        // flow-panel setup script after the loop; every flow-panel child takes
                        // either its style from the control or a generic container class.
                        if (FlowPanelControl.IsFlowPanelsChild(crnCtrl))
                        {
                            if (crnCtrl.Type == "Presentation")
                            {
                                setUpFlowPanelsPresObjs = true;
                                ajaxCtrl.AddClass("fp_hide_on_submit");
                            }

                            if (FlowPanelControl.MustSetStyleFromControl(crnCtrl))
                                ajaxCtrl.SetStyleFromControl(crnCtrl);
                            else
                                ajaxCtrl.AddClass("flow_panel_cont_obj");
                        }
                        // the presentation to be docked should come wrapped with a container 
                        else if (ViewDockingManager.IsDockedPresentationWithCaption(crnCtrl))
                        {
                            // The marker attribute is set only on presentations that are not
                            // flow-panel children.
                            ajaxCtrl.Attributes["dock_pres_cont"] = "";
                        }

                        ContentObject co = AddContentObject(ajaxCtrl.ID, ajaxCtrl, "");
                        co.HtmlInsertType = HtmlInsertType.InnerHtml;
                        co.HtmlSourceType = HtmlSourceType.OuterHtml;

                        // bool.ToString gives True or False, and lowercasing turns them into the
                        // JS literals true and false.
                        string visibleJs = crnCtrl.Visible.ToString().ToLower();
                        string enabledJs = crnCtrl.Enabled.ToString().ToLower();

                        co = AddContentObject("", null, string.Format("ViewUtil.SetControlVisibility(\"{0}\", {1}, {2});", ajaxCtrl.ID, visibleJs, enabledJs));

                        if (crnCtrl.HasCaptionControl)
                        {
                            var fire_fox_div = new GenericControl(this, "div");
                            // Top is shifted by the Firefox adjustment only while the caption is
                            // built and is then restored. For example, Top 100 with a difference
                            // of 4 builds the caption at 96 and ends at 100 again.
                            int fire_fox_diff = ViewPanel.GetControlAdjustTopFireFox(this, crnCtrl);
                            crnCtrl.Top -= fire_fox_diff;
                            var captionCtrl = ViewPanel.CreateCaptionControl(fire_fox_div, ajaxCtrl, crnCtrl);
                            crnCtrl.Top += fire_fox_diff;

                            co = AddContentObject(captionCtrl.ID, captionCtrl, "");
                            co.HtmlInsertType = HtmlInsertType.OuterHtml;
                            co.HtmlSourceType = HtmlSourceType.OuterHtml;
                        }
                    }
                }
            }

            var jsVarName = GetObjectJsVarName(aView);
            AddContentObject("", null, string.Format("{0}.AssignHandlers();", jsVarName));

            // Focus returns to the submitted control, after handlers are bound.
            AddContentObject("", null, string.Format("ViewUtil.SetFocusControlById(\"{0}\");", aCtrl.Id));

            // Queued only when a flow-panel Presentation was rendered in the loop.
            if (setUpFlowPanelsPresObjs)
            {
                AddContentObject("", null, string.Format("{0}.SetUpFlowPanelsPresObjectsOnSubmit();", jsVarName));
            }

            RemoveExternalVarsFromUrl();
        }
    }
}
