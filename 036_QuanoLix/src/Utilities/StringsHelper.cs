using System;
using System.Collections.Generic;

namespace QuanoLix.Utilities
{
    /// <summary>
    /// Small string helpers shared by the parsers and the presentation layer.
    /// </summary>
    public static class StringsHelper
    {
        /// <summary>True when <paramref name="c"/> is one of the ASCII digits '0' to '9'.</summary>
        public static bool IsAsciiDigit(char c)
        {
            return (uint)(c - '0') <= 9;
        }

        /// <summary>
        /// The full type name of <paramref name="value"/>, or "null" when there is no object; never throws.
        /// </summary>
        public static string GetObjectTypeNameSafe(object value)
        {
            if (value == null)
            {
                return "null";
            }
            Type type = value.GetType();
            return type.FullName ?? type.Name;
        }

        /// <summary>
        /// Parses a comma-separated list of key=value pairs ("a=1, b=2") into a dictionary.
        /// Keys and values are trimmed; entries without '=' or with an empty key are skipped;
        /// a repeated key keeps its last value. Null or blank input gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> GetKeyValueFromCommaSeperatedString(string text)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (string.IsNullOrWhiteSpace(text))
            {
                return result;
            }
            foreach (string part in text.Split(','))
            {
                int pos = part.IndexOf('=');
                if (pos < 0)
                {
                    continue;
                }
                string key = part.Substring(0, pos).Trim();
                if (key.Length == 0)
                {
                    continue;
                }
                result[key] = part.Substring(pos + 1).Trim();
            }
            return result;
        }
    }
}
