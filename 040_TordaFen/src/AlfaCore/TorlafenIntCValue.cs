/*
 * Stores a list of integers in an AlfaIntArray and converts it to and from other values, binary
 * buffers and streams, XML text and database text. Defined is overridden so that a null datum and
 * an empty array both count as unset, and Size, GetCopy, the writers and GetMemorySize all follow
 * that test. Every Set path takes a GetCopy snapshot first and passes it to CheckValueChanged
 * afterwards, so change reporting compares content before and after. The binary form is a one-byte
 * flag followed by the array's own encoding. XML and database text list the elements separated by
 * single spaces.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Holds an integer array; an empty array counts as undefined, like null.
    /// </summary>
    public class AlfaIntCValue : AlfaValue
    {
        public AlfaIntCValue() : base(AlfaValueType.IntegerArray)
        {
        }

        /// <summary>
        /// Stores a new AlfaIntArray object built from aVal, so this value does not hold the
        /// caller's array object.
        /// </summary>
        public AlfaIntCValue(AlfaIntArray aVal) : base(AlfaValueType.IntegerArray)
        {
            this.datum = new AlfaIntArray(aVal);
        }

        public AlfaIntArray Datum
        {
            get
            {
                return (AlfaIntArray)this.datum;
            }
        }

        /// <summary>
        /// A null datum and an empty array both return 0 through the Defined check.
        /// </summary>
        public override int Size()
        {
            if (!this.Defined())
            {
                return 0;
            }
            return ((AlfaIntArray)this.datum).Count;
        }

        public override bool Defined()
        {
            // Because of this rule, an array with no elements is never written out or copied as a
            // value.
            return this.datum != null && ((AlfaIntArray)this.datum).Count != 0;
        }

        public override AlfaValue Set(AlfaValue aVal)
        {
            AlfaValue copy = this.GetCopy();
            AlfaValue result;
            try
            {
                // Null or undefined input, which includes an empty array, leaves the datum null.
                if (aVal == null || !aVal.Defined())
                {
                    this.datum = null;
                    result = this;
                    return result;
                }
                // Other source types leave the old datum in place, because unlike the other Set
                // paths this one does not clear first.
                switch (aVal.Type)
                {
                    case AlfaValueType.IntegerArray:
                        this.datum = new AlfaIntArray(((AlfaIntCValue)aVal).Datum);
                        break;
                    case AlfaValueType.Integer:
                        // A single integer becomes a one-element array, so 5 gives [5].
                        this.datum = new AlfaIntArray();
                        ((AlfaIntArray)this.datum).Add((double)((AlfaIntValue)aVal).Datum);
                        break;
                    case AlfaValueType.Real:
                        this.datum = new AlfaIntArray();
                        ((AlfaIntArray)this.datum).Add(((AlfaRealValue)aVal).Datum);
                        break;
                    case AlfaValueType.RealArray:
                        // A real array is turned into integers by the AlfaIntArray constructor
                        // that takes an AlfaRealArray.
                        this.datum = new AlfaIntArray(((AlfaRealCValue)aVal).Datum);
                        break;
                }
                result = this;
            }
            finally
            {
                // This also runs on the early return above, so clearing is reported like any other
                // change.
                this.CheckValueChanged(copy);
            }
            return result;
        }

        public override AlfaValue Set(object aVal)
        {
            AlfaValue copy = this.GetCopy();
            AlfaValue result;
            try
            {
                if (aVal == null)
                {
                    this.datum = null;
                    result = this;
                    return result;
                }
                if (aVal is AlfaValue)
                {
                    // The typed overload reports its own change; this finally then checks again
                    // against the same earlier snapshot.
                    result = this.Set((AlfaValue)aVal);
                    return result;
                }
                // Objects other than values and arrays leave the datum unchanged.
                if (aVal is AlfaIntArray)
                {
                    this.datum = new AlfaIntArray((AlfaIntArray)aVal);
                }
                if (aVal is AlfaRealArray)
                {
                    this.datum = new AlfaIntArray((AlfaRealArray)aVal);
                }
                result = this;
            }
            finally
            {
                this.CheckValueChanged(copy);
            }
            return result;
        }

        /// <summary>
        /// The input gets no Defined check, so an empty array is stored but then counts as
        /// undefined, and copies and writes treat it as unset.
        /// </summary>
        public override AlfaValue Set(AlfaIntArray aVal)
        {
            AlfaValue copy = this.GetCopy();
            this.datum = new AlfaIntArray(aVal);
            this.CheckValueChanged(copy);
            return this;
        }

        public override AlfaValue Set(AlfaRealArray aVal)
        {
            AlfaValue copy = this.GetCopy();
            this.datum = new AlfaIntArray(aVal);
            this.CheckValueChanged(copy);
            return this;
        }

        /// <summary>
        /// Parsing is left to the AlfaIntArray string constructor rather than the space splitting
        /// done in ReadXmlDatum and SetFromDB.
        /// </summary>
        public override AlfaValue Set(string aVal)
        {
            AlfaValue copy = this.GetCopy();
            this.datum = new AlfaIntArray(aVal);
            this.CheckValueChanged(copy);
            return this;
        }

        public override AlfaValue GetCopy()
        {
            // A null datum and an empty array both copy to a fresh value whose datum is null.
            if (!this.Defined())
            {
                return new AlfaIntCValue();
            }
            return new AlfaIntCValue((AlfaIntArray)this.datum);
        }

        /// <summary>
        /// An existing array is refilled in place, so a copy taken earlier keeps its own array.
        /// </summary>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            if (aBuffer.GetByte() != 0)
            {
                // An empty existing array also counts as undefined here, so it is replaced by a
                // new one before reading.
                if (!this.Defined())
                {
                    this.datum = new AlfaIntArray();
                }
                ((AlfaIntArray)this.datum).GetFromBuffer(aBuffer);
                return;
            }
            // A zero flag clears the value, matching the lone 0 that PutIntoBuffer writes for an
            // undefined value.
            this.Clear();
        }

        public override void GetFromStream(BinaryReader aReader)
        {
            if (aReader.ReadByte() != 0)
            {
                if (!this.Defined())
                {
                    this.datum = new AlfaIntArray();
                }
                ((AlfaIntArray)this.datum).GetFromStream(aReader);
                return;
            }
            this.Clear();
        }

        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            // An empty array writes only the 0 flag, so it reads back as cleared rather than as an
            // empty array.
            if (this.Defined())
            {
                byte b = 1;
                aBuffer.Put(b);
                ((AlfaIntArray)this.datum).PutIntoBuffer(aBuffer);
                return;
            }
            byte b2 = 0;
            aBuffer.Put(b2);
        }

        public override void PutIntoStream(BinaryWriter aWriter)
        {
            if (this.Defined())
            {
                byte b = 1;
                aWriter.Write(b);
                ((AlfaIntArray)this.datum).PutIntoStream(aWriter);
                return;
            }
            byte b2 = 0;
            aWriter.Write(b2);
        }

        public override void WriteXmlDatum(AlfaXmlWriter xmlWriter)
        {
            if (!this.Defined())
            {
                return;
            }
            AlfaIntArray datum = this.Datum;
            string text = "";
            for (int i = 0; i < datum.Count; i++)
            {
                if (i != 0)
                {
                    text += " ";
                }
                // Elements are written as whole numbers separated by single spaces, for example "1
                // 2 3".
                text += XmlConvert.ToString((long)datum[i]);
            }
            xmlWriter.WriteAttributeString("Datum", text);
        }

        public override void ReadXmlDatum(XmlReader xmlReader)
        {
            for (int i = 0; i < xmlReader.AttributeCount ; i++)
            {
                xmlReader.MoveToAttribute(i);
                // Each matching attribute replaces the datum, so the last one wins; with none
                // present, the earlier datum stays.
                if (xmlReader.Name == "IntegerArrayValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value")
                {
                    // Splitting on single spaces gives empty parts for doubled spaces, and
                    // XmlConvert.ToInt32 throws on those.
                    string[] array = xmlReader.Value.Split(new char[]
					{
						' '
					});
                    AlfaIntArray alfaIntArray = new AlfaIntArray(array.Length);
                    for (int j = 0; j < array.Length; j++)
                    {
                        // An empty attribute also splits into one empty part, so it throws instead
                        // of giving an empty array.
                        alfaIntArray.Add((double)XmlConvert.ToInt32(array[j]));
                    }
                    this.datum = alfaIntArray;
                }
            }
        }

        public override int GetMemorySize()
        {
            int num = 16;
            if (this.Defined())
            {
                // Four bytes per element: 3 elements give 16 + 12 = 28.
                num += ((AlfaIntArray)this.datum).Count * 4;
            }
            return num;
        }

        /// <summary>
        /// Undefined gives ""; otherwise the elements are joined with single spaces, so [1, 2, 3]
        /// gives "1 2 3".
        /// </summary>
        public override string ToDBString()
        {
            if (!this.Defined())
            {
                return "";
            }
            // Culture 1033 fixes number formatting so database text reads back the same on any
            // machine.
            CultureInfo formatProvider = new CultureInfo(1033);
            AlfaIntArray datum = this.Datum;
            string text = "";
            for (int i = 0; i < datum.Count; i++)
            {
                if (i != 0)
                {
                    text += " ";
                }
                text += datum[i].ToString(formatProvider);
            }
            return text;
        }

        public override void SetFromDB(string aStr)
        {
            // The datum is set to null first, so each early return below leaves the value
            // undefined.
            this.datum = null;
            // Throws if aStr is null; blank text gives an undefined value.
            aStr = aStr.Trim();
            if (aStr == "")
            {
                return;
            }
            // AlfaStrArray splits the trimmed text on spaces; the Count check handles a split that
            // yields no parts.
            AlfaStrArray alfaStrArray = new AlfaStrArray(aStr, ' ');
            if (alfaStrArray.Count == 0)
            {
                return;
            }
            AlfaIntArray alfaIntArray = new AlfaIntArray();
            CultureInfo formatProvider = new CultureInfo(1033);
            for (int i = 0; i < alfaStrArray.Count; i++)
            {
                try
                {
                    // Parts that cannot be read as integers are logged and skipped, so "1 x 3"
                    // becomes [1, 3].
                    int num = int.Parse(alfaStrArray[i], formatProvider);
                    alfaIntArray.Add((double)num);
                }
                catch (Exception ex)
                {
                    // A failed part is only logged at debug level, and the loop goes on with the
                    // next part.
                    LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                }
            }
            // If no part could be read, the value stays undefined rather than holding an empty
            // array.
            if (alfaIntArray.Count > 0)
            {
                this.datum = alfaIntArray;
            }
        }
    }
}
