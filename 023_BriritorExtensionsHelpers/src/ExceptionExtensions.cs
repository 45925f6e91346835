/*
 * Turns exception chains and HTTP failures into text for users. The chain walkers follow
 * InnerException lazily from the outer exception inward. GetAllExceptionMessages also maps each
 * exception through GetExcetionTrMessage, which swaps known types for translated wording, and
 * drops repeats; the combined-message helpers join what they yield with spaces. The AlfaExtensions
 * overloads tag that text with a system name, or serialize an ErrorMsg to JSON with the shared
 * settings.
 */
using Briritor.Extensions;
using AlfaCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Briritor.Extensions.Helpers
{
    public static class ExceptionExtensions
    {
		/// <summary>
		/// Shared by both HTTP overloads; any ErrorMsg member that is null is left out of the JSON.
		/// </summary>
		static JsonSerializerSettings settings;

		static ExceptionExtensions() {
			settings = new JsonSerializerSettings() {
				NullValueHandling = NullValueHandling.Ignore
			};
		}

		/// <summary>
		/// Yields ex itself first, then each inner exception from outer to inner; nothing runs
		/// until the result is enumerated.
		/// </summary>
		public static IEnumerable<Exception> GetAllExceptions(this Exception ex)
        {
            Exception currentEx = ex;
            yield return currentEx;
            while (currentEx.InnerException != null)
            {
                currentEx = currentEx.InnerException;
                yield return currentEx;
            }
        }

		/// <summary>
		/// read the nmsgs from all inner exceptions
		/// </summary>
		/// <param name="ex"></param>
		/// <returns></returns>
		public static IEnumerable<string> GetAllExceptionAsString(this Exception ex)
		{
			// Each exception's ToString already contains its inner exceptions' text, so later
			// items repeat parts of earlier ones.
			Exception currentEx = ex;
			yield return currentEx.ToString();
			while (currentEx.InnerException != null)
			{
				currentEx = currentEx.InnerException;
				yield return currentEx.ToString();
			}
		}

		/// <summary>
		/// A message equal to one already yielded is skipped, so an outer "Failed" wrapping an
		/// inner "Failed" yields it once; the outermost message is always yielded, even when it is
		/// empty.
		/// </summary>
		public static IEnumerable<string> GetAllExceptionMessages(this Exception ex)
		{
			Exception currentEx = ex;
			List<string> lstCheckDuplicate = new List<string>();
			string sMsg = null;

			sMsg = GetExcetionTrMessage(currentEx);

			lstCheckDuplicate.Add(sMsg);
			yield return sMsg;

			while (currentEx.InnerException != null)
			{
				currentEx = currentEx.InnerException;

				sMsg = GetExcetionTrMessage(currentEx);
				if (!lstCheckDuplicate.Contains(sMsg))
				{
					lstCheckDuplicate.Add(sMsg);
					yield return sMsg;
				}
			}
		}

		/// <summary>
		/// The first matching branch wins and is also matches subclasses, so a subclass of a listed
		/// type gets that type's wording. An AggregateException contributes an empty string,
		/// leaving the text to its inner exceptions.
		/// </summary>
		static string GetExcetionTrMessage(Exception ex)
		{
			string res = null;
			// UriFormatException is reported as a URL format problem; HttpRequestException
			// keeps its own message.
			if (ex is UriFormatException)
			{
				res = ExtensionsTr.Translate("Invalid URL format.");
			}
			else if (ex is HttpRequestException)
			{
				res = ex.Message;
			}
			else if (ex is WebException)
			{
				res = $"{string.Format(ExtensionsTr.Translate("The remote server returned an error: {0}"), ex.Message)}";
			}
			else if (ex is AggregateException)
			{
				res = string.Empty;
			}
			else if (ex is System.Security.Authentication.AuthenticationException)
			{
				res = $"{string.Format(ExtensionsTr.Translate("You are trying to connect to a service that is protected with a certificate. This certificate has not been accepted. Please contact your system administrator for support."))}";
			}
			else if (ex is TaskCanceledException || ex is TimeoutException)
			{
				res = $"{ExtensionsTr.Translate("An error has occurred for a timeout or cancelled task. It is recommended that you increase the timeout settings in the solution configuration.")}";
			}
			else if (ex is Aspose.Tasks.TasksReadingException)
			{
				res = $"{ExtensionsTr.Translate("Error occurred reading project.")}";
			}
			else
			{
				res = ex.Message;
			}


			return res;
		}

		/// <summary>
		/// Recurses to the innermost exception and returns only its raw message; outer messages are
		/// dropped.
		/// </summary>
		public static string GetExceptionMessage(this Exception ex)
        {
			if (ex == null)
				return string.Empty;
			else if (ex.InnerException != null)
				return GetExceptionMessage(ex.InnerException);
			else
				return ex.Message;
        }
		/// <summary>
		/// Translated, deduplicated messages of the whole chain, joined with single spaces.
		/// </summary>
		public static string GetCombinedMessageFromAllExceptions(this Exception ex)
        {
            if (ex == null)
                return string.Empty;
            else
                return string.Join(" ", GetAllExceptionMessages(ex));
        }

        /// <summary>
        /// Raw messages of every exception in the chain, untranslated and with repeats kept.
        /// </summary>
        public static string GetCombinedMessageFromExceptions(this Exception ex)
        {
            if (ex == null)
                return string.Empty;
            else
                return string.Join(" ", GetExceptionMessages(ex));
        }

        public static IEnumerable<string> GetExceptionMessages(this Exception ex)
        {
            Exception currentEx = ex;
            yield return currentEx.Message;
            while (currentEx.InnerException != null)
            {
                currentEx = currentEx.InnerException;
                yield return currentEx.Message;
            }
        }

        /// <summary>
        /// Types must match exactly, since GetType is compared with ==, so a subclass of
        /// exceptionType does not count; ex itself counts as a match too.
        /// </summary>
        public static bool HasInnerExceptionOfType(this Exception ex, Type exceptionType)
        {
            if (ex == null)
                return false;
            else if (ex.GetType() == exceptionType)
                return true;
            else if (ex.InnerException == null)
                return false;
            else if (ex.InnerException.GetType() == exceptionType)
                return true;
            else
                return HasInnerExceptionOfType(ex.InnerException, exceptionType);
        }
		/// <summary>
		/// Example: "timeout" with APIP gives "Extension.APIPortal: timeout"; values without a case
		/// get "Extension.Default: " before the message.
		/// </summary>
		public static string GetExceptionMessage(this string msg, AlfaCore.AlfaExtensions ext)
		{
			string msg1 = "Extension.";

			switch (ext)
			{
				case AlfaExtensions.APIG:
					msg1 = msg1 + "APIGateway: " + msg;
					break;
				case AlfaExtensions.APIP:
					msg1 = msg1 + "APIPortal: " + msg;
					break;
				case AlfaExtensions.CentraSite:
					msg1 = msg1 + "CentraSite: " + msg;
					break;
				case AlfaExtensions.APIGEE:
					msg1 = msg1 + "Apigee: " + msg;
					break;
				case AlfaExtensions.CORE:
					msg1 = msg1 + "Core: " + msg;
					break;
				case AlfaExtensions.GAI:
					msg1 = msg1 + "GAI: " + msg;
					break;


				default:
					msg1 = msg1 + "Default: " + msg;
					break;
			}

			return msg1;
		}
		/// <summary>
		/// Only the five named systems get a prefix; ITPlan_Import, ITPlan_Export and any other
		/// value return the combined chain text as is.
		/// </summary>
		public static string GetExceptionMessage(this Exception ex, AlfaCore.AlfaExtensions ext)
		{
			string msg1 = string.Empty;
			msg1 = GetCombinedMessageFromAllExceptions(ex);

			switch (ext)
			{
				case AlfaExtensions.APIG:
					msg1 = "APIGateway: " + msg1;
					break;
				case AlfaExtensions.APIP:
					msg1 = "APIPortal: " + msg1;
					break;
				case AlfaExtensions.CentraSite:
					msg1 = "CentraSite: " + msg1;
					break;
				case AlfaExtensions.APIGEE:
					msg1 = "Apigee: " + msg1;
					break;
				case AlfaExtensions.CORE:
					msg1 = "Core: " + msg1;
					break;
				case AlfaExtensions.ITPlan_Import:
					break;
				case AlfaExtensions.ITPlan_Export:
					break;
				default:

					break;
			}

			return msg1;

		}

		/// <summary>
		/// With Trace the URL and response body are added, and the body is read by blocking on
		/// Result; without it only status and reason are set. Extension stays unset for values with
		/// no case.
		/// </summary>
		public static string GetExceptionMessage(System.Net.Http.HttpRequestMessage reqMsg, System.Net.Http.HttpResponseMessage resMsg, AlfaCore.AlfaExtensions ext, bool Trace = false)
		{
			string msg1 = string.Empty;
			ErrorMsg eMsg = new ErrorMsg();

			if (Trace)
			{
				eMsg.StatusCode = resMsg.StatusCode.ToString();
				eMsg.ReasonPhrase = resMsg.ReasonPhrase;
				eMsg.RequestUrl = reqMsg.RequestUri.AbsoluteUri;
				eMsg.ResponseContent = resMsg.Content.ReadAsStringAsync().Result;
			}
			else
			{
				eMsg.StatusCode = resMsg.StatusCode.ToString();
				eMsg.ReasonPhrase = resMsg.ReasonPhrase;
			}
			switch (ext)
			{
				case AlfaExtensions.APIG:
					eMsg.Extension = "APIGateway";
					break;
				case AlfaExtensions.APIP:
					eMsg.Extension = "APIPortal";
					break;
				case AlfaExtensions.CentraSite:
					eMsg.Extension = "CentraSite";
					break;
				case AlfaExtensions.APIGEE:
					eMsg.Extension = "Apigee";
					break;
				case AlfaExtensions.CORE:
					eMsg.Extension = "Core";
					break;
				case AlfaExtensions.ITPlan_Import:
					break;
				case AlfaExtensions.ITPlan_Export:
					break;
				default:

					break;
			}

			msg1 = JsonConvert.SerializeObject(eMsg,ExceptionExtensions.settings);
			
			return msg1;
		}
		/// <summary>
		/// Same as the overload above, but the URL comes from the request the response carries and
		/// the JSON is prefixed with the translated "Server Response: ".
		/// </summary>
		public static string GetExceptionMessage(System.Net.Http.HttpResponseMessage resMsg, AlfaCore.AlfaExtensions ext, bool Trace = false)
		{
			string msg1 = string.Empty;
			string responseTranslater = ExtensionsTr.Translate("Server Response");
			ErrorMsg eMsg = new ErrorMsg();

			if (Trace)
			{
				eMsg.StatusCode = resMsg.StatusCode.ToString();
				eMsg.ReasonPhrase = resMsg.ReasonPhrase;
				eMsg.ResponseContent = resMsg.Content.ReadAsStringAsync().Result;
				eMsg.RequestUrl = resMsg.RequestMessage.RequestUri.AbsoluteUri;
			}
			else
			{
				eMsg.StatusCode = resMsg.StatusCode.ToString();
				eMsg.ReasonPhrase = resMsg.ReasonPhrase;
			}
			switch (ext)
			{
				case AlfaExtensions.APIG:
					eMsg.Extension = "APIGateway";
					break;
				case AlfaExtensions.APIP:
					eMsg.Extension = "APIPortal";
					break;
				case AlfaExtensions.CentraSite:
					eMsg.Extension = "CentraSite";
					break;
				case AlfaExtensions.APIGEE:
					eMsg.Extension = "Apigee";
					break;
				case AlfaExtensions.CORE:
					eMsg.Extension = "Core";
					break;
				case AlfaExtensions.ITPlan_Import:
					break;
				case AlfaExtensions.ITPlan_Export:
					break;
				default:
					break;
			}
			msg1 = JsonConvert.SerializeObject(eMsg, ExceptionExtensions.settings);
			msg1= responseTranslater + ": " + msg1;
			return msg1;
		}
	}

	/// <summary>
	/// Plain result holder that starts as no error of the Informational type.
	/// </summary>
	public class GenErrorMsg
	{
		public bool HasError = false;
		public string Msg = null;
		public string Trace = null;
		public GenErrorType ErrorType = GenErrorType.Informational;
	}

	/// Used in GQL Data Services to be thrown when GQL View has wrong IDs so we don't remove the services
	[Serializable]
	public class AlfaDataGetterException : ADIF_Exception
	{
		/// <summary>
		/// Each of the three message constructors sets IgnoreEndProcess to true.
		/// </summary>
		public AlfaDataGetterException() {
			this.IgnoreEndProcess = true;
		}
		public AlfaDataGetterException(string message) : base(message)
		{
			this.IgnoreEndProcess = true;
		}
		public AlfaDataGetterException(string message, Exception inner) : base(message, inner)
		{
			this.IgnoreEndProcess = true;
		}
		protected AlfaDataGetterException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context)
		{ }
	}

}
