/*
 * Holds the settings for one machine-translation provider (type, keys, URLs, region and limits)
 * together with its glossary and AutoML model configurations, and hands translation requests to
 * the matching provider class. ReadXml reads the provider attributes of a TranslationServiceInfo
 * element and then its GlossaryInfo and ModelInfo children. It adds each child to a config list
 * and, when the child is valid, registers it in the Glossaries or Models hashtable; WriteXml
 * writes the same attributes and children back. ServiceDefined reports whether the fields the
 * selected Type needs are set. Translate builds a new provider object from this instance on each
 * call, and the static GenerateAutoTranslateClassEvent decides whether a class qualifies for
 * automatic translation.
 */
using System;
using System.Xml;
using System.Text;

using System.Linq;

using System.Collections;
using System.Collections.Generic;

using QuanoLix;

namespace AlfaCore
{
    public class AlfaTranslationServiceInfo : IAlfaXmlSerializable
    {
        public const String XMLTAG = "TranslationServiceInfo";
        public const string DeepLTranslatorUrl = "https://api.deepl.com/v1/translate";
        public const string GoogleTranslatorAdvancedUrl = "https://translation.googleapis.com/v3/projects/{0}/locations/{1}:translateText";
        public const string GoogleTranslatorUrl = "https://translation.googleapis.com/language/translate/v2";
        public const string GoogleTranslatorFreeUrl = "https://translate.googleapis.com/translate_a/single?client=gtx";
        public const string AzureTranslateURL = "http://api.microsofttranslator.com/v2/Http.svc/Translate";
        public const string AzureCognitiveTranslateURL = "https://api.cognitive.microsofttranslator.com/translate?api-version=3.0";
        public const string AzureTokenURL = "https://api.cognitive.microsoft.com/sts/v1.0/issueToken";
        public const string DefaultRegion = "eu-west-1";
        public const string DefaultSupportedLanguagesAWS = "af,sq,am,ar,az,bn,bs,bg,zh,zh-TW,hr,cs,da,fa-AF,nl,en,et,fi,fr,fr-CA,ka,de,el,ha,he,hi,hu,id,it,ja,ko,lv,ms,no,fa,ps,pl,pt,ro,ru,sr,sk,sl,so,es,sw,sv,tl,ta,th,tr,uk,ur,vi";
        public const string DefaultSupportedLanguagesDeepL = "en,de,fr,es,it,nl,pl,pt,ru";
        /// <summary>
        /// Default value of maxTextLength, and the fallback whenever a non-positive or unparsable
        /// length is supplied.
        /// </summary>
        public const int MAX_TOTRANSLATE_TEXT_LENGTH = 5000;
        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }
        public const string EventGetTransForClass = "GetAutomatedTranslations_For_Class";
        public const string EventGetTransForInstance = "GetAutomatedTranslations_For_Instance";
        private String accessKey = "";
        private String secretKey = "";
        private String translateURL = "";
        private String tokenURL = "";
        private String name = "";
        /// <summary>
        /// Defaults to 20. ReadXml turns a non-positive value into 20, but the Timeout setter
        /// stores any value as given.
        /// </summary>
        private int timeout = 20;
        private String region = "";
        private string supportedLanguages = "";
        private string certFileName = "";
        private string projectId = "";
        private string accountId = "";
        private string certSecret = "";

        /// <summary>
        /// Maps "fromLCID_toLCID" or "fromLCID_*" keys to glossary ids. ReadXml fills it through
        /// AlfaGlossaryCategoryInfo.RefreshGlossariesHash, and only for glossaries that pass
        /// IsValid.
        /// </summary>
        private Hashtable glossaries = new Hashtable();
        private List<AlfaGlossaryCategoryInfo> glossaryConfigList = new List<AlfaGlossaryCategoryInfo>();

        /// <summary>
        /// Filled during ReadXml by passing each valid ModelInfo to RefreshModelsHash.
        /// </summary>
        private Hashtable models = new Hashtable();
        private List<AlfaAutoMLInfo> autoMLConfigList = new List<AlfaAutoMLInfo>();
        private string toEmail = "";
        private int maxTextLength = MAX_TOTRANSLATE_TEXT_LENGTH;
        /// <summary>
        /// Defaults to true, and ReadXml also falls back to true when the attribute is not a valid
        /// boolean.
        /// </summary>
        private bool translateContentExceedingHTMLLengthLimit = true;

        public bool TranslateContentExceedingHTMLLengthLimit
        {
            get { return translateContentExceedingHTMLLengthLimit; }
        }
        public string ToEmail
        {
            get { return toEmail; }
        }

