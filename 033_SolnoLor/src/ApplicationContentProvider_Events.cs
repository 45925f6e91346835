/*
 * Dispatches presentation events for a web application content provider: bot commands, class
 * navigator and documentation links, logout, and the two stages around the presentation manager.
 * PreprocessManagerEvent normalizes an incoming event by copying posted control values into views
 * and setting ev.Arg. HandlePresentationManagerResponse turns the manager's result into client
 * content such as forms, scripts and downloads. Handlers signal that an event is fully consumed by
 * returning null, and otherwise by returning it, sometimes with Type set to None. Several event
 * types are paired: posted XML parked on a view in XmlDocumentTrToPrimary by one event is applied
 * and cleared by a later *_TrToPrimaryMessage_Close event.
 */
using System;
using System.IO;

using System.Web;
using System.Xml;
using System.Text;
using System.Globalization;
using System.Security.Authentication;

using PrideRen;
using PrideRen.PresentationEventHandlers;
using QuanoLix;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;

using TelbeVo;

namespace SolnoLor
{
    public partial class ApplicationContentProvider
    {
        private PresentationEvent HelpBotCommand(PresentationEvent ev)
        {
            // Discards the event, so this handler always returns null.
            ev = null;
            return ev;
	    }

        /// <summary>
        /// Handles the "action" attribute of a response-bot event: Download_Log serves the log of a
        /// bot event and Download_File serves a stored document. Both feed the event through
        /// PresentationManager.HandleEvent and then HandlePresentationManagerResponse, which, for
        /// type Download_File, prepares the client download. An empty action returns null, and an
        /// unrecognized non-empty action returns the event unchanged.
        /// </summary>
        private PresentationEvent VisibleResponseBotCmd(PresentationEvent ev)
		{
            PrideRen.VisibleResponseBot.VisibleResponseClient visibleResponseClient = App.VisibleResponseBot;

            string strCommand = ev.XmlAttributes["action"];
            // The try/finally makes the bot popup layer come down on every exit, including the
            // early "return null" paths inside.
            try
            {
                if (!string.IsNullOrEmpty(strCommand))
                {
                    if (strCommand == "Download_Log")
                    {
                        string str_eventRef = ev.XmlAttributes["eventRef"];
                        if (string.IsNullOrEmpty(str_eventRef)) return null;

                        AlfaReference evRef = AlfaReference.Empty;
                        if (!string.IsNullOrEmpty(str_eventRef)) evRef = new AlfaReference(str_eventRef);

                        //Check if event and its result are in the Bot
                        AlfaCore.Events.Event evEntity = (AlfaCore.Events.Event)visibleResponseClient.EventObjectsHash[evRef];
                        if (evEntity == null) evEntity = App.ModelSource.EventManager.ReadEvent(evRef);
                        if (evEntity == null) return null;

                        AlfaCore.Events.EventResultInfo resultInfo = (AlfaCore.Events.EventResultInfo)visibleResponseClient.EventResultsHash[evRef];
                        if (resultInfo == null) resultInfo = App.ModelSource.EventManager.GetResultInfo(evEntity);
                        if (resultInfo == null) return null;

                        // The log file is derived from both the event and its result info; a
                        // missing file on disk ends the command with null rather than offering a
                        // broken download.
                        string fileForDownload = App.ModelSource.EventManager.GetLogFile(evEntity, resultInfo);
                        if (!File.Exists(fileForDownload)) return null;

                        AlfaButton b = new AlfaButton(ButtonOperation.DownloadFile);
                        ev.ActionInfo = new AlfaActionInfo(b);
                        ev.Type = PresentationEventType.Download_File;
                        ev.ActionInfo = new AlfaActionInfo(b);
                        ev.NeedRescan = false;
                        ev.ActionInfo.ResultFile = fileForDownload;
                        // ResultFile is set before HandleEvent so the response stage can find the
                        // file; ItemImage is left unset here, so no display name is passed on for
                        // logs.
                        PresentationManager.HandleEvent(ev);
                        HandlePresentationManagerResponse(ev);
                    }
                    if (strCommand == "Download_File")
                    {
                        string strPath = ev.XmlAttributes["path"];
                        if (string.IsNullOrEmpty(strPath)) return null;

                        AlfaButton b = new AlfaButton(ButtonOperation.DownloadFile);
                        ev.ActionInfo = new AlfaActionInfo(b);
                        ev.Type = PresentationEventType.Download_File;
                        ev.ActionInfo = new AlfaActionInfo(b);
                        ev.NeedRescan = false;

                        // Queries NAME and PATH from ALFA_IDOCUMENT, and only the first matching
                        // row is used.
                        AlfaSql alfaSql = new AlfaSql("ALFA_IDOCUMENT", "NAME,PATH", "");
                        // A value without a colon is matched as a substring of REFSTR; a value
                        // with a colon, as in "C:\docs\a.pdf", must equal PATH exactly. Any single
                        // quote in the value is doubled, as SQL string literals require.
                        if (!strPath.Contains(":"))
                        {
                            alfaSql.Where = "REFSTR CONTAINS '" + strPath.Replace("'", "''") + "'";
                        }
                        else
                            alfaSql.Where = "PATH = '" + strPath.Replace("'", "''") + "'";

                        AlfaDataSet ds = App.ModelSource.GetDataSet(alfaSql);
                        if (ds.Count == 0) return null;

                        string path = ds.GetString(0, "PATH");
                        string name = ds.GetString(0, "NAME");
                        // Builds a random base36 name that keeps the stored document's extension,
                        // e.g. NAME "Report.pdf" gives "<guid>.pdf", so repeated downloads never
                        // collide in the temp folder.
                        string fileID = QuanoLix.Cryptography.Base36Utility.CreateBase36Guid() + System.IO.Path.GetExtension(name);
                        string physCachedFileName = AlfaCore.AlfaRunTimeEnv.GetTmpPhysFileName(fileID);
                        AlfaDocMan docMan = new AlfaDocMan(App.ModelSource);
                        docMan.DownloadDocument(path, physCachedFileName);

                        ev.ActionInfo.ResultFile = physCachedFileName;
                        // ItemImage carries the original document name; the Download_File response
                        // passes it to PrepareFileDownload as the name the client sees.
                        ev.ActionInfo.ItemImage = name;
                        PresentationManager.HandleEvent(ev);
                        HandlePresentationManagerResponse(ev);
                    }

                }
                else
                    ev = null;
            }
            finally
            {
                if (!UseAria)
                {
                    // UseAria false means the bot lives in a popup layer, which is removed here
                    // whatever the outcome.
                    PopupContent.RemoveLayer(this, VisibleResponseBotControl.JsVarName);
                }
            }
            return ev;
		}

