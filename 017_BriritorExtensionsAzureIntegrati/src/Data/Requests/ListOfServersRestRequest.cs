namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    /// <summary>
    /// Lists the SQL servers of a subscription through the management API. Paging as ManagementListRestRequest says.
    /// </summary>
    public class ListOfServersRestRequest : ManagementListRestRequest
    {
        public ListOfServersRestRequest(string subscriptionId, string accessToken) : base(subscriptionId, accessToken)
        {
        }

        protected override string FirstPageUri => string.Format(Constants.RequestUrls.ListOfServersInSubscription, SubscriptionId);
    }
}
