/*
 * Lists the start indexes of non-overlapping matches of search in input using the given
 * comparison; an empty or null search gives an empty list.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.Helpers
{
    public static class AlfaStringExtensions
    {
        public static List<int> StringOccurencesCount(this string input, string search, System.StringComparison strComp = System.StringComparison.CurrentCulture)
        {
            List<int> indexes = new List<int>();
            if (string.IsNullOrEmpty(search))
            {
                return indexes;
            }
            // The next search starts past the match, so "aaaa" with "aa" yields 0 and 2.
            for (int pos = input.IndexOf(search, strComp); pos != -1; pos = input.IndexOf(search, pos + search.Length, strComp))
            {
                indexes.Add(pos);
            }
            return indexes;
        }
    }
}
