/*
 * Translates one text through the DeepL web service. Translate turns two Windows culture
 * identifiers into two-letter language codes and posts them, with the access key and the text, as
 * URL-encoded form data through AlfaTranslationServicesHttpClient.MakeRequest. It then reads the
 * first translation from the JSON reply. Failures inside the request path are rethrown as an
 * AlfaCoreException, whose message comes from AutoTranslatorUtils.GetExceptionMessage; known HTTP
 * status codes are mapped to translated explanations. The only state is the service settings
 * passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;
using QuanoLix;
using AlfaCore.Rest.v2;
using MibeNor;

namespace AlfaCore
{
    public class DeepLTranslator
    {
        private AlfaTranslationServiceInfo service;

        /// <summary>
        /// True only when a service is set, active, defined and of DeepL type. When it is false,
        /// Translate returns an empty string without sending anything.
        /// </summary>
        bool KeysFound => (service != null && service.IsActive && service.ServiceDefined && service.Type == AutoTranslator.DeepL);

        public DeepLTranslator(AlfaTranslationServiceInfo service)
        {
            this.service = service;
        }
        public string Translate(string text, int source, int target, AlfaHttpProxy proxy = null, string textType = "plain")
        {
            if (!KeysFound)
            {
                return "";
            }
            // GetCultureInfo takes LCIDs: for example, 1033 gives en-US and so source_lang "en".
            // An unknown identifier throws here, before the try, so that exception escapes
            // unwrapped.
            var sCulture = CultureInfo.GetCultureInfo(source);
            var tCulture = CultureInfo.GetCultureInfo(target);

            Dictionary<string, string> formData = new()
            {
                { "auth_key", service.AccessKey },
                { "source_lang", sCulture.TwoLetterISOLanguageName },
                { "target_lang", tCulture.TwoLetterISOLanguageName },
                { "text", text }
            };
            // Any value other than "plain", such as "html", switches the service to XML tag
            // handling.
            if (textType != "plain")
            {
                formData.Add("tag_handling", "xml");
            }

            RestClientMethodInfo reqInfo = new RestClientMethodInfo()
            {
                Accept = "application/json",
                ContentType = "application/x-www-form-urlencoded",
                MethodType = RestMethodTypes.POST,
                Service = service.TranslateURL,
                Url = service.TranslateURL,
                FormData = formData
            };

            string resJSON = "";
            string translation = "";
            try
            {
                // Sends with the service's configured proxy and timeout, with no query string and
                // with decompression requested.
                resJSON = AlfaTranslationServicesHttpClient.MakeRequest(service.Proxy, reqInfo, string.Empty, service.Timeout, "", true);
                try
                {
                    JObject result = JObject.Parse(resJSON);
                    translation = "";
                    // JObject.ToString writes keys as "text": so this test finds a text field
                    // anywhere in the reply. Otherwise the whole reply becomes the exception
                    // message and goes to the catch below.
                    if (result.ToString().Contains("\"text\":"))
                    {
                        // Only the first entry of translations is read.
                        translation = result["translations"][0]["text"].Value<string>();
                    }
                    else
                    {
                        throw new AlfaCoreException(result.ToString());
                    }
                }
                catch (Exception exc)
                {
                    string msg = "";
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        // The exception message is parsed as XML. If it is not XML, LoadXml
                        // throws, the failure is only logged and msg stays empty; otherwise the
                        // text of each message element is appended, followed by a newline.
                        doc.LoadXml(exc.Message);
                        XmlNodeList prIds = doc.GetElementsByTagName("message");
                        foreach (XmlNode prId in prIds)
                        {
                            msg = msg + prId.InnerText + "\n";
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                    }
                    // This rethrow is a TordaFenException, so it is caught by the general handler
                    // below and wrapped once more.
                    throw new AlfaCoreException(AutoTranslatorUtils.GetExceptionMessage(exc, msg));
                }
            }
            catch (System.Net.WebException exc)
            {
                string msg = exc.Message;
                // Ответ HTTP ошибки от сервера с пояснением
                if (exc.Response is System.Net.HttpWebResponse)
                {
                    string statusMessage = "";
                    int status = (int)((System.Net.HttpWebResponse)exc.Response).StatusCode;
                    // The response is disposed here because this branch always leaves by throwing.
                    exc.Response.Dispose();
                    if (status == 400)
                    {
                        statusMessage = status.ToString() + ": " + Tr.Translate("Invalid request. Review the error message and your parameters.");
                    }
                    if (status == 403)
                    {
                        statusMessage = status.ToString() + ": " + Tr.Translate("Authorization failed. Please supply a valid auth_key parameter.");
                    }
                    if (status == 413)
                    {
                        statusMessage = status.ToString() + ": " + Tr.Translate("Request Entity Too Large. The request size exceeds the current limit.");
                    }
                    if (status == 429)
                    {
                        statusMessage = status.ToString() + ": " + Tr.Translate("Too many requests. Please wait and send your request once again.");
                    }
                    if (status == 456)
                    {
                        statusMessage = status.ToString() + ": " + Tr.Translate("Quota exceeded. The character limit has been reached.");
                    }
                    throw new AlfaCoreException(AutoTranslatorUtils.GetExceptionMessage(exc, statusMessage));
                }
                try
                {
                    string str = "";
                    if (exc.Response != null)
                    {
                        using (var resp = exc.Response)
                        using (var sr = new StreamReader(resp.GetResponseStream()))
                            str = sr.ReadToEnd();
                    }
                    else
                    {
                        str = exc.Message;
                    }
                    // Expects a body such as {"error":{"code":400,"message":"x"}}, which gives
                    // "400: x". Any parse or member failure is swallowed, and msg keeps
                    // exc.Message.
                    dynamic res = JsonConvert.DeserializeObject(str);
                    msg = res.error.code + ": " + res.error.message.Value;
                }
                catch (Exception) { }
                throw new AlfaCoreException(AutoTranslatorUtils.GetExceptionMessage(exc, msg));
            }
            catch (Exception exc)
            {
                // This also catches the TordaFenException thrown above, logging it and wrapping it
                // again.
                var msg = AutoTranslatorUtils.GetExceptionMessage(exc, "");
                LogHelper.WriteDebug(LogSubjects.General, msg, exc);
                throw new AlfaCoreException(msg);
            }
            // Reached only when the reply held a text field; every other path throws.
            return translation;
        }
    }
}
