namespace Briritor.SCIM.Service.Code.Helpers
{
    /// <summary>Issuer and audience written into a token of the SCIM service.</summary>
    public class TokenIssuance
    {
        public string TokenIssuer { get; set; } = "";
        public string TokenAudience { get; set; } = "";
    }
}
