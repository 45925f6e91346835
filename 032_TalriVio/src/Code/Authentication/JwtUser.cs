/*
 * Identity read from a validated token by JwtHelpers; its strings default to empty, and Exception
 * is set only when the lifetime check failed, which leaves the other fields at their defaults.
 */
using System;
using AlfaCore;
using AlfaCore.Rest;

namespace TalriVio.Code.Authentication;

public class JwtUser
{
    public string UserKey { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Session { get; set; } = string.Empty;
    public RestEndPoints AccessType { get; set; }
    public AlfaUserAccounts AccountType { get; set; }

    public Exception Exception { get; set; }
}
