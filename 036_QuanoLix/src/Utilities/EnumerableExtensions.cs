using System.Collections.Generic;

namespace QuanoLix.Utilities
{
    /// <summary>
    /// Turns single values into sequences, so that one item can be passed where a sequence is
    /// expected or be chained with Concat and Append.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>A sequence holding the one item (also when it is null).</summary>
        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// The items of an array as a sequence (an array stands for its items, not for one item);
        /// null gives an empty sequence.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this T[] items)
        {
            if (items == null)
                yield break;
            foreach (T item in items)
                yield return item;
        }

        /// <summary>
        /// Splits the sequence into consecutive chunks of aSize items in their order; the last
        /// chunk holds the rest (callers pass the result on in IN-list sized pieces or as x,y pairs).
        /// </summary>
        public static IEnumerable<List<T>> ChunksOf<T>(this IEnumerable<T> items, int aSize)
        {
            if (aSize <= 0)
                throw new System.ArgumentOutOfRangeException(nameof(aSize));
            List<T> chunk = new List<T>(aSize);
            foreach (T item in items)
            {
                chunk.Add(item);
                if (chunk.Count == aSize)
                {
                    yield return chunk;
                    chunk = new List<T>(aSize);
                }
            }
            if (chunk.Count > 0)
                yield return chunk;
        }
    }
}
