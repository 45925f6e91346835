namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    /// <summary>
    /// Lists the ExpressRoute circuits of a subscription through the management API. Paging as ManagementListRestRequest says.
    /// </summary>
    public class ListOfExpressRouteCircuitsRestRequest : ManagementListRestRequest
    {
        public ListOfExpressRouteCircuitsRestRequest(string subscriptionId, string accessToken) : base(subscriptionId, accessToken)
        {
        }

        protected override string FirstPageUri => string.Format(Constants.RequestUrls.ListOfExpressRouteCircuits, SubscriptionId);
    }
}
