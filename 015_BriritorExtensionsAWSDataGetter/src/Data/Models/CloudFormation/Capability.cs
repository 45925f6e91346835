/*
 * Holds one capability string; the parameterless constructor leaves Value null, and the other
 * constructor sets it.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation
{
    public class Capability
    {
        public string Value { get; set; }

        public Capability()
        {
            
        }
        public Capability(string value)
        {
            Value = value;
        }
    }
}
