// Stand-in for Microsoft.Owin.CookieOptions and SameSiteMode (not served by NuGet): how a response
// cookie is written.
using System;

namespace Microsoft.Owin
{
    public enum SameSiteMode
    {
        None,
        Lax,
        Strict
    }

    public class CookieOptions
    {
        public CookieOptions()
        {
            Path = "/";
        }

        public string Domain { get; set; }

        public string Path { get; set; }

        public DateTime? Expires { get; set; }

        public bool Secure { get; set; }

        public bool HttpOnly { get; set; }

        /// <summary>Null writes no SameSite attribute.</summary>
        public SameSiteMode? SameSite { get; set; }
    }
}
