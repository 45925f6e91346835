/*
 * Runtime component as filled by ListOfRuntimeComponentsJsonUnmarshaller. That class writes one
 * copy per listed environment, each with its own EnvironmentAlias and the other fields copied.
 */
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.CommandCentralModels
{
    public class RuntimeComponent : ICommandCentralData
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string NodeAlias { get; set; }

        public string EnvironmentAlias { get; set; }

        public string Category { get; set; }

        public string ProductId { get; set; }

        public string RuntimeParentId { get; set; }
    }
}
