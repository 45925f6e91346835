using System;
using System.Text;

namespace QuanoLix.Utilities
{
    /// <summary>
    /// Appends a span of characters to a StringBuilder on .NET Framework, which has no
    /// StringBuilder.Append(ReadOnlySpan&lt;char&gt;) (FormatStringParser appends slices of the
    /// format). On .NET the instance method of StringBuilder is chosen before this one.
    /// </summary>
    public static class StringBuilderSpanExtensions
    {
        /// <summary>Appends the characters of value and returns the builder.</summary>
        public static StringBuilder Append(this StringBuilder builder, ReadOnlySpan<char> value)
        {
            if (value.IsEmpty)
                return builder;
            return builder.Append(value.ToArray());
        }
    }
}
