using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// Product settings of the Microsoft Teams integration: the token URL and the Graph endpoints
    /// with the scopes they need.
    /// </summary>
    public class TeamsIntegrationInternalConfig
    {
        /// <summary>Buttons of the Teams collaboration pane.</summary>
        public enum TeamsButtonTypes
        {
            CreateNew,
            OpenMSTeams,
            PostButtons,
            ChannelReply,
            /// New members: buttons of their own kind (members, meetings, calendar, file links, dashboards);
            /// the endpoint check treats them like OpenMSTeams.
            TeamsMembers = 4, TeamsMeeting = 5, TeamsMeetingState = 6, scheduleMeeting = 7, TeamsCalendarEvent = 8,
            TEAMS_CALENDAR_OPTIONS = 9, CalendarSync = 10, FileLinks = 11, MSTEAMS_ADD_DASHBOARD = 12,
        }

        /// <summary>Token endpoint; {0} takes the tenant ID.</summary>
        public string TokenUrl { get; set; } = "https://login.microsoftonline.com/{0}/oauth2/v2.0/token";

        /// <summary>
        /// The sign-in page of the delegated (authorization code) sign-in; {0} is the tenant id.
        /// </summary>
        public string AuthUrl { get; set; } = "https://login.microsoftonline.com/{0}/oauth2/v2.0/authorize";

        /// <summary>
        /// The sign-in page for an application of several tenants: the users' own tenants sign
        /// them in, so it takes no tenant id.
        /// </summary>
        public string MultitenantAuthUrl { get; set; } = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";

        /// <summary>
        /// The query of the sign-in request: {0} client id, {1} redirect URI, {2} scopes, {3} state,
        /// {4} the user's Teams sign-in name (login hint).
        /// </summary>
        public string AuthUrlParams { get; set; } = "?client_id={0}&response_type=code&redirect_uri={1}&response_mode=query&scope={2}&state={3}&login_hint={4}";

        public string GetAuthUrl(bool bIsMultitenant)
        {
            return bIsMultitenant ? MultitenantAuthUrl : AuthUrl;
        }

        /// <summary>Picture of the menu button that requests a Teams authorization code.</summary>
        public string MenuAuthCodePicture { get; set; } = "";

        public List<TeamsIntegrationEndpoint> Endpoints { get; set; } = new List<TeamsIntegrationEndpoint>();

        /// <summary>The endpoint of that name, or null when it is not configured.</summary>
        public TeamsIntegrationEndpoint GetEndPoint(TeamsIntegrationEndpointNames name)
        {
            if (Endpoints == null)
            {
                return null;
            }
            return Endpoints.Find(e => e.Name == name);
        }

        /// <summary>URL of the endpoint of that name; "" when it is not configured.</summary>
        public string GetEndPointUrl(TeamsIntegrationEndpointNames name)
        {
            TeamsIntegrationEndpoint endpoint = GetEndPoint(name);
            if (endpoint == null || endpoint.Url == null)
            {
                return "";
            }
            return endpoint.Url;
        }

        /// <summary>True when the endpoint is configured with a delegated scope.</summary>
        public bool IsDelegatedInternal(TeamsIntegrationEndpointNames name)
        {
            TeamsIntegrationEndpoint endpoint = GetEndPoint(name);
            return endpoint != null && endpoint.Scope != null && endpoint.Scope.IsDelegated;
        }
    }
}
