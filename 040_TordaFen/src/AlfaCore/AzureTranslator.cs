using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuanoLix;
using AlfaCore.Rest.v2;

namespace AlfaCore
{
    /// <summary>
    /// Translates texts with the Microsoft (Azure) translator. An access token is first taken from
    /// the token service with the subscription key (AccessKey); the text is then sent to the
    /// translate service, either the classic HTTP service (answer: an XML string element) or,
    /// for the cognitive service, the v3 REST service (answer: JSON).
    /// </summary>
    public class AzureTranslator
    {
        private readonly AlfaTranslationServiceInfo service;
        private readonly bool cognitive;

        bool KeysFound => service != null && service.IsActive && service.ServiceDefined
            && service.Type == (cognitive ? AutoTranslator.AzureCognitive : AutoTranslator.Azure);

        public AzureTranslator(AlfaTranslationServiceInfo service, bool cognitive)
        {
            this.service = service;
            this.cognitive = cognitive;
        }

        /// <summary>
        /// Returns an empty string without calling the service when the service info is null,
        /// inactive, undefined or not of the matching Azure type. Plain text is sent as text, any
        /// other textType as HTML.
        /// </summary>
        public string Translate(string text, int source, int target, string textType = "plain")
        {
            if (!KeysFound)
            {
                return "";
            }
            string from = CultureInfo.GetCultureInfo(source).TwoLetterISOLanguageName;
            string to = CultureInfo.GetCultureInfo(target).TwoLetterISOLanguageName;
            bool plain = textType == "plain";

            try
            {
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " + GetAccessToken() }
                };

                if (cognitive)
                {
                    // the cognitive URL already holds "?api-version=3.0"
                    string url = service.TranslateURL
                        + (service.TranslateURL.Contains("?") ? "&" : "?")
                        + "from=" + Uri.EscapeDataString(from) + "&to=" + Uri.EscapeDataString(to)
                        + (plain ? "" : "&textType=html");
                    var reqInfo = new RestClientMethodInfo()
                    {
                        Accept = "application/json",
                        ContentType = "application/json",
                        MethodType = RestMethodTypes.POST,
                        Service = service.TranslateURL,
                        Url = url
                    };
                    string body = JsonConvert.SerializeObject(new[] { new { Text = text } });
                    string resJSON = AlfaTranslationServicesHttpClient.MakeRequest(service.Proxy, reqInfo, body, service.Timeout, "", false, headers);
                    JArray result = JArray.Parse(resJSON);
                    return result[0]["translations"][0]["text"].Value<string>();
                }
                else
                {
                    var reqInfo = new RestClientMethodInfo()
                    {
                        Accept = "application/xml",
                        MethodType = RestMethodTypes.GET,
                        Service = service.TranslateURL,
                        Url = service.TranslateURL
                    };
                    string reqParams = "text=" + Uri.EscapeDataString(text ?? "")
                        + "&from=" + Uri.EscapeDataString(from) + "&to=" + Uri.EscapeDataString(to)
                        + "&contentType=" + Uri.EscapeDataString(plain ? "text/plain" : "text/html");
                    string resXml = AlfaTranslationServicesHttpClient.MakeRequest(service.Proxy, reqInfo, "", service.Timeout, reqParams, false, headers);
                    // the answer is <string xmlns="...">translation</string>
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(resXml);
                    return doc.DocumentElement?.InnerText ?? "";
                }
            }
            catch (Exception exc)
            {
                var msg = AutoTranslatorUtils.GetExceptionMessage(exc, "");
                LogHelper.WriteDebug(LogSubjects.General, msg, exc);
                throw new AlfaCoreException(msg);
            }
        }

        /// <summary>
        /// The access token issued by the token service (TokenURL) for the subscription key.
        /// </summary>
        private string GetAccessToken()
        {
            var reqInfo = new RestClientMethodInfo()
            {
                Accept = "text/plain",
                ContentType = "application/json",
                MethodType = RestMethodTypes.POST,
                Service = service.TokenURL,
                Url = service.TokenURL
            };
            var headers = new Dictionary<string, string>
            {
                { "Ocp-Apim-Subscription-Key", service.AccessKey }
            };
            return AlfaTranslationServicesHttpClient.MakeRequest(service.Proxy, reqInfo, "", service.Timeout, "", false, headers).Trim();
        }
    }
}
