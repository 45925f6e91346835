using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Briritor.Extensions.Core.ChatBot.Common.Interfaces;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.Auth;
using Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.DetectIntent;
using Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.EntityType;
using Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.Error;
using Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.GetOperation;
using Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.ListIntents;
using AlfaCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow
{
    /// <summary>
    /// Client of the Dialogflow v2 REST API for the agent of the configured project: signs in with
    /// the service account's certificate (an OAuth2 JWT bearer grant), sends the requests of this
    /// folder through the configured proxy and reads the replies with their unmarshallers. Calls
    /// are synchronous; a call the service refuses throws with the service's error text. Agent
    /// restore and training are long-running operations that are polled until they are done.
    /// </summary>
    public class DialogflowClient : NlpClient
    {
        private const string TokenUri = "https://www.googleapis.com/oauth2/v4/token";
        private const string AgentUriTemplate = "https://dialogflow.googleapis.com/v2/projects/{0}/agent";
        private const string LanguageCode = "en";
        private static readonly TimeSpan OperationPollInterval = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan OperationTimeout = TimeSpan.FromMinutes(10);

        private readonly AlfaModelSource _ms;
        private readonly HttpClient _httpClient;
        // One session per client: the agent keeps the conversation's contexts per session id.
        private readonly string _sessionId = Guid.NewGuid().ToString();
        private string _accessToken;
        private DateTime _accessTokenExpiry = DateTime.MinValue;

        public DialogflowClient(AlfaModelSource ms, AlfaChatBotConfig botConfig) : base(botConfig)
        {
            _ms = ms;
            _httpClient = CreateHttpClient(botConfig.ProxyInfo);
        }

        public override DetectIntentResponse DetectIntent(string query)
        {
            var request = new DetectIntentRequest(BotConfig.ProjectId, _sessionId, query, LanguageCode);
            return new DetectIntentUnmarshaller().Unmarshall(Send(request));
        }

        public List<NlpIntent> ListIntents()
        {
            string uri = string.Format(AgentUriTemplate, BotConfig.ProjectId) + "/intents";
            return new ListIntentsUnmarshaller(BotConfig.ProjectId).Unmarshall(Send(HttpMethod.Get, uri, (string)null));
        }

        public List<NlpEntityType> ListEntityTypes()
        {
            return new ListEntityTypesUnmarshaller(BotConfig.ProjectId).Unmarshall(Send(new ListEntityTypesRequest(BotConfig.ProjectId)));
        }

        /// <summary>
        /// Creates the entity type in the agent and returns the id the service gave it.
        /// </summary>
        public string CreateEntityType(NlpEntityType entityType)
        {
            return new CreateEntityTypeUnmarshaller(BotConfig.ProjectId).Unmarshall(Send(new CreateEntityTypeRequest(BotConfig.ProjectId, entityType)));
        }

        public void UpdateEntityType(NlpEntityType entityType)
        {
            Send(new UpdateEntityTypeRequest(BotConfig.ProjectId, entityType));
        }

        /// <summary>
        /// Replaces the intent's training phrases, parameters and responses; the intent is named by
        /// its Id.
        /// </summary>
        public void UpdateIntent(NlpIntent intent)
        {
            string uri = string.Format(AgentUriTemplate, BotConfig.ProjectId) + "/intents/" + intent.Id;
            Send(new HttpMethod("PATCH"), uri, GetIntentJson(intent).ToString(Formatting.None));
        }

        /// <summary>
        /// Replaces all the given intents in one batch (each named by its DialogflowName) and waits
        /// for the batch to finish.
        /// </summary>
        public void UpdateIntents(List<NlpIntent> intents)
        {
            var body = new JObject
            {
                ["languageCode"] = LanguageCode,
                ["intentBatchInline"] = new JObject { ["intents"] = new JArray(intents.Select(GetIntentJson)) }
            };
            string uri = string.Format(AgentUriTemplate, BotConfig.ProjectId) + "/intents:batchUpdate";
            WaitForOperation(Send(HttpMethod.Post, uri, body.ToString(Formatting.None)));
        }

        /// <summary>
        /// Replaces the whole agent (intents and entity types) by an agent archive that holds the
        /// configured intents without phrases, so that their remote ids can be read afterwards
        /// and the entity types can be created anew; waits for the restore to finish.
        /// </summary>
        public void RestoreAgent()
        {
            var body = new JObject { ["agentContent"] = Convert.ToBase64String(CreateAgentArchive()) };
            string uri = string.Format(AgentUriTemplate, BotConfig.ProjectId) + ":restore";
            WaitForOperation(Send(HttpMethod.Post, uri, body.ToString(Formatting.None)));
        }

        /// <summary>
        /// Trains the agent on its current intents and entity types and waits for the training to
        /// finish.
        /// </summary>
        public void Train()
        {
            string uri = string.Format(AgentUriTemplate, BotConfig.ProjectId) + ":train";
            WaitForOperation(Send(HttpMethod.Post, uri, "{}"));
        }

        private byte[] CreateAgentArchive()
        {
            var chatBotMgr = new AlfaChatBotManager(_ms.Context);
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    AddArchiveEntry(archive, "package.json", new JObject { ["version"] = "1.0.0" });
                    AddArchiveEntry(archive, "agent.json", new JObject
                    {
                        ["displayName"] = BotConfig.ProjectId,
                        ["language"] = LanguageCode,
                        ["supportedLanguages"] = new JArray()
                    });
                    foreach (ConfigIntent intent in chatBotMgr.Intents)
                    {
                        AddArchiveEntry(archive, "intents/" + intent.Name + ".json", new JObject
                        {
                            ["name"] = intent.Name,
                            ["auto"] = true,
                            ["contexts"] = new JArray(),
                            ["responses"] = new JArray(),
                            ["priority"] = 500000,
                            ["webhookUsed"] = false,
                            ["fallbackIntent"] = intent.IsFallback,
                            ["events"] = new JArray()
                        });
                    }
                }
                return stream.ToArray();
            }
        }

        private static void AddArchiveEntry(ZipArchive archive, string name, JObject content)
        {
            using (var writer = new StreamWriter(archive.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(content.ToString(Formatting.Indented));
            }
        }

        /// <summary>
        /// The intent as the v2 API takes it: the training phrases in their text and entity parts,
        /// the parameters the phrases name and the text responses.
        /// </summary>
        private static JObject GetIntentJson(NlpIntent intent)
        {
            var json = new JObject
            {
                ["displayName"] = intent.Name,
                ["isFallback"] = intent.IsFallback,
                ["trainingPhrases"] = new JArray(intent.Phrases.Select(phrase => new JObject
                {
                    ["type"] = "EXAMPLE",
                    ["parts"] = new JArray(phrase.Parts.Select(part =>
                    {
                        var partJson = new JObject { ["text"] = part.Text };
                        if (!string.IsNullOrEmpty(part.EntityType))
                        {
                            partJson["entityType"] = part.EntityType;
                            partJson["alias"] = part.EntityName;
                            partJson["userDefined"] = true;
                        }
                        return partJson;
                    }))
                })),
                ["parameters"] = new JArray(intent.Parameters.Select(parameter => new JObject
                {
                    ["displayName"] = parameter.DisplayName,
                    ["value"] = parameter.Value,
                    ["entityTypeDisplayName"] = parameter.EntityDisplayName,
                    ["mandatory"] = parameter.Mandatory,
                    ["isList"] = parameter.IsList
                })),
                ["messages"] = new JArray(new JObject
                {
                    ["text"] = new JObject { ["text"] = new JArray(intent.Responses) }
                })
            };
            if (!string.IsNullOrEmpty(intent.DialogflowName))
            {
                json["name"] = intent.DialogflowName;
            }
            return json;
        }

        /// <summary>
        /// Polls the long-running operation named in the reply until it is done; throws when it
        /// ends with an error or does not end in time.
        /// </summary>
        private void WaitForOperation(string operationReply)
        {
            var unmarshaller = new OperationUnmarshaller(BotConfig.ProjectId);
            Operation operation = unmarshaller.Unmarshall(operationReply);
            DateTime deadline = DateTime.UtcNow + OperationTimeout;
            while (operation.Done != true)
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException($"Dialogflow operation {operation.Id} did not finish in {OperationTimeout}.");
                Thread.Sleep(OperationPollInterval);
                operation = unmarshaller.Unmarshall(Send(new GetOperationRequest(BotConfig.ProjectId, operation.Id)));
            }
            if (!string.IsNullOrEmpty(operation.Error.Code) && operation.Error.Code != "0")
                throw new AlfaException($"Dialogflow operation {operation.Id} failed: {operation.Error.Code} {operation.Error.Message}");
        }

        private string Send(DialogflowRequest request)
        {
            return Send(request.Method, request.Uri, request.Content);
        }

        private string Send(HttpMethod method, string uri, string jsonBody)
        {
            return Send(method, uri, jsonBody == null ? null : new StringContent(jsonBody, Encoding.UTF8, "application/json"));
        }

        /// <summary>
        /// Sends one call with the access token and returns the reply's body; a refused call throws
        /// with the status and message of the service's error body.
        /// </summary>
        private string Send(HttpMethod method, string uri, HttpContent content)
        {
            using (var message = new HttpRequestMessage(method, uri) { Content = content })
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", GetAccessToken());
                using (HttpResponseMessage response = _httpClient.SendAsync(message).GetAwaiter().GetResult())
                {
                    string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        throw new NotFoundException(GetErrorMessage(method, uri, response.StatusCode, text));
                    if (!response.IsSuccessStatusCode)
                        throw new AlfaException(GetErrorMessage(method, uri, response.StatusCode, text));
                    return text;
                }
            }
        }

        private static string GetErrorMessage(HttpMethod method, string uri, HttpStatusCode status, string text)
        {
            string detail = text;
            try
            {
                // The service answers {"error": {"code", "message", "status"}}.
                JToken error = JObject.Parse(text)["error"];
                if (error != null)
                {
                    DialogflowError dialogflowError = new ErrorUnmarshaller().Unmarshall(error.ToString(Formatting.None));
                    detail = $"{dialogflowError.Status} {dialogflowError.Message}";
                }
            }
            catch (JsonException)
            {
            }
            return $"{method} {uri}: {(int)status} {detail}";
        }

        /// <summary>
        /// The access token of the service account, fetched again a minute before it runs out.
        /// </summary>
        private string GetAccessToken()
        {
            if (_accessToken != null && DateTime.UtcNow < _accessTokenExpiry)
                return _accessToken;

            string assertion = new TokenProvider(BotConfig.AccountId, BotConfig.CertFile, BotConfig.CertSecret).GetToken();
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "urn:ietf:params:oauth:grant-type:jwt-bearer",
                ["assertion"] = assertion
            });
            using (HttpResponseMessage response = _httpClient.PostAsync(TokenUri, form).GetAwaiter().GetResult())
            {
                string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                    throw new AlfaException(GetErrorMessage(HttpMethod.Post, TokenUri, response.StatusCode, text));
                AccessToken token = JsonConvert.DeserializeObject<AccessToken>(text);
                _accessToken = token.Token;
                _accessTokenExpiry = DateTime.UtcNow.AddSeconds(token.ExpiresIn - 60);
                return _accessToken;
            }
        }

        /// <summary>
        /// A client through the configured proxy when it names one, with its credentials when it
        /// names a user.
        /// </summary>
        private static HttpClient CreateHttpClient(Briritor.Extensions.Helpers.ProxyInfo proxyInfo)
        {
            var handler = new HttpClientHandler();
            if (!string.IsNullOrWhiteSpace(proxyInfo?.Url))
            {
                var proxy = new WebProxy(proxyInfo.Url, proxyInfo.ByPassOnLocal);
                if (!string.IsNullOrWhiteSpace(proxyInfo.User))
                    proxy.Credentials = new NetworkCredential(proxyInfo.User, proxyInfo.Password, proxyInfo.Domain);
                handler.Proxy = proxy;
                handler.UseProxy = true;
            }
            return new HttpClient(handler);
        }
    }
}
