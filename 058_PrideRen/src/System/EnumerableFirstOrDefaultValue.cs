#if !NETCOREAPP
namespace System.Linq;

using System.Collections.Generic;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>Enumerable.FirstOrDefault</c> overload
/// that takes the value to return when nothing matches, which the core calls; newer frameworks
/// ship it.
/// </summary>
internal static class EnumerableFirstOrDefaultValue
{
    public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate, TSource defaultValue)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));
        if (predicate == null)
            throw new ArgumentNullException(nameof(predicate));
        foreach (var item in source)
        {
            if (predicate(item))
                return item;
        }
        return defaultValue;
    }
}
#endif
