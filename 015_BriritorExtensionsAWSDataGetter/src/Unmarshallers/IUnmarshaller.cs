/*
 * Generic one-method contract for converting an InputType into a RerutnType.
 */
namespace Briritor.Extensions.AWSDataGetter.Unmarshallers
{
    public interface IUnmarshaller<RerutnType, InputType>
    {
        RerutnType Unmarshall(InputType input);
    }
}
