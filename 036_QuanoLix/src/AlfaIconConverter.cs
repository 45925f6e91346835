/*
 * Stores an Icon in JSON as a Base64 string of the bytes Icon.Save produces, and rebuilds the Icon
 * from those bytes on read. A JSON null reads back as null.
 */
using System;
using System.Drawing;
using System.IO;
using Newtonsoft.Json;

namespace QuanoLix;

public class AlfaIconConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Icon);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        // Any non-null token must be a Base64 string, or the cast or FromBase64String throws.
        using (MemoryStream stream = new MemoryStream(Convert.FromBase64String((string)reader.Value)))
        {
            return new Icon(stream);
        }
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        Icon icon = (Icon)value;
        using (MemoryStream stream = new MemoryStream())
        {
            icon.Save(stream);
            writer.WriteValue(Convert.ToBase64String(stream.ToArray()));
        }
    }
}
