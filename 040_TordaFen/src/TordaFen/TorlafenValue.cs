using System;
using Torlafen.MCSurface.CSharp;
using QuanoLix;
using Newtonsoft.Json;

namespace TordaFen
{
    /// <summary>
    /// Base for all typed values. The type tag fixes which Set overloads and container paths apply,
    /// and datum holds the raw content. Equality, hashing and ordering all depend on Defined.
    /// </summary>
    public abstract class TorlafenValue : IComparable, IFormattable
    {
        protected TorlafenValueType type;
        /// <summary>
        /// Holds 0 or 1 only, as written by ClearChanged and SetChanged.
        /// </summary>
        protected byte changed;
        protected object datum;

        public abstract int GetMemorySize();

        public abstract TorlafenValue GetCopy();

        public abstract void GetFromBuffer(TorlafenBuffer aBuffer);

        public abstract void PutIntoBuffer(TorlafenBuffer aBuffer);

        public abstract void GetFromStream(System.IO.BinaryReader aReader);

        public abstract void PutIntoStream(System.IO.BinaryWriter aWriter);

        public static string GetTypePrintName(TorlafenValueType aType)
        {
            switch (aType)
            {
                case TorlafenValueType.cNText: return "Integer";
                case TorlafenValueType.cNTextArray: return "IntegerArray";
                case TorlafenValueType.cNReal: return "Real";
                case TorlafenValueType.cNRealArray: return "RealArray";
                case TorlafenValueType.cNString: return "String";
                case TorlafenValueType.cNStringArray: return "StringArray";
                case TorlafenValueType.cNDateTime: return "DateTime";
                case TorlafenValueType.cNDate: return "Date";
                case TorlafenValueType.cNTime: return "Time";
                case TorlafenValueType.cNTimeArray: return "TimeArray";
                case TorlafenValueType.cNBool: return "Boolean";
                case TorlafenValueType.cNInstance: return "Reference";
                case TorlafenValueType.cNInstArray: return "ReferenceArray";
                case TorlafenValueType.cNByteArray: return "ByteArray";
                case TorlafenValueType.cNLongString: return "Text";
                case TorlafenValueType.cNPropSet: return "PropertySet";
                case TorlafenValueType.cNBinData: return "Bindata";
                case TorlafenValueType.cNPicture: return "Picture";
                case TorlafenValueType.cNUrl: return "Url";
                case TorlafenValueType.cNEmail: return "Email";
                case TorlafenValueType.cNDateArray: return "DateArray";
                case TorlafenValueType.cNDateTimeArray: return "TimeArray";
                case TorlafenValueType.cNRefImage: return "RefImage";
                default: return "Unknown";
            }
        }

        public object Datum
        {
            get { return datum; }
        }

