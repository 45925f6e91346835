namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// The sign-in call of a REST client. Its Authorization holds the sign-in text the server
    /// expects (for a password grant "grant_type=password&amp;username=...&amp;password=..."), which
    /// RestClient.GetToken sends as the form-encoded body; the answer carries the token.
    /// </summary>
    public class RestClientMethodInfo_GetToken : RestClientMethodInfo
    {
        public RestClientMethodInfo_GetToken(string aService, RestMethodTypes aMethodType, string anUrl)
        {
            Service = aService ?? "";
            MethodType = aMethodType;
            Url = anUrl ?? "";
            ContentType = "application/x-www-form-urlencoded";
        }
    }
}
