using AlfaCore.Rest.v2;
using Newtonsoft.Json.Linq;
using QuanoLix;
using System;
using System.Xml;

namespace AlfaCore
{
    /// <summary>
    /// One feedback-bot service of AlfaFeedbackBotConfig, read from a FeedbackBotInfo element: its
    /// colours, the event template, the user properties to save, and the home, thanks, contact and
    /// specific-feedback pages read from the child elements of the same names.
    /// </summary>
    public class AlfaFeedbackBotIntegrationInfo : IAlfaXmlSerializable
    {
        public const string XMLTAG = "FeedbackBotInfo";

        /// <summary>
        /// Event template registered when a feedback is mailed and the service names none. The name
        /// is inferred from the built-in template names of the pages ("FeedbackBot_ContactForm",
        /// "FeedbackBot_SpecificFeedback").
        /// </summary>
        public const string DefaultEventTemplate = "FeedbackBot_Feedback";

        private string eventTemplate = DefaultEventTemplate;

        public string XmlElementTag { get { return XMLTAG; } }

        /// <summary>
        /// Proxy shared by all services; AlfaFeedbackBotConfig.Init sets it after reading.
        /// </summary>
        public AlfaHttpProxy Proxy { get; set; }

        /// <summary>
        /// From the Active attribute; a service without it is active.
        /// </summary>
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// From the SendFeedbackToBriritorRestAPI attribute; off unless set.
        /// </summary>
        public bool SendFeedbackToBriritorRestAPI { get; set; }

        /// <summary>
        /// Address and sign-in text of the REST service, used by SendFeedback when the caller passes
        /// none (attributes RestApiService and RestApiAuthorization).
        /// </summary>
        public string RestApiService { get; set; } = "";
        public string RestApiAuthorization { get; set; } = "";

        public string Forecolor { get; set; } = "";
        public string Backcolor { get; set; } = "";
        public string MouseoverForecolor { get; set; } = "";
        public string MouseoverBackcolor { get; set; } = "";

        /// <summary>
        /// Comma-separated property names of the user and of the user profile written into the
        /// feedback context.
        /// </summary>
        public string UserPropertiesToSave { get; set; } = "";
        public string UserProfilePropertiesToSave { get; set; } = "";

        /// <summary>
        /// An empty EventTemplate attribute falls back to DefaultEventTemplate.
        /// </summary>
        public string EventTemplate
        {
            get { return string.IsNullOrEmpty(eventTemplate) ? DefaultEventTemplate : eventTemplate; }
            set { eventTemplate = value; }
        }

        public AlfaFeedbackHomePage FeedbackHomePage { get; set; } = new AlfaFeedbackHomePage();
        public AlfaThanksPage ThanksPage { get; set; } = new AlfaThanksPage();
        public AlfaContactUsPage ContactUsPage { get; set; } = new AlfaContactUsPage();
        public AlfaSpecificFeedbackPage SpecificFeedbackPage { get; set; } = new AlfaSpecificFeedbackPage();

        public AlfaFeedbackBotIntegrationInfo()
        {
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
        }

        /// <summary>
        /// Reads the attributes of the FeedbackBotInfo element, then its page elements, up to its end
        /// element. Unparsable booleans keep the default, like the page classes do.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "Active":
                    case "IsActive":
                        try { IsActive = XmlConvert.ToBoolean(reader.Value); } catch (Exception) { }
                        break;
                    case "SendFeedbackToBriritorRestAPI":
                        try { SendFeedbackToBriritorRestAPI = XmlConvert.ToBoolean(reader.Value); } catch (Exception) { }
                        break;
                    case "RestApiService":
                        RestApiService = reader.Value;
                        break;
                    case "RestApiAuthorization":
                        RestApiAuthorization = reader.Value;
                        break;
                    case "Forecolor":
                        Forecolor = reader.Value;
                        break;
                    case "Backcolor":
                        Backcolor = reader.Value;
                        break;
                    case "MouseoverForecolor":
                        MouseoverForecolor = reader.Value;
                        break;
                    case "MouseoverBackcolor":
                        MouseoverBackcolor = reader.Value;
                        break;
                    case "EventTemplate":
                        EventTemplate = reader.Value;
                        break;
                    case "UserPropertiesToSave":
                        UserPropertiesToSave = reader.Value;
                        break;
                    case "UserProfilePropertiesToSave":
                        UserProfilePropertiesToSave = reader.Value;
                        break;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG)
                    return;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                switch (reader.Name)
                {
                    case AlfaFeedbackHomePage.XMLTAG:
                        FeedbackHomePage.ReadXml(reader);
                        break;
                    case AlfaThanksPage.XMLTAG:
                        ThanksPage.ReadXml(reader);
                        break;
                    case AlfaContactUsPage.XMLTAG:
                        ContactUsPage.ReadXml(reader);
                        break;
                    case AlfaSpecificFeedbackPage.XMLTAG:
                        SpecificFeedbackPage.ReadXml(reader);
                        break;
                }
            }
        }

        /// <summary>
        /// Sends the feedback instances to the REST service: signs in at aService + aTokenPath with
        /// anAuthorization (form body, as RestClient.GetToken does), then posts the references as
        /// JSON to aService + "/api/feedback" with the token. Inferred from the parameter names and
        /// the "/api/token" sign-in of the REST clients; throws when no service is known.
        /// </summary>
        public string SendFeedback(AlfaModelSource ms, string aUserName, AlfaRefArray aRefs, string aService, string anAuthorization, string aTokenPath)
        {
            string service = string.IsNullOrEmpty(aService) ? RestApiService : aService;
            string authorization = string.IsNullOrEmpty(anAuthorization) ? RestApiAuthorization : anAuthorization;
            if (string.IsNullOrEmpty(service))
                throw new AlfaSolutionException(Tr.Translate("No REST service is defined for sending feedback."));
            service = service.TrimEnd('/');

            RestClientMethodInfo_GetToken signIn = new RestClientMethodInfo_GetToken(service, RestMethodTypes.POST, service + (aTokenPath ?? ""));
            AlfaHttpClient tokenClient = new AlfaHttpClient(Proxy, "");
            string answer = tokenClient.MakeRequest(signIn.Url, signIn, authorization ?? "", true, "", AlfaHttpClient.DEFAULT_USERAGENT, true);
            string tokenKey = null;
            string tokenType = null;
            if (!string.IsNullOrWhiteSpace(answer))
            {
                JObject json = JObject.Parse(answer);
                tokenKey = (string)json["access_token"];
                tokenType = (string)json["token_type"];
            }
            if (string.IsNullOrEmpty(tokenKey))
                throw new AlfaSolutionException(Tr.Translate("The REST service did not grant a token for sending feedback."));

            JArray refs = new JArray();
            if (aRefs != null)
            {
                foreach (AlfaReference aRef in aRefs)
                    refs.Add(aRef.ToString());
            }
            JObject body = new JObject();
            body["User"] = aUserName ?? "";
            body["Feedbacks"] = refs;

            RestClientMethodInfo post = new RestClientMethodInfo
            {
                Service = service,
                Url = service + "/api/feedback",
                MethodType = RestMethodTypes.POST,
                Authorization = new RestClientToken(service, tokenType, tokenKey).Authorization
            };
            AlfaHttpClient client = new AlfaHttpClient(Proxy, "");
            return client.MakeRequest(post.Url, post, body.ToString(), true, "", AlfaHttpClient.DEFAULT_USERAGENT, true);
        }
    }
}
