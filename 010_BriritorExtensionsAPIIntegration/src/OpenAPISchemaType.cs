/*
 * Adds the array type name to the inherited OpenAPI type constants.
 */
using System;

namespace Briritor.Extensions.APIIntegration
{
    public class OpenAPISchemaType : OpenAPIDataType
    {
        public const string Array = "array";
    }
}
