using System;

namespace QuanoLix.Utilities
{
    /// <summary>
    /// Null-safe tests of a string's value that the callers write as extension methods.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>True for null and for the empty string.</summary>
        public static bool IsEmptyOrNull(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>True when the string holds more than white space.</summary>
        public static bool HasContent(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>True when the string is neither null nor empty.</summary>
        public static bool IsDefined(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }
}
