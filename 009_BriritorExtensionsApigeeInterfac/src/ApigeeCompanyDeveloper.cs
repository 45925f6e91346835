using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A developer that belongs to a company.
    /// </summary>
    public class ApigeeCompanyDeveloper
    {
        public string CompanyName { get; set; }
        public string DeveloperEmail { get; set; }
    }
}
