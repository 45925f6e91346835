using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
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
        /// <summary>Media upload of the Cloud Storage JSON API: bucket, object name.</summary>
        private const string BucketUploadUrl = "https://storage.googleapis.com/upload/storage/v1/b/{0}/o?uploadType=media&name={1}";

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

        /// <summary>
        /// Uploads the file of every glossary configuration of the service that is marked for
        /// upload to the configuration's bucket, where the glossaries are created from. One line
        /// per configuration.
        /// </summary>
        public string UploadGlossaryFilesToBucket(AlfaModelSource ms)
        {
            List<string> lines = new List<string>();
            foreach (AlfaGlossaryCategoryInfo info in service.GlossaryConfigList)
            {
                if (info.Upload)
                    lines.Add(UploadFileToBucket(ms, info.IDOCFolder, info.UploadFileName, info.BucketName));
            }
            return string.Join("\r\n", lines);
        }

        /// <summary>
        /// Uploads the training file of every AutoML model configuration of the service that is
        /// marked for upload to the configuration's bucket, where the models are trained from.
        /// One line per configuration.
        /// </summary>
        public string UploadAutoMLFilesToBucket(AlfaModelSource ms)
        {
            List<string> lines = new List<string>();
            foreach (AlfaAutoMLInfo info in service.AutoMLConfigList)
            {
                if (info.Upload)
                    lines.Add(UploadFileToBucket(ms, info.IDOCFolder, info.UploadFileName, info.BucketName));
            }
            return string.Join("\r\n", lines);
        }

        /// <summary>
        /// Puts the document aFileName of the IDOC folder anIDocFolder into the Cloud Storage
        /// bucket aBucketName under the same name (the JSON API's media upload, authorized by the
        /// service account's access token), replacing an object of that name.
        /// </summary>
        private string UploadFileToBucket(AlfaModelSource ms, string anIDocFolder, string aFileName, string aBucketName)
        {
            if (string.IsNullOrEmpty(anIDocFolder) || string.IsNullOrEmpty(aFileName) || string.IsNullOrEmpty(aBucketName))
                return string.Format(Tr.Translate("Upload of '{0}' skipped: document folder, file name or bucket is not configured."), aFileName);

            string path = anIDocFolder.EndsWith("\\") ? anIDocFolder + aFileName : anIDocFolder + "\\" + aFileName;
            DocNodeInfo doc = ms.DocManager.FindDocumentByPath(path);
            if (doc == null)
                return string.Format(Tr.Translate("Internal document does not exist: {0}"), path);

            byte[] content;
            using (MemoryStream stream = new MemoryStream())
            {
                ms.DocManager.DownloadDocument(doc, stream);
                content = stream.ToArray();
            }

            GoogleCloudTokenProvider tokenProvider = new GoogleCloudTokenProvider(service.AccountId, service.CertFileName, service.CertSecret, service.Proxy);
            GoogleAccessToken token = tokenProvider.GetNewAccessToken(service.Timeout);

            string url = string.Format(BucketUploadUrl, Uri.EscapeDataString(aBucketName), Uri.EscapeDataString(aFileName));
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Token);
                request.Content = new ByteArrayContent(content);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                AlfaHttpClient client = new AlfaHttpClient(service.Proxy, "");
                client.MakeRequest(request).GetAwaiter().GetResult();
            }

            return string.Format(Tr.Translate("File '{0}' uploaded to bucket '{1}'."), aFileName, aBucketName);
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
