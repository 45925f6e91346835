/*
 * Holds one user's Teams sign-in state as settable properties; strings start empty, not null.
 */
using System;

namespace AlfaCore;

public class AlfaUserTeamsInfo {
    public string TeamsAuthCode { get; set; } = "";

    public string TeamsUserId { get; set; } = "";

    public string TeamsUserInternalId { get; set; } = "";

    public string TeamsMeId { get; set; } = "";

    public string  TeamsRefreshToken{get;set;} = "";
    /// <summary>
    /// Unset, this stays at DateTime's default value, DateTime.MinValue.
    /// </summary>
    public DateTime TeamsTokenDate {
        get;
        set;
    }

    /// <summary>
    /// Null until a token is assigned, so readers must check it first.
    /// </summary>
    public TeamsToken? MsTeamsToken {
        get;
        set;
    }

    public string TeamsTokenScopes { get; set; } = "";
}
