/*
 * Parses text such as a=1, b="x,y" into a NameValueCollection and tests whether a key is present.
 * ParseParameters finds each name up to the next equals sign and hands the rest to GetValue.
 * GetValue reads one value up to an unquoted delimiter and returns the position where the next
 * name starts.
 */
using System;
using System.Collections.Specialized;
using QuanoLix;
using System.Linq;

namespace AlfaCore
{
    public static class NameValueCollectionExtensions
    {
        /// <summary>
        /// Get returns null both for a missing key and for a key stored with a null value, so
        /// AllKeys is checked to find the latter.
        /// </summary>
        public static bool ContainsKey(this NameValueCollection collection, string key) => collection.Get(key) != null || collection.AllKeys.Contains(key);

        /// <summary>
        /// Pairs with an empty or whitespace name or value are dropped, a repeated name adds
        /// another value under the same key, and parsing stops at the first stretch with no equals
        /// sign. Example: a=1, b="x,y" yields a=1 and b=x,y.
        /// </summary>
        public static void ParseParameters(this NameValueCollection coll, string aStr, char paramDelimiter = ',')
        {
            int valStartPos;
            int pos = 0;
            while (pos < aStr.Length)
            {
                string prop = "";
                // If only whitespace remains, this stays -1, but IndexOf from the end finds no
                // equals sign and the loop stops before the value is used.
                int nameStartPos = -1;
                //skip white spaces 
                while (pos < aStr.Length)
                {
                    if (char.IsWhiteSpace(aStr[pos]))
                    {
                        pos++;
                    }
                    else
                    {
                        nameStartPos = pos;
                        break;
                    }
                }
                //find end of name
                int eqPos = aStr.IndexOf('=', pos);
                //name not found
                if (eqPos == -1)
                {
                    break;
                }
                else
                {
                    valStartPos = eqPos + 1;
                }


                prop = aStr.Substring(nameStartPos, eqPos - nameStartPos).Trim();
                // After a quoted value, GetValue stops just past the closing quote, so the
                // delimiter that follows lands at the start of the next name and is stripped here.
                if (!string.IsNullOrEmpty(prop) && prop[0] == paramDelimiter)
                {
                    prop = prop.Substring(1).Trim();
                }
                var val = GetValue(aStr, paramDelimiter, valStartPos, out pos);
                if (!string.IsNullOrWhiteSpace(prop) && !string.IsNullOrWhiteSpace(val))
                {
                    coll.Add(prop, val);
                }
            }
        }


        /// <summary>
        /// Reads one value from valStartPos and sets nextPos past its terminating delimiter, or
        /// just past the closing quote of a quoted value. Leading whitespace is skipped, the
        /// surrounding quotes are removed, and each \" becomes a plain quote; other backslash pairs
        /// stay as written.
        /// </summary>
        private static string GetValue(string aStr, char paramDelimiter, int valStartPos, out int nextPos)
        {
            bool bQuoted = false;
            bool bClosed = false;
            string cur = "";
            nextPos = valStartPos;
            while (nextPos < aStr.Length)
            {
                char chr = aStr[nextPos];
                //skip white spaces while no string found yet
                if (cur == "" && char.IsWhiteSpace(chr))
                {
                    nextPos++;
                    continue;
                }
                //start or end of quoted string
                if (chr == '"')
                {
                    if (!bQuoted)
                    {
                        bQuoted = true;
                        cur += chr;
                        nextPos++;
                        continue;
                    }
                    else
                    {
                        cur += chr;
                        nextPos++;
                        bClosed = true;
                        break;
                    }
                }
                //escaped value
                if (chr == '\\')
                {
                    // A backslash and the character after it are copied together, so an escaped
                    // quote or delimiter does not end the value. A trailing backslash at the end
                    // of the string is kept alone.
                    cur += aStr[nextPos++].ToString();
                    if (nextPos < aStr.Length)
                        cur += aStr[nextPos++].ToString();
                    continue;
                }
                //end of this property value
                if (chr == paramDelimiter && !bQuoted)
                {
                    nextPos++;
                    break;
                }
                //append to value
                cur += chr;
                nextPos++;
            }
            cur = cur.Trim();
            if (cur.StartsWith("\""))
                cur = cur.Substring(1);
            // bClosed is set only when a closing quote was found, so an unterminated quoted value
            // runs to the end of the text and loses only its opening quote; "abc yields abc.
            if (bClosed)
                cur = cur.Substring(0, cur.Length - 1);
            //unescape all \" chars
            cur = cur.Replace("\\\"", "\"");
            return cur;
        }

    }
}
