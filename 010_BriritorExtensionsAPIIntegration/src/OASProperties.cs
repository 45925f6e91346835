/*
 * Property keys for an operation id, parameters and path, each with a caption translated at class
 * initialization; only the operation id key differs from its caption text.
 */
using static Briritor.Extensions.Helpers.ExtensionsTr;

namespace Briritor.Extensions.APIIntegration
{
    public class OASProperties
    {
        public static readonly string OperationIdCap = "Operation Id".Translate();
        public static readonly string ParametersCap = "Parameters".Translate();
        public static readonly string PathCap = "Path".Translate();

        public const string OperationId = "operationId";
        public const string Parameters = "Parameters";
        public const string Path = "Path";

    }
}
