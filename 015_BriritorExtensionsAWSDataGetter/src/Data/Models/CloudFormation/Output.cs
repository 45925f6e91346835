/*
 * Plain key, value and description record for one stack output.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation
{
	public class Output
	{
		public string Description { get; set; }
		public string OutputKey { get; set; }
		public string OutputValue { get; set; }
	}
}
