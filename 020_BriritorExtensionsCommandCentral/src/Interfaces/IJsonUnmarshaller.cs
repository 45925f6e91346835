namespace Briritor.Extensions.CommandCentralDataImport.Interfaces
{
    /// <summary>
    /// Marks an unmarshaller that reads a JSON reply saved to a file; each one also implements
    /// IUnmarshaller&lt;string, ICommandCentralResponse&gt;, taking the file path.
    /// </summary>
    public interface IJsonUnmarshaller
    {
    }
}
