namespace Briritor.Extensions.CommandCentralDataImport.Interfaces
{
    /// <summary>
    /// A record as read from the Command Central server; importers cast it to the model type of
    /// their request.
    /// </summary>
    public interface ICommandCentralData
    {
    }
}