        public Hashtable Glossaries
        {
            get { return glossaries; }
            set { glossaries = value; }
        }
        public List<AlfaGlossaryCategoryInfo> GlossaryConfigList
        {
            get { return glossaryConfigList; }
            set { glossaryConfigList = value; }
        }
        public List<AlfaAutoMLInfo> AutoMLConfigList
        {
            get { return autoMLConfigList; }
            set { autoMLConfigList = value; }
        }
        
        public Hashtable Models
        {
            get { return models; }
            set { models = value; }
        }
        private bool isActive = false;
        private bool free = false;
        /// <summary>
        /// Stays AWS when no Type attribute is read or when the conversion of its value throws.
        /// </summary>
        private AutoTranslator type = AutoTranslator.AWS;

        private AlfaHttpProxy proxy = null;

        public AlfaHttpProxy Proxy
        {
            get { return proxy; }
            set { proxy = value; }
        }
        public String CertFileName
        {
            get { return certFileName; }
            set { certFileName = value; }
        }
        public String CertSecret
        {
            get { return certSecret; }
            set { certSecret = value; }
        }
        public String ProjectId
        {
            get { return projectId; }
            set { projectId = value; }
        }
        public String AccountId
        {
            get { return accountId; }
            set { accountId = value; }
        }
        public string SupportedLanguages
        {
            get { return supportedLanguages; }
            set { supportedLanguages = value; }
        }
        public String Region
        {
            get { return region; }
            set { region = value; }
        }
        /// <summary>
        /// A non-positive value resets the length to MAX_TOTRANSLATE_TEXT_LENGTH. For example, 0
        /// gives 5000, while 3000 is stored as 3000.
        /// </summary>
        public int MaxTextLength
        {
            get { return maxTextLength; }
            set
            {
                if (value <= 0)
                {
                    maxTextLength = MAX_TOTRANSLATE_TEXT_LENGTH;
                }
                else
                {
                    maxTextLength = value;
                }
            }
        }
        public String Name
        {
            get { return name; }
            set { name = value; }
        }
        public int Timeout
        {
            get { return timeout; }
            set
            {
                timeout = value;
            }
        }
        public String TranslateURL
        {
            get { return translateURL; }
            set { translateURL = value; }
        }
        public String TokenURL
        {
            get { return tokenURL; }
            set { tokenURL = value; }
        }
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        public AutoTranslator Type
        {
            get { return type; }
            set { type = value; }
        }

        public bool Free
        {
            get { return free; }
            set { free = value; }
        }

        public String AccessKey
        {
            get
            {
                return accessKey;
            }
            set
            {
                accessKey = value;
            }
        }

        public String SecretKey
        {
            get
            {
                return secretKey;
            }
            set
            {
                secretKey = value;
            }
        }

        /// <summary>
        /// Returns true only when at least one culture is both non-default and marked IsInstTrans,
        /// the class exists and has both auto-translation flags set, and automated translations are
        /// enabled globally. The class is looked up by name only when no instance is passed in. Any
        /// exception, including one from a null model, is logged and gives false.
        /// </summary>
        public static bool GenerateAutoTranslateClassEvent(AlfaModelSource ms, string className, AlfaClass aClass = null)
        {
            bool result = false;
            try
            {
                if (aClass == null)
                {
                    aClass = ms.FindClassByName(className);
                }
                int count = 0;
                foreach (AlfaMMCulture aCulture in ms.MultiCultureManager.MMCultures)
                {
                    if (aCulture.IsDefault == false && aCulture.IsInstTrans == true) //NO DEFAULT, TE BASAS EN LOS InstTrans pq si un minuto este tiene valores para traduciones vía Triggers también deberían mandarse
                    {
                        count = count + 1;
                    }
                }
                if (count > 0 && aClass != null && aClass.IsInstanceAutoTranslatable && aClass.HasAutoTranslatableProperties && AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, null, false);
            }
            return result;
        }
        public AlfaTranslationServiceInfo(){ }

