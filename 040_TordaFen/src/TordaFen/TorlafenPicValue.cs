using System.IO;
using System.Xml;
using QuanoLix;

namespace TordaFen
{
    /// <summary>
    /// Holds a picture with its name, size, type and bytes; a defined picture is always its own
    /// TorlafenImage instance, except one passed directly as an object.
    /// </summary>
    public class TorlafenPicValue : TorlafenValue
    {
        public TorlafenPicValue() : base(TorlafenValueType.TorlafenPicValue)
        {
        }

        public TorlafenPicValue(TorlafenImage anImage) : this()
        {
            // The image is copied, so the caller's image can change without affecting this value.
            this.datum = new TorlafenImage(anImage);
        }

        public TorlafenImage Datum
        {
            get
            {
                return (TorlafenImage)this.datum;
            }
            set
            {
                this.datum = value;
            }
        }

        public override TorlafenValue GetCopy()
        {
            if (!this.Defined())
            {
                return new TorlafenPicValue();
            }
            return new TorlafenPicValue((TorlafenImage)this.datum);
        }

        public override TorlafenValue Set(TorlafenValue aValue)
        {
            TorlafenValue copy = this.GetCopy();
            this.Clear();
            // Only another picture value is accepted; anything else leaves the value cleared.
            if (aValue == null || !aValue.Defined() || aValue.Type != TorlafenValueType.TorlafenPicValue)
            {
                this.CheckValueChanged(copy);
                return this;
            }
            this.datum = new TorlafenImage(((TorlafenPicValue)aValue).Datum);
            this.CheckValueChanged(copy);
            return this;
        }

        public override TorlafenValue Set(object aValue)
        {
            TorlafenValue copy = this.GetCopy();
            this.Clear();
            if (aValue is TorlafenImage)
            {
                // This image is stored without a copy, so later changes to the caller's image show
                // up here.
                this.datum = (TorlafenImage)aValue;
            }
            else
            {
                if (aValue is TorlafenPicValue)
                {
                    this.Set((TorlafenValue)aValue);
                }
            }
            this.CheckValueChanged(copy);
            return this;
        }

        public override void GetFromBuffer(TorlafenBuffer aBuffer)
        {
            this.Clear();
            if (aBuffer.GetByte() == 0)
            {
                return;
            }
            this.datum = new TorlafenImage();
            ((TorlafenImage)this.datum).GetFromBuffer(aBuffer);
        }

        public override void GetFromStream(BinaryReader aReader)
        {
            this.Clear();
            if (aReader.ReadByte() == 0)
            {
                return;
            }
            this.datum = new TorlafenImage();
            ((TorlafenImage)this.datum).GetFromStream(aReader);
        }

        public override void PutIntoBuffer(TorlafenBuffer aBuffer)
        {
            byte b = (byte)(this.Defined() ? 1 : 0);
            aBuffer.Put(b);
            if (b == 0)
            {
                return;
            }
            ((TorlafenImage)this.datum).PutIntoBuffer(aBuffer);
        }

        public override void PutIntoStream(BinaryWriter aWriter)
        {
            byte b = (byte)(this.Defined() ? 1 : 0);
            aWriter.Write(b);
            if (b == 0)
            {
                return;
            }
            ((TorlafenImage)this.datum).PutIntoStream(aWriter);
        }

        public override void WriteXmlDatum(TorlafenXmlWriter xmlWriter)
        {
            if (!this.Defined())
            {
                return;
            }
            TorlafenImage datum = this.Datum;
            xmlWriter.WriteAttributeString("PictureName", datum.Name);
            xmlWriter.WriteAttributeString("PictureWidth", XmlConvert.ToString(datum.Width));
            xmlWriter.WriteAttributeString("PictureHeight", XmlConvert.ToString(datum.Height));
            xmlWriter.WriteAttributeString("PictureType", datum.SubType.ToString());
            // The bytes are written as text through TorlafenValueConverter; ReadXmlDatum reverses
            // this with StrToByteArray.
            xmlWriter.WriteAttributeString("Datum", TorlafenValueConverter.ByteArrayToStr(datum.Bytes));
        }

        public override void ReadXmlDatum(XmlReader xmlReader)
        {
            TorlafenImage torlafenImage = new TorlafenImage();
            for (int i = 0; i < xmlReader.AttributeCount ; i++)
            {
                xmlReader.MoveToAttribute(i);
                if (xmlReader.Name == "PictureName")
                {
                    torlafenImage.Name = xmlReader.Value;
                }
                else
                {
                    if (xmlReader.Name == "PictureWidth")
                    {
                        // XmlConvert.ToInt32 throws on text that is not an integer, which stops
                        // the read before the datum is replaced.
                        torlafenImage.Width = XmlConvert.ToInt32(xmlReader.Value);
                    }
                    else
                    {
                        if (xmlReader.Name == "PictureHeight")
                        {
                            torlafenImage.Height = XmlConvert.ToInt32(xmlReader.Value);
                        }
                        else
                        {
                            if (xmlReader.Name == "PictureType")
                            {
                                torlafenImage.SubType = TorlafenImage.ParsePicType(xmlReader.Value);
                            }
                            else
                            {
                                // "PictureData", "Datum" and "Value" are all accepted as the byte
                                // data.
                                if (xmlReader.Name == "PictureData" || xmlReader.Name == "Datum" || xmlReader.Name == "Value")
                                {
                                    torlafenImage.Bytes = TorlafenValueConverter.StrToByteArray(xmlReader.Value);
                                }
                            }
                        }
                    }
                }
            }
            // The picture is assigned only after all attributes have been read.
            this.Datum = torlafenImage;
        }

        public override int GetMemorySize()
        {
            int num = 16;
            if (this.Defined())
            {
                // Example: 1000 bytes with the name "logo" give 16 + 1000 + 4 * 2 + 12 = 1036.
                num += ((TorlafenImage)this.datum).Bytes.Length + ((TorlafenImage)this.datum).Name.Length * 2 + 12;
            }
            return num;
        }
    }
}
