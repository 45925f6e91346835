namespace Briritor.Extensions.CommandCentralDataImport.Interfaces
{
    /// <summary>
    /// Chooses the importer for the export record type T.
    /// </summary>
    public interface IDataImporterFactory
    {
        IDataImporter<T> Create<T>(ICommandCentralClient client, string dataConnectionName) where T : IBriritorData;
    }
}
