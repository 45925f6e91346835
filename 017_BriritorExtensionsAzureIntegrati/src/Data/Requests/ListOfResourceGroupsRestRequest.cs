namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    /// <summary>
    /// Lists the resource groups of a subscription through the management API. Paging as ManagementListRestRequest says.
    /// </summary>
    public class ListOfResourceGroupsRestRequest : ManagementListRestRequest
    {
        public ListOfResourceGroupsRestRequest(string subscriptionId, string accessToken) : base(subscriptionId, accessToken)
        {
        }

        protected override string FirstPageUri => string.Format(Constants.RequestUrls.ListOfResourceGroups, SubscriptionId);
    }
}
