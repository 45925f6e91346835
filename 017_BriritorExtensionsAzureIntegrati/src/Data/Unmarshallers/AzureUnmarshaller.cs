/*
 * Base class for unmarshallers that turn an input string into T, with a helper for reading
 * resource ids.
 */
using Briritor.Extensions.AzureIntegration.Interfaces;

namespace Briritor.Extensions.AzureIntegration.Data.Unmarshallers
{
	public abstract class AzureUnmarshaller<T> : IAzureUnmarshaller<T>
	{
		private const int RESOURCE_GROUP_PART = 4;

		public abstract T Unmarshall(string input);

		protected string GetResourceGroupFromId(string id)
		{
			// For "/subscriptions/s1/resourceGroups/rg1/providers/x", splitting on '/' gives "",
			// "subscriptions", "s1", "resourceGroups", "rg1", so index 4 yields "rg1"; an id with
			// fewer than five parts throws.
			return id.Split('/')[RESOURCE_GROUP_PART];
		}
	}
}
