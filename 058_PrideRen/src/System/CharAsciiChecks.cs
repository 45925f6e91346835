#if !NETCOREAPP
namespace System;

/// <summary>
/// Declared locally because .NET Framework 4.8 lacks char.IsAsciiLetter and
/// char.IsAsciiLetterOrDigit, which newer frameworks ship: ASCII letters are 'A'-'Z' and 'a'-'z',
/// ASCII digits '0'-'9'.
/// </summary>
internal static class CharAsciiChecks
{
    extension(char)
    {
        public static bool IsAsciiLetter(char c) => (uint)((c | 0x20) - 'a') <= 'z' - 'a';

        public static bool IsAsciiLetterOrDigit(char c) => char.IsAsciiLetter(c) || (uint)(c - '0') <= 9;
    }
}
#endif
