using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuanoLix;
using AlfaCore.Rest.v2;

namespace AlfaCore
{
    /// <summary>
    /// Translates texts with the paid Google Cloud Translation service (v3). It authenticates as a
    /// service account: a JWT naming the account (AccountId) is signed with the private key of
    /// the certificate file (CertFileName, opened with CertSecret) and exchanged for an access
    /// token; the text is then sent to the translateText method of the project (ProjectId) and
    /// location (Region).
    /// </summary>
    public class GoogleTranslatorAdvanced
    {
        private const string TokenUrl = "https://oauth2.googleapis.com/token";
        private const string Scope = "https://www.googleapis.com/auth/cloud-translation";

        private readonly AlfaTranslationServiceInfo service;

        bool KeysFound => service != null && service.IsActive && service.ServiceDefined && service.Type == AutoTranslator.GoogleAdvanced;

        public GoogleTranslatorAdvanced(AlfaTranslationServiceInfo service)
        {
            this.service = service;
        }

        /// <summary>
        /// Returns an empty string without calling the service when the service info is null,
        /// inactive, undefined or not of the GoogleAdvanced type. Plain text is sent as
        /// text/plain, any other textType as text/html.
        /// </summary>
        public string Translate(string text, int source, int target, AlfaHttpProxy proxy = null, string textType = "plain")
        {
            if (!KeysFound)
            {
                return "";
            }
            try
            {
                string url = string.Format(service.TranslateURL, service.ProjectId, service.Region);
                var reqInfo = new RestClientMethodInfo()
                {
                    Accept = "application/json",
                    ContentType = "application/json",
                    MethodType = RestMethodTypes.POST,
                    Service = url,
                    Url = url
                };
                string body = JsonConvert.SerializeObject(new
                {
                    contents = new[] { text },
                    mimeType = textType == "plain" ? "text/plain" : "text/html",
                    sourceLanguageCode = CultureInfo.GetCultureInfo(source).TwoLetterISOLanguageName,
                    targetLanguageCode = CultureInfo.GetCultureInfo(target).TwoLetterISOLanguageName
                });
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " + GetAccessToken(proxy) }
                };
                string resJSON = AlfaTranslationServicesHttpClient.MakeRequest(proxy ?? service.Proxy, reqInfo, body, service.Timeout, "", false, headers);
                JObject result = JObject.Parse(resJSON);
                return result["translations"][0]["translatedText"].Value<string>();
            }
            catch (Exception exc)
            {
                var msg = AutoTranslatorUtils.GetExceptionMessage(exc, "");
                LogHelper.WriteDebug(LogSubjects.General, msg, exc);
                throw new AlfaCoreException(msg);
            }
        }

        /// <summary>
        /// An OAuth access token for the service account, obtained with a JWT signed (RS256) by
        /// the certificate's private key.
        /// </summary>
        private string GetAccessToken(AlfaHttpProxy proxy)
        {
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            string header = Base64Url(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { alg = "RS256", typ = "JWT" })));
            string claims = Base64Url(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
            {
                iss = service.AccountId,
                scope = Scope,
                aud = TokenUrl,
                iat = now,
                exp = now + 3600
            })));
            string unsigned = header + "." + claims;

            byte[] signature;
            using (var cert = new X509Certificate2(service.CertFileName, service.CertSecret, X509KeyStorageFlags.Exportable))
            using (RSA rsa = cert.GetRSAPrivateKey())
            {
                signature = rsa.SignData(Encoding.UTF8.GetBytes(unsigned), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }

            var reqInfo = new RestClientMethodInfo()
            {
                Accept = "application/json",
                ContentType = "application/x-www-form-urlencoded",
                MethodType = RestMethodTypes.POST,
                Service = TokenUrl,
                Url = TokenUrl,
                FormData = new Dictionary<string, string>
                {
                    { "grant_type", "urn:ietf:params:oauth:grant-type:jwt-bearer" },
                    { "assertion", unsigned + "." + Base64Url(signature) }
                }
            };
            string resJSON = AlfaTranslationServicesHttpClient.MakeRequest(proxy ?? service.Proxy, reqInfo, string.Empty, service.Timeout);
            return JObject.Parse(resJSON)["access_token"].Value<string>();
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
