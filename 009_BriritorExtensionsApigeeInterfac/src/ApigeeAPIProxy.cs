using System.Collections.Generic;
using QuanoLix;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// One API proxy revision as the import writes it: the proxy's id, name, revision and history,
    /// and the repository object it is linked to. The connection it was read through is set on the
    /// ConnectionInfo members.
    /// </summary>
    public class ApigeeAPIProxy : ConnectionInfo
    {
        public string ApiId { get; set; }
        public string ApiName { get; set; }
        public string ApiRevision { get; set; }
        public string ApiDescription { get; set; }
        public string CreationDate { get; set; }
        public string CreatedBy { get; set; }
        public string LastModifiedDate { get; set; }
        public string LastModifiedBy { get; set; }
        /// <summary>
        /// Stereotype of the repository object: the asset type the connection maps proxies to.
        /// </summary>
        public string Type { get; set; }
        public List<string> DeployedEnvironments { get; set; }
        public IEnumerable<string> DisplayEnvironments { get; set; }
        /// <summary>
        /// Set for connections that import each revision as an object of its own.
        /// </summary>
        public bool ConsiderRevision { get; set; }
        /// <summary>
        /// The repository object linked to this proxy, empty when none is.
        /// </summary>
        public AlfaReference AlfaRef { get; set; } = AlfaReference.Empty;

        /// <summary>
        /// Key of the proxy revision in the integration usages: name and revision joined by '|'.
        /// </summary>
        public string ExternalId
        {
            get { return ApiName + "|" + ApiRevision; }
        }

        /// <summary>
        /// Name of the object when each revision is one: name and revision joined by '_'.
        /// </summary>
        public string BriritorDisplayName
        {
            get { return ApiName + "_" + ApiRevision; }
        }
    }
}
