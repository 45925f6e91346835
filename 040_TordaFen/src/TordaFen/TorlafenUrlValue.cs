using System.IO;
using QuanoLix;
using System.Xml;

namespace TordaFen
{
    /// <summary>
    /// Holds a link as a name and link pair; it can be set from text, from a string value or from
    /// another link value.
    /// </summary>
    public class TorlafenUrlValue : TorlafenValue
    {
        public TorlafenUrlValue() : base(TorlafenValueType.TorlafenUrlValue)
        {
        }

        public TorlafenUrlValue(string aName, string aLink) : base(TorlafenValueType.TorlafenUrlValue)
        {
            this.datum = new TorlafenUri(aName, aLink);
        }

        public TorlafenUrlValue(string commaValue) : base(QuanoLix.TorlafenValueType.TorlafenUrlValue)
        {
            // A single string is split like text input: two parts give name and link, one part
            // gives the link only.
            Set(commaValue);
        }

        public TorlafenUri Datum
        {
            get
            {
                return (TorlafenUri)this.datum;
            }
            set
            {
                this.datum = value;
            }
        }

        public override TorlafenValue GetCopy()
        {
            if (this.Defined())
            {
                // The copy gets a new TorlafenUri built from the name and link, so changes to the
                // copy do not affect this value.
                return new TorlafenUrlValue(this.Datum.Name, this.Datum.Link);
            }
            return new TorlafenUrlValue();
        }

        public override void GetFromBuffer(TorlafenBuffer aBuffer)
        {
            this.Clear();
            if (aBuffer.GetByte() == 1)
            {
                // The datum stays null until the whole link has been read, so a failed read leaves
                // no half-filled link.
                this.datum = null;
                TorlafenUri torlafenUri = new TorlafenUri();
                torlafenUri.GetFromBuffer(aBuffer);
                this.datum = torlafenUri;
            }
        }

        public override void GetFromStream(BinaryReader aReader)
        {
            this.Clear();
            if (aReader.ReadByte() == 1)
            {
                this.datum = null;
                TorlafenUri torlafenUri = new TorlafenUri();
                torlafenUri.GetFromStream(aReader);
                this.datum = torlafenUri;
            }
        }

        public override void PutIntoBuffer(TorlafenBuffer aBuffer)
        {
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

        public override TorlafenValue Set(TorlafenValue aVal)
        {
            TorlafenValue copy = this.GetCopy();
            TorlafenValue result;
            try
            {
                // The value is cleared first, so a source of any type other than string or link
                // leaves this value undefined.
                this.Clear();
                if (aVal == null || !aVal.Defined())
                {
                    result = this;
                }
                else
                {
                    TorlafenValueType type = aVal.Type;
                    if (type == TorlafenValueType.TorlafenStrValue)
                    {
                        result = SetFromText(((TorlafenStrValue)aVal).Datum);
                    }
                    else if (type != TorlafenValueType.TorlafenUrlValue)
                    {
                        result = this;
                    }
                    else
                    {
                        // The link is copied rather than shared with the source value.
                        this.datum = new TorlafenUri((TorlafenUri)aVal.Datum);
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

        public override TorlafenValue Set(object aVal)
        {
            TorlafenValue copy = this.GetCopy();
            TorlafenValue result;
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
                        if (aVal is TorlafenValue)
                        {
                            result = this.Set((TorlafenValue)aVal);
                        }
                        else
                        {
                            // Objects other than strings and values are ignored; the value keeps
                            // its current content.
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

        public override TorlafenValue Set(string aVal)
        {
            TorlafenValue torlafenValue = this.GetCopy();
            this.Clear();
            TorlafenStrArray torlafenStrArray = new TorlafenStrArray();
            torlafenStrArray.SetFromText(aVal);
            // Any other part count, including zero or three or more, leaves the value undefined.
            if (torlafenStrArray.Count == 2)
            {
                this.datum = new TorlafenUri(torlafenStrArray[0], torlafenStrArray[1]);
            }
            else
            {
                if (torlafenStrArray.Count == 1)
                {
                    // One part is taken as the link, with an empty name.
                    this.datum = new TorlafenUri("", torlafenStrArray[0]);
                }
            }
            this.CheckValueChanged(torlafenValue);
            return this;
        }

        public override string ToString()
        {
            if (!this.Defined())
            {
                return "";
            }
            return this.Datum.ToText();
        }

        public override void WriteXmlDatum(TorlafenXmlWriter xmlWriter)
        {
            if (!this.Defined())
            {
                return;
            }
            xmlWriter.WriteAttributeString("UrlName", this.Datum.Name);
            xmlWriter.WriteAttributeString("UrlLink", this.Datum.Link);
        }

        public override void ReadXmlDatum(XmlReader xmlReader)
        {
            // A new empty link replaces the old one even when the reader has no matching
            // attributes.
            this.datum = new TorlafenUri();
            for (int i = 0; i < xmlReader.AttributeCount ; i++)
            {
                xmlReader.MoveToAttribute(i);
                // "UrlValue" is read as a name, alongside "UrlName".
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
            int num = 16;
            if (this.Defined())
            {
                // Example: name "Home" and link "a/b" give 16 + 4 * 2 + 3 * 2 = 30.
                num += ((TorlafenUri)this.datum).Name.Length * 2 + ((TorlafenUri)this.datum).Link.Length * 2;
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
            return ((TorlafenUri)this.datum).Name + "\r\n" + ((TorlafenUri)this.datum).Link;
        }

        public TorlafenValue SetFromText(string aVal)
        {
            this.Clear();
            TorlafenStrArray torlafenStrArray = new TorlafenStrArray();
            // This uses TorlafenStrArray.Set, whereas Set(string) uses
            // TorlafenStrArray.SetFromText, so the two can split the same text differently.
            torlafenStrArray.Set(aVal);
            if (torlafenStrArray.Count == 2)
            {
                this.datum = new TorlafenUri(torlafenStrArray[0], torlafenStrArray[1]);
            }
            else
            {
                if (torlafenStrArray.Count == 1)
                {
                    this.datum = new TorlafenUri("", torlafenStrArray[0]);
                }
            }
            return this;
        }
    }
}
