using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace QuanoLix
{
    /// <summary>
    /// List of strings that can be set from and written to a separated string (comma by default),
    /// a text of lines, a TorlafenBuffer or a binary stream.
    /// </summary>
    public class AlfaStrArray : List<string>, IAlfaArray
    {
        public AlfaStrArray()
        {
        }

        public AlfaStrArray(Int32 aSize) : base(aSize)
        {
        }

        public AlfaStrArray(AlfaStrArray anArray) : base(anArray.Count)
        {
            Set(anArray);
        }

        /// <summary>
        /// Creates the array from the items of any collection (a string[], a List, the Keys of a
        /// Hashtable or NameValueCollection ...); each item is added as its text, null as null.
        /// </summary>
        public AlfaStrArray(IEnumerable aValues)
        {
            if (aValues == null) return;
            foreach (object item in aValues)
            {
                base.Add(item == null ? null : item.ToString());
            }
        }

        public AlfaStrArray(String aStr)
        {
            Set(aStr);
        }

        public AlfaStrArray(String aStr, Char divider)
        {
            Set(aStr, divider);
        }

        public AlfaStrArray(String aStr, String divider)
        {
            Set(aStr, divider);
        }

        public AlfaStrArray(String aStr, Char[] dels)
        {
            Set(aStr, dels);
        }

        #region ITorlafenArray Members

        public object ItemAt(Int32 index)
        {
            return this[index];
        }

        public int GetCount()
        {
            return this.Count;
        }

        public void AddItem(object obj)
        {
            this.Add(obj == null ? null : obj.ToString());
        }

        public void AdjoinItem(object obj)
        {
            this.Adjoin(obj == null ? null : obj.ToString());
        }

        public void RemoveItem(object obj)
        {
            this.Detach(obj == null ? null : obj.ToString());
        }

        public void Set(IAlfaArray anArray)
        {
            Clear();
            if (anArray == null) return;
            for (int i = 0; i < anArray.GetCount(); i++)
            {
                object item = anArray.ItemAt(i);
                Add(item == null ? null : item.ToString());
            }
        }

        public IAlfaArray Copy()
        {
            return new AlfaStrArray(this);
        }

        #endregion

        /// <summary>
        /// When true, the comparisons of this array (Contains, IndexOf, Adjoin, Detach,
        /// RemoveDuplications, Intersection, Difference ...) ignore the case of the letters.
        /// </summary>
        public bool CaseInsensitive { get; set; }

        private StringComparison Comparison
        {
            get { return CaseInsensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal; }
        }

        /// <summary>
        /// Removes the leading and trailing white space of every item.
        /// </summary>
        public void Trim()
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i] != null)
                    this[i] = this[i].Trim();
            }
        }

        /// <summary>
        /// Index of the first item equal to aValue (see CaseInsensitive), or -1.
        /// </summary>
        public new int IndexOf(string aValue)
        {
            for (int i = 0; i < Count; i++)
            {
                if (String.Equals(this[i], aValue, Comparison))
                    return i;
            }
            return -1;
        }

        public new bool Contains(string aValue)
        {
            return IndexOf(aValue) >= 0;
        }

        public new bool Remove(string aValue)
        {
            int index = IndexOf(aValue);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public void Set(AlfaStrArray anArray)
        {
            Clear();
            if (anArray == null) return;
            AddRange(anArray);
        }

        public void Set(String aStr)
        {
            Set(aStr, ',');
        }

        /// <summary>
        /// Sets the array from a string whose values are separated by the given separator.
        /// </summary>
        /// <param name="aStr">Values separated by del</param>
        /// <param name="del">Separator</param>
        public void Set(String aStr, Char del)
        {
            char[] seps = { del };

            Set(aStr, seps);
        }

        /// <summary>
        /// Sets the array from a string whose values are separated by any of the given separators.
        /// </summary>
        /// <param name="aStr">Values separated by the separators</param>
        /// <param name="dels">Separators</param>
        /// <summary>
        /// Sets the array from a string whose values are separated by a (multi-character)
        /// separator, e.g. "\r\n".
        /// </summary>
        public void Set(String aStr, String divider)
        {
            Clear();
            if (String.IsNullOrEmpty(aStr)) return;
            if (String.IsNullOrEmpty(divider))
            {
                base.Add(aStr);
                return;
            }
            AddRange(aStr.Split(new string[] { divider }, StringSplitOptions.None));
        }

        public void Set(String aStr, Char[] dels)
        {
            // A null or empty string gives an empty array, not one empty item; the values are kept
            // as written (no trimming), so "a, b" gives "a" and " b".
            Clear();
            if (String.IsNullOrEmpty(aStr)) return;
            AddRange(aStr.Split(dels));
        }

        /// <summary>
        /// Sets the array from a text whose values are on separate lines (LF or CR LF).
        /// </summary>
        /// <param name="aStr">Text of lines</param>
        public void SetFromText(string aStr)
        {
            Clear();
            if (String.IsNullOrEmpty(aStr)) return;

            string[] lines = aStr.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                Add(lines[i].TrimEnd('\r'));
            }
        }

        /// <summary>
        /// Creates an array from a comma separated string; null or "" give an empty array.
        /// </summary>
        public static AlfaStrArray FromCommaString(string aStr)
        {
            return new AlfaStrArray(aStr, ',');
        }

        /// <summary>
        /// Creates an array from a text with one value per line.
        /// </summary>
        public static AlfaStrArray FromText(string aText)
        {
            AlfaStrArray arr = new AlfaStrArray();
            arr.SetFromText(aText);
            return arr;
        }

        /// <summary>
        /// Adds the value at the end of the array if the array does not hold it yet.
        /// </summary>
        /// <param name="aValue">Value to add</param>
        /// <returns>true when the value was added</returns>
        public bool Adjoin(string aValue)
        {
            if (!Contains(aValue))
            {
                Add(aValue);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Adds the values of anArray that the array does not hold yet, in their order.
        /// </summary>
        public void Adjoin(AlfaStrArray anArray)
        {
            if (anArray == null) return;
            for (int i = 0; i < anArray.Count; i++)
            {
                Adjoin(anArray[i]);
            }
        }

        /// <summary>
        /// Appends all values of anArray (duplicates included); null adds nothing.
        /// </summary>
        public void Add(AlfaStrArray anArray)
        {
            if (anArray == null) return;
            AddRange(anArray.ToArray());
        }

        /// <summary>
        /// Adds aName, or when the array holds it already, aName followed by " (2)", " (3)" ...
        /// (the first free one), and returns the text that was added.
        /// </summary>
        public string AddAsUniqueString(string aName)
        {
            string unique = aName;
            int n = 2;
            while (Contains(unique))
            {
                unique = aName + " (" + n + ")";
                n++;
            }
            Add(unique);
            return unique;
        }

        /// <summary>
        /// Removes the later occurrences of repeated values; the first one of each stays in
        /// its place. True when a value was repeated.
        /// </summary>
        public bool RemoveDuplications()
        {
            bool bRemoved = false;
            for (int i = Count - 1; i > 0; i--)
            {
                if (IndexOf(this[i]) < i)
                {
                    RemoveAt(i);
                    bRemoved = true;
                }
            }
            return bRemoved;
        }

        /// <summary>
        /// Removes every occurrence of the given string (ordinal comparison) and returns how many were removed.
        /// Inferred from the content-area callers that remove a layout key from the hidden-entries list.
        /// </summary>
        public int RemoveAll(string item)
        {
            return RemoveAll(s => string.Equals(s, item, StringComparison.Ordinal));
        }

        /// <summary>
        /// Removes the items that are null, empty or only white space.
        /// </summary>
        public void RemoveAllEmptyLines()
        {
            RemoveAll(s => String.IsNullOrWhiteSpace(s));
        }

        /// <summary>
        /// Removes every occurrence of each value of aStrings.
        /// </summary>
        public void RemoveStrings(AlfaStrArray aStrings)
        {
            if (aStrings == null) return;
            for (int i = Count - 1; i >= 0; i--)
            {
                if (aStrings.IndexOfValue(this[i], Comparison) >= 0)
                    RemoveAt(i);
            }
        }

        /// <summary>
        /// Returns the values of this array that anArray holds too, in the order of this array.
        /// </summary>
        public AlfaStrArray Intersection(AlfaStrArray anArray)
        {
            AlfaStrArray result = new AlfaStrArray();
            result.CaseInsensitive = CaseInsensitive;
            if (anArray == null) return result;
            for (int i = 0; i < Count; i++)
            {
                if (anArray.IndexOfValue(this[i], Comparison) >= 0)
                    result.Add(this[i]);
            }
            return result;
        }

        /// <summary>
        /// True when the two arrays share at least one value.
        /// </summary>
        public bool HasIntersection(AlfaStrArray anArray)
        {
            if (anArray == null) return false;
            for (int i = 0; i < Count; i++)
            {
                if (anArray.IndexOfValue(this[i], Comparison) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the values of this array that anArray does not hold, in the order of this
        /// array: {A,B} minus {B,C} gives {A}.
        /// </summary>
        public AlfaStrArray Difference(AlfaStrArray anArray)
        {
            AlfaStrArray result = new AlfaStrArray();
            result.CaseInsensitive = CaseInsensitive;
            for (int i = 0; i < Count; i++)
            {
                if (anArray == null || anArray.IndexOfValue(this[i], Comparison) < 0)
                    result.Add(this[i]);
            }
            return result;
        }

        private int IndexOfValue(string aValue, StringComparison aComparison)
        {
            for (int i = 0; i < Count; i++)
            {
                if (String.Equals(this[i], aValue, aComparison))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Puts aPrefix in front of every value.
        /// </summary>
        public void AddPrefix(string aPrefix)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] = aPrefix + this[i];
            }
        }

        /// <summary>
        /// Removes aPrefix from the start of the values that begin with it; others stay as they
        /// are.
        /// </summary>
        public void RemovePrefix(string aPrefix)
        {
            if (String.IsNullOrEmpty(aPrefix)) return;
            for (int i = 0; i < Count; i++)
            {
                if (this[i] != null && this[i].StartsWith(aPrefix, Comparison))
                    this[i] = this[i].Substring(aPrefix.Length);
            }
        }

        /// <summary>
        /// Sorts the values by their length, shortest first when bAscending is true, longest
        /// first otherwise; values of the same length keep their order.
        /// </summary>
        public void SortByLength(bool bAscending)
        {
            // A stable sort (LINQ OrderBy) so values of equal length keep their order.
            string[] sorted = bAscending
                ? System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(this, s => s == null ? 0 : s.Length))
                : System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderByDescending(this, s => s == null ? 0 : s.Length));
            Clear();
            AddRange(sorted);
        }

        /// <summary>
        /// Returns the values as a string[].
        /// </summary>
        public string[] GetAsArray()
        {
            return ToArray();
        }

        /// <summary>
        /// Returns the values as an SQL list for IN: ('a','b''c'), quotes doubled. An empty array
        /// gives (NULL), which is valid SQL and matches no row.
        /// </summary>
        public string ToString_NativeSql()
        {
            if (Count == 0) return "(NULL)";
            StringBuilder buf = new StringBuilder("(");
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                    buf.Append(",");
                buf.Append("'").Append((this[i] ?? "").Replace("'", "''")).Append("'");
            }
            buf.Append(")");
            return buf.ToString();
        }

        /// <summary>
        /// Inserts the value at the given position.
        /// </summary>
        public void AddAt(string aValue, Int32 index)
        {
            Insert(index, aValue);
        }

        /// <summary>
        /// Removes the (first occurrence of the) value.
        /// </summary>
        public void Detach(string aValue)
        {
            Remove(aValue);
        }

        /// <summary>
        /// Removes the value at the given index.
        /// </summary>
        public void DetachAt(Int32 index)
        {
            RemoveAt(index);
        }

        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            // Layout: an Int32 count, then the strings; GetFromBuffer reads the same. Null items
            // are written as "" because the buffer cannot hold a null string.
            aBuffer.Put(Count);
            for (int i = 0; i < Count; i++)
            {
                aBuffer.Put(this[i] ?? "");
            }
        }

        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            Clear();
            int count = aBuffer.GetInt();
            for (int i = 0; i < count; i++)
            {
                Add(aBuffer.GetString());
            }
        }

        public void PutIntoStream(BinaryWriter aWriter)
        {
            aWriter.Write(Count);
            for (int i = 0; i < Count; i++)
            {
                aWriter.Write(this[i] ?? "");
            }
        }

        public void GetFromStream(BinaryReader aReader)
        {
            Clear();
            int count = aReader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Add(aReader.ReadString());
            }
        }

        /// <summary>
        /// Returns the values separated by commas.
        /// </summary>
        public string ToCommaString()
        {
            return String.Join(",", this);
        }

        /// <summary>
        /// Returns the values separated by commas, so that Set(string) gives the same array back.
        /// </summary>
        public override string ToString()
        {
            return ToCommaString();
        }

        /// <summary>
        /// Returns the values separated by the given separator.
        /// </summary>
        public string ToString(string separator)
        {
            return String.Join(separator, this);
        }

        /// <summary>
        /// Returns the values one per line (CR LF between them); SetFromText reads it back.
        /// </summary>
        public string ToText()
        {
            StringBuilder buf = new StringBuilder();

            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                    buf.Append("\r\n");
                buf.Append(this[i]);
            }
            return buf.ToString();
        }

        /// <summary>
        /// Returns the values with <paramref name="aSeparator"/> between them (none after the last),
        /// e.g. SQL statements joined into one batch.
        /// </summary>
        public string ToText(string aSeparator)
        {
            return String.Join(aSeparator ?? String.Empty, this);
        }
    }
}
