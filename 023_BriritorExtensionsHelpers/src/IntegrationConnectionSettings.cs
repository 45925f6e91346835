/*
 * Two sets of string constants. For APIG, APIP, CS and APIGEE, the IntegrationConnections value is
 * the ExtensionName value plus "_DBConnection". Core and GAI exist only as extension names.
 */
namespace Briritor.Extensions.Helpers
{
    public class IntegrationConnections
    {
        public const string APIG = "APIGateway_DBConnection";
        public const string APIP = "APIPortal_DBConnection";
        public const string CS = "CentraSite_DBConnection";
        public const string APIGEE = "Apigee_DBConnection";
    }

    public class ExtensionName
    {
        public const string APIG = "APIGateway";
        public const string APIP = "APIPortal";
        public const string CS = "CentraSite";
        public const string APIGEE = "Apigee";
        public const string Core = "Core";
        public const string GAI = "GAI";
    }
}
