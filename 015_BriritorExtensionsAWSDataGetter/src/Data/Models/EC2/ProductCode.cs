/*
 * Holds one product code and its type as plain strings.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class ProductCode
    {
        public string Code { get; set; }
        public string Type { get; set; }
    }
}
