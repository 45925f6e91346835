#if !NETCOREAPP
namespace System.Linq;

using System.Collections.Generic;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>Enumerable.Chunk</c> and
/// <c>Enumerable.DistinctBy</c>, which the core calls; newer frameworks ship them.
/// </summary>
internal static class EnumerableChunkDistinctBy
{
    public static IEnumerable<TSource[]> Chunk<TSource>(this IEnumerable<TSource> source, int size)
    {
        if (size < 1)
            throw new ArgumentOutOfRangeException(nameof(size));
        var chunk = new List<TSource>(size);
        foreach (var item in source)
        {
            chunk.Add(item);
            if (chunk.Count == size)
            {
                yield return chunk.ToArray();
                chunk.Clear();
            }
        }
        if (chunk.Count > 0)
            yield return chunk.ToArray();
    }

    public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
    {
        var seen = new HashSet<TKey>();
        foreach (var item in source)
        {
            if (seen.Add(keySelector(item)))
                yield return item;
        }
    }
}
#endif
