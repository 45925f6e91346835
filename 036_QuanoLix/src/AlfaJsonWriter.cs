using System;
using System.Collections;
using System.IO;
using Newtonsoft.Json;

namespace QuanoLix;

// wraps a Newtonsoft.Json.JsonTextWriter
public class AlfaJsonWriter : IDisposable
{
    private JsonTextWriter _writer;

    public MMContent Content { get; private set; } = default;
    public bool WriteEmptyValues { get; set; } = false;

    public AlfaJsonWriter(TextWriter aWriter, MMContent aContent, bool bWriteEmptyValue)
    {
        _writer = new JsonTextWriter(aWriter);
        Content = aContent;
    }

    public void Dispose()
    {
        _writer?.Close();
    }

    public void WriteStartObject()
    {
        _writer.WriteStartObject();
    }

    public void WriteEndObject()
    {
        _writer.WriteEndObject();
    }

    public void WriteProperty(string aName, object aVal)
    {
        // we don't write a property if empty if WriteEmptyValues is false but we always write numbers
        if (!WriteEmptyValues)
        {
            if (aVal is string)
            {
                if (string.IsNullOrWhiteSpace(aVal as string))
                    return;
            }
        }
        _writer.WritePropertyName(aName);
        WriteValue(aVal);
    }

    private void WriteValue(object anObj)
    {
        if (anObj is AlfaStrArray)
        {
            AlfaStrArray sa = anObj as AlfaStrArray;
            if ((sa == null) || (sa.Count == 0))
            {
                _writer.WriteValue("");
                return;
            }
            _writer.WriteValue(sa.ToCommaString());
            return;
        }
        _writer.WriteValue(anObj);
    }

    public void WriteObject(string aName, IAlfaJsonSerializable anObj)
    {
        _writer.WritePropertyName(aName);
        anObj.WriteJson(this);
    }

    public void WriteArray(string aName, ICollection anArray)
    {
        ArrayList aList = new ArrayList(anArray);

        _writer.WritePropertyName(aName);
        _writer.WriteStartArray();
        for (int x = 0; x < aList.Count; x++)
        {
            (aList[x] as IAlfaJsonSerializable)?.WriteJson(this);
        }
        _writer.WriteEndArray();
    }

    public void WriteObjectSerialized(string aPropName, object anObj)
    {
        string json = JsonUtils.SerializeObject(anObj, WriteEmptyValues, false);
        _writer.WritePropertyName(aPropName);
        _writer.WriteRawValue(json);
    }
}
