using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;

namespace QuanoLix.Utilities
{
    /// <summary>
    /// Parser that allows processing a .NET composite format string
    /// </summary>
    public sealed class FormatStringParser
    {       
        /// <summary>
        /// Parses a format string
        /// </summary>
        /// <param name="format">The target format string to process</param>
        /// <returns>The sequence of parsed tokens for <paramref name="format"/></returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="format"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="FormatException">
        /// Thrown if <paramref name="format"/> is not in a valid format.
        /// </exception>
        /// <remarks>
        /// This method can be used to pre-emptively parse a format string, and obtain all literal
        /// segments mixed with the expression needed to format each value argument. It is useful
        /// when manually processing a format string to construct an interpolated string, that
        /// should combine the raw segments of text and formatted arguments inline, without relying
        /// on composing the format string with arguments (eg. for performance reasons).
        /// </remarks>
        public static IList<(string?, int, int, string?)> Parse(string format)
        {
            ArgumentNullException.ThrowIfNull(format, nameof(format));

            if (!TryParse(format, out IList<(string?, int, int, string?)>? parsingResult))
            {
                throw new FormatException("Format string is not valid.");
            }

            return parsingResult;
        }
        
        /// <summary>
        /// Tries to parse a format string
        /// </summary>
        /// <param name="format">The target format string to process</param>
        /// <param name="parsingResult">The sequence of parsed tokens for <paramref name="format"/></param>
        /// <returns>Whether or not <paramref name="format"/> was a valid format</returns>
        public static bool TryParse(string? format, [NotNullWhen(true)] out IList<(string?, int, int, string?)>? parsingResult)
        {
            if (format is not null)
            {
                var segments = new List<(string?, int, int, string?)>();

                if (TryParseLiterals(format, segments))
                {
                    parsingResult = segments.ToArray();
                    return true;
                }
            }

            parsingResult = null;
            return false;
        }
        
        /// <summary>
        /// Tries to parse all literals in the target format
        /// </summary>
        /// <param name="format">The source format <see cref="ReadOnlySpan{T}"/></param>
        /// <param name="segments">The target <see cref="List{T}"/> to write parsed segments</param>
        /// <returns>Whether or not the input format was a valid composite format</returns>
        private static bool TryParseLiterals(ReadOnlySpan<char> format, List<(string?, int, int, string?)> segments)
        {
            var stringBuilder = new StringBuilder(256);
            int i = 0;

            while (true)
            {
                ReadOnlySpan<char> slice = format.Slice(i);
                int j = slice.IndexOfAny('{', '}');

                if (j < 0)
                {
                    _ = stringBuilder.Append(slice);
                    segments.Add((stringBuilder.ToString(), -1, 0, null));

                    return true;
                }

                _ = stringBuilder.Append(slice.Slice(0, j));

                i += j;

                char c = format[i];

                if (!TryReadNextChar(format, ref i, out char next))
                {
                    return false;
                }

                if (c == next)
                {
                    _ = stringBuilder.Append(next);
                    i++;
                }
                else
                {
                    if (c != '{')
                    {
                        return false;
                    }

                    segments.Add((stringBuilder.ToString(), -1, 0, null));
                    stringBuilder.Length = 0;
                    int alignment = 0;
                    string? itemFormat = null;

                    int index = next - '0';

                    if (index is < 0 or >= 10)
                    {
                        return false;
                    }

                    if (!TryReadNextChar(format, ref i, out next))
                    {
                        return false;
                    }

                    if (next != '}')
                    {
                        while (StringsHelper.IsAsciiDigit(next))
                        {
                            index = (index * 10) + next - '0';
                            if (!TryReadNextChar(format, ref i, out next))
                            {
                                return false;
                            }
                        }

                        while (next == ' ')
                        {
                            if (!TryReadNextChar(format, ref i, out next))
                            {
                                return false;
                            }
                        }

                        if (next == ',')
                        {
                            do
                            {
                                if (!TryReadNextChar(format, ref i, out next))
                                {
                                    return false;
                                }
                            }
                            while (next == ' ');

                            int sign = 1;
                            if (next == '-')
                            {
                                sign = -1;

                                if (!TryReadNextChar(format, ref i, out next))
                                {
                                    return false;
                                }
                            }

                            alignment = next - '0';
                            if (alignment is < 0 or >= 10)
                            {
                                return false;
                            }

                            if (!TryReadNextChar(format, ref i, out next))
                            {
                                return false;
                            }

                            while (StringsHelper.IsAsciiDigit(next))
                            {
                                alignment = (alignment * 10) + next - '0';
                                if (!TryReadNextChar(format, ref i, out next))
                                {
                                    return false;
                                }
                            }

                            alignment *= sign;

                            while (next == ' ')
                            {
                                if (!TryReadNextChar(format, ref i, out next))
                                {
                                    return false;
                                }
                            }
                        }

                        if (next != '}')
                        {
                            if (next != ':')
                            {
                                return false;
                            }

                            int itemFormatSpanStartIndex = i;

                            while (true)
                            {
                                if (!TryReadNextChar(format, ref i, out c))
                                {
                                    return false;
                                }

                                if (c == '}')
                                {
                                    break;
                                }

                                if (c == '{')
                                {
                                    return false;
                                }
                            }

                            itemFormatSpanStartIndex++;
                            itemFormat = format.Slice(itemFormatSpanStartIndex, i - itemFormatSpanStartIndex).ToString();
                        }
                    }

                    i++;

                    segments.Add((null, index, alignment, itemFormat));
                }
            }
        }

        /// <summary>
        /// Try to read the next <see langword="char"/> in a target span
        /// </summary>
        /// <param name="format">The input format <see cref="ReadOnlySpan{T}"/></param>
        /// <param name="pos">The current position in the input <see cref="ReadOnlySpan{T}"/></param>
        /// <param name="nextChar">The resulting <see langword="char"/> value</param>
        /// <returns>Whether or not the characted was read correctly</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool TryReadNextChar(ReadOnlySpan<char> format, ref int pos, out char nextChar)
        {
            pos++;

            // End of format string reached, and invalid escape sequence found.
            if ((uint)pos >= (uint)format.Length)
            {
                nextChar = '\0';

                return false;
            }

            nextChar = format[pos];
            
            return true;
        }
    }
}
