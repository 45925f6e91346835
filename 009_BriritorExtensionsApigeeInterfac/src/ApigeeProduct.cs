using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// An API product as the import writes it.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeeProduct : ConnectionInfo
    {
        public string ApprovalType { get; set; }
        public string CreatedBy { get; set; }
        public string CreationDate { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string LastModifiedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public string Name { get; set; }
        public string Quota { get; set; }
        public string QuotaInterval { get; set; }
        public string QuotaTimeUnit { get; set; }
    }
}
