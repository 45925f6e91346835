using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels
{
    /// <summary>
    /// Runtime component prepared for export, tied to its product, parent component, node and environment.
    /// </summary>
    public class RuntimeComponent : IBriritorData
    {
        public string DataConnectionName { get; set; }

        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string NodeAlias { get; set; }

        public string EnvironmentAlias { get; set; }

        public string Category { get; set; }

        public string ProductId { get; set; }

        public string RuntimeParentId { get; set; }
    }
}
