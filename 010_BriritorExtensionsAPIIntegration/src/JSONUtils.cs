using AlfaCore;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.APIIntegration
{
    /// <summary>
    /// Utility methods used for creating a json from a schema
    /// </summary>
    public partial class JSONUtils
    {
        /// <summary>
        /// Given a schema, constructs the JSON according to the properties defined on the schema.
        /// </summary>
        /// <param name="schema">the schema that you wish to convert</param>
        /// <param name="generateDefaultValue">If true, will assign default values to the various properties while constructing</param>
        /// <returns>a JToken of the created object</returns>
        public static JToken ConstructJsonFromSchema(OpenApiSchema schema, bool generateDefaultValue = false)
        {
            return Generate(schema, generateDefaultValue);
        }

        /// <summary>
        /// Converts a def_name to json name
        /// </summary>       
        /// <returns>Formatted string</returns>
        public static string TranslateNameToJson(string name)
        {
            // The first character is lowered and the rest is kept as is. A null or empty name throws,
            // because Substring(0, 1) needs at least one character.
            return name.Substring(0, 1).ToLowerInvariant() + name.Substring(1);
        }

        /// <summary>
        /// Get the ADIF_Datatype based on the token type provided.
        /// </summary>
        /// <param name="type">The token type</param>
        /// <returns>The related ADIF_DataType</returns>
        public static ADIF_DataType GetADIFDataType(JTokenType type)
        {
            // Guid values are stored as strings. Any other kind, such as Object, Array, Null, Uri
            // or TimeSpan, falls through to ADIF_UNKNOWN.
            if (type == JTokenType.String)
                return ADIF_DataType.String;
            else if (type == JTokenType.Float)
                return ADIF_DataType.Real;
            else if (type == JTokenType.Integer)
                return ADIF_DataType.Integer;
            else if (type == JTokenType.Boolean)
                return ADIF_DataType.Boolean;
            else if (type == JTokenType.Date)
                return ADIF_DataType.Date;
            else if (type == JTokenType.Guid)
                return ADIF_DataType.String;

            return ADIF_DataType.None;
        }

        /// <summary>
        /// Finds all JToken of type name in a give JToken container.
        /// </summary>
        /// <param name="containerToken">The JToken to scope the search, should generally be the root.</param>
        /// <param name="name">Name of the JToken you are looking for.</param>
        /// <returns></returns>
        public static List<JToken> FindTokens(JToken containerToken, string name)
        {
            List<JToken> matches = new List<JToken>();
            FindTokens(containerToken, name, matches);
            return matches;
        }

        /// <summary>
        /// Recursive function to help find tokens.
        /// </summary>
        /// <param name="containerToken">JToken to perform the search on.</param>
        /// <param name="name">Name of the JToken you are looking for.</param>
        /// <param name="matches">List of results to return.</param>
        private static void FindTokens(JToken containerToken, string name, List<JToken> matches)
        {
            // The search is depth-first. A matching property's value is added before its own
            // descendants are searched, so nested matches follow their parent. Primitive tokens
            // end the recursion.
            if (containerToken.Type == JTokenType.Object)
            {
                foreach (JProperty child in containerToken.Children<JProperty>())
                {
                    // Names are compared exactly and case-sensitively.
                    if (child.Name == name)
                    {
                        matches.Add(child.Value);
                    }
                    FindTokens(child.Value, name, matches);
                }
            }
            else if (containerToken.Type == JTokenType.Array)
            {
                foreach (JToken child in containerToken.Children())
                {
                    FindTokens(child, name, matches);
                }
            }
        }
    }
}
