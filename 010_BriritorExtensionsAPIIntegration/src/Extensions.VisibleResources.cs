/*
 * Collects the table names that an OpenAPI document's paths declare in an 'x-resource' extension.
 * Only paths offering an operation of the requested type count, and the names are kept in path
 * order.
 */
using Microsoft.OpenApi.Interfaces;
using Microsoft.OpenApi.Models;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.APIIntegration
{
    public static partial class Extensions
    {
        /// <summary>
        /// The visible TableIDs ('x-resource' extensions) of the paths that offer an operation of
        /// the type given.
        /// </summary>
        public static List<string> GetXVisibleResources(this OpenApiDocument doc, OperationType operationType)
        {
            if (doc.Paths == null)
                return new List<string>();

            List<string> tableNames = new List<string>();
            foreach (OpenApiPathItem pathItem in doc.Paths.Values.Where(p => p.Operations.ContainsKey(operationType)))
            {
                // A path without the extension, or whose value is not a string, is skipped;
                // duplicate names across paths are all kept.
                if (pathItem.Extensions.TryGetValue("x-resource", out IOpenApiExtension value) && value is Microsoft.OpenApi.Any.OpenApiString tableName)
                    tableNames.Add(tableName.Value);
            }
            return tableNames;
        }
    }
}
