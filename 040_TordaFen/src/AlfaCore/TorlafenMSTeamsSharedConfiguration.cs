/*
 * Reads the Teams integration settings for a model source once, in the constructor, and derives
 * which features are on and which app registration is active. If no Teams entry is active but the
 * alias sends mail via the Graph API, an entry built from the alias takes its place and enables
 * Graph alone. GetDelegatedScopes combines the internal endpoint list with the active entry's
 * endpoint settings. The token methods fetch a client-credentials token for the active entry and
 * cache it in lastAppToken. Reset restores every field to its default and is also the
 * constructor's first step.
 */
using QuanoLix;
using System;
using System.Collections.Generic;

namespace AlfaCore
{
    public class AlfaMSTeamsSharedConfiguration
    {
        private TeamsIntegrationConfig teamsconfig;
        private TeamsIntegrationInternalConfig teamsinternalconfig;
        private TeamsIntegrationInfo activeConfig;
        private bool teamsCollaborationEnabled;
        private bool teamsPresenceEnabled;
        private bool teamsEnabled;
        private bool graphEnabled;
        private TeamsToken lastAppToken;

        public TeamsIntegrationConfig Teamsconfig { get => teamsconfig; }
        public TeamsIntegrationInternalConfig Teamsinternalconfig { get => teamsinternalconfig; }
        public TeamsIntegrationInfo ActiveConfig { get => activeConfig; }
        public bool TeamsCollaborationEnabled { get => teamsCollaborationEnabled; }
        public bool TeamsPresenceEnabled { get => teamsPresenceEnabled; }
        /// <summary>
        /// Defaults to 90 and is set back to 90 by Reset; this class never changes it otherwise.
        /// </summary>
        public int DefaultMaxTokenDays { get => defaultMaxTokenDays; }
        public bool TeamsEnabled { get => teamsEnabled; }
        public bool GraphEnabled { get => graphEnabled; }
        public TeamsToken LastAppToken { get => lastAppToken; }

        public void Reset()
        {
            teamsconfig = null;
            teamsinternalconfig = null;
            activeConfig = null;
            teamsCollaborationEnabled = false;
            teamsPresenceEnabled = false;
            teamsEnabled = false;
            graphEnabled = false;
            defaultMaxTokenDays = 90;
            lastAppToken = null;
        }

        /// <summary>
        /// The returned entry is marked active and carries the alias's tenant, client ID and secret
        /// after server-variable substitution, which AzureAppConfig.CreateFromAlias applies by
        /// default.
        /// </summary>
        public TeamsIntegrationInfo CreateActiveConfigFromAlias(AlfaMSAlias alias)
        {
            AzureAppConfig aac = AzureAppConfig.CreateFromAlias(alias);

            TeamsIntegrationInfo retVal = new TeamsIntegrationInfo(aac.TenantID, aac.ClientID, aac.ClientSecret)
            {
                IsActive = true,
                Name = "AliasSendMailConfiguration"
            };
            return retVal;
        }

        private int defaultMaxTokenDays = 90;

