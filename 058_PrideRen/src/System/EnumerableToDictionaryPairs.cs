#if !NETCOREAPP
namespace System.Linq;

using System.Collections.Generic;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no parameterless <c>Enumerable.ToDictionary</c>
/// over key/value pairs, which the core calls; newer frameworks ship it. Throws on a repeated key,
/// as the framework method does.
/// </summary>
internal static class EnumerableToDictionaryPairs
{
    public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));
        var result = new Dictionary<TKey, TValue>();
        foreach (var pair in source)
            result.Add(pair.Key, pair.Value);
        return result;
    }

    /// <summary>The same over (key, value) tuples, as <c>Enumerable.ToDictionary</c> on .NET 8 and later.</summary>
    public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<(TKey Key, TValue Value)> source)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));
        var result = new Dictionary<TKey, TValue>();
        foreach (var (key, value) in source)
            result.Add(key, value);
        return result;
    }
}
#endif
