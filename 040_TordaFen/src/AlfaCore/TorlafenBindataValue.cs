/*
 * Holds a single string of the Bindata type and moves it between memory, a binary buffer or
 * stream, and XML attributes. The binary forms start with a flag byte: 1 followed by the string
 * when the value is defined, or 0 alone otherwise. The readers clear first, so any flag other than
 * 1 leaves the value undefined. Each Set overload takes a GetCopy snapshot before changing
 * anything and passes it to CheckValueChanged.
 */
using System.IO;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaBindataValue : AlfaValue
    {
        public AlfaBindataValue() : base(AlfaValueType.Bindata)
        {
        }

        public AlfaBindataValue(string aBindata) : base(AlfaValueType.Bindata)
        {
            this.datum = aBindata;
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
        /// Builds a separate instance, defined or not, so the Set overloads can keep the old value
        /// as a snapshot for CheckValueChanged.
        /// </summary>
        public override AlfaValue GetCopy()
        {
            if (this.Defined())
            {
                return new AlfaBindataValue((string)this.datum);
            }
            return new AlfaBindataValue();
        }

        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            // Clearing first means that a flag other than 1 leaves the value undefined instead of
            // keeping the old text.
            this.Clear();
            if (aBuffer.GetByte() == 1)
            {
                this.datum = aBuffer.GetString();
            }
        }

        public override void GetFromStream(BinaryReader aReader)
        {
            // Same flag rule as GetFromBuffer.
            this.Clear();
            if (aReader.ReadByte() == 1)
            {
                this.datum = aReader.ReadString();
            }
        }

        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            // An undefined value is written as one byte; the string follows only when the flag is
            // 1, which is the flag GetFromBuffer tests.
            byte b = (byte)(this.Defined() ? 1 : 0);
            aBuffer.Put(b);
            if (b == 1)
            {
                aBuffer.Put((string)this.datum);
            }
        }

        public override void PutIntoStream(BinaryWriter aWriter)
        {
            byte b = (byte)(this.Defined() ? 1 : 0);
            aWriter.Write(b);
            if (b == 1)
            {
                aWriter.Write((string)this.datum);
            }
        }

        public override AlfaValue Set(AlfaValue aVal)
        {
            AlfaValue alfaValue = this.GetCopy();
            if (aVal == null || !aVal.Defined())
            {
                this.Clear();
            }
            else
            {
                // Any defined value is stored as the text of its Datum, whatever its type; for
                // example, a Datum holding the number 42 stores "42".
                this.datum = aVal.Datum.ToString();
            }
            CheckValueChanged(alfaValue);
            return this;
        }

        public override AlfaValue Set(object aVal)
        {
             AlfaValue copy = GetCopy();
            try
            {
                if (aVal == null)
                {
                    Clear();
                    return this;
                }
                else
                {
                    if (aVal is AlfaValue)
                    {
                        // The delegated call runs CheckValueChanged itself, and the finally below
                        // runs it again with the snapshot taken here.
                        return Set((AlfaValue)aVal);
                    }
                    // Other objects are stored as their ToString text.
                    this.datum = aVal.ToString();
                    return this;
                }
            }
            finally
            {
                this.CheckValueChanged(copy);
            }

        }

        public override AlfaValue Set(string aVal)
        {
            AlfaValue alfaValue = this.GetCopy();
            this.Clear();
            // Null and the empty string both leave the value cleared, so "" is never stored
            // through this overload.
            if (aVal != null && !aVal.Equals(""))
            {
                this.datum = aVal;
            }
            this.CheckValueChanged(alfaValue);
            return this;
        }

        public string CreateGuid()
        {
            this.datum = AlfaGuid.New();
            return (string)this.datum;
        }

        public override void WriteXmlDatum(AlfaXmlWriter xmlWriter)
        {
            if (!this.Defined())
            {
                return;
            }
            // An undefined value writes no attribute.
            xmlWriter.WriteAttributeString("Datum", this.Datum);
        }

        public override void ReadXmlDatum(System.Xml.XmlReader xmlReader)
        {
            for (int i = 0; i < xmlReader.AttributeCount ; i++)
            {
                xmlReader.MoveToAttribute(i);
                // Both names are accepted; if both are present, the later one in attribute order
                // wins, and if neither is present the current value is kept because nothing is
                // cleared first.
                if (xmlReader.Name == "Datum" || xmlReader.Name == "Value")
                {
                    this.Datum = xmlReader.Value;
                }
            }
        }

        public override int GetMemorySize()
        {
            // Adds two bytes per character to a fixed 16; for "abc" that is 16 + 6 = 22.
            int num = 16;
            if (this.Defined())
            {
                num += ((string)this.datum).Length * 2;
            }
            return num;
        }
    }
}
