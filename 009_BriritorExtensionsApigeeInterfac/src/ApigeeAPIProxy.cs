using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// One API proxy revision as the import writes it: the proxy's id, name, revision and history.
    /// </summary>
    public class ApigeeAPIProxy
    {
        public string ApiId { get; set; }
        public string ApiName { get; set; }
        public string ApiRevision { get; set; }
        public string ApiDescription { get; set; }
        public string CreationDate { get; set; }
        public string CreatedBy { get; set; }
        public string LastModifiedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public string ExternalId { get; set; }
        public List<string> DeployedEnvironments { get; set; }
    }
}
