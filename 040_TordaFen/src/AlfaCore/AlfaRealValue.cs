using System;
using System.Globalization;
using System.Xml;
using QuanoLix;

using static QuanoLix.LogHelper;

namespace AlfaCore
{
    /// <summary>
    /// This class derived from AlfaValue provides functionality to
    /// use the ALFA real data type.
    /// </summary>
    public class AlfaRealValue : AlfaValue
    {
        /// <summary>
        /// The precision used for rounding and printing. Currently not used.
        /// </summary>
        protected int precision = 2;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AlfaRealValue() : base(AlfaValueType.Real)
        {
            // double.MinValue is the undefined marker, so that number cannot be held as a real
            // value.
            this.datum = double.MinValue;
        }

        /// <summary>
        /// Constructor with int init value.
        /// </summary>
        /// <param name="aNum">An init value.</param>
        public AlfaRealValue(int aNum) : base(AlfaValueType.Real)
        {
            try
            {
                // Every int converts to double exactly, so this conversion never loses digits.
                this.datum = Convert.ToDouble(aNum);
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc, false);
            }
        }

        /// <summary>
        /// Constructor with long init value.
        /// </summary>
        /// <param name="aNum">An init value.</param>
        public AlfaRealValue(long aNum) : base(AlfaValueType.Real)
        {
            try
            {
                // A long with magnitude above 2^53 loses precision, for example 9007199254740993
                // becomes 9007199254740992.
                this.datum = Convert.ToDouble(aNum);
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
        public AlfaRealValue(double aNum) : base(AlfaValueType.Real)
        {
            this.datum = aNum;
        }

        /// <summary>
        /// Constructor with string init value.
        /// </summary>
        /// <param name="sNum">An init value.</param>
        public AlfaRealValue(string sNum) : base(AlfaValueType.Real)
        {
            // Goes through Set(string), so the culture parsing and clearing rules match later
            // assignments.
            Set(sNum);
        }

        //Getter/Setter
        /// <summary>
        /// Gets or sets the precision.
        /// </summary>
        public int Precision
        {
            get
            {
                return this.precision;
            }
            set
            {
                this.precision = value;
            }
        }

        /// <summary>
        /// Getter/setter for the value in a "double" type.
        /// </summary>
        public double Datum
        {
            get
            {
                if (this.datum == null)
                {
                    this.datum = double.MinValue;
                }

                return (double)this.datum;
            }
            set
            {
                this.datum = value;
            }
        }

        /// <summary>
        /// Overridden method to determine whether this object's value is defined.
        /// </summary>
        /// <returns>True if defined; false otherwise.</returns>
        public override bool Defined()
        {
            if (this.datum == null)
            {
                return false;
            }

            // NaN is not equal to the marker, so a stored NaN counts as defined.
            if ((double)this.datum == double.MinValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clear the value declaring it non-defined / unknown.
        /// </summary>
        public override void Clear()
        {
            this.datum = double.MinValue;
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
                if (!aVal.Defined())
                {
                    this.datum = double.MinValue;
                    return this;
                }

                switch (aVal.Type)
                {
                    // Text that does not parse clears the value, unlike AlfaIntValue, which keeps
                    // its previous value.
                    case AlfaValueType.String:
                        try
                        {
                            string str = ((AlfaStrValue)aVal).Datum;
                            Set(str);
                        }
                        catch (Exception)
                        {
                            // Unable to convert to double
                            Clear();
                        }

                        break;

                    case AlfaValueType.Real:
                        // Assigns directly, so only this method's change check runs.
                        this.datum = ((AlfaRealValue)aVal).Datum;
                        break;

                    case AlfaValueType.Integer:
                        Set(((AlfaIntValue)aVal).Datum);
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
        /// Set the value to the one passed. Should work with types such as AlfaIntValue, string, int and double.
        /// Other types leave the value unchanged.
        /// </summary>
        /// <param name="aVal">The AlfaValue object to copy the value from.</param>
        /// <returns>This object.</returns>
        public override AlfaValue Set(object aVal)
        {
            AlfaValue oldValue = GetCopy();

            try
            {
                if (aVal == null)
                {
                    this.datum = double.MinValue;
                    return this;
                }

                try
                {
                    if (aVal is AlfaValue)
                    {
                        return Set((AlfaValue)aVal);
                    }

                    if (aVal is string)
                    {
                        Set((string)aVal);
                    }

                    // A boxed float, long or decimal matches none of these tests and leaves the
                    // value unchanged.
                    if (aVal is double aDoubleValue)
                    {
                        this.datum = aDoubleValue;
                    }

                    if (aVal is int)
                    {
                        Set((int)aVal);
                    }
                }
                catch (Exception)
                {
                    // Unable to convert to double
                    Clear();
                }

                return this;
            }
            finally
            {
                CheckValueChanged(oldValue);
            }
        }

        /// <summary>
        /// Sets the value from the one passed. Should work with types such as AlfaIntValue.
        /// </summary>
        /// <param name="aVal">The source int to copy from.</param>
        /// <returns>This object.</returns>
        public override AlfaValue Set(int aVal)
        {
            AlfaValue oldValue = GetCopy();

            try
            {
                this.datum = Convert.ToDouble(aVal);
                return this;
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
        /// Sets the value from a string.
        /// </summary>
        /// <param name="aStr">The source string to copy from.</param>
        /// <returns>This object.</returns>
        public override AlfaValue Set(string aStr)
        {
            AlfaValue oldValue = GetCopy();

            try
            {
                // Both null and "" clear the value.
                if (String.IsNullOrEmpty(aStr))
                {
                    Clear();
                    return this;
                }

                CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                double d;
                // NumberStyles.Currency allows the currency symbol, group separators, a decimal
                // point and parentheses for negatives, but not an exponent. Under en-US,
                // "($1,234.50)" gives -1234.5 and "1e3" fails.
                if (double.TryParse(aStr, NumberStyles.Currency, currentCulture.NumberFormat, out d))
                {
                    this.datum = d;
                }
                else
                {
                    // Unlike AlfaIntValue, unparsable text clears the value rather than keeping
                    // the old one.
                    Clear();
                }
            }
            finally
            {
                CheckValueChanged(oldValue);
            }

            return this;
        }

        /// <summary>
        /// Sets the value from a double.
        /// </summary>
        /// <param name="aVal">The source double to copy from.</param>
        /// <returns>This object.</returns>
        public override AlfaValue Set(double aVal)
        {
            AlfaValue oldValue = GetCopy();
            this.datum = aVal;
            CheckValueChanged(oldValue);

            return this;
        }

        /// <summary>
        /// Sets the value from a float.
        /// </summary>
        /// <param name="aVal">The source float to copy from.</param>
        /// <returns>This object.</returns>
        public override AlfaValue Set(float aVal)
        {
            AlfaValue oldValue = GetCopy();

            try
            {
                // float to double is exact in binary but exposes the float's rounding: 0.1f
                // becomes 0.10000000149011612.
                this.datum = Convert.ToDouble(aVal);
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
        /// Overriden method to return the string representations of the object.
        /// </summary>
        /// <returns>String representation of this object.</returns>
        public override string ToString()
        {
            if (!this.Defined())
            {
                return "";
            }

            CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Uses the current culture with no group separators. Under de-DE, 1234.5 gives
            // "1234,5", which Set(string) parses back under the same culture.
            return Convert.ToString(this.datum, currentCulture.NumberFormat);
        }

        /// <summary>
        /// Returns a copy of this object. The copy has the same type and content as the original.
        /// </summary>
        /// <returns>Identical copy of this object.</returns>
        public override AlfaValue GetCopy()
        {
            if (!Defined())
            {
                return new AlfaRealValue();
            }

            return new AlfaRealValue((double)this.datum);
        }

        /// <summary>
        /// Get contents from buffer.
        /// </summary>
        /// <param name="aBuffer">The buffer instance.</param>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            // The layout is one flag byte, then an 8-byte double only when the flag is nonzero.
            if (aBuffer.GetByte() != 0)
            {
                this.datum = aBuffer.GetDouble();
            }
            else
            {
                this.datum = double.MinValue;
            }
        }

        public override void GetFromStream(System.IO.BinaryReader aReader)
        {
            if (aReader.ReadByte() != 0)
            {
                this.datum = aReader.ReadDouble();
            }
            else
            {
                this.datum = double.MinValue;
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
                byte i = 1;
                aBuffer.Put(i);
                aBuffer.Put((double)this.datum);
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
                aWriter.Write((double)this.datum);
            }
            else
            {
                byte i = 0;
                aWriter.Write(i);
            }
        }

        /// <summary>
        /// Writing data as xml.
        /// </summary>
        /// <param name="xmlWriter">The xml writer object.</param>
        public override void WriteXmlDatum(AlfaXmlWriter xmlWriter)
        {
            if (this.Defined())
            {
                // XmlConvert writes with the invariant culture, independent of the thread culture
                // used by ToString.
                xmlWriter.WriteAttributeString("Datum", XmlConvert.ToString(this.Datum));
            }
        }

        /// <summary>
        /// Reading data from xml.
        /// </summary>
        /// <param name="xmlReader">The xml reader object.</param>
        public override void ReadXmlDatum(XmlReader xmlReader)
        {
            for (int i = 0; i < xmlReader.AttributeCount; i++)
            {
                xmlReader.MoveToAttribute(i);

                // Three attribute names are accepted and the first match wins. Invalid text makes
                // XmlConvert throw FormatException.
                if (xmlReader.Name == "RealValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value")
                {
                    this.Datum = XmlConvert.ToDouble(xmlReader.Value);
                    break;
                }
            }
        }

        /// <summary>
        /// Memory size estimation.
        /// </summary>
        /// <returns>The amount of bytes the object takes up in memory.</returns>
        public override int GetMemorySize()
        {
            // These are fixed estimates: 16 bytes when undefined and 32 when defined.
            int size = 16;           // Based on sample product

            if (this.Defined() == true)
            {
                size += 16;       // Based on sample product
            }

            return size;
        }
    }
}
