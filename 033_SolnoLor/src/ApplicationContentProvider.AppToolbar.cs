/*
 * Handles clicks on the main application toolbar, plus the forms and dialogs those clicks open,
 * for the current session. MainAppToolbarClicked dispatches on the button name. Prefixed names
 * carry their argument after the prefix, and fixed names go through a switch to helpers such as
 * GoHome, CheckNavigateToTeamsLogin, the form creators and the user edit handlers. Each helper
 * answers in one of two ways: it queues a browser script with AddContentObject, or it rewrites the
 * event and sends it through PresentationManager. Submitted forms (password, checkbox warning,
 * bookmark, desktop move) read their input from the event's XML attributes and usually answer with
 * an AfterOK script call. Teams login state lives on the user's teamsInfo; the toolbar's Teams
 * button clears it before forcing a new authorization request.
 */
using QuanoLix;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using TelbeVo;
using PrideRen;
using System.IO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;

using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;

using Newtonsoft.Json;


namespace SolnoLor
{
    public partial class ApplicationContentProvider : Common.ContentProvider
    {
        /// <summary>
        /// Decides whether the browser must go to the Teams authorization page and, if so, queues
        /// that redirect as a script. Returns true only when the redirect was queued. Any exception
        /// is logged and yields false, so a caller sees a failure as "no login handled".
        /// </summary>
        protected bool CheckNavigateToTeamsLogin(bool bRequestNewAuthCode= false)
        {
            bool handledLogin = false;
            try
            {
                string teamsUserId = App.ModelSource.User.teamsInfo.TeamsUserId;
                // Goes on only when the user has a Teams user id and either a new code is forced
                // or no auth code is stored yet. An existing auth code therefore blocks the
                // redirect unless bRequestNewAuthCode is true.
                if (!string.IsNullOrEmpty(teamsUserId) && (bRequestNewAuthCode || string.IsNullOrEmpty(App.ModelSource.User.teamsInfo.TeamsAuthCode)))
                {
                    AlfaMSTeamsSharedConfiguration teamsSharedConf = AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(App.ModelSource);
                    if (teamsSharedConf.TeamsEnabled)
                    {
                        // These are the offline-access and default Microsoft Graph scopes. They
                        // are also stored on the user below, so a later call can compare them with
                        // ScopesMatch.
                        string reqScopes = "offline_access https://graph.microsoft.com/.default";

                        // The token date only counts when it holds a real value; null, MinValue,
                        // MaxValue and default leave bTokenExpired false. Example: a token dated
                        // 10 days ago with DefaultMaxTokenDays 7 gives date + 7 days < now, so it
                        // is expired.
                        bool bTokenExpired = false;
                        DateTime? tokenDate = App.ModelSource.User.teamsInfo.TeamsTokenDate;
                        if (tokenDate != null && tokenDate != DateTime.MinValue
                            && tokenDate != DateTime.MaxValue && tokenDate != default(DateTime))
                            bTokenExpired = tokenDate.Value.AddDays(teamsSharedConf.DefaultMaxTokenDays) < DateTime.Now;

                        // A redirect is built when it is forced, when the token has expired, when
                        // no refresh token is stored, or when the stored scopes differ from
                        // reqScopes. Otherwise the stored refresh token stays in use.
                        if (bRequestNewAuthCode || bTokenExpired
                            || (!string.IsNullOrEmpty(reqScopes) && (string.IsNullOrEmpty(App.ModelSource.User.teamsInfo.TeamsRefreshToken)
                            || !TeamsManager.ScopesMatch(App.ModelSource.User.teamsInfo.TeamsTokenScopes, reqScopes))))
                        {
                            TeamsIntegrationInfo teamsConfig = teamsSharedConf.ActiveConfig;

                            // The requested scopes are recorded and the old refresh token and
                            // me-id are blanked before the redirect. Until a new code arrives, the
                            // user holds no stale token that matches the new scopes.
                            App.ModelSource.User.teamsInfo.TeamsTokenScopes = reqScopes;
                            App.ModelSource.User.teamsInfo.TeamsRefreshToken = "";
                            App.ModelSource.User.teamsInfo.TeamsMeId = "";

                            string htmlEncodedScopes = AlfaRunTimeEnv.RuntimePlatformService.HtmlEncode(reqScopes);
                            string htmlEncodedRedirUri = AlfaRunTimeEnv.RuntimePlatformService.HtmlEncode(TeamsManager.GetRedirectUri(App.ModelSource));
                            string authClientID = teamsConfig.ClientID;
                            // The auth URL template is chosen by the active config's multitenant
                            // flag, and the tenant id fills its {0} placeholder.
                            string authTeamsUrlWithTenantID = string.Format(teamsSharedConf.Teamsinternalconfig.GetAuthUrl(teamsSharedConf.ActiveConfig.IsMultitenant), teamsConfig.TenantID);
                            // The state value is the Teams auth-code prefix followed by this
                            // sub-session's Uid, and goes into the query as the fourth argument.
                            string authState = TeamsManager.TEAMS_AUTH_CODE_STATE_PREFIX + subSession.Uid;
                            // AuthUrlParams is appended and filled by position: client id, encoded
                            // redirect URI, encoded scopes, state, then Teams user id.
                            string redirUrl = string.Format(authTeamsUrlWithTenantID + teamsSharedConf.Teamsinternalconfig.AuthUrlParams,
                                                                        authClientID, htmlEncodedRedirUri, htmlEncodedScopes, authState, App.ModelSource.User.teamsInfo.TeamsUserId);
                            string navigate = string.Format("document.location.href = \"{0}\"", redirUrl);

                            // The navigation is sent as a script content object with no target,
                            // the same way the other redirects in this file are.
                            ContentObject co = AddContentObject(null, null, navigate);
                            co.HideShield = false;
                            handledLogin = true;

                            LogHelper.WriteDebug(LogSubjects.Exception, string.Format("CheckNavigateToTeamsLogin: User will be redirected to {0}", redirUrl));
                        }
                        else
                        {
                            LogHelper.WriteDebug(LogSubjects.Exception, "CheckNavigateToTeamsLogin: previous refresh token will be re-used.");
                        }
                    }
                    else
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, "CheckNavigateToTeamsLogin teamsconfig not enabled");
                    }
                }
                else
                {
                    // Explains a skipped redirect; both messages are written when both conditions
                    // hold.
                    if (!string.IsNullOrEmpty(App.ModelSource.User.teamsInfo.TeamsAuthCode))
                        LogHelper.WriteDebug(LogSubjects.Exception, "CheckNavigateToTeamsLogin TeamsAuthCode not empty");
                    if (string.IsNullOrEmpty(teamsUserId))
                        LogHelper.WriteDebug(LogSubjects.Exception, "CheckNavigateToTeamsLogin teamsuserid is empty");
                }

            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, "CheckNavigateToTeamsLogin " + e.Message);
            }
            return handledLogin;
        }


        /// <summary>
        /// Routes a main-toolbar click by button name. ev.Type is reset to None first, so the click
        /// leads nowhere unless a branch turns the event into an Action/Click with a target page in
        /// Arg.
        /// </summary>
        private void MainAppToolbarClicked(PresentationEvent ev)
        {
            // HandleSessionExpired is called when the app or its toolbar is gone, and the click
            // is not processed further.
            if (App == null || App.MainToolBar == null)
            {
                HandleSessionExpired();
                return;
            }
            ev.Type = PresentationEventType.None;
            // A button id not found on the toolbar leaves the event as None and does nothing.
            AlfaButton btn = App.MainToolBar.FindButtonById(ev.ButtonId);
            if (btn != null)
            {
                // This check is a separate if, not part of the chain below. A SetProfile_ button
                // therefore also reaches the final switch, which has no matching case for it, so
                // nothing more happens there.
                if (btn.Name.StartsWith("SetProfile_"))
                {
                    // The profile name is the rest of the button name, e.g. "SetProfile_Sales"
                    // gives "Sales".
                    string pf = btn.Name.Replace("SetProfile_", "");
                    
                    App.ChangeUserProfile(pf);
                    
                    // A missing license state, OK or Info counts as accepted, and Info is lowered
                    // to OK before going on. Any other result shows the license dialog instead of
                    // navigating home.
                    if (ev.LicenseState == null || ev.LicenseState.Result == AlfaLicenseValidationState.Results.OK
                            || (ev.LicenseState.Result == AlfaLicenseValidationState.Results.Info))
                    {
                        if (ev.LicenseState != null) ev.LicenseState.Result = AlfaLicenseValidationState.Results.OK;
                        // The sub-session is given the profile the App now reports as current, and
                        // the event becomes a click to Home.aspx.
                        subSession.ChangeProfile(App.ModelSource.User.CurrentProfile);
                        ev.Type = PresentationEventType.Action;
                        ev.SubType = ButtonOperation.Click;
                         ev.Arg = "Home.aspx";
                    }
                    else
                    {
                        HandleUserLicenseEvent(ev);
                    }

                    // The bots are refreshed whatever the license outcome, because
                    // App.ChangeUserProfile has already run.
                    App.ShowHideHelpBot();
                    App.ShowHideFeedbackBot();
                    ShowHideFeedbackSameObjectBot();
                }

                if (btn.Name.StartsWith("ChangeMandate_"))
                {
                    string sMand = btn.Name.Replace("ChangeMandate_", "");
                    // The mandate number is the suffix parsed as an int, e.g. "ChangeMandate_3"
                    // gives 3, followed by navigation home.
                    int iMand = int.Parse(sMand);
                    App.ChangeUserMandate(iMand);

                    ev.Type = PresentationEventType.Action;
                    ev.SubType = ButtonOperation.Click;
                    ev.Arg = "Home.aspx";
                }
                else if (btn.Name.StartsWith("RequestProfile_"))
                {
                    // The profile reference comes from the button's Tag. The request passes
                    // through the full preprocess, handle and response steps so that whatever
                    // App.RequestProfile put on the event gets rendered.
                    AlfaReference profileRef = btn.Tag as AlfaReference;
                    if (!profileRef.IsEmpty)
                    {
                        bool Success = App.RequestProfile(ev, profileRef);

                        PreprocessManagerEvent(ev);
                        PresentationManager.HandleEvent(ev);
                        HandlePresentationManagerResponse(ev);
                    }

                }
                else if (btn.Name.StartsWith("SelectLanguage_"))
                {
                    // The language code is the suffix parsed as an int, e.g. "SelectLanguage_1031"
                    // gives 1031.
                    string lang = btn.Name.Substring("SelectLanguage_".Length);
                    int langCode = int.Parse(lang);
                    // The culture is set before the chat bot reset and the reload, so both are
                    // produced under the new culture.
                    subSession.SetCulture(langCode);
                    App.ResetChatBot();
                    ContentObject ob = Reload(string.Empty);
                    App.ShowHideHelpBot();
                    ob.HideShield = false;
                }
                else
                {
                    // Collects the navigation script made by a case, so HideShield can be cleared
                    // once after the switch.
                    ContentObject cObj = null;
                    switch (btn.Name)
                    {
                        case "Home":
                            GoHome();
                            break;

                        // Each HomeToX case passes an explicit source, which GoHome saves as the
                        // user's home source before navigating.
                        case "HomeToSplach":
                            GoHome(AlfaPresentationApp.HomePageSource.SourceType.SplashScreen);
                            break;

                        case "HomeToGV":
                            GoHome(AlfaPresentationApp.HomePageSource.SourceType.StartGuideView);
                            break;
                        
                        case "HomeToGP":
                            GoHome(AlfaPresentationApp.HomePageSource.SourceType.GPBrowser);
                            break;

                        case "HomeToDash":
                            GoHome(AlfaPresentationApp.HomePageSource.SourceType.StartDashboard);
                            break;

                        case "Logout":
                            LogoutUser("", true, "");
                            break;

                        case "Restart":
                                AlfaWebApplication.RestartApplication();
                                break;

                        case "RereadMM":
                            RereadMM(ev);
                            break;

                        case "CreateBookmark":
                            CreateCreateBookmarkForm();
                            break;

                        case "SplashScreen":
                            HandleEditSplashScreen(ev);
                            HandlePresentationManagerResponse(ev);
                            break;

						// false marks the password form as opened from the toolbar, not as part of
						// login.
						case "ChangePassword":
							 CreateChangePasswordForm(false);
						     break;

                        // Blanks every stored Teams credential and then forces a new authorization
                        // request. With the refresh token and scopes now empty, the check
                        // redirects whenever Teams is enabled and the user has a Teams user id.
                        case "RequestTeamsAuthorizationCode":
                            App.ModelSource.User.teamsInfo.TeamsAuthCode = "";
                            App.ModelSource.User.teamsInfo.TeamsTokenScopes = "";
                            App.ModelSource.User.teamsInfo.TeamsRefreshToken = "";
                            App.ModelSource.User.teamsInfo.TeamsMeId = "";
                            CheckNavigateToTeamsLogin(true);
                            break;

                        case "UserSettings":
                            HandleUserSettingsEvent(ev);
                            HandlePresentationManagerResponse(ev);
                            break;

                        case "UserPersonalInfo":
                            HandleUserPersonalInfoEvent(ev);
                            HandlePresentationManagerResponse(ev);
                            break;

                        case "ShowBookmarkView":
                            // Sends the browser to Application.aspx with the navigation prefix for
                            // the bookmark desktop.
                            string showbmkview_url = "Application.aspx" + AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.Navigate_BookmarkDesktop);
                            string showbmkview_navigate = "document.location.href = \"" + showbmkview_url + "\"";
                            cObj = AddContentObject(null, null, showbmkview_navigate);
                            break;

                        case "CollaborationExplorer":
                            // Same pattern for a business function; its name follows the prefix.
                            string url = "Application.aspx" + AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.Navigate_BusinessFunction) + "CLBR_Explorer";
                            string navigate = "document.location.href = \"" + url + "\"";
                            cObj = AddContentObject(null, null, navigate);
                            break;


                        case "ShowDesignInfo":
                            break;

                        case "ContextHelp":
                            CreateHelpSelectorForm();
                            break;

                        case "SuperUserAssistance":
                            MailSuperUserAssistance(ev);
                            break;

                        case "ExpandHelp":
                            ShowExpandHelp();
                            break;

                        case "MailExpressView":
                            MailExpressView(ev);
                            break;

                        case "About":
                            ShowAboutDialog("About");
                            break;

                        case "AboutSession":
                            ShowAboutDialog("AboutSession");
                            break;



                        case "EssTest":
                            EssTest();
                            break;

                        case "DevExpressDashboartTest":
                            DevExpDashboardTest(ev);
                            break;

                        // Turns the click into a navigation action whose reference is the button
                        // id. An ActionInfo already on the event is kept, and only its reference
                        // is replaced.
                        case "BmkTreeMenu":
                            ev.Type = PresentationEventType.Action;
                            ev.SubType = ButtonOperation.Click;
                            if (ev.ActionInfo == null)
                                ev.ActionInfo = new AlfaActionInfo(btn.Name, ButtonOperation.Click);
                            ev.ActionInfo.Reference = new AlfaReference(btn.Id);
                            ev.Sender = App;
                            HandleNavigationEvent(ev);
                            break;

                        case "ShowCurrentViewBookmarks":
                            ev.Type = PresentationEventType.Action;
                            ev.SubType = ButtonOperation.Click;
                            if (ev.ActionInfo == null) ev.ActionInfo = new AlfaActionInfo(btn.Name, ButtonOperation.Click);
                            // Same as BmkTreeMenu, but "_cv" is taken out of the id first, e.g.
                            // "B12_cv" gives reference "B12".
                            ev.ActionInfo.Reference = new AlfaReference(btn.Id.Replace("_cv", ""));
                            ev.Sender = App;
                            HandleNavigationEvent(ev);
                            break;


                            
                        // Switches user activity recording on or off, then places the wizard's
                        // secondary views.
                        case "RecGuidedNavFlow":
                            App.ModelSource.UserActivityTracking.ToggleRecording();
                            this.WindowPosForWizardSecondaryViews(ev);
                            break;
                        
                        case "PlayGuidedNavFlow":

                            HandleGuidedNavigationFlow(ev, true);
                            break;
                    }
                    // Only the ShowBookmarkView and CollaborationExplorer cases fill cObj.
                    if (cObj != null) cObj.HideShield = false;
                }
            }
        }



        /// <summary>
        /// Expand clients and external-bookmark sessions always go to their own target, and the
        /// chosen home source is ignored for them.
        /// </summary>
        private void GoHome(AlfaPresentationApp.HomePageSource.SourceType hs = AlfaPresentationApp.HomePageSource.SourceType.Default)
        {
			// Expand clients always reload Expand.aspx. The nc parameter carries the current tick
			// count, so every navigation URL is distinct.
			if (App.AppClientType == AppClientType.Expand)
            {
                AddContentObject(null, null, "document.location.href = \"" + "Expand.aspx?nc=" + System.DateTime.Now.Ticks + "\";");
            }
            else if (App.ExternalBookmark != null)
            {
                AddContentObject(null, null, "document.location.href = \"" + App.ExternalBookmark.BookmarkUrl+ "\";");
            }
            else
            {
                // A source other than Default is stored in the database before navigating, so it
                // persists for the user.
                if (hs != AlfaPresentationApp.HomePageSource.SourceType.Default)
                {
                    AlfaPresentationApp.HomePageSource.SaveToDb(App, hs);
                }
                string hspar = "";
                // Only sources other than Default and GPBrowser are passed in the URL. Example:
                // StartDashboard adds "&home_source=StartDashboard", while GPBrowser is saved but
                // adds nothing.
                if (hs != AlfaPresentationApp.HomePageSource.SourceType.Default && hs != AlfaPresentationApp.HomePageSource.SourceType.GPBrowser)
                    hspar = "&home_source=" + hs.ToString();
                AddContentObject(null, null, "document.location.href = \"" + "Home.aspx" + "?nc=" + System.DateTime.Now.Ticks + hspar + "\";");
            }
        }

        /// <summary>
        /// Toggles the same-object feedback bot for the current view. If the view lookup throws,
        /// the error is logged and the bot is toggled with empty reference and browse type.
        /// </summary>
        private void ShowHideFeedbackSameObjectBot()
        {
            string objRef = "";
            string objBrowseType = "";
            try
            {
                GetCurrentViewForFeedbackCheck(out objRef, out objBrowseType);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message);
            }
            App.ShowHideFeedbackSameObjectBot(objRef, objBrowseType);
        }


        /// <summary>
        /// Handles a submit from the checkbox message form. A missing or unparsable afterlogin or
        /// checked attribute counts as false, and a missing subtype as an empty string.
        /// </summary>
        protected void HandleCheckboxMessageFormEvent(PresentationEvent ev)
        {
            AlfaModelSource ModelSource = PresentationManager.ModelSource;
            string subt = ev.XmlAttributes["ev-subtype"];
            if (string.IsNullOrEmpty(subt)) subt = "";
            string afterlogin = ev.XmlAttributes["afterlogin"];
            if (string.IsNullOrEmpty(afterlogin)) afterlogin = "";
            bool bAfterLogin = false;
            if (!bool.TryParse(afterlogin, out bAfterLogin)) bAfterLogin = false;
            string checkstr = ev.XmlAttributes["checked"];
            if (string.IsNullOrEmpty(checkstr)) checkstr = "";
            bool bCheckBoxChecked = false;
            if (!bool.TryParse(checkstr, out bCheckBoxChecked)) bCheckBoxChecked = false;


            bool bClosedChckWarndialog = false;
            try
            {
                // The flag is set before the user update, so the finally block still sends AfterOK
                // even when storing the choice throws.
                if (bCheckBoxChecked && subt == CheckboxMessageForm.Subtypes.DisableExpandCultureWarning.ToString()) {
                    bClosedChckWarndialog = true;
                    ModelSource.UserManager.UpdateUserLoginDetail_DisableExpandCultureWarning(ModelSource.User);
                }

                // This subtype asks for the Expand culture warning to be shown, passing on whether
                // this is part of login.
                if (subt == CheckboxMessageForm.Subtypes.CheckExpandConfigCultureWarning.ToString())
                {
                    this.ShowWarningMessageForExpandCulture(ev, bAfterLogin);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message);
            }
            finally {
                // Runs whether or not an exception was logged, closing the form only when the
                // disable choice was made.
                if (bClosedChckWarndialog)
                {
                    string script = "js_checkboxmessageform.AfterOK()";
                    AddContentObject("", null, script);
                }
            }
        }

        /// <summary>
        /// Handles a password form submit. A missing old password is replaced by UserManager's
        /// NullOldPwdTocken before the change.
        /// </summary>
        protected void ChangePassword(PresentationEvent ev)
        {
            AlfaModelSource ModelSource = PresentationManager.ModelSource;
            string oldPwd = ev.XmlAttributes["opwd"];
            if (oldPwd == null) oldPwd = ModelSource.UserManager.NullOldPwdTocken;
            string pwd1 = ev.XmlAttributes["npwd"];
            string pwd2 = ev.XmlAttributes["cpwd"];
            string afterlogin = ev.XmlAttributes["afterlogin"];



            try
            {
                // The flag is true exactly when afterlogin is missing or empty, i.e. the change
                // was not made during login.
                bool bChgPwdOrcedAfterLogin = String.IsNullOrEmpty(afterlogin);

                ModelSource.UserManager.ChangePassword(ModelSource.User, pwd1, pwd2, oldPwd, DateTime.Now, false, bChgPwdOrcedAfterLogin);

                // When the change was made during login, the user is logged in again with the new
                // password through the sub-session.
                if (!String.IsNullOrEmpty(afterlogin))
                {
                    AlfaLoginInfo loginInfo = new AlfaLoginInfo(App.ModelSource.User.Name, pwd1);
                    
                    subSession.LoginUser(loginInfo);                    
                }

                // On success the form gets a translated message and its AfterOK call.
                string script = "js_passwordform.okMsg = \"" + Tr.Translate("Your password has been successfully changed.")+"\";js_passwordform.AfterOK()";
                AddContentObject("", null, script);
            }
            catch (Exception error)
            {
                try
                {
                    // A failed change may have raised the failed login count. A limit above -1
                    // that has been reached logs the user out with a message. Example:
                    // MaxFailedLogins 3 and FailedLoginCount 3 leads to logout.
                    if (ModelSource.Alias.ServerOptions.MaxFailedLogins > -1
                        && ModelSource.User.FailedLoginCount >= ModelSource.Alias.ServerOptions.MaxFailedLogins)
                    {
                        this.LogoutUser("", true, Tr.Translate("The maximum number of failed logins has been reached."));
                        return;
                    }
                }
                catch (Exception error2)
                {
                    // If reading the limit throws, that second error is the one shown to the user.
                    error = error2;
                }

                // Otherwise the error is shown in a message form that raises SetProperty when
                // closed.
                EventMessage em = new EventMessage(error);
                MessageForm msgForm = MessageForm.Create(this, em);
                msgForm.CloseEvent = PresentationEventType.SetProperty;
            }
        }


        /// <summary>
        /// Stores one of the bookmarks that App.CreateBookmark produces, chosen by the form's index
        /// and filled from the first bmk element. Nothing is done when the event has no XML
        /// document or root element.
        /// </summary>
        private void CreateBookmark(PresentationEvent ev)
        {
            if (ev.XmlDocument != null && ev.XmlDocument.DocumentElement != null)
            {
                XmlElement node = (XmlElement)ev.XmlDocument.GetElementsByTagName("bmk")[0];
                int index = int.Parse(node.GetAttribute("index"));
                AppBookMarkArray array = App.CreateBookmark(bGenerateDataOnlyInMemory: false);
                AppBookMark bookmark = array[index];
                AlfaDataSet folders = AppBookMarkManager.GetUserShortcutFolders(PresentationManager.ModelSource);
                // The folder attribute is 1-based, with 0 meaning no folder. Example: "2" selects
                // folders[1], while "0" gives -1 and leaves FolderRef as it is.
                int folder = int.Parse(node.GetAttribute("folder")) - 1;
                if (folder >= 0)
                    bookmark.FolderRef = folders[folder].Reference;
                bookmark.Caption = node.GetAttribute("name");
                // The description is the text of the first descr child of the bmk element.
                XmlElement childNode = (XmlElement)node.GetElementsByTagName("descr")[0];
                bookmark.Comments = childNode.InnerText;
                string noAutoTranslateName = node.GetAttribute("noAutoTranslateName");
                string noAutoTranslateDesc = node.GetAttribute("noAutoTranslateDesc");
                string translations = node.GetAttribute("translations");
                bookmark.NoAutoTranslateDesc = noAutoTranslateDesc;
                bookmark.NoAutoTranslateName = noAutoTranslateName;
                bookmark.Translations = translations;
                // After the shortcut is saved, AfterOK closes the create-bookmark form.
                AppBookMarkManager.CreateShortcut(PresentationManager.ModelSource, "Bookmark", bookmark);
                string script = "js_createbookmark.AfterOK()";
                AddContentObject("", null, script);
            }
        }

        /// <summary>
        /// Moves a bookmark desktop item to the cell it was dropped on. Nothing happens when the
        /// sender is null.
        /// </summary>
        private void BkmDesktopItemMoved(PresentationEvent ev)
        {
            AlfaBookmarkDesktop desktop = (AlfaBookmarkDesktop)ev.Sender;
            if (desktop != null)
            {
                string item = ev.XmlAttributes["dropcell"];
                // dropcell must split on underscores into exactly three parts, the second and
                // third being column and row. Example: "cell_2_5" gives column 2, row 5; any other
                // shape is ignored.
                string[] cell = item.Split('_');
                if (cell.Length == 3)
                {
                    int col = int.Parse(cell[1]);
                    int row = int.Parse(cell[2]);
                    AlfaReference itemRef = new AlfaReference(ev.XmlAttributes["alfaref"]);
                    // ChangeItemPosition takes the row before the column.
                    desktop.ChangeItemPosition(itemRef, row, col);
                    // The pane is rebuilt, keeping the client selection when one is sent. Its
                    // outer HTML replaces the inner HTML of the objectview element.
                    BookmarkPane pane = new BookmarkPane(this, desktop);
                    item = ev.XmlAttributes["selection"];
                    if (item != null)
                        pane.ClientSelection = item;
                    pane.CreateContent(true);
                    ContentObject cont = AddContentObject("objectview", pane, "");
                    cont.HtmlSourceType = HtmlSourceType.OuterHtml;
                    cont.HtmlInsertType = HtmlInsertType.InnerHtml;
                }
            }
        }



        /// <summary>
        /// Shows a modal checkbox warning. The subtype is always DisableExpandCultureWarning, so
        /// submitting it with the box checked stores the user's choice in
        /// HandleCheckboxMessageFormEvent.
        /// </summary>
        protected void CreateCheckboxWarningForm(string caption, string message, string checkboxMessage, bool bAfterLogin)
        {
            CheckboxMessageForm frm = new CheckboxMessageForm(this);
            frm.Msg = message;
            frm.CheckboxMsg = checkboxMessage;
            frm.Caption = caption;
            frm.AfterLogin = bAfterLogin;
            frm.SubtypeForEvent = CheckboxMessageForm.Subtypes.DisableExpandCultureWarning.ToString();
            // Tab indexes step by 3000 per modal level, so each nested dialog gets its own range.
            // Example: ModalLevel 0 gives 4000 and level 1 gives 7000.
            frm.TabIndex = 1000 + (PresentationManager.ModalLevel + 1) * 3000;
            frm.CreateContent(true);
            ModalDialogForm.ShowDialog(this, frm);
        }


        /// <summary>
        /// If checking for an empty stored password throws, the error is ignored and the form
        /// treats the old password as not empty.
        /// </summary>
        protected void CreateChangePasswordForm(bool anAfterLogin)
        {
			bool isOldPassswordEmpty = false;
			try
			{				
				isOldPassswordEmpty = App.ModelSource.UserManager.IsUserPasswordEmpty(App.ModelSource.User.Reference);
			}
			catch (Exception)
			{
			}
            PasswordForm frm = new PasswordForm(this);
			frm.OldPassEmpty = isOldPassswordEmpty;

            frm.AfterLogin = anAfterLogin;
            frm.TabIndex = 1000 + (PresentationManager.ModalLevel + 1) * 3000;
            frm.CreateContent(true);
            ModalDialogForm.ShowDialog(this, frm);
        }

        /// <summary>
        /// The menu item name ("About" or "AboutSession" from the toolbar) is passed to the dialog,
        /// which is shown modally with the same tab index formula.
        /// </summary>
        protected void ShowAboutDialog(string aMenuItem)
        {
            AboutDialog frm = new AboutDialog(this, aMenuItem);
            frm.TabIndex = 1000 + (PresentationManager.ModalLevel + 1) * 3000;
            frm.CreateContent(true);
            ModalDialogForm.ShowDialog(this, frm);
        }

		/// <summary>
		/// Builds an in-memory graphic view holding one borderless DevExpDashboard presentation
		/// control that fills it. The view becomes current, and the event turns into a click to
		/// Application.aspx on tab 0.
		/// </summary>
		private void DevExpDashboardTest(PresentationEvent ev)
        {
            AlfaViewDef vdef = new AlfaViewDef
            {
                Type = AlfaViewDef.Types.GraphicView,
                Caption = "Dev Express Dashboard",
                IsConfigurable = false,
                IsCustomizable = false
            };
            AlfaControlDef cdef = new AlfaControlDef
            {
                Type = "Presentation",
                SubType = "DevExpDashboard",
                Source = "PO1",
                Dock = "Fill",
            };
            AlfaPresentationDef pdef = new AlfaPresentationDef { Name = "PO1", SubType = "DevExpDashboard" };
            cdef.Style.SetAllBorders(0, Color.Transparent);
            vdef.Controls.Add(cdef);
            vdef.PresentationObjects.Add(pdef);

            AlfaView view = new AlfaView(App.ModelSource, vdef, vdef.RunTimeIdStr);
            view.Init();
            App.SetCurrentView(view);

            // The query carries the link profile parameter, and in High URL security mode the
            // whole query string is encrypted.
            string url = "?tab=0" + ControlRenderingHelper.GetLinkProfileParam(this);
            if (subSession.Application.UrlSecurityMode == UrlSecurityMode.High)
                url = AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(url);

            ev.Arg = "Application.aspx" + url;
            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.Click;
        }

        /// <summary>
        /// Picks a view from App and the children of the current view and opens an image request
        /// for it in a new tab. Nothing happens when there is no current view or no view qualifies.
        /// </summary>
        private void EssTest()
        {
            AppBookMark bmk = App.CreateSplashScreenBookmark();
            if (App.CurrentView != null)
            {
                bool consoleReportView = false;
                PresentationObjectArray objs = new PresentationObjectArray();
                objs.Add(App);
                App.CurrentView.GetChildObjects(objs);
                // The first choice is any view that is a console report or whose definition is
                // owned by a report.
                AlfaView alfaview = objs.OfType<AlfaView>().FirstOrDefault(
                        vw => ((vw.IsConsoleReportView) || vw.ViewDef.OwnerTag is AlfaReport)
                        );

                if (alfaview == null)
                {
                    // Otherwise the list is scanned from the end for a non-splash object view, a
                    // history view in object view mode, or a console report view.
                    for (int i = objs.Count - 1; i >= 0; i--)
                    {
                        AlfaView vw = objs[i] as AlfaView;
                        if (vw != null)
                        {
                            if (vw.ViewType == AlfaViewType.ObjectView && !AlfaPresentationSplashScreenBuilder.IsSplashScreenView(vw.Name))
                            {
                                alfaview = vw;
                                break;
                            }
                            if (vw.ViewType == AlfaViewType.History && vw.ObjectViewMode == ObjectViewMode.ObjectView)
                            {
                                alfaview = vw;
                                consoleReportView = true;
                                break;
                            }
                            if (vw.IsConsoleReportView)
                            {
                                alfaview = vw;
                                consoleReportView = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    consoleReportView = alfaview.IsConsoleReportView;
                }

                if (alfaview != null)
                {
                    AlfaPresentationObject ob = null;
                    // Console report and history views are exported as a whole; other views export
                    // their first presentation object.
                    if (consoleReportView)
                    {
                        ob = alfaview;
                    }
                    else
                    {
                        ob = alfaview.GetFirstPresentationObject();
                    }

                    AlfaWebExportContextData wec = AlfaPublicationGenerator.EssentialObjects.PrepareContextData(ob);

                    // The export context is stored under a new unique key in the shared
                    // ExportContextData. A failed add throws, and the image URL refers to the key.
                    string key = AlfaWebExportContextData.CreateUniqueKey();
                    if (!AlfaRunTimeEnv.ExportContextData.TryAdd(key, wec))
                        throw new Exception("Cannot save export context");


                    string url = AlfaPublicationGenerator.EssentialObjects.GetImageRequestUrl(ob.ModelSource, key);
                    

                    AddContentObject("", null, "OpenUrlInNewTab(\"" + url + "\");");
                }
            }

        }

        /// <summary>
        /// Shows the license dialog through PresentationManager. e.LicenseState must be set, since
        /// its Result and Message are read.
        /// </summary>
        protected void HandleUserLicenseEvent(PresentationEvent e)
        {
            e.Sender = App;
            e.Type = PresentationEventType.Action;
            e.SubType = ButtonOperation.ALFA_SD_LICENSEVALIDATION_CHANGEPROFILE;

            AlfaButton btn = new AlfaButton("ALFA_LICENSEVALIDATION_CHANGEPROFILE");
            btn.Operation = ButtonOperation.ALFA_SD_LICENSEVALIDATION_CHANGEPROFILE;
            btn.ApplyTo = "System";
            btn.View = "CntxLicenseDialog_ErrorMsg";
            btn.Transaction = false;
            // The error message view is used by default, and the warning view only for a Warning
            // result.
            if (e.LicenseState.Result == AlfaLicenseValidationState.Results.Warning) btn.View = "CntxLicenseDialog_WarningMsg";
            e.ActionInfo = new AlfaActionInfo(btn);

            AlfaClass cls = App.ModelSource.FindClassByName("CntxLicense");
            // A temporary CntxLicense instance carries the license message into the dialog.
            e.ActionInfo.Instance = App.ModelSource.CreateTmpInstance(cls);

            App.ModelSource.Context.PutValue(e.ActionInfo.Instance, "Message", e.LicenseState.Message);
            // The result is set to OK before the event is handled, and the manager's response is
            // rendered here.
            e.LicenseState.Result = AlfaLicenseValidationState.Results.OK;

            PresentationManager.HandleEvent(e);
            HandlePresentationManagerResponse(e);
        }

        /// <summary>
        /// Opens the user settings editor on a temporary ALFA_USER_SETTINGS instance without a
        /// transaction. The toolbar caller renders the manager's response afterwards.
        /// </summary>
        protected void HandleUserSettingsEvent(PresentationEvent e)
        {
            AlfaClass cls = App.ModelSource.FindClassByName("ALFA_USER_SETTINGS");
            e.Sender = App;
            e.Type = PresentationEventType.Action;
            e.SubType = ButtonOperation.Edit;
            AlfaButton btn = new AlfaButton("ALFA_USER_SETTINGS");
            btn.Operation = ButtonOperation.Edit;
            btn.ApplyTo = "System";
            btn.View = "ALFA_USER_SETTINGS_Editor";
            btn.Transaction = false;
            e.ActionInfo = new AlfaActionInfo(btn);
            e.ActionInfo.Instance = App.ModelSource.CreateTmpInstance(cls);

            PresentationManager.HandleEvent(e);
        }

        /// <summary>
        /// Opens the personal info editor on the logged-in user's own instance. Unlike the settings
        /// editor, it runs with a transaction, and the toolbar caller renders the response.
        /// </summary>
        protected void HandleUserPersonalInfoEvent(PresentationEvent e)
        {
            AlfaReference userPersonRef = App.ModelSource.User.Reference;
            e.Sender = App;
            e.Type = PresentationEventType.Action;
            e.SubType = ButtonOperation.Edit;
            AlfaButton btn = new AlfaButton("Person");
            btn.Operation = ButtonOperation.Edit;
            btn.ApplyTo = "System";
            btn.View = "User_PersonalInfo_Editor";
            btn.Transaction = true;
            e.ActionInfo = new AlfaActionInfo(btn);
            e.ActionInfo.Instance = App.ModelSource.GetInstance(userPersonRef);

            PresentationManager.HandleEvent(e);
        }


    }

}
