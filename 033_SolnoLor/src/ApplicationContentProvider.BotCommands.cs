/*
 * Turns presentation events into popup layers, modal forms and follow-up presentation events. The
 * bot handlers share one pattern: they remove the layer registered under the control's JsVarName,
 * build the control, call CreateContent(true) and add it again under the same key, so only the
 * newest instance stays under that key. Other handlers rewrite the incoming event into an Edit
 * action with a synthetic button and a temporary instance of a model class, then pass it to
 * PresentationManager.HandleEvent. The feedback handler first fills App.FeedbackBot with context
 * from the current view, wizard or bookmark. The designer-tool handlers send events either through
 * the presentation manager or to the sender's ExecuteEvent, and turn AlfaDesignException into a
 * shown design error.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;
using TelbeVo;
using ZendeLin;
using SolnoLor.Common;
using System.Web;
using System.Web.Configuration;
using DevExpress.Web;
using System.IO;
using System.Web.Security;

namespace SolnoLor
{
    /// <summary>
    /// Providing the HTML associated with all elements visible in the UI.
    /// </summary>
    public partial class ApplicationContentProvider : ContentProvider
    {
#region handlers

        /// <summary>
        /// Reuses the incoming event instead of creating one: sender, type and subtype are
        /// overwritten, so the caller's original event values are lost once this runs. The event
        /// becomes an Edit action on the view named "SplashScreenEditor". Its context is a
        /// temporary instance of the class "CntxSplashScreen".
        /// </summary>
        protected void HandleEditSplashScreen(PresentationEvent e)
        {
            AlfaClass cntx = App.ModelSource.FindClassByName("CntxSplashScreen");
            // The splash screen bookmark is created before the event is rewritten and dispatched,
            // so it already exists when it is stored in the globals below.
            AppBookMark bookMark = App.CreateSplashScreenBookmark();
            AlfaButton button;

            e.Sender = App;
            e.Type = PresentationEventType.Action;     
            e.SubType = ButtonOperation.Edit;

            button = new AlfaButton("SplashScreenEditor");
            button.Operation = ButtonOperation.Edit;
            button.ApplyTo = "System";
            button.View = "SplashScreenEditor";
            // Unlike the guided navigation editor further down, which sets Transaction to false,
            // this editor opens with Transaction set to true.
            button.Transaction = true;

            e.ActionInfo = new AlfaActionInfo(button);
            e.ActionInfo.Instance = App.ModelSource.CreateTmpInstance(cntx);

            // The bookmark is placed in App.Globals under this key before HandleEvent runs, so it
            // is already in place while the presentation manager processes the action.
            App.Globals["_splash_screen_add_view_"] = bookMark;

            // Only the presentation manager handles the event here;
            // HandlePresentationManagerResponse is not called afterwards, unlike in
            // HandleGuidedNavigationFlow.
            PresentationManager.HandleEvent(e);
        }

        protected void HandleOpenFeedbackBotFromFAQBot(PresentationEvent e)
        {

        }

        protected void HandleOpenChatBotFromFAQBot(PresentationEvent e)
        {

        }


        /// <summary>
        /// When UseAria is true the whole handler does nothing. Otherwise any existing chat bot
        /// layer is removed before a new one is added under the same JsVarName key, so repeated
        /// commands replace the popup rather than stacking it.
        /// </summary>
        protected void HandleShowChatBotCommand(PresentationEvent e)
        {
            //If UseAria is true, skip standard Bot
            if (!this.UseAria)
            {
                //Remove existing ChatBotControl
                PopupContent.RemoveLayer(this, ChatBotControl.JsVarName);

                ChatBotControl bot = new ChatBotControl(this);
                // The optional "InitialText" XML attribute of the event is passed to the control
                // unchanged; no check or transformation happens here.
                String injectedText = e.XmlAttributes["InitialText"];
                bot.InitialText = injectedText; //insert initial text if present
                // Content must be built before AddLayer so that the layer receives a rendered
                // control.
                bot.CreateContent(true);

                PopupContent.AddLayer(this, bot, ChatBotControl.JsVarName);
            }
        }

        /// <summary>
        /// Follows the same remove, create, render and add sequence as the chat bot. The popup is
        /// built from App.ExternalVirtualAgent, and nothing happens when UseAria is true.
        /// </summary>
        protected void HandleShowExternalVirtualAgentCommand(PresentationEvent e)
        {
            
            //If UseAria is true, skip standard Bot
            if (!this.UseAria)
            {
                //Remove existing ExternalVirtualAgentPopup
                PopupContent.RemoveLayer(this, ExternalVirtualAgentPopup.JsVarName);

                ExternalVirtualAgentPopup agent = new ExternalVirtualAgentPopup(this, this.App.ExternalVirtualAgent);
                agent.CreateContent(true);

                PopupContent.AddLayer(this, agent, ExternalVirtualAgentPopup.JsVarName);

            }
        }


        /// <summary>
        /// The existing help bot layer is removed before the ExtendedFAQBot check. With the
        /// extended FAQ bot configured, this command therefore closes any open help bot popup and
        /// shows no new one.
        /// </summary>
        protected void HandleShowHelpBotCommand(PresentationEvent e)
        {
            
            //If UseAria is true, skip HelpBot
            if (!this.UseAria)
            {
                //Remove existing HelpBotControl
                PopupContent.RemoveLayer(this, HelpBotControl.JsVarName);

                if (App.HelpBot.ExtendedFAQBot)
                    return;

                HelpBotControl bot = new HelpBotControl(this);
                bot.CreateContent(true);
                  
                PopupContent.AddLayer(this, bot, HelpBotControl.JsVarName);

            }
        }

        /// <summary>
        /// Handles the click on Feedback DialogBot.
        /// Initiating dialog bot with parameters draws a window where the user may write about his feedback
        /// </summary>
        /// <param name="e">Event that ivoked the handler</param>
        protected void HandleShowFeedbackBotCommand(PresentationEvent e)
        {
            //If UseAria is true, skip FeedbackBot
            if (!this.UseAria)
            {
                //Remove existing FeedbackBotControl
                PopupContent.RemoveLayer(this, FeedbackBotControl.JsVarName);
                

                //'sender' parameter from the clicked instance
                String sender = e.XmlAttributes["sender"];

                // Becomes true only when the request comes from the HelpBot sender and the
                // extended FAQ bot is enabled. It decides both whether the handler may return
                // early and how FeedbackBotControl is created.
                bool useFAQbot = false;

                //determine if this request comes from FAQBot and no dialog bot is configured and used
                if (sender == "HelpBot" && App.HelpBot.ExtendedFAQBot)
                {
                    // The FAQ route without a configured feedback bot returns early below. Any
                    // other route without a feedback bot reaches the null check and shows nothing
                    // either, but only after the old layer has been removed.
                    useFAQbot = true;
                }

                //end if no dialog bot is avialable
                if (useFAQbot && App.FeedbackBot == null)
                    return;

                // All context gathering and display happen only when a feedback bot exists.
                if (App.FeedbackBot != null)
                {
                    // Initialization for the help bot runs at most once per feedback bot object,
                    // guarded by IsInitializedForHelpBot.
                    if (useFAQbot && !App.FeedbackBot.IsInitializedForHelpBot)
                        //initialize object for extended FAQ bot with all information
                        App.FeedbackBot.InitOnlyForHelpBot();

                    //default data
                    App.FeedbackBot.CurrentObject = "";
                    // These resets make sure that object, link, function and base data from an
                    // earlier opening do not carry over. CurrentView is not reset here and keeps
                    // its old value unless it is set further below.
                    App.FeedbackBot.CurrentObjectCaption = "";
                    App.FeedbackBot.CurrentLink = "";
                    App.FeedbackBot.CurrentFunctionName = "";
                    App.FeedbackBot.BaseObjectReference = null;
                    App.FeedbackBot.BaseInstance = null;

                    // The current business function supplies the default function name. The
                    // bookmark fallback can overwrite it later.
                    AlfaBFunction func = App.ModelSource.Solution.CurrentFunction;
                    // The view found here decides the path taken below. An explorer or wizard view
                    // sets currentObj directly; in every other case currentObj stays empty and the
                    // bookmark-based fallback runs.
                    AlfaView crntView = FeedbackBotCurrentView();

                    String currentObj = "";
                    String currentObjCaption = "";
                    String currentLink = "";
                                        
                    if (crntView != null)
                    {
                        // Explorer views are identified as "ViewType:Name". For example, a view
                        // named "Orders" gives "Explorer:Orders", while a name that already
                        // contains "Explorer:" is used as it is, so the prefix is never doubled.
                        if (crntView.ViewType == AlfaViewType.Explorer)
                        {
                            currentObj = crntView.Name;
                            //set extended information (is added only once)
                            if (!crntView.Name.Contains(crntView.ViewType.ToString() + ":"))
                                currentObj = crntView.ViewType.ToString() + ":" + crntView.Name;

                            currentObjCaption = crntView.Caption;
                            App.FeedbackBot.BaseObjectReference = crntView.BaseReference;
                        }
                        else
                            if (crntView.Parent != null && crntView.Parent is AlfaWizard)
                            {
                                // Wizard pages are identified as wizard and page joined by " -> ".
                                // For example, wizard "NewCustomer" with page "Step1" gives
                                // "Wizard:NewCustomer -> Step1". The caption is built the same way
                                // from both captions.
                                AlfaWizard wizard = (AlfaWizard)crntView.Parent;
                                String wizardNameName = wizard.Name;
                                if (!wizard.Name.Contains("Wizard:"))
                                    wizardNameName = "Wizard:" + wizardNameName;
                                currentObj = wizardNameName + " -> " + crntView.Name;
                                currentObjCaption = wizard.Caption + " -> " + crntView.Caption;
                                App.FeedbackBot.BaseObjectReference = crntView.BaseReference;
                            }

                        // BaseInstance is taken from any non-null view, even one that matched
                        // neither branch above; in that case currentObj is still empty and the
                        // fallback runs as well.
                        App.FeedbackBot.BaseInstance = crntView.BaseInstance;
                    }
                    // Without a current business function, CurrentFunctionName keeps the empty
                    // default set above.
                    if (func != null)
                        App.FeedbackBot.CurrentFunctionName = func.Name;

                    // Filled from the bookmark links below, but only when the fallback runs.
                    String linkToPage = "";
                    //link to page and data will be collected if no current view identified
                    if (String.IsNullOrEmpty(currentObj))
                    {
                        // Any exception in the bookmark fallback is logged at debug level and
                        // swallowed. The feedback bot is still shown, with whatever currentObj had
                        // been built up to that point.
                        try
                        {
                            // Bookmarks are generated with data only in memory.
                            // CreateCreateBookmarkForm passes false for the same flag because it
                            // builds real bookmarks.
                            AppBookMarkArray bookmarks = App.CreateBookmark(bGenerateDataOnlyInMemory: true);
                            List<AppBookmarkLink> links = App.CreateBookmarkLinks(bookmarks, true);
                            // The links and bookmarks lists are read with the same index i. Every
                            // non-null link overwrites linkToPage, currentObj and
                            // CurrentFunctionName, so the last non-null link wins. The caption is
                            // taken only from the first link, because it is assigned only while
                            // still empty.
                            for (int i = 0; i < links.Count; i++)
                            {
                                if (links[i] != null)
                                {
                                    linkToPage = links[i].Link;
                                    // A cockpit has priority over every other identifier. For
                                    // example, cockpit "Sales" gives "ObjectCockpit:Sales", and
                                    // none of the type-prefixed forms below are built.
                                    if (!String.IsNullOrEmpty(links[i].Bookmark.Cockpit))
                                        currentObj = "ObjectCockpit:" + links[i].Bookmark.Cockpit;
                                    else
                                    {
                                        // Otherwise the bookmark type becomes the prefix, for
                                        // example "Explorer:". The name is then chosen in this
                                        // order: the view, then the object view, and for explorer
                                        // bookmarks only, the explorer name or the business
                                        // function.
                                        currentObj = links[i].Bookmark.BookmarkType.ToString() + ":";
                                        if (!String.IsNullOrEmpty(bookmarks[i].View))
                                        {
                                            currentObj += links[i].Bookmark.View;
                                        }
                                        else
                                            if (!String.IsNullOrEmpty(bookmarks[i].ObjectView))
                                            {
                                                currentObj += links[i].Bookmark.ObjectView;
                                            }
                                            else
                                                if (links[i].Bookmark.BookmarkType == BookmarkType.Explorer)
                                                {
                                                    if (!String.IsNullOrEmpty(bookmarks[i].Explorer))
                                                        currentObj += links[i].Bookmark.Explorer;
                                                    else
                                                    {
                                                        // When an explorer bookmark has no explorer name,
                                                        // the name comes from its business function. A
                                                        // custom explorer is read from the function's XML
                                                        // definition, and any other function contributes its
                                                        // own name. If the function is not found, the prefix
                                                        // stays alone, for example "Explorer:".
                                                        AlfaBFunction bFnc = App.ModelSource.ViewManager.GetBusinessFunctionDef(links[i].Bookmark.Function);
                                                        if (bFnc != null)
                                                        {
                                                            if (bFnc.FunctionType == BusinessFunctionType.CustomExplorer)
                                                            {
                                                                try
                                                                {
                                                                    ExplorerDef explorer = new ExplorerDef();
                                                                    explorer.ReadXml(bFnc.XmlDef);
                                                                    // If reading the XML fails, the error is only logged
                                                                    // and currentObj keeps just its type prefix.
                                                                    currentObj += explorer.Name;
                                                                }
                                                                catch (Exception exc)
                                                                {
                                                                    LogHelper.WriteDebug(LogSubjects.Presentation, exc.Message, exc, false);
                                                                }
                                                            }
                                                            else
                                                                currentObj += bFnc.Name;
                                                        }
                                                    }
                                                }

                                        //Custom report or SV-Chart
                                        if (links[i].Bookmark.BookmarkType == BookmarkType.Report &&
                                            !String.IsNullOrEmpty(links[i].Bookmark.ReportReference))
                                        {
                                            // Report bookmarks with a report reference also get
                                            // the report's name appended. For example, with no
                                            // view or object view set, "Report:" becomes "Report:"
                                            // plus the report name. A report that cannot be found
                                            // adds nothing.
                                            AlfaReport report = App.ModelSource.ReportManager.GetReport(links[i].Bookmark.ReportReference);
                                            if (report != null)
                                            {
                                                currentObj += report.Name;
                                            }
                                        }
                                    }

                                    // A caption found from an explorer or wizard view would stop
                                    // this assignment, but the fallback only runs when no such
                                    // view identified the object. In practice, the first non-null
                                    // link supplies the caption.
                                    if (String.IsNullOrEmpty(currentObjCaption))
                                        currentObjCaption = links[i].Bookmark.Caption;

                                    // A base reference string is parsed into an AlfaReference. It
                                    // is accepted only when it is not empty and its InstanceId is
                                    // greater than 0, so a reference without a positive instance
                                    // id leaves BaseObjectReference untouched.
                                    String baseRef = links[i].Bookmark.BaseReference;
                                    if (!String.IsNullOrEmpty(baseRef))
                                    {
                                        AlfaReference aR = new AlfaReference(baseRef);
                                        if (!AlfaReference.IsNullOrEmpty(aR) && aR.InstanceId > 0)
                                        {
                                            App.FeedbackBot.BaseObjectReference = aR;
                                            // If the instance lookup returns null, BaseInstance
                                            // keeps the value it had before, for example the one
                                            // taken from the current view.
                                            AlfaInstance instance = App.ModelSource.GetInstance(aR);
                                            if (instance != null)
                                                App.FeedbackBot.BaseInstance = instance;
                                        }
                                    }

                                    // The bookmark's function name replaces the value taken from
                                    // the current business function above.
                                    App.FeedbackBot.CurrentFunctionName = links[i].Bookmark.Function;
                                }
                            }                            
                        }
                        catch (Exception exc)
                        {
                            LogHelper.WriteDebug(LogSubjects.Presentation, "HandleShowFeedbackBotCommand " + exc.Message, null, false);
                        }
                    }

                    // CurrentView is set only when some object was identified. When currentObj is
                    // empty, the feedback bot keeps whatever CurrentView it held before.
                    if (!String.IsNullOrEmpty(currentObj))
                    {
                        if (crntView != null)
                            //pass source view info to the feedback bot (is used for instance in auto screenshot taking)
                            App.FeedbackBot.CurrentView = crntView;
                        else
                            //on cockpit there is a view 'default'
                            App.FeedbackBot.CurrentView = App.CurrentView;
                    }

                    // currentObj can still be empty here if neither the view nor the bookmarks
                    // identified anything. In that case the empty string is what gets stored.
                    App.FeedbackBot.CurrentObject = currentObj;
                    App.FeedbackBot.CurrentObjectCaption = currentObjCaption;
                    App.FeedbackBot.CurrentLink = "INTERNAL_TBD";

                    // useFAQbot is passed to the control, so the popup knows whether it was opened
                    // from the extended FAQ bot.
                    FeedbackBotControl bot = new FeedbackBotControl(this, useFAQbot);
                    bot.CreateContent(true);

                    PopupContent.AddLayer(this, bot, FeedbackBotControl.JsVarName);
                }
            }
        }

        protected void HandleShowHelpAssistantCommand(PresentationEvent e)
        {
            // The clicked button is looked up by the event's ButtonId in the main slide-in. Its
            // ApplyTo value is the key used to find the automated help entry.
            AlfaButton button = App.MainSlideIn.GetButtonById(e.ButtonId);
            AutomatedHelp.HelpEntry hw = PresentationManager.GetAutomatedHelpUrl(button.ApplyTo);

            ShowAutomatedHelp(hw); 
        }

        protected void HandleShowBroadcastMessageCommand(PresentationEvent e)
        {
            this.ShowHideBroadcastMessage();
        }

        /// <summary>
        /// A non-empty "_au" attribute marks an automated window. It decides whether the window
        /// goes onto the window stack and whether errors from CreateView are rethrown.
        /// </summary>
        protected void HandleShowSecondaryViewCommand(PresentationEvent e)
        {
            bool addToWindowStack = !String.IsNullOrEmpty(e.XmlAttributes["_au"]);
            int addtotop = 0;

            if (addToWindowStack)
            {
                // "_addtotop" is read only for automated windows. A value that does not parse as
                // an integer falls back to 0; for example, "1" gives 1 and "abc" gives 0.
                if (!int.TryParse(e.XmlAttributes["_addtotop"], out addtotop))
                    addtotop = 0;
            }

            // Secondary views are reset before the button lookup, so earlier secondary view state
            // is discarded before the new view is built.
            App.MainSlideIn.ResetSecondaryViews();

            AlfaButton button = App.MainSlideIn.GetButtonById(e.ButtonId);
            SecondaryView srView = SecondaryView.GetFromButton(button);
            try
            {
                // For an automated window, a failure here is swallowed. When the view was not
                // created, the null check on srView.View below then skips showing any window.
                srView.CreateView();
            }
            catch (Exception e1)
            {
                //dont propagate the exception is thid is an automated window
                if (!addToWindowStack)
                    throw e1;
            }

            if (srView.View != null)
            {
                AlfaGuiScheme.AutomatedHelpWindowSkin window = App.ModelSource.GuiScheme.GetWinSkinForSecondaryViewRow(srView.SecondaryViewDefDef.Role);
                AlfaGuiScheme.AutomatedHelpWindowPos position = new AlfaGuiScheme.AutomatedHelpWindowPos(AutomatedHelpOwner.Default);
                position.WindowPos = srView.SecondaryViewDefDef.Position;
                // The configured size is enlarged to make room for the window frame. For example,
                // a 600 by 400 definition gives a 624 by 428 window.
                position.Width = srView.SecondaryViewDefDef.Width + 24;  //add borders
                position.Height = srView.SecondaryViewDefDef.Height + 28; // window header

                ShowPopupViewWindow(srView.View, Tr.TranslateMM(srView.SecondaryViewDefDef.Caption), window.WinClass, position, addToWindowStack, addtotop);

                //after close the secondary view force focus on the cockpit nstances grid
                String to_refocus = e.XmlAttributes["to_refocus"];
                if (!String.IsNullOrEmpty(to_refocus))
                {
                    // The control id is JavaScript-string-encoded before it goes into the script,
                    // so quotes inside it cannot end the string literal. 200 is the delay argument
                    // passed to the client-side focus call.
                    String formatToRefocus = String.Format("ViewUtil.SetFocusControlByIdTimedout('{0}', 200)", HttpUtility.JavaScriptStringEncode(to_refocus));
                    AddContentObject("", null, formatToRefocus);
                }
            }
        }

        /// <summary>
        /// Unlike the chat bot handler, UseAria here only skips removing the old layer. The control
        /// is still created and added in every case.
        /// </summary>
        protected void HandleShowMyLastEventFeedbackBotCommand(PresentationEvent e)
        {
            //If UseAria is true, skip standard Bot
            if (!this.UseAria)
            {
                //Remove existing 
                PopupContent.RemoveLayer(this, MyLastEventFeedbackBotControl.JsVarName);
            }

            // The slide-in feedback state is reset, then today's events are checked, and only then
            // is the control built. The check therefore runs before the control creates its
            // content.
            App.MainSlideIn.ResetMyLastEventFeedback();

            App.VisibleResponseBot.ChechForTodaysEvents(null, false);

            MyLastEventFeedbackBotControl bot = new MyLastEventFeedbackBotControl(this);
            bot.CreateContent(true);

            PopupContent.AddLayer(this, bot, MyLastEventFeedbackBotControl.JsVarName);
        }

        /// <summary>
        /// Follows the same pattern as the last-event feedback handler. UseAria only skips removing
        /// the old layer, and the event feedback state in the slide-in is reset before the control
        /// is built.
        /// </summary>
        protected void HandleShowEventFeedbackCommand(PresentationEvent e)
        {
            //If UseAria is true, skip standard Bot
            if (!this.UseAria)
            {
                //Remove existing 
                PopupContent.RemoveLayer(this, VisibleResponseBotControl.JsVarName);
            }

            App.MainSlideIn.ResetEventFeedback();

            AlfaGuiScheme.AutomatedHelpWindowSkin skin = App.ModelSource.GuiScheme.GetWinSkin(AlfaGuiScheme.AutomatedWinSkinType.EventFeedback);
            AlfaGuiScheme.AutomatedHelpWindowPos position = App.ModelSource.GuiScheme.GetAutWinPos(AutomatedHelpOwner.EventFeedback);

            VisibleResponseBotControl bot = new VisibleResponseBotControl(this);
            bot.CreateContent(true);

            PopupContent.AddLayer(this, bot, VisibleResponseBotControl.JsVarName);
        }

        /// <summary>
        /// Same structure for feedback on the same object. The slide-in state is reset before the
        /// control is created, and the popup is added whatever the value of UseAria.
        /// </summary>
        protected void HandleShowFeedbackForObjectCommand(PresentationEvent e)
        {
            //If UseAria is true, skip standard Bot
            if (!this.UseAria)
            {
                //Remove existing 
                PopupContent.RemoveLayer(this, FeedbackSameObjectBotControl.JsVarName);
            }

            App.MainSlideIn.ResetFeedbackForObject();

            AlfaGuiScheme.AutomatedHelpWindowSkin skin = App.ModelSource.GuiScheme.GetWinSkin(AlfaGuiScheme.AutomatedWinSkinType.CheckFeedbackObject);
            AlfaGuiScheme.AutomatedHelpWindowPos position = App.ModelSource.GuiScheme.GetAutWinPos(AutomatedHelpOwner.CheckFeedbackObject);

            FeedbackSameObjectBotControl bot = new FeedbackSameObjectBotControl(this);
            bot.CreateContent(true);

            PopupContent.AddLayer(this, bot, FeedbackSameObjectBotControl.JsVarName);
        }

        /// <summary>
        /// With bPlay set, a guided navigation player is added under the key it reports itself, and
        /// no earlier layer is removed first. Without it, the event is rewritten into an Edit
        /// action on the usage tracking editor, with Transaction set to false.
        /// </summary>
        protected void HandleGuidedNavigationFlow(PresentationEvent e, bool bPlay = false)
        {
            if (bPlay)
            {
                GuidedNavigationControl bot = new GuidedNavigationControl(this);
                bot.CreateContent(true);

                PopupContent.AddLayer(this, bot, bot.GetJsVarName());
            }
            else
            {

                AlfaClass cntx = App.ModelSource.FindClassByName("ALFA_PRES_USAGE_TRACKING");
                AlfaButton button;

                e.Sender = App;
                e.Type = PresentationEventType.Action;
                e.SubType = ButtonOperation.Edit;

                button = new AlfaButton("ALFA_PRES_USAGE_TRACKING");
                button.Operation = ButtonOperation.Edit;
                button.ApplyTo = "System";
                button.View = "ALFA_PRES_USAGE_TRACKING_Editor";
                button.Transaction = false;

                e.ActionInfo = new AlfaActionInfo(button);
                e.ActionInfo.Instance = App.ModelSource.CreateTmpInstance(cntx);

                // Recording is toggled and the record tool is shown before the event is
                // dispatched, on every call made without bPlay.
                App.ModelSource.UserActivityTracking.ToggleRecording();
                App.ShowGuidedNavRecordTool();

                // Unlike HandleEditSplashScreen, the response is also processed here, right after
                // the presentation manager has handled the event.
                PresentationManager.HandleEvent(e);
                HandlePresentationManagerResponse(e);

            }
        }

        /// <summary>
        /// The order matters. The main model source is reread first, then swapped into this
        /// session's sub-session manager, and only then are the guide page menu, the feedback bot
        /// and the page rebuilt, so that they read the new model.
        /// </summary>
        protected virtual void RereadMM(PresentationEvent ev)
        {

            AlfaWebApplication.RereadMainModelSource("");

            SubSessionManager sessionManager = SubSessionManager.GetFromSession(session);
            sessionManager.ReplaceMainModelSource(AlfaWebApplication.MainMS);
            
            App.CreateGudePageMenuFromProfile();

            if (this.App.FeedbackBot != null)
            {
                App.FeedbackBot.Refresh();
            }

            Reload();
        }

        /// <summary>
        /// Throws a translated exception when no user is set or when no bookmarks could be created.
        /// The bookmarks are generated with in-memory-only set to false.
        /// </summary>
        protected void CreateCreateBookmarkForm()
        {
            if (this.PresentationManager.ModelSource.User == null)
                throw new Exception(Tr.Translate("User not defined!"));

            AppBookMarkArray bookmarks = App.CreateBookmark(bGenerateDataOnlyInMemory: false);
            if (bookmarks.Count == 0)
                throw new Exception(Tr.Translate("Cannot create bookmark."));

            CreateBookmarkForm bookmarkForm = new CreateBookmarkForm(this);
            bookmarkForm.Bookmarks = bookmarks;
            // The tab index grows with the modal level, so stacked dialogs use separate ranges.
            // For example, level 0 gives 1 times 3000 plus 4000, which is 7000, and level 1 gives
            // 10000.
            bookmarkForm.TabIndex = (PresentationManager.ModalLevel + 1) * 3000 + 4000;
            bookmarkForm.CreateContent(true);

            ModalDialogForm.ShowDialog(this, bookmarkForm);
        }

        /// <summary>
        /// Acts only when the sender is a property grid; any other sender gets null back. The event
        /// is returned only in the Edit-action case, and a design error handles the page event,
        /// shows the error and returns null.
        /// </summary>
        protected virtual PresentationEvent HandlePropertyGridEvent(PresentationEvent ev)
        {
            AlfaPresentationPropertyGrid pgrid = ev.Sender as AlfaPresentationPropertyGrid;
            if (pgrid != null)
            {
                try
                {
                    // The grid runs the event first. If it turns the event into an Edit action,
                    // the event is passed on to the presentation manager and its response is
                    // processed.
                    pgrid.ExecuteEvent(ev);
                    //in case of explorer property grid in GridView, simulate DoubleClick on the grid and open the popup (RT 122450)
                    if (ev.Type == PresentationEventType.Action && ev.SubType == ButtonOperation.Edit)
                    {
                        this.PresentationManager.HandleEvent(ev);
                        this.HandlePresentationManagerResponse(ev);
                        return ev;
                    }
                }
                catch (AlfaDesignException exc)
                {
                    PropertyGridControl.HandlePageEvent(this, pgrid, ev);
                    this.ShowDesignError(exc);
                    return null;
                }
                

                
                // A member with a custom editor and a configured web view opens that view as an
                // Edit action. "PropertyGrid_StopEdit" is passed in the XML attributes, and a
                // temporary "CntxDummy" instance is attached only if that class exists. On this
                // path PropertyGridControl.HandlePageEvent is not called.
                if (pgrid.CurrentMember != null && pgrid.CurrentMember.MemberAttribute.DesignEditorType == AlfaPropGridEditorTypes.Custom)
                {
                    String view = pgrid.CurrentMember.MemberAttribute.EditorWeb;
                    if (!String.IsNullOrEmpty(view))
                    {
                        ev.Type = PresentationEventType.Action;
                        ev.SubType = ButtonOperation.Edit;

                        AlfaButton button = new AlfaButton();
                        button.Transaction = false;
                        button.Operation = ButtonOperation.Edit;

                        ev.ActionInfo = new AlfaActionInfo(button);
                        ev.ActionInfo.View = view;
                        ev.XmlAttributes["cmd"] = "PropertyGrid_StopEdit"; //pass command into xmlAttributes
                        AlfaClass cntx = App.ModelSource.FindClassByName("CntxDummy");
                        if (cntx != null)
                            ev.ActionInfo.Instance = App.ModelSource.CreateTmpInstance(cntx);

                        PresentationManager.HandleEvent(ev);
                        ev = HandlePresentationManagerResponse(ev);

                        return null;
                    }
                }
                else
                {
                    // For every other member the grid page event is handled normally. A splash
                    // screen builder owner whose response has GridEvSource set then gets the event
                    // retyped as a builder command, so that its tool buttons are rendered too.
                    PropertyGridControl.HandlePageEvent(this, pgrid, ev);

                    //render btn
                    if (pgrid.GridOwner != null && pgrid.GridOwner is AlfaPresentationSplashScreenBuilder)
                    {
                        AlfaPresentationSplashScreenBuilder splashScreenBuilder = pgrid.GridOwner as AlfaPresentationSplashScreenBuilder;
                        if (splashScreenBuilder.Resp.GridEvSource)
                        {
                            ev.Type = PresentationEventType.SplashScreenBulder_Cmd;
                            ev.Sender = pgrid.GridOwner;
                            HandlePresentationManagerResponse(ev); //render also the tool buttons                           
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Action events go through the presentation manager and other events go to the sender's
        /// ExecuteEvent. The Edit check reads the event after that first dispatch, so an Edit
        /// action reaches HandleEvent twice. Returns the event on success and null after a design
        /// error; other exceptions propagate.
        /// </summary>
        protected virtual PresentationEvent HandleAQLBuiderEvent(PresentationEvent ev)
        {
            PresentationEvent respPrEv = null;
            try
            {
                //Cockpit action button can start AQL Builder, PM must be utilised
                if (ev.Type == PrideRen.PresentationEventType.Action)
                {
                    this.PresentationManager.HandleEvent(ev);
                }
                else
                {
                    ev.Sender.ExecuteEvent(ev);
                }

                //in case of explorer property grid in GridView, simulate DoubleClick on the grid and open the popup (RT 122450)
                if (ev.Type == PresentationEventType.Action && ev.SubType == ButtonOperation.Edit)
                {
                    this.PresentationManager.HandleEvent(ev);
                }


                HandlePresentationManagerResponse(ev);
                respPrEv = ev;
            }
            catch (AlfaDesignException exc)
            {
                this.ShowDesignError(exc);
            }
            return respPrEv;
        }

        /// <summary>
        /// All work is done by CardsViewControl; null is always returned.
        /// </summary>
        protected virtual PresentationEvent HandleCardsViewCommand(PresentationEvent ev)
        {
            CardsViewControl.ExecuteCommand(this, ev);
            return null;
        }

        /// <summary>
        /// Uses the same dispatch, Edit forwarding and design-error handling as the AQL builder
        /// handler, here for the class property selector.
        /// </summary>
        protected virtual PresentationEvent HandleClassPropSelectorEvent(PresentationEvent ev)
        {
            PresentationEvent respPrEv = null;
            try
            {
                //For Variable Browser, Property Browser, same as for AQL Builder handling
                if (ev.Type == PresentationEventType.Action)
                {
                    this.PresentationManager.HandleEvent(ev);
                }
                else
                {
                    ev.Sender.ExecuteEvent(ev);
                }

                //in case of explorer property grid in GridView, simulate DoubleClick on the grid and open the popup (RT 122450)
                if (ev.Type == PresentationEventType.Action && ev.SubType == ButtonOperation.Edit)
                {
                    this.PresentationManager.HandleEvent(ev);
                }


                HandlePresentationManagerResponse(ev);
                respPrEv = ev;
            }
            catch (AlfaDesignException exc)
            {
                this.ShowDesignError(exc);
            }
            return respPrEv;
        }

        /// <summary>
        /// Uses the same dispatch as the AQL builder and class property selector handlers, here for
        /// splash screen builder events.
        /// </summary>
        protected virtual PresentationEvent HandleSplashScreenBuiderEvent(PresentationEvent ev)
        {
            PresentationEvent respPrEv = null;
            try
            {
                //For Variable Browser, Property Browser  same as for AQL Builder Handling
                if (ev.Type == PresentationEventType.Action)
                {
                    this.PresentationManager.HandleEvent(ev);
                }
                else
                {
                    ev.Sender.ExecuteEvent(ev);
                }

                //in case of explorer property grid in GridView, simulate DoubleClick on the grid and open the popup (RT 122450)
                if (ev.Type == PresentationEventType.Action && ev.SubType == ButtonOperation.Edit)
                {
                    this.PresentationManager.HandleEvent(ev);
                }

                HandlePresentationManagerResponse(ev);
                respPrEv = ev;
            }
            catch (AlfaDesignException exc)
            {
                this.ShowDesignError(exc);
            }
            return respPrEv;
        }

        protected void CreateHelpSearchForm()
        {
            HelpSearchForm helpSearchForm = new HelpSearchForm(this);
            // The help forms use an offset of 1000 instead of the bookmark form's 4000. For
            // example, modal level 0 gives 4000 and level 1 gives 7000.
            helpSearchForm.TabIndex = (PresentationManager.ModalLevel + 1) * 3000 + 1000;
            helpSearchForm.CreateContent(true);

            ModalDialogForm.ShowDialog(this, helpSearchForm);
        }

        protected void CreateHelpSelectorForm()
        {
            HelpSelectorForm helpSelectorForm = new HelpSelectorForm(this);
            helpSelectorForm.TabIndex = (PresentationManager.ModalLevel + 1) * 3000 + 1000;
            helpSelectorForm.CreateContent(true);

            ModalDialogForm.ShowDialog(this, helpSelectorForm);
        }

        protected void ShowExpandHelp()
        {
            // Path.Combine may join with backslashes, so they are replaced with forward slashes to
            // form a URL. For example, a help path "Docs\Help" gives
            // "Docs/Help/help/eXpand/index.html".
            String urlToLoad = System.IO.Path.Combine(AlfaHelpManager.GetHelpPath(App.ModelSource, false), "help/eXpand/index.html").Replace("\\", "/");
            PresentationEvent ev = new PresentationEvent();
            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.NavigateToExternalUrl;
            ev.Arg = urlToLoad;
            ev.NewTab = 1; //in new tag
            // The navigation event is put into the response rather than handled here. NewTab set
            // to 1 asks for the URL to open in a new tab.
            PutEventIntoResponce(ev);
        }
#endregion
    }
}
