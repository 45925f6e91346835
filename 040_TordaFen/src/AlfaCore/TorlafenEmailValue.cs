/*
 * Stores an e-mail address as a string and moves it between binary buffers or streams, XML and
 * other values. Every Set overload first takes a snapshot with GetCopy and afterwards passes it to
 * CheckValueChanged, so change reporting compares the state before and after. The object and
 * AlfaValue overloads run that check in a finally block, so it runs on every exit path, including
 * a nested Set that returns or throws. The binary form is a one-byte flag followed by the string
 * when the value is defined. The XML form is a single "To" attribute. SetFromText assigns the
 * datum directly and does no change check of its own.
 */
using System.IO;
using QuanoLix;
using System.Xml;
using System;

namespace AlfaCore
{
    /// <summary>
    /// Holds an e-mail address as plain text; no format check is made when setting it.
    /// </summary>
    public class AlfaEmailValue : AlfaValue
    {
        public AlfaEmailValue() : base(AlfaValueType.Email)
        {
        }

        public AlfaEmailValue(string aMail) : base(AlfaValueType.Email)
        {
            this.datum = aMail;
        }

        public string Datum
        {
            get
            {
                return (string)this.datum;
            }
            set
            {
                this.datum = value;
            }
        }

        /// <summary>
        /// An undefined value copies to a fresh empty instance. A defined one goes through
        /// Set(AlfaValue), whose Email branch puts the same string into the new instance.
        /// </summary>
        public override AlfaValue GetCopy()
        {
            if (!this.Defined())
            {
                return new AlfaEmailValue();
            }
            AlfaEmailValue alfaEmailValue = new AlfaEmailValue();
            // The copy is filled through Set, which also runs change checking on the new copy.
            alfaEmailValue.Set(this);
            return alfaEmailValue;
        }

        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            this.Clear();
            // Any nonzero flag means a string follows, while other types in this set of files
            // require exactly 1.
            if (aBuffer.GetByte() != 0)
            {
                // Because "" is set before reading, a GetString that throws leaves an empty string
                // rather than a null datum.
                this.datum = "";
                this.datum = aBuffer.GetString();
                return;
            }
            this.datum = null;
        }

        /// <summary>
        /// Unlike GetFromBuffer, this does not clear first, but both paths overwrite the datum
        /// anyway.
        /// </summary>
        public override void GetFromStream(BinaryReader aReader)
        {
            if (aReader.ReadByte() != 0)
            {
                this.datum = "";
                // No Clear runs here first, so a ReadString that throws leaves "" in place of the
                // earlier address.
                this.datum = aReader.ReadString();
                return;
            }
            this.datum = null;
        }

        /// <summary>
        /// Writes flag 1 and the string when defined, otherwise a lone 0. The read side accepts any
        /// nonzero flag, but this side only ever writes 0 or 1.
        /// </summary>
        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            if (this.Defined())
            {
                byte b = 1;
                aBuffer.Put(b);
                aBuffer.Put((string)this.datum);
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
                aWriter.Write((string)this.datum);
                return;
            }
            byte b2 = 0;
            aWriter.Write(b2);
        }

        public override AlfaValue Set(AlfaValue aVal)
        {
            AlfaValue copy = this.GetCopy();
            AlfaValue result;
            try
            {
                this.Clear();
                // Clear has already run, so a null or undefined source ends with the value
                // cleared.
                if (aVal == null || !aVal.Defined())
                {
                    result = this;
                }
                else
                {
                    AlfaValueType type = aVal.Type;
                    // Only e-mail and string values are taken; any other type leaves the value
                    // cleared.
                    if (type != AlfaValueType.Email)
                    {
                        if (type != AlfaValueType.String)
                        {
                            result = this;
                        }
                        else
                        {
                            result = this.SetFromText(((AlfaStrValue)aVal).Datum);
                        }
                    }
                    else
                    {
                        result = this.SetFromText((string)aVal.Datum);
                    }
                }
            }
            finally
            {
                // This runs even if a cast or SetFromText throws, so whatever state was reached is
                // still compared against the snapshot.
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
                    this.Clear();
                    result = this;
                }
                else
                {
                    if (aVal is string)
                    {
                        // String and AlfaValue inputs go to the typed overloads, which report
                        // their own change; this finally then checks again against the same
                        // earlier snapshot.
                        result = this.Set((string)aVal);
                    }
                    else
                    {
                        if (aVal is AlfaValue)
                        {
                            result = this.Set((AlfaValue)aVal);
                        }
                        else
                        {
                            // Any other object type leaves the current address untouched rather
                            // than cleared, unlike the null case.
                            result = this;
                        }
                    }
                }
            }
            finally
            {
                this.CheckValueChanged(copy);
            }
            return result;
        }

        public override AlfaValue Set(string aVal)
        {
            AlfaValue alfaValue = this.GetCopy();
            this.Clear();
            // Stored as given, so an empty string is kept rather than cleared.
            this.datum = aVal;
            this.CheckValueChanged(alfaValue);
            return this;
        }

        public override string ToString()
        {
            if (!this.Defined())
            {
                return "";
            }
            return this.Datum.ToString();
        }

        public override void WriteXmlDatum(AlfaXmlWriter xmlWriter)
        {
            if (!this.Defined())
            {
                return;
            }
            // An undefined value writes no attribute, so ReadXmlDatum reads it back as an empty
            // string rather than a null datum.
            xmlWriter.WriteAttributeString("To", this.Datum);
        }

        public override void ReadXmlDatum(XmlReader xmlReader)
        {
            // The datum is set to "" first, so a reader with no "To" attribute leaves an empty
            // address rather than the previous one.
            this.datum = "";
            for (int i = 0; i < xmlReader.AttributeCount ; i++)
            {
                xmlReader.MoveToAttribute(i);
                if (xmlReader.Name == "To")
                {
                    this.Datum = xmlReader.Value;
                }
            }
        }

        public override int GetMemorySize()
        {
            int num = 16;
            if (this.Defined())
            {
                num += this.Datum.Length * 2;
            }
            return num;
        }

        /// <summary>
        /// Returns the stored string itself, or "" when undefined, the same as ToString.
        /// </summary>
        public string ToText()
        {
            if (!this.Defined())
            {
                return "";
            }
            return this.Datum;
        }

        /// <summary>
        /// Assigns without taking a snapshot or calling CheckValueChanged, so a change is reported
        /// only when a caller such as Set(AlfaValue) wraps it.
        /// </summary>
        public AlfaValue SetFromText(string aVal)
        {
            this.Clear();
            this.datum = aVal;
            return this;
        }
    }
}
