using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace QuanoLix
{
    /// <summary>
    /// List of real numbers that can be set from and written to a separated string (comma by
    /// default, numbers in invariant format), a text of lines, a TorlafenBuffer or a binary stream.
    /// </summary>
    public class AlfaRealArray : List<double>, IAlfaArray
    {
        public AlfaRealArray()
        {
        }

        public AlfaRealArray(Int32 aSize) : base(aSize)
        {
        }

        public AlfaRealArray(IEnumerable<double> aValues) : base(aValues)
        {
        }

        /// <summary>An array of aCount elements, each set to aValue.</summary>
        public AlfaRealArray(double aValue, Int32 aCount) : base(aCount)
        {
            for (int i = 0; i < aCount; i++)
                Add(aValue);
        }

        public AlfaRealArray(AlfaRealArray anArray) : base(anArray.Count)
        {
            Set(anArray);
        }

        public AlfaRealArray(AlfaIntArray anArray) : base(anArray.Count)
        {
            Set(anArray);
        }

        public AlfaRealArray(String aStr)
        {
            Set(aStr);
        }

        public AlfaRealArray(String aStr, Char del)
        {
            Set(aStr, del);
        }

        public AlfaRealArray(String aStr, Char[] dels)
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
            this.Add(Convert.ToDouble(obj, CultureInfo.InvariantCulture));
        }

        public void AdjoinItem(object obj)
        {
            this.Adjoin(Convert.ToDouble(obj, CultureInfo.InvariantCulture));
        }

        public void RemoveItem(object obj)
        {
            this.Detach(Convert.ToDouble(obj, CultureInfo.InvariantCulture));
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
            return new AlfaRealArray(this);
        }

        #endregion

        public void Set(AlfaRealArray anArray)
        {
            Clear();
            if (anArray == null) return;
            AddRange(anArray);
        }

        public void Set(AlfaIntArray anArray)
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
        /// Sets the array from a string whose numbers (invariant format, decimal point) are
        /// separated by any of the given separators. Tokens that are not numbers are skipped.
        /// </summary>
        public void Set(String aStr, Char[] dels)
        {
            Clear();
            if (String.IsNullOrEmpty(aStr)) return;
            string[] values = aStr.Split(dels);
            for (int i = 0; i < values.Length; i++)
            {
                double val;
                if (Double.TryParse(values[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                    Add(val);
            }
        }

        /// <summary>
        /// Sets the array from a text with one number per line (LF or CR LF); a line that is not
        /// a number throws.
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
                Add(Double.Parse(line, NumberStyles.Float, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Adds the value at the end of the array if the array does not hold it yet.
        /// </summary>
        /// <returns>true when the value was added</returns>
        public bool Adjoin(double aValue)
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
        /// Inserts the value at the given position.
        /// </summary>
        public void AddAt(double aValue, Int32 index)
        {
            Insert(index, aValue);
        }

        /// <summary>
        /// Removes the (first occurrence of the) value.
        /// </summary>
        public void Detach(double aValue)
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
            // Layout: an Int32 count, then one double per value; GetFromBuffer reads the same.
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
                Add(aBuffer.GetDouble());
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
                Add(aReader.ReadDouble());
            }
        }

        /// <summary>
        /// Returns the numbers separated by commas (invariant format, round-trip precision).
        /// </summary>
        public string ToCommaString()
        {
            StringBuilder buf = new StringBuilder();
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                    buf.Append(",");
                buf.Append(this[i].ToString("R", CultureInfo.InvariantCulture));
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
                buf.Append(this[i].ToString("R", CultureInfo.InvariantCulture));
            }
            return buf.ToString();
        }
    }
}
