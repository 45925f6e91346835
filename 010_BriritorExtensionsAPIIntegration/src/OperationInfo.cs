/*
 * Groups an OpenAPI operation with its REST method, resource name, JSON body, schema, schema type
 * and operation id.
 */
using Microsoft.OpenApi.Models;
using Newtonsoft.Json.Linq;

namespace Briritor.Extensions.APIIntegration
{
    public class OperationInfo
    {

        public OpenApiOperation Operation;
        public RestMethod Method;
        public string Reource;
        public JToken Body;
        public OpenApiSchema Schema;
        public string SchemaType;
        public string OperationId;

    }
}
