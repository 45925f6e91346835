using System.Linq;
using Microsoft.OpenApi.Models;

namespace Briritor.Extensions.AzureDevOpsInterface
{
    public partial class Utility
    {
        /// <summary>
        /// The JSON Patch path of a work item field: "/fields/" and the field's reference name.
        /// </summary>
        private static string GetPath(string fieldName, OpenApiSchema property)
        {
            return "/fields/" + fieldName;
        }

        /// <summary>
        /// The parameter that names the object an operation works on (its first path parameter):
        /// a row that holds its value updates that object, any other row creates one. Null when
        /// the operation has none.
        /// </summary>
        public static OpenApiParameter GetUniqueKeyProperty(OpenApiOperation operation)
        {
            return operation?.Parameters?.FirstOrDefault(p => p.In == ParameterLocation.Path);
        }
    }
}
