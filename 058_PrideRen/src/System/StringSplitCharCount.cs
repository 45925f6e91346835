#if !NETCOREAPP
namespace System;

/// <summary>
/// Declared locally because .NET Framework 4.8 lacks string.Split(char, int, options), which the
/// core calls to split at most into count parts ("a:b:c".Split(':', 2) gives "a" and "b:c");
/// newer frameworks ship it and behave the same way.
/// </summary>
internal static class StringSplitCharCount
{
    public static string[] Split(this string value, char separator, int count, StringSplitOptions options = StringSplitOptions.None) => value.Split(new[] { separator }, count, options);
}
#endif
