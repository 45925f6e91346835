using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A custom attribute of a company.
    /// </summary>
    public class ApigeeCompanyAttribute
    {
        public string CompanyName { get; set; }
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
    }
}
