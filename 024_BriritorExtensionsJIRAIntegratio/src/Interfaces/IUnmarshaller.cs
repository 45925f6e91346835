/*
 * Mirrors IMarshaller in shape and variance: Unmarshall turns one input into one result.
 */
namespace Briritor.Extensions.JIRAIntegration.Interfaces
{
    public interface IUnmarshaller<in TInput, out TReturn>
    {
        TReturn Unmarshall(TInput input);
    }
}
