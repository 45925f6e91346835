/*
 * Handles the system-action and edit events that reach the application content provider: mailing
 * express-view links, loading and zooming pages of matrix, Gantt and diagram views, print and
 * export dialogs, legends, paging, message forms, editor forms and their closing. Most handlers
 * wrap ev.Sender in a short-lived control or form, delegate to it, and then reset ev.Type to None.
 * Modal forms take a TabIndex band and a z-index derived from PresentationManager.ModalLevel, so
 * each nesting level gets its own range. Client-side changes are queued through AddContentObject
 * as HTML fragments or script strings.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using TelbeVo;
using PrideRen.Html;
using System.Web;
using System.Web.WebPages;
using System.Web.Configuration;
using ComponentSpace.SAML2;
using System.Web.Compilation;
using System.Web.Http;

namespace SolnoLor
{
    public partial class ApplicationContentProvider : SolnoLor.Common.ContentProvider
    {
        /// <summary>
        /// Builds bookmarks for the current state and mails their links to the current user. With
        /// SendWebMessageDirect it sends the mail on the server; otherwise it opens a SendMailForm
        /// dialog preloaded with the links. It throws when no link could be created, so later code
        /// can index linkList[0] safely.
        /// </summary>
        protected void MailExpressView(PresentationEvent ev)
        {
            AppBookMarkArray bookmarks = App.CreateBookmark();
            List<AppBookmarkLink> linkList = App.CreateBookmarkLinks(bookmarks);
            if (linkList.Count == 0) throw new QuanoLix.AlfaSolutionException(Tr.Translate("The express view was not created."));

            AlfaServerOptions serverOptions = App.ModelSource.GetServerOptions();

            if (serverOptions.SendWebMessageDirect)
            {
                // In the mobile app the direct-send path only shows a notice and returns without
                // mailing anything.
                if (MobileApp)
                {
                    ShowMobileAppMessage(ev, Tr.Translate("Sending email is not supported in mobile app."));
                    return;
                }

                string fromAddress = App.ModelSource.User.EMail;
                // Sender and recipient are the same address, so the mail goes only to the user who
                // asked for it.
                string toAddress = fromAddress;

                if (String.IsNullOrEmpty(toAddress)) throw new QuanoLix.AlfaSolutionException(Tr.Translate("Your email address is not defined"));

                string subject = "Briritor " + Tr.Translate("Express View") + " " + linkList[0].Bookmark.Caption;
                string text = String.Format(Tr.Translate("Click the following link to open the view '{0}' that the express view has been created for:"), linkList[0].Bookmark.ViewCaption);
                text = text + "\n" + linkList[0].Link;
                // At most two links reach the mail body; any link past index 1 is ignored. With
                // two links the text is the first sentence, a newline, the first link, a blank
                // line, the explorer sentence, a newline and the second link.
                if (linkList.Count > 1)
                {
                    text += "\n\n";
                    text += String.Format(Tr.Translate("Click the following link to open the explorer view '{0}' that the express view has been created for:"), linkList[1].Bookmark.ViewCaption);
                    text += "\n";
                    text += linkList[1].Link;
                }

                App.ModelSource.SendMail("", toAddress, fromAddress, subject, text);
            }
            else
            {                
                SendMailForm sm = new SendMailForm(this, linkList);
                // Places the dialog in the tab band of the next modal level: ModalLevel 0 gives
                // 1000 + 1*3000 = 4000, level 1 gives 7000.
                sm.TabIndex = 1000 + (PresentationManager.ModalLevel + 1)*3000;
                sm.CreateContent(true);
                ModalDialogForm.ShowDialog(this, sm);
            }

        }

        /// <summary>
        /// Like MailExpressView, but it sends the links to the super users' addresses to ask for
        /// help. The recipient check runs before the direct-or-dialog branch, so both paths fail
        /// when no super-user address exists.
        /// </summary>
        protected void MailSuperUserAssistance(PresentationEvent ev)
        {
            AppBookMarkArray bookmarks = App.CreateBookmark();
            List<AppBookmarkLink> linkList = App.CreateBookmarkLinks(bookmarks);
            if (linkList.Count == 0) throw new QuanoLix.AlfaSolutionException(Tr.Translate("The express view was not created."));

            string toAddress = App.ModelSource.UserManager.GetSuperUserEmails();
            if (String.IsNullOrEmpty(toAddress)) throw new QuanoLix.AlfaSolutionException(Tr.Translate("No assistant user address defined"));

            AlfaServerOptions serverOptions = App.ModelSource.GetServerOptions();

            if (serverOptions.SendWebMessageDirect)
            {
                if (MobileApp)
                {
                    ShowMobileAppMessage(ev, Tr.Translate("Sending email is not supported in mobile app."));
                    return;
                }

                string fromAddress = App.ModelSource.User.EMail;
                if (String.IsNullOrEmpty(fromAddress)) throw new QuanoLix.AlfaSolutionException(Tr.Translate("Your email address is not defined"));

                // The address list is semicolon-separated, and empty entries are skipped.
                // "a@x;;b@x;" gives three empty-free sends? No: it yields "a@x", "", "b@x" and "",
                // so exactly two mails go out.
                string[] toAddresses = toAddress.Split(';');
                for (int i = 0; i < toAddresses.Length; i++)
                {
                    string to = toAddresses[i];
                    if (String.IsNullOrEmpty(to)) continue;

                    // Joins every bookmark's view caption with ", ", e.g. "Orders, Customers", for
                    // the subject. It is rebuilt on each recipient pass with the same result.
                    string viewNames = "";
                    for (int ix = 0; ix < linkList.Count; ix++)
                    {
                        if (ix > 0) viewNames += ", ";
                        viewNames += linkList[ix].Bookmark.ViewCaption;
                    }
                    string subject = String.Format(Tr.Translate("Assistance with the following view is needed: {0}"), viewNames);
                    string text = String.Format(Tr.Translate("Click the following link to open the view '{0}' that the express view has been created for:"), linkList[0].Bookmark.ViewCaption);
                    text = text + "\n" + linkList[0].Link;
                    if (linkList.Count > 1)
                    {
                        text += "\n\n";
                        text += String.Format(Tr.Translate("Click the following link to open the explorer view '{0}' that the express view has been created for:"), linkList[1].Bookmark.ViewCaption);
                        text += "\n";
                        text += linkList[1].Link;
                    }

                    App.ModelSource.SendMail("", fromAddress, to, subject, text);
                }
            }
            else
            {                
                // The dialog gets the raw semicolon-separated string, not the split list.
                SendMailForm sm = new SendMailForm(this, linkList, toAddress);
                sm.TabIndex = 1000 + (PresentationManager.ModalLevel + 1) * 3000;
                sm.CreateContent(true);
                ModalDialogForm.ShowDialog(this, sm);
            }

        }

        /// <summary>
        /// ev.Type is reset first, so the event is cleared even when the sender is null and the
        /// method returns early. A sender of another type makes the cast throw.
        /// </summary>
        private void Matrix_LoadPage(PresentationEvent ev)
        {
            ev.Type = PresentationEventType.None;
            AlfaMatrix matrix = (AlfaMatrix)ev.Sender;
            if (matrix == null) return;
            
            MatrixControl mc = new MatrixControl(this, matrix);
            mc.LoadPages(ev);
        }    

        /// <summary>
        /// Mirrors Matrix_LoadPage for Gantt diagrams: it resets the event, then lets a
        /// GanttControl load the requested pages.
        /// </summary>
        private void Gantt_LoadPage(PresentationEvent ev)
        {
            ev.Type = PresentationEventType.None;
            AlfaPresentationGanttDiagram ganttDiagram = (AlfaPresentationGanttDiagram)ev.Sender;
            if (ganttDiagram == null) return;

            GanttControl mc = new GanttControl(this, ganttDiagram);
            mc.LoadPages(ev);
        }

        /// <summary>
        /// Handles the two print phases. PrintShow either opens the PrintForm dialog or, when the
        /// dialog is not needed, prints at once as though the user had confirmed. PrintClose
        /// processes the closing of the dialog (flag true). A sender that is not a presentation
        /// object just clears the event.
        /// </summary>
        private void SystemAction_Print(PresentationEvent ev)
        {
            if (ev.Sender == null || !(ev.Sender is AlfaPresentationObject)) { ev.Type = PresentationEventType.None; return; }

            AlfaPresentationObject alfaObj = ev.Sender as AlfaPresentationObject;

            switch (ev.Type)
            {
                case PresentationEventType.SystemAction_PrintShow:
                    bool bShowDialog = PrintForm.ShouldShowPrintDialog(alfaObj, App.ModelSource);
                    if (bShowDialog)
                    {
                        PrintForm pf = new PrintForm(this, alfaObj);
                        pf.TabIndex = 1000 + (PresentationManager.ModalLevel + 1) * 3000;
                        pf.CreateContent(true);
                        // The z-index rises with the modal level, from 16000 + ModalLevel; level 2
                        // gives 16002 before the ControlZIndex conversion.
                        pf.Style[ControlStyleKey.zIndex] = ((ControlZIndex)(16000 + PresentationManager.ModalLevel)).ToString();
                        ModalDialogForm.ShowDialog(this, pf);
                    }
                    else 
                    {
                        // Result is set to "ok" before HandlePrintOk, so the no-dialog path looks
                        // like an accepted dialog.
                        ev.Result = "ok";
                        PrintForm pf = new PrintForm(this, alfaObj);
                        pf.HandlePrintOk(ev, false);
                    }
                    break;

                case PresentationEventType.SystemAction_PrintClose:
                    var printForm = new PrintForm(this, alfaObj);
                    printForm.HandlePrintOk(ev, true);
                    break;
                default:
                    break;
            }

            ev.Type = PresentationEventType.None;                
        }

        /// <summary>
        /// Follows the print pattern with ExportFormatForm's static result handler. Unlike print,
        /// it does not clear ev.Type here. Every valid event, including unmatched types, goes on to
        /// HandleExportEvent.
        /// </summary>
        private void SystemAction_Export(PresentationEvent ev)
        {
            if (ev.Sender == null || !(ev.Sender is AlfaPresentationObject)) { ev.Type = PresentationEventType.None; return; }
            AlfaPresentationObject alfaObj = ev.Sender as AlfaPresentationObject;

            switch (ev.Type)
            {
                case PresentationEventType.SystemAction_ExportShow:
                    if (ExportFormatForm.ShouldShow(alfaObj))
                    {
                        ExportFormatForm pf = new ExportFormatForm(this, alfaObj);
                        pf.TabIndex = 1000 + (PresentationManager.ModalLevel + 1) * 3000;
                        pf.CreateContent(true);
                        pf.Style[ControlStyleKey.zIndex] = ((ControlZIndex)(16000 + PresentationManager.ModalLevel)).ToString();
                        ModalDialogForm.ShowDialog(this, pf);
                    }
                    else 
                    {
                        ev.Result = "ok";
                        ExportFormatForm.HandleFormResult(ev, false, alfaObj);
                    }                    
                    break;

                case PresentationEventType.SystemAction_ExportClose:
                    ExportFormatForm.HandleFormResult(ev, true, alfaObj);
                    break;
                default:
                    break;
            }

            HandleExportEvent(ev);
        }

        /// <summary>
        /// Dispatches the zoom to the control matching the sender's runtime type and returns that
        /// control's result. Tree diagrams use a static handler whose result is not captured, so
        /// they return false. Business graphics zoom only when their graphic is a technology
        /// adoption phase diagram, and any other sender type returns false. ev.Type is cleared in
        /// every case.
        /// </summary>
        private bool SystemAction_Zoom(PresentationEvent ev)
        {
            bool bRet = false;
            switch (ev.Sender)
            {
                case AlfaMatrix matrix:
                    MatrixControl matrixControl = new MatrixControl(this, (AlfaPresentationObject)ev.Sender);
                    bRet = matrixControl.HandleZoomEvent(ev);
                    break;
                case AlfaPresentationDiagram _:
                    DiagramControl diagramControl = new DiagramControl(this, (AlfaPresentationDiagram)ev.Sender);
                    bRet = diagramControl.HandleZoomEvent(ev);
                    break;
                case AlfaPresentationGanttDiagram _:
                    GanttControl gc = new GanttControl(this, (AlfaPresentationGanttDiagram)ev.Sender);
                    bRet = gc.HandleZoomEvent(ev);
                    break;
                case AlfaPresentationTreeDiagram _:
                    TreeDiagramControl.HandleZoomEvent(this, ev);
                    break;
                case AlfaPresentationBusinessGraphics gfx:
                    if (gfx.GraphicObject is TechnologyAdoptionPhaseDiagramGraphics)
                    {
                        TechnologyAdoptionPhaseDiagramControl tapc = new TechnologyAdoptionPhaseDiagramControl(this, (AlfaPresentationBusinessGraphics)ev.Sender);
                        bRet = tapc.HandleZoomEvent(ev);
                    }
                    break;
            }
            

            ev.Type = PresentationEventType.None;

            return bRet;
        }


        /// <summary>
        /// Opens the legend of a presentation object in a modal form. It does nothing when the
        /// sender is not a presentation object or has no legend, but the event is cleared either
        /// way.
        /// </summary>
        private void SystemAction_ShowLegend(PresentationEvent ev)
        {
            ev.Type = PresentationEventType.None;

            if (!(ev.Sender is AlfaPresentationObject)) return;
            AlfaPresentationObject pres = ev.Sender as AlfaPresentationObject;
            if (pres.Legend == null) return;

            LegendForm lf = new LegendForm(this, pres.Legend);
            // The legend uses a different band offset: ModalLevel 0 gives 1*3000 + 15000 = 18000,
            // while other dialogs in this file use 4000.
            lf.TabIndex = (PresentationManager.ModalLevel + 1) * 3000 + 15000;
            lf.CreateContent(true);
            ModalDialogForm.ShowDialog(this, lf);
        }

        /// <summary>
        /// Routes a paging event to the data table, data set or cards view control and reports
        /// whether the page was handled. The result is kept as bool? so that a null from a handler
        /// counts as false at the final `== true`.
        /// </summary>
        private bool SystemAction_Page(PresentationEvent ev)
        {
            bool? bRet = false;

            if (ev.Sender is AlfaPresentationDataTable)
            {
                bRet = DataTableControl.HandleEvent(this, ev);
            }
            else if (ev.Sender is AlfaPresentationDataSet)
            {
                AlfaPresentationDataSet ds = ev.Sender as AlfaPresentationDataSet;
                // For inline-editable data sets, the edited values are pushed into the view before
                // the pager switches page.
                if (ds.InlineEdit) ViewPanel.PutControlValues(ds.View, ev);
                DataSetControlBase dsc = POControl.CreateDataset(this, ds);
                bRet = dsc.ControlPager.HandlePageEvent(ev);

                // Save current data set page for embedded data workbench
                if (bRet == true && ds != null && ds.View != null && ds.View.IsDataWorkbench)
                {
                    // The new page is stored in the sub-session only for data-workbench views, and
                    // only after the pager reported success.
                    DatasetPagerSettings.SaveDataSetPageToSubSession(this, ds, ds.Pager.CurrentPage);
                }                
            }
            else if (ev.Sender is AlfaPresentationCardsView)
            {
                AlfaPresentationCardsView cv = ev.Sender as AlfaPresentationCardsView;
                CardsViewControl cvc = new CardsViewControl(this, cv);
                bRet = cvc.ControlPager.HandlePageEvent(ev);
            }

            ev.Type = PresentationEventType.None;
            return bRet == true;
        }


        /// <summary>
        /// Same pattern as Matrix_LoadPage, applied to diagrams through DiagramControl.
        /// </summary>
        private void Diagram_LoadPage(PresentationEvent ev)
        {
            ev.Type = PresentationEventType.None;
            AlfaPresentationDiagram diagram = (AlfaPresentationDiagram)ev.Sender;
            if (diagram == null) return;

            DiagramControl dc = new DiagramControl(this, diagram);
            dc.LoadPages(ev);
        }

        /// <summary>
        /// Unlike the load-page handlers, this one clears ev.Type only after handling, so a null
        /// sender leaves the event type unchanged.
        /// </summary>
        private void Gantt_TreeEvent(PresentationEvent ev)
        {            
            AlfaPresentationGanttDiagram ganttDiagram = (AlfaPresentationGanttDiagram)ev.Sender;
            if (ganttDiagram == null) return;
            GanttControl mc = new GanttControl(this, ganttDiagram);
            mc.HandleTreeEvent(ev);
            ev.Type = PresentationEventType.None;
        }

        #region Edit Events

        /// <summary>
        /// Builds a MessageForm for the event and sets the event type the form raises when it
        /// closes. A ClientMessage first turns its XML attributes into an EventMessage. The form
        /// shows the EventMessages collection when present, and otherwise the single EventMessage.
        /// </summary>
        protected MessageForm CreateMessageFormFromEvent(PresentationEvent ev)
        {
            if (ev.Type == PresentationEventType.ClientMessage)
            {
                string msg= ev.XmlAttributes["message"];
                // An empty or missing client message text falls back to a translated placeholder.
                if (String.IsNullOrEmpty(msg)) msg = Tr.Translate("Empty client message.");
                MessageType msgType = MessageType.Info;
                // Enum.TryParse leaves the default enum value on failure, so Info is set again
                // explicitly for a missing or unknown message_type.
                if (!Enum.TryParse(ev.XmlAttributes["message_type"], out msgType)) msgType = MessageType.Info;
                
                ev.EventMessage = new EventMessage(msg, msgType, MessageBoxButtons.OK);
            }
            var messageForm = MessageForm.Create(this, 
                (ev.EventMessages ?? (object)ev.EventMessage), 
                ev.XmlAttributes);
            
            // A string Arg is echoed as user_data, and a sender id as sender, so the closing event
            // can carry them back.
            if(ev.Arg is string)
                messageForm.Attributes["user_data"] = (string)ev.Arg;

            if (!String.IsNullOrEmpty(ev.SenderId)) messageForm.Attributes["sender"] = ev.SenderId;

            // Each *_Show type maps to its matching *_Close type. Navigate_ExternalUrl reuses
            // Message_Close, and Editor_Validation_Error gets None. Any other type, including
            // ClientMessage, leaves CloseEvent as MessageForm.Create set it.
            switch(ev.Type)
            {
                case PresentationEventType.Message_Show:
                    messageForm.CloseEvent = PresentationEventType.Message_Close;
                    break;

                case PresentationEventType.Editor_Message_Show:
                    messageForm.CloseEvent = PresentationEventType.Editor_Message_Close;
                    break;

                case PresentationEventType.Wizard_Message_Show:
                    messageForm.CloseEvent = PresentationEventType.Wizard_Message_Close;
                    break;

                case PresentationEventType.Wizard_CancelStepMessage_Show:
                    messageForm.CloseEvent = PresentationEventType.Wizard_CancelStepMessage_Close;
                    break;

                case PresentationEventType.Wizard_TrToPrimaryMessage_Show:
                    messageForm.CloseEvent = PresentationEventType.Wizard_TrToPrimaryMessage_Close;
                    break;

                case PresentationEventType.Editor_TrToPrimaryMessage_Show:
                    messageForm.CloseEvent = PresentationEventType.Editor_TrToPrimaryMessage_Close;
                    break;

                case PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Show:
                    messageForm.CloseEvent = PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Close;
                    break;

                case PresentationEventType.LicenseMessage_Show:
                    messageForm.CloseEvent = PresentationEventType.LicenseMessage_Close;
                    break;

                case PresentationEventType.Navigate_ExternalUrl:
                    messageForm.CloseEvent = PresentationEventType.Message_Close;
                    break;

                case PresentationEventType.Control_RoleEditSearch:
                    messageForm.CloseEvent = PresentationEventType.Control_RoleEditSearchClosed;
                    break;

                case PresentationEventType.Editor_Validation_Error:
                    messageForm.CloseEvent = PresentationEventType.None;
                    break;
            }

            return messageForm;
        }

        /// <summary>
        /// Creates editor UI along two paths. A new in-place edit on an object view adds an inline
        /// editor frame. Anything else builds an EditorForm, shown as a modal dialog when
        /// bCreateNewEditor is set, or re-rendered into the existing editor when it is not.
        /// </summary>
        protected void CreateEditForm(PresentationEvent ev, bool bCreateNewEditor, bool bLanguageChanged = false)
        {
            IPresentationObject po = PresentationManager.GetCurrentPresentationObject();            

            if (bCreateNewEditor && ObjectViewInplaceEditHelper.IsInplaceEditEvent(ev))
            {                
                string propName = ObjectViewInplaceEditHelper.GetEventPropName(ev);
                AlfaView av = null;
                // Test wizard step advance

                bool bObjViewCreateMsgForm = false;

                // For wizards, a synthetic Wizard_NavigateToItem event in simulation mode is run
                // through preprocessing and the manager. This moves the wizard to the step that
                // edits the property, and the resulting event type shows whether navigation
                // produced a message.
                if (po is AlfaWizard)
                {
                    var aw = po as AlfaWizard;
                    aw.SimulationMode = true;
                    string editorStep = ObjectViewInplaceEditHelper.GetWizardEditorStepByPropName(aw, propName);
                    PresentationEvent tevp = new PresentationEvent(aw, PresentationEventType.Wizard_NavigateToItem);
                    tevp.CurrentObject = aw;
                    tevp.Result = "ok";
                    tevp.ButtonId = editorStep;
                    PreprocessManagerEvent(tevp);
                    PresentationManager.HandleEvent(tevp);                    

                    // check whether we have to issue a message
                    av = ((AlfaWizard)aw).CurrentView;
                    // A message, validation error or cancel-step message aborts the in-place edit:
                    // the original event is turned into a cancelled Editor_Close, and a message
                    // form is built from the navigation event instead.
                    if (tevp.Type == PresentationEventType.Wizard_Message_Show || tevp.Type == PresentationEventType.Editor_Validation_Error ||
                        tevp.Type == PresentationEventType.Wizard_CancelStepMessage_Show)
                    {
                        bObjViewCreateMsgForm = true;
                        ev.Type = PresentationEventType.Editor_Close;
                        ObjectViewInplaceEditHelper.SetEditEventDummy(ev);
                        ev.NeedRescan = false;
                        ev.Result = "cancel";
                        ev.Arg = false;
                        PresentationManager.HandleEvent(ev);
                        // NeedRescan is forced to false again after HandleEvent, so it stays false
                        // whatever the handler set.
                        ev.NeedRescan = false;
                        // Switching to Message_Show gives the message form Message_Close as its
                        // close event.
                        tevp.Type = PresentationEventType.Message_Show;
                        CreateMessageFormFromEvent(tevp);                        
                    }
                }
                else av = po as AlfaView;
                
                if (!bObjViewCreateMsgForm)
                {
                    string jvn = ObjectViewInplaceEditHelper.GetEventValueControlId(ev);
                    var editorControl = ObjectViewInplaceEditHelper.GetEditorControlFromViewByPropName(av, propName);
                    // When no editor control matches the property, nothing is added to the page.
                    if (editorControl != null)
                    {
                        ObjViewInplaceEditorFrame ivef = new ObjViewInplaceEditorFrame(this, editorControl, jvn);
                        ivef.CreateContent(true);
                        var pParent = ev.XmlAttributes["pos_parent"];
                        // The frame is inserted as a new item under the element named by
                        // pos_parent. The script then wires the client-side in-place edit to the
                        // frame's ID.
                        var ci = AddContentObject(pParent, ivef, "");
                        ci.HtmlInsertType = HtmlInsertType.AddItem;
                        ci.HtmlSourceType = HtmlSourceType.OuterHtml;
                        var inplaceScript = "_implaceeditmousehandler.SetupInplaceEditControl(\"" + ivef.ID + "\");";
                        var cis = AddContentObject("", null, inplaceScript);
                    }
                }
            }
            else
            {            
                string userType = ev.XmlAttributes["user_type"];
                string cmd = ev.XmlAttributes["cmd"];

                if (bCreateNewEditor) AddSaveLastFocusedScript();
                bool bWindowsMode = false;
                AlfaView av;

                // A wizard edits its current step view and never uses popup-window mode. A plain
                // view takes PopupWindow from its definition.
                if (po is AlfaWizard)
                    av = (AlfaView)((AlfaWizard)po).CurrentView;
                else
                {
                    av = po as AlfaView;
                    bWindowsMode = av.ViewDef.PopupWindow;
                }

                EditorForm ef = new EditorForm(this, (IPresentationObject)po);
                ef.LanguageChanged = bLanguageChanged;
                ef.TabIndex = 1000 + (PresentationManager.ModalLevel + 1) * 3000;
                
                string setFocusObjectScript;
                if (bCreateNewEditor)
                {
                    ef.PopupWindow = bWindowsMode;
                    // The view records the editor's tab index before content creation, so its
                    // controls are numbered in the dialog's band.
                    av.RuntimeTabIndex = ef.TabIndex;
                    ef.CreateContent(true);
                    if (!String.IsNullOrEmpty(userType)) ef.Attributes["user_type"] = userType;
                    if (!String.IsNullOrEmpty(cmd)) ef.Attributes["cmd"] = cmd;
                    
                    ef.Style[ControlStyleKey.zIndex] = ((ControlZIndex)(16000 + PresentationManager.ModalLevel)).ToString();
                    ModalDialogForm.ShowDialog(this, ef);                 
                }
                else
                {
                    // When the existing editor is refreshed, its view controls and footer are
                    // rebuilt and swapped in by OuterHtml, and the client InitControls call runs
                    // after both.
                    GenericControl newControls = new GenericControl(this, "div");                    
                    // Tab indices are staggered: at ModalLevel 0 the editor is 4000, the view
                    // controls 4020, and the footer, after ef.TabIndex is raised, 5020.
                    newControls.TabIndex = ef.TabIndex + 20;
                    ef.CreateDlgViewControls(newControls);
                    var ci = AddContentObject(newControls.ID, newControls, "");
                    ci.HtmlSourceType = HtmlSourceType.OuterHtml;
                    ci.HtmlInsertType = HtmlInsertType.OuterHtml;

                    GenericControl newFooter = new GenericControl(this, "div");
                    ef.TabIndex = newControls.TabIndex + 1000;
                    ef.CreateFooterControls(newFooter);
                    ci = AddContentObject(newFooter.ID, newFooter, "");
                    ci.HtmlSourceType = HtmlSourceType.OuterHtml;
                    ci.HtmlInsertType = HtmlInsertType.OuterHtml;
                    ci = AddContentObject("", null, $"{ef.VarName}.InitControls()"); // Postprocessing event for client (OnPostProcessEvent)
                }

                // The focus script is queued after either branch, using the view's client variable
                // name.
                setFocusObjectScript = $"ViewUtil.SetFocusByJsObject('{GetObjectJsVarName(av)}');";
                AddContentObject("", null, setFocusObjectScript);

                AddAutomatedHelpToClent();
            }
        }

        /// <summary>
        /// Reacts only to Message_Close and always returns null. After queuing focus restoration,
        /// the home provider rebuilds its content, and an application-level sender triggers a full
        /// reload; any other sender gets only the focus script.
        /// </summary>
        protected virtual PresentationEvent CloseMessageForm(PresentationEvent ev)
        {
            if (ev.Type != PresentationEventType.Message_Close) return null;

            AddRestoreLastFocusedScript();

            if (this is HomeContentProvider)
            {
                CreateContent();
                return null;
            }
            else if (ev.Sender is AlfaPresentationApp)
            {
                Reload();
                return null;
            }
            return null;
        }

        /// <summary>
        /// Closes the role-edit search: the home provider rebuilds its content, while other
        /// providers call Close('false') on the client object named in js_var_name. It always
        /// returns null.
        /// </summary>
        private PresentationEvent CloseEditForm_RoleEditSearch(PresentationEvent ev)
        {
            AddRestoreLastFocusedScript();

            if (this is HomeContentProvider)
            {
                CreateContent();
                return null;
            }
            else
            {
                string jsvar = ev.XmlAttributes["js_var_name"];
                AddContentObject("", null, $"{jsvar}.Close('false');");
            }

            return null;
        }

        #endregion

    }
}
