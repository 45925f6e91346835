/*
 * Holds a named link as an AlfaUri and converts it to and from text, binary buffers or streams,
 * and XML attributes. Text is split by AlfaStrArray: two entries give the name and link, one entry
 * gives a link with an empty name, and any other count leaves the value undefined. The binary
 * forms write a flag byte of 1 followed by the AlfaUri's own data. The Set overloads snapshot the
 * old value with GetCopy and pass it to CheckValueChanged. Set(object) routes strings and
 * AlfaValues to the typed overloads.
 */
using System.IO;
using QuanoLix;
using System.Xml;

namespace AlfaCore
{
    public class AlfaUrlValue : AlfaValue
    {
        public AlfaUrlValue() : base(AlfaValueType.Url)
        {
        }

        public AlfaUrlValue(string aName, string aLink) : base(AlfaValueType.Url)
        {
            this.datum = new AlfaUri(aName, aLink);
        }

        public AlfaUrlValue(string commaValue) : base(QuanoLix.AlfaValueType.Url)
        {
            // Runs the whole Set(string) path, including its GetCopy snapshot and change check,
            // while the object is still being constructed.
            Set(commaValue);
        }

        public AlfaUri Datum
        {
            get
            {
                return (AlfaUri)this.datum;
            }
            set
            {
                this.datum = value;
            }
        }

        public override AlfaValue GetCopy()
        {
            if (this.Defined())
            {
                // The copy gets a new TorlafenUri built from the name and link, so changes to the
                // copy do not affect this value.
                return new AlfaUrlValue(this.Datum.Name, this.Datum.Link);
            }
            return new AlfaUrlValue();
        }

        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            this.Clear();
            if (aBuffer.GetByte() == 1)
            {
                // The AlfaUri is read into a local and assigned only after the read finishes, so
                // an exception while reading leaves datum null.
                this.datum = null;
                AlfaUri alfaUri = new AlfaUri();
                alfaUri.GetFromBuffer(aBuffer);
                this.datum = alfaUri;
            }
        }

