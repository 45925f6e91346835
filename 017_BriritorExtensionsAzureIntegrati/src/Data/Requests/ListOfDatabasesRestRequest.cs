namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    /// <summary>
    /// Lists the databases of one SQL server, found by its resource group, through the management API. Paging as ManagementListRestRequest says.
    /// </summary>
    public class ListOfDatabasesRestRequest : ManagementListRestRequest
    {
        private readonly string _serverName;

        public ListOfDatabasesRestRequest(string serverName, string serverResourceGroup, string subscriptionId, string accessToken) : base(subscriptionId, serverResourceGroup, accessToken)
        {
            _serverName = serverName;
        }

        protected override string FirstPageUri => string.Format(Constants.RequestUrls.ListOfDatabasesInServer, SubscriptionId, ResourceGroup, _serverName);
    }
}
