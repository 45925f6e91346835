/*
 * Both the request and the result of JwtHelpers.GenTokenKey: ExpireTime, AccessType and
 * AccountType feed the token, while Token, Validaty and GuidId come back filled in. DisplayName
 * and Session have fixed defaults when not set.
 */
using AlfaCore;
using AlfaCore.Rest;

namespace TalriVio.Code.Authentication;

using System;

public class UserToken
{
    public string Token { get; set; }
    public string UserName { get; set; }
    public TimeSpan Validaty { get; set; }
    public string RefreshToken { get; set; }
    public Guid GuidId { get; set; }
    public string DisplayName { get; set; } = "BRIRITOR";
    public string Session { get; set; } = "Session";
    public DateTime ExpireTime { get; set; }
    public RestEndPoints AccessType { get; set; }
    public AlfaUserAccounts AccountType { get; set; }
}