        public AlfaMSTeamsSharedConfiguration(AlfaModelSource ms)
        {
            Reset();

            try
            {
                teamsconfig = TeamsIntegrationConfigManager.ReadTeamsIntegrationConfig(ms);
                teamsinternalconfig = TeamsIntegrationConfigManager.ReadTeamsIntegrationInternalConfig(ms);
                // Teams features need both config objects and an active outer config. The first
                // entry in info with IsActive set becomes the active one. The enable flags then
                // follow from its presence and collaboration settings: for example, presence on
                // and collaboration off makes both teamsEnabled and graphEnabled true.
                if (teamsinternalconfig != null && teamsconfig != null && teamsconfig.IsActive)
                {
                    activeConfig = teamsconfig.info.Find(f => f.IsActive);
                    if (activeConfig != null)
                    {
                        teamsPresenceEnabled = activeConfig.TeamsPresenceEnabled;
                        teamsCollaborationEnabled = activeConfig.TeamsCollaborationEnabled;
                        teamsEnabled = teamsPresenceEnabled || teamsCollaborationEnabled;
                        graphEnabled = teamsEnabled;
                    }
                }

                // Fallback for sending mail over Graph, used only when no active entry was found.
                // A missing or inactive Teams config is replaced by a new one that uses the
                // alias's proxy. An active config keeps its proxy, but its entry list is replaced
                // by the single alias entry. Only graphEnabled ends up true.
                if (ms.Alias.ServerOptions.SendMailViaMSGraphAPI && activeConfig == null)
                {
                    if (teamsconfig == null || !teamsconfig.IsActive)
                    {
                        teamsconfig = new TeamsIntegrationConfig();
                        teamsconfig.IsActive = true;
                        teamsconfig.Proxy = AlfaMSGraphHttpProxy.CreateFromAlias(ms.Alias);
                    }

                    TeamsIntegrationInfo sharedConfig = CreateActiveConfigFromAlias(ms.Alias);
                    teamsconfig.info = new List<TeamsIntegrationInfo>();
                    teamsconfig.info.Add(sharedConfig);
                    activeConfig = sharedConfig;

                    teamsPresenceEnabled = false;
                    teamsCollaborationEnabled = false;
                    teamsEnabled = false;
                    graphEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // A failure at any step disables Teams and Graph. Fields already set before the
                // exception keep their values.
                LogHelper.WriteDebug(LogSubjects.Application, "Teams configuration read: " + ex.Message);
                teamsEnabled = false;
                graphEnabled = false;
            }
        }

        public AlfaStrArray GetDelegatedScopes()
        {
            AlfaStrArray retVal = new AlfaStrArray();
            // Returns an empty list unless Teams is enabled, so the Graph-only mail fallback
            // yields no delegated scopes.
            if (teamsEnabled)
            {
                foreach (TeamsIntegrationEndpoint internalEndpointConfig in Teamsinternalconfig.Endpoints)
                {
                    // External settings are matched to internal endpoints by name. If a match has
                    // Delegated permission, its own scope is used; if that is empty, the internal
                    // scope is used when the endpoint is delegated internally. A match with
                    // another permission type gives no scope. With no match, the internal scope is
                    // used when the endpoint is delegated internally.
                    TeamsEndpointSettings externalEndpointConfig = ActiveConfig.TeamsEndpointSettingsConfig.Find(e => e.Name == internalEndpointConfig.Name);

                    string scope = "";
                    if (externalEndpointConfig != null)
                    {
                        if (externalEndpointConfig.PermissionType == TeamsIntegrationPermissionTypes.Delegated)
                        {
                            if (!string.IsNullOrEmpty(externalEndpointConfig.Scope))
                            {
                                scope = externalEndpointConfig.Scope;
                            }
                            else if (teamsinternalconfig.IsDelegatedInternal(internalEndpointConfig.Name))
                            {
                                scope = internalEndpointConfig.Scope.Name;
                            }
                        }
                    }
                    else if(teamsinternalconfig.IsDelegatedInternal(internalEndpointConfig.Name))
                    {
                        scope = internalEndpointConfig.Scope.Name;
                    }

                    if (!string.IsNullOrEmpty(scope))
                    {
                        retVal.Add(scope);
                    }
                }
                
                // Two endpoints that share a scope name give a single entry after this.
                retVal.RemoveDuplications();
                retVal.RemoveAllEmptyLines();
            }

            return retVal;
        }

        public string GetApplicationAccessToken()
        {
            var token = GetApplicationAccessTokenObject();

            if (token == null)
            {
                return "";
            }

            return token.access_token;
        }

        public TeamsToken GetApplicationAccessTokenObject()
        {
            if (!GraphEnabled) { return null; }

            // The cached token is reused while IsValid holds. Otherwise a new one is fetched and
            // cached, which also happens for the empty token returned after a failed request.
            if (LastAppToken != null && LastAppToken.IsValid())
            {
                return LastAppToken;
            }

            lastAppToken = GetApplicationToken();
            return lastAppToken;
        }

        private TeamsToken GetApplicationToken()
        {
            TeamsToken ret = new TeamsToken();

            try
            {
                //check if a configuration is active
                if (activeConfig == null) { throw new AlfaCoreException( Tr.Translate("MS Teams configuration not found.")); }

                //get configs
                var tenantID = activeConfig.TenantID;
                var clientID = activeConfig.ClientID;
                var clientSecret = activeConfig.ClientSecret;
                // The tenant ID is inserted into the token URL template with string.Format. The
                // client secret is URL-escaped because the body is form-encoded, where characters
                // such as & or = would split fields.
                var url = string.Format(teamsinternalconfig.TokenUrl, tenantID);
                var resource = "https://graph.microsoft.com/.default";
                var body = "grant_type=client_credentials&client_id=" + clientID + "&client_secret="+ Uri.EscapeDataString(clientSecret);
                body = body + "&scope=" + resource;
                var timeout = activeConfig.Timeout;
                var contentType = "application/x-www-form-urlencoded";
                var proxy = teamsconfig.Proxy;
                //build call, get token
                var plainToken = TeamsManager.CallREST_Endpoint_POST("", url, body, proxy, timeout, contentType, Rest.v2.RestMethodTypes.POST);

                ret = Newtonsoft.Json.JsonConvert.DeserializeObject<TeamsToken>(plainToken);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, "Teams GetApplicationAccessToken: " + ex.Message);
                // Errors, including a missing active config, are logged and replaced by a new
                // empty TeamsToken, so callers get an object instead of an exception.
                ret = new TeamsToken();
            }

            return ret;
        }
    }
}
