using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace QuanoLix
{
    /// <summary>
    /// Extension forms of small string helpers: emptiness tests, file names, hashes, streams and
    /// the readable layout of SQL text used in logs and comparisons.
    /// </summary>
    public static class AlfaStringExtensions
    {
        /// <summary>
        /// Main SQL clauses that <see cref="PrettyPrint"/> starts on a new line (longest first, so
        /// that "LEFT OUTER JOIN" is not split at "JOIN").
        /// </summary>
        private static readonly Regex _clauseKeywords = new Regex(
            @"\b(SELECT|FROM|WHERE|GROUP\s+BY|HAVING|ORDER\s+BY|UNION\s+ALL|UNION|INTERSECT|EXCEPT|MINUS|" +
            @"LEFT\s+OUTER\s+JOIN|RIGHT\s+OUTER\s+JOIN|FULL\s+OUTER\s+JOIN|LEFT\s+JOIN|RIGHT\s+JOIN|" +
            @"FULL\s+JOIN|INNER\s+JOIN|CROSS\s+JOIN|JOIN|VALUES|SET)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>True for null and for the empty string.</summary>
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>True when the string is neither null nor empty.</summary>
        public static bool IsNotEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The text with every character that a file name may not hold replaced by an underscore
        /// (see <see cref="Utils.ToValidFileName"/>).
        /// </summary>
        public static string ToValidFileName(this string aFileName)
        {
            return Utils.ToValidFileName(aFileName);
        }

        /// <summary>
        /// SHA-1 hash of the UTF-8 bytes of the text, as 40 lower-case hex digits.
        /// </summary>
        public static string GetSha1Hash(this string aText)
        {
            return Utils.GetSha1Hash(aText);
        }

        /// <summary>
        /// A readable stream over the UTF-8 bytes of the text, positioned at its start. A null
        /// text gives an empty stream.
        /// </summary>
        public static Stream GenerateStreamFromString(this string aText)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(aText ?? string.Empty), false);
        }

        /// <summary>
        /// Lays out a SQL statement for reading: runs of white space outside quoted literals and
        /// quoted identifiers become one blank, and each main clause (SELECT, FROM, WHERE, JOIN,
        /// GROUP BY, ORDER BY, UNION ...) starts a new line. Two statements that differ only in
        /// their white space give the same text. Null gives "".
        /// </summary>
        public static string PrettyPrint(this string aSql)
        {
            if (string.IsNullOrWhiteSpace(aSql))
                return string.Empty;

            StringBuilder result = new StringBuilder(aSql.Length + 16);
            StringBuilder plain = new StringBuilder();
            int i = 0;
            while (i < aSql.Length)
            {
                char c = aSql[i];
                if (c == '\'' || c == '"' || c == '[')
                {
                    // A quoted literal or identifier is copied unchanged; a doubled quote inside
                    // it stands for the quote itself.
                    result.Append(LayOutPlainSql(plain.ToString()));
                    plain.Length = 0;
                    char closing = c == '[' ? ']' : c;
                    int start = i;
                    i++;
                    while (i < aSql.Length)
                    {
                        if (aSql[i] == closing)
                        {
                            if (i + 1 < aSql.Length && aSql[i + 1] == closing)
                            {
                                i += 2;
                                continue;
                            }
                            break;
                        }
                        i++;
                    }
                    int end = Math.Min(i, aSql.Length - 1);
                    result.Append(aSql, start, end - start + 1);
                    i = end + 1;
                }
                else
                {
                    plain.Append(c);
                    i++;
                }
            }
            result.Append(LayOutPlainSql(plain.ToString()));
            return result.ToString().Trim();
        }

        /// <summary>
        /// Collapses the white space of SQL text without quotes and breaks the line before each
        /// main clause keyword.
        /// </summary>
        private static string LayOutPlainSql(string aPart)
        {
            if (aPart.Length == 0)
                return aPart;
            string collapsed = Regex.Replace(aPart, @"\s+", " ");
            return _clauseKeywords.Replace(collapsed, m =>
                Environment.NewLine + Regex.Replace(m.Value.ToUpperInvariant(), @"\s+", " "))
                .Replace(" " + Environment.NewLine, Environment.NewLine);
        }
    }
}