        /// <summary>
        /// Creates a new provider object on every call and passes this instance to it as its
        /// configuration. The result is "" when the AWS language check fails or when Type has no
        /// branch here, for example the Test type. An unknown LCID makes GetCultureInfo throw, and
        /// this method does not catch it.
        /// </summary>
        public string Translate(string original, int fromCulture, int toCulture, string textType = "plain")
        {
            String translated = "";
            if (type == AutoTranslator.AWS)
            {
                // The AWS check is a substring test on the raw list. English to German (1033 to
                // 1031) passes with "en,de". A list that contains only "fr-CA" still passes for
                // French, because "fr" occurs inside it.
                if (supportedLanguages.Contains(System.Globalization.CultureInfo.GetCultureInfo(fromCulture).TwoLetterISOLanguageName) &&
                     supportedLanguages.Contains(System.Globalization.CultureInfo.GetCultureInfo(toCulture).TwoLetterISOLanguageName))
                {
                    var service = new AWSTranslator(this);
                    translated = service.Translate(original, fromCulture, toCulture, this.proxy, textType);
                }
            }
            else if (type == AutoTranslator.Azure)
            {
                // The boolean passed to AzureTranslator is the only difference between the Azure
                // and AzureCognitive branches.
                var service = new AzureTranslator(this, false);//SERVICIO DE PAGO CON TOKEN
                translated = service.Translate(original, fromCulture, toCulture, textType);
            }
            else if (type == AutoTranslator.AzureCognitive)
            {
                var service = new AzureTranslator(this, true);//SERVICIO DE PAGO
                translated = service.Translate(original, fromCulture, toCulture, textType);
            }
            else if (type == AutoTranslator.Google)
            {
                // Passes the Free flag through, so a single Google type covers both the keyed and
                // the free endpoint.
                var service = new GoogleTranslator(this, free);
                translated = service.Translate(original, fromCulture, toCulture, this.proxy, textType);
            }
            else if (type == AutoTranslator.GoogleAdvanced)
            {
                var service = new GoogleTranslatorAdvanced(this);//SERVICIO DE PAGO
                translated = service.Translate(original, fromCulture, toCulture, this.proxy, textType);
            }
            else if (type == AutoTranslator.DeepL)
            {
                var service = new DeepLTranslator(this);
                translated = service.Translate(original, fromCulture, toCulture, this.proxy, textType);
            }
            return translated;
        }
        /// <summary>
        /// Each Type checks its own set of required fields, and any Type without a branch here is
        /// never defined. Google needs only AccessKey and TranslateURL; ReadXml can supply the key
        /// with a placeholder when Free is set. GoogleAdvanced needs no AccessKey at all, but
        /// requires Region, certificate file and secret, project, account and TranslateURL.
        /// </summary>
        public bool ServiceDefined
        {
            get
            {
                bool defined = false;
                if (this.Type == AutoTranslator.AWS)
                {
                    if (!String.IsNullOrEmpty(AccessKey) && !String.IsNullOrEmpty(SecretKey) && !String.IsNullOrEmpty(this.Region) && !String.IsNullOrEmpty(this.SupportedLanguages))
                    {
                        defined = true;
                    }
                }
                else if (this.Type == AutoTranslator.DeepL)
                {
                    if (!String.IsNullOrEmpty(AccessKey) && !String.IsNullOrEmpty(this.SupportedLanguages) && !String.IsNullOrEmpty(this.TranslateURL))
                    {
                        defined = true;
                    }
                }
                else if (this.Type == AutoTranslator.Azure)
                {
                    if (!String.IsNullOrEmpty(AccessKey) && !String.IsNullOrEmpty(this.TokenURL) && !String.IsNullOrEmpty(this.TranslateURL))
                    {
                        defined = true;
                    }
                }
                else if (this.Type == AutoTranslator.AzureCognitive)
                {
                    if (!String.IsNullOrEmpty(AccessKey) && !String.IsNullOrEmpty(this.TokenURL) && !String.IsNullOrEmpty(this.TranslateURL))
                    {
                        defined = true;
                    }
                }
                else if (this.Type == AutoTranslator.Google)
                {
                    if (!String.IsNullOrEmpty(AccessKey) && !String.IsNullOrEmpty(this.TranslateURL))
                    {
                        defined = true;
                    }
                }
                else if (this.Type == AutoTranslator.GoogleAdvanced)
                {
                    if (!String.IsNullOrEmpty(this.Region) && !String.IsNullOrEmpty(this.certFileName) && !String.IsNullOrEmpty(this.certSecret) && !String.IsNullOrEmpty(this.projectId) && !String.IsNullOrEmpty(this.accountId) && !String.IsNullOrEmpty(this.TranslateURL))
                    {
                        defined = true;
                    }
                }
                else if (this.Type == AutoTranslator.Test)
                {
                    // The Test type counts as defined only when AccessKey equals one fixed marker
                    // string.
                    if (this.AccessKey == "BRIRITOR_INTERNAL")
                    {
                        defined = true;
                    }
                }
                return defined;
            }
        }
        /// <summary>
        /// Name, keys, ids, region, languages and URLs are written only when non-empty. Free is
        /// written only when it is true. IsActive, TranslateContentExceedingHTMLLengthLimit and
        /// Type are always written. The ModelInfo children are written before the GlossaryInfo
        /// children, each nested inside this element.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            if (!String.IsNullOrEmpty(this.Name))
            {
                xmlWriter.WriteAttributeString("Name", Name);
            }
            if (this.Free)
            {
                xmlWriter.WriteAttributeString("Free", XmlConvert.ToString(this.Free));
            }
            if (!String.IsNullOrEmpty(this.AccessKey))
            {
                xmlWriter.WriteAttributeString("AccessKey", AccessKey);
            }
            if (!String.IsNullOrEmpty(this.accountId))
            {
                xmlWriter.WriteAttributeString("AccountId", accountId);
            }
            if (!String.IsNullOrEmpty(this.toEmail))
            {
                xmlWriter.WriteAttributeString("ToEmail", toEmail);
            }
            if (!String.IsNullOrEmpty(this.CertFileName))
            {
                xmlWriter.WriteAttributeString("CertificateFile", CertFileName);
            }
            if (!String.IsNullOrEmpty(this.CertSecret))
            {
                xmlWriter.WriteAttributeString("CertificateSecret", CertSecret);
            }
            xmlWriter.WriteAttributeString("IsActive", XmlConvert.ToString(this.IsActive));
            if (!String.IsNullOrEmpty(this.ProjectId))
            {
                xmlWriter.WriteAttributeString("ProjectId", ProjectId);
            }
            if (!String.IsNullOrEmpty(this.Region))
            {
                xmlWriter.WriteAttributeString("Region", Region);
            }
            if (!String.IsNullOrEmpty(this.SecretKey))
            {
                xmlWriter.WriteAttributeString("SecretKey", SecretKey);
            }
            if (!String.IsNullOrEmpty(this.SupportedLanguages))
            {
                xmlWriter.WriteAttributeString("SupportedLanguages", SupportedLanguages);
            }
            if (!String.IsNullOrEmpty(this.TranslateURL))
            {
                xmlWriter.WriteAttributeString("TranslateUrl", TranslateURL);
            }
            if (!String.IsNullOrEmpty(this.TokenURL))
            {
                xmlWriter.WriteAttributeString("TokenUrl", TokenURL);
            }
            // Because the test is greater than -1, a timeout of 0 is still written; ReadXml turns
            // it back into 20 when it is read.
            if (Timeout > -1)
            {
                xmlWriter.WriteAttributeString("Timeout", Timeout.ToString());
            }
            if (MaxTextLength > 0)
            {
                xmlWriter.WriteAttributeString("MaxTextLength", MaxTextLength.ToString());
            }
            xmlWriter.WriteAttributeString("TranslateContentExceedingHTMLLengthLimit", XmlConvert.ToString(this.translateContentExceedingHTMLLengthLimit));

