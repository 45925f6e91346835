/*
 * A flat record of strings that holds one node together with its platform's details, so it can be
 * exported as a single row.
 */
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels
{
    /// <summary>
    /// Node prepared for export, with the details of its platform added by ImportManager.
    /// </summary>
    public class Node : IBriritorData
    {
        /// <summary>
        /// Name of the data connection the node was read from.
        /// </summary>
        public string DataConnectionName { get; set; }

        /// <summary>
        /// CCPlatform.NodeAlias refers to a node by this value.
        /// </summary>
        public string Alias { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string InstallDir { get; set; }

        public string InstallationType { get; set; }

        public string LocationId { get; set; }

        public string NodeId { get; set; }

        public string Status { get; set; }

        public string StatusDescription { get; set; }

        public string Url { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// These carry CCPlatform's Code, DisplayName and Version, prefixed because Node has its
        /// own Version.
        /// </summary>
        public string PlatformCode { get; set; }

        public string PlatformDisplayName { get; set; }

        public string PlatformVersion { get; set; }

        /// <summary>
        /// The CPU figures stay unparsed strings, as they are in CCPlatform.
        /// </summary>
        public string CpuArchitecture { get; set; }

        public string CpuCores { get; set; }

        public string CpuType { get; set; }

        public string HardwareIds { get; set; }

        public string LatestMeteringTimeStamp { get; set; }

        public string LogicalCpuCores { get; set; }

        public string PhysicalCpuCores { get; set; }
    }
}
