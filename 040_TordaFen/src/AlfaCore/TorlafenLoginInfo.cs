/*
 * Holds the data of one login request: user name, password, locale, profiles, flags such as
 * password check, single sign-on, visitor, design test and system administrator, and the alias and
 * model source it targets. Constructors and the Username setter store the name upper-cased with
 * the invariant culture, while SetUsernameCaseSensitive keeps it as given. SerializeToString
 * builds a copy through the copy constructor, writes it as JSON with Newtonsoft and by default
 * masks the password in that copy only. Members marked JsonIgnore, such as alias, model source and
 * principal, stay out of that JSON.
 */
using System;
using System.Security.Claims;
using QuanoLix;
using Newtonsoft.Json;

namespace AlfaCore
{
    public class AlfaLoginInfo
    {
        /// <summary>
        /// Default user name; it remains when the parameterless constructor is used and no Username
        /// value is assigned or read from JSON afterwards.
        /// </summary>
        String username = "BRIRITOR";
        String password = "";
        String locale = "";
        /// <summary>
        /// Password check is on by default; the bCheckPass constructor or IsCheckPassword can clear
        /// it.
        /// </summary>
        bool bCheckPwd = true;
        bool bSSOUser;
        private String authGuid = "";
        [JsonIgnore]
        AlfaMSAlias alias = new AlfaMSAlias();
        [JsonIgnore]
        private AlfaModelSource ms;
        AlfaStrArray profiles = new AlfaStrArray();
        string profile = "";
        private bool bVisitor;
        [JsonIgnore]
        private Object checkCredentParam;
        private bool bDesignTest;
        private bool bSubSession;
        bool bCheckProfiles = true;
        private String loginIp = "";
        private bool bSysAdmin;
        [JsonIgnore]
        private ClaimsPrincipal principal;
        [JsonIgnore]
        public Object Tag;

        public bool IsDeveloper;
        public bool IsExpand;
        public string Mandate = "";
        public string UniqueBrowserID { get; set; } = string.Empty;
        public bool UpdateUserLoginDetail { get; set; } = true;
        private bool bUpdateLicenceTables = true;

        public AlfaLoginInfo()
        {
        }
        /// <summary>
        /// The principal of a single sign-on (the claims of the identity provider); null for a login
        /// by name and password.
        /// </summary>
        public ClaimsPrincipal Principal
        {
            get => principal;
            set => principal = value;
        }
        /// <summary>
        /// Copies the login fields of anInfo: profile names go through profiles.Set, profile
        /// references into a new AlfaRefArray, and a non-null principal is wrapped in a new
        /// ClaimsPrincipal, so a null principal stays null.
        /// </summary>
        public AlfaLoginInfo(AlfaLoginInfo anInfo) : this()
        {
            username = anInfo.username;
            password = anInfo.password;
            locale = anInfo.locale;
            bCheckPwd = anInfo.bCheckPwd;
            bSSOUser = anInfo.bSSOUser;
            authGuid = anInfo.authGuid;
            alias = anInfo.alias;
            profiles.Set(anInfo.profiles);
            ProfileRefs = new AlfaRefArray(anInfo.ProfileRefs);
            profile = anInfo.profile;
            bVisitor = anInfo.bVisitor;
            checkCredentParam = anInfo.checkCredentParam;
            bDesignTest = anInfo.bDesignTest;
            bCheckProfiles = anInfo.bCheckProfiles;
            bSysAdmin = anInfo.bSysAdmin;
            if (anInfo.principal != null)
            {
                principal = new ClaimsPrincipal(anInfo.principal);
            }
            UniqueBrowserID = anInfo.UniqueBrowserID;
        }
        public AlfaLoginInfo(AlfaMSAlias anAlias, String anUsername, String aPassword
            ) : this()
        {
            alias = anAlias;
            // ToUpperInvariant turns admin into ADMIN whatever the current culture; a null
            // anUsername throws NullReferenceException, as in the other name-taking constructors.
            username = anUsername.ToUpperInvariant();
            password = aPassword;
        }
        public AlfaLoginInfo(String anUsername, String aPassword
            ) : this()
        {
            username = anUsername.ToUpperInvariant();
            password = aPassword;
        }
        public AlfaLoginInfo(String anUsername, String aPassword, String aGuid
            ) : this()
        {
            username = anUsername.ToUpperInvariant();
            password = aPassword;
        }
        /// <summary>
        /// Sets only the name and the two flags; the password stays the empty string.
        /// </summary>
        public AlfaLoginInfo(String anUsername, bool bCheckPass, bool bDesingTst
       ) : this()
        {
            username = anUsername.ToUpperInvariant();
            bDesignTest = bDesingTst;
            bCheckPwd = bCheckPass;
        }
        /// <summary>
        /// The object initializer writes the private fields directly, so the constant name is
        /// stored as-is rather than upper-cased by the Username setter; apart from the copy
        /// constructor, this is the only place in the class where bSysAdmin becomes true, because
        /// IsSysAdmin has no setter.
        /// </summary>
        public static AlfaLoginInfo CreateSysAdminLoginInfo(AlfaMSAlias anAlias)
        {
            return new AlfaLoginInfo()
            {
                alias = anAlias,
                bSysAdmin = true,
                username = AlfaUserManager.BRIRITOR_SYSADMIN
            };
        }
        public String AuthGuid
        {
            get { return authGuid; }
            set { authGuid = value; }
        }

