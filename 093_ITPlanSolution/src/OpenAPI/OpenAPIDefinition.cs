/*
 * Data classes shaped for Swagger-style JSON output, with lower-case field names or JsonProperty
 * attributes setting the keys. Operation starts with a single "200" response whose description is
 * the translated "successful operation". Its consumes and produces setters replace null with
 * form-post defaults and with application/json.
 */
using ITPlanSolution.API;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;

namespace ITPlanSolution.OpenAPI
{
    public class Operation
    {
        public IList<String> tags;
        public String summary;
        public String description;
        public String operationId;

        private IList<string> Consumes;

        public IList<string> consumes {
            get
            {
                return Consumes;
            }
            set
            {
                // Assigning null stores the two form content types instead; the backing field
                // stays null until the setter is first called.
                Consumes = value == null
                    ? new List<string>{"application/x-www-form-urlencoded", "multipart/form-data"}
                    : value;
            }
        }

        private IList<string> Produces;

        public IList<string> produces
        {
            get
            {
                return Produces;
            }
            set
            {
                // Assigning null stores application/json instead, and the field stays null if the
                // setter is never used.
                Produces = value == null
                    ? new List<string> { "application/json" }
                    : value;
            }
        }

        public IList<Parameter> parameters;
        public IDictionary<string, Response> responses;
        public IList<string> schemes;
        public bool? deprecated;
        public IList<IDictionary<string, IEnumerable<string>>> security;
        public Dictionary<string, object> vendorExtensions;

        /// <summary>
        /// Every new Operation already holds a "200" response, so adding another "200" with Add
        /// would throw a duplicate-key error.
        /// </summary>
        public Operation()
        {
            responses = new Dictionary<string, Response>();
            Response response = new Response
            {
                Description = SolTr.Translate("successful operation")
            };
            responses.Add("200", response);
        }

    }


    public class Response
    {
        [JsonProperty(PropertyName = "description")]
        public String Description { get; set; }
        [JsonProperty("schema")]
        public Schema schema { get; set; }
        [JsonProperty(PropertyName = "examples")]
        public IDictionary<string, object> Examples { get; set; }
    }

    public class Info
    {
        public string version;
        public string title;
        public string description;
        public string termsOfService;
    }

}
