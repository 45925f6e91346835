namespace Briritor.Extensions.CommandCentralDataImport.Interfaces
{
    /// <summary>
    /// Turns an input of type TInput into a result of type TReturn.
    /// </summary>
    public interface IUnmarshaller<TInput, TReturn>
    {
        TReturn Unmarshall(TInput input);
    }
}
