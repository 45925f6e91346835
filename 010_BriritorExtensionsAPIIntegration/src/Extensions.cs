using Microsoft.OpenApi.Interfaces;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Writers;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Briritor.Extensions.APIIntegration
{
    /// <summary>
    /// Holds a list of extensions for the OpenApi Document being imported for API Integration
    /// </summary>
    public static partial class Extensions
    {
        /// <summary>
        /// Gets a list of TableIDs from the 'x-resource' extensions of this openapi doc
        /// </summary>
        /// <param name="doc"></param>
        /// <returns> list of TableIDs</returns>
        public static List<string> GetXResources(this OpenApiDocument doc)
        {
            // A document without paths yields an empty list rather than throwing.
            if (doc.Paths == null)
                return new List<string>();

            // Only path items carrying an 'x-resource' extension contribute, read as an
            // OpenApiString; one entry per path, in path order, with duplicates kept.
            return doc.Paths
                .Where(s => s.Value.Extensions.TryGetValue("x-resource", out _))
                .Select(x => x.Value.Extensions["x-resource"])
                .Select(s => (s as Microsoft.OpenApi.Any.OpenApiString).Value)
                .ToList();
        }

        /// <summary>
        /// Gets a list of OperationsIDs from the 'x-operation' extensions of this openapi doc
        /// </summary>
        /// <param name="doc"></param>
        /// <returns> list of OperationsIDs</returns>
        public static List<string> GetXOperationIds(this OpenApiDocument doc)
        {
            if (doc.Paths == null)
                return new List<string>();

            // Operations from every path are flattened, and only those whose 'x-operation' string
            // equals the Active enum name exactly (case-sensitive) are kept.
            return doc.Paths
                .Select(s => s.Value)
                .ToList()
                .SelectMany(i => i.Operations.Values)
                .Where(op => op.Extensions.TryGetValue("x-operation", out IOpenApiExtension value) && (value as Microsoft.OpenApi.Any.OpenApiString).Value.Equals(OperationStatus.Active.ToString()))
                .Select(op => op.OperationId)
                .ToList();
        }

        /// <summary>
        /// Gets a list of visible TableIDs from the 'x-resource' extensions of this openapi doc
        /// </summary>
        /// <param name="doc"></param>
        /// <returns>list of visible TableIDs</returns>
        public static List<string> GetXVisibleResources(this OpenApiDocument doc)
        {
            if (doc.Paths == null)
                return new List<string>();

            // Same filter as GetXResources; every remaining path item is known to carry
            // 'x-resource'.
            List<OpenApiPathItem> pathItems = doc.Paths
                .Where(s => s.Value.Extensions.TryGetValue("x-resource", out _))
                .Select(p => p.Value)
                .ToList();

            List<string> tableNames = new List<string>();
            foreach (var opi in pathItems)
            {
                // The lookup result is not checked because the filter above guarantees the key
                // exists.
                opi.Extensions.TryGetValue("x-resource", out IOpenApiExtension value);
                string tableName = (value as Microsoft.OpenApi.Any.OpenApiString).Value;
                tableNames.Add(tableName);
            }

            return tableNames;
        }

        /// <summary>
        /// Gets a string representation of the OpenApiDocument
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static string ToStringValue(this OpenApiDocument doc)
        {
            var stringWriter = new StringWriter();
            var jsonWriter = new OpenApiJsonWriter(stringWriter);
            // The document is written as OpenAPI v3 JSON, whatever version it was read from.
            doc.SerializeAsV3(jsonWriter);

            return stringWriter.GetStringBuilder().ToString();
        }

        /// <summary>
        /// Returns the first OperationType for the given operationId
        /// </summary>
        /// <param name="doc">The OpenApiDocument</param>
        /// <param name="operationId">The OperationId we're looking for</param>
        /// <returns>The OperationType of the given operationID</returns>
        public static OperationType GetOperationType(this OpenApiDocument doc, string operationId)
        {
            // Paths are searched in dictionary order and operations without an id are skipped. If
            // nothing matches, FirstOrDefault returns the enum's zero value rather than signalling
            // absence.
            return doc.Paths
                .Select(s => s.Value)
                .ToList()
                .SelectMany(i => i.Operations)
                .Where(op => op.Value.OperationId != null &&  op.Value.OperationId.Equals(operationId))
                .Select(p => p.Key)
                .FirstOrDefault();
        }

    }
}
