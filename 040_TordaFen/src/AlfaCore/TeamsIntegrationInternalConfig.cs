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
