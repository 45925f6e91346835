using Briritor.Extensions.CommandCentralDataImport.Data;

namespace Briritor.Extensions.CommandCentralDataImport.Interfaces
{
    /// <summary>
    /// Builds the REST request named by requestName from the connection settings of the context.
    /// </summary>
    public interface ICommandCentralRequestFactory
    {
        ICommandCentralRestRequest Create(string requestName, ImportContext context);
    }
}
