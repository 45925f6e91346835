/*
 * Node as received from the source. Every field is a string, so ids, version, status and URL are
 * kept exactly as read, and any parsing is left to the code that uses them.
 */
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.CommandCentralModels
{
    public class Node : ICommandCentralData
    {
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
    }
}