        /// <summary>
        /// Subclasses that support translations override this to return either a plain string or a
        /// TorlafenTrValueArray. The base class has none, and the setter discards any value.
        /// </summary>
        [JsonIgnore]
        public virtual object TranslatedDatum
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Only a non-empty plain string or an entry for the current thread culture counts as a
        /// translation. Culture -1 and the invariant culture are never looked up, so they always
        /// report false for array translations.
        /// </summary>
        public bool TranslationDefined()
        {
            object td = this.TranslatedDatum;
            if (td == null)
            {
                return false;
            }
            if ((td is string) && ((string)td != ""))
            {
                return true;
            }
            else if (TranslatedDatum is TorlafenTrValueArray)
            {
                int culture = System.Threading.Thread.CurrentThread.CurrentCulture.LCID;
                if (culture != -1 && culture != TorlafenMultiCultureManager.Invariant)
                {
                    TorlafenTrValue aVal = ((TorlafenTrValueArray)TranslatedDatum).FindByCulture(culture);
                    if (aVal != null)
                    {
                        return aVal.Defined();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Lookup order: a plain translated string, then the entry for the current culture if that
        /// entry is defined, then the value's own ToString. An undefined value with no translation
        /// yields an empty string.
        /// </summary>
        public string ToTranslatedString()
        {
            if (TranslatedDatum is string)
            {
                return TranslatedDatum.ToString();
            }
            else if (TranslatedDatum is TorlafenTrValueArray)
            {
                int culture = System.Threading.Thread.CurrentThread.CurrentCulture.LCID;
                if (culture != -1 && culture != TorlafenMultiCultureManager.Invariant)
                {
                    TorlafenTrValue aVal = ((TorlafenTrValueArray)TranslatedDatum).FindByCulture(culture);
                    if (aVal != null && aVal.Defined())
                    {
                        return (aVal.Datum);
                    }
                }
            }
            if (this.Defined())
            {
                return this.ToString();
            }
            return "";
        }

        /// <summary>
        /// Pass a copy taken before the mutation, because the changed flag is raised only when the
        /// current state differs from that copy. Exceptions from the comparison are logged and
        /// swallowed, so a failed comparison leaves the flag as it was.
        /// </summary>
        protected void CheckValueChanged(TorlafenValue initialValue)
        {
            try
            {
                if (!this.Equals(initialValue))
                {
                    this.SetChanged();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.DebugCore, ex.Message, ex);
            }
        }

        /// <summary>
        /// A plain string translation is reported under whatever culture the caller asks for. With
        /// an array, a missing culture returns null.
        /// </summary>
        public TorlafenTrValue GetTranslation(int culture)
        {
            if (this.TranslatedDatum == null)
                return null;
            if (this.TranslatedDatum is string)
            {
                return new TorlafenTrValue((string)this.TranslatedDatum, culture);
            }

            return ((TorlafenTrValueArray)this.TranslatedDatum).FindByCulture(culture);
        }

        /// <summary>
        /// Rich text translations are removed even when TranslatedDatum holds no array. A plain
        /// string translation is left untouched.
        /// </summary>
        public void ClearTranslation(int culture)
        {
            if ((this is TorlafenTextValue) && ((TorlafenTextValue)this).RichTextDatum != null)
            {
                ((TorlafenTextValue)this).RichTextDatum.RemoveByCulture(culture);
            }
            if (TranslatedDatum == null || !(TranslatedDatum is TorlafenTrValueArray))
                return;
            ((TorlafenTrValueArray)this.TranslatedDatum).RemoveByCulture(culture);
        }

        /// <summary>
        /// The copy is taken first so that CheckValueChanged compares against the state before the
        /// translation is added. A plain string translation is replaced by a new array, which drops
        /// the earlier string.
        /// </summary>
        public void PutTranslation(string aTrVal, int culture)
        {
            TorlafenValue aCopy = this.GetCopy();
            if (!(this.TranslatedDatum is TorlafenTrValueArray))
            {
                this.TranslatedDatum = new TorlafenTrValueArray();
            }
            ((TorlafenTrValueArray)this.TranslatedDatum)?.Add(aTrVal, culture);
            this.CheckValueChanged(aCopy);
        }

        /// <summary>
        /// Both the format string and the provider are ignored, so culture-specific formatting does
        /// not apply here.
        /// </summary>
        public string ToString(string str, IFormatProvider fProvider)
        {
            return ToString();
        }

        public string TypeToString()
        {
            return TypeToString(type);
        }

        public virtual string ToDBString()
        {
            return ToString();
        }

        public virtual void SetFromDB(string aStr)
        {
            Set(aStr);
        }

        public static string TypeToString(TorlafenValueType aValType)
        {
            return aValType.ToString();
        }

        /// <summary>
        /// Two undefined values are equal whatever their types. For string and text values, equal
        /// data is not enough: the strings translated for the current culture must also match.
        /// </summary>
        public override bool Equals(object obj)
        {
            TorlafenValue aVal = (TorlafenValue)obj;

            if (!this.Defined() && !aVal.Defined())
                return true;
            if (!this.Defined() || !aVal.Defined())
                return false;
            bool dataEqual = this.Datum.Equals(aVal.Datum);
            if (!dataEqual)
                return false;

            var textValObj = obj as TorlafenTextValue;
            if (textValObj != null)
                return this.ToTranslatedString() == textValObj.ToTranslatedString();

            var strValObj = obj as TorlafenStrValue;
            if (strValObj != null)
                return this.ToTranslatedString() == strValObj.ToTranslatedString();

            return dataEqual;
        }

        /// <summary>
        /// When translations are checked, they are compared before the defined test. Two undefined
        /// values with different translations are therefore unequal here, while Equals would treat
        /// them as equal.
        /// </summary>
        public bool EqualsPrimaryNotDefined(object obj, bool bCheckValueTranslationsForCopy)
        {
            if (!bCheckValueTranslationsForCopy)
                return this.Equals(obj);
            TorlafenValue aVal = (TorlafenValue)obj;
            bool bDatumEq;

            if (bCheckValueTranslationsForCopy)
            {
                var textValObj = obj as TorlafenTextValue;
                if (textValObj != null)
                {
                    if (this.ToTranslatedString() != textValObj.ToTranslatedString())
                        return false;
                }
                else
                {
                    var strValObj = obj as TorlafenStrValue;
                    if (strValObj != null)
                    {
                        if (this.ToTranslatedString() != strValObj.ToTranslatedString())
                            return false;
                    }
                }
            }
            if (!this.Defined() && !aVal.Defined())
                return true;
            if (!this.Defined() || !aVal.Defined())
                return false;

            bDatumEq = this.Datum.Equals(aVal.Datum);
            if (!bDatumEq)
                return false;
            return bDatumEq;
        }

        /// <summary>
        /// Undefined values hash by type, so undefined values of the same type land in the same
        /// bucket, as Equals requires.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.Defined())
                return this.Datum.GetHashCode();
            else
                return this.Type.GetHashCode();
        }

        /// <summary>
        /// Undefined values sort before defined ones. When either datum is not IComparable, the
        /// pair counts as equal rather than throwing.
        /// </summary>
        public int CompareTo(object obj)
        {
            TorlafenValue aVal = (TorlafenValue)obj;
            if (!this.Defined() && !aVal.Defined())
                return 0;
            if (!this.Defined())
                return -1;
            if (!aVal.Defined())
                return 1;
            if (!(this.Datum is IComparable) || !(aVal.Datum is IComparable))
                return 0;
            return ((IComparable)this.Datum).CompareTo(aVal.Datum);
        }

        public TorlafenValue(TorlafenValueType aType)
        {
            type = aType;
        }

        public TorlafenValueType Type { get { return type; } }

        public void ClearChanged()
        {
            this.changed = 0;
        }

        public void SetChanged()
        {
            this.changed = 1;
        }

        public bool IsChanged()
        {
            if (this.changed == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// For a non-container, any index returns a copy of the whole value. For a container, a
        /// missing array or an index past the end returns a new undefined value of the element
        /// type, not an exception.
        /// </summary>
        public TorlafenValue this[int index]
        {
            get
            {
                if (!this.IsContainer())
                    return GetCopy();

                switch (this.type)
                {
                    case TorlafenValueType.cNStringArray:
                        TorlafenStrArray aSArr = ((TorlafenStrCValue)this).Datum;

                        if (aSArr != null && index < aSArr.Count)
                            return new TorlafenStrValue(aSArr[index]);
                        return new TorlafenStrValue();

                    case TorlafenValueType.cNTextArray:
                        TorlafenIntArray aIArr = ((TorlafenIntCValue)this).Datum;
                        if (aIArr != null && index < aIArr.Count)
                            return new TorlafenIntValue(aIArr[index]);
                        return new TorlafenIntValue();

                    case TorlafenValueType.cNRealArray:
                        TorlafenRealArray aRArr = ((TorlafenRealCValue)this).Datum;

                        if (aRArr != null && index < aRArr.Count)
                            return new TorlafenRealValue(aRArr[index]);
                        return new TorlafenRealValue();

                    case TorlafenValueType.cNTimeArray:
                        TorlafenDTArray aDTArr = ((TorlafenDateTimeCValue)this).Datum;

                        if (aDTArr != null && index < aDTArr.Count)
                            return new TorlafenDateTimeValue(aDTArr[index]);
                        return new TorlafenDateTimeValue();

                    case TorlafenValueType.cNInstArray:
                        TorlafenRefArray aRefArr = ((TorlafenRefCValue)this).Datum;

                        if (aRefArr != null && index < aRefArr.Count)
                            return new TorlafenRefValue(aRefArr[index]);
                        return new TorlafenRefValue();

                    default:
                        return new TorlafenStrValue(); // ERROR
                }
            }
            // The setter ignores negative indexes and values of the wrong element type without any
            // signal. Setting past the end first pads the array with undefined entries. For
            // example, a count of 2 and an index of 4 adds 3 entries, and slot 4 then receives the
            // value.
            set
            {
                if (index < 0)
                    return;

                if (!this.IsContainer())
                {
                    Set(value);
                }
                else
                    switch (this.type)
                    {
                        case TorlafenValueType.cNStringArray:
                            if (value.Type != TorlafenValueType.cNString)
                                return;
                            TorlafenStrArray aSArr = ((TorlafenStrCValue)this).Datum;
                            if (aSArr == null)
                                aSArr = new TorlafenStrArray();
                            int count = index + 1 - aSArr.Count;
                            for (int i = 0; i < count; i++)
                                aSArr.Add("");

                            if (value.Defined())
                                aSArr[index] = ((TorlafenStrValue)value).Datum;
                            else
                                aSArr[index] = "";
                            // The padded array goes back through Set so that the subclass stores
                            // it as its datum. This also covers the case where a new array was
                            // created because the datum was null.
                            Set(aSArr);
                            break;

                        case TorlafenValueType.cNTextArray:
                            // Integer arrays also accept reals, which are converted with
                            // Convert.ToInt32. That call rounds half to even, so 2.5 becomes 2 and
                            // 3.5 becomes 4.
                            if (value.Type != TorlafenValueType.cNText && value.Type != TorlafenValueType.cNReal)
                                return;
                            TorlafenIntArray aIArr = ((TorlafenIntCValue)this).Datum;
                            if (aIArr == null)
                                aIArr = new TorlafenIntArray();
                            count = index + 1 - aIArr.Count;
                            for (int i = 0; i < count; i++)
                                aIArr.Add(int.MinValue);

                            if (value.Defined())
                            {
                                if (value.Type == TorlafenValueType.cNText)
                                    aIArr[index] = ((TorlafenIntValue)value).Datum;
                                else
                                    aIArr[index] = Convert.ToInt32(((TorlafenRealValue)value).Datum);
                            }
                            else
                                aIArr[index] = int.MinValue;
                            Set(aIArr);
                            break;

                        case TorlafenValueType.cNRealArray:
                            if (value.Type != TorlafenValueType.cNText && value.Type != TorlafenValueType.cNReal)
                                return;
                            TorlafenRealArray aRArr = ((TorlafenRealCValue)this).Datum;
                            if (aRArr == null)
                                aRArr = new TorlafenRealArray();
                            count = index + 1 - aRArr.Count;
                            for (int i = 0; i < count; i++)
                                aRArr.Add(double.MinValue);

                            if (value.Defined())
                            {
                                if (value.Type == TorlafenValueType.cNText)
                                    aRArr[index] = Convert.ToDouble(((TorlafenIntValue)value).Datum);
                                else
                                    aRArr[index] = ((TorlafenRealValue)value).Datum;
                            }
                            else
                                aRArr[index] = double.MinValue;
                            Set(aRArr);
                            break;

                        case TorlafenValueType.cNTimeArray:
                            if (value.Type != TorlafenValueType.cNDateTime && value.Type != TorlafenValueType.cNDate && value.Type != TorlafenValueType.cNTime)
                                return;
                            TorlafenDTArray aDTArr = ((TorlafenDateTimeCValue)this).Datum;
                            if (aDTArr == null)
                                aDTArr = new TorlafenDTArray();
                            count = index + 1 - aDTArr.Count;
                            for (int i = 0; i < count; i++)
                                aDTArr.Add(DateTime.MinValue);

                            if (value.Defined())
                                aDTArr[index] = ((TorlafenDateTimeValue)value).Datum;
                            else
                                aDTArr[index] = DateTime.MinValue;
                            Set(aDTArr);
                            break;

                        case TorlafenValueType.cNInstArray:
                            if (value.Type != TorlafenValueType.cNInstance)
                                return;
                            TorlafenRefArray aRefArr = ((TorlafenRefCValue)this).Datum;
                            if (aRefArr == null)
                                aRefArr = new TorlafenRefArray();
                            count = index + 1 - aRefArr.Count;
                            // One empty reference instance is created here and placed in every
                            // padded slot, and also in the target slot when the value is
                            // undefined.
                            TorlafenReference aRef = new TorlafenReference();
                            for (int i = 0; i < count; i++)
                                aRefArr.Add(aRef);

                            if (value.Defined())
                                aRefArr[index] = ((TorlafenRefValue)value).Datum;
                            else
                                aRefArr[index] = aRef;
                            Set(aRefArr);
                            break;
                    }
            }
        }

        /// <summary>
        /// Returns null for target types other than the seven handled here. It also returns null
        /// for Real and DateTime targets when this value is not already of that class, because no
        /// parsing is tried for those.
        /// </summary>
        public TorlafenValue ConvertToValueType(TorlafenValueType valueType)
        {
            TorlafenValue res = null;

            if (valueType == TorlafenValueType.cNString)
            {
                string val = this.ToString();
                res = new TorlafenStrValue { Datum = val };
            }

            else if (valueType == TorlafenValueType.cNLongString)
            {
                string val = this.ToString();
                res = new TorlafenTextValue() { Datum = val };
            }

            else if (valueType == TorlafenValueType.cNText)
            {
                int i;
                // A failed parse leaves i at 0, so text that is not an integer converts to 0
                // rather than to an undefined value.
                int.TryParse(ToString(), out i);
                res = new TorlafenIntValue() { Datum = i };
            }

            else if (valueType == TorlafenValueType.cNBool)
            {
                string val = this.ToString();
                bool bVal;
                // Beyond the "true" and "false" that bool.TryParse accepts, only "1" maps to true.
                // Everything else, including "0" and an empty string, becomes false.
                if (!bool.TryParse(val, out bVal))
                {
                    if (val == "1")
                        bVal = true;
                    else
                        bVal = false;
                }
                res = new TorlafenBoolValue() { Datum = bVal };
            }

            else if (valueType == TorlafenValueType.cNReal)
            {
                TorlafenRealValue aVal = this as TorlafenRealValue;
                if (aVal != null)
                    res = new TorlafenRealValue() { Datum = aVal.Datum };
            }

            else if (valueType == TorlafenValueType.cNDateTime || valueType == TorlafenValueType.cNDate)
            {
                TorlafenDateTimeValue aVal = this as TorlafenDateTimeValue;
                if (aVal != null)
                    res = new TorlafenDateTimeValue() { Datum = aVal.Datum };
            }
            else if (valueType == TorlafenValueType.cNInstance)
            {
                TorlafenRefValue aVal = new TorlafenRefValue();
                TorlafenReference aRef;
                // A failed parse leaves aRef at whatever TryParse sets on failure. The result is
                // returned as a reference value either way.
                TorlafenReference.TryParse(ToString(), out aRef);
                aVal.Datum = aRef;
                res = aVal;
            }
            return res;
        }

        /// <summary>
        /// The base class treats any non-null datum as defined. Subclasses that use sentinel values
        /// override this.
        /// </summary>
        public virtual bool Defined()
        {
            if (this.datum != null)
                return true;
            return false;
        }

        /// <summary>
        /// A null reference and an undefined value are treated the same.
        /// </summary>
        public static bool IsNullOrEmpty(TorlafenValue aVal)
        {
            if (aVal == null)
                return true;
            if (!aVal.Defined())
                return true;
            return false;
        }

        public virtual void Clear()
        {
            this.datum = null;
        }

        public virtual int Size()
        {
            return 0;
        }

        /// <summary>
        /// The base Set overloads do nothing and return this. Only subclasses that override one
        /// accept that input.
        /// </summary>
        public virtual TorlafenValue Set(object aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(TorlafenValue aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(int aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(double aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(float aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(string aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(DateTime aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(bool aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(TorlafenStrArray aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(TorlafenIntArray aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(TorlafenRealArray aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(TorlafenDTArray aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(TorlafenReference aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(TorlafenRefImage aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(TorlafenRefImageArray aVal)
        {
            return this;
        }

        public virtual TorlafenValue Set(TorlafenRefArray aVal)
        {
            return this;
        }

        public virtual void AddAt(TorlafenValue aVal, int index)
        {
        }

        public virtual void DetachAt(int index)
        {
        }

        public virtual TorlafenRefArray GetReferences()
        {
            return new TorlafenRefArray();
        }


        public virtual TorlafenInstRefArray GetIReferences()
        {
            return new TorlafenInstRefArray();
        }

        public virtual void WriteXmlDatum(TorlafenXmlWriter xmlWriter)
        {
        }

        public virtual void ReadXmlDatum(System.Xml.XmlReader xmlReader)
        {
        }

        /// <summary>
        /// An undefined value yields an empty list, and a defined one yields a single entry.
        /// </summary>
        public virtual TorlafenStrArray ToStringArray()
        {
            TorlafenStrArray aList = new TorlafenStrArray();
            if (datum != null)
                aList.Add(datum.ToString());
            return aList;
        }

        public virtual TorlafenValue GetCopy(bool bCheckValueTranslationsForCopy)
        {
            return this.GetCopy();
        }

        /// <summary>
        /// An undefined value prints as an empty string.
        /// </summary>
        public override string ToString()
        {
            if (this.Defined())
                return this.Datum.ToString();
            return "";
        }

        public static bool IsContainer(TorlafenValueType aType)
        {
            // This test depends on the enum order: every type declared at or after cNByteArray
            // counts as a container. Adding enum members before that point changes this result.
            if (aType >= TorlafenValueType.cNByteArray)
                return true;
            else
                return false;
        }

        public bool IsContainer()
        {
            // Same ordering rule as the static overload, applied to this value's own type.
            if (this.type >= TorlafenValueType.cNByteArray)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The base class always reports null. Subclasses override it.
        /// </summary>
        public virtual bool IsNull()
        {
            return true;
        }

        public bool IsNumeric()
        {
            return Utils.IsNumericType(this.type);
        }

        public bool IsRefContainer()
        {
            return (this.type == TorlafenValueType.cNInstArray);
        }

        public bool IsReference()
        {
            return (this.type == TorlafenValueType.cNInstance);
        }

        public bool IsRefValue()
        {
            return (this.type == TorlafenValueType.cNInstance || this.type == TorlafenValueType.cNInstArray);
        }

        public bool IsText()
        {
            if (this.type == TorlafenValueType.cNLongString)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Types without an array form fall back to cNString.
        /// </summary>
        static public TorlafenValueType GetArrayValueType(TorlafenValueType aType)
        {
            switch (aType)
            {
                case TorlafenValueType.cNText:
                    return TorlafenValueType.cNTextArray;
                case TorlafenValueType.cNReal:
                    return TorlafenValueType.cNRealArray;
                case TorlafenValueType.cNString:
                    return TorlafenValueType.cNStringArray;
                case TorlafenValueType.cNDate:
                    return TorlafenValueType.cNDateArray;
                case TorlafenValueType.cNDateTime:
                    return TorlafenValueType.cNTimeArray;
                case TorlafenValueType.cNTime:
                    return TorlafenValueType.cNDateTimeArray;
                case TorlafenValueType.cNInstance:
                    return TorlafenValueType.cNInstArray;
            }
            return TorlafenValueType.cNString;
        }

        /// <summary>
        /// Unknown types fall back to an empty string value, so a caller never receives null here.
        /// </summary>
        public static TorlafenValue MakeValue(TorlafenValueType aType)
        {
            switch (aType)
            {
                case TorlafenValueType.cNText: return new TorlafenIntValue();
                case TorlafenValueType.cNTextArray: return new TorlafenIntCValue();
                case TorlafenValueType.cNReal: return new TorlafenRealValue();
                case TorlafenValueType.cNRealArray: return new TorlafenRealCValue();
                case TorlafenValueType.cNString: return new TorlafenStrValue();
                case TorlafenValueType.cNStringArray: return new TorlafenStrCValue();
                case TorlafenValueType.cNDateTime: return new TorlafenDateTimeValue();
                case TorlafenValueType.cNDate: return new TorlafenDateTimeValue(TorlafenValueType.cNDate);
                case TorlafenValueType.cNTime: return new TorlafenDateTimeValue(TorlafenValueType.cNTime);
                case TorlafenValueType.cNTimeArray: return new TorlafenDateTimeCValue();
                case TorlafenValueType.cNBool: return new TorlafenBoolValue();
                case TorlafenValueType.cNInstance: return new TorlafenRefValue();
                case TorlafenValueType.cNInstArray: return new TorlafenRefCValue();
                case TorlafenValueType.cNByteArray: return new TorlafenBufferValue();
                case TorlafenValueType.cNLongString: return new TorlafenTextValue();
                case TorlafenValueType.cNPropSet: return new TorlafenPropSetValue();
                case TorlafenValueType.cNBinData: return new TorlafenBindataValue();
                case TorlafenValueType.cNPicture: return new TorlafenPicValue();
                case TorlafenValueType.cNUrl: return new TorlafenUrlValue();
                case TorlafenValueType.cNEmail: return new TorlafenEmailValue();
                case TorlafenValueType.cNDateArray: return new TorlafenDateTimeCValue(TorlafenValueType.cNDateArray);
                case TorlafenValueType.cNDateTimeArray: return new TorlafenDateTimeCValue(TorlafenValueType.cNDateTimeArray);
                case TorlafenValueType.cNRefImage: return new TorlafenRefImageValue();
                case TorlafenValueType.cNRefImageArray: return new TorlafenRefImageArrayValue();
                default: return new TorlafenStrValue();
            }
        }

        /// <summary>
        /// Returns null for any other runtime type, including bool, float, long and null itself.
        /// </summary>
        public static TorlafenValue MakeValue(object anObj)
        {
            if (anObj is string)
                return new TorlafenStrValue((string)anObj);
            if (anObj is TorlafenStrArray)
                return new TorlafenStrCValue((TorlafenStrArray)anObj);
            if (anObj is Int32)
                return new TorlafenIntValue((Int32)anObj);
            if (anObj is TorlafenIntArray)
                return new TorlafenIntCValue((TorlafenIntArray)anObj);
            if (anObj is double)
                return new TorlafenRealValue((double)anObj);
            if (anObj is TorlafenRealArray)
                return new TorlafenRealCValue((TorlafenRealArray)anObj);
            if (anObj is DateTime)
                return new TorlafenDateTimeValue((DateTime)anObj);
            if (anObj is TorlafenDTArray)
                return new TorlafenDateTimeCValue((TorlafenDTArray)anObj);
            if (anObj is TorlafenReference)
                return new TorlafenRefValue((TorlafenReference)anObj);
            if (anObj is TorlafenRefArray)
                return new TorlafenRefCValue((TorlafenRefArray)anObj);
            if (anObj is TorlafenRefImage)
                return new TorlafenRefImageValue((TorlafenRefImage)anObj);
            return null;
        }

        /// <summary>
        /// Only the first attribute named Type is used, and its name is parsed case-insensitively.
        /// Enum.Parse throws for a name that is not in the enum.
        /// </summary>
        public static TorlafenValue MakeValue(System.Xml.XmlReader reader)
        {
            TorlafenValue aVal = null;

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Type")
                {
                    aVal = TorlafenValue.MakeValue((TorlafenValueType)Enum.Parse(typeof(TorlafenValueType), reader.Value, true));
                    break;
                }
            }

            // Without a Type attribute, the datum is not read, and an empty string value stands in
            // its place.
            if (aVal != null)
                aVal.ReadXmlDatum(reader);
            else // invalid data must be cleared
                aVal = new TorlafenStrValue();

            return aVal;
        }

        /// <summary>
        /// MakeValue(XmlReader) relies on this layout: the Type attribute holds the enum name and
        /// is written before the datum.
        /// </summary>
        public void WriteXml(TorlafenXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("TorlafenValue");
            xmlWriter.WriteAttributeString("Type", type.ToString());
            this.WriteXmlDatum(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// These sentinels are the undefined markers used by array slots and storage, and they
        /// match the padding written by the indexer setter.
        /// </summary>
        public static object GetUndefinedValue(TorlafenValueType aType)
        {
            switch (aType)
            {
                case TorlafenValueType.cNText: return int.MinValue;
                case TorlafenValueType.cNTextArray: return int.MinValue;
                case TorlafenValueType.cNReal: return double.MinValue;
                case TorlafenValueType.cNRealArray: return double.MinValue;
                case TorlafenValueType.cNString: return "";
                case TorlafenValueType.cNStringArray: return "";
                case TorlafenValueType.cNDateTime: return DateTime.MinValue;
                case TorlafenValueType.cNDate: return DateTime.MinValue;
                case TorlafenValueType.cNTime: return DateTime.MinValue;
                case TorlafenValueType.cNTimeArray: return DateTime.MinValue;
                case TorlafenValueType.cNDateArray: return DateTime.MinValue;
                case TorlafenValueType.cNDateTimeArray: return DateTime.MinValue;
                case TorlafenValueType.cNBool: return false;
                case TorlafenValueType.cNInstance: return TorlafenReference.Empty;
                case TorlafenValueType.cNRefImage: return new TorlafenRefImage();
                case TorlafenValueType.cNInstArray: return TorlafenReference.Empty;
                case TorlafenValueType.cNByteArray: return new byte[1];
                case TorlafenValueType.cNLongString: return "";
                case TorlafenValueType.cNPropSet: return "";
                case TorlafenValueType.cNBinData: return "";
                case TorlafenValueType.cNPicture: return "";
                case TorlafenValueType.cNUrl: return "";
                case TorlafenValueType.cNEmail: return "";

                default: return ""; //ERROR !
            }
        }

        /// <summary>
        /// All three date kinds map to cNTimeArray, so a container made through this method does
        /// not keep the Date or Time distinction. Types without a container map to themselves.
        /// </summary>
        public static TorlafenValueType GetContainerType(TorlafenValueType aType)
        {
            switch (aType)
            {
                case TorlafenValueType.cNText:      return TorlafenValueType.cNTextArray;
                case TorlafenValueType.cNReal:      return TorlafenValueType.cNRealArray;
                case TorlafenValueType.cNString:    return TorlafenValueType.cNStringArray;
                case TorlafenValueType.cNDateTime:  return TorlafenValueType.cNTimeArray;
                case TorlafenValueType.cNDate:      return TorlafenValueType.cNTimeArray;
                case TorlafenValueType.cNTime:      return TorlafenValueType.cNTimeArray;
                case TorlafenValueType.cNInstance:  return TorlafenValueType.cNInstArray;
            }
            return aType;
        }

        /// <summary>
        /// A string value is trimmed before translation, and a blank one yields "" without a
        /// lookup. Text values and string arrays are translated entry by entry and joined with
        /// CRLF.
        /// </summary>
        public static string TranslateMM(TorlafenValue aVal)
        {
            if (aVal is TorlafenStrValue)
            {
                string val = ((TorlafenStrValue)aVal).Datum.Trim();
                if (val.Length == 0)
                {
                    return "";
                }
                else
                {
                    return Tr.TranslateMM(val);
                }
            }
            else if (aVal is TorlafenTextValue)
            {
                string val = ((TorlafenTextValue)aVal).Datum;
                TorlafenStrArray sArr = new TorlafenStrArray();
                // Set is relied on to split the text into separate entries so that each one is
                // translated on its own.
                sArr.Set(val);
                TorlafenStrArray dArray = new TorlafenStrArray();

                for (int i = 0; i < sArr.Count; i++)
                {
                    dArray.Add(Tr.TranslateMM(sArr[i]));
                }
                return dArray.ToString("\r\n");
            }
            else if (aVal is TorlafenStrCValue)
            {
                TorlafenStrArray sArr = ((TorlafenStrCValue)aVal).Datum;
                TorlafenStrArray dArray = new TorlafenStrArray();

                for (int i = 0; i < sArr.Count; i++)
                {
                    dArray.Add(Tr.TranslateMM(sArr[i]));
                }
                return dArray.ToString("\r\n");
            }
            return aVal.ToString();
        }
    }
}