            xmlWriter.WriteAttributeString("Type", Type.ToString());
            if (autoMLConfigList != null)
            {
                for (int i = 0; i < autoMLConfigList.Count; i++)
                {
                    AlfaAutoMLInfo autoMLInfo = autoMLConfigList[i];
                    autoMLInfo.WriteXml(xmlWriter);
                }
            }
            if (glossaryConfigList != null)
            {
                for (int j = 0; j < glossaryConfigList.Count; j++)
                {
                    AlfaGlossaryCategoryInfo glossInffo = glossaryConfigList[j];
                    glossInffo.WriteXml(xmlWriter);
                }
            }
            xmlWriter.WriteEndElement();
        }
        /// <summary>
        /// Reads attributes first, then child elements. Attribute order matters for Free: the
        /// placeholder key is set only if secretKey is still empty when Free is read, and a later
        /// AccessKey attribute overwrites it. On a fresh instance reading WriteXml output,
        /// Free="true" comes before SecretKey. The placeholder is therefore set, and then replaced
        /// if an AccessKey attribute follows.
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            for (int i = 0; i < xmlReader.AttributeCount; i++)
            {
                xmlReader.MoveToAttribute(i);
                switch (xmlReader.Name)
                {
                    case "Name":
                        this.Name = xmlReader.Value;
                        break;

                    case "TranslateContentExceedingHTMLLengthLimit":
                        // An invalid value does not keep the previous setting; it is forced back
                        // to true.
                        try { translateContentExceedingHTMLLengthLimit = XmlConvert.ToBoolean(xmlReader.Value); }
                        catch (Exception)
                        {
                            this.translateContentExceedingHTMLLengthLimit = true;
                        }
                        break;

                    case "IsActive":
                        try
                        {
                            this.IsActive = XmlConvert.ToBoolean(xmlReader.Value);
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case "Timeout":
                        try
                        {
                            // An unparsable value leaves timeout unchanged, and a parsed value of
                            // zero or less becomes 20.
                            timeout = Int32.Parse(xmlReader.Value);
                            if (timeout <= 0)
                            {
                                timeout = 20;
                            }
                        }
                        catch
                        {
                        }
                        break;
                    case "MaxTextLength":
                        try
                        {
                            // Both a non-positive value and an unparsable one reset the length to
                            // MAX_TOTRANSLATE_TEXT_LENGTH. This assigns the field directly, so it
                            // repeats the check the setter would make.
                            maxTextLength = Int32.Parse(xmlReader.Value);
                            if (maxTextLength <= 0)
                            {
                                maxTextLength = MAX_TOTRANSLATE_TEXT_LENGTH;
                            }
                        }
                        catch
                        {
                            maxTextLength = MAX_TOTRANSLATE_TEXT_LENGTH;
                        }
                        break;
                    case "Free":
                        try
                        {
                            Free = XmlConvert.ToBoolean(xmlReader.Value);
                            if (free && String.IsNullOrEmpty(secretKey))
                            {
                                // Sets a placeholder key so that ServiceDefined can pass for the
                                // free Google endpoint without a real key.
                                AccessKey = "NOKEY";
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case "AccessKey":
                        this.AccessKey = xmlReader.Value;
                        break;
                    case "SecretKey":
                        this.SecretKey = xmlReader.Value;
                        break;
                    case "Region":
                        this.region = xmlReader.Value;
                        break;
                    case "CertificateFile":
                        this.certFileName = xmlReader.Value;
                        break;
                    case "CertificateSecret":
                        this.certSecret = xmlReader.Value;
                        break;
                    case "ProjectId":
                        this.projectId = xmlReader.Value;
                        break;
                    case "ToEmail":
                        this.toEmail = xmlReader.Value;
                        break;
                    case "AccountId":
                        this.accountId = xmlReader.Value;
                        break;
                    case "SupportedLanguages":
                        this.supportedLanguages = xmlReader.Value;
                        break;
                    case "TranslateUrl":
                        this.translateURL = xmlReader.Value;
                        break;
                    case "TokenUrl":
                        this.tokenURL = xmlReader.Value;
                        break;
                    case "Type":
                        try
                        {
                            // If the conversion throws, the previously set Type, AWS by default,
                            // is kept.
                            this.Type = AutoTranslatorUtils.Convert(xmlReader.Value);
                        }
                        catch (Exception)
                        {
                        }
                        break;
                }
            }
            // Moves back from the last attribute so IsEmptyElement refers to this element. A
            // self-closing element has no children and no end tag, so returning here keeps the
            // loop from reading into the following siblings.
            xmlReader.MoveToElement();
            if (xmlReader.IsEmptyElement)
            {
                return;
            }
            // Reads the child nodes, handing each GlossaryInfo or ModelInfo element to its own
            // reader and ignoring any other node. The method returns at the first EndElement it
            // meets, normally this element's closing tag.
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.Name == AlfaGlossaryCategoryInfo.XMLTAG)
                        {
                            AlfaGlossaryCategoryInfo glossary = new AlfaGlossaryCategoryInfo();
                            glossary.ReadXml(xmlReader);
                            // An invalid glossary is still added to the list below, so WriteXml
                            // writes it back, but it is not registered in the Glossaries table.
                            if (glossary.IsValid())
                            {
                                glossary.RefreshGlossariesHash(this.glossaries);
                            }
                            // The list setter accepts null, so the list is recreated here before
                            // the child is added.
                            if (this.glossaryConfigList == null)
                            {
                                this.glossaryConfigList = new List<AlfaGlossaryCategoryInfo>();
                            }
                            this.glossaryConfigList.Add(glossary);
                        }
                        if (xmlReader.Name == "ModelInfo")
                        {
                            AlfaAutoMLInfo theModel = new AlfaAutoMLInfo();
                            theModel.ReadXml(xmlReader);
                            // Like glossaries, a model that fails IsValid is kept in the list but
                            // is not added to the Models table.
                            if (theModel.IsValid())
                            {
                                theModel.RefreshModelsHash(this.models);
                            }
                            if (this.autoMLConfigList == null)
                            {
                                this.autoMLConfigList = new List<AlfaAutoMLInfo>();
                            }
                            this.autoMLConfigList.Add(theModel);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }

        }
    }

}
