/*
 * Builds the feedback popup window and the HTML for all its tabs: FAQ answer votes, a page that
 * shows an update title and message, a feedback home page, a specific-feedback form with a star
 * rating, and a contact form. The constructors take the bot client from the owner's app and choose
 * the tab to open first. AddEmbededScripts passes that tab, the script variable name and the
 * control ID to a client-side FeedbackBot object. CreateInnerView puts the content built by the
 * static CreateFeedContent into a full-size feed div. UpdateFeed later rebuilds the same content
 * with a message and sends it to the owner keyed by that div's ID.
 */
namespace TelbeVo
{
    using QuanoLix;
    using static QuanoLix.AlfaGuiScheme;
    using AlfaCore;
    using PrideRen;
    using PrideRen.FeedbackBot;
    using PrideRen.Html;
    using System;
    using System.Collections.Generic;
    using System.Web;



    /// <summary>
    /// Popup window with the help-bot skin. It keeps the bot client, its conversations and the
    /// first tab chosen at construction. The overrides below give the base window its key, ID,
    /// caption, position, embedded scripts and inner view.
    /// </summary>
    public class FeedbackBotControl: AutomatedPopupWindow
    {
        /// <summary>
        /// Key that GetWindowKey returns for this popup; it is a public constant, so it can be read
        /// without an instance.
        /// </summary>
        public const string WindowKey = "key_feedback_bot_win";

        /// <summary>
        /// Bot client read from owner.App in both constructors, where it supplies conv and the
        /// default tab lookup.
        /// </summary>
        private FeedbackBotClient feedbackBot = null;
        /// <summary>
        /// Conversation list read from the bot once at construction; CreateInnerView passes it on
        /// to CreateFeedContent.
        /// </summary>
        private List<IFeedbackConversation> conv = null;

        /// <summary>
        /// FAQ vote mode flag. Only the constructors use it to pick defaultTab, so changing it
        /// later through VoteFAQ leaves the chosen tab as it was.
        /// </summary>
        private bool bIsVoteFAQ = false;
        public bool VoteFAQ { get { return bIsVoteFAQ; } set { bIsVoteFAQ = value; } }

        /// <summary>
        /// Tab the client opens first. It must match one of the div IDs that CreateFeedContent
        /// builds: last_faq_vote, thanks, give_feedback, specific_feedback or contact. It keeps
        /// "give_feedback" when the lookup in a constructor throws.
        /// </summary>
        private string defaultTab = "give_feedback";

