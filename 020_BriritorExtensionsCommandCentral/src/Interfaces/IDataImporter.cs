namespace Briritor.Extensions.CommandCentralDataImport.Interfaces
{
    /// <summary>
    /// Reads one page through its client and turns the server records into export records of type T.
    /// </summary>
    public interface IDataImporter<T>
    {
        IImportResponse<T> Import();
    }
}
