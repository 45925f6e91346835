using System;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Cryptography;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore.Rest;
using AlfaCore.Authentication;

namespace AlfaCore
{
	/// <summary>
	/// Represents a user loaded from the "Person" class of the model store. Equality, hashing and
	/// ordering all use only the name, so two users with the same name but different references
	/// count as equal and collide in sets and dictionaries.
	/// </summary>
	public partial class AlfaUser: IComparable
	{
		private bool             bSysAdmin;
		private bool             bMandateMaster;
		private bool             bExpandAccess, bBatchAccess;
		private bool             bDDAccess, bSuperUser;
		private bool             bCreateNavRecording;	//Indica se l'utente sta registrando i navigation flow.
		private int              iPasswordTime;
		private bool             bChangePassword;
		public int 		         FailedLoginCount;
		public int               PwdRegenerationCount;
		private bool             bDeletionRequested;
		private bool             isBriritor;

		private int              iSession;
		private int              curMandate;	//0 BRIRITOR_SYSTEM, 1..n BRIRITOR_MANDATE e -1 non definito

		public bool              HasApiAccess { get; set; }
		public bool              ExcludedFromAnon { get; set; }
		private AlfaLicenseValidationState licenseValidationState;

		/// <summary>
		/// Always increments the counter. The message is logged only at the moment the count equals
		/// the limit, so it is not repeated on later failures. A limit of -1 or lower disables the
		/// check, and the method then always returns false.
		/// </summary>
		public bool IncrementFailedLoginCount(int maxFailedLogins)
		{
			FailedLoginCount++;
			if (maxFailedLogins > -1 && FailedLoginCount == maxFailedLogins)
				LogHelper.WriteInfo(LogSubjects.Authentication, String.Format(Tr.Translate("User {0} has reached the maximum number of failed logins."), name));
			return maxFailedLogins > -1 && FailedLoginCount >= maxFailedLogins;
		}

		public string LoginSessionID { get; set; }

		public bool DisableExpandCultureWarning;
		public AlfaSystemUser    SystemUser;
		private AlfaReference    reference = AlfaReference.Empty;
		private AlfaReference    loginDetailRef = AlfaReference.Empty;

		public  AlfaUserTeamsInfo teamsInfo = new AlfaUserTeamsInfo();

		private string           name = "";								//In totale maiuscolo.
		private UserType         type = UserType.Anonymous;
		private string           id = "";
		private string           techName = "";
		private string           email = "";
		public string            PreferredLanguage = "";
		public string            Phone = "";
		private string           description = "";
		private DateTime         expireDate = DateTime.MinValue;
		public int               ApiTokenDuration { get; set; } = 20;
		private string           persName = "";
		private string           persFirstName = "";
		private AlfaUserSettings userSettings = new AlfaUserSettings();
		public  AlfaUserPermissions UserPermissions = new AlfaUserPermissions();

		private DateTime         pwdLastUpdate = DateTime.MinValue;
		private DateTime         lastLogin = DateTime.Now;
		private DateTime         pwdExpireDate = DateTime.MinValue;
		private string           apiHash = string.Empty;

		private DateTime         currLogin = DateTime.Now;
		private string           loginIp   = "";

		private AlfaUserProfileInfoArray executableProfiles = new AlfaUserProfileInfoArray();
		private AlfaStrArray     executableFuns = new AlfaStrArray(); //Lista di tutte le funzioni accessibili per efficienza.
		private AlfaUserProfile  curProfile = new AlfaUserProfile();
		private AlfaRefArray     mandates = new AlfaRefArray();
		public string            PersonalAccessToken { get; set; } = "";
		public int               LastLoginCulture = AlfaMultiCultureManager.Invariant;
		public int               LastExpandLoginCulture = AlfaMultiCultureManager.Invariant;
		public AlfaReference     LastLoginProfile = AlfaReference.Empty;
		public AlfaUserAdditionalProps AdditionalProps = new AlfaUserAdditionalProps();
		public string            RepositoryUserName { get; set; } = "";
		public string            RepositoryPassword { get; set; } = "";

		/// <summary>
		/// Get some runtime variables for the user. They are set at login time: unfort this is the only
		/// way to get them, until they are not stored in the session.
		/// </summary>
		public AlfaNameValueCollection RuntimeVars = new AlfaNameValueCollection();

		/// <summary>
		/// Create the " Anonymous " user for not logged-in access.
		/// </summary>
		public AlfaUser()
		{
		}

		/// <summary>
		/// Create a "named" user directly when such a user does not derive from a "person" cls.
		/// </summary>
		public AlfaUser(string aName): this()
		{
			name = aName;
		}

		public static AlfaUser CreateSysAdmin()
		{
			AlfaUser u = new AlfaUser();
			u.Name = AlfaUserManager.BRIRITOR_SYSADMIN;
			u.type = UserType.Master;
			u.curProfile.Type = UserProfileType.ReadWrite;
			u.bSysAdmin = true;
			u.bExpandAccess = true;
			u.bBatchAccess = true;
			u.bSuperUser = false;
			u.bDDAccess = true;
			u.HasExpandAccess = true;
			return u;
		}

