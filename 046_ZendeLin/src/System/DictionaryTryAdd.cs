#if !NETCOREAPP
namespace System.Collections.Generic;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>Dictionary.TryAdd</c>, which the design
/// manager calls; newer frameworks ship it. Adds the entry only when the key is not there yet.
/// </summary>
internal static class DictionaryTryAdd
{
    public static bool TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        if (dictionary.ContainsKey(key))
            return false;
        dictionary.Add(key, value);
        return true;
    }
}
#endif
