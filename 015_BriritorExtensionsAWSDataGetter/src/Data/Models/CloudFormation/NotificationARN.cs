/*
 * Holds one notification ARN string; the empty constructor lets XmlSerializer create instances.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation
{
	public class NotificationARN
	{
		public NotificationARN()
		{
		}

		public NotificationARN(string value)
		{
			Value = value;
		}

		public string Value { get; set; }
	}
}
