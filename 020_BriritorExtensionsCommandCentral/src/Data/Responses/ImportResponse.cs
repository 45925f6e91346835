/*
 * Generic page result: a list of T that is always present, plus the next-page flag and the next
 * start value.
 */
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.Responses
{
    public class ImportResponse<T> : IImportResponse<T>
    {
        private List<T> _data = new List<T>();

        public List<T> Data => _data;

        public bool NextPageAvailable { get; set; }

        public int NextStartPage { get; set; }
    }
}
