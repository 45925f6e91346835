using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels
{
    /// <summary>
    /// Platform prepared for export; NodeAlias names the node it belongs to, and the CPU figures stay strings.
    /// </summary>
    public class CCPlatform : IBriritorData
    {
        public string DataConnectionName { get; set; }

        public string NodeAlias { get; set; }

        public string Code { get; set; }

        public string DisplayName { get; set; }

        public string Version { get; set; }

        public string CpuArchitecture { get; set; }

        public string CpuCores { get; set; }

        public string CpuType { get; set; }

        public string HardwareIds { get; set; }

        public string LatestMeteringTimeStamp { get; set; }

        public string LogicalCpuCores { get; set; }

        public string PhysicalCpuCores { get; set; }
    }
}
