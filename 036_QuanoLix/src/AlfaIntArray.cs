using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace QuanoLix
{
    /// <summary>
    /// List of integers that can be set from and written to a separated string (comma by default),
    /// a text of lines, a TorlafenBuffer or a binary stream.
    /// </summary>
    public class AlfaIntArray : List<int>, IAlfaArray
    {
        public AlfaIntArray()
        {
        }

        public AlfaIntArray(Int32 aSize) : base(aSize)
        {
        }

        public AlfaIntArray(IEnumerable<int> aValues) : base(aValues)
        {
        }

        public AlfaIntArray(AlfaIntArray anArray) : base(anArray.Count)
        {
            Set(anArray);
        }

        public AlfaIntArray(AlfaRealArray anArray) : base(anArray.Count)
        {
            Set(anArray);
        }

        public AlfaIntArray(String aStr)
        {
            Set(aStr);
        }

        public AlfaIntArray(String aStr, Char del)
        {
            Set(aStr, del);
        }

        public AlfaIntArray(String aStr, Char[] dels)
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
            this.Add(Convert.ToInt32(obj, CultureInfo.InvariantCulture));
        }

        public void AdjoinItem(object obj)
        {
            this.Adjoin(Convert.ToInt32(obj, CultureInfo.InvariantCulture));
        }

        public void RemoveItem(object obj)
        {
            this.Detach(Convert.ToInt32(obj, CultureInfo.InvariantCulture));
        }

        public void Set(IAlfaArray anArray)
        {
            Clear();
            if (anArray == null) return;
            for (int i = 0; i < anArray.GetCount(); i++)
            {
                AddItem(anArray.ItemAt(i));
            }
        }

        public IAlfaArray Copy()
        {
            return new AlfaIntArray(this);
        }

        #endregion

        public void Set(AlfaIntArray anArray)
        {
            Clear();
            if (anArray == null) return;
            AddRange(anArray);
        }

        /// <summary>
        /// Sets the array from real values, each rounded to the nearest integer.
        /// </summary>
        public void Set(AlfaRealArray anArray)
        {
            Clear();
            if (anArray == null) return;
            for (int i = 0; i < anArray.Count; i++)
            {
                Add(anArray[i]);
            }
        }

        public void Set(String aStr)
        {
            Set(aStr, ',');
        }

        /// <summary>
        /// Sets the array from a string whose numbers are separated by the given separator.
        /// </summary>
        public void Set(String aStr, Char del)
        {
            char[] seps = { del };

            Set(aStr, seps);
        }

        /// <summary>
        /// Sets the array from a string whose numbers are separated by any of the given
        /// separators. Tokens that are not integers are skipped.
        /// </summary>
        public void Set(String aStr, Char[] dels)
        {
            Clear();
            if (String.IsNullOrEmpty(aStr)) return;
            string[] values = aStr.Split(dels);
            for (int i = 0; i < values.Length; i++)
            {
                int val;
                if (Int32.TryParse(values[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out val))
                    Add(val);
            }
        }

        /// <summary>
        /// Sets the array from a text with one number per line (LF or CR LF); a line that is not
        /// an integer throws.
        /// </summary>
        public void SetFromText(string aStr)
        {
            Clear();
            if (String.IsNullOrEmpty(aStr)) return;

            string[] lines = aStr.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                // A trailing line end leaves an empty last line, which is not a value.
                if (line.Length == 0 && i == lines.Length - 1) break;
                Add(Int32.Parse(line, CultureInfo.InvariantCulture));
            }
        }

        public new void Add(int aValue)
        {
            base.Add(aValue);
        }

        /// <summary>
        /// Adds a real value rounded to the nearest integer (halves away from zero: 2.5 gives 3).
        /// </summary>
        public void Add(double aValue)
        {
            base.Add((int)Math.Round(aValue, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Adds the value at the end of the array if the array does not hold it yet.
        /// </summary>
        /// <returns>true when the value was added</returns>
        public bool Adjoin(int aValue)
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
        public void Adjoin(AlfaIntArray anArray)
        {
            if (anArray == null) return;
            for (int i = 0; i < anArray.Count; i++)
            {
                Adjoin(anArray[i]);
            }
        }

        /// <summary>
        /// Returns the values of this array that anArray does not hold, in the order of this
        /// array: {1,2} minus {2,3} gives {1}.
        /// </summary>
        public AlfaIntArray Difference(AlfaIntArray anArray)
        {
            AlfaIntArray result = new AlfaIntArray();
            for (int i = 0; i < Count; i++)
            {
                if (anArray == null || !anArray.Contains(this[i]))
                    result.Add(this[i]);
            }
            return result;
        }

        /// <summary>
        /// Inserts the value at the given position.
        /// </summary>
        public void AddAt(int aValue, Int32 index)
        {
            Insert(index, aValue);
        }

        /// <summary>
        /// Removes the (first occurrence of the) value.
        /// </summary>
        public void Detach(int aValue)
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
            // Layout: an Int32 count, then one Int32 per value; GetFromBuffer reads the same.
            aBuffer.Put(Count);
            for (int i = 0; i < Count; i++)
            {
                aBuffer.Put(this[i]);
            }
        }

        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            Clear();
            int count = aBuffer.GetInt();
            for (int i = 0; i < count; i++)
            {
                Add(aBuffer.GetInt());
            }
        }

        public void PutIntoStream(BinaryWriter aWriter)
        {
            aWriter.Write(Count);
            for (int i = 0; i < Count; i++)
            {
                aWriter.Write(this[i]);
            }
        }

        public void GetFromStream(BinaryReader aReader)
        {
            Clear();
            int count = aReader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Add(aReader.ReadInt32());
            }
        }

        /// <summary>
        /// Returns the numbers separated by commas.
        /// </summary>
        public string ToCommaString()
        {
            StringBuilder buf = new StringBuilder();
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                    buf.Append(",");
                buf.Append(this[i].ToString(CultureInfo.InvariantCulture));
            }
            return buf.ToString();
        }

        /// <summary>
        /// Returns the numbers separated by commas, so that Set(string) gives the same array back.
        /// </summary>
        public override string ToString()
        {
            return ToCommaString();
        }

        /// <summary>
        /// Returns the numbers one per line (CR LF between them); SetFromText reads it back.
        /// </summary>
        public string ToText()
        {
            StringBuilder buf = new StringBuilder();

            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                    buf.Append("\r\n");
                buf.Append(this[i].ToString(CultureInfo.InvariantCulture));
            }
            return buf.ToString();
        }
    }
}
