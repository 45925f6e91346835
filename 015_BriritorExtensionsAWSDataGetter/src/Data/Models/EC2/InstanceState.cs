/*
 * Holds an instance state as a nullable numeric code and its name.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class InstanceState
    {
        public int? Code { get; set; }
        public string Name { get; set; }
    }
}
