/*
 * Reads a JSON array as List<T> and loads its items into an AlfaObjectArray. Writing hands the
 * value back to the serializer.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuanoLix;

public class AlfaObjectArrayConverter<T> : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {

        return (objectType == typeof(AlfaObjectArray));
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        List<T> arrResult = serializer.Deserialize<List<T>>(reader);
        // When the serializer supplies an existing AlfaObjectArray, the items are added to it and
        // that instance is returned.
        AlfaObjectArray aoa = (existingValue as AlfaObjectArray) ?? new AlfaObjectArray(arrResult.Count);
        aoa.AddRange(arrResult);
        return aoa;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, value);
    }
}
