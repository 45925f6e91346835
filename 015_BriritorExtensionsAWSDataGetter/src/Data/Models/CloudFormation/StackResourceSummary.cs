/*
 * Flat record for one stack resource, the item type collected by ListStackResourcesData. Every
 * field, the timestamp included, is kept as a string.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation
{
	public class StackResourceSummary
	{
		public string StackId { get; set; }
		public string LastUpdatedTimestamp { get; set; }
		public string LogicalResourceId { get; set; }
		public string PhysicalResourceId { get; set; }
		public string ResourceStatus { get; set; }
		public string ResourceStatusReason { get; set; }
		public string ResourceType { get; set; }
	}
}
