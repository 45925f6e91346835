using System;
using Newtonsoft.Json;

namespace AlfaCore
{
    /// <summary>
    /// OAuth token returned by the Microsoft identity platform for Graph calls. The member names
    /// follow the JSON fields of the token response, so the response deserializes directly.
    /// </summary>
    public class TeamsToken
    {
        /// <summary>
        /// Seconds taken off the lifetime, so that a token is renewed before it expires during a
        /// call.
        /// </summary>
        private const int ExpiryMarginSeconds = 60;

        public string token_type { get; set; } = "";

        public string scope { get; set; } = "";

        /// <summary>Lifetime in seconds, counted from <see cref="CreationDate"/>.</summary>
        public int expires_in { get; set; }

        public string access_token { get; set; } = "";

        public string refresh_token { get; set; } = "";

        /// <summary>Local time at which the token was received.</summary>
        public DateTime CreationDate { get; set; } = DateTime.Now;

        /// <summary>
        /// True when there is an access token and its lifetime, less a minute, has not run out.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(access_token))
            {
                return false;
            }
            return DateTime.Now < CreationDate.AddSeconds(expires_in - ExpiryMarginSeconds);
        }
    }
}
