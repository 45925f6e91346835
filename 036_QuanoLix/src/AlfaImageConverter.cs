/*
 * Stores an Image in JSON as a Base64 string of its encoded bytes and decodes it with
 * Image.FromStream on read. A JSON null reads back as null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace QuanoLix;

public class AlfaImageConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Image);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        MemoryStream stream = new MemoryStream(Convert.FromBase64String((string)reader.Value));
        return Image.FromStream(stream);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        try
        {
            Image image = (Image)value;
            using (MemoryStream stream = new MemoryStream())
            {
                // Keeps the image's own format when an encoder exists for it, so a loaded JPEG
                // stays JPEG. An in-memory Bitmap reports MemoryBmp, which has no encoder, so it
                // is saved as PNG.
                image.Save(stream, ImageCodecInfo.GetImageEncoders().Any(c => c.FormatID == image.RawFormat.Guid) ? image.RawFormat : ImageFormat.Png);
                writer.WriteValue(Convert.ToBase64String(stream.ToArray()));
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteError(LogSubjects.System, "ImageConverter.WriteJson: " + ex.Message, ex);
            // A failure is logged and written as null instead of stopping the surrounding
            // serialization.
            writer.WriteNull();
        }

    }
}
