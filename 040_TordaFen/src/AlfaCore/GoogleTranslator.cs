/*
 * Translates text through a Google translation endpoint and returns the translated string. It
 * takes one of two paths. A keyed path POSTs form data and reads a GoogleJsonData reply; a free
 * path sends a GET query and reads a nested JSON array. Both paths require KeysFound and turn the
 * source and target culture LCIDs into two-letter ISO codes. The bFree flag picks the path and can
 * be set through the constructor or IsFree before calling Translate. A WebException has its
 * response body searched for error.code and error.message and is rethrown as AlfaCoreException.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using System.Net;
using System.Web;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlfaCore
{
    public class GoogleTranslator
    {
        /// <summary>
        /// Supplies the URL, access key, proxy, timeout and type that both paths read.
        /// </summary>
        private AlfaTranslationServiceInfo service;
        /// <summary>
        /// Selects the free GET path and also lets KeysFound pass when the service is not defined.
        /// </summary>
        private bool bFree = false;

        /// <summary>
        /// True only when service is non-null, active, either defined or free, and of Google type;
        /// for example, an active but undefined Google service passes only while bFree is true.
        /// </summary>
        private bool KeysFound
        {
            get
            {
                if (service != null)
                {
                    if (service.IsActive && (service.ServiceDefined || bFree))
                    {
                        return service.Type == AutoTranslator.Google;
                    }
                }
                return false;
            }
        }

        public GoogleTranslator(AlfaTranslationServiceInfo service)
        {
            this.service = service;
        }

        public GoogleTranslator(AlfaTranslationServiceInfo service, bool bFree)
        {
            this.service = service;
            this.bFree = bFree;
        }

        /// <summary>
        /// Changing this after construction switches both the request path and the KeysFound check.
        /// </summary>
        public bool IsFree
        {
            get { return bFree; }
            set { bFree = value; }
        }

        /// <summary>
        /// Returns an empty string when KeysFound fails. The free path ignores textType, and only
        /// the free path uses the proxy argument; the keyed path uses service.Proxy.
        /// </summary>
        public string Translate(string text, int source, int target, AlfaHttpProxy proxy = null, String textType = "plain")
        {
            if (this.bFree)
            {
                return FreeGoogleTranslate(text, source, target, proxy);
            }

            if (!KeysFound)
                return "";

            // An unknown LCID throws here, outside the try block, so the error is not wrapped or
            // logged.
            System.Globalization.CultureInfo sourceCulture = System.Globalization.CultureInfo.GetCultureInfo(source);
            System.Globalization.CultureInfo targetCulture = System.Globalization.CultureInfo.GetCultureInfo(target);

            AlfaCore.Rest.v2.RestClientMethodInfo mi = new Rest.v2.RestClientMethodInfo();
            mi.Accept = "application/json";
            mi.ContentType = "application/x-www-form-urlencoded";
            mi.MethodType = Rest.v2.RestMethodTypes.POST;
            mi.Service = service.TranslateURL;
            mi.Url = service.TranslateURL;
            mi.FormData = new Dictionary<string, string>();
            mi.FormData.Add("key", service.AccessKey);
            mi.FormData.Add("source", sourceCulture.TwoLetterISOLanguageName);
            mi.FormData.Add("target", targetCulture.TwoLetterISOLanguageName);
            mi.FormData.Add("q", text);
            // Any textType other than exactly "plain" asks for HTML handling.
            if (textType == "plain") 
                mi.FormData.Add("format", "text");
            else
                mi.FormData.Add("format", "html");

            String googleResult = "";
            try
            {
                GoogleJsonData result = JsonConvert.DeserializeObject<GoogleJsonData>(AlfaTranslationServicesHttpClient.MakeRequest(service.Proxy, mi, "", service.Timeout,"", true));
                // Only the first translation is read. An empty list throws, and that error is
                // logged and rethrown as TordaFenException.
                googleResult = result.Data.Translations[0].TranslatedText;
            }
            catch (WebException ew)
            {
                // Stays empty when the body is not JSON with error.code and error.message, because
                // the inner catch swallows that parse failure.
                String errorMessage = "";
                try
                {
                    String ms = "";
                    if (ew.Response != null)
                          using (var resp = ew.Response)
                          using (var sr = new System.IO.StreamReader(resp.GetResponseStream()))
                              ms = sr.ReadToEnd();
                    else
                          ms = ew.Message;
                      dynamic objResult = Newtonsoft.Json.JsonConvert.DeserializeObject(ms);
                      
                      errorMessage = objResult.error.code + ": " + objResult.error.message.Value;
                }
                catch (Exception){ }
                // Unlike the branch below, this branch does not log the WebException.
                throw new AlfaCoreException(AlfaCore.AutoTranslatorUtils.GetExceptionMessage(ew, errorMessage));
            }
            catch (Exception e)
            {
                // Also covers deserialization failures and a null or empty result, which are
                // logged and then wrapped.
                String message = AlfaCore.AutoTranslatorUtils.GetExceptionMessage(e, "");
                LogHelper.WriteDebug(LogSubjects.General, message, e);
                throw new AlfaCoreException(message);
            }
            return googleResult;
        }


        private string FreeGoogleTranslate(string text, int source, int target, AlfaHttpProxy proxy = null)
        {

            if (!KeysFound)
                return "";

            System.Globalization.CultureInfo sourceCulture = System.Globalization.CultureInfo.GetCultureInfo(source);
            System.Globalization.CultureInfo targetCulture = System.Globalization.CultureInfo.GetCultureInfo(target);

            String url = "";
            // TranslateURL must already carry a query string, because parameters are appended with
            // an ampersand. The encoded text is sent inside literal double quotes.
            url = service.TranslateURL + "&sl=" + sourceCulture.TwoLetterISOLanguageName + "&tl=" + targetCulture.TwoLetterISOLanguageName + "&dt=t&q=\"" + HttpUtility.UrlEncode(text) + "\"";
            String googleResult = "";

            try
            {
                // Takes the first element three levels deep, so only the first segment of the
                // reply is read.
                var o = JArray.Parse(AlfaTranslationServicesHttpClient.MakeGetRequest(url, proxy, service.Timeout, "application/json", "application/json; charset=UTF-8")).First.First.First;
                googleResult = o.ToString();
                // Removes the last double quote and then the first. A value of "Hola" with quotes
                // becomes Hola, a value with a single quote loses only that one, and quotes in
                // between are kept.
                int iIndex = googleResult.LastIndexOf('\"');
                if (iIndex > -1)
                    googleResult = googleResult.Remove(iIndex, 1);
                iIndex = googleResult.IndexOf('\"');
                if (iIndex > -1)
                    googleResult = googleResult.Remove(iIndex, 1);
            }
            catch (WebException ew)
            {
                // Starts from ew.Message, so a body that cannot be parsed still yields a non-empty
                // message.
                String errorMessage = ew.Message;
                try
                {
                    String ms = "";
                    if (ew.Response != null)
                        using (var resp = ew.Response)
                        using (var sr = new System.IO.StreamReader(resp.GetResponseStream()))
                            ms = sr.ReadToEnd();
                    else
                        ms = ew.Message;
                    dynamic objResult = Newtonsoft.Json.JsonConvert.DeserializeObject(ms);

                    errorMessage = objResult.error.code + ": " + objResult.error.message.Value;
                }
                catch (Exception) { }
                throw new AlfaCoreException(errorMessage);
            }
            catch (Exception e)
            {
                // Other exceptions are logged and rethrown unchanged, not wrapped in
                // AlfaCoreException.
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
                throw;
            }

            return googleResult;
        }
    }
}
