/*
 * Plain holder for the Arn and Id of an instance's IAM profile, with no parsing.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class IamInstanceProfile
    {
        public string Arn { get; set; }
        public string Id { get; set; }
    }
}
