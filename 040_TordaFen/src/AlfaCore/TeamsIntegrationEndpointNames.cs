/*
 * Endpoint names for the Teams integration: the current user, other users and presence; teams with
 * templates, apps and members; channels with tabs, members, messages, replies and files; drive
 * contents; calendar events, views and meeting-time search; mailbox settings; to-do lists and
 * tasks; and sending mail. None is first, so it is the zero default.
 */
using QuanoLix;

namespace AlfaCore
{
    public enum TeamsIntegrationEndpointNames
    {
        None,
        Me,
        ReadUser,
        ReadUsers,
        UserPresence,
        TeamsTemplates,
        TeamsApps,
        CreateTeam,
        GetTeam,
        GetTeamMembers,
        AddTeamMember,
        GetTeams,
        GetChannels,
        CreateChannel,
        CreateChannelTab,
        GetChannel,
        GetLinkToChannel,
        GetChannelMembers,
        AddChannelMember,
        PostMessage,
        ReplyToMessage,
        ListChannelMessages,
        GetChannelMessage,
        GetChannelMessageReplies,
        GetChannelFilesFolder,
        GetDriveContents,
        MeCalendarEventsRead,
        MeCalendarEventsCreate,
        MeCalendarEventsUpdate,
        MeCalendarEventsChangeState,
        CalendarEventsSynchronization,
        MeCalendarView,
        MeFindMeetingTimes,
        ReadMailBoxSettings,
        MeTodoLists,
        MeTodoTasks,
        SendMail,

    }
}
