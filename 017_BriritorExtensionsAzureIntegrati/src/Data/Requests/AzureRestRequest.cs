using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Briritor.Extensions.AzureIntegration.Exceptions;
using Briritor.Extensions.AzureIntegration.Interfaces;

namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    /// <summary>
    /// Base for all Azure calls. Management calls carry the subscription (and resource group) and
    /// the bearer token; storage calls sign themselves and use the parameterless constructor.
    /// Execute prepares the request afresh, sends it and hands back the body of the answer; a
    /// failed call throws ImportException.
    /// </summary>
    public abstract class AzureRestRequest : IRestRequest
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        private bool _disposed;

        public string SubscriptionId { get; }

        public string ResourceGroup { get; }

        public string AccessToken { get; }

        public abstract HttpContent Content { get; }

        public abstract IDictionary<string, string> Headers { get; }

        public abstract HttpMethod Method { get; }

        public abstract string Uri { get; set; }

        public abstract IDictionary<string, string> Parameters { get; }

        /// <summary>
        /// The most items one page may hold; unset leaves the service's own page size.
        /// </summary>
        public int? MaxResults { get; set; }

        public bool IsMaxResultsDefined => MaxResults.HasValue;

        /// <summary>
        /// The marker the previous page ended with; unset asks for the first page.
        /// </summary>
        public string NextPageMarker { get; set; }

        public bool IsMarkerDefined => !string.IsNullOrEmpty(NextPageMarker);

        protected AzureRestRequest()
        {
        }

        protected AzureRestRequest(string subscriptionId, string accessToken)
        {
            SubscriptionId = subscriptionId;
            AccessToken = accessToken;
        }

        protected AzureRestRequest(string subscriptionId, string resourceGroup, string accessToken)
            : this(subscriptionId, accessToken)
        {
            ResourceGroup = resourceGroup;
        }

        /// <summary>
        /// Sets the URI, the parameters and the headers (and signs, where the request signs).
        /// </summary>
        public abstract void PrepareRequest();

        /// <summary>
        /// Sends the request and returns the body of the answer, positioned at its start. The
        /// headers and parameters are emptied first, so one instance can be sent again for the
        /// next page.
        /// </summary>
        public Stream Execute()
        {
            Headers.Clear();
            Parameters.Clear();
            PrepareRequest();

            using (var message = new HttpRequestMessage(Method, BuildUri()))
            {
                foreach (var header in Headers)
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                message.Content = Content;

                HttpResponseMessage response;
                try
                {
                    response = _httpClient.SendAsync(message).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    throw new ImportException(ex.Message, ex);
                }
                finally
                {
                    // The content belongs to this request and is released by Dispose.
                    message.Content = null;
                }

                using (response)
                {
                    string body = response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new ImportException(string.Format("{0} {1}: {2} ({3}) {4}", Method, Uri, (int)response.StatusCode, response.ReasonPhrase, body).TrimEnd());
                    }

                    var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(body));
                    return stream;
                }
            }
        }

        /// <summary>
        /// The URI with the parameters appended as its query, after any query it already has.
        /// </summary>
        private string BuildUri()
        {
            if (Parameters.Count == 0)
                return Uri;

            string query = string.Join("&", Parameters.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value)));
            return Uri + (Uri.Contains("?") ? "&" : "?") + query;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing && Content != null)
                Content.Dispose();

            _disposed = true;
        }
    }
}
