/*
 * Builds sample JSON for a Newtonsoft JsonSchema by walking it recursively. Objects get one
 * property per schema property, named with its first letter lowered. Arrays get one element per
 * item schema. Scalar types get fixed placeholder values. A per-thread set of schemas currently
 * being expanded stops a schema that contains itself from recursing forever.
 */
using AlfaCore;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.APIIntegration
{
    /// <summary>
    /// Used for JSON sample generation
    /// </summary>
    public class JsonSchemaSampleGenerator
    {
        public JsonSchemaSampleGenerator() { }

        /// <summary>
        /// ThreadStatic gives each thread its own set, and a field initializer would run on only
        /// one thread, so the getter creates the set lazily.
        /// </summary>
        [ThreadStatic]
        private static HashSet<JsonSchema> _inProgress;

        private static HashSet<JsonSchema> InProgress
        {
            get { return _inProgress ?? (_inProgress = new HashSet<JsonSchema>()); }
        }

        /// <summary>
        /// Generates a sample JSON token for the given schema
        /// </summary>
        /// <param name="schema">Schema</param>
        /// <returns>Generated JToken</returns>
        public static JToken Generate(JsonSchema schema)
        {
            switch (schema.Type)
            {
                case (JsonSchemaType.Object):
                    var obj = new JObject();

                    // Add returns false when this schema is already being expanded further up the
                    // call stack, so a self-referencing schema yields an empty object at that
                    // depth.
                    if (schema.Properties != null && InProgress.Add(schema))
                    {
                        try
                        {
                            foreach (var property in schema.Properties)
                            {
                                obj.Add(
                                    new JProperty(TranslateNameToJson(property.Key),
                                    Generate(property.Value)));
                            }
                        }
                        finally
                        {
                            // Removing in finally, even if generation throws, lets sibling
                            // properties that reuse this schema still expand and leaves the set
                            // empty for the next call on this thread.
                            InProgress.Remove(schema);
                        }
                    }

                    return obj;

                case (JsonSchemaType.Array):
                    var array = new JArray();

                    if (schema.Items != null && InProgress.Add(schema))
                    {
                        try
                        {
                            foreach (var item in schema.Items)
                            {
                                array.Add(Generate(item));
                            }
                        }
                        finally
                        {
                            InProgress.Remove(schema);
                        }
                    }
                    
                    return array;

                case (JsonSchemaType.String):
                    return new JValue("sample");
                
                case (JsonSchemaType.Float):
                    return new JValue(1.0);

                case (JsonSchemaType.Integer):
                    return new JValue(1L);

                case (JsonSchemaType.Boolean):
                    return new JValue(false);

                case (JsonSchemaType.Null):
                    return JValue.CreateNull();
            }

            // A type value that matches none of the cases, such as a combination of flags, returns
            // null.
            return null;
        }

        public static string TranslateNameToJson(string name)
        {
            // Only the first character is lowered, using the current culture; a null or empty name
            // throws.
            return name.Substring(0, 1).ToLower() + name.Substring(1);
        }

    }
}
