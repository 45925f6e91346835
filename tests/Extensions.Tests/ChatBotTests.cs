/*
 * Tests the chat bot extension loaded into an ExtensionHost. A host with a schema-checked chat bot
 * configuration gives a ChatBotEngine from the chat client's handler lookup, and a configuration
 * with an unknown attribute fails validation. A navigation response carries its command and view
 * name. The speech model and endpoint request bodies keep quotes, a backslash and a newline
 * unchanged. CreateHost is the shared setup: it defines the extension and registers the
 * configuration object with its schema.
 */
using System.Globalization;
using System.Threading;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;
using Briritor.Extensions.Core.ChatBot.Speech.Azure.Endpoint;
using Briritor.Extensions.Core.ChatBot.Speech.Azure.Model;
using Newtonsoft.Json.Linq;
using PrideRen.ChatBot;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 021: the chat client's lookup (AlfaInDev, SolutionManagerHandler/ChatBotManager) creates the
    /// extension's chat bot, and the chat bot's configuration is checked against its XSD.
    /// </summary>
    public class ChatBotTests
    {
        /// <summary>
        /// On ChatBotInfo the schema allows only IsActive, typed xs:boolean, and four untyped
        /// attributes, so any other attribute breaks validation.
        /// </summary>
        private const string Xsd =
            "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"AlfaChatBotConfig\"><xs:complexType><xs:sequence>"
            + "<xs:element name=\"ChatBotInfo\"><xs:complexType><xs:attribute name=\"IsActive\" type=\"xs:boolean\"/><xs:attribute name=\"ProjectId\"/>"
            + "<xs:attribute name=\"AccountId\"/><xs:attribute name=\"CertificateFile\"/><xs:attribute name=\"CertificateSecret\"/></xs:complexType></xs:element>"
            + "</xs:sequence></xs:complexType></xs:element></xs:schema>";

        private static ExtensionHost CreateHost(string chatBotInfo)
        {
            var host = new ExtensionHost();
            host.DefineExtension(AlfaExtensions.AlfaInDev, typeof(ChatBotEngine).Assembly);
            // Every host gets the same root element and schema, so two test configurations differ
            // only in the ChatBotInfo element passed in.
            host.AddXmlObject("AlfaChatBotConfig", "<AlfaChatBotConfig>" + chatBotInfo + "</AlfaChatBotConfig>", Xsd);
            return host;
        }

        [Fact]
        public void TheChatClientsLookupGivesTheChatBotAndItsConfigurationIsCheckedAgainstItsXsd()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The thread culture is fixed to en-US for the test and the saved culture is put back
            // in finally, so the run does not depend on the machine's setting.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                ExtensionHost host = CreateHost("<ChatBotInfo IsActive=\"true\" ProjectId=\"p1\" AccountId=\"a1\" CertificateFile=\"\" CertificateSecret=\"\"/>");
                IChatBot bot = host.Extensions.CreateCodeHandler<IChatBot>(AlfaExtensions.AlfaInDev, "SolutionManagerHandler", "ChatBotManager");

                Assert.IsType<ChatBotEngine>(bot);
                // Validate passes here by not throwing; the empty certificate attributes are
                // accepted because the schema gives them no type.
                new AlfaChatBotConfig(host.MS).Validate();

                // an attribute the XSD does not know fails the validation
                ExtensionHost badHost = CreateHost("<ChatBotInfo IsActive=\"true\" ProjectId=\"p1\" AccountId=\"a1\" Unknown=\"x\"/>");
                Assert.Throws<AlfaException>(() => new AlfaChatBotConfig(badHost.MS).Validate());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ResponseToNavigateToABusinessFunctionCarriesItsCommand()
        {
            var response = new ChatResponse(ChatItemBase.Owner.Bot);
            response.SetupNavigateBusinessFunction("Portfolio");

            Assert.Equal(ChatItemBase.Commands.NavigateBusinessFunction, response.Command);
            Assert.Equal("Portfolio", response.ViewName);
        }

        [Fact]
        public void SpeechModelAndEndpointBodiesCarryANameWithQuotesAndABackslashAsItIs()
        {
            // The name holds double quotes and a backslash and the description a newline, so the
            // checks below hold only if each body escapes these as JSON.
            const string name = "Sales \"EU\" C:\\voice";
            var model = new AzureSpeechModel { Name = name, Description = "line one\nline two", Locale = "en-US" };
            var endpoint = new AzureSpeechEndpoint { Name = name, Description = model.Description, Locale = "en-US" };

            // JObject.Parse throws on malformed JSON, so a body that is not escaped fails here
            // before any assertion; the content is read synchronously through Result.
            JObject modelBody = JObject.Parse(new CreateModelRequest("speech.local", "key", "base1", "ds1", model).Content.ReadAsStringAsync().Result);
            JObject endpointBody = JObject.Parse(new CreateEndpointRequest("speech.local", "key", "m1", endpoint).Content.ReadAsStringAsync().Result);

            foreach (JObject body in new[] { modelBody, endpointBody })
            {
                Assert.Equal(name, (string)body["name"]);
                Assert.Equal("line one\nline two", (string)body["description"]);
                Assert.Equal("en-US", (string)body["locale"]);
            }
            // Only the endpoint body links to a model: the m1 id given to CreateEndpointRequest is
            // the first entry of its models array.
            Assert.Equal("m1", (string)endpointBody["models"][0]["id"]);
        }
    }
}
