/*
 * Holds the state for requesting one resource: URI and URL, path elements, parameters and the
 * OpenAPI operation, plus paging state carried between page requests, namely page size, start,
 * whether another page exists, page type, continuation tokens and the next page link or path.
 */
using QuanoLix;
using AlfaCore;
using Microsoft.OpenApi;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.APIIntegration
{
    public class ResourceUrl
    {
        public ResourceUrl()
        {
            // PathElements and Parameters start empty, while PageParameters stays null until
            // assigned.
            this.PathElements = new List<RestNode>();
            this.Parameters = new List<RestParameter>();
        }

        public string ResourceUri { get; set; }

        public string Url { get; set; }
        public List<RestNode> PathElements { get; set; }

        public List<RestParameter> Parameters { get; set; }

        public List<RestParameter> PageParameters { get; set; }

        /// <summary>
        /// Defaults are 100 items per page with paging enabled.
        /// </summary>
        public int Size { get; set; } = 100;

        public bool Paging { get; set; } = true;

        public bool HasNext { get; set; }

        public PageType PageType { get; set; }

        public int Start { get; set; }

        public string QContinuationToken { get; set; }

        public string HContinuationToken { get; set; }

        public string NextPageLink { get; set; }

        public string NextPagePath { get; set; }

        public string Path { get; set; }

        public string ResourceName { get; set; }

        public KeyValuePair<OperationType, OpenApiOperation> Operation { get; set; }

    }
}
