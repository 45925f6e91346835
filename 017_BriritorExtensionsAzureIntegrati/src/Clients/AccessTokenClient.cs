/*
 * Gets an access token through the base client's request-and-parse path and caches the token with
 * its expiry. Later calls return the cache until that instant passes, whatever request they pass
 * in.
 */
using System;
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Unmarshallers;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    public class AccessTokenClient : AzureClient, IAccessTokenClient
    {
        private DateTimeOffset _tokenExpiresOn;

        private string _accessToken;

        /// <summary>
        /// The default expiry is the earliest representable instant, so the first call always
        /// counts as expired.
        /// </summary>
        protected bool IsTokenExpired => DateTimeOffset.UtcNow > _tokenExpiresOn;

        public AccessTokenClient(string tempDir) : base(tempDir)
        {
        }

        public string GetAccessToken(AccessTokenRestRequest request)
        {
            // Request a new access token if we haven't requested one yet or if the existing one has expired
            if (!IsTokenExpired)
            {
                return _accessToken;
            }

            var unmarshaller = AccessTokenJsonUnmarshaller.Instance;
            var response = ExecuteRequest(request, unmarshaller);
            // ExpiresOn is read as whole Unix seconds. A non-numeric value throws before either
            // cached field changes.
            _tokenExpiresOn = DateTimeOffset.FromUnixTimeSeconds(long.Parse(response.AccessToken.ExpiresOn));
            _accessToken = response.AccessToken.Value;

            return _accessToken;
        }
    }
}
