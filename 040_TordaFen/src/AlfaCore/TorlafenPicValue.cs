/*
 * Wraps an AlfaImage as a Picture value and moves it between memory, a binary buffer or stream,
 * and XML attributes. The binary forms write a flag byte and then let the image write its own
 * data. The readers clear first and treat a zero flag as undefined and any other flag as an image
 * that follows. Each Set overload snapshots the old value with GetCopy and reports through
 * CheckValueChanged.
 */
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Holds a picture with its name, size, type and bytes; a defined picture is always its own
    /// TorlafenImage instance, except one passed directly as an object.
    /// </summary>
    public class AlfaPicValue : AlfaValue
    {
        public AlfaPicValue() : base(AlfaValueType.Picture)
        {
        }

        public AlfaPicValue(AlfaImage anImage) : this()
        {
            // Stores a new AlfaImage built from anImage instead of the caller's reference; GetCopy
            // relies on this constructor.
            this.datum = new AlfaImage(anImage);
        }

        public AlfaImage Datum
        {
            get
            {
                return (AlfaImage)this.datum;
            }
            set
            {
                this.datum = value;
            }
        }

        public override AlfaValue GetCopy()
        {
            if (!this.Defined())
            {
                return new AlfaPicValue();
            }
            return new AlfaPicValue((AlfaImage)this.datum);
        }

        public override AlfaValue Set(AlfaValue aValue)
        {
            AlfaValue copy = this.GetCopy();
            // Clearing before the checks means that a null, undefined or non-Picture source leaves
            // this value undefined rather than unchanged.
            this.Clear();
            if (aValue == null || !aValue.Defined() || aValue.Type != AlfaValueType.Picture)
            {
                this.CheckValueChanged(copy);
                return this;
            }
            // The cast holds because Type was checked to be Picture above.
            this.datum = new AlfaImage(((AlfaPicValue)aValue).Datum);
            this.CheckValueChanged(copy);
            return this;
        }

        public override AlfaValue Set(object aValue)
        {
            AlfaValue copy = this.GetCopy();
            this.Clear();
            if (aValue is AlfaImage)
            {
                this.datum = (AlfaImage)aValue;
            }
            else
            {
                // An AlfaPicValue goes through Set(AlfaValue), which builds a new image and runs
                // its own change check. Any other object, a string included, leaves the value
                // cleared.
                if (aValue is AlfaPicValue)
                {
                    this.Set((AlfaValue)aValue);
                }
            }
            this.CheckValueChanged(copy);
            return this;
        }

        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            this.Clear();
            // Any nonzero flag counts as defined here, although the writers below only emit 0 or
            // 1.
            if (aBuffer.GetByte() == 0)
            {
                return;
            }
            // The image reads the rest of the record itself, matching what PutIntoBuffer below
            // hands to AlfaImage.
            this.datum = new AlfaImage();
            ((AlfaImage)this.datum).GetFromBuffer(aBuffer);
        }

        public override void GetFromStream(BinaryReader aReader)
        {
            this.Clear();
            // Same flag rule as GetFromBuffer.
            if (aReader.ReadByte() == 0)
            {
                return;
            }
            this.datum = new AlfaImage();
            ((AlfaImage)this.datum).GetFromStream(aReader);
        }

        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            // An undefined picture is written as the single byte 0.
            byte b = (byte)(this.Defined() ? 1 : 0);
            aBuffer.Put(b);
            if (b == 0)
            {
                return;
            }
            ((AlfaImage)this.datum).PutIntoBuffer(aBuffer);
        }

        public override void PutIntoStream(BinaryWriter aWriter)
        {
            byte b = (byte)(this.Defined() ? 1 : 0);
            aWriter.Write(b);
            if (b == 0)
            {
                return;
            }
            ((AlfaImage)this.datum).PutIntoStream(aWriter);
        }

        public override void WriteXmlDatum(AlfaXmlWriter xmlWriter)
        {
            if (!this.Defined())
            {
                return;
            }
            AlfaImage datum = this.Datum;
            xmlWriter.WriteAttributeString("PictureName", datum.Name);
            // XmlConvert writes the sizes in a culture-independent form, which ReadXmlDatum parses
            // back with XmlConvert.ToInt32.
            xmlWriter.WriteAttributeString("PictureWidth", XmlConvert.ToString(datum.Width));
            xmlWriter.WriteAttributeString("PictureHeight", XmlConvert.ToString(datum.Height));
            // The subtype is written with ToString and read back through AlfaImage.ParsePicType.
            xmlWriter.WriteAttributeString("PictureType", datum.SubType.ToString());
            // The bytes are written as text through TorlafenValueConverter; ReadXmlDatum reverses
            // this with StrToByteArray.
            xmlWriter.WriteAttributeString("Datum", AlfaValueConverter.ByteArrayToStr(datum.Bytes));
        }

        public override void ReadXmlDatum(XmlReader xmlReader)
        {
            // A new image is built and assigned at the end even when no attribute matches, so it
            // replaces whatever was held before.
            AlfaImage alfaImage = new AlfaImage();
            for (int i = 0; i < xmlReader.AttributeCount ; i++)
            {
                xmlReader.MoveToAttribute(i);
                if (xmlReader.Name == "PictureName")
                {
                    alfaImage.Name = xmlReader.Value;
                }
                else
                {
                    if (xmlReader.Name == "PictureWidth")
                    {
                        // XmlConvert.ToInt32 throws on text that is not an integer; the read then
                        // stops before Datum is replaced.
                        alfaImage.Width = XmlConvert.ToInt32(xmlReader.Value);
                    }
                    else
                    {
                        if (xmlReader.Name == "PictureHeight")
                        {
                            alfaImage.Height = XmlConvert.ToInt32(xmlReader.Value);
                        }
                        else
                        {
                            if (xmlReader.Name == "PictureType")
                            {
                                alfaImage.SubType = AlfaImage.ParsePicType(xmlReader.Value);
                            }
                            else
                            {
                                // Three names are accepted for the bytes; if several are present,
                                // the last one read wins.
                                if (xmlReader.Name == "PictureData" || xmlReader.Name == "Datum" || xmlReader.Name == "Value")
                                {
                                    alfaImage.Bytes = AlfaValueConverter.StrToByteArray(xmlReader.Value);
                                }
                            }
                        }
                    }
                }
            }
            this.Datum = alfaImage;
        }

        public override int GetMemorySize()
        {
            // Adds the byte count, two bytes per name character and 12 more to a fixed 16; a
            // 1000-byte image named "logo" gives 16 + 1000 + 8 + 12 = 1036. Bytes and Name must be
            // non-null when the value is defined.
            int num = 16;
            if (this.Defined())
            {
                num += ((AlfaImage)this.datum).Bytes.Length + ((AlfaImage)this.datum).Name.Length * 2 + 12;
            }
            return num;
        }
    }
}
