namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Token returned by a REST server's sign-in call. Authorization is the header value that later
    /// calls send, the token type and the key joined by a space (for example "bearer 0a1b..."),
    /// and Service is the server the token belongs to.
    /// </summary>
    public class RestClientToken
    {
        public RestClientToken(string aService, string aTokenType, string aTokenKey)
        {
            Service = aService ?? "";
            TokenType = aTokenType ?? "";
            TokenKey = aTokenKey ?? "";
        }

        public string Service { get; }

        public string TokenType { get; }

        /// <summary>
        /// The bare token, as the server's release path expects it.
        /// </summary>
        public string TokenKey { get; }

        public string Authorization
        {
            get
            {
                return string.IsNullOrEmpty(TokenType) ? TokenKey : TokenType + " " + TokenKey;
            }
        }
    }
}
