/*
 * Gathers JSON helpers built on Newtonsoft.Json: JSON–XML conversion, deep copy, string escaping,
 * and serialize/deserialize methods whose settings must match. Text written by SerializeObject
 * with bIncludeObjectType has to be read with bObjectTypesIncluded so the $type entries are used.
 * Deserialization runs through AlfaShouldDeserializeContractResolver. WriteJson and ReadJson hand
 * AlfaJsonWriter and AlfaJsonReader to objects that serialize themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix.Cryptography;
using Newtonsoft.Json;

namespace QuanoLix;

public class JsonUtils
{
    public static string ConvertFromXmlToJson(string xml)
    {
        var xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(xml);

        string jsonText = JsonConvert.SerializeXmlNode(xmlDoc);
        return jsonText;
    }

    public static XmlDocument ConvertFromJsonToXml(string json)
    {
        try
        {
            // The cleaned text is also what HandleException receives, because json is reassigned
            // before the parse.
            json = json.CleanInvalidXmlCharsEx();
            return JsonConvert.DeserializeXmlNode(json);
        }
        catch (JsonSerializationException)
        {
            // Without a root name, DeserializeXmlNode needs exactly one top-level property, so
            // {"a":1,"b":2} fails here and is retried under an AlfaXmlRoot element.
            return HandleException(json);
        }
        catch (InvalidOperationException)
        {
            return HandleException(json);
        }
    }

    public static T CopyViaSerialization<T>(T source)
    {
        // The copy keeps only what default JSON settings write and read back, and it shares no
        // object references with source.
        string json = JsonConvert.SerializeObject(source);
        return JsonConvert.DeserializeObject<T>(json);
    }

    private static XmlDocument HandleException(string json)
    {
        try
        {
            return JsonConvert.DeserializeXmlNode(json, "AlfaXmlRoot");
        }
        catch (JsonSerializationException)
        {
            // Last resort: the JSON becomes the value of a single JsonData property under
            // AlfaXmlRoot.
            return JsonConvert.DeserializeXmlNode("{\"JsonData\":" + json + "}", "AlfaXmlRoot");
        }
    }


    /// <summary>
    /// Unlike most members here, this is an instance method. The XmlSerializer is built for the
    /// runtime type of anObject.
    /// </summary>
    public string SerializeToXml(Object anObject)
    {
        using (StringWriter sww = new StringWriter())
        {
            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(anObject.GetType());
            xmlSerializer.Serialize(sww, anObject);
            return sww.ToString();
        }
    }

    public T DeserializeFromXml<T>(string aContent)
    {
        using (var stream = new MemoryStream())
        using (var writer = new StreamWriter(stream))
        {
            writer.WriteLine(aContent);
            // Flushing pushes the text into the stream, and the rewind lets the serializer read
            // from its start. Without either, it would find no data.
            writer.Flush();
            stream.Position = 0;
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(stream);
        }
    }

    public static string ToJSONString(string text)
    {
        // see the JSON specification http://json.org for !escape details
        char[] txtChars = text.ToCharArray();
        List<string> buffer = new List<string>();
        // Control characters below 32, other than the five escaped ones, are dropped rather than
        // escaped. For example, the input a"b yields "a\"b" including the outer quotes.
        foreach (char c in txtChars)
        {
            if (c == '\b') buffer.Add(@"\b");
            else if (c == '\t') buffer.Add(@"\t");
            else if (c == '\n') buffer.Add(@"\n");
            else if (c == '\f') buffer.Add(@"\f");
            else if (c == '\r') buffer.Add(@"\r");
            else if (c == '"') buffer.Add("\\" + c);
            else if (c == '\\') buffer.Add("\\" + c);
            else if (c > 31) buffer.Add(c.ToString());
        }
        return "\"" + string.Join("", buffer.ToArray()) + "\"";
    }

    public static string SerializeObject(object anObj, bool bWriteEmptyValues = false, bool bIncludeObjectType = false)
    {
        JsonSerializerSettings settings;
        // WriteEmptyValues nullValueHandling
        // true value is 0
        // false value is 1
        // Ignore is 1
        NullValueHandling nullValueHandling = bWriteEmptyValues ? NullValueHandling.Include : NullValueHandling.Ignore;
        string json;
        if (!bIncludeObjectType)
        {
            // Reference equality makes loop detection compare instances rather than Equals
            // results. Ignore silently leaves out a property that would loop back.
            settings = new JsonSerializerSettings
            {
                NullValueHandling = nullValueHandling,
                EqualityComparer = ReferenceEqualityComparer.Instance,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
        }
        else
        {
            settings = new JsonSerializerSettings
            {
                NullValueHandling = nullValueHandling,
                TypeNameHandling = TypeNameHandling.All,
                EqualityComparer = ReferenceEqualityComparer.Instance,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
        }


        json = JsonConvert.SerializeObject(anObj, Newtonsoft.Json.Formatting.Indented, settings);

        return json;
    }

    public static T DeserializeObject<T>(string json, bool bObjectTypesIncluded = false)
    {
        JsonSerializerSettings settings;
        if (!bObjectTypesIncluded)
        {
            // Nulls in the JSON are skipped, so members keep the values T's constructor set.
            settings = new JsonSerializerSettings
            {
                ContractResolver = AlfaShouldDeserializeContractResolver.Instance,
                NullValueHandling = NullValueHandling.Ignore
            };
        }
        else
        {
            settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                ContractResolver = AlfaShouldDeserializeContractResolver.Instance,
                NullValueHandling = NullValueHandling.Ignore
            };
        }

        return JsonConvert.DeserializeObject<T>(json, settings);
    }

    /// <summary>
    /// Unlike the overload above, this one applies nulls and swallows any exception, returning
    /// false with anObj set to default.
    /// </summary>
    public static bool DeserializeObject<T>(string json, out T anObj, bool bObjectTypesIncluded = false)
    {
        JsonSerializerSettings settings;
        if (!bObjectTypesIncluded)
        {
            settings = new JsonSerializerSettings
            {
                ContractResolver = AlfaShouldDeserializeContractResolver.Instance
            };
        }
        else
        {
            settings = new JsonSerializerSettings
            {

                TypeNameHandling = TypeNameHandling.All,
                ContractResolver = AlfaShouldDeserializeContractResolver.Instance
            };
        }

        try
        {
            anObj = JsonConvert.DeserializeObject<T>(json, settings);
            return true;
        }
        catch
        {
            anObj = default;
            return false;
        }
    }

    /// <summary>
    /// Fills an existing object using default serializer settings. On error it logs and returns
    /// false, and obj may already hold part of the data.
    /// </summary>
    public static bool DeserializeObject(string json, object obj)
    {
        var result = false;
        TextReader reader = null;
        var serializer = new JsonSerializer();
        try
        {
            reader = new StringReader(json);
            serializer.Populate(reader, obj);
            result = true;
        }
        catch (Exception ex)
        {
            LogHelper.WriteError(LogSubjects.System, "JSON Error", ex);
        }
        finally
        {
            reader?.Close();
        }

        return result;
    }

    /// <summary>
    /// With no target type, JSON objects and arrays come back as JObject and JArray.
    /// </summary>
    public static object DeserializeObject(string json)
    {
        return JsonConvert.DeserializeObject(json);
    }

    public static string WriteJson(IAlfaJsonSerializable anObj, MMContent aContent, bool bWriteEmptyValues)
    {
        StringBuilder aStrBuild = new StringBuilder();
        // bWriteEmptyValues goes both to the constructor and to WriteEmptyValues. The text is read
        // only after the using block disposes the writer.
        using (AlfaJsonWriter aWriter = new AlfaJsonWriter(new StringWriter(aStrBuild), aContent, bWriteEmptyValues))
        {
            aWriter.WriteEmptyValues = bWriteEmptyValues;
            anObj.WriteJson(aWriter);
        }

        return aStrBuild.ToString();
    }

    public static void ReadJson(IAlfaJsonSerializable anObj, string json)
    {
        // The reader starts before the first token, so anObj.ReadJson must call Read before
        // inspecting TokenType.
        using (AlfaJsonReader aReader = new AlfaJsonReader(new StringReader(json)))
        {
            anObj.ReadJson(aReader);
        }
    }

}
