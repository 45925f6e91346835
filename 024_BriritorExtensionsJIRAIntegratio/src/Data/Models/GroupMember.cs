/*
 * Flat record for one group member under a data connection; Active is a nullable bool, so null
 * stays distinct from false.
 */
namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public class GroupMember
    {
        public string DataConnectionName { get; set; }
        public string GroupName { get; set; }
        public string Name { get; set; }
        public string AccountId { get; set;}
        public string Email { get; set; }
        public string DisplayName { get; set;}
        public bool? Active { get; set; }
        public string TimeZone { get; set;}
    }
}
