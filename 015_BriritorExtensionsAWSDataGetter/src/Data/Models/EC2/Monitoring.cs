/*
 * Holds only the monitoring state text of an instance.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class Monitoring
    {
        public string State { get; set; }
    }
}
