using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A custom attribute of a company.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeeCompanyAttribute : ConnectionInfo
    {
        public string CompanyName { get; set; }
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
    }
}
