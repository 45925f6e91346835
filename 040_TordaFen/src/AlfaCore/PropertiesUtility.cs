/*
 * Converts between property-file text and display strings, and loads key=value files into a
 * Hashtable. LoadProperties keeps the lines that checkSyntax accepts, splits each at its first '='
 * and stores the value under the raw key after UnEscapeString. EscapeString works the other way:
 * control characters become backslash escapes and other characters become HTML entities, which
 * EncodeSpecialChars then narrows for quotes. GetSingleUnicodeHex stands apart and renders text as
 * UTF-16 hex.
 */
using System.Collections;
using System.IO;
using System.Text;
using System;
using System.Text.RegularExpressions;

namespace AlfaCore
{
    public class PropertiesUtility
    {
        /// <summary>
        /// Example: "Tom &amp; Jerry’s" gives "Tom &amp;amp; Jerry&amp;#8217;s" in the loop, and
        /// EncodeSpecialChars turns that into "Tom &amp;amp; Jerry&amp;apos;s".
        /// </summary>
        public static string EscapeString(string str)
        {

            // Already-escaped \t, \b, \f and doubled backslashes are first collapsed into real
            // characters, so the loop below does not escape them a second time. Only these four
            // forms are collapsed.
            str = Regex.Replace(str, "\\\\t", "\t");
            str = Regex.Replace(str, "\\\\b", "\b");
            str = Regex.Replace(str, "\\\\f", "\f");
            str = Regex.Replace(str, "\\\\\\\\", @"\");

            var result = new StringBuilder();
            for(int i=0; i<str.Length; i++)
            {
                var ch = str[i];
                switch(ch)
                {
                    // These are verbatim strings, so each escape writes two backslash characters
                    // before the letter.
                    case '\b':
                        result.Append(@"\\b");
                        break;
                    case '\t':
                        result.Append(@"\\t");
                        break;
                    case '\n':
                        result.Append(@"\\n");
                        break;
                    case '\f':
                        result.Append(@"\\f");
                        break;
                    case '\r':
                        // A carriage return that comes right before a newline, or as the last
                        // character, adds nothing, so "a\r\nb" yields one newline escape. A lone
                        // CR anywhere else is written as a newline escape.
                        if(i >= str.Length-1 || str[i+1] == '\n')
                        {
                            break;
                        }
                        result.Append(@"\\n");
                        break;
                    case '\\':
                        result.Append(@"\\");
                        break;
                    default:
                        // deal with non-ascii characters
                        if(ch > 128)
                        {
                            result.Append("&#" + (Char.IsSurrogatePair(str, i) ? Char.ConvertToUtf32(str, i++) : (int)ch).ToString() + ";");
                        }
                        // output other characters as-is
                        else
                        {
                            // HtmlEncode turns &, <, > and " into named entities and ' into &#39;,
                            // which EncodeSpecialChars rewrites. Letters and digits pass through
                            // unchanged.
                            result.Append(System.Net.WebUtility.HtmlEncode((ch).ToString()));
                        }
                        break;
                }
            }
            
            str = result.ToString();
            str = EncodeSpecialChars(str);

            return str;
        }

        /// <summary>
        /// Straight and curly quotes collapse to &amp;apos; and &amp;quot;, so curly quotes lose
        /// their direction. None of the patterns holds a regex metacharacter.
        /// </summary>
        public static string EncodeSpecialChars(string val)
        {
            val = Regex.Replace(val, "&#8217;", "&apos;"); //'
            val = Regex.Replace(val, "&#8216;", "&apos;"); //'
            val = Regex.Replace(val, "&#39;", "&apos;");   //'

            val = Regex.Replace(val, "&#8220;", "&quot;"); // "
            val = Regex.Replace(val, "&#8221;", "&quot;"); // "
            val = Regex.Replace(val, "&#34;", "&quot;");   // "

            return val;
        }


        public static string GetSingleUnicodeHex(string strTextMsg)
        {
            // convert string to byte[]
            byte[] byteArrayTextMsg = Encoding.Unicode.GetBytes(strTextMsg);

            string strTemp = "";
            string strUnicode = "";
            string strConvertUnicode = "";

            // Encoding.Unicode stores each code unit low byte first, so the second byte is emitted
            // first. Each unit yields four uppercase hex digits: "A" gives "0041", "中" gives
            // "4E2D" and "" gives "".
            for (int x = 0; x < byteArrayTextMsg.Length; x += 2)
            {
                // reverse, first get the second part of code
                strTemp = int.Parse(byteArrayTextMsg[x + 1].ToString()).ToString("X");
                if (strTemp.Length == 1)
                {
                    strUnicode = "0" + strTemp;
                }
                else
                {
                    strUnicode = strTemp;
                }

                // get the first part unicode code , userful in language which not
                // close to Ascii , i.g , chinese character
                strTemp = int.Parse(byteArrayTextMsg[x].ToString()).ToString("X");
                if (strTemp.Length == 1)
                {
                    strUnicode = strUnicode + "0" + strTemp;
                }
                else
                {
                    strUnicode = strUnicode + strTemp;
                }

                // add it to result string
                strConvertUnicode = strConvertUnicode + strUnicode;
            }

            return strConvertUnicode;
        }

        public static string UnEscapeString(string str)
        {

            str = Regex.Replace(str, "\\\\u00E2\\\\u0080\\\\u00A6", "…");
            str = Regex.Replace(str, "\\\\u00E2\\\\u0084\\\\u00A2", "™");
            str = Regex.Replace(str, "\\\\u00E2\\\\u0080\\\\u009C", "“");
            str = Regex.Replace(str, "\\\\u00E2\\\\u0080\\\\u009D", "”");

            str = Regex.Replace(str, "\\\\u00E2\\\\u0082\\\\u00AC", "€");

            str = Regex.Replace(str, "\\\\u00E2\\\\u0080\\\\u0098", "‘");
            str = Regex.Replace(str, "\\\\u00E2\\\\u0080\\\\u0099", "’");

            // THIS ANSII notation can be unescapped: \u00E2\u0080\u00A6 
            str = Regex.Unescape(str);

            // CRLF is collapsed to LF first so that the next step does not produce CR CR LF.
            // Example: "a\r\nb\nc" becomes "a\r\nb\r\nc".
            str = Regex.Replace(str, "\r\n", "\n");
            str = Regex.Replace(str, "\\n", "\r\n");
            // In .NET replacement strings only $ is special, so each tab character is written back
            // as the two-character text backslash-t.
            str = Regex.Replace(str, "\\t", "\\t");

            return str;
        }

        /// <summary>
        /// Disposing the StreamReader also closes the stream passed in. The parts after the first
        /// '=' are rejoined, so "url=a=b" stores "a=b" under "url". Keys are not trimmed, and a
        /// repeated key makes Hashtable.Add throw.
        /// </summary>
        public static Hashtable LoadProperties(Stream stream)
        {
            var props = new Hashtable();

            using (StreamReader reader = new StreamReader(stream))
            {
                string sLine = string.Empty;
                while ((sLine = reader.ReadLine()) != null)
                {
                    var line = sLine;

                    if (checkSyntax(line))
                    {
                        var arr = line.Split('=');
                        var value = "";
                        for(int p=1; p<arr.Length; p++)
                        {
                            if (p > 1)
                            {
                                value += "=";
                            }
                            value += arr[p];
                        }
                        value = PropertiesUtility.UnEscapeString(value);
                        props.Add(arr[0], value);
                    }
                }
            }

            return props;
        }
        /// <summary>
        /// Parses exactly as the Stream overload does, but reads the whole file at once.
        /// </summary>
        public static Hashtable LoadProperties(string path)
        {
            var props = new Hashtable();

            foreach (string line in File.ReadAllLines(path))
            {
                if (checkSyntax(line))
                {
                    var arr = line.Split('=');
                    var value = "";
                    for (int p = 1; p < arr.Length; p++)
                    {
                        if (p > 1)
                        {
                            value += "=";
                        }
                        value += arr[p];
                    }
                    value = PropertiesUtility.UnEscapeString(value);
                    props.Add(arr[0], value);
                }
            }

            return props;
        }

        /// <summary>
        /// A line passes only if it is non-empty, does not start with ;, #, ' or !, and has a
        /// non-empty key before its first '='. Leading whitespace is not trimmed, so " #x=1" is
        /// accepted with key " #x".
        /// </summary>
        private static bool checkSyntax(string line)
        {
            if (string.IsNullOrEmpty(line) ||
                line.StartsWith(";") || line.StartsWith("#") || line.StartsWith("'") || line.StartsWith("!") ||
                !line.Contains("="))
            {
                return false;
            }
            if (line.Contains("=") && !string.IsNullOrEmpty(line.Split('=')[0]))
            {
                return true;
            }

            return false;
        }
    }
}
