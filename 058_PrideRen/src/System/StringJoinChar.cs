#if !NETCOREAPP
namespace System;

using System.Collections.Generic;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>string.Join(char, ...)</c> overloads, which
/// the logging configuration calls; newer frameworks ship them. Joins with the one-character string.
/// </summary>
internal static class StringJoinChar
{
    extension(string)
    {
        public static string Join(char separator, params string[] value) => string.Join(separator.ToString(), value);

        public static string Join(char separator, params object[] values) => string.Join(separator.ToString(), values);

        public static string Join<T>(char separator, IEnumerable<T> values) => string.Join(separator.ToString(), values);
    }
}
#endif
