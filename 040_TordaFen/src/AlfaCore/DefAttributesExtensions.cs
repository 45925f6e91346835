/*
 * Extension methods on IDefAttributes that pass the object to DefTypes for its kind and container
 * name, and to XmlSerializableUtils for XML text. They also build a technical name by handing the
 * object's Name, eight punctuation characters and '_' to a Replace call.
 */
using QuanoLix;

namespace AlfaCore;

public static class DefAttributesExtensions
{
    public static string GetDefType(this IDefAttributes obj)
    {
        return DefTypes.GetDefType(obj);
    }

    public static string GetDefContainer(this IDefAttributes obj)
    {
        return DefTypes.GetDefContainerName(obj);
    }

    public static string WriteXml(this IDefAttributes obj)
    {
        // The cast throws InvalidCastException when obj does not also implement
        // ITorlafenXmlSerializable.
        return XmlSerializableUtils.WriteXml((IAlfaXmlSerializable)obj);
    }

    public static string GetObjectTechName(this IDefAttributes anObj)
    {
        return anObj.ConvertObjectTechName();
    }

    public static string ConvertObjectTechName(this IDefAttributes anObj)
    {
        var aliveSymbol = new[] { '>', '<', '&', ':', ';', '=', '!', '?' };
        return anObj.Name.Replace(aliveSymbol, '_');
    }
}
