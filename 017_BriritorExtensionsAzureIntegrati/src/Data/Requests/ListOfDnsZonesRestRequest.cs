namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    /// <summary>
    /// Lists the DNS zones of a subscription through the management API. Paging as ManagementListRestRequest says.
    /// </summary>
    public class ListOfDnsZonesRestRequest : ManagementListRestRequest
    {
        public ListOfDnsZonesRestRequest(string subscriptionId, string accessToken) : base(subscriptionId, accessToken)
        {
        }

        protected override string FirstPageUri => string.Format(Constants.RequestUrls.ListOfDnsZones, SubscriptionId);
    }
}