        public override void GetFromStream(BinaryReader aReader)
        {
            this.Clear();
            if (aReader.ReadByte() == 1)
            {
                // Same order as GetFromBuffer: datum stays null until the AlfaUri has been read.
                this.datum = null;
                AlfaUri alfaUri = new AlfaUri();
                alfaUri.GetFromStream(aReader);
                this.datum = alfaUri;
            }
        }

        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            // GetFromBuffer reads the value back as defined only when the flag is exactly 1.
            byte b = (byte)(this.Defined() ? 1 : 0);
            aBuffer.Put(b);
            if (b == 1)
            {
                this.Datum.PutIntoBuffer(aBuffer);
            }
        }

        public override void PutIntoStream(BinaryWriter aWriter)
        {
            byte b = (byte)(this.Defined() ? 1 : 0);
            aWriter.Write(b);
            if (b == 1)
            {
                this.Datum.PutIntoStream(aWriter);
            }
        }

        public override AlfaValue Set(AlfaValue aVal)
        {
            AlfaValue copy = this.GetCopy();
            AlfaValue result;
            try
            {
                // Clearing first means that a null, undefined or unsupported source leaves this
                // value undefined. The finally reports the change even if SetFromText throws.
                this.Clear();
                if (aVal == null || !aVal.Defined())
                {
                    result = this;
                }
                else
                {
                    AlfaValueType type = aVal.Type;
                    if (type == AlfaValueType.String)
                    {
                        // A String source is parsed by SetFromText, which runs no change check of
                        // its own; the finally here covers it.
                        result = SetFromText(((AlfaStrValue)aVal).Datum);
                    }
                    else if (type != AlfaValueType.Url)
                    {
                        result = this;
                    }
                    else
                    {
                        // A Url source gets a new AlfaUri built from its datum instead of sharing
                        // it.
                        this.datum = new AlfaUri((AlfaUri)aVal.Datum);
                        result = this;
                    }
                }
            }
            finally
            {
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
                            // Objects that are neither strings nor AlfaValues are ignored, so the
                            // current value is kept rather than cleared.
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
            // Clearing first means that zero entries, or more than two, leave the value undefined.
            this.Clear();
            AlfaStrArray alfaStrArray = new AlfaStrArray();
            alfaStrArray.SetFromText(aVal);
            if (alfaStrArray.Count == 2)
            {
                // Two entries become the name and the link; for entries "Docs" and "guide", the
                // name is "Docs" and the link is "guide".
                this.datum = new AlfaUri(alfaStrArray[0], alfaStrArray[1]);
            }
            else
            {
                if (alfaStrArray.Count == 1)
                {
                    // A single entry is taken as the link, with an empty name.
                    this.datum = new AlfaUri("", alfaStrArray[0]);
                }
            }
            this.CheckValueChanged(alfaValue);
            return this;
        }

        public override string ToString()
        {
            if (!this.Defined())
            {
                return "";
            }
            // Calls AlfaUri's own ToText, not the ToText of this class below.
            return this.Datum.ToText();
        }

        public override void WriteXmlDatum(AlfaXmlWriter xmlWriter)
        {
            if (!this.Defined())
            {
                return;
            }
            // The two attributes are read back under the same names by ReadXmlDatum.
            xmlWriter.WriteAttributeString("UrlName", this.Datum.Name);
            xmlWriter.WriteAttributeString("UrlLink", this.Datum.Link);
        }

        public override void ReadXmlDatum(XmlReader xmlReader)
        {
            // A new empty AlfaUri replaces the current one before any attribute is read, so a
            // missing attribute leaves that field as a new AlfaUri sets it.
            this.datum = new AlfaUri();
            for (int i = 0; i < xmlReader.AttributeCount ; i++)
            {
                xmlReader.MoveToAttribute(i);
                // UrlValue is read as the name, the same as UrlName; if both are present, the
                // later one wins.
                if (xmlReader.Name == "UrlValue" || xmlReader.Name == "UrlName")
                {
                    this.Datum.Name = xmlReader.Value;
                }
                else if (xmlReader.Name == "UrlLink")
                {
                    this.Datum.Link = xmlReader.Value;
                }
            }
        }

        public override int GetMemorySize()
        {
            // Adds two bytes per character of the name and the link to a fixed 16; the name "Docs"
            // with a 10-character link gives 16 + 8 + 20 = 44. Both strings must be non-null when
            // the value is defined.
            int num = 16;
            if (this.Defined())
            {
                num += ((AlfaUri)this.datum).Name.Length * 2 + ((AlfaUri)this.datum).Link.Length * 2;
            }
            return num;
        }

        public string ToText()
        {
            if (!this.Defined())
            {
                return "";
            }
            // Name and link are joined by CR LF; SetFromText reads text through
            // TorlafenStrArray.Set, unlike Set(string), which uses SetFromText on the array.
            return ((AlfaUri)this.datum).Name + "\r\n" + ((AlfaUri)this.datum).Link;
        }

        public AlfaValue SetFromText(string aVal)
        {
            // Clears without a GetCopy snapshot or a CheckValueChanged call, so a direct caller
            // gets no change report; Set(AlfaValue) wraps this method with one.
            this.Clear();
            AlfaStrArray alfaStrArray = new AlfaStrArray();
            // This uses TorlafenStrArray.Set, whereas Set(string) uses
            // TorlafenStrArray.SetFromText, so the two can split the same text differently.
            alfaStrArray.Set(aVal);
            // Entry counts are handled as in Set(string): two give the name and link, one gives a
            // link with an empty name, and any other count leaves the value undefined.
            if (alfaStrArray.Count == 2)
            {
                this.datum = new AlfaUri(alfaStrArray[0], alfaStrArray[1]);
            }
            else
            {
                if (alfaStrArray.Count == 1)
                {
                    this.datum = new AlfaUri("", alfaStrArray[0]);
                }
            }
            return this;
        }
    }
}