        /// <summary>
        /// Runs a feedback bot command and shows its thanks page; both branches set ev to null, so
        /// this always returns null.
        /// </summary>
        private PresentationEvent FeedbackBotCommand(PresentationEvent ev)
        {
            PrideRen.FeedbackBot.FeedbackBotClient feedbackBotClient = App.FeedbackBot;

            string thanksPageText = "";
            string thanksPageTitle = "";
            // ExecuteCommand also returns the thanks page text through the out parameter;
            // thanksPageTitle is only filled from the defaults below.
            PrideRen.FeedbackBot.FeedbackBotResponseForWeb feedbackBotResponse = feedbackBotClient.ExecuteCommand(ev, out thanksPageText);

            // A non-null response carries the references created by the command, to which the
            // current view image is attached.
            if (feedbackBotResponse != null)
            {
                //Attach Current View Image to the Feedback
                feedbackBotClient.AttachCurrentViewImageToFeedback(feedbackBotResponse.NewReferences);
            }

            //If Thanks Page is missing, use its default values
            if (string.IsNullOrEmpty(thanksPageText) && feedbackBotClient.FeedbackBotManager.RestClient.FeedbackInfo != null)
            {
                thanksPageText = Tr.TranslateMM(feedbackBotClient.FeedbackBotManager.RestClient.FeedbackInfo.ThanksPage.Text);
                thanksPageTitle = Tr.TranslateMM(feedbackBotClient.FeedbackBotManager.RestClient.FeedbackInfo.ThanksPage.Title);
            }

            // The thanks feed is shown only when the command produced a response and there is
            // either text or feedback info; otherwise the feedback popup is closed (unless
            // UseAria).
            if (feedbackBotResponse != null && (!string.IsNullOrEmpty(thanksPageText) || feedbackBotClient.FeedbackBotManager.RestClient.FeedbackInfo != null))
            {
                //Show message about Message sending results
                FeedbackBotControl.UpdateFeed(this, feedbackBotClient, thanksPageText, thanksPageTitle);
                ev = null;
            }
            else
            {
                ev = null;
                if (!UseAria)
                {
                    PopupContent.RemoveLayer(this, FeedbackBotControl.JsVarName);
                }
            }

            return ev;
        }