        public bool CheckProfiles
        {
            get { return bCheckProfiles; }
            set { bCheckProfiles = value; }
        }

        public String Username
        {
            get { return username; }
            set
            {
                // Every assigned name is upper-cased, including one set by Newtonsoft while
                // deserializing; a null value throws NullReferenceException.
                username = value.ToUpperInvariant();
            }
        }

        public void SetUsernameCaseSensitive(String anUserName)
        {
            // Bypasses the upper-casing, so MixedCase stays MixedCase until Username is assigned
            // again.
            username = anUserName;
        }

        public String Password
        {
            get { return password; }
            set { password = value; }
        }

        public String Locale
        {
            get { return locale; }
            set { locale = value; }
        }

        [JsonIgnore]
        public AlfaMSAlias Alias
        {
            get { return alias; }
            set { alias = value; }
        }

        public bool IsCheckPassword
        {
            get { return bCheckPwd; }
            set { bCheckPwd = value; }
        }
        public bool IsSSOUser
        {
            get { return bSSOUser; }
            set { bSSOUser = value; }
        }

        /// <summary>
        /// Newtonsoft writes this value to JSON but, with no setter, does not restore it when
        /// deserializing.
        /// </summary>
        public bool IsSysAdmin
        {
            get { return bSysAdmin; }
        }

        public bool IsDesignTest
        {
            get { return bDesignTest; }
            set { bDesignTest = value; }
        }

        public bool IsSubSession
        {
            get { return bSubSession; }
            set { bSubSession = value; }
        }

        [JsonIgnore]
        public AlfaModelSource ModelSource
        {
            get { return ms; }
            set { ms = value; }
        }

        public AlfaStrArray Profiles
        {
            get { return profiles; }
            set { profiles = value; }
        }
        /// <summary>
        /// The references of the profiles in Profiles, set with them at the login of a named user.
        /// </summary>
        [JsonIgnore]
        public AlfaRefArray ProfileRefs { get; set; } = new AlfaRefArray();
        public String Profile
        {
            get { return profile; }
            set { profile = value; }
        }
        public bool IsVisitor
        {
            get { return bVisitor; }
            set { bVisitor = value; }
        }

        [JsonIgnore]
        public Object CheckCredentialsParameter
        {
            get { return checkCredentParam; }
            set { checkCredentParam = value; }
        }

        public String LoginIp
        {
            get { return loginIp; }
            set { loginIp = value; }
        }

        public bool UpdateLicenceTables
        {
            get { return bUpdateLicenceTables; }
            set { bUpdateLicenceTables = value; }
        }

        /// <summary>
        /// The public fields IsDeveloper, IsExpand and Mandate and the public properties without
        /// JsonIgnore, Password included, go into the JSON; pass false to keep the real password in
        /// it.
        /// </summary>
        public String SerializeToString(bool bObfuscatePwd = true)
        {
            // Serializing a copy means the masking below never changes the password of this
            // instance.
            AlfaLoginInfo logToSerialize = new AlfaLoginInfo(this);

            if (bObfuscatePwd)
            {
                logToSerialize.password = "***";
            }

            return JsonConvert.SerializeObject(logToSerialize);
        }
    }
}
