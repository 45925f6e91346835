#if !NETCOREAPP
namespace System;

/// <summary>
/// Declared locally because .NET Framework 4.8 lacks the string overloads that take one char or one
/// separator string (Split(string), Split(char, options), StartsWith(char) ...), which the core
/// calls; newer frameworks ship them and behave the same way.
/// </summary>
internal static class StringNetCoreOverloads
{
    public static string[] Split(this string value, string separator, StringSplitOptions options = StringSplitOptions.None)
    {
        if (string.IsNullOrEmpty(separator))
            return options == StringSplitOptions.RemoveEmptyEntries && value.Length == 0 ? new string[0] : new[] { value };
        return value.Split(new[] { separator }, options);
    }

    public static string[] Split(this string value, char separator, StringSplitOptions options) => value.Split(new[] { separator }, options);

    public static bool StartsWith(this string value, char c) => value.Length > 0 && value[0] == c;

    public static bool EndsWith(this string value, char c) => value.Length > 0 && value[value.Length - 1] == c;

    public static bool Contains(this string value, char c) => value.IndexOf(c) >= 0;
}
#endif
