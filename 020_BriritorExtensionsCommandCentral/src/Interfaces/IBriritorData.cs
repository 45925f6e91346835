namespace Briritor.Extensions.CommandCentralDataImport.Interfaces
{
    /// <summary>
    /// A record prepared for export, tagged with the data connection it was imported from.
    /// </summary>
    public interface IBriritorData
    {
        string DataConnectionName { get; set; }
    }
}
