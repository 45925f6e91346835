/*
 * Decides whether an automated help popup should appear for a user, object and link, and records
 * user actions on those popups. The static methods read and write the ALFA_AUTOMATED_HELP_TRACKING
 * and ALFA_AUTOMATED_HELP_DISABLED tables, using user settings, the current profile and
 * AlfaHelpManager URL building. An instance is a dictionary of help entries keyed by object key,
 * and it holds one pending entry for the UI. SetHelpUrl queues an entry only when the popup check
 * passes. GetUrl() hands that entry out once and clears it. AutomatedHelpWindowClosed stops a key
 * from being queued again in this instance.
 */
using QuanoLix;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AlfaCore
{
    /// <summary>
    /// Maps each help key to its entry; instance state beyond the dictionary is the pending entry
    /// and the last key/URL pair that passed the popup check.
    /// </summary>
    public class AutomatedHelp :Dictionary<string,AutomatedHelp.HelpEntry>
    {
        /// <summary>
        /// Entry waiting to be shown; set by SetHelpUrl and cleared by the next GetUrl() call.
        /// </summary>
        private HelpEntry urlEntry;
        /// <summary>
        /// Starts as ("", "") so LastViewed never returns null, even before any popup has been
        /// queued.
        /// </summary>
        private Tuple<string,string> lastViewed = new Tuple<string, string>("", "");
        /// <summary>
        /// Marks a link as a file served from the help server's AutomatedHelpDocuments folder,
        /// handled in GetAutomatedHelpFile.
        /// </summary>
        public static readonly string LOCALFILE_AUTOMATED_HELP_PREFIX = "FILE_AUTOMATEDHELP:";
        public static readonly string AUTOMATED_HELP_PREFIX = "AUTOMATED_HELP:";

        /// <summary>
        /// One help link per key; Show is the in-memory switch that SetHelpUrl checks before
        /// running the popup check.
        /// </summary>
        public class HelpEntry
        {
            private string key = "";
            private string url = "";
            /// <summary>
            /// True for a new entry; AutomatedHelpWindowClosed sets it false, and it is never set
            /// back to true in this class.
            /// </summary>
            private bool bShow = true;
            private AutomatedHelpOwner owner;

            public HelpEntry(string aKey, string anUrl, AutomatedHelpOwner anOwner)
            {
                key = aKey;
                url = anUrl;
                owner = anOwner;
            }
            public string Key
            {
                get { return key; }
            }

            public string Url
            {
                get { return url; }
                // Public so SetHelpUrl can replace the stored link with the URL it actually
                // queued.
                set { url = value; }
            }

            public AutomatedHelpOwner Owner
            {
                get { return owner; }
            }
            public bool Show
            {
                get { return bShow; }
                set { bShow = value; }
            }
        }

        public AutomatedHelp() : base()
        {
        }

        /// <summary>
        /// Key and URL of the most recent entry queued by SetHelpUrl; GetUrl() does not reset it.
        /// </summary>
        public Tuple<string, string> LastViewed
        {
            get
            {
                return lastViewed;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a SQL string literal; null is returned
        /// unchanged.
        /// </summary>
        private static string EscapeSqlValue(string aValue)
        {
            return aValue == null ? aValue : aValue.Replace("'", "''");
        }

        /// <summary>
        /// Inserts one row per call, so repeated views add repeated rows. Nothing is written when
        /// the link or object name is empty, when the tracking class is not in the model, or when
        /// the user reference is empty.
        /// </summary>
        public static void RegisterUserAutomatedHelpTracking(AlfaModelSource ms, string objectName, string aLink)
        {
            string sAutomatedHelpUserTracking = "ALFA_AUTOMATED_HELP_TRACKING";
            if (string.IsNullOrEmpty(aLink))
            {
                return;
            }
            if (string.IsNullOrEmpty(objectName))
            {
                return;
            }
            AlfaClass aClass = ms.FindClassByName(sAutomatedHelpUserTracking);
            if (aClass != null)
            {
                AlfaReference aUserRef = ms.User.Reference;
                if (!AlfaReference.IsNullOrEmpty(aUserRef))
                {
                    try
                    {
                        // Reserves one instance id in the tracking class; the same id goes into
                        // both REFSTR and ALFA_INSTID.
                        int aInstanceId = ms.ReserveInstanceId(aClass.Id, 1);
                        // Builds the reference as class-instance-0; class 120 with instance 7
                        // gives "120-7-0".
                        string refStr = aClass.Id.ToString() + "-" + aInstanceId.ToString() + "-0";

                        string aStr = $"INSERT INTO {sAutomatedHelpUserTracking} (A_USER,OBJECTNAME,LINK,TRACKING_DATE,REFSTR,MANDATEMASK,ALFA_INSTID,INSTGUID)";
                        // The timestamp function depends on the driver: GETDATE() for SQL Server
                        // and SYSDATE for every other driver.
                        if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            aStr += $" VALUES ({aUserRef.ToSqlString()},'" + EscapeSqlValue(objectName) + "','" + EscapeSqlValue(aLink) + "',GETDATE(),'" + refStr + "',1," + aInstanceId.ToString() + ",'" + (AlfaGuid.New()) + "')";
                        }
                        else
                        {
                            aStr += $" VALUES ({aUserRef.ToSqlString()},'" + EscapeSqlValue(objectName) + "','" + EscapeSqlValue(aLink) + "',SYSDATE,'" + refStr + "',1," + aInstanceId.ToString() + ",'" + (AlfaGuid.New()) + "')";
                        }
                        ms.ExecuteNativeSqlDirect(aStr, true);
                    }
                    catch (Exception e)
                    {
                        // Failures are logged at debug level and swallowed, so the caller's help
                        // flow goes on without the tracking row.
                        QuanoLix.LogHelper.WriteDebug(LogSubjects.Help, e.Message, e);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the profile owner key; user name "admin" gives "Profile:admin".
        /// </summary>
        public static string GetProfileOwneKeyName(string aUserName)
        {
            string key = "Profile:" + aUserName;
            return key;
        }

        /// <summary>
        /// Stores a persistent opt-out for this user, object and link, with the same preconditions
        /// and row layout as RegisterUserAutomatedHelpTracking.
        /// </summary>
        public static void DisableAutomatedHelp(AlfaModelSource ms, string objectName, string aLink)
        {
            string sAutomatedHelpUserTracking = "ALFA_AUTOMATED_HELP_DISABLED";
            if (string.IsNullOrEmpty(aLink))
            {
                return;
            }

            if (string.IsNullOrEmpty(objectName))
            {
                return;
            }

            AlfaClass aClass = ms.FindClassByName(sAutomatedHelpUserTracking);
            if (aClass != null)
            {
                AlfaReference aUserRef = ms.User.Reference;
                if (!AlfaReference.IsNullOrEmpty(aUserRef))
                {
                    // A row is inserted only while the popup would still show. Once a matching
                    // disabled row exists, the check returns false, so a repeated call adds no
                    // duplicate. Nothing is stored either while auto help is off in user settings
                    // or in the profile.
                    if (ShouldShowAutomatedHelpPopup(ms, objectName, aLink))
                    {
                        try
                        {
                            int aInstanceId = ms.ReserveInstanceId(aClass.Id, 1);
                        string refStr = aClass.Id.ToString() + "-" + aInstanceId.ToString() + "-0";

                        string aStr = $"INSERT INTO {sAutomatedHelpUserTracking} (A_USER,OBJECTNAME,LINK,DISABLED_DATE,REFSTR,MANDATEMASK,ALFA_INSTID,INSTGUID)";
                        if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            aStr += $" VALUES ({aUserRef.ToSqlString()},'" + EscapeSqlValue(objectName) + "','" + EscapeSqlValue(aLink) + "',GETDATE(),'" + refStr + "',1," + aInstanceId.ToString() + ",'" + (AlfaGuid.New()) + "')";
                        }
                        else
                        {
                            aStr += $" VALUES ({aUserRef.ToSqlString()},'" + EscapeSqlValue(objectName) + "','" + EscapeSqlValue(aLink) + "',SYSDATE,'" + refStr + "',1," + aInstanceId.ToString() + ",'" + (AlfaGuid.New()) + "')";
                        }
                        ms.ExecuteNativeSqlDirect(aStr, true);
                    }
                        catch (Exception e)
                        {
                            QuanoLix.LogHelper.WriteDebug(LogSubjects.Help, e.Message, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when every gate passes. The gates are, in order: a user exists; the
        /// user has a reference; EnableAutoHelp is on in user settings; the current profile has
        /// automated help enabled; the link and object name are non-empty; the disabled class
        /// exists in the model; and no disabled row exists for this user, object and resolved link.
        /// If the disabled class is missing, the result is false.
        /// </summary>
        public static bool ShouldShowAutomatedHelpPopup(AlfaModelSource ms, string objectName, string aLink)
        {
            bool bShowHelpPopUp = false;
            if (ms.User == null)
            {
                return bShowHelpPopUp;
            }

            AlfaReference aUserRef = ms.User.Reference;
            if (aUserRef == null)
            {
                return bShowHelpPopUp;
            }

            var userSettings = ms.User.UserSettings;
            if ((userSettings == null) || (userSettings.EnableAutoHelp == false))
            {
                return bShowHelpPopUp;
            }

            AlfaUserProfile anAlfaProfile = ms.User.CurrentProfile;
            if (anAlfaProfile == null || (anAlfaProfile.AutomatedHelpEnabled == false))
            {
                return bShowHelpPopUp;
            }


            string sAutomatedHelpDisabled = "ALFA_AUTOMATED_HELP_DISABLED";
            if (string.IsNullOrEmpty(aLink))
            {
                return bShowHelpPopUp;
            }

            if (string.IsNullOrEmpty(objectName))
            {
                return bShowHelpPopUp;
            }

            // Resolves the raw link the same way the popup would open it, so the disabled-row
            // lookup compares against the resolved URL rather than the raw one.
            string aLinkFile = GetAutomatedHelpFile(ms, aLink);
            if (aLinkFile.Contains("OpenHelp.html?Path="))
            {
                string server = ms.GetHelpServer().Trim();
                // Drops one trailing slash or backslash so the prefix built below has exactly one
                // separator; this matches the trimming done by AlfaHelpManager.GetHelpFile.
                if (server.Length > 0 && ((server[server.Length - 1] == '/') || (server[server.Length - 1] == '\\')))
                {
                    server = server.Substring(0, server.Length - 1);
                }

                string sMMgui = Enum.GetName(typeof(AlfaGuiMode), ms.GuiMode);

                server = server + "/" + sMMgui + "/" + AlfaHelpManager.GetHelpCultureId(ms);

                string prefix = server + "/OpenHelp.html?Path=";
                // The rewrite happens only when the link was built for this server, GUI mode and
                // culture; other OpenHelp links keep their original form.
                if (aLinkFile.StartsWith(prefix))
                {
                    string strUrl = aLinkFile;
                    string serverFull = strUrl.Substring(0, strUrl.IndexOf("OpenHelp.html?"));
                    // Takes everything after "Path=" and splits it on commas. Element 0 is the
                    // help file and element 1 the topic; any further elements are ignored.
                    string[] stringArray = strUrl.Substring(strUrl.IndexOf("OpenHelp.html?")).Replace("OpenHelp.html?Path=", "").Split(',');
                    if (stringArray.Length > 0)
                    {
                        if (stringArray.Length > 1)
                            strUrl = serverFull + "help/" + stringArray[0] + "/" + stringArray[1];
                        else
                            strUrl = serverFull + "help/" + stringArray[0] + "/" + "index.html";
                        //check if the path is well formatted
                        if (Uri.IsWellFormedUriString(strUrl, UriKind.Absolute))
                        {
                            aLinkFile = strUrl;
                        }
                    }
                }
            }
            if (ms.FindClassByName(sAutomatedHelpDisabled) != null && (!(AlfaReference.IsNullOrEmpty(aUserRef))))
            {
                // The user is matched by ToString() of the reference here, while the insert
                // methods write ToSqlString(); the match depends on those two forms agreeing.
                string aSelect = $"SELECT 1 FROM {sAutomatedHelpDisabled} WHERE A_USER = '" + EscapeSqlValue(aUserRef.ToString()) + "'";
                aSelect += " AND OBJECTNAME = '" + EscapeSqlValue(objectName) + "' AND LINK='" + EscapeSqlValue(aLinkFile) + "'";
                var anUserActions = ms.GetDataSetSql(aSelect);
                if (anUserActions == null || anUserActions.Count == 0)
                {
                    bShowHelpPopUp = true;
                }
            }
            return bShowHelpPopUp;
        }

        /// <summary>
        /// Turns a stored link into a URL, and returns "" on empty input or on any exception. First
        /// the solution's assistant placeholder is replaced by the culture's assistant parameter,
        /// or by the LCID (for example 1031) when the culture has none. Server variables are
        /// applied next. The result then follows one of three paths: an escaped absolute URL is
        /// returned as is; a FILE_AUTOMATEDHELP link is mapped to the help server's
        /// AutomatedHelpDocuments folder; anything else goes through AlfaHelpManager.GetHelpFile as
        /// an index into the solution help file.
        /// </summary>
        public static string GetAutomatedHelpFile(AlfaModelSource aMS, string aHelpFile)
        {
            try
            {
                if (string.IsNullOrEmpty(aHelpFile))
                {
                    return "";
                }
                string strAutomatedLanguageAssistant = SolutionOptionsManager.GetOptions(aMS.Context).AutomatedAssistantParameterName;
                int LCID = aMS.CurrentCulture.LCID;

                string LangAssistantParameter = aMS.MultiCultureManager.GetCulture(LCID)?.AutomatedAssistantParameter;
                if (String.IsNullOrEmpty(LangAssistantParameter))
                {
                    LangAssistantParameter = LCID.ToString();
                }
                if (aHelpFile.Contains(strAutomatedLanguageAssistant))
                {
                    aHelpFile = aHelpFile.Replace(strAutomatedLanguageAssistant, LangAssistantParameter);
                }

                try
                {
                    // Passes false as the second argument; if variable substitution throws, the
                    // text keeps its state from before this call.
                    aHelpFile = aMS.ApplyServerVarsTo(aHelpFile, false);
                }
                catch (Exception)
                {
                    //if it fails, it means there isn't something required, leave it normally
                }

                // The escaped form is returned only when it is an absolute URI. Otherwise the
                // unescaped text goes on to the later branches.
                string aUrl = Uri.EscapeUriString(aHelpFile);
                if (Uri.IsWellFormedUriString(aUrl, UriKind.Absolute))
                {
                    return aUrl;
                }

                //check if is in client
                if (aHelpFile.StartsWith(LOCALFILE_AUTOMATED_HELP_PREFIX))
                {
                    aHelpFile = aHelpFile.Replace(LOCALFILE_AUTOMATED_HELP_PREFIX, "");
                    // Keeps only the file name, so any folder part in the link is dropped;
                    // "FILE_AUTOMATEDHELP:x/intro.html" resolves to
                    // "<server>/AutomatedHelpDocuments/intro.html".
                    aHelpFile = Path.GetFileName(aHelpFile);
                    if (aHelpFile == "")
                    {
                        return "";
                    }

                    string server = aMS.GetHelpServer().Trim();
                    if (server == "")
                    {
                        return "";
                    }

                    if ((server[server.Length - 1] == '/') || (server[server.Length - 1] == '\\'))
                    {
                        server = server.Substring(0, server.Length - 1);
                    }
                    string strAutomatedAssitanceFolder = "AutomatedHelpDocuments";
                    server = server + "/" + strAutomatedAssitanceFolder;
                    aHelpFile = server + "/" + aHelpFile;
                    return aHelpFile;
                }

                // An empty help file name makes GetHelpFile fall back to the solution's configured
                // help file, with this link as the topic index.
                return AlfaHelpManager.GetHelpFile(aMS, "", aHelpFile);
            }
            catch (Exception e)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Help, e.Message, e);
                return "";
            }
        }

        /// <summary>
        /// Queues a popup for a key. An existing entry is reused with its original owner, and its
        /// stored Url, not the new one, is passed to the popup check. A new entry is created from
        /// the arguments. Nothing is queued while Show is false or while the check fails. On
        /// success the possibly rewritten URL replaces the entry's Url and becomes both the pending
        /// entry and LastViewed.
        /// </summary>
        public void SetHelpUrl(AlfaModelSource ms, string aKey, string anUrl, AutomatedHelpOwner helpOwner)
        {
            HelpEntry anEntry = null;
            if (this.ContainsKey(aKey))
            {
                anEntry = this[aKey];
            }
            else
            {
                anEntry = new HelpEntry(aKey, anUrl, helpOwner);
                this[anEntry.Key] = anEntry;
            }

            if (anEntry.Show)
            {
                if (ShouldShowAutomatedHelpPopup(ms, anEntry.Key, anEntry.Url))
                {
                    // Same OpenHelp-to-direct-path rewrite as in ShouldShowAutomatedHelpPopup,
                    // applied here to the URL that will actually be shown.
                    if (anUrl.Contains("OpenHelp.html?Path="))
                    {
                        string server = ms.GetHelpServer().Trim();
                        if (server.Length > 0 && ((server[server.Length - 1] == '/') || (server[server.Length - 1] == '\\')))
                        {
                            server = server.Substring(0, server.Length - 1);
                        }

                        string sMMgui = Enum.GetName(typeof(AlfaGuiMode), ms.GuiMode);

                        server = server + "/" + sMMgui + "/" + AlfaHelpManager.GetHelpCultureId(ms);

                        string prefix = server + "/OpenHelp.html?Path=";
                        if (anUrl.StartsWith(prefix))
                        {
                            string strUrl = anUrl;
                            string serverFull = strUrl.Substring(0, strUrl.IndexOf("OpenHelp.html?"));
                            string[] stringArray = strUrl.Substring(strUrl.IndexOf("OpenHelp.html?")).Replace("OpenHelp.html?Path=", "").Split(',');
                            if (stringArray.Length > 0)
                            {
                                if (stringArray.Length > 1)
                                    strUrl = serverFull + "help/" + stringArray[0] + "/" + stringArray[1];
                                else
                                    strUrl = serverFull + "help/" + stringArray[0] + "/" + "index.html";
                                //check if the path is well formatted
                                if (Uri.IsWellFormedUriString(strUrl, UriKind.Absolute))
                                {
                                    anUrl = strUrl;
                                }
                            }
                        }
                    }

                    anEntry.Url = anUrl;
                    urlEntry = anEntry;
                    lastViewed = new Tuple<string, string>(aKey, anUrl);
                }
            }
        }

        /// <summary>
        /// Suppresses the key only for this instance and writes nothing to the database; unknown
        /// keys are ignored.
        /// </summary>
        public void AutomatedHelpWindowClosed(string aKey)
        {
            if (this.ContainsKey(aKey))
            {
                this[aKey].Show = false;
            }
        }

        /// <summary>
        /// Read-once access: returns the pending entry and clears it, so a second call returns null
        /// until SetHelpUrl queues another one.
        /// </summary>
        public HelpEntry GetUrl()
        {
            HelpEntry aUrl = urlEntry;
            urlEntry = null;
            return aUrl;
        }

        /// <summary>
        /// Returns the stored entry for the key, or null when the key is unknown; the pending entry
        /// is left untouched.
        /// </summary>
        public HelpEntry GetUrl(string aKey)
        {
            HelpEntry aUrl = null;
            if (this.ContainsKey(aKey))
            {
                aUrl = this[aKey];
            }
            return aUrl;
        }
    }
}
