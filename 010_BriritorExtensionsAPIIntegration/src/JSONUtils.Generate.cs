/*
 * Builds a sample JSON token from an OpenAPI schema by recursing through allOf parts, array items
 * and object properties. Leaves become null, or, when defaults are requested, the schema default
 * or a placeholder chosen by type.
 */
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json.Linq;

namespace Briritor.Extensions.APIIntegration
{
    public partial class JSONUtils
    {
        /// <summary>
        /// The JSON that a schema describes: an object with each property, an array with one item,
        /// a primitive as its default value (the schema's default or the type's empty value) when
        /// generateDefaultValue is set, else null.
        /// </summary>
        private static JToken Generate(OpenApiSchema schema, bool generateDefaultValue)
        {
            if (schema == null)
            {
                return JValue.CreateNull();
            }
            // A pure composition (allOf with no own properties) becomes its parts merged with
            // JObject.Merge; a part that does not yield an object, such as a primitive, is
            // dropped.
            if (schema.AllOf != null && schema.AllOf.Count > 0 && schema.Properties.Count == 0)
            {
                JObject merged = new JObject();
                foreach (OpenApiSchema part in schema.AllOf)
                {
                    if (Generate(part, generateDefaultValue) is JObject partObject)
                    {
                        merged.Merge(partObject);
                    }
                }
                return merged;
            }
            switch (schema.Type)
            {
                case OpenAPISchemaType.Array:
                    // An array always gets exactly one sample item; with no Items schema that item
                    // is null.
                    return new JArray(Generate(schema.Items, generateDefaultValue));
                case OpenAPISchemaType.Object:
                // An untyped schema that has properties is treated as an object; an object type
                // without properties yields {}.
                case null when schema.Properties.Count > 0:
                    JObject obj = new JObject();
                    foreach (var property in schema.Properties)
                    {
                        obj.Add(property.Key, Generate(property.Value, generateDefaultValue));
                    }
                    return obj;
            }
            if (!generateDefaultValue)
            {
                return JValue.CreateNull();
            }
            if (schema.Default is IOpenApiPrimitive primitive)
            {
                // The Value property is read by reflection, so any primitive kind works; for
                // example, an integer default of 5 yields 5.
                object value = primitive.GetType().GetProperty("Value")?.GetValue(primitive);
                return value == null ? JValue.CreateNull() : new JValue(value);
            }
            switch (schema.Type)
            {
                case OpenAPISchemaType.Bool:
                    return new JValue(false);
                case OpenAPISchemaType.Integer:
                case OpenAPISchemaType.Number:
                    return new JValue(0);
                // String, unknown and missing types fall back to an empty string.
                default:
                    return new JValue(string.Empty);
            }
        }
    }
}
