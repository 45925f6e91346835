/*
 * Holds per-window state inside one ASP.NET session: a dictionary for arbitrary values plus its
 * own model source, presentation app, presentation manager, login info and profile id. Init checks
 * the application's main model source and calls CreateModelSource, which builds a
 * client-type-specific model source, starts it with system-admin login info, compares meta-model
 * guids and then creates the app and manager on top. LoginUser attaches a user and initialises the
 * bots, LogoutUser clears the credentials, and RereadModelSource rebuilds the stack and logs the
 * stored user back in. RequstServicing is a locked per-instance flag that the AJAX handler sets
 * while a request runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Threading;

using System.Web.Security;

using AlfaCore;

using PrideRen;
using TelbeVo;

using QuanoLix;
using AlfaCore.Authentication;
using AlfaCore.Design;
using MibeNor.Model.Configuration;

namespace SolnoLor.Common
{
    /// <summary>
    /// Summary description for SubSession
    /// </summary>
    public class SubSession : Dictionary<string, object>
    {
        /// <summary>
        /// Each instance gets its own request flag and empty credentials; uid stays "" and session
        /// stays null unless the two-argument constructor sets them.
        /// </summary>
        public SubSession()
        {
            requestServicingState = new RequstServicing(this);
            loginInfo.Username = "";
            loginInfo.Password = "";
        }
        /// <summary>
        /// Chains to the parameterless constructor first, then binds the uid that SubSessionManager
        /// uses as its key and the session state whose SessionID CreateModelSource copies to the
        /// model source.
        /// </summary>
        public SubSession(IAlfaSessionState aSession, string anUid) : this()
        {
            uid = anUid;
            session = aSession;
        }

        public ModelChanges ModelChanges { get => modelChanges; set => modelChanges = value; }

        /// <summary>
        /// Replaces uid with a new AlfaGuid, so any table keyed by the old uid must re-register the
        /// instance, as SubSessionManager.ChangeSubSessionUid does.
        /// </summary>
        public string CreateNewUid()
        {
            uid = AlfaGuid.New();
            return uid;
        }


        private string uid = "";
        private AppClientType appClientType = AppClientType.Standard;
        public AppClientType AppClientType
        {
            get { return appClientType; }
            set { appClientType = value; }
        }
        private IAlfaSessionState session = null;

        private AlfaModelSource ms = null;
        private AlfaPresentationApp app = null;
        private AlfaPresentationManager presManager = null;

        private Hashtable settingsHash = new Hashtable();
        private AlfaLoginInfo
            loginInfo = new AlfaLoginInfo();

        System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;

        private int treeId = 0;
        string lastSuccessUrl = "";


        bool bNew = true;

        private bool bDesignMode = false;
        private string designGuid = "";

        private bool firstAccess = true;
        private string profileId = "";
        private ModelChanges modelChanges = null;
        private bool bShowGPDOnly = false;

        private bool bAudioEnabled = false;

        private ObjectViewInplaceEditHelper objeViewInplaceHelper = new ObjectViewInplaceEditHelper();

        bool bDesignTest = false;

        private RequstServicing requestServicingState = null;

        /// <summary>
        /// Post-increment returns the current value and then advances it, so successive calls yield
        /// 0, 1, 2 and so on.
        /// </summary>
        public int GenerateTreeId()
        {
            return treeId++;
        }

        public string LastSuccessUrl
        {
            get { return lastSuccessUrl; }
            set { lastSuccessUrl = value; }
        }

        public bool FirstAccess
        {
            get { return firstAccess; }
            set { firstAccess = value; }
        }
        /// <summary>
        /// Returns the live Hashtable itself, so changes made by callers are kept in this
        /// sub-session.
        /// </summary>
        public Hashtable Settings
        {
            get
            {
                return settingsHash;
            }
        }

        public bool ShowGPDOnly
        {
            get
            {
                return bShowGPDOnly;
            }
            set
            {
                bShowGPDOnly = value;
            }
        }

        public string Uid
        {
            get
            {
                return uid;
            }
        }

        public bool DesignMode
        {
            get { return bDesignMode; }
        }
        public string DesignGuide
        {
            get { return designGuid; }
            set { designGuid = value; }
        }

        public IAlfaSessionState Session
        {
            get
            {
                return session;
            }
        }

        public bool IsNew
        {
            get
            {
                return bNew;
            }
            set
            {
                bNew = value;
            }
        }
        public AlfaPresentationApp Application
        {
            get
            {
                return app;
            }
        }

        public AlfaPresentationManager PM
        {
            get
            {
                return presManager;
            }
            set
            {
                presManager = value;
            }
        }

        public AlfaModelSource ModelSource
        {
            get
            {
                return ms;
            }
            set
            {
                ms = value;
            }
        }

        public string UserName
        {
            get
            {
                return loginInfo.Username;
            }
            set
            {
                loginInfo.Username = value;
            }
        }

        public string Password
        {
            get
            {
                return loginInfo.Password;
            }
        }

        public string ProfileId
        {
            get
            {
                return profileId;
            }
        }

        public AlfaLoginInfo LoginInfo
        {
            get
            {
                return loginInfo;
            }
            set
            {
                loginInfo = value;
            }
        }

        public RequstServicing RequestServicingState => requestServicingState;

        /// <summary>
        /// Uses the model source's scheme once one exists, and AlfaGuiScheme.CurrentScheme before
        /// that.
        /// </summary>
        public AlfaGuiScheme GuiScheme { get
            {
                AlfaGuiScheme res = AlfaGuiScheme.CurrentScheme;
                if (ms != null)
                    res = ms.GuiScheme;
                return res;
            } }

        /// <summary>
        /// Stays false until a model source has been created.
        /// </summary>
        public bool UseAria {
            get {
                bool res = false;
                if (ms != null)
                    res = ms.UseAria;
                return res;
            }
        }

        public ObjectViewInplaceEditHelper ObjeViewInplaceHelper => objeViewInplaceHelper;

        public bool AudioEnabled { get => bAudioEnabled; set => bAudioEnabled = value; }
        public bool DesignTest { get => bDesignTest; set => bDesignTest = value; }

        /// <summary>
        /// The client type is stored first because CreateModelSource switches on it. When there is
        /// no main model source, AlfaWebApplication.InitError is kept as the inner exception if it
        /// is set.
        /// </summary>
        public void Init(ContentProvider aContentProvider, AppClientType aClientType)
        {
            appClientType = aClientType;
            AlfaModelSource mainMs = AlfaWebApplication.MainMS;
            if (mainMs == null)
            {
                if(AlfaWebApplication.InitError != null) throw new Exception("", AlfaWebApplication.InitError);
                throw new Exception(Tr.Translate("Main model source has not been initialized by WEB application."));
            }
            CreateModelSource(aContentProvider);
        }

        public void CreateModelSource(ContentProvider aContentProvider)
        {
            // Clears the current model source before a replacement is built.
            ms?.Clear();

            AlfaModelSource mainMs = AlfaWebApplication.MainMS;

            AlfaModelSource currMs = null;
            // Recomputed on every build, so a rebuild from RereadModelSource, which passes null,
            // sets it to false.
            bDesignTest = aContentProvider != null && aContentProvider is DesignTestContentProvider;

            // Standard and Stateless wrap the main model source, while Expand creates a standalone
            // one that shares only ServiceProvider. Expand is refused with
            // WEB_WEB_EXPAND_SESSION_LIMIT when the application can create no more Expand
            // sub-sessions, unless this is a design test; unknown types throw before any model
            // source exists.
            switch (appClientType)
            {
                case AppClientType.Standard:
                    currMs = new AlfaWebModelSource(mainMs);
                    currMs.AlfaProduct = AlfaProducts.WebApplication;
                    break;
                case AppClientType.Expand:
                    if (!bDesignTest && !AlfaWebApplication.CanCreateNewExpandSubSession()) throw new AlfaCore.AlfaException(AlfaError.WEB_WEB_EXPAND_SESSION_LIMIT, Tr.Translate("Web Expand sessions limit has been exhausted."));
                    currMs = new AlfaModelSource(true) { ServiceProvider = mainMs.ServiceProvider };
                    currMs.AlfaProduct = AlfaProducts.ExpandWeb;
                    break;
                case AppClientType.Stateless:
                    currMs = new AlfaStatelessModelSource(mainMs);
                    currMs.AlfaProduct = AlfaProducts.WebApplication;
                    break;
                default:
                    throw new AlfaException(Tr.Translate("Unknown client type"));
            }

            currMs.CheckDbCompatibility = false;
            // The aliases are cloned so that this sub-session's model source holds its own copies
            // rather than the application's objects.
            AlfaMSAlias aka = mainMs.Alias.Clone();
            currMs.Alias = aka;

            if (AlfaWebApplication.ServerAlias != null)
                currMs.ServerAlias = AlfaWebApplication.ServerAlias.Clone();
            if (AlfaWebApplication.MasterAlias != null)
                currMs.MasterAlias = AlfaWebApplication.MasterAlias.Clone();
            // needed for some processes used from here in sub-session, especially licensing


            AlfaLoginInfo li = AlfaLoginInfo.CreateSysAdminLoginInfo(aka);
            // Started with system-admin login info built from the cloned alias; the second
            // argument is true only for Expand, and the real user is attached later by LoginUser.
            currMs.Start(li, appClientType == AppClientType.Expand, false, false, "");

            // When the database's meta-model guid differs from the application's, the whole web
            // application is restarted and this call throws, while ms still refers to the instance
            // cleared at the start.
            if (!currMs.DB.MMGuid.Equals(AlfaWebApplication.MMGuid))
            {
                AlfaWebApplication.RestartApplication();

                throw new Exception(Tr.Translate("The meta-model has been changed outside of the scope of the current Web application. The current Web application has been restarted."));
            }

            // The expand manager runs in Developer mode when the license has a developer, and in
            // Expand mode otherwise.
            if (appClientType == AppClientType.Expand)
            {
                if (AlfaRunTimeEnv.License.HasDeveloper)
                    currMs.CreateExpandManager(DeveloperMode.Developer);
                else
                    currMs.CreateExpandManager(DeveloperMode.Expand);
            }

            // The stack is assembled in dependency order: ms, then app over ms, then presManager
            // over both. Session.SessionID is read at the end, so a session must have been bound
            // through the two-argument constructor.
            ms = currMs;

            app = new AlfaPresentationApp(ms);
            app.AppClientType = appClientType;
            app.UrlSecurityMode = UrlSecurityMode.Low;
            if (appClientType == AppClientType.Expand)
                app.WebAppMode = AlfaWebAppMode.Expand;
            else
                app.WebAppMode = AlfaWebApplication.AppMode;
            app.DebugMode = AlfaWebApplication.DebugMode;
            app.CreateVisibleResponseBot();

            presManager = new AlfaPresentationManager(ms, app);
            ms.WebSubsessionID = uid;
            ms.WebSessionID = Session.SessionID;
        }

        // it is necessary to re-create instances
        public void RereadModelSource()
        {
            // Saves the meta-model culture (127 when there is no model source) and the expand
            // manager mode (Expand when there is none), drops the in-memory instances and
            // rebuilds. It then restores the mode, logs the stored user back in when a user name
            // is set, and reapplies the culture.
            int currCID = 127;
            if (ms != null)
                currCID = ms.MMCulture;
            var devMode = DeveloperMode.Expand;
            if (ms != null && ms.ExpandManager != null)
                devMode = ms.ExpandManager.Mode;
            if (ms != null)
                ms.RemoveAllInstancesFromMemory();
            CreateModelSource(null);
            if (ms != null && ms.ExpandManager != null)
                ms.ExpandManager.Mode = devMode;
            if (!string.IsNullOrEmpty(loginInfo.Username))
            {
                // Logs in again with UpdateLicenceTables off, and the finally sets it back to true
                // even if LoginUser throws.
                loginInfo.UpdateLicenceTables = false;
                try
                {
                    LoginUser(loginInfo);
                }
                finally
                {
                    loginInfo.UpdateLicenceTables = true;
                }
            }
            if (ms != null)
                ms.SetMMCulture(currCID);
        }

        /// <summary>
        /// Resets the app and clears profileId. Under forms authentication it fills anInfo from
        /// SAML session attributes or the OWIN principal, then sets the user for the client type.
        /// app is used without a null check in the switch, so CreateModelSource must have run
        /// first.
        /// </summary>
        public AlfaUser LoginUser(AlfaLoginInfo anInfo)
        {
            if (app != null)
            {
                app.Reset();
            }
            AlfaUser user = null;
            profileId = "";

            if (FormsAuthentication.IsEnabled)
            {
                if(AlfaWebApplication.Alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.SamlSSO)
                {
                    GetUpdateFromSamlDetails(anInfo);
                }
                if(AlfaWebApplication.Alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.SSO_AAD)
                {
                    GetUpdateFromAadDetails(anInfo);
                }
            }

            switch (appClientType)
            {
                case AppClientType.Standard:
                    if (!anInfo.IsVisitor)
                        user = app.SetUser(anInfo);
                    else
                        user = app.SetExpressViewUser(anInfo);

                    // Only the Standard path records a profile id; Expand and Stateless leave it
                    // as "".
                    if (user.CurrentProfile != null)
                        profileId = user.CurrentProfile.Reference.InstanceId.ToString();
                    break;
                case AppClientType.Expand:
                    user = app.SetExpandUser(anInfo);

                    break;
                case AppClientType.Stateless:
                    user = app.SetStatelessUser(anInfo);

                    break;
            }

            // Keeps the caller's object rather than a copy, so the field changes made later by
            // LogoutUser are seen through that object too.
            loginInfo = anInfo;

            loginInfo.Locale = Thread.CurrentThread.CurrentCulture.Name;
            app.CreateUserButtonPicture();
            ms.RecreateVoiceSupportManager();

            // These initialisers run after the user has been set and the voice support manager has
            // been recreated.
            this.Application.InitChatBot();
            this.Application.InitExternalVirtualAgent();
            this.Application.InitHelpBot();
            this.Application.InitFeedbackBot();
            this.Application.InitVisibleResponseBot();
            this.Application.InitFeedbackSameObjectBot();

            this.Application.InitGuidedNavFlowRecord();

            return user;
        }


        /// <summary>
        /// Resets the app, clears profileId and returns the isPasswordReset flag from
        /// app.ResetPasswordUser(userName).
        /// </summary>
        public bool ChangePassordUser(AlfaLoginInfo anInfo, string userName)
        {
            if (app != null)
            {
                app.Reset();
            }
            profileId = "";

            if (app.ResetPasswordUser(userName).isPasswordReset)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Notifies the license login handler when one is present, takes the expand repository
        /// offline, and switches an SSO alias back to Standard authentication. It then clears the
        /// credentials, user name and profile, removes "external_access" from the session and sets
        /// profileId to "0", whereas LoginUser and ChangeProfile use "". ms and session must both
        /// be set.
        /// </summary>
        public void LogoutUser(bool bWriteLog = false)
        {
            AlfaRunTimeEnv.LicenseManager?.LoginHandler?.LogoutUser(ms, ms.User);

            if (ms.ExpandManager != null)
                ms.ExpandManager.RepositoryManager?.GoOffline();

            if (ms.Alias.AuthConfiguration.IsSingleSignOn)
                ms.Alias.AuthConfiguration.AuthenticationMode = AuthenticationModes.Standard;

            if (bWriteLog) {
                string userName = ModelSource.GetUserTrackingName();
                string s = string.Format(Tr.Translate("The user {0} has logged out successfully."), userName);
                LogHelper.WriteInfo(LogSubjects.Authentication, s);
            }

            loginInfo.Username = "";
            loginInfo.Password = "";
            loginInfo.IsVisitor = false;
            loginInfo.IsCheckPassword = true;
            ModelSource.User.Name = "";
            ModelSource.User.SetCurrentProfile(null, ModelSource);

            session.Remove("external_access");

            profileId = "0";
        }


        /// <summary>
        /// Treats the user as logged in when the model source's user has a current profile.
        /// </summary>
        public bool IsUserLoggedIn()
        {
            return ModelSource.User != null && ModelSource.User.CurrentProfile != null;
        }
        /// <summary>
        /// A null profile clears both profileId and loginInfo.Profile.
        /// </summary>
        public void ChangeProfile(AlfaUserProfile aProfile)
        {
            if (aProfile != null)
            {
                profileId = aProfile.Reference.InstanceId.ToString();
                loginInfo.Profile = aProfile.Name;
            }
            else
            {
                profileId = "";
                loginInfo.Profile = null;
            }
        }

        /// <summary>
        /// Applies two checks in turn: a non-empty UserRef must equal the current user's reference
        /// string, and a non-empty ProfileId must parse as an int that matches an executable
        /// profile's instance id. For example, "12" passes only if some profile has InstanceId 12;
        /// "abc" makes int.Parse throw, which yields false; and empty values for both yield true.
        /// </summary>
        public bool HasProfileAccess(AlfaHtmlOperation anOp)
        {
            bool res = false;

            bool hasOpenObjectRights = false;
            if (!String.IsNullOrEmpty(anOp.UserRef))
            {
                string userId = ms.User.Reference.ToString();
                if (userId == anOp.UserRef)
                    hasOpenObjectRights = true;
            }
            else
                hasOpenObjectRights = true;

            if (hasOpenObjectRights)
            {
                if (String.IsNullOrEmpty(anOp.ProfileId))
                    res = true;
                else
                {
                    try
                    {
                        // This local shadows the profileId field, which stays unchanged.
                        int profileId = int.Parse(anOp.ProfileId);
                        for (int i = 0; i < ms.User.ExecutableProfiles.Count; i++)
                        {
                            if (ms.User.ExecutableProfiles[i].Reference.InstanceId == profileId)
                            {
                                res = true;
                                break;
                            }
                        }
                    }
                    catch
                    {
                        res = false;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// aCID is a culture identifier, and the CultureInfo constructor throws for an unknown one.
        /// It sets the locale, the current thread's culture, and the model source's meta-model and
        /// data cultures, records the user's last access, and rebuilds voice support.
        /// </summary>
        public void SetCulture(int aCID)
        {
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(aCID);
            loginInfo.Locale = ci.Name;
            Thread.CurrentThread.CurrentCulture = ci;
            ms.SetMMCulture(aCID);
            ms.SetDataCulture(aCID);
            ms.UserManager.UpdateUserLoginDetail_LassAccess(ms.User);
            ms.RecreateVoiceSupportManager();
        }


        /// <summary>
        /// Disposes the app and sets it to null, but only clears ms, which stays referenced.
        /// </summary>
        public void Dispose()
        {
            if (app != null)
            {
                app.Dispose();
                app = null;
            }
            if (ms != null)
            {
                ms.Clear();
            }
        }

        /// <summary>
        /// Copies the parent's login info. When both sub-sessions have apps and the URL carries a
        /// "glb" parameter, the parent app sets that value as the ancestor context of this app.
        /// </summary>
        public void CopyFromParentSubSession(SubSession aParentSubSession, string anUrl)
        {
            CopyLoginInfo(aParentSubSession.loginInfo);
            if (aParentSubSession.Application != null && app != null)
                if (!string.IsNullOrEmpty(anUrl))
                {
                    NameValueCollection u = WebUtils.GetUrlParams(anUrl);
                    if (!string.IsNullOrEmpty(u["glb"]))
                        aParentSubSession.Application.SetAncestorContext(app, u["glb"]);
                }
        }

        public void CopyLoginInfo(AlfaLoginInfo aLoginInfo)
        {
            // Copies through the copy constructor and marks the copy as a sub-session with no
            // password check; its principal is applied to the current thread, and any exception
            // from that step is ignored.
            loginInfo = new AlfaLoginInfo(aLoginInfo);
            loginInfo.IsSubSession = true;
            loginInfo.IsCheckPassword = false;
            try
            {
                if (loginInfo.Principal != null)
                    Thread.CurrentPrincipal = loginInfo.Principal;
            }
            catch { }
        }

        public void PrepareForRequest()
        {
            // Clears the database's last exception so that an error left by an earlier request is
            // not reported for this one.
            if ((ms != null) && (ms.DB != null))
                ms.DB.LastException = null;
        }

        // when a new window is opened then we need to pass some information, it is done by this stub
        public static void SaveSubsessionForNewWindowOrTab(IAlfaSessionState aSession, SubSession ss)
        {
            // Uses a single slot per session, so saving again overwrites the previous entry; the
            // getter returns null when the slot is empty or holds another type.
            aSession["ssSavedForNewWindowOrTab"] = ss;
        }

        public static SubSession GetSavedSubsessionForNewWindowOrTab(IAlfaSessionState aSession)
        {
            return aSession["ssSavedForNewWindowOrTab"] as SubSession;
        }

        public static void RemoveSavedSubsessionForNewWindowOrTab(IAlfaSessionState aSession)
        {
            aSession.Remove("ssSavedForNewWindowOrTab");
        }


        /// <summary>
        /// True only when audio is enabled and the model source culture name starts with "en-":
        /// "en-GB" passes, while "de-DE" or a bare "en" do not.
        /// </summary>
        public static bool Text2SpeechEnabled(ContentProvider anOwner)
        {
            bool res = false;
            if (anOwner.SubSession != null && anOwner.SubSession.AudioEnabled)
            {
                res = anOwner.SubSession.ModelSource.CurrentCulture.Name.StartsWith("en-");
            }
            return res;
        }
        
        // Get SAML user info from session and pass it to the login processor

        void GetUpdateFromSamlDetails(AlfaLoginInfo anInfo)
        {
            // Stores the session's "SAMLAttributes" dictionary, when present, as anInfo.Tag;
            // errors are logged and the login continues.
            try
            {

                    IDictionary<string, List<string>> attributes = Session?["SAMLAttributes"] as IDictionary<string, List<string>>;
                    if (attributes != null)
                {
                    anInfo.Tag = attributes;
                }
                
            }catch(Exception e)
            {
                LogHelper.WriteError(LogSubjects.Authentication, Tr.Translate(""), e);
            }
        }

        // Get AAD user info from session and pass it to the login processor

        void GetUpdateFromAadDetails(AlfaLoginInfo anInfo)
        {
            // Sets IsSSOUser before reading the claims, and the first identity with a non-empty
            // name supplies the principal and the user name. With no such identity, the user name
            // stays as passed in; errors are logged and swallowed.
            try
            {
                var currentPrincipal = HttpContext.Current.GetOwinContext().Authentication.User;
                anInfo.IsSSOUser = true;
                foreach (var claimsIdentity in currentPrincipal.Identities)
                {
                    if (!string.IsNullOrEmpty(claimsIdentity.Name))
                    {
                        anInfo.Principal = currentPrincipal;
                        anInfo.Username = claimsIdentity.Name;
                        break;
                    }
                }
            }catch(Exception e)
            {
                LogHelper.WriteError(LogSubjects.Authentication, Tr.Translate(""), e);
            }
        }

        /// <summary>
        /// Only web model sources are checked, returning false when their wrapped main source has
        /// been cleared; any other model source yields true.
        /// </summary>
        public bool IsMainSourceOk()
        {
            bool res = true;
            if (ms is AlfaWebModelSource)
            {
                AlfaWebModelSource webms = ms as AlfaWebModelSource;
                res = !webms.WebMainSource.Cleared;
            }

            return res;
        }

        /// <summary>
        /// Leaves non-web model sources untouched. For a web one it drops instances, swaps the main
        /// source, reinitialises rights, and reinitialises search when a search manager exists.
        /// </summary>
        public void ReplaceMainModelSource(AlfaModelSource aMS)
        {
            if (ms is AlfaWebModelSource)
            {
                AlfaWebModelSource webms = ms as AlfaWebModelSource;
                webms.RemoveAllInstancesFromMemory();
                webms.ChangeMainWebSource(aMS);
                ms.RightsManager.Init();

                if (ms.SearchManager != null)
                    ms.SearchManager.Init(ms, false);
            }
        }

        public void GetEditControlsForClass(ContentProvider anOwner, AlfaClass aClass)
        {
            // Replaces the helper with one built for aClass from the owner's app and presentation
            // manager.
            objeViewInplaceHelper = new ObjectViewInplaceEditHelper(anOwner.App, anOwner.PresentationManager, aClass);
        }

        /// <summary>
        /// Holds one flag per sub-session; each set, reset or read locks on the instance, so each
        /// of those calls is atomic on its own.
        /// </summary>
        public class RequstServicing
        {
            private bool bOngoing = false;
            private SubSession parentSubsession = null;

            public RequstServicing(SubSession aSubsession)
            {
                parentSubsession = aSubsession;
            }

            public void SetOngoing()
            {
                lock (this)
                {
                    bOngoing = true;
                }
            }
            public void ResetOngoing()
            {
                lock (this)
                {
                    bOngoing = false;
                }
            }

            public bool IsOngoing
            {
                get
                {
                    lock (this)
                    {
                        return bOngoing;
                    }
                }
            }


        }



    }
}
