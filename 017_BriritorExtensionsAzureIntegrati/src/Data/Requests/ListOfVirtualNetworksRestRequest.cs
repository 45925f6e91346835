namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    /// <summary>
    /// Lists the virtual networks of a subscription through the management API. Paging as ManagementListRestRequest says.
    /// </summary>
    public class ListOfVirtualNetworksRestRequest : ManagementListRestRequest
    {
        public ListOfVirtualNetworksRestRequest(string subscriptionId, string accessToken) : base(subscriptionId, accessToken)
        {
        }

        protected override string FirstPageUri => string.Format(Constants.RequestUrls.ListOfVirtualNetworksInSubscription, SubscriptionId);
    }
}
