/*
 * Stores string keys mapped to string values on top of DictionaryBase. The typed members forward
 * to the inner Dictionary, and the override hooks reject any non-string key or value with a
 * translated ArgumentException. DictionaryBase runs these hooks during add, set and remove, before
 * the change reaches the underlying table.
 */
using System;
using System.Collections;
using AlfaCore;

namespace AlfaDesign.ExternalSource;

internal class ColumnDescriptionCollection : DictionaryBase
{
    public string this[string key]
    {
        // A missing key makes the inner Hashtable return null, and casting null to string gives
        // null rather than an exception.
        get => (string)Dictionary[key];
        set => Dictionary[key] = value;
    }

    public ICollection Keys => Dictionary.Keys;

    public ICollection Values => Dictionary.Values;

    /// <summary>
    /// Adding a key that already exists throws ArgumentException from the underlying Hashtable.
    /// </summary>
    public void Add(string key, string value)
    {
        Dictionary.Add(key, value);
    }

    public bool Contains(string key)
    {
        return Dictionary.Contains(key);
    }

    public void Remove(string key)
    {
        Dictionary.Remove(key);
    }

    protected override void OnInsert(object key, object? value)
    {
        if (key.GetType() != typeof(string))
        {
            throw new ArgumentException(Tr.Translate("Key must be of type String."), "key");
        }

        // The string check uses the exact runtime type.
        if (value!.GetType() != typeof(string))
        {
            throw new ArgumentException(Tr.Translate("Value must be of type String."), "value");
        }
    }

    protected override void OnRemove(object key, object? value)
    {
        if (key.GetType() != typeof(string))
        {
            throw new ArgumentException(Tr.Translate("Key must be of type String."), "key");
        }
    }

    protected override void OnSet(object key, object? oldValue, object? newValue)
    {
        if (key.GetType() != typeof(string))
        {
            throw new ArgumentException(Tr.Translate("Key must be of type String."), "key");
        }

        if (newValue!.GetType() != typeof(string))
        {
            throw new ArgumentException(Tr.Translate("The new value must be valid for the property type String."),
                "newValue");
        }
    }

    /// <summary>
    /// DictionaryBase calls this before the add, set and remove hooks, so those hooks check the
    /// same things a second time.
    /// </summary>
    protected override void OnValidate(object key, object? value)
    {
        if (key.GetType() != typeof(string))
        {
            throw new ArgumentException(Tr.Translate("Key must be of type String."), "key");
        }

        if (value!.GetType() != typeof(string))
        {
            throw new ArgumentException(Tr.Translate("Value must be of type String."), "value");
        }
    }
}