        /// <summary>
        /// Rewrites the event into an external navigation that opens the class navigator designer
        /// in a new tab.
        /// </summary>
        private void OpenClassNavigator(PresentationEvent ev)
        {
            // The class name is read before ev.ActionInfo is replaced at the end of the method,
            // which would otherwise lose the button.
            string className = ev.ActionInfo.Button.ClassName;

            // Create design guid
            string contextArgs = AlfaGuid.New();
            string viewName = "ClassNavigatorView";
            AlfaWebApplication.AddDesignGuid(contextArgs);

            // The class name goes after "_del_" in _externalVars_, e.g. class "Process" gives
            // "ClassNameForClassNavigator_del_Process".
            string strUrl =
                "?Design_CustomizeClassNavigator=" + viewName +
                "&UserName=" + subSession.ModelSource.User.Name +
                "&Locale=" + System.Threading.Thread.CurrentThread.CurrentCulture.Name +
                "&ContextArgs=" + contextArgs +
                "&_externalVars_=ClassNameForClassNavigator_del_" + className;

            // The whole query string is encrypted by AlfaUrlManager and only then appended to the
            // page path.
            strUrl = "./DesignTest.aspx" + AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(strUrl);

            ev.ActionInfo = new AlfaActionInfo();
            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.NavigateToExternalUrl;
            ev.Arg = strUrl;
            ev.NewTab = 1;
        }

        /// <summary>
        /// Points the event at the generated meta-model help page for the button's class, opened in
        /// a new tab.
        /// </summary>
        private void OpenClassDocumentation(PresentationEvent ev)
        {
            string className = ev.ActionInfo.Button.ClassName;

            // E.g. class "Process" yields "<help path>/MetaModel_Help/MetaModel_Process.html";
            // backslashes are turned into forward slashes so the result is usable as a URL.
            string strUrl = System.IO.Path.Combine(AlfaHelpManager.GetHelpPath(subSession.ModelSource, true), "MetaModel_Help\\MetaModel_" + className + ".html").Replace("\\", "/");

            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.NavigateToExternalUrl;
            ev.Arg = strUrl;
            ev.NewTab = 1;
        }

        /// <summary>
        /// Logs the session out and then redirects the browser to logout.aspx with an encrypted
        /// query string built from the messages and the client type.
        /// </summary>
        void LogoutUser(string logoutMessage, bool bWriteLog, string extendedLogoutMsg = "")
        {
            // The session is logged out on the server before any redirect script is queued.
            subSession.LogoutUser(bWriteLog);
            string strReferrer = "home";
            // The referrer tells the logout page which client to return to: "expand" for the
            // Expand client type, "home" otherwise.
            if (App.AppClientType == AppClientType.Expand)
            {
                strReferrer = "expand";
            }
            string extendeLogoutMessagePart = "";
            // The msg parameter appears only for a non-empty message, e.g. "Bye" gives
            // "msg=Bye&extendedLogoutMsg=&referrer=home&nc=<ticks>"; without it the string starts
            // with "&extendedLogoutMsg=".
            if (!string.IsNullOrEmpty(logoutMessage))
                extendeLogoutMessagePart = "msg=" + HttpUtility.UrlEncode(logoutMessage);
            if (extendedLogoutMsg == null) extendedLogoutMsg = "";
            string strMessageEncrypted = "&extendedLogoutMsg=" + HttpUtility.UrlEncode(extendedLogoutMsg);

            // The nc value from DateTime.Now.Ticks makes each logout URL distinct; the redirect
            // runs as a script content object on the client.
            ContentObject co = AddContentObject(null, null, "document.location.href = \"logout.aspx" + AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(extendeLogoutMessagePart + strMessageEncrypted + "&referrer=" + strReferrer + "&nc=" + DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)) + "\";");
            co.HideShield = false;
        }

        /// <summary>
        /// Copies posted inline-edit values into a dataset from the first "data" element of the
        /// event XML. It returns false when there is no XML or no data element, letting the caller
        /// try the view path instead.
        /// </summary>
        private bool PreprocessDataSetEvent(AlfaPresentationDataSet aDS, PresentationEvent ev)
        {
            if (ev.XmlDocument == null || ev.XmlDocument.DocumentElement == null)
                return false;

            XmlNodeList data_nodes = ev.XmlDocument.GetElementsByTagName("data");
            if (data_nodes.Count == 0) return false;

            XmlElement xElDataPrimaryTr = data_nodes[0] as XmlElement;
            aDS.PutControlValues(xElDataPrimaryTr);

            return true;
        }

