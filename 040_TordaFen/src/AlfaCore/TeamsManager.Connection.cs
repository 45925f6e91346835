using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using AlfaCore.Rest.v2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>	Microsoft teams manager: construction, configuration, tokens and REST calls. </summary>
    public partial class TeamsManager
    {
        /// <summary>Class and table of the internal Teams meetings.</summary>
        public const string TEAMSMEETING_CLASSNAME = "TeamsMeeting";
        public const string TEAMSMEETING_TABLENAME = "TEAMSMEETING";

        /// <summary>Class and table of the attendees linked to an internal Teams meeting (A_REF).</summary>
        public const string TEAMSMEETINGATTENDEES_CLASSNAME = "TeamsMeetingAttendees";
        public const string TEAMSMEETINGATTENDEES_TABLENAME = "TEAMSMEETINGATTENDEES";

        protected AlfaModelSource ms;

        /// <summary>Endpoints and token URL of the Graph integration.</summary>
        protected TeamsIntegrationInternalConfig teamsInternalConfig;

        /// <summary>Proxy for every Graph call.</summary>
        public AlfaHttpProxy proxy;

        /// <summary>Timeout of every Graph call, in seconds.</summary>
        public int timeout = 30;

        /// <summary>Last delegated token of the current user.</summary>
        private TeamsToken LastToken;

        /// <summary>Next-page links of channel messages, keyed by team id plus channel id.</summary>
        private Hashtable hashDeltaLink = new Hashtable();

        /// <summary>
        /// Takes the shared Teams configuration of the model source: endpoints, proxy and timeout of
        /// the active app registration, and the user's stored delegated token.
        /// </summary>
        public TeamsManager(AlfaModelSource aMS)
        {
            ms = aMS;

            AlfaMSTeamsSharedConfiguration config = GetTeamsConfig();
            if (config != null)
            {
                teamsInternalConfig = config.Teamsinternalconfig;
                if (config.Teamsconfig != null)
                {
                    proxy = config.Teamsconfig.Proxy;
                }
                if (config.ActiveConfig != null)
                {
                    timeout = config.ActiveConfig.Timeout;
                }
            }
            if (teamsInternalConfig == null)
            {
                teamsInternalConfig = new TeamsIntegrationInternalConfig();
            }

            if (ms != null && ms.User != null && ms.User.teamsInfo != null)
            {
                LastToken = ms.User.teamsInfo.MsTeamsToken;
            }
        }

        /// <summary>The process-wide Teams configuration of the model source.</summary>
        public AlfaMSTeamsSharedConfiguration GetTeamsConfig()
        {
            return AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(ms);
        }

        /// <summary>Customer Teams settings; null when Teams is not configured.</summary>
        public TeamsIntegrationConfig TeamsConfig
        {
            get
            {
                AlfaMSTeamsSharedConfiguration config = GetTeamsConfig();
                return config == null ? null : config.Teamsconfig;
            }
        }

        /// <summary>True when the current user has a valid token or a refresh token to get one.</summary>
        public bool UserHasTeamsToken
        {
            get
            {
                if (LastToken != null && LastToken.IsValid())
                {
                    return true;
                }
                return ms != null && ms.User != null && ms.User.teamsInfo != null && !string.IsNullOrEmpty(ms.User.teamsInfo.TeamsRefreshToken);
            }
        }

        /// <summary>True when the endpoint acts as the signed-in user rather than as the application.</summary>
        /// <remarks>
        /// An endpoint setting of the active app registration decides when there is one; otherwise
        /// the scope of the internal endpoint does.
        /// </remarks>
        public bool IsDelegated(TeamsIntegrationEndpointNames endpointName)
        {
            AlfaMSTeamsSharedConfiguration config = GetTeamsConfig();
            if (config != null && config.ActiveConfig != null && config.ActiveConfig.TeamsEndpointSettingsConfig != null)
            {
                TeamsEndpointSettings externalSetting = config.ActiveConfig.TeamsEndpointSettingsConfig.Find(e => e.Name == endpointName);
                if (externalSetting != null)
                {
                    return externalSetting.PermissionType == TeamsIntegrationPermissionTypes.Delegated;
                }
            }
            return teamsInternalConfig != null && teamsInternalConfig.IsDelegatedInternal(endpointName);
        }

        /// <summary>Access token: the user's for delegated endpoints, otherwise the application's.</summary>
        public string GetNewToken(bool isDelegated)
        {
            if (isDelegated)
            {
                return GetToken();
            }
            return AlfaMSTeamsConfigurationManager.GetNewAppToken();
        }

        /// <summary>
        /// Gets a new delegated token with the user's refresh token and stores the new refresh token
        /// (the identity platform rotates it) on the user.
        /// </summary>
        private TeamsToken GetUserTokenRefresh()
        {
            AlfaMSTeamsSharedConfiguration config = GetTeamsConfig();
            if (config == null || config.ActiveConfig == null)
            {
                throw new AlfaCoreException(Tr.Translate("MS Teams configuration not found."));
            }

            AlfaUserTeamsInfo teamsInfo = ms.User.teamsInfo;
            if (string.IsNullOrEmpty(teamsInfo.TeamsRefreshToken))
            {
                throw new AlfaCoreException("Empty TeamsRefreshToken");
            }

            StringBuilder scopes = new StringBuilder();
            AlfaStrArray delegatedScopes = config.GetDelegatedScopes();
            for (int i = 0; i < delegatedScopes.Count; i++)
            {
                scopes.Append(delegatedScopes[i]).Append(' ');
            }
            // offline_access makes the platform return a new refresh token as well.
            scopes.Append("offline_access");

            string url = string.Format(teamsInternalConfig.TokenUrl, config.ActiveConfig.TenantID);
            string body = "grant_type=refresh_token"
                + "&client_id=" + Uri.EscapeDataString(config.ActiveConfig.ClientID)
                + "&client_secret=" + Uri.EscapeDataString(config.ActiveConfig.ClientSecret)
                + "&refresh_token=" + Uri.EscapeDataString(teamsInfo.TeamsRefreshToken)
                + "&scope=" + Uri.EscapeDataString(scopes.ToString());

            string response = CallREST_Endpoint_POST("", url, body, proxy, timeout, "application/x-www-form-urlencoded", RestMethodTypes.POST);
            TeamsToken token = JsonConvert.DeserializeObject<TeamsToken>(response);
            if (token == null || string.IsNullOrEmpty(token.access_token))
            {
                throw new AlfaCoreException(Tr.Translate("MS Teams returned no access token."));
            }
            token.CreationDate = DateTime.Now;

            if (!string.IsNullOrEmpty(token.refresh_token))
            {
                teamsInfo.TeamsRefreshToken = token.refresh_token;
            }
            teamsInfo.MsTeamsToken = token;
            teamsInfo.TeamsTokenDate = token.CreationDate;
            teamsInfo.TeamsTokenScopes = token.scope;

            return token;
        }

        /// <summary>
        /// Sends a request with a body to a Graph (or token) endpoint and returns the response text.
        /// An empty token sends no Authorization header.
        /// </summary>
        public static string CallREST_Endpoint_POST(string token, string url, string body, AlfaHttpProxy proxy, int timeout, string contentType, RestMethodTypes methodType)
        {
            RestClientMethodInfo methodInfo = CreateMethodInfo(token, url, methodType);
            methodInfo.ContentType = contentType;
            return AlfaTranslationServicesHttpClient.MakeRequest(proxy, methodInfo, body, timeout);
        }

        /// <summary>Sends a GET request to a Graph endpoint and returns the response text.</summary>
        public static string CallREST_Endpoint_GET(string token, string url, AlfaHttpProxy proxy, int timeout)
        {
            RestClientMethodInfo methodInfo = CreateMethodInfo(token, url, RestMethodTypes.GET);
            return AlfaTranslationServicesHttpClient.MakeRequest(proxy, methodInfo, "", timeout);
        }

        private static RestClientMethodInfo CreateMethodInfo(string token, string url, RestMethodTypes methodType)
        {
            RestClientMethodInfo methodInfo = new RestClientMethodInfo();
            methodInfo.MethodType = methodType;
            methodInfo.Url = url;
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                methodInfo.Service = uri.GetLeftPart(UriPartial.Authority);
            }
            if (!string.IsNullOrEmpty(token))
            {
                methodInfo.Authorization = "Bearer " + token;
            }
            return methodInfo;
        }

        /// <summary>
        /// Converts a wall-clock time of the named zone (Windows or IANA id; empty means UTC) to
        /// local time. Returns default(DateTime) when the zone is unknown.
        /// </summary>
        public DateTime ConvertToLocal(DateTime date, string timeZone)
        {
            try
            {
                TimeZoneInfo source = (string.IsNullOrEmpty(timeZone) || string.Equals(timeZone, "UTC", StringComparison.OrdinalIgnoreCase))
                    ? TimeZoneInfo.Utc
                    : TimeZoneInfo.FindSystemTimeZoneById(timeZone);
                return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(date, DateTimeKind.Unspecified), source, TimeZoneInfo.Local);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(Loggers.RestClientLogger, "Teams ConvertToLocal " + e.Message);
                return default(DateTime);
            }
        }

        /// <summary>
        /// The internal meeting that stores the Teams event with that iCalUId, or null. linkRef
        /// gets the object the meeting is looked up for, when a meeting is found.
        /// </summary>
        public AlfaReference InternalMeeting(string iCalUId, AlfaReference objectRef, out AlfaReference linkRef)
        {
            linkRef = null;
            if (string.IsNullOrEmpty(iCalUId))
            {
                return null;
            }

            string sqlString = "SELECT REFSTR FROM " + TEAMSMEETING_TABLENAME + " WHERE ICALUID = '" + iCalUId.Replace("'", "''") + "'";
            AlfaDataSet ds = ms.GetDataSetSql(sqlString);
            if (ds == null || ds.Count == 0)
            {
                return null;
            }

            if (!AlfaReference.IsNullOrEmpty(objectRef))
            {
                linkRef = objectRef;
            }
            return ds.GetReference(0, "REFSTR");
        }

        /// <summary>
        /// State of an asynchronous Graph operation (e.g. team creation), as its JSON fields.
        /// operationId is the operation's location as Graph returns it when the team is created
        /// ("/teams('{id}')/operations('{id}')"); it is read under the API root of the CreateTeam
        /// endpoint.
        /// </summary>
        public Dictionary<string, object> GetOperationData(string operationId)
        {
            bool isDelegated = IsDelegated(TeamsIntegrationEndpointNames.CreateTeam);
            string token = GetNewToken(isDelegated);

            string apiRoot = teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.CreateTeam).TrimEnd('/');
            int teamsPos = apiRoot.LastIndexOf("/teams", StringComparison.OrdinalIgnoreCase);
            if (teamsPos > 0)
            {
                apiRoot = apiRoot.Substring(0, teamsPos);
            }
            string url = operationId.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? operationId : apiRoot + "/" + operationId.TrimStart('/');

            return JsonConvert.DeserializeObject<Dictionary<string, object>>(CallREST_Endpoint_GET(token, url, this.proxy, this.timeout));
        }

        /// <summary>
        /// A button of the collaboration pane is enabled when Teams collaboration is on, the
        /// endpoint the button calls is configured and, for a delegated endpoint, the user has a
        /// token.
        /// </summary>
        public bool EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes buttonType)
        {
            AlfaMSTeamsSharedConfiguration config = GetTeamsConfig();
            if (config == null || !config.TeamsCollaborationEnabled)
            {
                return false;
            }

            TeamsIntegrationEndpointNames endpoint;
            switch (buttonType)
            {
                case TeamsIntegrationInternalConfig.TeamsButtonTypes.CreateNew:
                    endpoint = TeamsIntegrationEndpointNames.CreateTeam;
                    break;
                case TeamsIntegrationInternalConfig.TeamsButtonTypes.PostButtons:
                    endpoint = TeamsIntegrationEndpointNames.PostMessage;
                    break;
                case TeamsIntegrationInternalConfig.TeamsButtonTypes.ChannelReply:
                    endpoint = TeamsIntegrationEndpointNames.ReplyToMessage;
                    break;
                default:
                    endpoint = TeamsIntegrationEndpointNames.GetChannel;
                    break;
            }
            return EndpointIsUsable(endpoint);
        }

        private bool EndpointIsUsable(TeamsIntegrationEndpointNames endpoint)
        {
            if (string.IsNullOrEmpty(teamsInternalConfig.GetEndPointUrl(endpoint)))
            {
                return false;
            }
            return !IsDelegated(endpoint) || UserHasTeamsToken;
        }

        /// <summary>True when the current user may add himself to a team.</summary>
        public bool JoinTeamIsAllowed()
        {
            return EndpointIsUsable(TeamsIntegrationEndpointNames.AddTeamMember);
        }

        /// <summary>
        /// The channel as Graph JSON (bReturnJson) or its display name; "" when it cannot be read.
        /// </summary>
        public string GetChannel(string teamId, string channelId, bool bReturnJson = false)
        {
            try
            {
                string jsonResponse = GetChannelJSON(teamId, channelId);
                if (bReturnJson)
                {
                    return jsonResponse;
                }
                object value = GetDictionaryValue(jsonResponse, "displayName");
                return value == null ? "" : value.ToString();
            }
            catch (Exception ex)
            {
                var teamsError = TeamsRootError.GetTeamsErrorMessage(TeamsRootError.DeserializeError(ex.Message), Tr.Translate("An error occurred getting the MS Teams channel: {0}"), ex);
                LogHelper.WriteDebug(LogSubjects.Data, teamsError);
            }
            return "";
        }

        private string GetChannelJSON(string teamId, string channelId)
        {
            bool isDelegated = IsDelegated(TeamsIntegrationEndpointNames.GetChannel);
            string token = GetNewToken(isDelegated);

            string url = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.GetChannel), teamId, channelId);

            return CallREST_Endpoint_GET(token, url, this.proxy, this.timeout);
        }

        /// <summary>Value of a top-level field of a JSON object; null when absent or not JSON.</summary>
        public object GetDictionaryValue(string json, string key)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                object value;
                if (values != null && values.TryGetValue(key, out value))
                {
                    return value;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Data, "Teams GetDictionaryValue " + ex.Message);
            }
            return null;
        }

        /// <summary>True only when Graph answers that the channel (or its team) does not exist.</summary>
        public bool ChannelNotFound(string teamId, string channelId)
        {
            try
            {
                GetChannelJSON(teamId, channelId);
                return false;
            }
            catch (Exception ex)
            {
                TeamsRootError rootError = TeamsRootError.DeserializeError(ex.Message);
                if (rootError != null)
                {
                    return string.Equals(rootError.error.code, "NotFound", StringComparison.OrdinalIgnoreCase);
                }
                return ex.Message.Contains("404") || ex.Message.IndexOf("NotFound", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>Link that opens the channel in MS Teams (its webUrl); "" when it cannot be read.</summary>
        public string GetLinkToChannel(string teamId, string channelId)
        {
            object value = GetDictionaryValue(GetChannel(teamId, channelId, true), "webUrl");
            return value == null ? "" : value.ToString();
        }

        /// <summary>True when the current user's Teams id is among the members of the team.</summary>
        public bool IsCurrentUserGroupMember(string teamId)
        {
            string url = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.GetTeamMembers), teamId);
            return CurrentUserIsInMemberList(TeamsIntegrationEndpointNames.GetTeamMembers, url);
        }

        /// <summary>
        /// Standard channels are open to every team member; private and shared channels
        /// (memberType) only to their own members.
        /// </summary>
        public bool IsChannelAccesible(string teamId, string channelId, string memberType = "")
        {
            if (string.IsNullOrEmpty(memberType) || string.Equals(memberType, "standard", StringComparison.OrdinalIgnoreCase))
            {
                return IsCurrentUserGroupMember(teamId);
            }
            string url = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.GetChannelMembers), teamId, channelId);
            return CurrentUserIsInMemberList(TeamsIntegrationEndpointNames.GetChannelMembers, url);
        }

        private bool CurrentUserIsInMemberList(TeamsIntegrationEndpointNames endpoint, string url)
        {
            string userId = ms.User.teamsInfo.TeamsUserId;
            if (string.IsNullOrEmpty(userId))
            {
                return false;
            }
            try
            {
                string token = GetNewToken(IsDelegated(endpoint));
                // Follows the next-page links until the user is found or the list ends.
                while (!string.IsNullOrEmpty(url))
                {
                    JObject result = JObject.Parse(CallREST_Endpoint_GET(token, url, this.proxy, this.timeout));
                    JArray members = result["value"] as JArray;
                    if (members != null)
                    {
                        foreach (JToken member in members)
                        {
                            if (string.Equals((string)member["userId"], userId, StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                    url = (string)result["@odata.nextLink"];
                }
            }
            catch (Exception ex)
            {
                var teamsError = TeamsRootError.GetTeamsErrorMessage(TeamsRootError.DeserializeError(ex.Message), Tr.Translate("An error occurred reading the members in MS Teams: {0}"), ex);
                LogHelper.WriteDebug(LogSubjects.Data, teamsError);
            }
            return false;
        }

        /// <summary>
        /// Adds the users (by their Teams user id) to the team with the role "member" or "owner".
        /// Users without a Teams id are skipped.
        /// </summary>
        public void AddTeamMembers(string teamId, AlfaRefArray users, string role)
        {
            bool isDelegated = IsDelegated(TeamsIntegrationEndpointNames.AddTeamMember);
            string token = GetNewToken(isDelegated);
            string url = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.AddTeamMember), teamId);

            // Graph gives plain members no role at all; only owners carry one.
            string roles = string.Equals(role, "owner", StringComparison.OrdinalIgnoreCase) ? "[\"owner\"]" : "[]";

            for (int i = 0; i < users.Count; i++)
            {
                string teamsUserId = ms.Context.GetStrValue(users[i], "TeamsUserId");
                if (string.IsNullOrEmpty(teamsUserId))
                {
                    continue;
                }
                string body = "{\"@odata.type\":\"#microsoft.graph.aadUserConversationMember\",\"roles\":" + roles
                    + ",\"user@odata.bind\":" + JsonConvert.ToString("https://graph.microsoft.com/v1.0/users('" + teamsUserId + "')") + "}";
                try
                {
                    CallREST_Endpoint_POST(token, url, body, this.proxy, this.timeout, "application/json", RestMethodTypes.POST);
                }
                catch (Exception ex)
                {
                    var teamsError = TeamsRootError.GetTeamsErrorMessage(TeamsRootError.DeserializeError(ex.Message), Tr.Translate("An error occurred adding a member in MS Teams: {0}"), ex);
                    LogHelper.WriteError(LogSubjects.Data, teamsError, ex);
                    throw new AlfaCoreException(teamsError);
                }
            }
        }
        /// <summary>
        /// Reads the newest page of messages of a channel and turns it into messages, newest first.
        /// Inferred from the collaboration pane: it is the first page (GetChannelMessagesJSON), and
        /// messages already in <paramref name="existingMessages"/> keep their loaded replies and read state.
        /// </summary>
        public List<BriritorTeamsMessage> GetLastChannelMessages(string teamId, string channelId, List<BriritorTeamsMessage> existingMessages)
        {
            string json = GetChannelMessagesJSON(teamId, channelId);
            if (string.IsNullOrEmpty(json))
            {
                return new List<BriritorTeamsMessage>();
            }
            return ProccessChannelMessages(json, false, existingMessages);
        }

        /// <summary>
        /// Turns a Graph list response ("value" array of chat messages) into messages. Inferred from
        /// the callers: top-level posts come newest first, replies oldest first (the order the pane
        /// shows); deleted and system messages are skipped; a post already in
        /// <paramref name="existingMessages"/> keeps its loaded replies and read state.
        /// </summary>
        public List<BriritorTeamsMessage> ProccessChannelMessages(string json, bool bReadingReplies, List<BriritorTeamsMessage> existingMessages)
        {
            List<BriritorTeamsMessage> ret = new List<BriritorTeamsMessage>();
            if (string.IsNullOrEmpty(json))
            {
                return ret;
            }

            JObject root = JObject.Parse(json);
            JArray values = root["value"] as JArray;
            if (values == null)
            {
                return ret;
            }

            foreach (JToken token in values)
            {
                JObject item = token as JObject;
                if (item == null)
                {
                    continue;
                }
                BriritorTeamsMessage msg = ProcessMessageObject(item, bReadingReplies);
                if (msg == null)
                {
                    continue;
                }
                if (!bReadingReplies && existingMessages != null)
                {
                    BriritorTeamsMessage known = existingMessages.Find((BriritorTeamsMessage m) => { return m.Id == msg.Id; });
                    if (known != null)
                    {
                        msg.Replies = known.Replies;
                        msg.RepliesRead = known.RepliesRead;
                        msg.UnreadReplies = known.UnreadReplies;
                        msg.Unread = known.Unread;
                    }
                }
                ret.Add(msg);
            }

            if (bReadingReplies)
            {
                ret.Sort((BriritorTeamsMessage a, BriritorTeamsMessage b) => { return a.CreationDate.CompareTo(b.CreationDate); });
            }
            else
            {
                ret.Sort((BriritorTeamsMessage a, BriritorTeamsMessage b) => { return b.CreationDate.CompareTo(a.CreationDate); });
            }
            return ret;
        }

        /// <summary>
        /// Turns one Graph chat message (JSON text, e.g. the content stored for a local post) into a
        /// message; returns null when the text is not a chat message object. Inferred from the
        /// collaboration pane, which falls back to the stored text when this returns null.
        /// </summary>
        public BriritorTeamsMessage ProcessCurrentMessage(string json, bool bReadingReplies)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            JObject item = JToken.Parse(json) as JObject;
            if (item == null)
            {
                return null;
            }
            return ProcessMessageObject(item, bReadingReplies);
        }

        /// <summary>Reads the fields of one Graph chat message; null for deleted, system or id-less messages.</summary>
        private BriritorTeamsMessage ProcessMessageObject(JObject item, bool bReadingReplies)
        {
            string id = (string)item["id"];
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            JToken deleted = item["deletedDateTime"];
            if (deleted != null && deleted.Type != JTokenType.Null)
            {
                return null;
            }
            string messageType = (string)item["messageType"];
            if (!string.IsNullOrEmpty(messageType) && !string.Equals(messageType, "message", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            BriritorTeamsMessage msg = new BriritorTeamsMessage();
            msg.Id = id;
            msg.ReplyToId = bReadingReplies ? ((string)item["replyToId"] ?? "") : "";
            JToken created = item["createdDateTime"];
            if (created != null && created.Type == JTokenType.Date)
            {
                msg.CreationDate = ((DateTime)created).ToLocalTime();
            }
            else if (created != null && created.Type == JTokenType.String)
            {
                DateTime date;
                if (DateTime.TryParse((string)created, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out date))
                {
                    msg.CreationDate = date.ToLocalTime();
                }
            }
            msg.Subject = (string)item["subject"] ?? "";

            JObject user = item.SelectToken("from.user") as JObject;
            if (user != null)
            {
                msg.UserDisplayName = (string)user["displayName"] ?? "";
            }

            JObject body = item["body"] as JObject;
            if (body != null)
            {
                msg.ContentText = (string)body["content"] ?? "";
                msg.IsHtml = string.Equals((string)body["contentType"], "html", StringComparison.OrdinalIgnoreCase);
            }

            JArray reactions = item["reactions"] as JArray;
            if (reactions != null)
            {
                foreach (JToken reaction in reactions)
                {
                    string reactionType = (string)reaction["reactionType"];
                    if (string.IsNullOrEmpty(reactionType))
                    {
                        continue;
                    }
                    int count = msg.Reactions.ContainsKey(reactionType) ? (int)msg.Reactions[reactionType] : 0;
                    msg.Reactions[reactionType] = count + 1;
                }
            }

            msg.bHtmlParseOK = true;
            return msg;
        }

        /// <summary>
        /// Posts a text with a link to a bookmark of the current view to a channel (or as a reply, see
        /// PostMessage) and returns the new message id with the HTML content posted. Inferred from the
        /// pane, which stores that content as the local post's HTML.
        /// </summary>
        public KeyValuePair<string, string> PostSnapshot(string teamId, string channelId, AppBookmarkLink bmLink, AlfaReference aPostCollaborationRef, string text)
        {
            StringBuilder html = new StringBuilder();
            if (!string.IsNullOrEmpty(text))
            {
                html.Append(System.Net.WebUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\n", "<br>"));
                html.Append("<br>");
            }
            if (bmLink != null && !string.IsNullOrEmpty(bmLink.Link))
            {
                string caption = "";
                if (bmLink.Bookmark != null)
                {
                    caption = string.IsNullOrEmpty(bmLink.Bookmark.Caption) ? bmLink.Bookmark.Name : bmLink.Bookmark.Caption;
                }
                if (string.IsNullOrEmpty(caption))
                {
                    caption = bmLink.Link;
                }
                html.Append("<a href=\"").Append(System.Net.WebUtility.HtmlEncode(bmLink.Link)).Append("\">");
                html.Append(System.Net.WebUtility.HtmlEncode(caption)).Append("</a>");
            }
            string content = html.ToString();
            string msgId = PostMessage(teamId, channelId, content, aPostCollaborationRef, false);
            return new KeyValuePair<string, string>(msgId, content);
        }

        /// <summary>The active app registration of the shared Teams configuration; null when Teams is not configured.</summary>
        public TeamsIntegrationInfo ActiveConfigInfo
        {
            get
            {
                AlfaMSTeamsSharedConfiguration config = GetTeamsConfig();
                return config == null ? null : config.ActiveConfig;
            }
        }

        /// <summary>
        /// Synchronizes the internal meetings with the Teams calendar events of the current month
        /// and the numMonths - 1 months after it (MyTeamsCalendarView, page by page): each event
        /// that an internal meeting stores (of objectRef, or of any object when it is null) is
        /// written into that meeting. Returns the errors (Item1) and the information (Item2) to
        /// report.
        /// </summary>
        public Tuple<StringBuilder, StringBuilder> SynchronizeCalendarEvents(AlfaReference objectRef, int numMonths)
        {
            StringBuilder errors = new StringBuilder();
            StringBuilder info = new StringBuilder();
            int synchronized = 0;
            DateTime now = DateTime.Now;
            for (int month = 0; month < numMonths; month++)
            {
                Tuple<DateTime, DateTime> range = GenerateDateRange(now, month);
                string nextLink = "";
                do
                {
                    Tuple<string, List<Microsoft.Graph.Models.Event>> page = MyTeamsCalendarView("", range.Item1, range.Item2, true, nextLink);
                    if (page == null)
                    {
                        errors.AppendLine(string.Format(Tr.Translate("The calendar events from {0} to {1} could not be read."), range.Item1.ToShortDateString(), range.Item2.ToShortDateString()));
                        break;
                    }
                    nextLink = page.Item1;
                    foreach (Microsoft.Graph.Models.Event eventData in page.Item2 ?? new List<Microsoft.Graph.Models.Event>())
                    {
                        try
                        {
                            AlfaInstArray instsNew, instsUpdate;
                            AlfaRefArray toDelete;
                            if (SynchronizeCalendarEvent(eventData, AlfaReference.Empty, true, false, objectRef, out instsNew, out instsUpdate, out toDelete) != null)
                                synchronized++;
                        }
                        catch (Exception ex)
                        {
                            errors.AppendLine(eventData.Subject + ": " + ex.Message);
                        }
                    }
                }
                while (!string.IsNullOrEmpty(nextLink));
            }
            info.AppendLine(string.Format(Tr.Translate("{0} calendar events have been synchronized."), synchronized));
            return new Tuple<StringBuilder, StringBuilder>(errors, info);
        }
    }
}
