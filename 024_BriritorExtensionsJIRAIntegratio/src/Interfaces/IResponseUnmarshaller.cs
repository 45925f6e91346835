namespace Briritor.Extensions.JIRAIntegration.Interfaces
{
    /// <summary>
    /// Reads the answer of one call, stored in the file at the given path (or, for errors, passed
    /// as text), into its response object.
    /// </summary>
    public interface IResponseUnmarshaller<out TResponse>
    {
        TResponse Unmarshall(string filePath);
    }
}
