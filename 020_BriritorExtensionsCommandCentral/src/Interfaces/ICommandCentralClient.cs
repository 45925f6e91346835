namespace Briritor.Extensions.CommandCentralDataImport.Interfaces
{
    /// <summary>
    /// Sends one request to the Command Central server and returns the parsed reply.
    /// </summary>
    public interface ICommandCentralClient
    {
        ICommandCentralResponse Execute();
    }
}
