/*
 * Adds typed read helpers to JsonTextReader for objects that parse themselves token by token. The
 * Is* properties test the current token without moving. Each Read* method first advances to the
 * next token and turns a null value into a fixed default.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace QuanoLix;

// Wraps a Newtonsoft.Json.JsonTextReader

public class AlfaJsonReader : JsonTextReader
{
    public AlfaJsonReader(StringReader aReader)
        : base(aReader)
    {
    }

    public AlfaJsonReader(TextReader aReader)
        :base(aReader)
    {

    }
    public bool IsObjectStart
    {
        get { return TokenType == JsonToken.StartObject;}
    }

    public bool IsObjectEnd
    {
        get { return TokenType == JsonToken.EndObject; }
    }

    public bool IsProperty
    {
        get { return TokenType == JsonToken.PropertyName; }
    }

    public bool IsArrayStart
    {
        get { return TokenType == JsonToken.StartArray; }
    }

    public bool IsArrayEnd
    {
         get { return TokenType == JsonToken.EndArray; }
    }

    public string ReadString()
    {
        string aStr = ReadAsString();
        if (string.IsNullOrWhiteSpace(aStr))
            return "";
        return aStr;
    }

    /// <summary>
    /// The value is one comma-separated string, such as "a,b", handed to AlfaStrArray with ',' as
    /// separator. Empty or blank text gives an empty AlfaStrArray.
    /// </summary>
    public AlfaStrArray ReadStringArray()
    {
        string aStr = ReadAsString();
        if (string.IsNullOrWhiteSpace(aStr))
        {
            return new AlfaStrArray();
        }
        return new AlfaStrArray(aStr, ',');
    }

    public bool ReadBool()
    {
        bool? bret = ReadAsBoolean();
        if (bret != null)
            return (bool)bret;
        return false;
    }

    public int ReadInt()
    {
        int? iret = ReadAsInt32();
        if (iret != null)
            return (int)iret;
        // A null integer yields CommonConstants.INT_MIN_VALUE, while a null boolean in ReadBool
        // yields false.
        return CommonConstants.INT_MIN_VALUE;
    }

    public T ReadEnum<T>()
    {
        string str = ReadString();
        // Parsing ignores case. Empty text makes Enum.Parse throw ArgumentException.
        return (T)Enum.Parse(typeof(T), str, true);
    }

    public bool IsValue(string aPropName)
    {
        // Compares the current token's string value, which covers property names, ignoring case in
        // the current culture.
        object o = Value;
        return (o is string) && (string.Equals(aPropName, o.ToString(), StringComparison.CurrentCultureIgnoreCase));
    }
}
