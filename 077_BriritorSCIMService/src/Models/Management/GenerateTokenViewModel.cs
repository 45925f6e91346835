using System;

namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>
    /// A token for the identity provider's SCIM calls: valid until the day asked for, given out
    /// after the authenticator code is checked.
    /// </summary>
    public class GenerateTokenViewModel
    {
        public string Token { get; set; } = "";
        public DateTime TokenValidUntil { get; set; }
        public string MfaCode { get; set; } = "";
    }
}