        /// <summary>
        /// Prepares an incoming event: copies posted control values into the right view and
        /// converts the dialog result into ev.Arg in the form each event type expects.
        /// </summary>
        protected virtual void PreprocessManagerEvent(PresentationEvent ev)
        {
            switch (ev.Type)
            {
                case PresentationEventType.Action:
                    // Publication senders are prepared for publication, except for
                    // Generate_For_Publication with ButtonId Reset or WorkflowStepComplete, which
                    // returns untouched.
                    if (ev.Sender is AlfaPresentationPublication)
                    {
                        if (ev.SubType == ButtonOperation.Generate_For_Publication)
                        {
                            ButtonOperation buttonOp;
                            // TryParse keeps a ButtonId that is not an enum name from throwing;
                            // such an id simply proceeds to PrepareForPublication.
                            if (Enum.TryParse<ButtonOperation>(ev.ButtonId, out buttonOp) && (buttonOp == ButtonOperation.Reset || buttonOp == ButtonOperation.WorkflowStepComplete))
                            {
                                return;
                            }
                        }
                        PublicationPO.PrepareForPublication(this, ev);
                    }
                    else
                    {
                        if (ev.Sender is AlfaPresentationDataSet)
                        {
                            AlfaPresentationDataSet aDS = (ev.Sender as AlfaPresentationDataSet);
                            // Inline-edit datasets return once their data is applied; if
                            // PreprocessDataSetEvent finds no data, control falls through to the
                            // view lookup below.
                            if (aDS.InlineEdit)
                            {
                                //Inline Edit sends dataset as Sender
                                if (PreprocessDataSetEvent(aDS, ev))
                                    return;
                            }
                        }

                        if (ev.Sender is AlfaPresentationObject)
                        {
                            //Find view
                            if (ev.XmlDocument != null && ev.XmlDocument.DocumentElement != null)
                            {
                                AlfaView aView = null;
                                // The target view is the sender itself when it is a view,
                                // otherwise the view that owns the sending presentation object.
                                if (ev.Sender is AlfaView) aView = (AlfaView)ev.Sender;
                                else
                                    aView = ((AlfaPresentationObject)ev.Sender).View;

                                XmlNodeList data_nodes = ev.XmlDocument.GetElementsByTagName("data");
                                // Values are pushed only when a view is known and the XML has at
                                // least one "data" element.
                                if (aView != null && data_nodes.Count > 0)
                                {
                                    ViewPanel.PutControlValues(aView, ev);
                                }
                            }
                        }
                    }

                    break;

                case PresentationEventType.Message_Close:
                    // For this and the other plain close events, Arg becomes the bool dialog
                    // result.
                    ev.Arg = ev.IsResultPositive;
                    break;
                case PresentationEventType.Selector_Close:
                    if (ev.IsResultPositive)
                    {
                        // Arg receives the selected references only on a positive result; a
                        // negative result leaves Arg as it was.
                        ev.Arg = ev.Refs;
                    }
                    break;
                case PresentationEventType.Editor_Message_Close:
                    ev.Arg = ev.IsResultPositive;
                    break;

                // Second stage of an editor translation prompt: the XML parked in
                // XmlDocumentTrToPrimary by the Editor_* cases below is applied now, with the
                // user's answer stored in TranslateToPrimary_Current, and then cleared so it is
                // not applied twice.
                case PresentationEventType.Editor_TrToPrimaryMessage_Close:
                    ev.Arg = ev.IsResultPositive;
                    AlfaView ap = (AlfaView)ev.CurrentObject;
                    ap.TranslateToPrimary_Current = ev.IsResultPositive;
                    ev.XmlDocument = ap.XmlDocumentTrToPrimary;
                    ViewPanel.PutControlValues(ap, ev);
                    ap.XmlDocumentTrToPrimary = null;
                    break;
                case PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Close:
                    ev.Arg = ev.IsResultPositive;
                    AlfaView vw = null;
                    // The current object can be a wizard, whose current view is used, or a view;
                    // anything else is logged and raised as an AlfaException.
                    if (ev.CurrentObject is AlfaWizard)
                    {
                        AlfaWizard wzd = (AlfaWizard)ev.CurrentObject;
                        vw = wzd.CurrentView;
                    }
                    else if (ev.CurrentObject is AlfaView)
                        vw = (AlfaView)ev.CurrentObject;

                    if (vw == null)
                    {
                        AlfaCore.AlfaException excep = new AlfaCore.AlfaException(Tr.Translate("CurrentObject is neither AlfaWizard nor AlfaView"));
                        LogHelper.WriteDebug(LogSubjects.Event, "aView object is null", excep);
                        throw excep;
                    }

                    // Reads back the bool assigned to Arg at the start of this case.
                    bool bCurValidated = (bool)ev.Arg;
                    vw.TranslateToPrimary_Current = bCurValidated;
                    ev.XmlDocument = vw.XmlDocumentTrToPrimary;
                    ViewPanel.PutControlValues(vw, ev);
                    vw.XmlDocumentTrToPrimary = null;

                    break;
                // Wizard counterpart of the editor case, applying the XML parked on the wizard's
                // current view by the Wizard_Forward/Back/NavigateToItem case.
                case PresentationEventType.Wizard_TrToPrimaryMessage_Close:
                    ev.Arg = ev.IsResultPositive;
                    AlfaWizard aWizard = (AlfaWizard)ev.CurrentObject;
                    aWizard.CurrentView.TranslateToPrimary_Current = ev.IsResultPositive;
                    ev.XmlDocument = aWizard.CurrentView.XmlDocumentTrToPrimary;
                    ViewPanel.PutControlValues(aWizard.CurrentView, ev);
                    aWizard.CurrentView.XmlDocumentTrToPrimary = null;
                    break;
                case PresentationEventType.Wizard_Message_Close:
                    ev.Arg = ev.IsResultPositive;
                    break;
                case PresentationEventType.Wizard_CancelStepMessage_Close:
                    ev.Arg = ev.IsResultPositive;
                    break;
                case PresentationEventType.LicenseMessage_Close:
                    ev.Arg = ev.IsResultPositive;
                    break;
                case PresentationEventType.CustomizeView_Close:
                    ev.Arg = ev.IsResultPositive;
                    // Customize-view values are applied only when the dialog was confirmed.
                    if (ev.IsResultPositive)
                    {
                        AlfaView av = null;
                        av = (AlfaView)ev.CurrentObject;
                        ViewPanel.PutControlValues(av, ev);
                    }
                    break;
                case PresentationEventType.SystemAction_InternalEditorClose:
                    ev.Arg = ev.IsResultPositive;
                    if (ev.IsResultPositive)
                    {
                        AlfaView av = null;
                        av = (AlfaView)ev.CurrentObject;
                        ViewPanel.PutControlValues(av, ev);
                    }
                    break;
                case PresentationEventType.Wizard_Close:
                    // Closing a wizard always passes false, whatever the dialog result.
                    ev.Arg = false;
                    break;
                case PresentationEventType.Wizard_Forward:
                case PresentationEventType.Wizard_Back:
                case PresentationEventType.Wizard_NavigateToItem:
                    AlfaWizard aw = (AlfaWizard)ev.CurrentObject;
                    // When ValidateControlDataTranslationToPrimaryValues returns false the values
                    // go into the view at once. When it returns true the posted XML is parked on
                    // the view and the type is switched to the matching _CheckTrToPrimary variant,
                    // deferring the values to Wizard_TrToPrimaryMessage_Close.
                    if (aw.ShouldSaveValues)
                    {
                        //Trans values to primary
                        bool bSucc = false;
                        bSucc = AlfaPresentationHandler.ValidateControlDataTranslationToPrimaryValues(aw.CurrentView, ev);
                        if (!bSucc)
                        {
                            ViewPanel.PutControlValues(aw.CurrentView, ev);
                        }
                        else
                        {
                            aw.CurrentView.XmlDocumentTrToPrimary = ev.XmlDocument;
                            if (ev.Type == PresentationEventType.Wizard_Forward)
                                ev.Type = PresentationEventType.Wizard_Forward_CheckTrToPrimary;
                            else if (ev.Type == PresentationEventType.Wizard_Back)
                                ev.Type = PresentationEventType.Wizard_Back_CheckTrToPrimary;
                            else
                                ev.Type = PresentationEventType.Wizard_NavigateToItem_CheckTrToPrimary;
                        }
                    }
                    // Arg is true for every wizard navigation, whether or not values were saved or
                    // deferred.
                    ev.Arg = true;

                    break;
                case PresentationEventType.EditAlfaData:
                    break;
                case PresentationEventType.Editor_Close:
                    ev.Arg = ev.IsResultPositive;
                    // Same defer-or-apply step as wizard navigation, but only for a positive close
                    // on a view; the deferred type is Editor_Close_CheckTrToPrimary.
                    if (ev.IsResultPositive && ev.CurrentObject is AlfaView)
                    {
                        AlfaView av = null;
                        av = (AlfaView)ev.CurrentObject;
                        //Trans values to primary
                        bool bSucc = false;
                        bSucc = AlfaPresentationHandler.ValidateControlDataTranslationToPrimaryValues(av, ev);
                        if (!bSucc)
                        {
                            ViewPanel.PutControlValues(av, ev);
                        }
                        else
                        {
                            av.XmlDocumentTrToPrimary = ev.XmlDocument;
                            ev.Type = PresentationEventType.Editor_Close_CheckTrToPrimary;
                        }
                    }

                    break;
                case PresentationEventType.Editor_Next:
                case PresentationEventType.Editor_Previous:
                    if (ev.CurrentObject is AlfaView)
                    {
                        AlfaView av = null;
                        av = (AlfaView)ev.CurrentObject;
                        // Arg is set to true only when the current object is a view; otherwise the
                        // event passes through unchanged.
                        ev.Arg = true;
                        bool bSucc = false;
                        bSucc = AlfaPresentationHandler.ValidateControlDataTranslationToPrimaryValues(av, ev);
                        if (!bSucc)
                        {
                            ViewPanel.PutControlValues(av, ev);
                        }
                        else
                        {
                            av.XmlDocumentTrToPrimary = ev.XmlDocument;
                            if (ev.Type == PresentationEventType.Editor_Next)
                                ev.Type = PresentationEventType.Editor_Next_CheckTrToPrimary;
                            else
                                ev.Type = PresentationEventType.Editor_Previous_CheckTrToPrimary;
                        }
                    }

                    break;
                case PresentationEventType.StereotypeSelector_Close:
                case PresentationEventType.LeadLanguageSelector_Close:
                    // A cancelled selector with no Arg yields -1. Otherwise a string Arg is parsed
                    // to an int, e.g. "2" becomes 2; a non-numeric or non-string Arg stays as it
                    // was.
                    if (!ev.IsResultPositive && ev.Arg == null)
                    {
                        ev.Arg = -1;
                    }
                    else
                    {
                        int selectedIndex;
                        if (int.TryParse(ev.Arg as string, out selectedIndex))
                            ev.Arg = selectedIndex;
                    }
                    break;
                case PresentationEventType.RescanView:
                    if (ev.Sender is AlfaView)
                    {
                        AlfaView senderView = ev.Sender as AlfaView;
                        ViewPanel.PutControlValues(senderView, ev);
                    }
                    break;
            }
        }

