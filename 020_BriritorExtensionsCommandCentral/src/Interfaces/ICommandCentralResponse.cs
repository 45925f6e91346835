namespace Briritor.Extensions.CommandCentralDataImport.Interfaces
{
    /// <summary>
    /// One page of a server reply; NextStartPage is meaningful only when NextPageAvailable is true.
    /// </summary>
    public interface ICommandCentralResponse
    {
        List<ICommandCentralData> Data { get; }

        bool NextPageAvailable { get; set; }

        int NextStartPage { get; set; }
    }
}
