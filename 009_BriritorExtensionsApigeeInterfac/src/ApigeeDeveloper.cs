using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A developer as the import writes it.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeeDeveloper : ConnectionInfo
    {
        public string CreatedBy { get; set; }
        public string CreationDate { get; set; }
        public string LastModifiedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public string Organization { get; set; }
        public string Status { get; set; }
        public string DeveloperId { get; set; }
    }
}
