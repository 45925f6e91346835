/*
 * Collects the string keys under which a user's login-related values are stored: password timing,
 * expiry, change flag and regeneration count, last login time, IP and session, failed login count,
 * token data, last profile and culture choices, license policy and login message, repository
 * credentials and web session ids. The class has no fields, so an instance carries nothing and the
 * constants are its whole content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;

using QuanoLix;
using System.Security.Claims;

namespace AlfaCore
{
	public class AlfaUserLoginDetails
	{
		public AlfaUserLoginDetails()
		{
		}
		public const string PROP_PWDLASTUPDATE = "PWDLASTUPDATE";
		public const string PROP_PASSWORDTIME = "PASSWORDTIME";
		public const string PROP_LASTLOGIN = "LASTLOGIN";
		public const string PROP_LASTLOGIN_IP = "LAST_LOGIN_IP";
		public const string PROP_PWDEXPIREDATE = "PWDEXPIREDATE";
		public const string PROP_CHANGEPASSWORD = "CHANGEPASSWORD";
		public const string PROP_FAILED_LOGIN_COUNT = "FAILED_LOGIN_COUNT";
		public const string PROP_PAT = "PAT";
		public const string PROP_TEAMS_REFRESH_TOKEN = "TEAMS_REFRESH_TOKEN";
		public const string PROP_TEAMS_TOKEN_DATE = "TEAMS_TOKEN_DATE";
		public const string PROP_TEAMS_TOKEN_SCOPES = "TEAMS_TOKEN_SCOPES";
		public const string PROP_LOGIN_SESSIONID = "LOGIN_SESSIONID";
		public const string PROP_LOGIN_SOURCE = "LOGIN_SOURCE";
		public const string PROP_LASTUSERPROFILE = "LASTUSERPROFILE";
		/// <summary>
		/// The stored key text is LASTUSERCULTURE, not the constant's name; the license policy key
		/// has the same kind of mismatch.
		/// </summary>
		public const string PROP_LASTCULTURE = "LASTUSERCULTURE";
		public const string PROP_LASTEXPANDCULTURE = "LASTEXPANDUSERCULTURE";
		public const string PROP_DISABLEEXPANDCULTUREWARNING = "DISABLEEXPANDCULTUREWARNING";
		public const string PROP_LICENSE_POLICYREF = "ALFA_LICENSE_POLICY";
		public const string PROP_LICENSE_LOGIN_MESSAGE = "LOGIN_MESSAGE";
		public const string PROP_PWD_REGENERATION_COUNT = "PWD_REGENERATION_COUNT";
		public const string PROP_REPO_USERNAME = "REPO_USERNAME";
		public const string PROP_REPO_PASSWORD = "REPO_PASSWORD";
		public const string PROP_REPO_PASSWORD_ID = "REPO_PASSWORD_ID";
		public const string PROP_WEBSUBSESSIONID = "WEBSUBSESSIONID";
		public const string PROP_WEBSESSIONID = "WEBSESSIONID";
	}
}
