#if !NETCOREAPP
namespace System.Collections.Generic;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>KeyValuePair.Deconstruct</c>, which the
/// core uses to take dictionary entries apart in foreach loops; newer frameworks ship it.
/// </summary>
internal static class KeyValuePairDeconstruct
{
    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
    {
        key = pair.Key;
        value = pair.Value;
    }
}
#endif
