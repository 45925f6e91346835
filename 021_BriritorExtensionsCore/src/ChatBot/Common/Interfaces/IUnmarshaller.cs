/*
 * Declares a generic converter that builds a value of type T from a JSON string.
 */
namespace Briritor.Extensions.Core.ChatBot.Common.Interfaces
{
    public interface IUnmarshaller<T>
    {
        T Unmarshall(string json);
    }
}
