/*
 * Result of one parsed page: the records read, whether a next page exists, and the start value for
 * that page. Data is created empty and cannot be replaced, only filled.
 */
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.Responses
{
    public class CommandCentralResponse : ICommandCentralResponse
    {
        private List<ICommandCentralData> _data = new List<ICommandCentralData>();

        public List<ICommandCentralData> Data => _data;

        public bool NextPageAvailable { get; set; }

        public int NextStartPage { get; set; }
    }
}
