using System;
using System.Globalization;
using System.Xml;
using QuanoLix;

using static QuanoLix.LogHelper;

namespace AlfaCore
{
    /// <summary>
    /// Handling of integer values in ALFA.
    /// </summary>
    public class AlfaIntValue : AlfaValue
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public AlfaIntValue() : base(AlfaValueType.Integer)
        {
            // Not a valid value as initialization.
            this.datum = int.MinValue;
        }

        /// <summary>
        /// Constructor with int init value.
        /// </summary>
        /// <param name="aNum">An init value.</param>
        public AlfaIntValue(int aNum) : base(AlfaValueType.Integer)
        {
            // int.MinValue is the undefined marker, so constructing with that number gives an
            // undefined value.
            this.datum = aNum;
        }

        /// <summary>
        /// Constructor with long init value.
        /// </summary>
        /// <param name="aNum">An init value.</param>
        public AlfaIntValue(long aNum) : base(AlfaValueType.Integer)
        {
            try
            {
                // Convert.ToInt32(long) throws OverflowException outside the int range. The
                // exception is only logged, and datum is not assigned here.
                this.datum = Convert.ToInt32(aNum);
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc, false);
            }
        }

        /// <summary>
        /// Constructor with double init value.
        /// </summary>
        /// <param name="aNum">An init value.</param>
        public AlfaIntValue(double aNum) : base(AlfaValueType.Integer)
        {
            try
            {
                // Convert.ToInt32(double) rounds half to even: 2.5 gives 2, 3.5 gives 4 and -1.5
                // gives -2. NaN and out-of-range values throw; that is logged and datum is not
                // assigned.
                this.datum = Convert.ToInt32(aNum);
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc, false);
            }
        }

        /// <summary>
        /// Constructor initializing with string using a specified culture.
        /// </summary>
        /// <param name="sNum">An init value.</param>
        public AlfaIntValue(string sNum) : base(AlfaValueType.Integer)
        {
            try
            {
                // Parsing uses the thread's current culture and does not allow a decimal point.
                // Under en-US, "1,234" gives 1234 and "12.5" fails. Under de-DE, "1.234" gives
                // 1234. A null string throws, and that is caught and logged.
                CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;

                this.datum = int.Parse(sNum,
                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands,
                    currentCulture.NumberFormat);
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc, false);
            }
        }

        /// <summary>
        /// Getter/setter for the value in an "int" type.
        /// </summary>
        public int Datum
        {
            get
            {
                // Replaces null with the undefined marker so the unboxing cast below cannot fail.
                if (this.datum == null)
                {
                    this.datum = int.MinValue;
                }

                return (int)this.datum;
            }
            set
            {
                this.datum = value;
            }
        }

        /// <summary>
        /// Clears the value to UNDEFINED.
        /// </summary>
        public override void Clear()
        {
            datum = int.MinValue;
        }

        /// <summary>
        /// Whether the value is defined.
        /// </summary>
        /// <returns>True if the value is defined; otherwise false.</returns>
        public override bool Defined()
        {
            if (datum == null)
            {
                return false;
            }

            // A stored int.MinValue cannot be told apart from undefined, so that number is never
            // reported as a real value.
            if (this.Datum == int.MinValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set the value to the one passed. Should work with types such as AlfaIntValue, string, int and double.
        /// Other types leave the value unchanged.
        /// </summary>
        /// <param name="aVal">The object to copy from.</param>
        /// <returns>Self.</returns>
        public override AlfaValue Set(object aVal)
        {
            // The snapshot lets the finally block compare old and new values for change tracking.
            // The nested Set overloads run their own check too, so a single call can check twice.
            AlfaValue oldValue = GetCopy();

            try
            {
                if (aVal == null)
                {
                    this.datum = int.MinValue;
                    return this;
                }

                if (aVal is AlfaValue)
                {
                    return Set((AlfaValue)aVal);
                }

                // Only null, AlfaValue, string, int and double are handled. A boxed float, long or
                // decimal falls through and leaves the value unchanged.
                if (aVal is string)
                {
                    Set((string)aVal);
                }

                if (aVal is int)
                {
                    Set((int)aVal);
                }

                if (aVal is double aDoubleValue)
                {
                    Set(aDoubleValue);
                }

                return this;
            }
            finally
            {
                CheckValueChanged(oldValue);
            }
        }

        /// <summary>
        /// Set from an existing value. Two values are equal if they are of the same type
        /// and have equal datum.
        /// </summary>
        /// <param name="aVal">The AlfaValue to copy from.</param>
        /// <returns>Self.</returns>
        public override AlfaValue Set(AlfaValue aVal)
        {
            AlfaValue oldValue = GetCopy();

            try
            {
                // An undefined source of any type clears this value.
                if (!aVal.Defined())
                {
                    this.datum = int.MinValue;
                    return this;
                }

                // Source types not listed here, such as BOOLEAN or REFERENCE, leave the value
                // unchanged. A STRING source goes through the culture parse in Set(string).
                switch (aVal.Type)
                {
                    case AlfaValueType.String:
                        Set(((AlfaStrValue)aVal).Datum);
                        break;

                    case AlfaValueType.Integer:
                        Set(((AlfaIntValue)aVal).Datum);
                        break;

                    case AlfaValueType.Real:
                        Set(((AlfaRealValue)aVal).Datum);
                        break;
                }

                return this;
            }
            finally
            {
                CheckValueChanged(oldValue);
            }
        }

        /// <summary>
        /// Set from int.
        /// </summary>
        /// <param name="iVal">The value to set from.</param>
        /// <returns>Self.</returns>
        public override AlfaValue Set(int iVal)
        {
            AlfaValue oldValue = GetCopy();
            this.datum = iVal;
            CheckValueChanged(oldValue);

            return this;
        }

        /// <summary>
        /// Set from string using culture info.
        /// </summary>
        /// <param name="aVal">The value to set from.</param>
        /// <returns>Self.</returns>
        public override AlfaValue Set(string aVal)
        {
            AlfaValue oldValue = GetCopy();

            try
            {
                // Only exactly "" clears the value. A null, whitespace-only or unparsable string,
                // such as "12.5", makes TryParse fail and keeps the previous value.
                if (aVal == "")
                {
                    this.datum = int.MinValue;
                }
                else
                {
                    try
                    {
                        CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                        int i = 0;
                        if (int.TryParse(aVal,
                            NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands,
                            currentCulture.NumberFormat, out i))
                        {
                            this.datum = i;
                        }
                    }
                    catch (Exception) { }
                }

                return this;
            }
            finally
            {
                CheckValueChanged(oldValue);
            }
        }

        /// <summary>
        /// Set from double.
        /// </summary>
        /// <param name="aVal">The value to set from.</param>
        /// <returns>Self.</returns>
        public override AlfaValue Set(double aVal)
        {
            AlfaValue oldValue = GetCopy();

            try
            {
                // Rounds half to even, as in the double constructor. NaN or an overflowing value
                // is logged and keeps the previous value.
                this.datum = Convert.ToInt32(aVal);
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc, false);
            }
            finally
            {
                CheckValueChanged(oldValue);
            }

            return this;
        }

        /// <summary>
        /// Set from float.
        /// </summary>
        /// <param name="aVal">The value to set from.</param>
        /// <returns>Self.</returns>
        public override AlfaValue Set(float aVal)
        {
            AlfaValue oldValue = GetCopy();

            try
            {
                // Rounds half to even. NaN or an overflowing float is logged and keeps the
                // previous value.
                this.datum = Convert.ToInt32(aVal);
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc, false);
            }
            finally
            {
                CheckValueChanged(oldValue);
            }

            return this;
        }

        /// <summary>
        /// Returns a copy of this object. The copy has the same type and content as the original.
        /// </summary>
        /// <returns>An identical copy of this object.</returns>
        public override AlfaValue GetCopy()
        {
            // An undefined value copies as a fresh default instance holding the int.MinValue
            // marker.
            if (this.Defined() == false)
            {
                return new AlfaIntValue();
            }

            return new AlfaIntValue((int)this.datum);
        }

        /// <summary>
        /// Get contents from buffer.
        /// </summary>
        /// <param name="aBuffer">The buffer instance.</param>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            // The layout is one flag byte, then an int32 only when the flag is nonzero. Any
            // nonzero flag counts as defined.
            if (aBuffer.GetByte() != 0)
            {
                this.datum = aBuffer.GetInt();
            }
            else
            {
                this.datum = int.MinValue;
            }
        }

        public override void GetFromStream(System.IO.BinaryReader aReader)
        {
            if (aReader.ReadByte() != 0)
            {
                this.datum = aReader.ReadInt32();
            }
            else
            {
                this.datum = int.MinValue;
            }
        }

        /// <summary>
        /// Put contents into buffer.
        /// </summary>
        /// <param name="aBuffer">The buffer instance.</param>
        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            if (this.Defined())
            {
                // The writer emits exactly 1 or 0 as the flag. An undefined value takes one byte,
                // a defined one five.
                byte i = 1;
                aBuffer.Put(i);
                aBuffer.Put((int)this.datum);
            }
            else
            {
                byte i = 0;
                aBuffer.Put(i);
            }
        }

        public override void PutIntoStream(System.IO.BinaryWriter aWriter)
        {
            if (this.Defined())
            {
                byte i = 1;
                aWriter.Write(i);
                aWriter.Write((int)this.datum);
            }
            else
            {
                byte i = 0;
                aWriter.Write(i);
            }
        }

        /// <summary>
        /// Write data as xml.
        /// </summary>
        /// <param name="xmlWriter">The xml writer object.</param>
        public override void WriteXmlDatum(AlfaXmlWriter xmlWriter)
        {
            if (this.Defined())
            {
                // XmlConvert formats with the invariant culture. An undefined value writes no
                // attribute, and ReadXmlDatum then leaves the target value as it was.
                xmlWriter.WriteAttributeString("Datum", XmlConvert.ToString(this.Datum));
            }
        }

        /// <summary>
        /// Read data from xml.
        /// </summary>
        /// <param name="xmlReader">The xml reader object.</param>
        public override void ReadXmlDatum(XmlReader xmlReader)
        {
            for (int i = 0; i < xmlReader.AttributeCount; i++)
            {
                xmlReader.MoveToAttribute(i);

                // Three attribute names are accepted and the first match wins. Text that is not a
                // valid integer makes XmlConvert throw FormatException.
                if (xmlReader.Name == "IntegerValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value")
                {
                    this.Datum = XmlConvert.ToInt32(xmlReader.Value);
                    return;
                }
            }
        }

        /// <summary>
        /// Memory size estimation.
        /// </summary>
        /// <returns>The amount of bytes are used by this object.</returns>
        public override int GetMemorySize()
        {
            // These are fixed estimates: 16 bytes when undefined and 20 when defined.
            int size = 16;               // Based on sample product

            if (this.Defined() == true)
            {
                size += 4;           // Based on sample product
            }

            return size;
        }
    }
}