		/// <summary>
		/// Creates a user copying the information from its TorlafenSystemUser.
		/// </summary>
		public static AlfaUser CreateSystemUser(AlfaSystemUser sysUser)
		{
			AlfaUser u = new AlfaUser();
			u.Reference = sysUser.Reference;
			u.SystemUser = sysUser;
			u.Name = sysUser.UserName;
			u.persFirstName = sysUser.FirstName;
			u.persName = sysUser.LastName;
			u.email = sysUser.Email;
			u.ApiHash = sysUser.GetPlainPassword().Item2;
			u.HasApiAccess = sysUser.Roles.HasFlag(AlfaSystemRoles.REST);
			u.Type = UserType.NamedUser;

			// Copy user permissions
			u.UserPermissions = sysUser.UserPermissions;
			u.ApiTokenDuration = sysUser.ApiTokenDuration;

			return u;
		}

		public static string AlfaClass
		{
			get { return "Person"; }
		}

		public static string NameProperty
		{
			get { return "USER_NAME"; }
		}

		public AlfaUserSettings UserSettings
		{
			get { return this.userSettings; }
			set { this.userSettings = value; }
		}

		public bool IsMaster
		{
			get { return type == UserType.Master; }
		}

		public bool IsExpert
		{
			get { return curProfile != null && curProfile.UserActivityType == FunctionUsageType.Expert; }
		}

		public bool IsSysAdmin
		{
			get { return bSysAdmin; }
		}

		public AlfaReference Reference
		{
			get { return reference; }
			// The settings carry their own copy of the user reference, so it is updated together
			// with this field.
			set
			{
				reference = value;
				userSettings.UserRef = value;
			}
		}

		public AlfaReference LoginDetailReference => loginDetailRef;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string TechName
		{
			get { return techName; }
			set { techName = value; }
		}

		public string PersonFirstName
		{
			get { return persFirstName; }
			set { persFirstName = value; }
		}

		public string PersonName
		{
			get { return persName; }
			set { persName = value; }
		}

		/// <summary>
		/// Combines first and last name, separated by a space when both are present. When both are
		/// empty, the user name is used instead.
		/// </summary>
		public string PersonFullName
		{
			get
			{
				string strName = "";
				if (!string.IsNullOrEmpty(persFirstName))
					strName += persFirstName;
				if (!string.IsNullOrEmpty(persName))
				{
					if (!string.IsNullOrEmpty(strName))
						strName += " ";
					strName += persName;
				}

				// Put the user's name as a default in case the first name is not set.
				// This should ensure also backwards compatibility with briritor8
				if (string.IsNullOrEmpty(strName))
					strName = this.name;

				return strName;
			}
		}

