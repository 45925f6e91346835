/*
 * One environment-to-node link, pairing an environment alias with a node alias as plain strings.
 */
namespace Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels
{
    public class EnvironmentsNodesRelation
    {
        public string EnvironmentAlias { get; set; }

        public string NodeAlias { get; set; }
    }
}
