/*
 * Path segments for the API Gateway REST interface, rooted at basePath "/rest/apigateway". The
 * transaction constants already carry their operation suffix, "_count" or "_search". The api and
 * policyAPIs constants share the same segment "apis".
 */
namespace Briritor.Extensions.APIGatewayInterface.Client.Models
{
    public static class APIPath
    {
        public const string basePath = "/rest/apigateway";
        public const string search = "search";
        public const string count = "_count";
        public const string policyActions = "policyActions";
		public const string transactions = "transactionalEvents/_count";
		public const string transactionDetails = "transactionalEvents/_search";
        public const string plans = "plans";
		public const string packages = "packages";
		public const string application = "applications";
        public const string api = "apis";
        public const string policyAPIs = "apis";
        public const string policies = "policies";
        public const string documents= "documents";
        
    }
}
