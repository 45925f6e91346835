using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A developer that belongs to a company.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeeCompanyDeveloper : ConnectionInfo
    {
        public string CompanyName { get; set; }
        public string DeveloperEmail { get; set; }
    }
}
