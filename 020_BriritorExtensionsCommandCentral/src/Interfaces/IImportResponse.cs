namespace Briritor.Extensions.CommandCentralDataImport.Interfaces
{
    /// <summary>
    /// One imported page of export records, with the paging state of the reply it came from.
    /// </summary>
    public interface IImportResponse<T>
    {
        List<T> Data { get; }

        bool NextPageAvailable { get; set; }

        int NextStartPage { get; set; }
    }
}
