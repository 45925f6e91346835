/*
 * Generic contract converting one input into a parsed result of another type.
 */
namespace Briritor.Extensions.AzureIntegration.Interfaces
{
    public interface IUnmarshaller<TInput, TReturn>
    {
        TReturn Unmarshall(TInput input);
    }
}
