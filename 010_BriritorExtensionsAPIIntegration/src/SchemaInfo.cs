/*
 * Describes a schema: its OpenAPI reference, type name, the schema itself and whether one is
 * present.
 */
using Microsoft.OpenApi.Models;

namespace Briritor.Extensions.APIIntegration
{
    public class SchemaInfo
    {
        public OpenApiReference SchemaRef { get; set; }
        public string Type { get; set; }
        public OpenApiSchema Schema { get; set; }
        public bool HasSchema { get; set; }
    }
}
