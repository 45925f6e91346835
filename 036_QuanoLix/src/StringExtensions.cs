using System;
using System.Globalization;
using System.Runtime.Caching;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace QuanoLix
{
    public static class StringExtensions
    {
        /// <summary>
        /// There are three alternatives: a low surrogate with no high surrogate before it, a high
        /// surrogate with no low surrogate after it, and a listed set of control and noncharacter
        /// code points. Each matched char becomes one space.
        /// </summary>
        private static readonly Regex _invalidXMLChars = new Regex(
              @"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]"
            + @"|[\uD800-\uDBFF](?![\uDC00-\uDFFF])"
            + @"|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\u000B\uFEFF\uFFFE\uFFFF\u001B]", RegexOptions.Compiled);

        public static string CleanInvalidXmlChars(this string input)
        {
            // Null, empty and whitespace-only input is returned unchanged.
            if (string.IsNullOrWhiteSpace(input))
                return input;

            return _invalidXMLChars.Replace(input, " ");
        }

        public static string CleanInvalidXmlCharsEx(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return input;

            // Decoder1 turns escapes of invalid chars into "#" plus five spaces. The next line
            // blanks that marker when a backslash precedes it. Hex references, then decimal
            // references, are handled before the final regex pass.
            var enc = Decoder1(input);
            // преобразуем escape'ы
            enc = enc.Replace("\\#     ", "       ");
            enc = Decoder2(enc);
            enc = Decoder3(enc);

            enc = _invalidXMLChars.Replace(enc, " ");

            return enc;
        }

        private static readonly Regex _regex = new Regex(@"\\u(?<Value>[a-fA-F0-9]{4})", RegexOptions.Compiled);

        public static string Decoder(string value)
        {
            return _regex.Replace(value, m => "     " + ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
        }

        /// <summary>
        /// Неверные символы зшифровываются в #
        /// </summary>
        public static string Decoder1(string value)
        {
            return _regex.Replace(value, m =>
            {
                // The four hex digits decode to one UTF-16 unit. A valid escape stays as written
                // text and is not decoded.
                if (IsValidXmlString(((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString()))
                    return m.Value;
                else
                    return "#     ";
            });
        }

        private static bool IsValidXmlString(string text)
        {
            try
            {
                // VerifyXmlChars throws on an invalid character, and the catch turns that into
                // false.
                XmlConvert.VerifyXmlChars(text);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only one or two hex digits are accepted, so "&amp;#x10B;" is not matched.
        /// </summary>
        private static readonly Regex _regex2 = new Regex(@"&#x(?<Value>[a-fA-F0-9]{1,2});", RegexOptions.Compiled);

        public static string Decoder2(string value)
        {
            return _regex2.Replace(value, MatchEvaluator);
        }

        private static string MatchEvaluator(Match m)
        {
            string ret = m.Value;
            try
            {
                // Matches from _regex3 have no 'x', so their digits parse as decimal. A match like
                // "&#1F;" then fails to parse, and the catch keeps the original text.
                NumberStyles style = m.Value.IndexOf('x') > 0 ? NumberStyles.HexNumber : NumberStyles.Integer;
                // Only code 8 is blanked, for example "&#x8;" becomes 5 spaces and "&#8;" becomes
                // 4. Every other value stays as it is.
                if (UInt16.Parse(m.Groups["Value"].Value, style) == 8)
                {
                    // символ с кодом 8 мешает вычитыванию контента из RTF в TEXT формат,
                    // поэтому он заменяется на пробелы, чтобы не было смещения данных
                    ret = new string(' ', m.Value.Length); // новая строка = кол-ву пробелов в символе
                }
            }
            catch
            { }
            return ret;
        }

        /// <summary>
        /// Hex letters are accepted here even though MatchEvaluator parses these digits as decimal.
        /// </summary>
        private static readonly Regex _regex3 = new Regex(@"&#(?<Value>[a-fA-F0-9]{1,2});", RegexOptions.Compiled);

        public static string Decoder3(string value)
        {
            return _regex3.Replace(value, MatchEvaluator);
        }

        public static string RemoveInvalidXmlChars(this string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return xml;

            // This stays null until the first dropped char, so input with nothing to drop is
            // returned as the same instance.
            StringBuilder safeVersion = null;

            // Удаляет невалидные символы
            for (int j = 0; j < xml.Length; j++)
            {
                var ch = xml[j];
                // IsXmlChar is false for each surrogate half, so valid surrogate pairs are checked
                // separately and kept; other invalid chars are dropped, and the length shrinks here.
                if (System.Xml.XmlConvert.IsXmlChar(ch))
                    safeVersion?.Append(ch);
                else if (j + 1 < xml.Length && System.Xml.XmlConvert.IsXmlSurrogatePair(xml[j + 1], ch))
                {
                    safeVersion?.Append(ch).Append(xml[j + 1]);
                    j++;
                }
                else if (safeVersion == null)
                {
                    safeVersion = new StringBuilder();
                    // Everything before the first dropped char is copied. That char itself is not
                    // appended.
                    safeVersion.Append(xml.Substring(0, j));
                }
            }

            if (safeVersion == null)
                return xml;

            return safeVersion.ToString();
        }

        public static string TrimEnd(this string str, string remove)
        {
            // Only one trailing occurrence is removed: "abab".TrimEnd("ab") gives "ab".
            if (str.EndsWith(remove))
            {
                str = str.Remove(str.Length - remove.Length, remove.Length);
            }
            return str;
        }

        public static string Replace(this string str, char[] toReplace, char replacingChar)
        {
            // Replacements run in array order, each over the whole string.
            foreach (char c in toReplace)
            {
                str = str.Replace(c, replacingChar);
            }
            return str;
        }
    }
}
