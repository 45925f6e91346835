/*
 * Plain data holders for the MPP integration. MPPResourceDetails ties an MS Project resource to
 * its task assignments and to the matched Briritor resource in AlfaResourceDetails. ServerMPPMeta
 * describes a project listed on a Project Server.
 */
using System.Collections.Generic;
using QuanoLix;

namespace Briritor.Extensions.MPPIntegration
{
    public class MPPResourceDetails
    {
        public int ResID { get; set; }

        public string ResName { get; set; }

        /// <summary>
        /// One entry per task the resource is assigned to, each with its task id and assignment
        /// units.
        /// </summary>
        public List<MPPResourceAssignments> ResTaskAssignments { get; set; }

        public AlfaResourceDetails AlfaResRef { get; set; }

    }

    public class MPPResourceAssignments
    {
        public string ResTaskID { get; set; }

        public double ResAsignUnits { get; set; }
    }

    public class AlfaResourceDetails
    {
        public AlfaReference ResourceRef { get; set; }

        public string ClassName { get; set; }

        public string MPPResourceName { get; set; }

        public int MPPResouerceID { get; set; }
    }

    public class ServerMPPMeta
    {
        public string Name { get; set; }
        
        /// <summary>
        /// Holds a GUID in text form. MPPServerProjectProcessor passes it to Guid.Parse and matches
        /// Name case-insensitively against sub-project file names.
        /// </summary>
        public string Id { get; set; }

        public string ProjectType { get; set; }

        /// <summary>
        /// Dates are kept as strings and are not parsed here.
        /// </summary>
        public string ApprovedStart { get; set; }

        public string ApprovedEnd { get; set; }

        public string CheckOutDescription { get; set; }

        public string CreatedDate { get; set; }

        public string ProjectSiteUrl { get; set; }
        public string ProjectDescription { get; set; }
    }
}
