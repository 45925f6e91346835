/*
 * Builds the POST request that sends one text query to a Dialogflow v2 session's detectIntent
 * endpoint. The project and session ids are formatted into the URI, and the JSON body is built in
 * the constructor.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.DetectIntent
{
    public class DetectIntentRequest : DialogflowRequest
    {
        private const string _uriTemplate =
            "https://dialogflow.googleapis.com/v2/projects/{0}/agent/sessions/{1}:detectIntent";

        public string Text { get; set; }

        public string LanguageCode { get; set; }

        public override HttpMethod Method => HttpMethod.Post;

        public override string Uri { get; set; }

        public DetectIntentRequest(string projectId, string sessionId, string text, string lang)
        {
            Uri = string.Format(_uriTemplate, projectId, sessionId);

            Text = text;

            LanguageCode = lang; 

            // The body is built once here from the values just set, so changing Text or
            // LanguageCode afterwards does not update it.
            Content = new StringContent(GetJson(), Encoding.UTF8, "application/json");
        }

        private string GetJson()
        {
            StringBuilder requestBody = new StringBuilder();
            requestBody.Append(@"{""queryInput"":{""text"":{""text"":""");
            requestBody.Append(EscapeJson(Text));
            requestBody.Append(@""",""languageCode"":""");
            requestBody.Append(LanguageCode);
            requestBody.Append(@"""}}}");

            return requestBody.ToString();
        }

        private static string EscapeJson(string value)
        {
            // JsonConvert.ToString returns the text escaped and wrapped in quotes, so say "hi"
            // comes back as "say \"hi\"". Substring then strips the two outer quotes before the
            // text goes between the template's own quotes.
            string quoted = JsonConvert.ToString(value);

            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}
