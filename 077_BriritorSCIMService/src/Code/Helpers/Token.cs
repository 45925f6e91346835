namespace Briritor.SCIM.Service.Code.Helpers
{
    /// <summary>
    /// The "Token" settings: which issuer the tokens for the identity provider are made for
    /// (Enabled is "Azure" or "OAuth") and each one's issuer and audience.
    /// </summary>
    public class Token
    {
        public string Enabled { get; set; } = "";
        public TokenIssuance Azure { get; set; }
        public TokenIssuance OAuth { get; set; }
    }
}
