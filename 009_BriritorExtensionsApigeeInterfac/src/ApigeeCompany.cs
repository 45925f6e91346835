using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A company as the import writes it.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeeCompany : ConnectionInfo
    {
        public string CreatedBy { get; set; }
        public string CreationDate { get; set; }
        public string LastModifiedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public string Organization { get; set; }
        public string Status { get; set; }
    }
}
