/*
 * Stores string values encrypted in JSON through AlfaSymmetricCryptographyManager and decrypts
 * them on read. With toEncrypt false, both directions pass the value through unchanged.
 */
using System;
using System.Diagnostics;
using QuanoLix.Cryptography;
using Newtonsoft.Json;

namespace QuanoLix;

public class AlfaEncryptingJsonConverter : JsonConverter
{
    private readonly bool _toEncrypt;

    public AlfaEncryptingJsonConverter(bool toEncrypt = true)
    {
        _toEncrypt = toEncrypt;
    }

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof (string);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
        JsonSerializer serializer)
    {
        var valueAsString = reader.Value as string;
        if (!_toEncrypt)
        {
            return reader.Value;
        }

        try
        {
            return AlfaSymmetricCryptographyManager.DecryptDataFromString(valueAsString);
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.Message);
            // A value that fails to decrypt is logged through Trace and comes back as an empty
            // string, so deserialization goes on.
            return string.Empty;
        }        
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // CanConvert admits only strings, so the cast holds. The encrypted text is written as an
        // ordinary JSON string.
        var valueAsString = (string) value;
        if (!_toEncrypt)
        {
            serializer.Serialize(writer, valueAsString);
            return;
        }
        var result = AlfaSymmetricCryptographyManager.EncryptDataToString(valueAsString);
        serializer.Serialize(writer, result);
    }
}
