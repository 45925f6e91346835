using Briritor.Extensions.CommandCentralDataImport.Data;

namespace Briritor.Extensions.CommandCentralDataImport.Interfaces
{
    /// <summary>
    /// Builds the client for the request named by requestName from the connection settings of the
    /// context.
    /// </summary>
    public interface ICommandCentralClientFactory
    {
        ICommandCentralClient Create(string requestName, ImportContext importContext);
    }
}
