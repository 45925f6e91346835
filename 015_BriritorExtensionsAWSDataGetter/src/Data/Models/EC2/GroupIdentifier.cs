/*
 * Plain pair of a group's id and name, used for the group sets of instances and network
 * interfaces.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class GroupIdentifier
    {
        public string GroupId { get; set; }
        public string GroupName { get; set; }
    }
}
