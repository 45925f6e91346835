using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A developer app as the import writes it.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeeApp : ConnectionInfo
    {
        public string AppFamily { get; set; }
        public string AppId { get; set; }
        public string CallbackUrl { get; set; }
        public string CreatedBy { get; set; }
        public string CreationDate { get; set; }
        public string DeveloperId { get; set; }
        public string CompanyName { get; set; }
        public string LastModifiedBy { get; set; }
        public string LastModifiedDate { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
    }
}
