using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels
{
    /// <summary>
    /// Product prepared for export, tied to an environment and a node through their aliases.
    /// </summary>
    public class Product : IBriritorData
    {
        public string DataConnectionName { get; set; }

        public string EnvironmentAlias { get; set; }

        public string NodeAlias { get; set; }

        public string CanonicalId { get; set; }

        public string Code { get; set; }

        public string DisplayName { get; set; }

        public string Group { get; set; }

        public string Id { get; set; }

        public string InstallTime { get; set; }

        public string ParentId { get; set; }

        public string Version { get; set; }
    }
}
