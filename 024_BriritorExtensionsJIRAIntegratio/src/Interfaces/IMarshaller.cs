/*
 * Converts one input into one result. TInput is contravariant and TReturn is covariant.
 */
namespace Briritor.Extensions.JIRAIntegration.Interfaces
{
    public interface IMarshaller<in TInput, out TReturn>
    {
        TReturn Marshall(TInput input);
    }
}
