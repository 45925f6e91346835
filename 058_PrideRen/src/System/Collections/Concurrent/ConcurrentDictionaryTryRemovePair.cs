#if !NETCOREAPP
using System.Collections.Generic;

namespace System.Collections.Concurrent;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>ConcurrentDictionary.TryRemove(KeyValuePair)</c>,
/// which the core calls; newer frameworks ship it. Removes the entry only while the key still maps
/// to the given value (the framework's ICollection&lt;KeyValuePair&gt;.Remove does that atomically).
/// </summary>
internal static class ConcurrentDictionaryTryRemovePair
{
    public static bool TryRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, KeyValuePair<TKey, TValue> item)
    {
        return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Remove(item);
    }
}
#endif
