using System.Globalization;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;

namespace Briritor.Extensions.APIIntegration
{
    public static partial class Extensions
    {
        /// <summary>
        /// The default value of the parameter's schema as text (invariant culture); null when it
        /// has none.
        /// </summary>
        public static string GetDefaultValue(this OpenApiParameter parameter)
        {
            if (parameter?.Schema?.Default is IOpenApiPrimitive primitive)
            {
                object value = primitive.GetType().GetProperty("Value")?.GetValue(primitive);
                return value == null ? null : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return null;
        }
    }
}
