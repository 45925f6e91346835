// Stand-in for Cursively's CursivelyHeaderIsTooLongException (not served by NuGet): only the
// members this product calls.
using System;

namespace Cursively
{
    /// <summary>
    /// Thrown when a column header is longer than the visitor allows.
    /// </summary>
    public class CursivelyHeaderIsTooLongException : Exception
    {
        public CursivelyHeaderIsTooLongException(int maxHeaderLength)
            : base("A CSV header is longer than the maximum of " + maxHeaderLength + " characters.")
        {
            MaxHeaderLength = maxHeaderLength;
        }

        public int MaxHeaderLength { get; }
    }
}
