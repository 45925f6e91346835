/*
 * Loads the machine-translation service configuration from a model source's XML object, keeps the
 * selected service in process-wide static fields, and obtains Google Cloud access tokens with a
 * signed JWT. InitTranslationServicesConfig creates an AlfaTranslationServicesConfig and calls
 * Init. Init fetches the XML text, substitutes server variables, parses the services and the
 * shared proxy, and fills default endpoints for active services. The manager then picks the first
 * active, defined service and the Google Advanced services that have something flagged for upload.
 * GoogleCloudTokenProvider signs a JWT with an RSA key from a certificate file, posts it to
 * Google's OAuth token endpoint through the configured proxy, and returns the JSON reply as a
 * GoogleAccessToken.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

using QuanoLix;

using Newtonsoft.Json;

using AlfaCore.Rest.v2;

namespace AlfaCore
{
    public class AlfaTranslationServicesManager
    {
        /// <summary>
        /// Lock object shared by InitTranslationServicesConfig and Reset; both hold it while
        /// rewriting the static fields, so their writes do not interleave.
        /// </summary>
        static AlfaReference mutex = AlfaReference.Empty;
        static AlfaTranslationServicesConfig config = null;
        public static bool IsGoogleAdvancedServiceDefined = false;
        /// <summary>
        /// First service in list order that is both active and defined, or null;
        /// AutomatedTranslationsEnabled mirrors whether it is set.
        /// </summary>
        public static AlfaTranslationServiceInfo ActiveTranslateService = null;
        public static List<AlfaTranslationServiceInfo> GoogleAdvancedServicesDefined = null;
        public static bool AutomatedTranslationsEnabled = false;
        public static void InitTranslationServicesConfig(AlfaModelSource  ms)
        {
            lock (mutex)
            {
                // All static results are cleared before Init runs, so an exception anywhere below
                // leaves translations disabled instead of keeping the previous configuration.
                config = new AlfaTranslationServicesConfig();
                ActiveTranslateService = null;
                IsGoogleAdvancedServiceDefined = false;
                GoogleAdvancedServicesDefined = null;
                AutomatedTranslationsEnabled = false;
                try
                {
                    config.Init(ms);
                    if (config != null && config.Services != null)
                    {
                        
                            ActiveTranslateService = config.Services.Find(s => s.IsActive && s.ServiceDefined);
                        AutomatedTranslationsEnabled = ActiveTranslateService != null;
                        try
                        {
                            // Keeps Google Advanced services that have at least one glossary or
                            // AutoML entry flagged for upload; an exception here is logged without
                            // undoing ActiveTranslateService.
                            GoogleAdvancedServicesDefined = config.Services.FindAll(s => s.Type == AutoTranslator.GoogleAdvanced && (
                                (s.GlossaryConfigList.Count > 0 && s.GlossaryConfigList.Find(e => e.Upload) != null) ||
                             (s.AutoMLConfigList.Count > 0 && s.AutoMLConfigList.Find(e => e.Upload) != null)
                            ));
                            IsGoogleAdvancedServiceDefined = GoogleAdvancedServicesDefined != null && GoogleAdvancedServicesDefined.Count > 0;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, "InitTranslationServicesConfig " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, "InitTranslationServicesConfig " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Drops the configuration and restores the same disabled state that
        /// InitTranslationServicesConfig starts from.
        /// </summary>
        public static void Reset()
        {
            lock (mutex)
            {
                config = null;
                ActiveTranslateService = null;
                IsGoogleAdvancedServiceDefined = false;
                GoogleAdvancedServicesDefined = null;
                AutomatedTranslationsEnabled = false;
            }
        }
    }


    public class AlfaTranslationServicesConfig : IAlfaXmlSerializable
    {
        public const string XML_OBJECT = "AlfaTranslationServicesConfig";
        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }
        public const string XMLTAG = "AlfaTranslationServicesConfig";
        /// <summary>
        /// Set when a Proxy element is read; Init copies it into every service after parsing.
        /// </summary>
        public AlfaHttpProxy proxy = null;

        public List<AlfaTranslationServiceInfo> Services = new List<AlfaTranslationServiceInfo>();


        public AlfaTranslationServicesConfig()
        {


        }



        /// <summary>
        /// Writes the string into a memory stream with StreamWriter's default UTF-8 encoding and
        /// rewinds to position 0, so a reader starts at the first byte. The writer is left
        /// undisposed, because disposing it would also close the stream.
        /// </summary>
        private Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Returns early, leaving Services empty, when the model source has no such XML object or
        /// its definition is blank.
        /// </summary>
        public void Init(AlfaModelSource ms)
        {
            AlfaXmlObject alfaAlfaTranslationServicesConfigObject = ms.ViewManager.GetXmlObjectDef(XML_OBJECT);
            if ((alfaAlfaTranslationServicesConfigObject == null) || String.IsNullOrWhiteSpace(alfaAlfaTranslationServicesConfigObject.XmlDef)) { return; }
            // This parse only checks syntax: a failure logs a warning and processing continues
            // with the raw text.
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(alfaAlfaTranslationServicesConfigObject.XmlDef);
            }
            catch (Exception ex)
            {
                LogHelper.WriteWarning(LogSubjects.General, String.Format(Tr.Translate("The syntax in the XML object '{0}'  is not correct."), alfaAlfaTranslationServicesConfigObject.Name));
            }

            string sXmlDef = alfaAlfaTranslationServicesConfigObject.XmlDef;
            List<String> informedAlfaEnvVars = new List<string>();
            List<String> informedAlfaSessionVars = new List<string>();
            List<String> unInformedAlfaVars = new List<string>();
            // Server variables are substituted into the text before deserializing. Names that
            // could not be resolved come back in unInformedAlfaVars and are joined with ", ", so a
            // list of A and B appears in the warning as "A, B".
            sXmlDef = ms.ApplyServerVarsToXml(sXmlDef, informedAlfaEnvVars, informedAlfaSessionVars, unInformedAlfaVars, false);
            if (unInformedAlfaVars.Count > 0)
            {
                string sVariables = "";
                for (int i = 0; i < unInformedAlfaVars.Count; i++)
                {
                    if (i > 0)
                    {
                        sVariables = sVariables + ", ";
                    }
                    sVariables = sVariables + unInformedAlfaVars[i];
                }
                sVariables = String.Format(Tr.Translate("There are unresolved server variables ({0}) in the XML object {1}. Please inform your solution designer."), sVariables, AlfaTranslationServicesConfig.XML_OBJECT);
                LogHelper.WriteWarning(LogSubjects.General, sVariables);
            }

            try
            {
                // Deserializes the substituted text rather than the original definition; a failure
                // is logged as a syntax warning and Init carries on.
                XmlSerializableUtils.ReadXml(this, XML_OBJECT, sXmlDef);
            }
            catch (Exception)
            {
                LogHelper.WriteWarning(LogSubjects.General, String.Format(Tr.Translate("The syntax in the XML object '{0}' is not correct."), alfaAlfaTranslationServicesConfigObject.Name));
            }
            // The proxy is assigned after parsing because the Proxy element may come before or
            // after the services. Copying it here gives every service the same proxy, or null when
            // none was read.
            if (Services != null)
            {
                for (int i = 0; i < Services.Count; i++)
                {
                    Services[i].Proxy = this.proxy;
                }
            }

        }

        /// <summary>
        /// Walks every node after the current one until Read returns false, because the EndElement
        /// case only leaves the switch. Each Proxy or TranslationServiceInfo element is handed to
        /// that type's own ReadXml with the reader on its start tag. An empty root element yields
        /// no services.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {

                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "Proxy")
                            {
                                AlfaHttpProxy sectionResult = new AlfaHttpProxy();
                                sectionResult.ReadXml(reader);
                                proxy = sectionResult;
                            }
                            else if (reader.Name == "TranslationServiceInfo")
                            {
                                AlfaTranslationServiceInfo sectionResult = new AlfaTranslationServiceInfo();
                                sectionResult.ReadXml(reader);
                                // Defaults are filled only for services that are active but not
                                // yet defined, and only into empty settings, so configured URLs,
                                // regions and language lists are kept.
                                if (sectionResult.IsActive && !sectionResult.ServiceDefined)
                                {
                                    if (sectionResult.Type == AutoTranslator.DeepL)
                                    {
                                        if (string.IsNullOrEmpty(sectionResult.TranslateURL))
                                        {
                                            sectionResult.TranslateURL = "https://api.deepl.com/v1/translate";
                                        }
                                        if (string.IsNullOrEmpty(sectionResult.SupportedLanguages))
                                        {
                                            sectionResult.SupportedLanguages = "en,de,fr,es,it,nl,pl,pt,ru";
                                        }
                                    }
                                    else if (sectionResult.Type == AutoTranslator.AWS)
                                    {
                                        if (string.IsNullOrEmpty(sectionResult.Region))
                                        {
                                            sectionResult.Region = "eu-west-1";
                                        }
                                        if (string.IsNullOrEmpty(sectionResult.SupportedLanguages))
                                        {

                                            sectionResult.SupportedLanguages = "af,sq,am,ar,az,bn,bs,bg,zh,zh-TW,hr,cs,da,fa-AF,nl,en,et,fi,fr,fr-CA,ka,de,el,ha,he,hi,hu,id,it,ja,ko,lv,ms,no,fa,ps,pl,pt,ro,ru,sr,sk,sl,so,es,sw,sv,tl,ta,th,tr,uk,ur,vi";
                                        }
                                    }
                                    else if (sectionResult.Type == AutoTranslator.Google)
                                    {
                                        if (string.IsNullOrEmpty(sectionResult.TranslateURL))
                                        {
                                            // Free picks the second default endpoint; otherwise
                                            // the versioned v2 API endpoint is used.
                                            if (!sectionResult.Free)
                                            {
                                                sectionResult.TranslateURL = "https://translation.googleapis.com/language/translate/v2";
                                            }
                                            else
                                            {
                                                sectionResult.TranslateURL = "https://translate.googleapis.com/translate_a/single?client=gtx";
                                            }
                                        }
                                    }
                                    else if (sectionResult.Type == AutoTranslator.GoogleAdvanced)
                                    {
                                        if (string.IsNullOrEmpty(sectionResult.TranslateURL))
                                        {
                                            // The default URL contains the placeholders {0} and
                                            // {1} in its projects and locations path segments.
                                            sectionResult.TranslateURL = "https://translation.googleapis.com/v3/projects/{0}/locations/{1}:translateText";
                                        }
                                    }
                                    else if (sectionResult.Type == AutoTranslator.Azure)
                                    {
                                        if (string.IsNullOrEmpty(sectionResult.TranslateURL))
                                        {
                                            sectionResult.TranslateURL = "http://api.microsofttranslator.com/v2/Http.svc/Translate";
                                        }
                                        if (string.IsNullOrEmpty(sectionResult.TokenURL))
                                        {
                                            sectionResult.TokenURL = "https://api.cognitive.microsoft.com/sts/v1.0/issueToken";
                                        }
                                    }
                                    else if (sectionResult.Type == AutoTranslator.AzureCognitive)
                                    {
                                        if (string.IsNullOrEmpty(sectionResult.TranslateURL))
                                        {
                                            sectionResult.TranslateURL = "https://api.cognitive.microsofttranslator.com/translate?api-version=3.0";
                                        }
                                        if (string.IsNullOrEmpty(sectionResult.TokenURL))
                                        {
                                            sectionResult.TokenURL = "https://api.cognitive.microsoft.com/sts/v1.0/issueToken";
                                        }
                                    }
                                    else if (sectionResult.Type == AutoTranslator.Test)
                                    {
                                        // Test services always get an empty URL, even if one was
                                        // configured.
                                        sectionResult.TranslateURL = "";
                                    }
                                }
                                // Every parsed service is added whatever its state; selection
                                // happens later through IsActive and ServiceDefined.
                                Services.Add(sectionResult);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the proxy, when present, before the services, which follow in list order inside
        /// one root element.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlElementTag);
            if (proxy != null)
            {
                proxy.WriteXml(xmlWriter);
            }
            for (int i = 0; i < Services.Count; i++)
            {
                Services[i].WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// True when any service is active, whether or not it is defined.
        /// </summary>
        public bool IsActive
        {
            get
            {
                bool result = false;
                for (int i = 0; i < this.Services.Count; i++)
                {
                    if (Services[i].IsActive)
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// True when any service is defined, whether or not it is active.
        /// </summary>
        public bool ServicesDefined()
        {
            bool result = false;
            for (int i = 0; i < this.Services.Count; i++)
            {
                if (Services[i].ServiceDefined)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the first service in list order that is both defined and active, or null. With
        /// bAWS_allowed false, AWS services are skipped: for a list of AWS then DeepL where both
        /// qualify, true returns the AWS entry and false returns DeepL.
        /// </summary>
        public AlfaTranslationServiceInfo DefaultAutoTranslator(Boolean bAWS_allowed = true)
        {
            AlfaTranslationServiceInfo result = null;
            for (int i = 0; i < this.Services.Count; i++)
            {
                if (Services[i].ServiceDefined && Services[i].IsActive)
                {
                    if (bAWS_allowed || Services[i].Type != AutoTranslator.AWS)
                    {
                        result = Services[i];
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Applies the same first-match rule restricted to one translator type, returning null when
        /// no defined, active service of that type exists.
        /// </summary>
        public AlfaTranslationServiceInfo DefaultAutoTranslator(AutoTranslator type)
        {
            AlfaTranslationServiceInfo result = null;
            for (int i = 0; i < this.Services.Count; i++)
            {
                if (Services[i].ServiceDefined && Services[i].IsActive && Services[i].Type == type)
                {
                    result = Services[i];
                    break;
                }
            }
            return result;
        }
    }

    public class GoogleCloudTokenProvider
    {
        /// <summary>
        /// The account identifier goes into the iss claim; the certificate path and its password
        /// load the signing key.
        /// </summary>
        private readonly string _accountId;
        private readonly string _certFilePath;
        private readonly string _certSecret;
        private readonly AlfaHttpProxy _proxy;

        public GoogleCloudTokenProvider(string accountId, string certFilePath, string certSecret, AlfaHttpProxy proxy)
        {
            this._accountId = accountId;
            this._certFilePath = certFilePath;
            this._certSecret = certSecret;
            this._proxy = proxy;
        }

        /// <summary>
        /// Builds a compact JWT: header and claims are Base64url-encoded and joined by a dot, that
        /// string is signed, and the encoded signature is appended after a second dot. The
        /// signature covers exactly header64.claims64, so any change to those parts must happen
        /// before signing.
        /// </summary>
        public string GetToken()
        {
            string header = GetJWTHeader();
            string claims = GetJWTClaims();
            var header64 = Base64UrlEncode(header);
            var claims64 = Base64UrlEncode(claims);
            var jwt = header64 + "." + claims64;
            byte[] sigBytes = GetSignture(jwt);
            var sig64 = Base64UrlEncode(sigBytes);
            var token = header64 + "." + claims64 + "." + sig64;
            return token;
        }

        private string GetJWTHeader()
        {
            // RS256 matches the SHA-256 PKCS#1 v1.5 signature that SignWithRSACert produces.
            const string header = @"{""alg"":""RS256"",""typ"":""JWT""}";
            return header;
        }

        private string GetJWTClaims()
        {
            const string scope = "https://www.googleapis.com/auth/cloud-platform";
            const string aud = "https://www.googleapis.com/oauth2/v4/token";
            // exp is one hour after iat, both in Unix seconds; each reads the clock separately.
            double exp = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
            double iat = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The numbers 99999 and 12345 are markers that the Replace calls below swap for iat
            // and exp, and {account_id} is replaced with the account identifier. Because this is
            // plain text replacement, the identifier is inserted without JSON escaping.
            const string claimTemplate = @"{
""iss"": ""{account_id}"",
""scope"": """ + scope + @""",
""aud"": """ + aud + @""",
""iat"": 99999,
""exp"": 12345
}";
            string claim = claimTemplate.Replace("{account_id}", _accountId)
                .Replace("99999", iat.ToString())
                .Replace("12345", exp.ToString());
            return claim;
        }

        private string Base64UrlEncode(string input)
        {
            // ASCII encoding turns any non-ASCII character in the header or claims into a question
            // mark before Base64 encoding.
            return Base64UrlEncode(System.Text.Encoding.ASCII.GetBytes(input));
        }

        private string Base64UrlEncode(byte[] input)
        {
            char[] trimChars = { '=' };
            // Produces Base64url as JWT uses it: trailing '=' padding is removed, '+' becomes '-'
            // and '/' becomes '_'. Three input bytes encode to four characters; two bytes give
            // "XXX=", which becomes three characters after trimming.
            return Convert.ToBase64String(input).TrimEnd(trimChars).Replace('+', '-').Replace('/', '_');
        }

        private byte[] GetSignture(string input)
        {
            var signture = SignWithRSACert(input);
            return signture;
        }
        /// <summary>
        /// Loads the certificate with its private key, then signs the UTF-8 bytes of data with
        /// SHA-256 and PKCS#1 v1.5 padding. A CryptoAPI key is exported and imported into a new
        /// provider before signing, and a CNG key signs directly. Any other key, including a
        /// certificate with no RSA private key, throws.
        /// </summary>
        private byte[] SignWithRSACert(string data)
        {
            byte[] bytes;
            // Exportable is required for the ExportParameters(true) call in the CryptoAPI branch;
            // MachineKeySet places the key in the machine key set.
            using (var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(_certFilePath, _certSecret,
                 System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.MachineKeySet | System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable))
            {

                using (var rsaKey = cert.GetRSAPrivateKey())
                {
                    if (rsaKey is System.Security.Cryptography.RSACryptoServiceProvider privateKey)
                    {
                        using (var key = new System.Security.Cryptography.RSACryptoServiceProvider(2048))
                        {
                            var parameters = privateKey.ExportParameters(true);
                            key.ImportParameters(parameters);
                            bytes = key.SignData(System.Text.Encoding.UTF8.GetBytes(data), "SHA256");
                        }
                    }
                    else if (rsaKey is System.Security.Cryptography.RSACng cng)
                    {
                        bytes = cng.SignData(System.Text.Encoding.UTF8.GetBytes(data),
                                       System.Security.Cryptography.HashAlgorithmName.SHA256,
                                       System.Security.Cryptography.RSASignaturePadding.Pkcs1);
                    }
                    else
                    {
                        throw new Exception(Tr.Translate(AlfaInfo.NotImplemented.GetDescription()));
                    }
                }
            }
            return bytes;
        }
        /// <summary>
        /// Exchanges a freshly signed JWT for an access token using the OAuth 2.0 JWT bearer grant,
        /// sending it as form data through the configured proxy with the given timeout. Each call
        /// builds a new JWT, so every request carries current iat and exp values; request or JSON
        /// errors reach the caller.
        /// </summary>
        public GoogleAccessToken GetNewAccessToken(int timeout)
        {
            string token = GetToken();
            const string request_uri = "https://www.googleapis.com/oauth2/v4/token";
            RestClientMethodInfo accessTokenRequest = new RestClientMethodInfo();
            accessTokenRequest.Accept = "application/json";
            accessTokenRequest.ContentType = "application/x-www-form-urlencoded";
            accessTokenRequest.MethodType = RestMethodTypes.POST;
            accessTokenRequest.Service = "https://www.googleapis.com";
            accessTokenRequest.Url = request_uri;
            accessTokenRequest.FormData = new Dictionary<string, string>()
{
{ "grant_type", "urn:ietf:params:oauth:grant-type:jwt-bearer" },
{ "assertion", token }
};
            try
            {
                String response = AlfaTranslationServicesHttpClient.MakeRequest(_proxy, accessTokenRequest, String.Empty, timeout, "", true);
                GoogleAccessToken result = JsonConvert.DeserializeObject<GoogleAccessToken>(response);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
    /// <summary>
    /// Maps the token endpoint's JSON reply; ExpiresIn holds the token lifetime in seconds as
    /// returned by the server.
    /// </summary>
    public class GoogleAccessToken
    {
        [JsonProperty("access_token")]
        public string Token
        {
            get;set;
        }
        [JsonProperty("token_type")]
        public string TokenType
        {
            get;set;
        }
        [JsonProperty("expires_in")]
        public int ExpiresIn
        {
            get;set;
        }
    }
}
