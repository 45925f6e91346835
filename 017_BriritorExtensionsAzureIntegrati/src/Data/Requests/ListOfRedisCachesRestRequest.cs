namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    /// <summary>
    /// Lists the Redis caches of a subscription through the management API. Paging as ManagementListRestRequest says.
    /// </summary>
    public class ListOfRedisCachesRestRequest : ManagementListRestRequest
    {
        public ListOfRedisCachesRestRequest(string subscriptionId, string accessToken) : base(subscriptionId, accessToken)
        {
        }

        protected override string FirstPageUri => string.Format(Constants.RequestUrls.ListOfRedisCaches, SubscriptionId);
    }
}