		public string EMail
		{
			get { return email; }
			set { email = value; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// Falls back to the name when no separate id is set.
		/// </summary>
		public string ID
		{
			get
			{
				if (string.IsNullOrEmpty(id))
					return name;
				else
					return id;
			}
			set { id = value; }
		}

		public UserType Type
		{
			get { return type; }
			set { type = value; }
		}

		public AlfaUserProfile CurrentProfile
		{
			get { return curProfile; }
		}

		/// <summary>
		/// Falls back to the default theme when the user has no theme set or it cannot be found.
		/// Returns null when the model has no theme manager.
		/// </summary>
		public AlfaCore.UIThemes.Models.UITheme GetCurrentUITheme(AlfaModelSource ms)
		{
			AlfaCore.UIThemes.Models.UITheme foundTheme = null;

			if (userSettings != null)
				foundTheme = ms.ThemeManager?.GetTheme(userSettings.DefaultTheme);

			if (foundTheme == null)
				foundTheme = ms.ThemeManager?.GetDefaultTheme();

			return foundTheme;
		}

		public AlfaCore.UIThemes.Models.UITheme GetCurrentUIThemeWithDefaultValues(AlfaModelSource ms)
		{
			AlfaReference foundRef = null;

			if (userSettings != null)
				foundRef = ms.ThemeManager?.GetThemeReference(userSettings.DefaultTheme);

			if (foundRef == null)
				foundRef = ms.ThemeManager?.GetDefaultThemeReference();

			return ms.ThemeManager?.GetThemeWithDefaultValues(foundRef);
		}

		public AlfaReference GetCurrentUIThemeReference(AlfaModelSource ms)
		{
			AlfaReference foundRef = null;

			if (userSettings != null)
				foundRef = ms.ThemeManager?.GetThemeReference(userSettings.DefaultTheme);

			if (foundRef == null)
				foundRef = ms.ThemeManager?.GetDefaultThemeReference();

			return foundRef;
		}

		public DateTime PasswordLastUpdate
		{
			get { return pwdLastUpdate; }
			set { pwdLastUpdate = value; }
		}

		public int PasswordTime
		{
			get { return iPasswordTime; }
			set { iPasswordTime = value; }
		}

		public bool ChangePassword
		{
			get { return bChangePassword; }
			set { bChangePassword = value; }
		}

		public DateTime CurrentLogin
		{
			get { return currLogin; }
			set { currLogin = value; }
		}

		public string LoginIp
		{
			get { return loginIp; }
			set { loginIp = value; }
		}

		public DateTime LastLogin
		{
			get { return lastLogin; }
			set { lastLogin = value; }
		}

		public DateTime PasswordExpireDate
		{
			get { return pwdExpireDate; }
			set { pwdExpireDate = value; }
		}

		public bool IsBriritor
		{
			get { return isBriritor; }
			set { isBriritor = value; }
		}

		public bool DeletionRequested
		{
			get { return bDeletionRequested; }
			set { bDeletionRequested = value; }
		}

		public DateTime ExpireDate
		{
			get { return expireDate; }
			set
			{ expireDate = value; }
		}

		public int CurrentMandate
		{
			get { return curMandate; }
			set { curMandate = value; }
		}

		public bool MandateMaster
		{
			get { return bMandateMaster; }
			set { bMandateMaster = value; }
		}

		public AlfaRefArray Mandates
		{
			get { return mandates; }
			// Copies the contents into the existing array instead of replacing it, so any
			// reference already handed out by the getter stays valid.
			set { mandates.Set(value); }
		}

		/// <summary>
		/// Returns 0 when the mandate is undefined (-1), and 1 for the root mandate (0).
		/// </summary>
		public int MandateMask
		{
			get
			{
				if (curMandate == -1)
					return 0;
				if (curMandate == 0)
					return 1; //Root Mandate
				// Bit 0 always stands for the root mandate and is included for every defined
				// mandate. For example, curMandate 3 gives 1 + 2^3 = 9, which is bits 0 and 3.
				// Math.Pow returns a double, so from curMandate 31 upwards the cast to int no
				// longer yields a valid bit mask.
				return 1 + (int)Math.Pow(2, curMandate);
			}
		}

		public bool HasExpandAccess
		{
			get { return bExpandAccess; }
			set { bExpandAccess = value; }
		}

		public bool HasBatchAccess
		{
			get { return bBatchAccess; }
			set { bBatchAccess = value; }
		}

		public bool SuperUser
		{
			get { return bSuperUser; }
			set { bSuperUser = value; }
		}

		public bool HasDiagramDesignerAccess
		{
			get { return bDDAccess; }
			set { bDDAccess = value; }
		}

		public bool CanCreateNavRecordings
		{
			get { return bCreateNavRecording; }
			set { bCreateNavRecording = value; }
		}
		public int SessionId
		{
			get { return iSession; }
			set { iSession = value; }
		}

		public string ApiHash
		{
			get { return apiHash; }
			set { apiHash = value; }
		}

		public AlfaUserProfileInfoArray ExecutableProfiles
		{
			get { return executableProfiles; }
		}
		public AlfaStrArray ExecutableFunctions
		{
			get { return executableFuns; }
		}
		public AlfaGuiScheme GuiScheme
		{
			get
			{
				AlfaGuiScheme guiScheme = AlfaGuiScheme.CurrentScheme;

				if (curProfile?.GuiScheme != null)
					guiScheme = curProfile.GuiScheme;

				return guiScheme;
			}
		}

		public bool UseAria
		{
			get
			{
				bool useAria = false;
				if (curProfile != null)
					useAria = curProfile.UseAria;
				return useAria;
			}
		}

		/// <summary>
		/// A string argument is compared with the name, and a reference argument with the
		/// reference. Any other type compares names, which keeps the result consistent with
		/// GetHashCode.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is string)
				return name == (string)obj;
			else
			if (obj is AlfaReference)
				return reference.Equals((AlfaReference)obj);
			else
			if (!(obj is AlfaUser))
				return false;

			return this.name.Equals(((AlfaUser)obj).name);
		}

		public RestPermissions RestUsage => UserPermissions.RestUsage;

		public AlfaStrArray Notifications => UserPermissions.Notifications;

		public AlfaStrArray ExpandUsage => UserPermissions.ExpandModules;

		/// <summary>
		/// License validation state for this session.
		/// </summary>
		public AlfaLicenseValidationState LicenseValidationState
		{
			get { return licenseValidationState; }
			set { licenseValidationState = value; }
		}

		public override int GetHashCode()
		{
			return this.name.GetHashCode();
		}

		/// <summary>
		/// Throws if obj is not a TorlafenUser.
		/// </summary>
		public int CompareTo(object obj)
		{
			AlfaUser par = (AlfaUser)obj;
			return this.name.CompareTo(par.name);
		}

		public override string ToString()
		{
			if (techName != "")
				return techName;
			else
				return name;
		}

		public bool HasAdminProfile
		{
			get
			{
				return ExecutableProfiles.Any(p => p.IsAdmin);
			}
		}

		/// <summary>
		/// The bookmark submenu is created only for a profile that has a menu. Passing null clears
		/// the current profile.
		/// </summary>
		public void SetCurrentProfile(AlfaUserProfile aProfile, AlfaModelSource ms)
		{
			curProfile = aProfile;
			if (curProfile != null && curProfile.Menu != null)
				ms.UserManager.CreateBookmarkSubMenu(aProfile.Menu, Reference);
		}

		public void ReadFromInstance(AlfaInstance userInst, AlfaUserManager aMngr)
		{
			reference = userInst.Reference;

			//Prendi il nome sempre convertito in maiuscolo.
			AlfaContext context = aMngr.ModelSource.Context;
			// Names are always stored in upper case, so comparisons against "BRIRITOR" and
			// name-based equality depend on this normalization.
			name = context.GetStrValue(userInst, "USER_NAME").ToUpperInvariant();
			techName = context.GetStrValue(userInst, "TECH_NAME");
			// A TYPE value that cannot be parsed falls back to Anonymous. The user named "BRIRITOR"
			// is always forced to Master, whatever TYPE is stored.
			if (!Enum.TryParse(context.GetStrValue(userInst, "TYPE"), out type))
				type = UserType.Anonymous;
			if (name.Equals("BRIRITOR"))
				type = UserType.Master;

			expireDate = context.GetDateTimeValue(userInst, "EXPIREDATE");
			persFirstName = context.GetStrValue(userInst, "FirstName");
			teamsInfo.TeamsUserId = context.GetStrValue(userInst, "TeamsUserId");
			teamsInfo.TeamsUserInternalId = context.GetStrValue(userInst, "TeamsUserInternalId");
			persName = context.GetStrValue(userInst, "Name");
			email = context.GetStrValue(userInst, "EMail");
			PreferredLanguage = context.GetStrValue(userInst, "PreferredLanguage");
			Phone = context.GetStrValue(userInst, "Phone");

			AlfaRefArray profs = context.GetRefArrayValue(userInst, "PROFILES");
			// Profiles are rescanned while the user is being read, so the executable functions
			// always reflect the stored PROFILES.
			RescanProfiles(aMngr.ModelSource, profs, null);

			mandates = context.GetRefArrayValue(userInst, "MANDATES");
			bMandateMaster = context.GetBoolValue(userInst, "MANDATE_MASTER");

			bExpandAccess = context.GetBoolValue(userInst, "ExpandAccess");
			bBatchAccess = context.GetBoolValue(userInst, "BatchAccess");
			bSuperUser = context.GetBoolValue(userInst, "SUPERUSER");
			HasApiAccess = context.GetBoolValue(userInst, "ApiAccess");
			ExcludedFromAnon = context.GetBoolValue(userInst, "ExcludedFromAnonymization");
			if (int.TryParse(context.GetStrValue(userInst, "ApiTokenDuration"), out int tokenDuration))
				ApiTokenDuration = tokenDuration;
			else
				ApiTokenDuration = 20; // Default to 20 days

			if (context.HasProperty(userInst.Class.Name, "RecordBestNavFlow"))
				bCreateNavRecording = context.GetBoolValue(userInst, "RecordBestNavFlow");

			if (context.HasProperty(userInst.Class.Name, "IS_BRIRITOR"))
				IsBriritor = context.GetBoolValue(userInst, "IS_BRIRITOR");

			apiHash = context.GetStrValue(userInst, "USER_HASH");

			bDDAccess = context.GetBoolValue(userInst, "DiagramDesignerAccess");

			if (context.HasProperty(userInst.Class.Name, "DeletionRequested"))
				DeletionRequested = context.GetBoolValue(userInst, "DeletionRequested");

			// Read normalized user permissions from relational tables
			UserPermissions = AlfaUserPermissions.ReadFromDatabase(aMngr.ModelSource, reference);

			userSettings.UserRef = userInst.Reference;
			userSettings.ReadFromDatabase(aMngr.ModelSource);

			// Login data is read from a separate LOGINDETAIL instance when the model has that
			// property and it is set. Otherwise it falls back to the Person instance itself, but
			// only if that instance carries LASTLOGIN. If neither applies, the login fields keep
			// their defaults.
			AlfaInstance loginInst = null;
			if (context.ModelSource.FindPropertyByName("Person", "LOGINDETAIL") != null)
			{
				loginDetailRef = context.GetRefValue(userInst, "LOGINDETAIL");
				if (!loginDetailRef.IsEmpty)
					loginInst = context.GetInstance(loginDetailRef);
			}
			if (loginInst == null && context.ModelSource.FindPropertyByName("Person", "LASTLOGIN") != null)
				loginInst = userInst;

			if (loginInst != null)
			{
				pwdLastUpdate = context.GetDateTimeValue(loginInst, "PWDLASTUPDATE");
				iPasswordTime = context.GetIntValue(loginInst, "PASSWORDTIME");
				lastLogin = context.GetDateTimeValue(loginInst, "LASTLOGIN");
				pwdExpireDate = context.GetDateTimeValue(loginInst, "PWDEXPIREDATE");
				bChangePassword = context.GetBoolValue(loginInst, "CHANGEPASSWORD");
				PersonalAccessToken = context.GetStrValue(loginInst, "PAT");
				teamsInfo.TeamsRefreshToken = context.GetStrValue(loginInst, "TEAMS_REFRESH_TOKEN");
				teamsInfo.TeamsTokenDate = context.GetDateTimeValue(loginInst, "TEAMS_TOKEN_DATE");
				teamsInfo.TeamsTokenScopes = context.GetStrValue(loginInst, "TEAMS_TOKEN_SCOPES");
				LastLoginCulture = context.GetIntValue(loginInst, "LASTUSERCULTURE");
				LastExpandLoginCulture = context.GetIntValue(loginInst, "LASTEXPANDUSERCULTURE");
				DisableExpandCultureWarning = context.GetBoolValue(loginInst, "DISABLEEXPANDCULTUREWARNING");
				LastLoginProfile = context.GetRefValue(loginInst, "LASTUSERPROFILE");
				FailedLoginCount = context.GetIntValue(loginInst, "FAILED_LOGIN_COUNT");
				// Negative counters read from the store are clamped to 0, so the failed-login
				// limit check starts from a sane value.
				if (FailedLoginCount < 0)
					FailedLoginCount = 0;
				PwdRegenerationCount = context.GetIntValue(loginInst, "PWD_REGENERATION_COUNT");
				if (PwdRegenerationCount < 0)
					PwdRegenerationCount = 0;
				RepositoryUserName = context.GetStrValue(loginInst, "REPO_USERNAME");

				// The key used for REPO_PASSWORD is itself stored encrypted in REPO_PASSWORD_ID.
				// It is decrypted first and then used to decrypt the password, so the two steps
				// must stay in this order.
				var rndKey = AlfaSymmetricCryptographyManager.DecryptDataFromString(context.GetStrValue(loginInst, "REPO_PASSWORD_ID"), "");
				var encrpw = context.GetStrValue(loginInst, "REPO_PASSWORD");
				RepositoryPassword = AlfaSymmetricCryptographyManager.DecryptDataFromString(encrpw, rndKey);
			}

			AdditionalProps = aMngr.GetUserAdditionalProps(this);
		}

		public void RescanProfilesAfterDeletion(AlfaModelSource ms, AlfaReference deletedRef)
		{
			AlfaDataSet dsUser = ms.GetDataSet(new AlfaRefArray(reference), "PROFILES", "");
			var profiles = dsUser.GetRefArray(0, "PROFILES");
			RescanProfiles(ms, profiles, deletedRef);
		}

		public void RescanProfiles(AlfaModelSource ms)
		{
			AlfaDataSet dsUser = ms.GetDataSet(new AlfaRefArray(reference), "PROFILES", "");
			var profiles = dsUser.GetRefArray(0, "PROFILES");
			RescanProfiles(ms, profiles, null);
		}

		/// <summary>
		/// Returns an empty string when the profile class does not exist. The optional columns are
		/// requested only when the class defines them, so that the query does not ask for
		/// properties the model does not have.
		/// </summary>
		public static string GetProfileClassProperties(AlfaModelSource ms)
		{
			string props = "NAME,DESCRIPTION,MENU,GUIDE_PAGE,ADMINISTRATIVE";
			AlfaClass profileCls = ms.FindClassByName("ALFA_USERPROFILE");
			if (profileCls == null)
				return "";
			if (profileCls.HasProperty("APPLICABLE_TYPE"))
				props += ",APPLICABLE_TYPE";
			if (profileCls.HasProperty("GUI_SCHEME"))
				props += ",GUI_SCHEME";
			if (profileCls.HasProperty("ALLOWED_GUIDE_VIEWS"))
				props += ",ALLOWED_GUIDE_VIEWS";
			if (profileCls.HasProperty("IS_EXPAND"))
				props += ",IS_EXPAND";
			return props;
		}

		/// <summary>
		/// Rebuilds executableProfiles and executableFuns from scratch, using only the active
		/// profiles in refs. The two lists are cleared first, so an empty refs array leaves the
		/// user with no profiles and no functions. Note that refs itself may be changed here.
		/// </summary>
		private void RescanProfiles(AlfaModelSource ms, AlfaRefArray refs, AlfaReference deletedRef)
		{
			executableProfiles.Clear();
			executableFuns.Clear();

			if (refs.Count == 0)
				return;

			//Il cls viene omesso se non utilizzato, quindi Ë necessario fare un controllo.
			string strProps = GetProfileClassProperties(ms);

			AlfaSql sqlQuery = new AlfaSql("ALFA_USERPROFILE", strProps);
			// Builds a prefix-style filter of the form "(AND ACTIVE = true (OR REFSTR = 'a' REFSTR
			// = 'b'))". When no references remain after the removal, no profile is read and the
			// user keeps no profiles.
			sqlQuery.Where = "(AND ACTIVE = true ";
			if (refs.Count > 0)
			{
				// The deleted profile is removed from the caller's array before the query is
				// built, so that it is excluded even if it is still stored on the user.
				if (deletedRef != null && refs.Contains(deletedRef))
					refs.Remove(deletedRef);
				if (refs.Count == 0)
					return;
				sqlQuery.Where += " (OR ";
			}
			for (int i = 0; i < refs.Count; i++)
			{
				sqlQuery.Where += " REFSTR = '" + refs[i] + "'";
			}
			if (refs.Count > 0)
				sqlQuery.Where += ")";
			sqlQuery.Where += ")";
			// Reference strings are compared case-sensitively.
			sqlQuery.MatchCase = true;
			AlfaDataSet ds = ms.GetDataSet(sqlQuery);

			for (int i = 0; i < ds.Count; i++)
			{
				string sName = ds.GetString(i, "NAME");
				AlfaUserProfile profile = new AlfaUserProfile();
                profile.GuidePage = ds.GetString(i, "GUIDE_PAGE");
				if (ds.Columns.Contains("ALLOWED_GUIDE_VIEWS"))
				{
					AlfaStrArray agv = ds.GetStrArray(i, "ALLOWED_GUIDE_VIEWS");
					profile.AllowedGuideViews = agv;
				}
				string menuXml = ds.GetString(i, "MENU");
				if (!string.IsNullOrWhiteSpace(menuXml))
				{
					profile.ReadMenuXml(menuXml);
					// Functions come from two places: the profile menu here, and the navigation
					// targets added below. Both are merged into one shared list, so a function
					// reachable through several profiles can appear more than once.
					profile.MenuItems.GetBusinessFunctions(executableFuns);
				}

				AlfaUserProfileInfo pi = new AlfaUserProfileInfo();
				pi.Reference = ds[i].Reference;
				pi.Name = ds.GetString(i, "NAME");
				pi.Description = ds.GetString(i, "DESCRIPTION");
				pi.IsAdmin = ds.GetBool(i, "ADMINISTRATIVE");
				if (ds.Columns.Contains("IS_EXPAND"))
					pi.IsExpand = ds.GetBool(i, "IS_EXPAND");
				// The check is made on the requested property list rather than on the dataset
				// columns, so it relies on GetProfileClassProperties having added the column only
				// when the class has it.
				if (strProps.Contains("APPLICABLE_TYPE"))
				{
					string sType = ds.GetString(i, "APPLICABLE_TYPE");
					pi.ApplicableType = Enum.TryParse(sType, /*ignoreCase*/ true, out AlfaUserProfile.ApplicableTypes enumOut) ?
						enumOut : default(AlfaUserProfile.ApplicableTypes);
				}

				if (strProps.Contains("GUI_SCHEME"))
				{
					profile.GuiSchemeName = ds.GetString(i, "GUI_SCHEME");
					if (!string.IsNullOrEmpty(profile.GuiSchemeName))
					{
						var scheme = ms.ViewManager.GuiSchemes.FindByName(profile.GuiSchemeName);
						if (scheme != null)
							profile.GuiScheme = scheme;
					}
				}

				executableProfiles.Add(pi);
				ms.GPManager.GetNavigationTargets(profile, executableFuns, null, null, null);
			}
			// Both lists are sorted after every profile has been processed.
			executableProfiles.Sort();
			executableFuns.Sort();
		}

		/// <summary>
		/// Writes the user's fields into userInst, and saves the permissions against the reference
		/// as well. Login details are written separately, and only when one of the two update flags
		/// is set.
		/// </summary>
		public void SaveIntoInstance(AlfaModelSource ms, AlfaInstance userInst, bool bNew, bool bUpdateLastLogin, bool bUpdateUserLoginDetail)
		{
			reference = userInst.Reference;
			userSettings.UserRef = reference;

			userInst.PutValue("USER_NAME", name);
			userInst.PutValue("TECH_NAME", techName);

			AlfaContext context = ms.Context;
			// Si fissa esclusivamente per utenti nominativi ed al momento della creazione
			if (bNew)
			{
				// When a new user is created, IS_BRIRITOR is written only if the class has the
				// property and the user is not NoAccess. Otherwise the stored value is kept.
				if (context.HasProperty(userInst.Class.Name, "IS_BRIRITOR") && type != UserType.NoAccess)
				{
					// Nel caso in cui non sia presente la property, IsBriritor riporter‡ sempre false
					// dato che durante la creazione viene forzato a false se nel campo TYPE c'Ë il valore 5

					// Per questo, se Ë presente la property e non sono un account NoAccess sovrascrivo il
					// valore segnalato da IsBriritor, altrimenti tengo quello che Ë riportato sul DB che
					// nella stragrande maggioranza dei casi Ë gi‡ registrato a true dalla funzione di salvataggio
					// (vedi TorlafenUserManager.Save()). Noto che l'istruzione Ë stata riposizionata all'interno
					// del blocco if(bNew) cosÏ che il codice sia pi˘ mantenibile.
					// Se un domani verr‡ il caso di voler inserire nuovi utenti briritor tramite export/import xml
					// potr‡ essere modificato anche l'import in questione che riesce a determinare la natura del
					// solo utente VIEW_USER

					userInst.PutValue("IS_BRIRITOR", IsBriritor);
				}
			}
			// durante l'update (bNew = false) verifico se sto trasformando uno standard briritor in no accsess
			// perchË in questo caso la property va forzata a false in quando no acccess non Ë mai briritor
			else if (context.HasProperty(userInst.Class.Name, "IS_BRIRITOR"))
			{
				UserType otype = UserType.Anonymous;

				// Se la trasformazione in noaccess avviene sul db migrato da 8x, la property IS_BRIRITOR
				// non Ë stata inizializata, perchË storicamente noaccess coincideva con default user, si
				// forza il controllo anche da db in quanto la property IS_BRIRITOR Ë obbligatoria su db,
				// storicamente optional su 8.x.
				// ((noaccess) && (briritor) --> (briritor != noaccess)
				var oldType = Enum.TryParse(context.GetStrValue(userInst, "TYPE"), out otype);
				// When an existing user is changed to NoAccess from another stored type,
				// IS_BRIRITOR is cleared, because a NoAccess user must never be marked as Briritor.
				if (oldType && (type == UserType.NoAccess && otype != UserType.NoAccess))
					userInst.PutValue("IS_BRIRITOR", false);
			}

			userInst.PutValue("TYPE", (int) type);
			userInst.PutValue("FirstName", persFirstName);
			userInst.PutValue("TeamsUserId", teamsInfo.TeamsUserId);
			userInst.PutValue("TeamsUserInternalId", teamsInfo.TeamsUserInternalId);
			userInst.PutValue("Name", persName);
			userInst.PutValue("EXPIREDATE", expireDate);

			userInst.PutValue("ExpandAccess", bExpandAccess);
			userInst.PutValue("BatchAccess", bBatchAccess);
			userInst.PutValue("SUPERUSER", bSuperUser);
			userInst.PutValue("ApiAccess", HasApiAccess);
			userInst.PutValue("ExcludedFromAnonymization", ExcludedFromAnon);
			userInst.PutValue("ApiTokenDuration", ApiTokenDuration.ToString());

			// This write runs after the branches above and, for users that are not NoAccess,
			// stores the current IsBriritor.
			if (context.HasProperty(userInst.Class.Name, "IS_BRIRITOR") && type != UserType.NoAccess)
				userInst.PutValue("IS_BRIRITOR", IsBriritor);

			if (context.HasProperty(userInst.Class.Name, "RecordBestNavFlow"))
				userInst.PutValue("RecordBestNavFlow", bCreateNavRecording);

			userInst.PutValue("DiagramDesignerAccess", bDDAccess);
			userInst.PutValue("USER_HASH", apiHash);

			userInst.PutValue("MANDATE_MASTER", MandateMaster);
			userInst.PutValue("EMail", email);
			userInst.PutValue("PreferredLanguage", PreferredLanguage);
			userInst.PutValue("Phone", Phone);

			// Save normalized user permissions to relational tables
			UserPermissions.SaveIntoDatabase(ms, reference);

			if (bUpdateLastLogin || bUpdateUserLoginDetail)
				ms.UserManager.UpdateUserLoginDetail(this, false, bUpdateLastLogin);
		}

		// Crea un utente clonato che Ë meno "caro" come occupazione di memoria.
		// Ad esempio non vengono copiati il campo password e i campi di informazioni personali.
		//
		public AlfaUser CreateSessionUser()
		{
			AlfaUser u = new AlfaUser();

			u.reference = new AlfaReference(this.reference);
			u.loginDetailRef = new AlfaReference(this.loginDetailRef);
			u.userSettings = new AlfaUserSettings(this.userSettings);
			u.name = this.name;
			u.techName = this.techName;
			u.id = this.id;
			u.type = this.type;
			u.email = this.email;
			u.PreferredLanguage = PreferredLanguage;
			u.Phone = this.Phone;
			u.description = this.description;
			u.pwdLastUpdate = this.pwdLastUpdate;
			u.iPasswordTime = this.iPasswordTime;
			u.bChangePassword = this.bChangePassword;
			u.lastLogin = this.lastLogin;
			u.executableProfiles = new AlfaUserProfileInfoArray(this.executableProfiles);
			u.executableFuns = new AlfaStrArray(this.executableFuns);
			u.curProfile = this.curProfile; //Copia il riferimento!
			u.persFirstName = this.persFirstName;
			u.persName = this.persName;
			u.email = this.email;
			u.expireDate = this.expireDate;
			u.mandates.Set(this.mandates);
			u.bMandateMaster = this.bMandateMaster;
			u.curMandate = this.curMandate;
			u.bExpandAccess = this.bExpandAccess;
			u.bBatchAccess = this.bBatchAccess;
			u.bSuperUser = this.bSuperUser;
			u.bDDAccess = this.bDDAccess;
			u.HasApiAccess = this.HasApiAccess;
			u.bCreateNavRecording = this.bCreateNavRecording;
			u.ExcludedFromAnon = this.ExcludedFromAnon;
			u.ApiTokenDuration = this.ApiTokenDuration;
			u.IsBriritor = this.IsBriritor;
			u.DeletionRequested = bDeletionRequested;
			// The permissions are copied through their XML form, so the session user does not
			// share this object with the source.
			XmlSerializableUtils.CopyTo(UserPermissions, u.UserPermissions);
			u.PersonalAccessToken = PersonalAccessToken;
			u.apiHash = apiHash;
			u.teamsInfo.TeamsRefreshToken = teamsInfo.TeamsRefreshToken;
			u.teamsInfo.TeamsTokenScopes = teamsInfo.TeamsTokenScopes;
			u.teamsInfo.TeamsUserId = teamsInfo.TeamsUserId;
			u.teamsInfo.TeamsUserInternalId = teamsInfo.TeamsUserInternalId;
			u.LastLoginProfile = LastLoginProfile;
			u.LastExpandLoginCulture = LastExpandLoginCulture;
			u.DisableExpandCultureWarning = DisableExpandCultureWarning;
			u.LastLoginCulture = LastLoginCulture;
			u.AdditionalProps = AdditionalProps;
			u.RepositoryUserName = RepositoryUserName;
			u.RepositoryPassword = RepositoryPassword;

			return u;
		}

		/// <summary>
		/// Reads the fields in exactly the order PutIntoBuffer writes them. Any change here needs
		/// the same change there. The type is read back from a single byte, so UserType values must
		/// fit in 0..255.
		/// </summary>
		public void GetFromBuffer(AlfaBuffer aBuffer)
		{
			reference.GetFromBuffer(aBuffer);

			name = aBuffer.GetString();
			techName = aBuffer.GetString();
			id = aBuffer.GetString();
			type = (UserType)aBuffer.GetByte();
			email = aBuffer.GetString();
			PreferredLanguage = aBuffer.GetString();
			Phone = aBuffer.GetString();
			description = aBuffer.GetString();
			long lTicks = aBuffer.GetLong();
			pwdLastUpdate = new DateTime(lTicks);
			iPasswordTime = aBuffer.GetInt();
			bChangePassword = aBuffer.GetBoolean();
			iSession = aBuffer.GetInt();

			executableProfiles.GetFromBuffer(aBuffer);
			executableFuns.GetFromBuffer(aBuffer);
			persFirstName = aBuffer.GetString();
			persName = aBuffer.GetString();
			lTicks = aBuffer.GetLong();
			expireDate = new DateTime(lTicks);
			// The list is cleared before reading so that entries already in this object are not
			// kept alongside the buffered ones.
			mandates.Clear();
			mandates.GetFromBuffer(aBuffer);
			bMandateMaster = aBuffer.GetBoolean();
			curMandate = aBuffer.GetInt();
			userSettings.GetFromBuffer(aBuffer);
			bExpandAccess = aBuffer.GetBoolean();
			bBatchAccess = aBuffer.GetBoolean();
			bSuperUser = aBuffer.GetBoolean();
			bDDAccess = aBuffer.GetBoolean();
			HasApiAccess = aBuffer.GetBoolean();
			ExcludedFromAnon = aBuffer.GetBoolean();
			ApiTokenDuration = aBuffer.GetInt();
			IsBriritor = aBuffer.GetBoolean();
			bCreateNavRecording = aBuffer.GetBoolean();

			// A new permissions object is created before the XML is read, so values from the
			// previous permissions cannot leak into the result.
			UserPermissions = new AlfaUserPermissions();
			XmlSerializableUtils.ReadXml(UserPermissions, aBuffer.GetString());
			DeletionRequested = aBuffer.GetBoolean();
		}

		/// <summary>
		/// The write order here must match GetFromBuffer exactly. The buffer has no field tags, so
		/// adding, removing or moving one field on only one side shifts every later read. Not every
		/// field is written: lastLogin, loginDetailRef, the login culture fields,
		/// PersonalAccessToken, teamsInfo, AdditionalProps and the repository credentials are left
		/// out, so a user read back from a buffer keeps its default values for them.
		/// </summary>
		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			reference.PutIntoBuffer(aBuffer);

			aBuffer.Put(name);
			aBuffer.Put(techName);
			aBuffer.Put(id);
			aBuffer.Put((byte)type);
			aBuffer.Put(email);
			aBuffer.Put(PreferredLanguage);
			aBuffer.Put(Phone);
			aBuffer.Put(description);
			aBuffer.Put(pwdLastUpdate.Ticks);
			aBuffer.Put(iPasswordTime);
			aBuffer.Put(bChangePassword);

			aBuffer.Put(iSession);

			executableProfiles.PutIntoBuffer(aBuffer);
			executableFuns.PutIntoBuffer(aBuffer);
			aBuffer.Put(persFirstName);
			aBuffer.Put(persName);
			aBuffer.Put(expireDate.Ticks);
			mandates.PutIntoBuffer(aBuffer);
			aBuffer.Put(bMandateMaster);
			aBuffer.Put(curMandate);
			userSettings.PutIntoBuffer(aBuffer);
			aBuffer.Put(bExpandAccess);
			aBuffer.Put(bBatchAccess);
			aBuffer.Put(bSuperUser);
			aBuffer.Put(bDDAccess);
			aBuffer.Put(HasApiAccess);
			aBuffer.Put(ExcludedFromAnon);
			aBuffer.Put(ApiTokenDuration);
			aBuffer.Put(IsBriritor);
			aBuffer.Put(bCreateNavRecording);
			// UserPermissions is written as an XML string, not field by field. GetFromBuffer reads
			// it back as a string and parses it into a fresh object.
			aBuffer.Put(XmlSerializableUtils.WriteXmlContent(UserPermissions));
			aBuffer.Put(DeletionRequested);
		}

		/// <summary>
		/// Tells if the user is read-only.
		/// </summary>
		public bool IsReadOnlyUser => type == UserType.NoAccess ||
										type == UserType.Anonymous ||
										curProfile?.Type == UserProfileType.ReadOnly;
	}
}
