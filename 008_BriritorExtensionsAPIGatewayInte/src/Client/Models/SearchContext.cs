/*
 * Builds a search request body that names the entity types to search, optional attribute-keyword
 * pairs for scope, a condition string, the fields to return, and paging by from and size.
 * SearchField supplies the scope pairs, SearchTypes lists the entity type names, and
 * SearchPageSize groups counts for each type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Briritor.Extensions.APIGatewayInterface.Client.Models
{
    public class SearchContext
    {
        public SearchContext() { }

        /// <summary>
        /// Only types lacks a default, so a caller must pass it positionally or by name, and
        /// omitted arguments stay null.
        /// </summary>
        public SearchContext(IList<string> types, IList<SearchField> scope = default(IList<SearchField>), string condition = default(string), IList<string> responseFields = default(IList<string>), int? from = default(int?), int? size = default(int?))
        {
            Types = types;
            Scope = scope;
            Condition = condition;
            ResponseFields = responseFields;
            From = from;
            Size = size;
        }
        /// <summary>
        /// EnumMember values matter only to serializers that honour them; Types is a string list,
        /// so these members have to be turned into strings before they are stored there.
        /// </summary>
        public enum SearchTypes
        {
            [EnumMember(Value = "USER")]
            USER,
            [EnumMember(Value = "GROUP")]
            GROUP,
            [EnumMember(Value = "ASSERTION")]
            ASSERTION,
            [EnumMember(Value = "APPLICATION")]
            APPLICATION,
            [EnumMember(Value = "API")]
            API,
            [EnumMember(Value = "ALIAS")]
            ALIAS,
            [EnumMember(Value = "POLICY")]
            POLICY,
            [EnumMember(Value = "POLICY_ACTION")]
            POLICY_ACTION,
            [EnumMember(Value = "PACKAGE")]
            PACKAGE,
            [EnumMember(Value = "PLAN")]
            PLAN

        }
        public class SearchPageSize
        {
            /// <summary>
            /// These public fields default to 0 until assigned.
            /// </summary>
            public int api, application, policy, package, plan, policy_action;
        }

        [JsonProperty(PropertyName = "types")]
        public IList<string> Types { get; set; }

        [JsonProperty(PropertyName = "scope")]
        public IList<SearchField> Scope { get; set; }

        [JsonProperty(PropertyName = "condition")]
        public string Condition { get; set; }

        [JsonProperty(PropertyName = "responseFields")]
        public IList<string> ResponseFields { get; set; }

        /// <summary>
        /// If From and Size are left null, Json.NET's default null handling still writes them out
        /// as null.
        /// </summary>
        [JsonProperty(PropertyName = "from")]
        public int? From { get; set; }

        [JsonProperty(PropertyName = "size")]
        public int? Size { get; set; }
    }

    public class SearchField
    {
        public SearchField() { }

        public SearchField(string attributeName = default(string), string keyword = default(string))
        {
            AttributeName = attributeName;
            Keyword = keyword;
        }

        [JsonProperty(PropertyName = "attributeName")]
        public string AttributeName { get; set; }

        [JsonProperty(PropertyName = "keyword")]
        public string Keyword { get; set; }
    }
}
