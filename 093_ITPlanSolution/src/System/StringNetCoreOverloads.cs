namespace System;

/// <summary>
/// Declared locally because .NET Framework 4.8 lacks the string overloads that take one separator
/// string, which the solution calls; newer frameworks ship them and behave the same way.
/// </summary>
internal static class StringNetCoreOverloads
{
    public static string[] Split(this string value, string separator, StringSplitOptions options = StringSplitOptions.None)
    {
        return value.Split(new[] { separator }, options);
    }
}
