/*
 * OpenAPI type names that RestNode.Generate compares with OpenApiSchema.Type to choose sample
 * values.
 */
using System;

namespace Briritor.Extensions.APIIntegration
{
    public class OpenAPIDataType
    {
        public const string Bool = "boolean";
        public const string Number = "number";
        public const string String = "string";
        public const string Integer = "integer";
        public const string Object = "object";
    }
}
