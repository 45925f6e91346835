using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using Newtonsoft.Json;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Base for all tracker calls: the server URL and the credentials sent as basic
    /// authentication. PrepareRequest fills the headers, the query parameters and the JSON content
    /// just before sending, so that members changed after construction (StartAt) are taken in.
    /// </summary>
    public abstract class JiraRestRequest : IRestRequest
    {
        private bool _disposed;

        public string ServerUrl { get; private set; }

        public string Username { get; private set; }

        public string Password { get; private set; }

        public HttpMethod Method { get; protected set; }

        public string Uri { get; protected set; }

        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public HttpContent Content { get; protected set; }

        protected JiraRestRequest(string serverUrl, string username, string password, HttpMethod method)
        {
            ServerUrl = serverUrl == null ? string.Empty : serverUrl.TrimEnd('/');
            Username = username;
            Password = password;
            Method = method;
        }

        /// <summary>
        /// Sets the headers, the parameters and the content. It may be called more than once (for
        /// each page); every call starts afresh.
        /// </summary>
        public virtual void PrepareRequest()
        {
            Headers.Clear();
            Headers["Accept"] = "application/json";
            if (!string.IsNullOrEmpty(Username))
            {
                string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password));
                Headers["Authorization"] = "Basic " + credentials;
            }

            Parameters.Clear();
            AddParameters(Parameters);

            if (Content != null)
                Content.Dispose();
            object body = GetBody();
            Content = body == null ? null : CreateJsonContent(body);
        }

        /// <summary>
        /// Query parameters of the call; none by default.
        /// </summary>
        protected virtual void AddParameters(IDictionary<string, string> parameters)
        {
        }

        /// <summary>
        /// The object written as the JSON body; null for calls without a body.
        /// </summary>
        protected virtual object GetBody()
        {
            return null;
        }

        protected static HttpContent CreateJsonContent(object body)
        {
            string json = JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return new StringContent(json, Encoding.UTF8, "application/json");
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