        /// <summary>
        /// Non-vote constructor. It always clears the vote flag and asks the home page config for
        /// its default tab with false. Any exception along
        /// feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage, including a
        /// null reference in that chain, is swallowed, so construction still succeeds with the
        /// "give_feedback" default.
        /// </summary>
        public FeedbackBotControl(IContentProvider anOwner) : base(anOwner, AutomatedWinSkinType.HelpBot)
        {
            feedbackBot = owner.App.FeedbackBot;

            // CSS class for the whole popup; the inner view adds its own class "fb_main" to the
            // parent it receives.
            AddClass("feedback_bot_control");

            conv = feedbackBot.Conversations;
            bIsVoteFAQ = false;
            try
            {
                defaultTab = feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.DefaultTab(bIsVoteFAQ);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Vote-aware constructor. With bIsFAQVote true, the first tab is fixed to "last_faq_vote",
        /// the ID of the vote div in CreateFeedContent, and the home page config is not read at
        /// all. With false it does the same lookup as the other constructor.
        /// </summary>
        public FeedbackBotControl(IContentProvider anOwner,bool bIsFAQVote) : base(anOwner, AutomatedWinSkinType.HelpBot)
        {
            feedbackBot = owner.App.FeedbackBot;

            AddClass("feedback_bot_control");

            conv = feedbackBot.Conversations;
            bIsVoteFAQ = bIsFAQVote;
            try
            {
                // Only the else branch can throw here; the empty catch then leaves defaultTab at
                // "give_feedback".
                if (bIsVoteFAQ)
                    defaultTab = "last_faq_vote";
                else
                    defaultTab = feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.DefaultTab(bIsVoteFAQ);
            }
            catch (Exception)
            { }
        }


        /// <summary>
        /// Name of the page-wide script variable. It appears in every onclick handler that
        /// CreateFeedContent writes and in the variable that AddEmbededScripts declares, so
        /// changing it here changes both sides together.
        /// </summary>
        public static string JsVarName { get { return "js_feedback_bot_popup"; } }

        /// <summary>
        /// Fixed base value of 10000; CreateFeedContent adds 101 to it and gets 10101.
        /// </summary>
        public static int OptTabIndex { get { return 10000; } }

        /// <summary>
        /// Emits the script that creates the client object: a newline, then for example
        /// js_feedback_bot_popup= new FeedbackBot("js_feedback_bot_popup","&lt;control
        /// ID&gt;","give_feedback");, followed by whatever GetEmbededScripts returns. The owner
        /// receives the whole text with an empty key and no control.
        /// </summary>
        protected override void AddEmbededScripts()
        {
            string varName = GetJsVarName();
            string aScript = Environment.NewLine + varName + "= new FeedbackBot(\"" + varName + "\",\"" + this.ID + "\",\"" + defaultTab + "\");";
            aScript += GetEmbededScripts();

            owner.AddContentObject("", null, aScript);
        }

        /// <summary>
        /// Reads the position stored for the HelpBot owner in the GUI scheme of the current model
        /// source, so the scheme decides where the window is placed.
        /// </summary>
        protected override AutomatedHelpWindowPos GetWindowPos()
        {
            AlfaGuiScheme scheme = owner.ModelSource.GuiScheme;
            AutomatedHelpWindowPos aPos = scheme.GetAutWinPos(AutomatedHelpOwner.HelpBot);
            return aPos;
        }
        /// <summary>
        /// Caption text, passed through Tr.Translate so it follows the user's language.
        /// </summary>
        protected override string GetCaptionText()
        {
            return Tr.Translate("Feedback Bot");
        }
        /// <summary>
        /// ID of this popup; GetFeedId returns the same text with "_feed" added for the div inside
        /// it.
        /// </summary>
        protected override string GetId() { return "_help_bot_popup"; }
        /// <summary>
        /// Static, so the instance method CreateInnerView and the static UpdateFeed both get the
        /// same ID: the first sets it on the feed div, the second sends new content keyed by it.
        /// </summary>
        protected static string GetFeedId() { return "_help_bot_popup_feed"; }

        /// <summary>
        /// Instance access to the static JsVarName, used by AddEmbededScripts.
        /// </summary>
        public override string GetJsVarName() { return JsVarName; }

        protected override string GetWindowKey() { return WindowKey; }
        /// <summary>
        /// Marks the parent with the main class and adds one feed div whose four offsets are all
        /// 0px, so it fills the parent. Its ID comes from GetFeedId, which UpdateFeed later uses as
        /// the key for new content. The tab content comes from CreateFeedContent without update
        /// texts, so the container gets is_update="0".
        /// </summary>
        protected override void CreateInnerView(GenericControl aViewParent)
        {
            aViewParent.AddClass("fb_main");

            GenericControl hb_feed = aViewParent.CreateControl("div");
            hb_feed.ID = GetFeedId();
            hb_feed.AddClass("fb_feed_div");

            hb_feed.Style["top"] = "0px";
            hb_feed.Style["bottom"] = "0px";
            hb_feed.Style["left"] = "0px";
            hb_feed.Style["right"] = "0px";

            GenericControl aFCont = CreateFeedContent(owner,conv);
            hb_feed.Controls.Add(aFCont);

        }

        /// <summary>
        /// Creates a bookmark of the current app state and the links for it, then returns the link
        /// of the last non-null entry. For entries [A, null, B] it returns B, and for [A, null] it
        /// returns A. An empty list or one with only nulls gives "". On an exception the catch
        /// swallows it and the method returns whatever link had been found before the failure, or
        /// "".
        /// </summary>
        static public string GetBookmarkLink(IContentProvider anOwner)
        {
            string aLink = "";
            try
            {
                AlfaCore.AppBookMarkArray bookMark = anOwner.App.CreateBookmark(bGenerateDataOnlyInMemory: false);
                List<AlfaCore.AppBookmarkLink> BookMarkLinks = anOwner.App.CreateBookmarkLinks(bookMark, false);

                for (int i = 0; i < BookMarkLinks.Count; i++)
                {
                    if (BookMarkLinks[i] != null)
                    {
                        aLink = BookMarkLinks[i].Link;
                    }
                }
            }
            catch (Exception)
            {

            }

            return aLink;
        }

        /// <summary>
        /// Builds the whole tab set as one detached div and returns it; the caller decides where it
        /// goes. It runs both when the window is first built and from UpdateFeed, and as a static
        /// method it reads everything again from anOwner.App.FeedbackBot. The order of sections
        /// matters: the FAQ vote section resolves the bot's "INTERNAL_TBD" link before the later
        /// sections read CurrentLink. A non-empty message or title marks the container as an update
        /// and fills the thanks div.
        /// </summary>
        public static GenericControl CreateFeedContent(IContentProvider anOwner, List<IFeedbackConversation> conv, string updateMessage = null, string updateMessageTitle=null)
        {
            var feedbackBot = anOwner.App.FeedbackBot;
            string generalEmail = anOwner.App.FeedbackBot.GeneralEmail;
            //je suis appelé d'ailleurs aussi (par UpdateFeed)
            int iOptTabIndex = OptTabIndex + 101;

            GenericControl container = new GenericControl(anOwner, "div");
            container.ClassName = "container";
            container.Style["width"] = "100%";

            // Example: updateMessage "Saved" with a null title still gives is_update "1"; only
            // null or empty values for both give "0".
            if(!string.IsNullOrEmpty(updateMessage) || !string.IsNullOrEmpty(updateMessageTitle))
            {
                container.Attributes["is_update"] = "1";
            }
            else
                container.Attributes["is_update"] = "0";

            // Logo choice, in this order. First comes the current scheme's login logo. Otherwise
            // the model source's custom logo path and location are used, or the main model
            // source's pair when that path is exactly "". The path is used only when it is
            // non-empty and its location is LoginScreen; otherwise a system icon is used. A null
            // path from the model source does not trigger the fallback to the main source and ends
            // at the system icon.
            string sImageVal = "";
            #region "Logo"
            if (!string.IsNullOrEmpty(AlfaGuiScheme.CurrentScheme.LoginLogoRelPath))
                sImageVal = AlfaGuiScheme.CurrentScheme.LoginLogoRelPath;
            else
            {
                string sLogoPath = anOwner.ModelSource.GuiScheme.CustomLogoRelPath;
                CustomLogoLocation c_logo_location = anOwner.ModelSource.Alias.CustomLogoLocation;
                if (sLogoPath == "")
                {
                    sLogoPath = anOwner.MainModelSource.GuiScheme.CustomLogoRelPath;
                    c_logo_location = anOwner.MainModelSource.Alias.CustomLogoLocation;
                }
                else
                {
                    c_logo_location = anOwner.ModelSource.Alias.CustomLogoLocation;
                }

                if (!string.IsNullOrEmpty(sLogoPath) && c_logo_location == CustomLogoLocation.LoginScreen)
                    sImageVal = sLogoPath;
                else
                    sImageVal = AlfaRunTimeEnv.GetSystemIconFullPath("BriritorSAGLoginLogo.PNG");

            }
            #endregion
            // The chosen path becomes the src of every logo image below, on the thanks, home and
            // contact tabs.
            string sImageLogo = sImageVal;

            // FAQ vote tab. Its ID "last_faq_vote" is the first tab that the vote-mode constructor
            // opens.
            GenericControl d_last_faq_vote = container.CreateControl("div");
            d_last_faq_vote.ID = "last_faq_vote";
            d_last_faq_vote.ClassName = "tabcontent";

            GenericControl gFAQVoteP = d_last_faq_vote.CreateControl("p");
            gFAQVoteP.ClassName = "title";
            gFAQVoteP.InnerText = Tr.Translate("Were the FAQ bot's answers to these questions helpful?");

            GenericControl gFAQTable = d_last_faq_vote.CreateControl("table");
            gFAQTable.ClassName = "table_vote_faq";

            GenericControl gimgUp;

            // Session value copied onto both thumb images of each row; it is the empty string for
            // every row.
            string session = "";

            // Each entry of this dictionary becomes one table row: the question text in a
            // paragraph whose ID is the key, then a thumbs-down cell and a thumbs-up cell. For a
            // key whose text is K, the row holds the IDs K, K_-1 and K_1.
            Dictionary<AlfaReference, string> dicFAQVoteData = new Dictionary<AlfaReference, string>();

            foreach (KeyValuePair<AlfaReference, string> kvp in dicFAQVoteData)
            {
                GenericControl gFAQTr = gFAQTable.CreateControl("tr");

                gFAQVoteP = gFAQTr.CreateControl("td");
                gFAQVoteP = gFAQVoteP.CreateControl("p");

                gFAQVoteP.InnerText = kvp.Value;
                gFAQVoteP.ID = kvp.Key.ToString();

                gFAQVoteP = gFAQTr.CreateControl("td");
                // Thumbs-down image. Its ID ends in "_-1", its class is "image-thumbs down" and
                // its next_class names the opposite thumb. The clicked attribute starts as
                // "false", and onclick passes the element itself to ImageClicked on the client
                // object.
                gimgUp = gFAQVoteP.CreateControl("img");
                gimgUp.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("satisfaction_thumbs_gr_2", AlfaIconType.Small);
                gimgUp.Attributes["title"] = Tr.Translate("no");
                gimgUp.Attributes["alt"] = Tr.Translate("no");
                gimgUp.Attributes["clicked"] = "false";
                gimgUp.Attributes["onclick"] = JsVarName + ".ImageClicked(this)";
                gimgUp.ClassName = "image-thumbs down";
                gimgUp.Attributes["next_class"] = "image-thumbs up";
                gimgUp.ID = kvp.Key.ToString() + "_-1";
                gimgUp.Attributes["session"] = session;

                gFAQVoteP = gFAQTr.CreateControl("td");
                // Thumbs-up image, the mirror of the one above: its ID ends in "_1", its class is
                // "image-thumbs up" and its next_class is "image-thumbs down".
                gimgUp = gFAQVoteP.CreateControl("img");
                gimgUp.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("satisfaction_thumbs_gr_1", AlfaIconType.Small);
                gimgUp.Attributes["title"] = Tr.Translate("yes");
                gimgUp.Attributes["alt"] = Tr.Translate("yes");
                gimgUp.Attributes["clicked"] = "false";
                gimgUp.Attributes["session"] = session;

                gimgUp.Attributes["onclick"] = JsVarName + ".ImageClicked(this)";
                gimgUp.ClassName = "image-thumbs up";
                gimgUp.Attributes["next_class"] = "image-thumbs down";
                gimgUp.ID = kvp.Key.ToString() + "_1";
            }

            // Button row below the vote table. Send calls SendFAQVotes and "Skip questions" calls
            // DontAskFAQVotes on the client object.
            GenericControl gFAQTableButtons = d_last_faq_vote.CreateControl("table");
            gFAQTableButtons.ClassName = "table_buttons";
            GenericControl gFAQTableTr = gFAQTableButtons.CreateControl("tr");

            GenericControl gFAQVoteBtn = gFAQTableTr.CreateControl("td");

            gFAQVoteBtn = gFAQVoteBtn.CreateControl("button");
            gFAQVoteBtn.ClassName = "send-button";
            gFAQVoteBtn.Attributes["onclick"] = JsVarName + ".SendFAQVotes()";
            gFAQVoteBtn.InnerText = Tr.Translate("Send");
            // Hover styling from FeedbackInfo. The base fore and back colors go into the button's
            // style and into an onmouseleave script that restores them; the hover colors go only
            // into onmouseenter. The ?. operator lets this run when FeedbackInfo is null, and then
            // both scripts stay empty and neither attribute is set. Example: Forecolor "white" and
            // MouseoverBackcolor "navy" give onmouseleave "this.style.color='white';" and
            // onmouseenter "this.style.backgroundColor='navy';".
            string BtnOnMouseLeave = "";
            string BtnOnMouseEnter = "";
            if (!string.IsNullOrEmpty(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo?.Forecolor))
            {
                BtnOnMouseLeave = "this.style.color='" + feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Forecolor + "';";
                gFAQVoteBtn.Style["color"] = feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Forecolor;
            }
            if (!string.IsNullOrEmpty(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo?.Backcolor))
            {
                BtnOnMouseLeave += "this.style.backgroundColor='" + feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Backcolor + "';";
                gFAQVoteBtn.Style["background-color"] = feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Backcolor;
            }

            if (!string.IsNullOrEmpty(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo?.MouseoverBackcolor))
            {
                BtnOnMouseEnter = "this.style.backgroundColor='" + feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.MouseoverBackcolor + "';";
            }
            if (!string.IsNullOrEmpty(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo?.MouseoverForecolor))
            {
                BtnOnMouseEnter += "this.style.color='" + feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.MouseoverForecolor + "';";
            }

            // Each event attribute is written only when at least one color added text to its
            // script.
            if (!string.IsNullOrEmpty(BtnOnMouseEnter))
                gFAQVoteBtn.Attributes["onmouseenter"] = BtnOnMouseEnter;

            if (!string.IsNullOrEmpty(BtnOnMouseLeave))
            {
                gFAQVoteBtn.Attributes["onmouseleave"] = BtnOnMouseLeave;
            }

            // The second button gets the same class but no colors or hover scripts.
            gFAQVoteBtn = gFAQTableTr.CreateControl("td");
            gFAQVoteBtn = gFAQVoteBtn.CreateControl("button");
            gFAQVoteBtn.ClassName = "send-button";
            gFAQVoteBtn.Attributes["onclick"] = JsVarName + ".DontAskFAQVotes()";
            gFAQVoteBtn.InnerText = Tr.Translate("Skip questions");

            // A second row in the vote table holds hidden inputs that describe where the user is.
            // Each one carries its data in its ID rather than in a value attribute, so anything
            // reading them must look at the id.
            gFAQTableTr = gFAQTable.CreateControl("tr");
            GenericControl gFAQVoteTd = gFAQTableTr.CreateControl("td");

            // Current-view checkbox. When the bot has a CurrentObject, the ID becomes that object
            // and aCaption its caption, and the box stays checked. Otherwise it is unchecked, its
            // caption is empty and its ID stays "". Whichever branch runs, the two statements
            // after it hide both the checkbox and its label.
            GenericControl gFAQKeepOpenCheck = gFAQVoteTd.CreateControl("input");
            gFAQKeepOpenCheck.ClassName = "fb_current_view";
            gFAQKeepOpenCheck.Attributes["type"] = "checkbox";
            gFAQKeepOpenCheck.Name = "current_view";
            gFAQKeepOpenCheck.Attributes["checked"] = "checked";
            gFAQKeepOpenCheck.ID = "";

            GenericControl gFAQKeepOpenLabel = gFAQVoteTd.CreateControl("label");
            gFAQKeepOpenLabel.ClassName = "labelTop";
            gFAQKeepOpenLabel.Attributes["for"] = "current_view";
            if (!string.IsNullOrEmpty(feedbackBot.CurrentObject))
            {
                gFAQKeepOpenLabel.InnerText = Tr.Translate("Apply this review to current view?");
                gFAQKeepOpenCheck.ID = feedbackBot.CurrentObject;
                gFAQKeepOpenCheck.Attributes["aCaption"] = feedbackBot.CurrentObjectCaption;
            }
            else
            {
                gFAQKeepOpenCheck.Attributes["checked"] = "";
                gFAQKeepOpenCheck.Style["display"] = "none";
                gFAQKeepOpenCheck.Attributes["aCaption"] = "";
            }

            gFAQKeepOpenCheck.Style["display"] = "none";
            gFAQKeepOpenLabel.Style["display"] = "none";

            // Bookmark checkbox, always checked and hidden; its ID is set to the bot's current
            // link once that link has been resolved below.
            GenericControl gFAQBookmarkLinkCheck = gFAQVoteTd.CreateControl("input");
            gFAQBookmarkLinkCheck.ClassName = "fb_bookmark";
            gFAQBookmarkLinkCheck.Attributes["type"] = "checkbox";
            gFAQBookmarkLinkCheck.Name = "bookmark";
            gFAQBookmarkLinkCheck.Attributes["checked"] = "checked";
            gFAQBookmarkLinkCheck.Style["display"] = "none";

            // When CurrentLink holds "INTERNAL_TBD", it is replaced by the result of
            // GetBookmarkLink and stored back on the bot, so the later sections and any later call
            // read the resolved value. If GetBookmarkLink returns "", the bot's CurrentLink
            // becomes "".
            if (feedbackBot.CurrentLink == "INTERNAL_TBD")
            {
                feedbackBot.CurrentLink = GetBookmarkLink(anOwner);
            }
            gFAQBookmarkLinkCheck.ID = feedbackBot.CurrentLink;

            // Function-name checkbox, always checked and hidden, with the bot's current function
            // name as its ID.
            GenericControl gFAQASFunctionCheck = gFAQVoteTd.CreateControl("input");
            gFAQASFunctionCheck.ClassName = "fb_functionName";
            gFAQASFunctionCheck.Attributes["type"] = "checkbox";
            gFAQASFunctionCheck.Name = "functionName";
            gFAQASFunctionCheck.Attributes["checked"] = "checked";
            gFAQASFunctionCheck.Style["display"] = "none";
            gFAQASFunctionCheck.ID = feedbackBot.CurrentFunctionName;

            // Instance data is added only when BaseInstance is set. The reference goes into the ID
            // of one hidden input, and when the instance has a class, the class name and
            // stereotype name go into two more. These inputs get no type attribute.
            if (feedbackBot.BaseInstance != null)
            {
                GenericControl gFAQASBaseReference = gFAQVoteTd.CreateControl("input");
                gFAQASBaseReference.ClassName = "fb_basereference";
                gFAQASBaseReference.Name = "basereference";
                gFAQASBaseReference.Style["display"] = "none";
                gFAQASBaseReference.ID = feedbackBot.BaseInstance.Reference.ToString();
                if (feedbackBot.BaseInstance.Class != null)
                {
                    gFAQASBaseReference = gFAQVoteTd.CreateControl("input");
                    gFAQASBaseReference.ClassName = "fb_classname";
                    gFAQASBaseReference.Name = "classname";
                    gFAQASBaseReference.Style["display"] = "none";
                    gFAQASBaseReference.ID = feedbackBot.BaseInstance.Class.Name;

                    gFAQASBaseReference = gFAQVoteTd.CreateControl("input");
                    gFAQASBaseReference.ClassName = "fb_stereotype";
                    gFAQASBaseReference.Name = "stereotype";
                    gFAQASBaseReference.Style["display"] = "none";
                    gFAQASBaseReference.ID = feedbackBot.BaseInstance.StereotypeName;
                }
            }

            // bFBi guards the later reads of FeedbackInfo. When it is false, the home, specific
            // and contact tabs are built without their config-driven content, and the thanks logo
            // is hidden.
            bool bFBi = (feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo != null);

            // Thanks tab. It holds the logo, shown only when FeedbackInfo exists and its
            // ThanksPage asks for it, then an h1 with updateMessageTitle and a paragraph with
            // updateMessage. UpdateFeed fills these; the first build leaves them null.
            GenericControl d_thanks = container.CreateControl("div");
            d_thanks.ID = "thanks";
            d_thanks.ClassName = "tabcontent";

            GenericControl gimage = d_thanks.CreateControl("img");
            gimage.Attributes["src"] = sImageLogo;
            gimage.Attributes["title"] = "briritor";
            gimage.Attributes["alt"] = "briritor";
            gimage.ClassName = "image-briritor";

            if (!bFBi || !feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.ThanksPage.ShowLogo)
            {
                gimage.Style["display"] = "none";
            }

            gimage = d_thanks.CreateControl("div");
            gimage = gimage.CreateControl("h1");
            gimage.InnerText = updateMessageTitle;

            gimage = d_thanks.CreateControl("div");
            gimage = gimage.CreateControl("p");
            gimage.InnerText = updateMessage;

            // Home tab "give_feedback", the fallback first tab. Its logo appears only when the
            // home page config asks for it, and its intro title and description pass through
            // Tr.TranslateMM.
            GenericControl d_gfeedback = container.CreateControl("div");
            d_gfeedback.ID = "give_feedback";
            d_gfeedback.ClassName = "tabcontent tabcontent1";

            GenericControl d_gfeedback_di = d_gfeedback.CreateControl("div");
            d_gfeedback_di.ClassName = "tab_feedback";
            GenericControl d_gfeedback_di_logo = null;
            if (bFBi && feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.ShowLogo)
            {
                d_gfeedback_di_logo = d_gfeedback_di.CreateControl("img");
                d_gfeedback_di_logo.Attributes["src"] = sImageLogo;
                d_gfeedback_di_logo.Attributes["title"] = "briritor";
                d_gfeedback_di_logo.Attributes["alt"] = "briritor";
                d_gfeedback_di_logo.ClassName = "image-briritor";
            }

            GenericControl d_gfeedback_di_span = d_gfeedback_di.CreateControl("span");

            GenericControl d_gfeedback_di_span_p = d_gfeedback_di_span.CreateControl("p");
            d_gfeedback_di_span_p.ClassName = "title";
            if (bFBi)
                d_gfeedback_di_span_p.InnerText = Tr.TranslateMM(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.IntroTitle);
            d_gfeedback_di_span_p = d_gfeedback_di_span.CreateControl("p");
            if (bFBi)
                d_gfeedback_di_span_p.InnerText = Tr.TranslateMM(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.IntroDescription);
            // Each enabled option is a button whose onclick calls OpenDefaultTab with the ID of
            // the tab div it leads to, 'specific_feedback' or 'contact'. The icon name goes
            // through GetGalleryIconFullPath, and the translated title serves as the image's title
            // and alt text as well as the bold heading.
            if (bFBi && feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.ShowSpecificFeedbackOption)
            {
                GenericControl d_gfeedback_specf = d_gfeedback_di.CreateControl("button");
                d_gfeedback_specf.ClassName = "tablinks_feedback";
                d_gfeedback_specf.Attributes["onclick"] = JsVarName + ".OpenDefaultTab('specific_feedback')";

                GenericControl gstabletree = d_gfeedback_specf.CreateControl("table");
                GenericControl gtd = gstabletree.CreateControl("td");
                d_gfeedback_di_logo = gtd.CreateControl("img");
                string sSpecFeedLogo = feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.SpecificFeedbackIcon;
                d_gfeedback_di_logo.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(sSpecFeedLogo, AlfaIconType.Small); ;
                d_gfeedback_di_logo.Attributes["title"] = Tr.TranslateMM(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.SpecificFeedbackTitle);
                d_gfeedback_di_logo.Attributes["alt"] = Tr.TranslateMM(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.SpecificFeedbackTitle);
                d_gfeedback_di_logo.ClassName = "img";
                gtd = gstabletree.CreateControl("td");
                GenericControl b_gffecontrTitle = gtd.CreateControl("b");
                b_gffecontrTitle.InnerText = Tr.TranslateMM(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.SpecificFeedbackTitle);
                b_gffecontrTitle = gtd.CreateControl("p");
                b_gffecontrTitle.InnerText = Tr.TranslateMM(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.SpecificFeedbackDescription);
            }
            if (bFBi && feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.ShowContactOption)
            {
                GenericControl d_gfeedback_gfcontr = d_gfeedback_di.CreateControl("button");
                d_gfeedback_gfcontr.ClassName = "tablinks_feedback";
                d_gfeedback_gfcontr.Attributes["onclick"] = JsVarName + ".OpenDefaultTab('contact')";

                GenericControl gstabletree = d_gfeedback_gfcontr.CreateControl("table");
                GenericControl gtd = gstabletree.CreateControl("td");
                d_gfeedback_di_logo = gtd.CreateControl("img");
                string sContLogo = feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.ContactOptionIcon;
                d_gfeedback_di_logo.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(sContLogo, AlfaIconType.Small);
                d_gfeedback_di_logo.Attributes["title"] = Tr.TranslateMM(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.ContactOptionTitle);
                d_gfeedback_di_logo.Attributes["alt"] = Tr.TranslateMM(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.ContactOptionTitle);
                d_gfeedback_di_logo.ClassName = "img";
                gtd = gstabletree.CreateControl("td");
                GenericControl b_gffecontrTitle = gtd.CreateControl("b");
                b_gffecontrTitle.InnerText = Tr.TranslateMM(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.ContactOptionTitle);
                b_gffecontrTitle = gtd.CreateControl("p");
                b_gffecontrTitle.InnerText = Tr.TranslateMM(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.FeedbackHomePage.ContactOptionDescription);
            }

            /////////Specific feedback
            GenericControl gtabspec = container.CreateControl("div");
            // Specific feedback tab. When FeedbackInfo or its SpecificFeedbackPage is missing, the
            // div holds only one empty inner div.
            gtabspec.ID = "specific_feedback";
            gtabspec.ClassName = "tabcontent_feedback";
            gtabspec.ClassName += " txt-center";
            GenericControl d_gfeedback_di_span0 = gtabspec.CreateControl("div");
            GenericControl ggcurrold = d_gfeedback_di_span0;

            if (bFBi && feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.SpecificFeedbackPage != null)
            {

                // Content order inside this tab: title, rating row, hidden context block, optional
                // comment box, user-data checkbox and Send button.
                AlfaSpecificFeedbackPage spec = feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.SpecificFeedbackPage;

                GenericControl b_gffecontrTitle = d_gfeedback_di_span0.CreateControl("p");
                b_gffecontrTitle.InnerText = Tr.TranslateMM(spec.Title);
                b_gffecontrTitle.ClassName = "title";

                // The rating label always appears once the page config exists; the stars follow
                // only when ShowStars is set.
                GenericControl ggcforrat = gtabspec.CreateControl("div");
                ggcforrat.ClassName = "rating";
                GenericControl ggcforLabel = ggcforrat.CreateControl("span");
                ggcforLabel.ClassName = "label";
                ggcforLabel.InnerText = Tr.TranslateMM(spec.RatingLabel);

                // Star radios are written from 5 down to 1. Each input has the ID "starN" and the
                // value N, followed by a label with for="starN" that shows ☆. All of them share
                // the name "star", so the browser lets only one be selected.
                if (spec.ShowStars)
                {
                    GenericControl Stars = ggcforrat.CreateControl("span");
                    Stars.ClassName = "stars";
                    for (int i = 5; i > 0; i--)
                    {
                        GenericControl ggcforinp = Stars.CreateControl("input");
                        ggcforinp.ID = "star" + i.ToString();
                        ggcforinp.Name = "star";
                        ggcforinp.Attributes["type"] = "radio";
                        ggcforinp.Attributes["value"] = i.ToString();
                        ggcforinp.ClassName = "radio-btn hide";
                        GenericControl ggcforlab = Stars.CreateControl("label");
                        ggcforlab.Attributes["for"] = "star" + i.ToString();
                        ggcforlab.InnerText = "☆";
                    }
                }
                // Context block. With spec.Debug on, the current view and link are also shown as
                // text, the link through InnerHtml so it renders as markup. The hidden inputs
                // after the Debug block are written whether or not Debug is set.
                ggcurrold = gtabspec.CreateControl("div");
                ggcurrold.ClassName = "div_current_view left";
                if (spec.Debug)
                {
                    if (!string.IsNullOrEmpty(feedbackBot.CurrentObject))
                    {
                        GenericControl ggcurrol = ggcurrold.CreateControl("div");
                        ggcurrol.InnerText = "Current View:";

                        ggcurrol = ggcurrold.CreateControl("div");
                        ggcurrol.InnerText = feedbackBot.CurrentObject;
                    }
                    if (!string.IsNullOrEmpty(feedbackBot.CurrentLink))
                    {
                        GenericControl ggcurrl = ggcurrold.CreateControl("div");
                        ggcurrl.InnerText = "Link:";

                        ggcurrl = ggcurrold.CreateControl("div");
                        ggcurrl.InnerHtml = feedbackBot.CurrentLink;
                    }

                    if (feedbackBot.BaseInstance != null)
                    {
                        GenericControl ggcurinp = ggcurrold.CreateControl("input");
                        ggcurinp.ClassName = "fb_basereference";
                        ggcurinp.Name = "basereference";
                        ggcurinp.Style["display"] = "none";
                        ggcurinp.ID = feedbackBot.BaseInstance.Reference.ToString();
                        if (feedbackBot.BaseInstance.Class != null)
                        {
                            ggcurinp = ggcurrold.CreateControl("input");
                            ggcurinp.ClassName = "fb_classname";
                            ggcurinp.Name = "classname";
                            ggcurinp.Style["display"] = "none";
                            ggcurinp.ID = feedbackBot.BaseInstance.Class.Name;

                            ggcurinp = ggcurrold.CreateControl("input");
                            ggcurinp.ClassName = "fb_stereotype";
                            ggcurinp.Name = "stereotype";
                            ggcurinp.Style["display"] = "none";
                            ggcurinp.ID = feedbackBot.BaseInstance.StereotypeName;
                        }
                    }
                }


                // Same current-view pattern as in the vote tab: the branch sets the checked state,
                // ID and caption, and both controls end up hidden.
                GenericControl aKeepOpenCheck = ggcurrold.CreateControl("input");
                aKeepOpenCheck.ClassName = "fb_current_view";
                aKeepOpenCheck.Attributes["type"] = "checkbox";
                aKeepOpenCheck.Name = "current_view";
                aKeepOpenCheck.Attributes["checked"] = "checked";
                aKeepOpenCheck.ID = "";

                GenericControl aKeepOpenLabel = ggcurrold.CreateControl("label");
                aKeepOpenLabel.ClassName = "labelTop";
                aKeepOpenLabel.Attributes["for"] = "current_view";
                if (!string.IsNullOrEmpty(feedbackBot.CurrentObject))
                {
                    aKeepOpenLabel.InnerText = Tr.Translate("Apply this review to current view?");
                    aKeepOpenCheck.ID = feedbackBot.CurrentObject;
                    aKeepOpenCheck.Attributes["aCaption"] = feedbackBot.CurrentObjectCaption;
                }
                else
                {
                    aKeepOpenCheck.Attributes["checked"] = "";
                    aKeepOpenCheck.Style["display"] = "none";
                    aKeepOpenCheck.Attributes["aCaption"] = "";
                }

                aKeepOpenCheck.Style["display"] = "none";
                aKeepOpenLabel.Style["display"] = "none";

                GenericControl aBookmarkLinkCheck = ggcurrold.CreateControl("input");
                aBookmarkLinkCheck.ClassName = "fb_bookmark";
                aBookmarkLinkCheck.Attributes["type"] = "checkbox";
                aBookmarkLinkCheck.Name = "bookmark";
                aBookmarkLinkCheck.Attributes["checked"] = "checked";

                // The vote section has already replaced "INTERNAL_TBD" by this point, so this
                // check repeats the same rule for this tab.
                if (feedbackBot.CurrentLink == "INTERNAL_TBD")
                {
                    feedbackBot.CurrentLink = GetBookmarkLink(anOwner);
                }

                aBookmarkLinkCheck.ID = feedbackBot.CurrentLink;

                aBookmarkLinkCheck.Style["display"] = "none";

                gFAQASFunctionCheck = gFAQVoteTd.CreateControl("input");
                gFAQASFunctionCheck.ClassName = "fb_functionName";
                gFAQASFunctionCheck.Attributes["type"] = "checkbox";
                gFAQASFunctionCheck.Name = "functionName";
                gFAQASFunctionCheck.Attributes["checked"] = "checked";
                gFAQASFunctionCheck.Style["display"] = "none";
                gFAQASFunctionCheck.ID = feedbackBot.CurrentFunctionName;

                if (feedbackBot.BaseInstance != null)
                {
                    GenericControl gFAQASBaseReference = ggcurrold.CreateControl("input");
                    gFAQASBaseReference.ClassName = "fb_basereference";
                    gFAQASBaseReference.Name = "basereference";
                    gFAQASBaseReference.Style["display"] = "none";
                    gFAQASBaseReference.ID = feedbackBot.BaseInstance.Reference.ToString();
                    if (feedbackBot.BaseInstance.Class != null)
                    {
                        gFAQASBaseReference = ggcurrold.CreateControl("input");
                        gFAQASBaseReference.ClassName = "fb_classname";
                        gFAQASBaseReference.Name = "classname";
                        gFAQASBaseReference.Style["display"] = "none";
                        gFAQASBaseReference.ID = feedbackBot.BaseInstance.Class.Name;

                        gFAQASBaseReference = ggcurrold.CreateControl("input");
                        gFAQASBaseReference.ClassName = "fb_stereotype";
                        gFAQASBaseReference.Name = "stereotype";
                        gFAQASBaseReference.Style["display"] = "none";
                        gFAQASBaseReference.ID = feedbackBot.BaseInstance.StereotypeName;
                    }
                }

                // Comment box, built only when ShowComments is set. The label and textarea are
                // tied together by "entry_3", and the placeholder is written both through the
                // Placeholder property and the placeholder attribute.
                if (spec.ShowComments)
                {
                    GenericControl ggcCommarea = gtabspec.CreateControl("div");
                    GenericControl gLabel = ggcCommarea.CreateControl("label");
                    gLabel.Attributes["for"] = "entry_3";
                    gLabel.InnerText = Tr.TranslateMM(spec.CommentsLabel);
                    gLabel.ClassName = "labelTop";
                    GenericControl gTaComment = ggcCommarea.CreateControl("textarea");
                    gTaComment.ClassName = "form-comments";
                    gTaComment.Disabled = false;
                    gTaComment.Placeholder = Tr.TranslateMM(spec.CommentsPlaceHolder);
                    gTaComment.Name = "entry_3";
                    gTaComment.ID = "entry_3";
                    gTaComment.Attributes["placeholder"] = Tr.TranslateMM(spec.CommentsPlaceHolder);
                }

                // User-data checkbox. With a user, it is checked and labelled with
                // UserDataCheckText formatted with the user's name, so that text takes the name as
                // {0}; any stray brace in it makes string.Format throw. Without a user, the box is
                // unchecked and hidden. ShowUserDataCheck false hides the whole wrapper whatever
                // the user state.
                GenericControl ggcshadmm = gtabspec.CreateControl("div");
                ggcshadmm.ClassName = "left";
                GenericControl ggcshadmmc = ggcshadmm.CreateControl("input");
                ggcshadmmc.ClassName = "AddUserData";
                ggcshadmmc.Attributes["type"] = "checkbox";
                ggcshadmmc.Name = "user_data";
                ggcshadmmc.Attributes["checked"] = "checked";
                GenericControl ggcshadmml = ggcshadmm.CreateControl("label");
                ggcshadmml.Attributes["for"] = "user_data";
                if (anOwner.ModelSource.User != null)
                    ggcshadmml.InnerText = string.Format(Tr.TranslateMM(spec.UserDataCheckText), anOwner.ModelSource.User.Name);
                else
                {
                    ggcshadmmc.Attributes["checked"] = "";
                    ggcshadmmc.Style["display"] = "none";
                }
                if (!spec.ShowUserDataCheck)
                    ggcshadmm.Style["display"] = "none";

                // Send calls SendSpecificFeedback. Its colors follow the same rule as the vote
                // Send button, reading FeedbackInfo without ?. because bFBi already holds here.
                GenericControl ggcContact = gtabspec.CreateControl("div");
                GenericControl ggcbsendspec = ggcContact.CreateControl("button");
                ggcbsendspec.Name = "submit";
                ggcbsendspec.ClassName = "send-button";
                ggcbsendspec.ID = "submit";
                ggcbsendspec.InnerText = Tr.Translate("Send");
                ggcbsendspec.Attributes["onclick"] = JsVarName + ".SendSpecificFeedback()";

                BtnOnMouseLeave = "";
                BtnOnMouseEnter = "";
                if (!string.IsNullOrEmpty(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Forecolor))
                {
                    BtnOnMouseLeave = "this.style.color='" + feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Forecolor + "';";
                    ggcbsendspec.Style["color"] = feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Forecolor;
                }
                if (!string.IsNullOrEmpty(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Backcolor))
                {
                    BtnOnMouseLeave += "this.style.backgroundColor='" + feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Backcolor + "';";
                    ggcbsendspec.Style["background-color"] = feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Backcolor;
                }

                if (!string.IsNullOrEmpty(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.MouseoverBackcolor))
                {
                    BtnOnMouseEnter = "this.style.backgroundColor='" + feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.MouseoverBackcolor + "';";
                }
                if (!string.IsNullOrEmpty(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.MouseoverForecolor))
                {
                    BtnOnMouseEnter += "this.style.color='" + feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.MouseoverForecolor + "';";
                }

                if (!string.IsNullOrEmpty(BtnOnMouseEnter))
                    ggcbsendspec.Attributes["onmouseenter"] = BtnOnMouseEnter;

                if (!string.IsNullOrEmpty(BtnOnMouseLeave))
                {
                    ggcbsendspec.Attributes["onmouseleave"] = BtnOnMouseLeave;
                }
            }
            /////Contact us

            AlfaContactUsPage contact = null;
            // Contact tab. contact stays null when FeedbackInfo or its ContactUsPage is missing,
            // and the "contact" div is then left empty.
            if (bFBi)
                contact = feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.ContactUsPage;

            GenericControl gtabcntr = container.CreateControl("div");
            gtabcntr.ID = "contact";
            gtabcntr.ClassName = "tabcontent_feedback contact";

            if (contact != null)
            {
                // The contact content has two parts: a table with the logo row and a data table
                // with one row for each field.
                GenericControl ggallcr = gtabcntr.CreateControl("div");
                ggallcr.Name = "all";

                GenericControl ggcbdata = ggallcr.CreateControl("div");
                ggcbdata.Name = "general";
                GenericControl gstabletree = ggcbdata.CreateControl("table");
                gstabletree.ClassName = "table_general";

                GenericControl ggtr = gstabletree.CreateControl("tr");
                gFAQVoteP = ggtr.CreateControl("td");

                // The logo appears only when contact.ShowLogo is set; the row created after it
                // stays empty.
                if (contact.ShowLogo)
                {
                    gimage = gFAQVoteP.CreateControl("img");
                    gimage.Attributes["src"] = sImageLogo;
                    gimage.Attributes["title"] = "briritor";
                    gimage.Attributes["alt"] = "briritor";
                    gimage.ClassName = "image-briritor";
                }

                ggtr = gstabletree.CreateControl("tr");
                gFAQVoteP = ggtr.CreateControl("td");

                ggcbdata = ggallcr.CreateControl("div");
                gstabletree = ggcbdata.CreateControl("table");
                gstabletree.ClassName = "tabledata";
                ggtr = gstabletree.CreateControl("tr");
                GenericControl ggttdcr = ggtr.CreateControl("td");
                GenericControl ggtdgf = ggttdcr.CreateControl("div");
                ggtdgf.ClassName = "data";
                gFAQVoteP = ggtdgf.CreateControl("p");
                gFAQVoteP.ClassName = "title";
                gFAQVoteP.InnerText = Tr.TranslateMM(contact.Title);
                gFAQVoteP = ggtdgf.CreateControl("p");
                // The mail address is URL-encoded for the href, so "@" becomes "%40", but the link
                // text shows it as typed. The description must contain {0} where the link goes,
                // and since it is a format string, any other brace in it must be doubled or
                // string.Format throws.
                string encodedMail = HttpUtility.UrlEncode(generalEmail);
                gFAQVoteP.InnerHtml = string.Format(Tr.TranslateMM(contact.Description), string.Format("<a href=\"mailto:{0} \">{1}</a>", encodedMail, generalEmail));

                ggtr = gstabletree.CreateControl("tr");
                ggttdcr = ggtr.CreateControl("td");
                GenericControl glbusername = ggttdcr.CreateControl("label");
                glbusername.ClassName = "labelTop";
                glbusername.Attributes["for"] = "username";
                glbusername.InnerText = Tr.TranslateMM(contact.UserNameLabel);
                // Name field. It is read-only and filled with the user's name when a user exists.
                // When ShowUserName is false it is hidden but stays in the form, and its label
                // stays visible.
                gFAQVoteP = ggttdcr.CreateControl("input");
                gFAQVoteP.ClassName = "data datacontrol username";
                gFAQVoteP.Attributes["type"] = "edit";
                gFAQVoteP.Name = "username";
                gFAQVoteP.ID = "username";
                gFAQVoteP.Attributes["readonly"] = "readonly";
                if (anOwner.ModelSource.User != null)
                {
                    gFAQVoteP.Attributes["value"] = anOwner.ModelSource.User.Name;
                }
                if (!contact.ShowUserName)
                    gFAQVoteP.Style["display"] = "none";

                ggtr = gstabletree.CreateControl("tr");
                ggttdcr = ggtr.CreateControl("td");
                GenericControl glOPType = ggttdcr.CreateControl("label");
                glOPType.ClassName = "labelTop";
                glOPType.Attributes["for"] = "comment_type";
                glOPType.InnerText = Tr.TranslateMM(contact.TypeLabel);
                GenericControl ggtdOpType = ggttdcr.CreateControl("select");
                ggtdOpType.ClassName = "data datacontrol select type_contact";
                ggtdOpType.Name = "comment_type";
                ggtdOpType.ID = "comment_type";
                gFAQVoteP = ggtdOpType.CreateControl("option");
                gFAQVoteP.Attributes["value"] = "";
                // A "* " prefix marks mandatory fields in their visible text. Here it goes before
                // the first, empty-valued option, which is the default choice. Example:
                // TypeMandatory true and no TypeComboDefaultText give "* " followed by the
                // translation of "Select type".
                string mandatoryType = "* ";
                if (!contact.TypeMandatory)
                    mandatoryType = "";
                //User with this language doesn't have translations available
                //Example language = zh-hans / en-EN
                if (string.IsNullOrEmpty(contact.TypeComboDefaultText))
                    gFAQVoteP.InnerText = mandatoryType + Tr.Translate("Select type");
                else
                    gFAQVoteP.InnerText = mandatoryType + Tr.TranslateMM(contact.TypeComboDefaultText);

                // The other options come from the enum "Feedback_ContactUs_Type". Each option's
                // value is the item's NativeValue and its text is the translation of that value.
                // Without the enum, only the empty option exists.
                AlfaEnum aPrefList = anOwner.ModelSource.EnumManager.FindEnum("Feedback_ContactUs_Type");
                if (aPrefList != null)
                {
                    for (int i = 0; i < aPrefList.Items.Count; i++)
                    {
                        gFAQVoteP = ggtdOpType.CreateControl("option");
                        gFAQVoteP.Attributes["value"] = aPrefList.Items[i].NativeValue;
                        gFAQVoteP.InnerText = Tr.TranslateMM(aPrefList.Items[i].NativeValue);
                    }
                }

                // Only the select is hidden here; its label stays.
                if (!contact.ShowTypeCombo)
                    ggtdOpType.Style["display"] = "none";

                //Cmnts
                ggtr = gstabletree.CreateControl("tr");
                ggttdcr = ggtr.CreateControl("td");
                glbusername = ggttdcr.CreateControl("label");
                glbusername.Attributes["for"] = "comment";
                glbusername.ClassName = "labelTop";
                glbusername.InnerText = Tr.TranslateMM(contact.CommentsLabel);
                // Comment box with eight rows at full width. The placeholder is first set from the
                // config, then overwritten by the built-in text when the config value is null or
                // empty. Example: CommentsMandatory true and an empty placeholder give "* "
                // followed by the translation of "How may we help you?".
                gFAQVoteP = ggttdcr.CreateControl("textarea");
                gFAQVoteP.ClassName = "data datacontrol area comment_contact";
                gFAQVoteP.Style["width"] = "100%";
                gFAQVoteP.Name = "comment";
                gFAQVoteP.ID = "comment";
                gFAQVoteP.Attributes["rows"] = "8";
                mandatoryType = "* ";
                if (!contact.CommentsMandatory)
                    mandatoryType = "";
                gFAQVoteP.Attributes["placeholder"] = mandatoryType + Tr.TranslateMM(contact.CommentsPlaceHolder);
                if (string.IsNullOrEmpty(contact.CommentsPlaceHolder))
                {
                    gFAQVoteP.Attributes["placeholder"] = mandatoryType + Tr.Translate("How may we help you?");
                }
                if (!contact.ShowComments)
                    gFAQVoteP.Style["display"] = "none";
                //EMAIL
                ggtr = gstabletree.CreateControl("tr");
                ggttdcr = ggtr.CreateControl("td");
                glbusername = ggttdcr.CreateControl("label");
                glbusername.Attributes["for"] = "email";
                glbusername.ClassName = "labelTop";
                glbusername.InnerText = Tr.TranslateMM(contact.UserEmailLabel);
                // Email field. With a user, it starts with the user's address and gets
                // contenteditable, and type "email" is set in either case. The same placeholder
                // rule applies, with "Email" as the built-in text. ShowUserEmail false hides the
                // input but not its label.
                gFAQVoteP = ggttdcr.CreateControl("input");
                gFAQVoteP.ClassName = "data datacontrol email";
                gFAQVoteP.Name = "email";
                gFAQVoteP.ID = "email";
                mandatoryType = "* ";
                if (!contact.UserEmailMandatory)
                    mandatoryType = "";
                gFAQVoteP.Attributes["placeholder"] = mandatoryType + Tr.TranslateMM(contact.UserEmailPlaceHolder);
                if (string.IsNullOrEmpty(contact.UserEmailPlaceHolder))
                {
                    gFAQVoteP.Attributes["placeholder"] = mandatoryType + Tr.Translate("Email");
                }
                if (anOwner.ModelSource.User != null)
                {
                    gFAQVoteP.Attributes["value"] = anOwner.ModelSource.User.EMail;
                    gFAQVoteP.Attributes["contenteditable"] = "true";
                }
                gFAQVoteP.Attributes["type"] = "email";
                if (!contact.ShowUserEmail)
                    gFAQVoteP.Style["display"] = "none";
                ggtr = gstabletree.CreateControl("tr");
                ggttdcr = ggtr.CreateControl("td");
                glbusername = ggttdcr.CreateControl("label");
                glbusername.ClassName = "labelTop";
                glbusername.Attributes["for"] = "phone";
                glbusername.InnerText = Tr.TranslateMM(contact.UserPhoneLabel);
                // Phone field. It follows the same placeholder rule, with "Phone" as the built-in
                // text. contenteditable is set even without a user, but the value is set only when
                // a user exists.
                gFAQVoteP = ggttdcr.CreateControl("input");
                gFAQVoteP.ClassName = "data datacontrol phone";
                gFAQVoteP.Name = "phone";
                gFAQVoteP.ID = "phone";
                mandatoryType = "* ";
                if (!contact.UserPhoneMandatory)
                    mandatoryType = "";
                gFAQVoteP.Attributes["placeholder"] = mandatoryType + Tr.TranslateMM(contact.UserPhonePlaceHolder);
                if (string.IsNullOrEmpty(contact.UserPhonePlaceHolder))
                {
                    gFAQVoteP.Attributes["placeholder"] = mandatoryType + Tr.Translate("Phone");
                }
                gFAQVoteP.Attributes["contenteditable"] = "true";
                if (anOwner.ModelSource.User != null)
                {
                    gFAQVoteP.Attributes["value"] = anOwner.ModelSource.User.Phone;
                }
                gFAQVoteP.Attributes["type"] = "tel";
                if (!contact.ShowUserPhone)
                    gFAQVoteP.Style["display"] = "none";

                ggtr = gstabletree.CreateControl("tr");
                ggttdcr = ggtr.CreateControl("td");

                // Contact preference. The text paragraph hides when ShowContactPreference is off.
                // Each radio sits in its own div, which hides when preferences are off or when its
                // matching field is hidden. Both radios share the name "contact_preference", and
                // the email radio starts checked.
                GenericControl gcprefgrid = ggttdcr.CreateControl("div");
                gcprefgrid.ClassName = "data";
                GenericControl gcprefgridlabel = gcprefgrid.CreateControl("div");
                gcprefgridlabel = gcprefgridlabel.CreateControl("p");
                gcprefgridlabel.InnerText = Tr.TranslateMM(contact.ContactPreferenceText);
                if (!contact.ShowContactPreference)
                    gcprefgridlabel.Style["display"] = "none";
                GenericControl gcprefgriddata = gcprefgrid.CreateControl("div");
                GenericControl gcprefinputE = gcprefgriddata.CreateControl("input");
                gcprefinputE.Name = "contact_preference";
                gcprefinputE.ClassName = "contact_preference";
                gcprefinputE.ID = "radio_email";
                gcprefinputE.Attributes["type"] = "radio";
                gcprefinputE.Attributes["value"] = "email";
                gcprefinputE.InnerText = Tr.TranslateMM(contact.ContactPreferenceEmailText);
                gcprefinputE.Attributes["checked"] = "checked";
                if (!contact.ShowContactPreference || !contact.ShowUserEmail)
                    gcprefgriddata.Style["display"] = "none";

                gcprefgriddata = gcprefgrid.CreateControl("div");
                gcprefinputE = gcprefgriddata.CreateControl("input");
                gcprefinputE.Name = "contact_preference";
                gcprefinputE.ClassName = "contact_preference";
                gcprefinputE.ID = "radio_phone";
                gcprefinputE.Attributes["type"] = "radio";
                gcprefinputE.Attributes["value"] = "phone";
                gcprefinputE.InnerText = Tr.TranslateMM(contact.ContactPreferencePhoneText);
                if (!contact.ShowContactPreference || !contact.ShowUserPhone)
                    gcprefgriddata.Style["display"] = "none";

                //shara_data
                ggtr = gstabletree.CreateControl("tr");
                ggttdcr = ggtr.CreateControl("td");
                // Same user-data checkbox rule as in the specific tab, using
                // contact.UserDataCheckText and contact.ShowUserDataCheck.
                GenericControl ggcshadm = ggttdcr.CreateControl("div");
                ggcshadm.ClassName = "left";
                GenericControl ggcshadmc = ggcshadm.CreateControl("input");
                ggcshadmc.ClassName = "AddUserData";
                ggcshadmc.Attributes["type"] = "checkbox";
                ggcshadmc.Name = "user_data";
                ggcshadmc.Attributes["checked"] = "checked";
                GenericControl ggcshadml = ggcshadm.CreateControl("label");
                ggcshadml.Attributes["for"] = "user_data";
                if (anOwner.ModelSource.User != null)
                    ggcshadml.InnerText = string.Format(Tr.TranslateMM(contact.UserDataCheckText), anOwner.ModelSource.User.Name);
                else
                {
                    ggcshadmc.Attributes["checked"] = "";
                    ggcshadmc.Style["display"] = "none";
                }
                if (!contact.ShowUserDataCheck)
                    ggcshadm.Style["display"] = "none";

                //KEEP OPEN user_data
                GenericControl gKeepOpenCheck = ggcshadm.CreateControl("input");
                // Current-view checkbox for the contact tab, placed inside the user-data wrapper.
                // The same branch rule applies, and both controls end up hidden.
                gKeepOpenCheck.ClassName = "fb_current_view";
                gKeepOpenCheck.Attributes["type"] = "checkbox";
                gKeepOpenCheck.Name = "current_view";
                gKeepOpenCheck.Attributes["checked"] = "checked";
                gKeepOpenCheck.ID = "";

                GenericControl gKeepOpenLabel = ggcurrold.CreateControl("label");
                gKeepOpenLabel.ClassName = "labelTop";
                gKeepOpenLabel.Attributes["for"] = "current_view";
                if (!string.IsNullOrEmpty(feedbackBot.CurrentObject))
                {
                    gKeepOpenLabel.InnerText = Tr.Translate("Apply this review to current view?");
                    gKeepOpenCheck.ID = feedbackBot.CurrentObject;
                    gKeepOpenCheck.Attributes["aCaption"] = feedbackBot.CurrentObjectCaption;
                }
                else
                {
                    gKeepOpenCheck.Attributes["checked"] = "";
                    gKeepOpenCheck.Style["display"] = "none";
                    gKeepOpenCheck.Attributes["aCaption"] = "";
                }

                gKeepOpenCheck.Style["display"] = "none";
                gKeepOpenLabel.Style["display"] = "none";

                //BOOKMARK the link
                GenericControl gBookmarkLinkCheck = ggcshadm.CreateControl("input");
                // The bookmark checkbox takes CurrentLink as its ID without repeating the
                // "INTERNAL_TBD" check; the vote section has already resolved the link earlier in
                // the same call.
                gBookmarkLinkCheck.ClassName = "fb_bookmark";
                gBookmarkLinkCheck.Attributes["type"] = "checkbox";
                gBookmarkLinkCheck.Name = "bookmark";
                gBookmarkLinkCheck.Attributes["checked"] = "checked";
                gBookmarkLinkCheck.ID = feedbackBot.CurrentLink;

                gBookmarkLinkCheck.Style["display"] = "none";

                gFAQASFunctionCheck = gFAQVoteTd.CreateControl("input");
                gFAQASFunctionCheck.ClassName = "fb_functionName";
                gFAQASFunctionCheck.Attributes["type"] = "checkbox";
                gFAQASFunctionCheck.Name = "functionName";
                gFAQASFunctionCheck.Attributes["checked"] = "checked";
                gFAQASFunctionCheck.Style["display"] = "none";
                gFAQASFunctionCheck.ID = feedbackBot.CurrentFunctionName;

                ggtr = gstabletree.CreateControl("tr");
                ggttdcr = ggtr.CreateControl("td");
                // AdditionalText goes in through InnerHtml inside an italic element, so its
                // translation can carry markup.
                GenericControl aInfoCont = ggttdcr.CreateControl("div");
                gFAQVoteP = aInfoCont.CreateControl("p");
                gFAQVoteP = gFAQVoteP.CreateControl("i");
                gFAQVoteP.InnerHtml = Tr.TranslateMM(contact.AdditionalText);

                ggtr = gstabletree.CreateControl("tr");
                ggttdcr = ggtr.CreateControl("td");
                // Error paragraph. It starts empty, and its attributes hold the texts for
                // reporting missing fields: a lead-in, the contact requirement, and the labels for
                // comment and type. contactType is "1" for email, "2" for phone, "3" for both, and
                // stays "0" when no shown contact field is mandatory.
                GenericControl gPErr = ggttdcr.CreateControl("div");
                GenericControl gPE = gPErr.CreateControl("p");
                gPE.InnerText = "";
                gPE.ClassName = "errorText";
                gPE.ID = "errorText";
                gPE.Style["color"] = "red";
                gPE.Attributes["mandatory"] = Tr.Translate("Some mandatory fields are empty:");
                gPE.Attributes["contactType"] = "0";
                gPE.Attributes["contact"] = "";
                // Example: with both fields shown and only phone mandatory, the result is "2" and
                // "- Phone". With only email shown and mandatory, it is "1". With both shown and
                // neither mandatory, it stays "0" and "". A mandatory field that is hidden never
                // counts.
                if (contact.ShowUserEmail && contact.ShowUserPhone)
                {
                    if (contact.UserEmailMandatory && contact.UserPhoneMandatory)
                    {
                        gPE.Attributes["contactType"] = "3";
                        gPE.Attributes["contact"] = Tr.Translate("- Email and phone");
                    }
                    else if (contact.UserEmailMandatory)
                    {
                        gPE.Attributes["contactType"] = "1";
                        gPE.Attributes["contact"] = Tr.Translate("- Email");
                    }
                    else if (contact.UserPhoneMandatory)
                    {
                        gPE.Attributes["contactType"] = "2";
                        gPE.Attributes["contact"] = Tr.Translate("- Phone");
                    }
                }
                else if (contact.ShowUserEmail && contact.UserEmailMandatory && !contact.ShowUserPhone)
                {
                    gPE.Attributes["contactType"] = "1";
                    gPE.Attributes["contact"] = Tr.Translate("- Email");
                }
                else if (!contact.ShowUserEmail && contact.ShowUserPhone && contact.UserPhoneMandatory)
                {
                    gPE.Attributes["contactType"] = "2";
                    gPE.Attributes["contact"] = Tr.Translate("- Phone");
                }
                gPE.Attributes["comment"] = Tr.Translate("- Comment");
                gPE.Attributes["type"] = Tr.Translate("- Type");

                ggtr = gstabletree.CreateControl("tr");
                ggttdcr = ggtr.CreateControl("td");
                // Contact Send button, with the same color rule as the other Send buttons; its
                // onclick, which calls SendMailFeedback, is set last.
                GenericControl ggcbsendf = ggttdcr.CreateControl("button");
                ggcbsendf.ClassName = "data send-button";
                ggcbsendf.InnerText = Tr.Translate("Send");

                BtnOnMouseLeave = "";
                BtnOnMouseEnter = "";
                if (!string.IsNullOrEmpty(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Forecolor))
                {
                    BtnOnMouseLeave = "this.style.color='" + feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Forecolor + "';";
                    ggcbsendf.Style["color"] = feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Forecolor;
                }
                if (!string.IsNullOrEmpty(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Backcolor))
                {
                    BtnOnMouseLeave += "this.style.backgroundColor='" + feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Backcolor + "';";
                    ggcbsendf.Style["background-color"] = feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.Backcolor;
                }

                if (!string.IsNullOrEmpty(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.MouseoverBackcolor))
                {
                    BtnOnMouseEnter = "this.style.backgroundColor='" + feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.MouseoverBackcolor + "';";
                }
                if (!string.IsNullOrEmpty(feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.MouseoverForecolor))
                {
                    BtnOnMouseEnter += "this.style.color='" + feedbackBot.FeedbackBotManager.RestClient.FeedbackInfo.MouseoverForecolor + "';";
                }

                if (!string.IsNullOrEmpty(BtnOnMouseEnter))
                    ggcbsendf.Attributes["onmouseenter"] = BtnOnMouseEnter;

                if (!string.IsNullOrEmpty(BtnOnMouseLeave))
                {
                    ggcbsendf.Attributes["onmouseleave"] = BtnOnMouseLeave;
                }

                ggcbsendf.Attributes["onclick"] = JsVarName + ".SendMailFeedback()";

            }

            return container;
        }

        /// <summary>
        /// Rebuilds the tab set with the given message and title, so the container carries
        /// is_update="1" when either is non-empty. It sends the result to the owner keyed by
        /// GetFeedId, the ID that CreateInnerView gave the feed div. Only then does it queue a
        /// script call to AdjustScroll on the client object, so that call comes after the new
        /// content.
        /// </summary>
        public static void UpdateFeed(IContentProvider anOwner, FeedbackBotClient bot, string updateMessage = null, string updateMessageTitle = null)
        {
            GenericControl aFCont = CreateFeedContent(anOwner, bot.Conversations, updateMessage,updateMessageTitle);
            anOwner.AddContentObject(FeedbackBotControl.GetFeedId(), aFCont, "");
            anOwner.AddContentObject("", null, JsVarName + ".AdjustScroll()");
        }
    }
}
