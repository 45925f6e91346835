/*
 * Platform details for one node, keyed by NodeAlias. CPU counts, hardware ids and the latest
 * metering timestamp are kept as strings, so a value such as a core count must be parsed before
 * any arithmetic.
 */
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.CommandCentralModels
{
    public class Platform : ICommandCentralData
    {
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
