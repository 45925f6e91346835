using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuanoLix
{
    /// <summary>
    /// Small helpers shared by all parts: search patterns, HTML text, file names, hashes and
    /// value types.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Characters that no file name may hold on any platform the product runs on (the Windows
        /// set; Path.GetInvalidFileNameChars is smaller on Unix).
        /// </summary>
        private static readonly char[] invalidFileNameChars = "<>:\"/\\|?*".ToCharArray();

        /// <summary>
        /// Turns a search pattern with the wildcards * (any text) and ? (one character) into a
        /// regular expression. Other regex characters are escaped and match themselves, except
        /// ^ and $, which callers add on purpose to anchor the pattern. With wholeWordsOnly the
        /// pattern must stand as a whole word.
        /// </summary>
        /// <example>"*test*" becomes ".*test.*", "a.b?" becomes "a\.b.".</example>
        public static string ConvertToRegExPattern(string searchPattern, bool wholeWordsOnly)
        {
            if (searchPattern == null)
                return null;

            StringBuilder sb = new StringBuilder(searchPattern.Length + 8);
            foreach (char c in searchPattern)
            {
                switch (c)
                {
                    case '*':
                        sb.Append(".*");
                        break;
                    case '?':
                        sb.Append('.');
                        break;
                    case '^':
                    case '$':
                        sb.Append(c);
                        break;
                    case '\\':
                    case '.':
                    case '+':
                    case '(':
                    case ')':
                    case '[':
                    case ']':
                    case '{':
                    case '}':
                    case '|':
                    case '#':
                        sb.Append('\\').Append(c);
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }

            if (!wholeWordsOnly)
                return sb.ToString();

            // The anchors stay outside the word boundaries so "^abc$" becomes "^\babc\b$".
            string pattern = sb.ToString();
            string head = pattern.StartsWith("^") ? "^" : string.Empty;
            string tail = pattern.EndsWith("$") && !pattern.EndsWith("\\$") ? "$" : string.Empty;
            pattern = pattern.Substring(head.Length, pattern.Length - head.Length - tail.Length);
            return head + "\\b" + pattern + "\\b" + tail;
        }

        /// <summary>
        /// Replaces every line break (\r\n, \n or \r) with an HTML &lt;br&gt;. The text is not
        /// encoded, so callers encode it first.
        /// </summary>
        public static string ReplaceNewLinesWithHtmlBreaks(string aText)
        {
            if (string.IsNullOrEmpty(aText))
                return aText;

            return aText.Replace("\r\n", "<br>").Replace("\n", "<br>").Replace("\r", "<br>");
        }

        /// <summary>
        /// Replaces every blank with a non-breaking space (&amp;nbsp;), so that HTML keeps runs of
        /// blanks.
        /// </summary>
        public static string ReplaceBlanksWithHtmlNbsp(string aText)
        {
            if (string.IsNullOrEmpty(aText))
                return aText;

            return aText.Replace(" ", "&nbsp;");
        }

        /// <summary>The whole text of a file.</summary>
        public static string ReadFileContent(string aFileName)
        {
            return File.ReadAllText(aFileName);
        }

        /// <summary>
        /// Replaces every character that a file name may not hold (and control characters) with
        /// an underscore.
        /// </summary>
        public static string ToValidFileName(string aFileName)
        {
            if (string.IsNullOrEmpty(aFileName))
                return aFileName;

            char[] platformInvalid = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(aFileName.Length);
            foreach (char c in aFileName)
            {
                bool invalid = char.IsControl(c)
                    || Array.IndexOf(invalidFileNameChars, c) >= 0
                    || Array.IndexOf(platformInvalid, c) >= 0;
                sb.Append(invalid ? '_' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds a file name from a base name, the current local time and an extension, e.g.
        /// "AlfaVoc_1031_20240131_142501.xlsx". The extension may be given with or without dot.
        /// </summary>
        public static string CreateFileNameWithTime(string aBaseName, string anExtension)
        {
            string name = (aBaseName ?? string.Empty) + "_" +
                DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);

            if (string.IsNullOrEmpty(anExtension))
                return name;

            return anExtension.StartsWith(".") ? name + anExtension : name + "." + anExtension;
        }

        /// <summary>
        /// The current local time as a file name suffix, e.g. "20240131_142501" (the time part of
        /// CreateFileNameWithTime).
        /// </summary>
        public static string GetFileNameTimeStampSufix()
        {
            return DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the path of the sub directory aSubDir below aPath and creates it when it does
        /// not exist yet.
        /// </summary>
        public static string CheckCreateDirectory(string aPath, string aSubDir)
        {
            string path = string.IsNullOrEmpty(aSubDir) ? aPath : Path.Combine(aPath, aSubDir);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// SHA-1 hash of the UTF-8 bytes of the text, as 40 lower-case hex digits.
        /// </summary>
        public static string GetSha1Hash(string aText)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(aText ?? string.Empty);
            byte[] hash;
            using (SHA1 sha1 = SHA1.Create())
            {
                hash = sha1.ComputeHash(bytes);
            }

            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        /// <summary>
        /// Whole seconds of a time span (fractions are cut off); 10:00:00 to 10:00:03 gives 3.
        /// </summary>
        public static int ToSeconds(this TimeSpan aSpan)
        {
            return (int)aSpan.TotalSeconds;
        }

        /// <summary>
        /// True for the value types that hold pure numbers: integers, reals, and dates and times
        /// (stored as numbers), with their arrays.
        /// </summary>
        public static bool IsNumericType(AlfaValueType aType)
        {
            switch (aType)
            {
                case AlfaValueType.Integer:
                case AlfaValueType.Real:
                case AlfaValueType.Date:
                case AlfaValueType.DateTime:
                case AlfaValueType.Time:
                case AlfaValueType.POSIX:
                case AlfaValueType.IntegerArray:
                case AlfaValueType.RealArray:
                case AlfaValueType.DateArray:
                case AlfaValueType.DateTimeArray:
                case AlfaValueType.TimeArray:
                    return true;
                default:
                    return false;
            }
        }
    }
}
