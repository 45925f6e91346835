/*
 * String helpers used when building SQL text. They replace parameter names for MS SQL (@ prefix)
 * and Oracle (: prefix), cut length, give a default for blank input and strip the parameter
 * prefix. They also parse enums with a zero fallback, escape quotes and LIKE wildcards, and write
 * references as a parenthesised SQL list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using QuanoLix;

namespace AlfaCore.Extensions;

public static class StringExtensions
{
    public static string SafeReplaceMsSql(
        this string input,
        string find,
        string replace,
        bool matchWholeWord)
    {
        // With matchWholeWord, "@id" becomes the pattern \@\bid\b, so "@id" is replaced but "@idx"
        // is not. find is used as a regular expression exactly as given.
        var findPattern = find.StartsWith("@")
            ? @"\@\b" + find[1..] + @"\b"
            : @"\b" + find + @"\b";
        // Without matchWholeWord the raw find is the pattern, so "@id" also matches inside "@idx".
        string pattern = matchWholeWord ? findPattern : find;
        return Regex.Replace(input, pattern, replace);
    }

    public static string SafeReplaceOracle(
        this string input,
        string find,
        string replace,
        bool matchWholeWord)
    {
        // Same rule as the MS SQL version, with ":" as the prefix, for example ":id" becomes
        // \:\bid\b.
        var findPattern = find.StartsWith(":")
            ? @"\:\b" + find[1..] + @"\b"
            : @"\b" + find + @"\b";
        string pattern = matchWholeWord ? findPattern : find;
        return Regex.Replace(input, pattern, replace);
    }

    public static string LimitLength(this string input, int maxLength)
    {
        // For example, "abcdef" with maxLength 3 gives "abc", and a string already within the
        // limit is returned unchanged.
        return input.Length <= maxLength
            ? input
            : input[..maxLength];
    }

    public static string EnsureNotEmpty(this string input)
    {
        // Null, empty and whitespace-only input all become "Not Set".
        if (string.IsNullOrWhiteSpace(input) || string.IsNullOrEmpty(input)) return "Not Set";
        return input;
    }

    public static string GetParamNameWithoutDbIdentifier(this string input)
    {
        // Only one leading prefix character is removed, so "@p" becomes "p".
        return input.StartsWith("@") || input.StartsWith(":")
            ? input[1..]
            : input;
    }

    //Parses string to given type, if not parsible returns zero. Usage: var alertType = strAlertType.ParseEnum<AlertType>();
    public static TEnum ParseEnum<TEnum>(this string item, bool ignorecase = false) where TEnum : struct
    {
        var res = new TEnum();
        // Input that cannot be parsed gives default(TEnum), which for an enum is its zero value.
        return Enum.TryParse(item, ignorecase, out res)
            ? res
            : new TEnum();
    }

    public static string EscapeSqlString(this string source)
    {
        ArgumentNullException.ThrowIfNull(source);
        return source.Replace("'", "''");
    }

    public static string EscapeSqlLikeString(this string source)
    {
        ArgumentNullException.ThrowIfNull(source);
        var sb = new System.Text.StringBuilder(source);

        // "[" is escaped before "_" and "%", so the brackets added for those are not escaped
        // again. For example, "a_b" becomes "a[_]b" and not "a[[]_]b".
        return sb
            .Replace("'", "''")
            .Replace("[", "[[]")
            .Replace("_", "[_]")
            .Replace("%", "[%]")
            .ToString();
    }

    public static string ToSqlArray(this IEnumerable<AlfaReference> src)
    {
        // Each reference is formatted by ToSqlString and joined with commas, for example "(x,y)".
        // An empty sequence gives "()".
        return $"({string.Join(",", src.Select(el => el.ToSqlString()))})";
    }
}
