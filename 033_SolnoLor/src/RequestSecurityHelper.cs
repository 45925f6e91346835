/*
 * Ties a session to its client by hashing the client address, host name, REMOTE_USER, user agent,
 * X-Forwarded-For and Accept-Language with SHA-1 into a hex token. The token is stored under
 * "secureToken" in the session, and later requests compute it again and compare. A mismatch throws
 * WEB_APP_ACCESS_DENIED, and the check is skipped when AlfaWebApplication.ValidateSessionContext
 * is false. The SSO path replaces the stored token with one computed from the current request.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using QuanoLix;
using AlfaCore;
using SolnoLor.Code;

namespace SolnoLor
{
	// secureToken wird für session replay attack prevention verwendet
	// 1.) Interner Anwenderdialog, Methoden CreateSecureTokenInSession und CheckRequestAddress
	// 2.) Interne Web-Schnittstellen / Dialoge mit SSO, Methoden ValidateSecureToken und LoginSsoUser
	public static class RequestSecurityHelper
	{
		//create a security token
		#region 1.) Interner Anwenderdialog
		private static string GenerateSecureToken(IAlfaRequestContext requestContext)
		{
			var serverVars = requestContext.ServerVariables;
			// The values are joined with single spaces, and string.Join turns null values into
			// empty strings; any change, such as a different Accept-Language, gives a different
			// token.
			var rawData = string.Join(" ", requestContext.UserHostAddress, requestContext.UserHostName, serverVars["REMOTE_USER"], serverVars["HTTP_USER_AGENT"], serverVars["HTTP_X_FORWARDED_FOR"], serverVars["HTTP_ACCEPT_LANGUAGE"]);
			var shaInput = Encoding.UTF8.GetBytes(rawData);
			byte[] digestHash;
			using (SHA1 sha = new SHA1Cng())
			{
				digestHash = sha.ComputeHash(shaInput);
			}
			// The 20-byte SHA-1 digest becomes 40 lowercase hex characters.
			var secureToken = digestHash.Aggregate(new StringBuilder(), (sb, b) => sb.Append(b.ToString("x2"))).ToString();

			LogHelper.WriteInfo(LogSubjects.System, "Secure Token generated");

			return secureToken;
		}

		public static void CreateSecureTokenInSession(IAlfaRequestContext aRequestContext, IAlfaSessionState aSessionState)
		{
			string secureToken = GenerateSecureToken(aRequestContext);
			
			aSessionState["secureToken"] = secureToken;
		}

		public static void CheckRequestAddress(IAlfaRequestContext aRequestContext, IAlfaSessionState aSessionState)
		{
			// Yields null when no token is stored or the value is not a string, and null never
			// matches a computed token.
			string secureToken = aSessionState["secureToken"] as string;
			ValidateSecureToken(aRequestContext, secureToken);
		}
		#endregion  1.) Interner Anwenderdialog

		#region 2.) Interne Web-Schnittstellen / Dialoge mit SSO
		public static void ValidateSecureToken(IAlfaRequestContext aRequestContext, string secureToken)
		{
			if (!AlfaWebApplication.ValidateSessionContext) return;

			string currentToken = GenerateSecureToken(aRequestContext);

			if (AlfaWebApplication.Alias.LogConfig.IsEnabled(LogSubjects.System))
			{
				LogHelper.WriteDebug(
					LogSubjects.System,
					"Secure Tokens validated");
			}

			if (string.Compare(currentToken, secureToken, System.StringComparison.Ordinal) != 0)
			{
				var ex = new AlfaException(AlfaError.WEB_APP_ACCESS_DENIED, Tr.Translate("Access to the Web-Application denied"));
				LogHelper.WriteInfo(LogSubjects.System, "ValidateSecureToken: Access to the Web-Application denied, request token does not match stored token");
				throw ex;
			}
		}

		/// <summary>
		/// The returned token depends only on the values of the current request.
		/// </summary>
		public static string LoginSsoUser(IAlfaRequestContext aRequestContext, string secureToken)
		{
			string newToken = GenerateSecureToken(aRequestContext);
			return newToken;
		}
		#endregion 2.) Interne Web-Schnittstellen / Dialoge mit SSO

		/// <summary>
		/// Overwrites the stored token, so later CheckRequestAddress calls compare against the
		/// current client's values.
		/// </summary>
		public static void ChangeSsoRequestAddress(IAlfaRequestContext aRequestContext, IAlfaSessionState aSessionState)
		{
			string secureToken = aSessionState["secureToken"] as string;
			aSessionState["secureToken"] = LoginSsoUser(aRequestContext, secureToken);
		}

	}
}
