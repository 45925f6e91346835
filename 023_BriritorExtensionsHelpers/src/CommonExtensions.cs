/*
 * Extension helpers for strings, lists, arrays and HTTP requests, plus a generic inclusive Range
 * struct. Most string helpers build on Regex or on each other: GetExcelRangeName and
 * GenerateExcelSheetName chain the character filters with Trunk, and ExtractString reuses
 * ExtractFromString. Nothing is shared between calls. Each helper works only on its inputs, and
 * Range works only on its two bounds.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Briritor.Extensions.Helpers
{
    public static class CommonExtensions
    {
        /// <summary>
        /// Serializes the request's URL, method and headers, without the body, through the
        /// HttpRequest and Header types. Only request.Headers is read, so content headers such as
        /// Content-Type are not included.
        /// </summary>
        public static string ToRawString(this HttpRequestMessage request)
        {
            HttpRequest req = new HttpRequest();
            req.url = request.RequestUri.ToString();
            req.method = request.Method.ToString();

            // Several values of one header are joined with ";" into one string, so an Accept
            // header with two values gives "text/html;application/json".
            Dictionary<string, string> headers = request.Headers.ToDictionary(a => a.Key, a => string.Join(";", a.Value));
            if (headers.Count > 0)
            {
                // Authorization is dropped so credentials do not appear in the output. The count
                // is checked before the removal, so a request whose only header is Authorization
                // gets an empty header list, while a request with no headers leaves header unset.
                headers.Remove("Authorization");
                req.header = new List<Header>();
                foreach (var key in headers.Keys)
                {
                    Header header = new Header();
                    header.key = key;
                    header.value = headers[key];
                    req.header.Add(header);
                }
            }
            return JsonUtils.SerializeObject(req, false, false);
        }

        /// <summary>
        /// True when both lists hold the same elements with the same counts, in any order, by T's
        /// default equality: [1,2,2] and [2,1,2] match, while [1,1,2] and [1,2,2] do not. Two null
        /// lists give false. Each element is counted in both lists, so the cost grows with the
        /// square of the length.
        /// </summary>
        public static bool CompareList<T>(this List<T> lstSource, List<T> lstDst)
        {
            if (lstSource == null || lstDst == null) return false;

            if (lstSource.Count != lstDst.Count) return false;
            foreach (var item in lstSource)
            {
                if (lstSource.Count(x => EqualityComparer<T>.Default.Equals(x, item)) != lstDst.Count(x => EqualityComparer<T>.Default.Equals(x, item))) return false;
            }
            return true;
        }

        public static bool IsNullOrEmpty(this Array array)
        {
            return (array == null) || (array.Length == 0);
        }

        public static bool IsNullOrEmpty(this AlfaStrArray array)
        {
            return (array == null) || (array.Count == 0);
        }

        /// <summary>
        /// Keeps only ASCII letters and digits, so "Año 2-b" becomes "Ao2b".
        /// </summary>
        public static string RemoveNonAlphaNumeric(this string value)
        {
            return Regex.Replace(value, @"[^A-Za-z0-9]+", "");
        }


        public static string RemoveNonAlpha(this string value)
        {
            return Regex.Replace(value, @"[^A-Za-z]+", "");
        }

        /// <summary>
        /// Keeps ASCII letters, spaces and the given characters. Regex.Escape leaves "]" and "-" as
        /// they are, and inside the character class they would end it or form a range, so both are
        /// escaped by hand. With ["-", "_"] the pattern is "[^a-zA-Z \- _]", and "a-b_c1!" becomes
        /// "a-b_c". An empty list keeps letters and spaces only.
        /// </summary>
        public static string RemoveNonAlphaExcept(this string value, List<string> exChars)
        {
            string exChar = string.Join(" ", exChars.Select(c => Regex.Escape(c).Replace("]", @"\]").Replace("-", @"\-")));
            Regex rgx = new Regex("[^a-zA-Z " + exChar + "]");
            return rgx.Replace(value, "");
        }

        public static string RemoveNumericFromStart(this string value)
        {
            return Regex.Replace(value, @"^[0-9]+", string.Empty);
        }

        /// <summary>
        /// Non-alphanumerics are removed before leading digits so that digits split by a separator
        /// are all stripped: "1 2abc" gives "12abc" and then "abc", while the reverse order would
        /// leave "2abc".
        /// </summary>
        public static string GetExcelRangeName(this string value)
        {
            return value.RemoveNonAlphaNumeric().RemoveNumericFromStart();
        }

        /// <summary>
        /// Each string is removed in a single pass, in list order, so a removal can join text into
        /// a new match that stays: "aabb" with ["ab"] gives "ab".
        /// </summary>
        public static string RemoveString(this string value, string[] removeList)
        {
            string result = value;
            foreach (string str in removeList)
            {
                result = result.Replace(str, string.Empty);
            }
            return result;
        }

        /// <summary>
        /// The texts that stand between the start and end markers, in order: "a/{id}/{name}" with
        /// "{" and "}" gives "id", "name".
        /// </summary>
        public static List<string> ExtractFromString(this string value, string start, string end)
        {
            List<string> result = new List<string>();
            int from = 0;
            // A null value gives an empty list. An unmatched start or end stops the scan.
            while (value != null)
            {
                int i = value.IndexOf(start, from, StringComparison.Ordinal);
                if (i < 0)
                    break;
                // The end is searched for only after the start marker, and the next search resumes
                // after that end, so pairs never overlap: "{a{b}}" gives "a{b".
                int j = value.IndexOf(end, i + start.Length, StringComparison.Ordinal);
                if (j < 0)
                    break;
                result.Add(value.Substring(i + start.Length, j - i - start.Length));
                from = j + end.Length;
            }
            return result;
        }

        /// <summary>
        /// The texts that stand between pairs of the given character: "a \"b\" c \"d\"" with '"'
        /// gives "b", "d".
        /// </summary>
        public static List<string> ExtractString(this string value, char delimiter)
        {
            // A lone trailing delimiter is ignored: 'a "b" "c' gives only "b".
            return value.ExtractFromString(delimiter.ToString(), delimiter.ToString());
        }

        /// <summary>
        /// A Unix time in milliseconds, as UTC text in the given format.
        /// </summary>
        public static string UnixTimeToString(this long value, string format)
        {
            // Formats with the current culture: 1500 with "ss.fff" gives "01.500".
            return DateTimeOffset.FromUnixTimeMilliseconds(value).UtcDateTime.ToString(format);
        }

        /// <summary>
        /// Cuts the value to maxLength only when it is longer. A non-blank key then replaces the
        /// last characters, so the result is still maxLength long: "ABCDEFGHIJ" with 6 and "~1"
        /// gives "ABCD~1". Values that are not cut come back untouched, without the key.
        /// </summary>
        public static string Trunk(this string value, int maxLength, string key = null)
        {
            if (value.Length > maxLength)
            {
                value = value.Substring(0, maxLength);
                if (!string.IsNullOrWhiteSpace(key))
                {
                    // Replace the trailing characters with key
                    value = value.Substring(0, value.Length - key.Length) + key;
                }
            }

            return value;
        }


        /// <summary>
        /// Strips the value to ASCII letters and digits and caps it at 30 characters, ending in key
        /// when it is cut. The key is added after the filtering, so its own characters are kept.
        /// </summary>
        public static string GenerateExcelSheetName(this string value, string key = null)
        {
            value = value.RemoveNonAlphaNumeric();
            value = value.Trunk(30, key);

            return value;
        }

        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // A null source makes the lifted comparison false, so the method returns false instead
            // of throwing.
            return source?.IndexOf(toCheck, comp) >= 0;
        }

        public static string BuildString<T>(this IEnumerable<T> self, string delim)
        {
            // Each element is turned into text with ToString, and null elements become empty text.
            return String.Join<T>(delim, self);
        }

        public static string ToTitleCase(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return str;
            }

            var cultureInfo = CultureInfo.InvariantCulture;
            // The capturing group keeps the space and hyphen separators in the split result so
            // that Join can restore them. Other characters do not start a word, so "foo_bar" gives
            // "Foo_bar".
            var words = Regex.Split(cultureInfo.TextInfo.ToLower(str), @"([ -])");
            for (int i = 0; i < words.Length; i++)
            {
                // Skips separators and empty pieces, so "hELLO wORLD-wide" becomes "Hello
                // World-Wide".
                if (words[i].Length > 0 && !Regex.IsMatch(words[i], "^[ -]$"))
                {
                    words[i] = cultureInfo.TextInfo.ToUpper(words[i].Substring(0, 1)) + words[i].Substring(1);
                }
            }

            return string.Join("", words);
        }

        public static T GetPropertyValue<T>(this object obj, string propName)
        {
            // Reads a public instance property by name through reflection. The cast unboxes, so
            // for value types T must be the exact property type: an int property read as long
            // throws InvalidCastException.
            return (T)obj.GetType().GetProperty(propName).GetValue(obj, null);
        }

        /// <summary>
        /// Keeps the first leading and the last trailing characters and puts exactly length X's
        /// between them, however many characters are hidden. "1234567890" with 2, 2, 4 gives
        /// "12XXXX90", and with the default length 0 it gives "1290". Blank input gives null.
        /// </summary>
        public static string Mask(this string value, int first, int last, int length = 0)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            // If the value is shorter than any count, or than first and last together, it is fully replaced by "XXXX".
            if (value.Length < first + last || value.Length < first || value.Length < last || value.Length < length)
            {
                return "XXXX";
            }

            string strFirst = value.Substring(0, first);
            string strLast = value.Substring(value.Length - last, last);
            string strMid = new string('X', length);
            return strFirst + strMid + strLast;
        }

        public static string ReplaceLastOccurrence(this string Source, string Find, string Replace)
        {
            // LastIndexOf(string) compares with the current culture. "a.b.c" with "." and "-"
            // gives "a.b-c".
            int place = Source.LastIndexOf(Find);

            if (place == -1) return Source;

            string result = Source.Remove(place, Find.Length).Insert(place, Replace);
            return result;
        }

        public static string ReplaceNthOccurance(this string obj, string find, string replace, int nthOccurance)
        {
            if (nthOccurance > 0)
            {
                // Find is escaped so it matches literally. Matches are counted left to right
                // without overlap, and nthOccurance is 1-based: "aaaa" with "aa", "X", 2 gives
                // "aaX". A count below 1, or above the number of matches, returns the input
                // unchanged.
                MatchCollection matches = Regex.Matches(obj, Regex.Escape(find));
                if (matches.Count >= nthOccurance)
                {
                    Match match = matches[nthOccurance - 1];
                    return obj.Remove(match.Index, match.Length).Insert(match.Index, replace);
                }
            }

            return obj;
        }
    }

    /// <summary>
    /// A closed interval in which both bounds count as inside.
    /// </summary>
    public struct Range<T> where T : IComparable<T>
    {
        public T Start { get; }
        public T End { get; }

        public Range(T start, T end)
        {
            Start = start;
            End = end;
        }

        public bool Includes(T value)
        {
            // Start 1 and End 5 include 1, 3 and 5 but not 6. If Start is greater than End, no
            // value is included.
            return (Start.CompareTo(value) <= 0) && (End.CompareTo(value) >= 0);
        }

        public bool Includes(Range<T> range)
        {
            // Tests containment, not overlap: [1,5] includes [2,5] but not [4,7].
            return (Start.CompareTo(range.Start) <= 0)
                  && (End.CompareTo(range.End) >= 0);
        }
    }
}
