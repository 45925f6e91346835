/*
 * Holds one stack parameter; UsePreviousValue stays null unless it is set.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation
{
	public class Parameter
	{
		public string ParameterKey { get; set; }
		public string ParameterValue { get; set; }
		public bool? UsePreviousValue { get; set; }
	}
}
