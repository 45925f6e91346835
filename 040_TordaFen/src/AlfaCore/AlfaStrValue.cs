using System;
using System.IO;
using System.Xml;
using QuanoLix;

using static QuanoLix.LogHelper;

namespace AlfaCore
{
    /// <summary> 
    /// Handling of string values in ALFA.
    /// </summary>
    public class AlfaStrValue : AlfaValue
    {
        /// <summary>
        /// Translated datum related to stored string.
        /// </summary>
        private object transDatum;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AlfaStrValue() : base(AlfaValueType.String)
        {
            // Initialized to null in base, too. (This is a clear()).
            this.datum = null;
        }

        /// <summary>
        /// Constructor with string init value.
        /// </summary>
        /// <param name="aStr">Init value.</param>
        public AlfaStrValue(string aStr) : base(AlfaValueType.String)
        {
            // Empty input is stored as null. Defined treats null and "" alike as undefined.
            if (!String.IsNullOrEmpty(aStr))
            {
                this.datum = aStr;
            }
        }

        /// <summary>
        /// Constructor with string init value.
        /// </summary>
        /// <param name="aStr">Init value - the "real" string.</param>
        /// <param name="aTransStr">Init value for the translated string.</param>
        public AlfaStrValue(string aStr, string aTransStr) : base(AlfaValueType.String)
        {
            if (!string.IsNullOrEmpty(aStr))
            {
                this.datum = aStr;
            }

            // The translation is stored on its own, so a value can be undefined yet still carry a
            // translation.
            if (!string.IsNullOrEmpty(aTransStr))
            {
                this.transDatum = aTransStr;
            }
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="aVal">The init value - AlfaStrValue.</param>
        public AlfaStrValue(AlfaStrValue aVal) : base(AlfaValueType.String)
        {
            // An undefined source copies nothing, translations included. A translation array is
            // cloned. Any other translation object is shared by reference.
            if (aVal.Defined())
            {
                this.datum = aVal.Datum;
                if (aVal.TranslatedDatum is AlfaTrValueArray)
                {
                    this.transDatum = new AlfaTrValueArray((AlfaTrValueArray)aVal.TranslatedDatum);
                }
                else
                {
                    this.transDatum = aVal.TranslatedDatum;
                }
            }
        }

        /// <summary>
        /// Clear datum and transDatum.
        /// </summary>
        public override void Clear()
        {
            // Also drops the translation, which the base Clear knows nothing about.
            base.Clear();
            this.transDatum = null;
        }

        //Getter/Setter
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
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
        /// Gets or sets the translated data.
        /// </summary>
        public override object TranslatedDatum
        {
            get
            {
                return this.transDatum;
            }
            set
            {
                this.transDatum = value;
            }
        }

        /// <summary>
        /// Determines whether the string is defined or not.
        /// </summary>
        /// <returns>The function returns True if the object datum is neither null nor empty; and False otherwise.</returns>
        public override bool Defined()
        {
            // Only datum is inspected. A translation alone does not make the value defined.
            if (this.datum == null || (string)this.datum == "")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Set the value to the one passed. Should work with types such as AlfaStrValue, string, int and double.
        /// Other types are converted with ToString.
        /// </summary>
        /// <param name="aVal">The AlfaValue object to copy the value from.</param>
        public override AlfaValue Set(object aVal)
        {
            AlfaValue oldValue = GetCopy();

            try
            {
                if (aVal == null)
                {
                    this.datum = null;
                    return this;
                }

                if (aVal is AlfaValue)
                {
                    // An AlfaValue source goes through Set(AlfaValue), which may also replace the
                    // translation. The string and ToString paths below replace only the text and
                    // leave transDatum as it was.
                    Set((AlfaValue)aVal);
                    return this;
                }

                if (aVal is string)
                {
                    string str = (string)aVal;
                    if (!String.IsNullOrEmpty(str))
                    {
                        this.datum = str;
                    }
                    else
                    {
                        this.datum = null;
                    }

                    return this;
                }

                // A boxed double or float here is formatted by its own ToString, which uses the
                // current culture.
                string sVal = aVal.ToString();
                if (!String.IsNullOrEmpty(sVal))
                {
                    this.datum = sVal;
                }
                else
                {
                    this.datum = null;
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
        public override AlfaValue Set(AlfaValue aVal)
        {
            AlfaValue oldValue = GetCopy();

            try
            {
                // The switch below still runs for an undefined source. A STRING or TEXT source
                // therefore still hands over its translation.
                if (!aVal.Defined())
                {
                    this.datum = null;
                }

                switch (aVal.Type)
                {
                    case AlfaValueType.String:
                        this.datum = ((AlfaStrValue)aVal).Datum;
                        // A translation array is cloned so the two values do not share mutable
                        // entries. A string translation is immutable and is shared.
                        if (aVal.TranslatedDatum is AlfaTrValueArray)
                        {
                            this.transDatum = new AlfaTrValueArray((AlfaTrValueArray)aVal.TranslatedDatum);
                        }
                        else
                        {
                            this.transDatum = aVal.TranslatedDatum;
                        }
                        break;

                    // Only the text is taken from ALFASTRING, KEYWORD, RECORD, BOOLEAN, INTEGER,
                    // REAL and REFERENCE sources. transDatum is left unchanged.
                    case AlfaValueType.StringArray:
                        if (aVal.Datum != null)
                        {
                            this.datum = ((AlfaStrCValue)aVal).Datum.ToText();
                        }
                        break;

                    case AlfaValueType.Text:
                        this.datum = ((AlfaTextValue)aVal).Datum;
                        if (aVal.TranslatedDatum is AlfaTrValueArray)
                        {
                            this.transDatum = new AlfaTrValueArray((AlfaTrValueArray)aVal.TranslatedDatum);
                        }
                        else
                        {
                            this.transDatum = aVal.TranslatedDatum;
                        }
                        break;

                    case AlfaValueType.KeyValue:
                    case AlfaValueType.RECORD:
                        this.datum = aVal.ToString();
                        break;

                    case AlfaValueType.Boolean:
                    case AlfaValueType.Integer:
                    case AlfaValueType.Real:
                        if (aVal.Datum != null)
                        {
                            this.datum = aVal.Datum.ToString();
                        }
                        break;

                    case AlfaValueType.Reference:
                        if (aVal.Datum != null)
                        {
                            this.datum = ((AlfaRefValue)aVal).Datum.ToRefString();
                        }
                        break;

                    default:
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
        /// Set the value from int.
        /// </summary>
        /// <param name="aVal">The value to set from.</param>
        public override AlfaValue Set(int aVal)
        {
            AlfaValue oldValue = GetCopy();

            // Base-10 digits with a leading '-' for negatives, with no group separators.
            this.datum = Convert.ToString(aVal, 10);
            CheckValueChanged(oldValue);

            return this;
        }

        /// <summary>
        /// Set the value from double.
        /// </summary>
        /// <param name="aVal">The value to set from.</param>
        public override AlfaValue Set(double aVal)
        {
            AlfaValue oldValue = GetCopy();

            // Uses the current culture, so 1.5 becomes "1,5" under de-DE. The result is never
            // empty, so the value is always defined afterwards.
            this.datum = Convert.ToString(aVal);
            CheckValueChanged(oldValue);

            return this;
        }

        /// <summary>
        /// Set the value from float.
        /// </summary>
        /// <param name="aVal">The value to set from.</param>
        public override AlfaValue Set(float aVal)
        {
            AlfaValue oldValue = GetCopy();

            this.datum = Convert.ToString(aVal);
            CheckValueChanged(oldValue);

            return this;
        }

        /// <summary>
        /// Set the value from string.
        /// </summary>
        /// <param name="aVal">The value to set from.</param>
        public override AlfaValue Set(string aVal)
        {
            AlfaValue oldValue = GetCopy();

            try
            {
                if (String.IsNullOrEmpty(aVal))
                {
                    datum = null;
                    return this;
                }

                datum = aVal;
                return this;
            }
            finally
            {
                CheckValueChanged(oldValue);
            }
        }

        /// <summary>
        /// Set the date value from date.
        /// </summary>
        /// <param name="aVal">The value to set from.</param>
        public override AlfaValue Set(DateTime aVal)
        {
            AlfaValue oldValue = GetCopy();

            datum = AlfaLocale.DateToString(aVal);
            CheckValueChanged(oldValue);

            return this;
        }

        /// <summary>
        /// Set the reference value from reference.
        /// </summary>
        /// <param name="aVal">The value to set from.</param>
        public override AlfaValue Set(AlfaReference aVal)
        {
            AlfaValue oldValue = GetCopy();
            // Uses ToString, whereas a REFERENCE AlfaValue in Set(AlfaValue) is converted with
            // ToRefString. A null argument throws NullReferenceException.
            datum = ((object)aVal).ToString();
            CheckValueChanged(oldValue);

            return this;
        }

        /// <summary>
        /// Returns a copy of this object. The copy has the same type and content as the original.
        /// </summary>
        /// <returns>Copy of this object</returns>
        public override AlfaValue GetCopy()
        {
            // An undefined value copies as a fresh empty instance and loses any translation.
            // GetCopy(true) keeps it.
            if (!this.Defined())
            {
                return new AlfaStrValue();
            }

            AlfaStrValue retVal = new AlfaStrValue();
            // Going through Set clones a translation array instead of sharing it.
            retVal.Set(this);
            return retVal;
        }

        /// <summary>
        /// Returns a copy of this object, optionally keeping the translated datum
        /// of an undefined value.
        /// </summary>
        /// <param name="bCheckValueTranslationsForCopy">Whether to check translations.</param>
        /// <returns>A string value.</returns>
        public override AlfaValue GetCopy(bool bCheckValueTranslationsForCopy)
        {
            if (bCheckValueTranslationsForCopy == false)
            {
                return GetCopy();
            }
            else if (!this.Defined() && (this.transDatum == null || (this.transDatum is AlfaTrValueArray transArray && transArray.Count == 0)))
            {
                return new AlfaStrValue();
            }

            AlfaStrValue retVal = new AlfaStrValue();
            retVal.Set(this);
            return retVal;
        }

        /// <summary>
        /// Get contents from buffer.
        /// </summary>
        /// <param name="aBuffer">The buffer instance.</param>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            byte defined = aBuffer.GetByte();

            if (defined != 0)
            {
                datum = "";
                this.datum = aBuffer.GetString();
            }
            else
            {
                this.datum = null;
            }

            // The layout depends on the global AdbVersion. Below 500 there is no translation
            // field. From 500 to 504 a plain string always follows. From 505 a tag byte follows: 0
            // for none, 1 for a string, 2 for an array. A tag above 2 reads nothing further and
            // leaves transDatum as it was.
            if (AlfaRunTimeEnv.AdbVersion >= 500 && AlfaRunTimeEnv.AdbVersion < 505)
            {
                this.transDatum = aBuffer.GetString();
            }

            if (AlfaRunTimeEnv.AdbVersion >= 505)
            {
                defined = aBuffer.GetByte();
                if (defined == 0)
                {
                    this.transDatum = null;
                }
                else if (defined == 1)
                {
                    transDatum = aBuffer.GetString();
                }
                else if (defined == 2)
                {
                    this.transDatum = new AlfaTrValueArray();
                    ((AlfaTrValueArray)this.transDatum).GetFromBuffer(aBuffer);
                }
            }
        }

        public override void GetFromStream(BinaryReader aReader)
        {
            byte defined = aReader.ReadByte();

            if (defined != 0)
            {
                datum = "";
                this.datum = aReader.ReadString();
            }
            else
            {
                this.datum = null;
            }

            if (AlfaRunTimeEnv.AdbVersion >= 500 && AlfaRunTimeEnv.AdbVersion < 505)
            {
                this.transDatum = aReader.ReadString();
            }

            if (AlfaRunTimeEnv.AdbVersion >= 505)
            {
                defined = aReader.ReadByte();

                if (defined == 0)
                {
                    this.transDatum = null;
                }
                else if (defined == 1)
                {
                    transDatum = aReader.ReadString();
                }
                else if (defined == 2)
                {
                    this.transDatum = new AlfaTrValueArray();
                    ((AlfaTrValueArray)this.transDatum).GetFromStream(aReader);
                }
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
                aBuffer.Put((string)this.datum);
            }
            else
            {
                byte i = 0;
                aBuffer.Put(i);
            }

            // The writer always emits the tag-byte layout read when AdbVersion is 505 or higher.
            // An empty string translation is written as tag 0 and reads back as null.
            if (this.transDatum is string && (string)this.transDatum != "")
            {
                aBuffer.Put((byte)1);
                aBuffer.Put((string)this.transDatum);
            }
            else if (this.transDatum is AlfaTrValueArray)
            {
                aBuffer.Put((byte)2);
                ((AlfaTrValueArray)this.transDatum).PutIntoBuffer(aBuffer);
            }
            else
            {
                aBuffer.Put((byte)0);
            }
        }

        public override void PutIntoStream(BinaryWriter aWriter)
        {
            if (this.Defined())
            {
                byte i = 1;
                aWriter.Write(i);
                // BinaryWriter writes a 7-bit-encoded length prefix and UTF-8 bytes.
                // BinaryReader.ReadString mirrors this.
                aWriter.Write((string)this.datum);
            }
            else
            {
                byte i = 0;
                aWriter.Write(i);
            }

            if (this.transDatum is string && (string)this.transDatum != "")
            {
                aWriter.Write((byte)1);
                aWriter.Write((string)this.transDatum);
            }
            else if (this.transDatum is AlfaTrValueArray)
            {
                aWriter.Write((byte)2);
                ((AlfaTrValueArray)this.transDatum).PutIntoStream(aWriter);
            }
            else
            {
                aWriter.Write((byte)0);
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
                xmlWriter.WriteAttributeString("Datum", this.Datum);
            }

            // Only an array translation goes to XML, as one child element per defined entry. A
            // string translation is not written.
            if (this.TranslatedDatum is AlfaTrValueArray)
            {
                AlfaTrValueArray arr = (AlfaTrValueArray)this.TranslatedDatum;
                for (int i = 0; i < arr.Count; i++)
                {
                    if (arr[i].Defined())
                    {
                        arr[i].WriteXml(xmlWriter);
                    }
                }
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

                // There is no early exit, so the last matching attribute wins, unlike the integer
                // and real readers.
                if (xmlReader.Name == "StringValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value")
                {
                    this.Datum = xmlReader.Value;
                }
            }

            // Check whether the value has valid translated datum.
            xmlReader.MoveToElement();

            // A self-closing element carries no translations and leaves TranslatedDatum as it was.
            // Otherwise it is replaced by a new array, even when no translation child follows.
            if (xmlReader.IsEmptyElement)
            {
                return;
            }

            this.TranslatedDatum = new AlfaTrValueArray();
            AlfaTrValueArray trArr = (AlfaTrValueArray)this.TranslatedDatum;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.Name == "AlfaTrValue" || xmlReader.Name == "AlfaTrVal")
                        {
                            AlfaTrValue trVal = new AlfaTrValue();
                            trVal.ReadXml(xmlReader);
                            trArr.Add(trVal);
                        }
                        break;

                    // Returns at the first end tag met, which is expected to close this value's
                    // element. The reader is left on it.
                    case XmlNodeType.EndElement:
                        // Exit early.
                        return;
                }
            }
        }

        /// <summary>
        /// Memory size estimation.
        /// </summary>
        /// <returns>The amount of bytes the object takes up in memory.</returns>
        public override int GetMemorySize()
        {
            // Each character counts 2 bytes. For example, "abc" with no translation gives 16 + 6 =
            // 22. Adding an array of two 3-character entries adds 2 × 4 + 2 × (6 + 4) = 28, for 50
            // in total.
            int size = 16; // Based on sample product. 

            if (this.Defined() == true)
            {
                size += ((string)this.datum).Length * 2; // 2 bytes per character.
            }

            if (this.transDatum == null)
            {
                return size;
            }

            if (this.transDatum is string && (string)transDatum != "")
            {
                size += ((string)transDatum).Length * 2;
            }

            if (this.transDatum is AlfaTrValueArray)
            {
                AlfaTrValueArray arr = (AlfaTrValueArray)transDatum;
                size += arr.Count * 4;
                for (int i = 0; i < arr.Count; i++)
                {
                    if (arr[i].Datum != null && arr[i].Datum != "")
                    {
                        size += arr[i].Datum.Length * 2 + 4;
                    }
                }
            }

            return size;
        }

        public override AlfaRefArray GetReferences()
        {
            AlfaRefArray refs = new AlfaRefArray();

            if (!Defined())
            {
                return refs;
            }

            // This way of doing it disregards whether the string actually is a reference.
            AlfaReference aref = new AlfaReference(Datum);
            if (!aref.IsEmpty)
            {
                refs.Add(aref);
            }

            return refs;
        }
    }
}