        /// <summary>
        /// Turns the presentation manager's answer into client content. It returns null when the
        /// event is fully handled here, or returns the event, often with Type set to None so no
        /// further processing follows.
        /// </summary>
        protected virtual PresentationEvent HandlePresentationManagerResponse(PresentationEvent ev)
        {
            bool needRescan = ev.NeedRescan;

            switch (ev.Type)
            {

                case PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Close:
                    HandleChangeDataCultureAfterMessage(ev);
                    break;
                case PresentationEventType.Action:
                    // Action subtypes other than navigation and WelcomeMessage end with Type None.
                    switch (ev.SubType)
                    {
                        case ButtonOperation.BackExplorerCommand:
                        case ButtonOperation.NextExplorerCommand:
                        case ButtonOperation.Home:
                            HandleNavigationEvent(ev);
                            break;
                        case ButtonOperation.Cancel:
                        case ButtonOperation.CancelCall:
                            ev.Type = PresentationEventType.None;
                            break;
                        case ButtonOperation.WelcomeMessage:
                            break;
                        case ButtonOperation.MailTo:
                            ev.Type = PresentationEventType.None;
                            // An empty Message emits nothing. On mobile an explanatory message is
                            // shown and the inner break skips the mail script.
                            if (!string.IsNullOrEmpty(ev.Message))
                            {
                                if (MobileApp)
                                {
                                    ShowMobileAppMessage(ev, Tr.Translate("Sending email is not supported in mobile app."));
                                    break;
                                }
                                // The address must pass ValidateEMail before it is URL-encoded
                                // into the MailTo script.
                                SecurityUtils.ValidateEMail(ev.Message);
                                string eMail = ev.Message;
                                string encEMail = AlfaRunTimeEnv.RuntimePlatformService.UrlEncode(eMail);
                                AddContentObject("", null, string.Format("MailTo('mailto:{0}');", encEMail));
                            }
                            break;
                        case ButtonOperation.SynchronizeTypesAndFeatures:
                        case ButtonOperation.CheckForNewVersion:
                        case ButtonOperation.PackageForLinux:
                            ev.Type = PresentationEventType.None;
                            break;
                        default:
                            ev.Type = PresentationEventType.None;
                            break;
                    }
                    break;
                case PresentationEventType.CreateView:
                    // The sender must be a control whose View is an AlfaView; the new panel's
                    // content replaces the existing element's outer HTML on the client.
                    AlfaControl sender = (AlfaControl)ev.Sender;
                    AlfaView aresp = (AlfaView)sender.View;
                    ViewPanel vp = new ViewPanel(this, aresp);
                    vp.TabIndex = aresp.RuntimeTabIndex;
                    vp.CreateContent(true);
                    ContentObject co = AddContentObject(vp.ID, vp, "");
                    co.HtmlSourceType = HtmlSourceType.OuterHtml;
                    co.HtmlInsertType = HtmlInsertType.OuterHtml;
                    ev = null;
                    break;
                case PresentationEventType.Editor_Validation_Error:
                    string jsVarName = ev.XmlAttributes["js_var_name"];

                    // The JavaScript name from the client is used only if it passes
                    // IsScriptIdentifierPath, and the message is JavaScript-string-encoded before
                    // insertion.
                    if (IsScriptIdentifierPath(jsVarName))
                        AddContentObject("", null, string.Format("{0}.ShowValidationError('{1}');", jsVarName, HttpUtility.JavaScriptStringEncode(ev.Result)));

                    // The current event is reset to the modal event before the message form is
                    // built, so the open editor stays the active event.
                    PresentationManager.CurrentHandler.CurrentEvent = PresentationManager.CurrentHandler.ModalEvent;

                    CreateMessageFormFromEvent(ev);
                    ev = null;
                    break;
                case PresentationEventType.Message_Show:
                case PresentationEventType.Editor_Message_Show:
                case PresentationEventType.Wizard_Message_Show:
                case PresentationEventType.Wizard_CancelStepMessage_Show:
                case PresentationEventType.Wizard_TrToPrimaryMessage_Show:
                case PresentationEventType.Selector_Show:
                case PresentationEventType.Editor_TrToPrimaryMessage_Show:
                    CreateMessageFormFromEvent(ev);
                    ev = null;
                    break;
                case PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Show:
                    CreateMessageFormFromEvent(ev);
                    ev = null;
                    break;
                case PresentationEventType.SolutionMessage_Show:
                    CreateMessageFormFromEvent(ev);
                    ev = null;
                    break;
                case PresentationEventType.Wizard_Show:
                    CreateEditForm(ev, true, false);
                    ev = null;
                    break;
                case PresentationEventType.Editor_Show:
                    CreateEditForm(ev, true, false);
                    ev = null;
                    break;

                case PresentationEventType.Wizard_Forward:
                case PresentationEventType.Wizard_Back:
                case PresentationEventType.Wizard_NavigateToItem:
                case PresentationEventType.EditAlfaData:
                    // The Type change is made on the shared event object before the local
                    // reference is nulled, so any other holder of this event sees Editor_Show.
                    CreateEditForm(ev, false, false);
                    ev.Type = PresentationEventType.Editor_Show;
                    ev = null;
                    break;

                case PresentationEventType.Editor_Next:
                case PresentationEventType.Editor_Previous:
                    CreateEditForm(ev, false, false);
                    // As above, other holders of this event object see Wizard_Show after this
                    // call.
                    ev.Type = PresentationEventType.Wizard_Show;
                    ev = null;
                    break;
                case PresentationEventType.Editor_Close:
                case PresentationEventType.Wizard_Close:
                    CloseEditForm(ev);
                    AfterEditEvent(ev);
                    // AfterEditEvent may turn the event into a BackExplorerCommand action; only
                    // that case, when not stopped, is returned to the caller, and all others
                    // return null.
                    if (!(!ev.Stop && ev.Type == PresentationEventType.Action && ev.SubType == ButtonOperation.BackExplorerCommand))
                        ev = null;
                    break;
                case PresentationEventType.Message_Close:
                    CloseMessageForm(ev);

                    // Automated help popups send extra attributes; they are acted on only for a
                    // positive close.
                    if (ev.XmlAttributes[AutomatedPopupWindow.AUTOMATED_WIN_EVENT] != null && ev.IsResultPositive)
                    {
                        // Enum.Parse throws if "cmd" is missing or is not a ClientCommand name.
                        AutomatedPopupWindow.ClientCommand cmd = (AutomatedPopupWindow.ClientCommand)Enum.Parse(typeof(AutomatedPopupWindow.ClientCommand), ev.XmlAttributes["cmd"]);

                        switch (cmd)
                        {
                            case AutomatedPopupWindow.ClientCommand.DontShowAgain:
                                AutomatedHelp.DisableAutomatedHelp(App.ModelSource, ev.XmlAttributes["winId"], ev.XmlAttributes["url"]);
                                break;
                        }
                        // The popup is closed on the client by calling DoClose on the script
                        // variable named in "var_name".
                        string executeStr = ev.XmlAttributes["var_name"] + ".DoClose()";
                        AddContentObject("", null, executeStr);
                    }
                    ev.Type = PresentationEventType.None;
                    break;
                case PresentationEventType.CustomizeView_Close:
                    AfterEditEvent(ev);
                    break;

                case PresentationEventType.StereotypeSelector_Show:
                    CreateStereotypeSelector(ev);
                    break;
                case PresentationEventType.LeadLanguageSelector_Show:
                    CreateLeadLanguangeSelector(ev);
                    break;

                case PresentationEventType.SystemAction_InternalEditorShow:
                    CreateInternalEditor(ev);
                    ev.Type = PresentationEventType.SystemAction_InternalEditorClose;
                    ev = null;
                    break;
                case PresentationEventType.ChangeDataCulture:
                    CreateSelectorForm(ev);
                    ev = null;
                    break;
                case PresentationEventType.RescanView:
                    if (ev.Sender is AlfaView)
                    {
                        RescanSender(ev);
                        ev = null;
                    }
                    break;
                case PresentationEventType.Control_EditSearchClosed:
                    CompleteEditSearch(ev);
                    ev = null;
                    break;

                case PresentationEventType.Control_RoleEditSearchClosed:
                    CompleteRoleEditSearch(ev);
                    ev = null;
                    break;
                case PresentationEventType.Control_RoleEditSearchEditorClosed:
                    CloseEditForm_RoleEditSearch(ev);
                    AfterEditEvent(ev);
                    CompleteRoleEditSearch(ev);
                    ev = null;
                    break;

                case PresentationEventType.UploadFile:
                    CreateUploadFileForm(ev);
                    ev = null;
                    break;

                case PresentationEventType.Download_File:

                    if (!MobileApp)
                    {
                        // On desktop an attached EventMessage is raised as an
                        // AlfaSolutionException instead of starting a download.
                        if (ev.EventMessage != null)
                        {
                            throw new AlfaSolutionException(ev.EventMessage.Message);
                        }

                        if (ev.ActionInfo != null && !string.IsNullOrEmpty(ev.ActionInfo.ResultFile))
                        {
                            string message = Tr.Translate("File is ready for download.");
                            // Only the file name of ResultFile is kept and placed under the
                            // download temp folder, e.g. "C:\tmp\abc.pdf" becomes
                            // "<TmpPhysicalPathFileDownload>\abc.pdf"; ItemImage supplies the
                            // display name.
                            string fileName = WebUtils.NormalizeFileName(Path.Combine(AlfaRunTimeEnv.TmpPhysicalPathFileDownload, Path.GetFileName(ev.ActionInfo.ResultFile)));
                            PrepareFileDownload(fileName, ev.ActionInfo.ItemImage, message);
                        }
                    }
                    else
                    {
                        ShowMobileAppMessage(ev, Tr.Translate("The download functionality is not supported in mobile apps."));
                    }
                    // Every download path, including the mobile message, ends with null.
                    ev = null;
                    break;
                case PresentationEventType.CustomizeView_Show:
                    CreateCustomizeForm(ev);
                    break;
                case PresentationEventType.AQLBulder_Cmd:
                    AQLBuilderControl.HandlePresentationResponse(this, ev);
                    break;
                case PresentationEventType.ClassPropSelector_Cmd:
                    ClassPropSelectorControl.HandlePresentationResponse(this, ev);
                    break;
                case PresentationEventType.SplashScreenBulder_Cmd:
                    SplashScreenBuilderControl.HandlePresentationResponse(this, ev);
                    break;
                case PresentationEventType.DevExpressDashboard_Cmd:
                    DevExpressDashboardWrapperControl.HandlePresentationResponse(this, ev);
                    break;
                case PresentationEventType.AsyncOperation_Start:
                case PresentationEventType.AsyncOperation_Completed:
                case PresentationEventType.AsyncOperation_Poll:
                    SolnoLor.Common.AsyncOperationsManager.HandleAsyncOperationResponse(ev, this);
                    break;
                case PresentationEventType.Selector_Close:
                    AddAutomatedHelpToClent();
                    break;
                case PresentationEventType.OfflineExecution_SetName:
                    // An EventMessage opens the set-name dialog built from its caption, details,
                    // prompt and conclusion, with Message_Close as the close event when none is
                    // given.
                    if (ev.EventMessage != null)
                    {
                        PrideRen.EventMessage message = ev.EventMessage;
                        var dlg = new SetNameForm(this, (AlfaView)ev.Sender)
                        {
                            Caption = message.Caption,
                            Text = message.Details,
                            Prompt = message.Message,
                            ErrorMessage = message.Conclusion,
                            CloseEvemt = message.MessageCloseEventType ?? PresentationEventType.Message_Close
                        };
                        // Places the dialog above the current modal layer, e.g. ModalLevel 0 gives
                        // 6000 and ModalLevel 1 gives 9000.
                        dlg.TabIndex = ((PresentationManager.ModalLevel + 1) * 3000 + 3000);
                        dlg.CreateContent(true);
                        ModalDialogForm.ShowDialog(this, dlg);
                        ev.Type = PresentationEventType.None;
                    }
                    else if (ev.ActionInfo != null && ev.ActionInfo.Operation == ButtonOperation.OpenDiagram)
                    {
                        ev = HandleOpenDiagramResponse(ev);
                    }
                    else
                    {
                        ev.Type = PresentationEventType.None;
                    }
                    break;
                // Unlisted types are consumed (Type None) unless they carry an OpenDiagram action,
                // which HandleOpenDiagramResponse handles.
                default:
                    if (ev.ActionInfo != null && ev.ActionInfo.Operation == ButtonOperation.OpenDiagram)
                    {
                        ev = HandleOpenDiagramResponse(ev);
                    }
                    else
                    {
                        ev.Type = PresentationEventType.None;
                    }
                    break;
            }

            // A stopped event is always neutralized here, whatever the case above returned.
            if (ev != null && ev.Stop)
            {
                ev.Type = PresentationEventType.None;
            }

            return ev;
        }
    }
}
