using QuanoLix;

namespace Briritor.Extensions.JIRAIntegration.Interfaces
{
    /// <summary>
    /// Reads one object from a reader that stands on the object's start.
    /// </summary>
    public interface IObjectUnmarshaller<out TObject>
    {
        TObject Unmarshall(AlfaJsonReader reader);
    }
}
