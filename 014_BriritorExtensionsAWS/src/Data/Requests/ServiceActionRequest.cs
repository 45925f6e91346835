/*
 * Base class for every request description. It holds what one call needs for sending and signing:
 * service name, endpoint, verb, query parameters, headers, resource path, sub-resources, filters
 * and body. Subclasses fill these fields in SetupRequest, and nothing is populated before that.
 * Parameters and Headers have only getters, but the dictionaries they return can be changed.
 * Subclasses call Parameters.Add, so running SetupRequest twice on one instance throws
 * ArgumentException.
 */
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.AWS.Data.Requests
{
    public abstract class ServiceActionRequest
    {
        private IDictionary<String, String> _parameters = new Dictionary<string, string>();
        private IDictionary<String, String> _headers = new Dictionary<string, string>();
        private string _resourcePath = string.Empty;
        private IList<string> _subResources = new List<string>();
        private IList<Filter> _filters = new List<Filter>();

        private bool _useQueryParameters = false;

        protected abstract string EndpointTemplate { get; }

        public string ServiceName { get; set; }

        public Uri Endpoint { get; set; }

        public bool UseQueryParameters
        {
            get { return _useQueryParameters; }
            set { _useQueryParameters = value; }
        }

        public HttpVerb HttpMethod { get; set; }

        public IDictionary<String, String> Parameters
        {
            get { return _parameters; }
        }

        public IDictionary<String, String> Headers
        {
            get { return _headers; }
        }

        public string ResourcePath
        {
            get { return _resourcePath; }
            set { _resourcePath = value; }
        }

        /// <summary>
        /// Null and empty paths both count as unset.
        /// </summary>
        public bool IsResourcePathSet => !string.IsNullOrEmpty(ResourcePath);

        public IList<string> SubResources => _subResources;

        /// <summary>
        /// Stays null for the GET requests. The Storage Gateway POST requests set it to UTF-8 JSON
        /// bytes.
        /// </summary>
        public byte[] Content { get; set; }

        public IList<Filter> Filters
        {
            get { return _filters; }
            set { _filters = value; }
        }

        /// <summary>
        /// Filters has a setter, so the list can be null, and a null list counts the same as an
        /// empty one.
        /// </summary>
        protected bool IsFiltersSet
        {
            get
            {
                if (Filters == null || Filters.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }

        public abstract HttpResponseType ResponseType { get; }

        public abstract void SetupRequest(String region);
    }
}
