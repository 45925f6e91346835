/*
 * Environment as received from the source, with its alias, name, description and the aliases of
 * its nodes.
 */
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.CommandCentralModels
{
    public class CCEnvironment : ICommandCentralData
    {
        /// <summary>
        /// Starts as an empty list, so callers can add aliases without a null check.
        /// </summary>
        private List<string> _nodeAliases = new List<string>();

        public string Alias { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public List<string> NodeAliases
        {
            get => _nodeAliases;
            set => _nodeAliases = value;
        }
    }
}
