/*
 * Builds the application's home page content for each request. CreateContent resets the
 * presentation state, enforces login and runs the Teams token check. It then picks a home source:
 * splash screen, start dashboard or start guide view is detected first, a URL parameter can
 * override that, and a stored database setting is used when there is no parameter. Splash screen
 * and guide view are reached by a client script that sets document.location to an Application.aspx
 * link, and the start dashboard by a navigate event. The Teams redirect case and every other case
 * build the full guide page in place through CreateGuidePageContent. The subsession's FirstAccess
 * and LastSuccessUrl are read and written along the way.
 */
using QuanoLix;
using AlfaCore;
using static AlfaCore.AutomatedHelp;
using static AlfaCore.GPStartView;
using TelbeVo;
using PrideRen;
using static PrideRen.AlfaPresentationApp;
using PrideRen.Html;
using System;
using System.Collections.Specialized;
using System.Web;

namespace SolnoLor {
    /// <summary>
    /// Each instance is bound to the request context and session state handed to
    /// ApplicationContentProvider.
    /// </summary>
    public class HomeContentProvider : ApplicationContentProvider {
        public HomeContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState) : base(aContext, aSessionState) {
        }

        /// <summary>
        /// Acts only for Master and NamedUser users that have a Teams user id. On the subsession's
        /// first access it decides whether to redirect to the Teams login; on later accesses it may
        /// accept an authorization code from the referrer query. It goes on only when App exists,
        /// the model source is local, a user is set and the referrer path is this server's
        /// Home.aspx, and every early exit leaves both out flags false.
        /// </summary>
        private void CheckTeamsUserToken(out bool bRedirect, out bool bRefreshToken) {
            bRedirect = false;
            bRefreshToken = false;

            try {
                LogHelper.WriteDebug(LogSubjects.WebApplication, "CheckTeamsUserToken start");

                if (this.App == null) {
                    LogHelper.WriteDebug(LogSubjects.WebApplication, "CheckTeamsUserToken this.App is empty");
                    return;
                }

                if (this.App.ModelSource.IsRemote()) {
                    LogHelper.WriteDebug(LogSubjects.WebApplication, "CheckTeamsUserToken ModelSource is remote");
                    return;
                }

                if (this.App.ModelSource.User == null) {
                    LogHelper.WriteDebug(LogSubjects.WebApplication, "CheckTeamsUserToken ModelSource user is null");
                    return;
                }

                if (context.UrlReferrer == null || context.UrlReferrer.AbsolutePath == null) {
                    LogHelper.WriteDebug(LogSubjects.WebApplication, "CheckTeamsUserToken UrlReferrer is null");
                    return;
                }

                string webServer = this.App.ModelSource.GetWebServer();
                if (!string.IsNullOrEmpty(webServer)) {
                    // A trailing '/' is trimmed so that appending '/Home.aspx' gives one
                    // separator, so a server value ending in '/app/' yields the path
                    // '/app/Home.aspx'.
                    webServer = webServer.TrimEnd("/");
                    Uri homeUri = new Uri(webServer + "/Home.aspx");
                    // Paths are compared lower-cased, so '/App/home.aspx' matches
                    // '/app/Home.aspx'; a referrer from any other page ends the check.
                    if (context.UrlReferrer.AbsolutePath.ToLower() != homeUri.AbsolutePath.ToLower()) {
                        LogHelper.WriteDebug(LogSubjects.WebApplication, "CheckTeamsUserToken UrlReferrer is not " + homeUri.AbsolutePath.ToLower());
                        return;
                    }
                }
                else {
                    LogHelper.WriteDebug(LogSubjects.WebApplication, "CheckTeamsUserToken webServer is empty");
                    return;
                }

                if (this.App.ModelSource.User.Type == UserType.Master || this.App.ModelSource.User.Type == UserType.NamedUser) {
                    if (string.IsNullOrEmpty(this.App.ModelSource.User.teamsInfo.TeamsUserId)) {
                        LogHelper.WriteDebug(LogSubjects.WebApplication, "CheckTeamsUserToken TeamsUserId is empty");
                        return;
                    }

                    // FirstAccess is still true on the subsession's first CreateContent, because
                    // CreateContent clears it only after this call. That one time,
                    // CheckNavigateToTeamsLogin(false) alone decides bRedirect, and later requests
                    // take the code-handling branch.
                    if (this.subSession.FirstAccess) {
                        bRedirect = CheckNavigateToTeamsLogin(false);
                    }
                    else {
                        // Code, state and error values are read from the referrer's query, not
                        // from the current page URL. A missing state, error or error_description
                        // becomes an empty string, and error_description is URL-decoded.
                        NameValueCollection urlParams = WebUtils.GetUrlParams(this.context.UrlReferrer?.Query);
                        string code = urlParams["code"];
                        string state = urlParams["state"];
                        if (state == null) state = "";
                        string error = urlParams["error"];
                        string error_desc = urlParams["error_description"];

                        if (error == null) error = "";
                        if (error_desc == null) error_desc = ""; else error_desc = HttpUtility.UrlDecode(error_desc);

                        // A code is accepted only if it is non-empty, its state equals
                        // TEAMS_AUTH_CODE_STATE_PREFIX followed by this subsession's Uid, and it
                        // differs from the stored TeamsAuthCode. For a Uid of 7 the state must be
                        // the prefix plus '7', and a referrer repeating the stored code is not
                        // handled again.
                        if (!string.IsNullOrEmpty(code) && state == TeamsManager.TEAMS_AUTH_CODE_STATE_PREFIX + this.subSession.Uid && this.App.ModelSource.User.teamsInfo.TeamsAuthCode != code) {
                            try {
                                if (AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(this.App.ModelSource).TeamsEnabled) {
                                    // The code is stored before the client call is queued, and
                                    // this stored value is what the duplicate check above compares
                                    // against on the next request.
                                    this.App.ModelSource.User.teamsInfo.TeamsAuthCode = code;
                                    string getRefreshTokenScript = "_teamsRefreshToken.GetTeamsRefreshToken()";
                                    this.AddContentObject("", null, getRefreshTokenScript);
                                    LogHelper.WriteDebug(LogSubjects.WebApplication, "added call to _teamsRefreshToken.GetTeamsRefreshToken");
                                    bRefreshToken = true;
                                }
                                else {
                                    LogHelper.WriteDebug(LogSubjects.WebApplication, "CheckTeamsUserToken TeamsConfiguration not enabled");
                                }
                            }
                            catch (Exception exx) {
                                LogHelper.WriteDebug(LogSubjects.WebApplication, "CheckTeamsUserToken TeamsConfiguration not enabled " + exx.Message);
                            }
                        }
                        else {
                            // Diagnostics only. An error or error_description parameter is logged
                            // as a warning, followed by the first matching cause among an absent
                            // code, an empty code and a wrong state. A non-empty code with a valid
                            // state that equals the stored code matches none of these and logs
                            // nothing.
                            if (!string.IsNullOrEmpty(error) || ! string.IsNullOrEmpty(error_desc))
                                LogHelper.WriteWarning(LogSubjects.Authentication, string.Format(Tr.Translate("The requested URL {0} contains an error parameter {1} {2}"), this.context.UrlReferrer, error, error_desc));

                            if (code == null)
                                LogHelper.WriteDebug(LogSubjects.Authentication, "CheckTeamsUserToken no authcode in request");
                            else if (string.IsNullOrEmpty(code))
                                LogHelper.WriteWarning(LogSubjects.Authentication, "CheckTeamsUserToken authCode is empty");
                            else if (state != TeamsManager.TEAMS_AUTH_CODE_STATE_PREFIX + this.subSession.Uid)
                                LogHelper.WriteWarning(LogSubjects.Authentication, "CheckTeamsUserToken invalid state");
                        }
                    }
                }
                else {
                    LogHelper.WriteDebug(LogSubjects.WebApplication, "CheckTeamsUserToken user type is not master or named user");
                }
            }
            catch (Exception ex) {
                LogHelper.WriteDebug(LogSubjects.WebApplication, "CheckTeamsUserToken: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The order matters. The model source status is checked, the presentation and app state
        /// are reset and the login gate runs before the Teams check, which must read FirstAccess
        /// before it is cleared. The finally block checks the model source status again on every
        /// exit, including the login return and any exception, which still propagates.
        /// </summary>
        public override void CreateContent() {
            try {
                CheckModelSourceStatus();
                CreateObjectConstants.CheckReference(this.App.Globals);
                PresentationManager.Clear();
                this.App.Reset();
                if (this.LoginRequired(null))
                    return;

                bool bRedirect;
                bool bRefreshToken;
                CheckTeamsUserToken(out bRedirect, out bRefreshToken);

                subSession.FirstAccess = false;
                AddUserDependentInfo();

                // A Teams redirect overrides every home source: the page URL is recorded as
                // LastSuccessUrl and the full guide page is built in place.
                if (bRedirect) {
                    this.subSession.LastSuccessUrl = this.PageUrl;
                    this.CreateGuidePageContent();
                    return;
                }

                // Detection precedence is splash screen, then start dashboard, then a start guide
                // page that is a GPStartView; otherwise the source stays Default.
                HomePageSource.SourceType homeSourceType = HomePageSource.SourceType.Default;
                if (SplashScreen.IsShown(this.App.ModelSource)) {
                    homeSourceType = HomePageSource.SourceType.SplashScreen;
                }
                else if (this.App.HasStartDashboard()) {
                    homeSourceType = HomePageSource.SourceType.StartDashboard;
                }
                else if (this.App.StartGuidePage != null && this.App.StartGuidePage is GPStartView) {
                    homeSourceType = HomePageSource.SourceType.StartGuideView;
                }

                // A source named in the HomeSourceUrlParamName query value wins over detection. It
                // is parsed case-insensitively, so 'startdashboard' gives StartDashboard, and an
                // unparsable value keeps the detected source. A numeric string also parses, and a
                // number that is not one of the handled members lands in the default case. The
                // database setting is read only when the parameter is absent or empty, and a
                // stored Default leaves the detected source in place.
                Uri pageUri = new Uri(this.PageUrl);
                NameValueCollection queryCol = HttpUtility.ParseQueryString(pageUri.Query);
                string homeSourceByUrl = queryCol[HomeSourceUrlParamName];
                if (!string.IsNullOrEmpty(homeSourceByUrl)) {
                    HomePageSource.SourceType parsedSourceType;
                    if (Enum.TryParse(homeSourceByUrl, true, out parsedSourceType))
                        homeSourceType = parsedSourceType;
                }
                else {
                    HomePageSource.SourceType defaultDbSource = HomePageSource.GetFromDb(this.App);
                    if (defaultDbSource != HomePageSource.SourceType.Default)
                        homeSourceType = defaultDbSource;
                }

                // Only the start dashboard and the in-place branch set LastSuccessUrl; the splash
                // screen and guide view branches only queue a client redirect.
                switch (homeSourceType) {
                    case HomePageSource.SourceType.SplashScreen: {
                            NavigateToUserSplashScreen();
                            break;
                        }

                    case HomePageSource.SourceType.StartDashboard: {
                            NavigateToStartDashboard();
                            break;
                        }

                    case HomePageSource.SourceType.StartGuideView: {
                            // StartGuideView can come from the URL or the database even when no
                            // start guide page exists; in that case control jumps to the default
                            // branch and the page is built in place.
                            if (this.App.StartGuidePage == null)
                                goto default;
                            string autoHelpOwner = "GuideView:" + this.App.StartGuidePage.Name;
                            // Help is registered under the owner key 'GuideView:' plus the page
                            // name before the client is sent to the view.
                            PresentationManager.SetAutomatedHelpUrl(autoHelpOwner, AutomatedHelp.GetAutomatedHelpFile(this.App.ModelSource, App.StartGuidePage.AutomatedHelpIndex), AutomatedHelpOwner.GuideView);
                            NavigateToGuideView();
                            break;
                        }

                    // Default, and any value not handled above, records the page URL as
                    // LastSuccessUrl and renders the page here.
                    default: {
                            this.subSession.LastSuccessUrl = this.PageUrl;
                            this.CreateGuidePageContent();
                            break;
                        }
                }
            }
            finally {
                CheckModelSourceStatus();
            }
        }

        /// <summary>
        /// Builds the whole page inside one root div sized 100% by 100%. It holds the toolbar, the
        /// guide menu and guide page when a start guide page exists, then the navigator, stereotype
        /// and language selectors, shield, link helper and timeout overlay. Once the div is added,
        /// the method queues the global scripts, the title script and the help, broadcast,
        /// secondary view, feedback and help bot checks, and it notifies WebPolling of the reload
        /// last.
        /// </summary>
        public void CreateGuidePageContent() {
            GenericControl pageRootControl = this.CreatePageRootDiv();
            pageRootControl.Style["width"] = "100%";
            pageRootControl.Style["height"] = "100%";

            this.CreateMainToolBar(pageRootControl, true);

            if (this.App.StartGuidePage != null) {
                this.CreateGuidePageMenu(pageRootControl, true);
                // The guide page itself is created only for a GPStartPage; any other start guide
                // page type gets the menu alone.
                if (this.App.StartGuidePage is GPStartPage) {
                    GenericControl guide = this.CreateGuidePage(pageRootControl);
                }
            }

            string profileAutomatedHelpOwner = AutomatedHelp.GetProfileOwneKeyName(this.App.ModelSource.User.CurrentProfile.Name);
            PresentationManager.SetAutomatedHelpUrl(profileAutomatedHelpOwner, AutomatedHelp.GetAutomatedHelpFile(this.App.ModelSource, App.ModelSource.User.CurrentProfile.AutomatedHelpIndex), AutomatedHelpOwner.UserProfile);

            ObjectNavigator navi = new ObjectNavigator(this);
            pageRootControl.Controls.Add(navi);

            StereotypeSelector defaultStereotypeSelector = new StereotypeSelector(this);
            pageRootControl.Controls.Add(defaultStereotypeSelector);

            LeadLanguageSelector leadLanguageSelector = new LeadLanguageSelector(this);
            pageRootControl.Controls.Add(leadLanguageSelector);

            ShieldControl shield = new ShieldControl(this);
            pageRootControl.Controls.Add(shield);

            GenericControl aLink = new LinkHelper(this);
            pageRootControl.Controls.Add(aLink);

            TimeoutWarningOverlay timeoutWarningOverlay = new TimeoutWarningOverlay();
            pageRootControl.Controls.Add(timeoutWarningOverlay);
            this.AddRootDiv(pageRootControl, true);

            this.SetMobileAppClienFlags();

            // The global scripts are added and then moved to the top of the content objects, ahead
            // of any already queued.
            ContentObject globalScript = this.AddContentObject("", null, ControlRenderingHelper.GetGlobalScripts());
            this.MoveContentObjectTop(globalScript);

            string pageTitle = Tr.Translate("Home");
            // The translated 'Home' title gets database information appended only when App is set.
            if (App != null)
                pageTitle = AlfaPresentationApp.AddDbInfoToPageTitle(this.App.ModelSource, pageTitle);
            this.AddContentObject("", null, string.Format("document.title = \"{0}\";", pageTitle));

            AddGlobalInitScript();
            AutomatedHelp.HelpEntry inlineHelp = PresentationManager.GetAutomatedHelpUrl();
            this.AddAutomatedHelpToClent(inlineHelp);
            this.ShowHideBroadcastMessage();
            this.CheckForSecondaryViews();
            this.CheckFeedbackForSameObject(true);
            this.CheckHelpBot(true);

            Common.WebPolling.OnPageReload(this);
        }

        /// <summary>
        /// Opens the graphic view 'BMK_DGRM_START' through a navigate event on the app. It then
        /// adds the help, feedback and help bot checks and records the page URL as LastSuccessUrl.
        /// </summary>
        private void NavigateToStartDashboard() {
            IPresentationObject po = this.App;
            AlfaHtmlOperation aOperation = new AlfaHtmlOperation();
            aOperation.Type = PresentationEventType.Navigate_OpenGraphicView;
            aOperation.View = "BMK_DGRM_START";

            ExecuteNavigationEvent(po, aOperation);
            this.AddAutomatedHelpToClent();
            this.CheckFeedbackForSameObject(true);
            this.CheckHelpBot(true);
            this.subSession.LastSuccessUrl = this.PageUrl;
        }

        /// <summary>
        /// Sends the client to the start guide page's graphic view. A link to Application.aspx is
        /// built for 'GraphicView:' plus the page name, and a script assigning it to
        /// document.location.href is queued with HideShield set to false.
        /// </summary>
        private void NavigateToGuideView() {
            string anchorTarget = "";
            AlfaActionInfo actionData = new AlfaActionInfo();
            actionData.View = "GraphicView:" + this.App.StartGuidePage.Name;
            anchorTarget = ControlRenderingHelper.CreateViewNavigationLink(this, "Application.aspx", actionData, 0, null);

            string pseudo_script_code = string.Format("document.location.href = \"{0}\"", anchorTarget);
            ContentObject replace = this.AddContentObject(null, null, pseudo_script_code);
            replace.HideShield = false;
        }

        /// <summary>
        /// Performs the same client-side redirect as NavigateToGuideView, but targets the fixed
        /// splash screen view name.
        /// </summary>
        private void NavigateToUserSplashScreen() {
            string anchorTarget = "";
            AlfaActionInfo actionData = new AlfaActionInfo();
            actionData.View = "GraphicView:_SPLASH_SCREEN_VIEW_NAME_";
            anchorTarget = ControlRenderingHelper.CreateViewNavigationLink(this, "Application.aspx", actionData, 0, null);

            string pseudo_script_code = string.Format("document.location.href = \"{0}\"", anchorTarget);
            ContentObject replace = this.AddContentObject(null, null, pseudo_script_code);
            replace.HideShield = false;
        }
    }
}
