using System;
using System.Globalization;
using System.IO;
using System.Xml;
using QuanoLix;

namespace TordaFen
{
    /// <summary>
    /// Holds an integer array; an empty array counts as undefined, like null.
    /// </summary>
    public class TorlafenIntCValue : TorlafenValue
    {
        public TorlafenIntCValue() : base(TorlafenValueType.TorlafenIntCValue)
        {
        }

        public TorlafenIntCValue(TorlafenIntArray aVal) : base(TorlafenValueType.TorlafenIntCValue)
        {
            this.datum = new TorlafenIntArray(aVal);
        }

        public TorlafenIntArray Datum
        {
            get
            {
                return (TorlafenIntArray)this.datum;
            }
        }

        public override int Size()
        {
            if (!this.Defined())
            {
                return 0;
            }
            return ((TorlafenIntArray)this.datum).Count;
        }

        public override bool Defined()
        {
            // Because of this rule, an array with no elements is never written out or copied as a
            // value.
            return this.datum != null && ((TorlafenIntArray)this.datum).Count != 0;
        }

        public override TorlafenValue Set(TorlafenValue aVal)
        {
            TorlafenValue copy = this.GetCopy();
            TorlafenValue result;
            try
            {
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
                    case TorlafenValueType.TorlafenIntCValue:
                        this.datum = new TorlafenIntArray(((TorlafenIntCValue)aVal).Datum);
                        break;
                    case TorlafenValueType.TorlafenIntValue:
                        this.datum = new TorlafenIntArray();
                        ((TorlafenIntArray)this.datum).Add((double)((TorlafenIntValue)aVal).Datum);
                        break;
                    case TorlafenValueType.TorlafenRealValue:
                        this.datum = new TorlafenIntArray();
                        ((TorlafenIntArray)this.datum).Add(((TorlafenRealValue)aVal).Datum);
                        break;
                    case TorlafenValueType.TorlafenRealCValue:
                        this.datum = new TorlafenIntArray(((TorlafenRealCValue)aVal).Datum);
                        break;
                }
                result = this;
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
                    this.datum = null;
                    result = this;
                    return result;
                }
                if (aVal is TorlafenValue)
                {
                    result = this.Set((TorlafenValue)aVal);
                    return result;
                }
                // Objects other than values and arrays leave the datum unchanged.
                if (aVal is TorlafenIntArray)
                {
                    this.datum = new TorlafenIntArray((TorlafenIntArray)aVal);
                }
                if (aVal is TorlafenRealArray)
                {
                    this.datum = new TorlafenIntArray((TorlafenRealArray)aVal);
                }
                result = this;
            }
            finally
            {
                this.CheckValueChanged(copy);
            }
            return result;
        }

        public override TorlafenValue Set(TorlafenIntArray aVal)
        {
            TorlafenValue copy = this.GetCopy();
            this.datum = new TorlafenIntArray(aVal);
            this.CheckValueChanged(copy);
            return this;
        }

        public override TorlafenValue Set(TorlafenRealArray aVal)
        {
            TorlafenValue copy = this.GetCopy();
            this.datum = new TorlafenIntArray(aVal);
            this.CheckValueChanged(copy);
            return this;
        }

        public override TorlafenValue Set(string aVal)
        {
            TorlafenValue copy = this.GetCopy();
            this.datum = new TorlafenIntArray(aVal);
            this.CheckValueChanged(copy);
            return this;
        }

        public override TorlafenValue GetCopy()
        {
            if (!this.Defined())
            {
                return new TorlafenIntCValue();
            }
            return new TorlafenIntCValue((TorlafenIntArray)this.datum);
        }

        /// <summary>
        /// An existing array is refilled in place, so a copy taken earlier keeps its own array.
        /// </summary>
        public override void GetFromBuffer(TorlafenBuffer aBuffer)
        {
            if (aBuffer.GetByte() != 0)
            {
                if (!this.Defined())
                {
                    this.datum = new TorlafenIntArray();
                }
                ((TorlafenIntArray)this.datum).GetFromBuffer(aBuffer);
                return;
            }
            this.Clear();
        }

        public override void GetFromStream(BinaryReader aReader)
        {
            if (aReader.ReadByte() != 0)
            {
                if (!this.Defined())
                {
                    this.datum = new TorlafenIntArray();
                }
                ((TorlafenIntArray)this.datum).GetFromStream(aReader);
                return;
            }
            this.Clear();
        }

        public override void PutIntoBuffer(TorlafenBuffer aBuffer)
        {
            if (this.Defined())
            {
                byte b = 1;
                aBuffer.Put(b);
                ((TorlafenIntArray)this.datum).PutIntoBuffer(aBuffer);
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
                ((TorlafenIntArray)this.datum).PutIntoStream(aWriter);
                return;
            }
            byte b2 = 0;
            aWriter.Write(b2);
        }

        public override void WriteXmlDatum(TorlafenXmlWriter xmlWriter)
        {
            if (!this.Defined())
            {
                return;
            }
            TorlafenIntArray datum = this.Datum;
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
                if (xmlReader.Name == "IntegerArrayValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value")
                {
                    // Splitting on single spaces gives empty parts for doubled spaces, and
                    // XmlConvert.ToInt32 throws on those.
                    string[] array = xmlReader.Value.Split(new char[]
					{
						' '
					});
                    TorlafenIntArray torlafenIntArray = new TorlafenIntArray(array.Length);
                    for (int j = 0; j < array.Length; j++)
                    {
                        torlafenIntArray.Add((double)XmlConvert.ToInt32(array[j]));
                    }
                    this.datum = torlafenIntArray;
                }
            }
        }

        public override int GetMemorySize()
        {
            int num = 16;
            if (this.Defined())
            {
                // Four bytes per element: 3 elements give 16 + 12 = 28.
                num += ((TorlafenIntArray)this.datum).Count * 4;
            }
            return num;
        }

        public override string ToDBString()
        {
            if (!this.Defined())
            {
                return "";
            }
            // Culture 1033 fixes number formatting so database text reads back the same on any
            // machine.
            CultureInfo formatProvider = new CultureInfo(1033);
            TorlafenIntArray datum = this.Datum;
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
            this.datum = null;
            // Throws if aStr is null; blank text gives an undefined value.
            aStr = aStr.Trim();
            if (aStr == "")
            {
                return;
            }
            TorlafenStrArray torlafenStrArray = new TorlafenStrArray(aStr, ' ');
            if (torlafenStrArray.Count == 0)
            {
                return;
            }
            TorlafenIntArray torlafenIntArray = new TorlafenIntArray();
            CultureInfo formatProvider = new CultureInfo(1033);
            for (int i = 0; i < torlafenStrArray.Count; i++)
            {
                try
                {
                    // Parts that cannot be read as integers are logged and skipped, so "1 x 3"
                    // becomes [1, 3].
                    int num = int.Parse(torlafenStrArray[i], formatProvider);
                    torlafenIntArray.Add((double)num);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Torlafen, ex.Message, ex);
                }
            }
            // If no part could be read, the value stays undefined rather than holding an empty
            // array.
            if (torlafenIntArray.Count > 0)
            {
                this.datum = torlafenIntArray;
            }
        }
    }
}
