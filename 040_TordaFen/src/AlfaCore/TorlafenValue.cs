/*
 * AlfaValue is the abstract base for typed values that carry a type tag, a changed flag and a
 * boxed datum, where a null datum means "undefined". Subclasses supply storage, copying, binary
 * serialization and the typed Set overloads, and the base class builds shared behaviour on top of
 * them. Equality and ordering treat undefined values specially, and translations are resolved by
 * the current thread culture's LCID. The indexer reads and writes elements of array-typed values
 * by casting to the concrete container subclass. Static factories build values from a type tag, a
 * CLR object or XML. PutTranslation takes a copy before it changes anything, so CheckValueChanged
 * can compare against it and set the changed flag.
 */
using System;
using QuanoLix;
using Newtonsoft.Json;

namespace AlfaCore
{
    public abstract partial class AlfaValue : IComparable, IFormattable
    {
        /// <summary>
        /// Fixed by the constructor. It selects the branch in the indexer and in IsContainer, and
        /// WriteXml writes its enum name as the Type attribute.
        /// </summary>
        protected AlfaValueType type;
        /// <summary>
        /// Zero means unchanged and any other value means changed. SetChanged and CheckValueChanged
        /// set it, and only ClearChanged resets it.
        /// </summary>
        protected byte changed;
        /// <summary>
        /// The base Defined treats null here as undefined. Subclasses expose typed Datum properties
        /// over this field, and the indexer reads those through casts.
        /// </summary>
        protected object datum;

        public abstract int GetMemorySize();

        public abstract AlfaValue GetCopy();

        public abstract void GetFromBuffer(AlfaBuffer aBuffer);

        public abstract void PutIntoBuffer(AlfaBuffer aBuffer);

        public abstract void GetFromStream(System.IO.BinaryReader aReader);

        public abstract void PutIntoStream(System.IO.BinaryWriter aWriter);

        /// <summary>
        /// Each listed tag maps to a fixed display name, and any tag without a case falls to
        /// "Unknown". For example, RefImageArray, which MakeValue does handle, prints as "Unknown".
        /// </summary>
        public static string GetTypePrintName(AlfaValueType aType)
        {
            switch (aType)
            {
                case AlfaValueType.Integer: return "Integer";
                case AlfaValueType.IntegerArray: return "IntegerArray";
                case AlfaValueType.Real: return "Real";
                case AlfaValueType.RealArray: return "RealArray";
                case AlfaValueType.String: return "String";
                case AlfaValueType.StringArray: return "StringArray";
                case AlfaValueType.DateTime: return "DateTime";
                case AlfaValueType.Date: return "Date";
                case AlfaValueType.Time: return "Time";
                case AlfaValueType.TimeArray: return "TimeArray";
                case AlfaValueType.Boolean: return "Boolean";
                case AlfaValueType.Reference: return "Reference";
                case AlfaValueType.ReferenceArray: return "ReferenceArray";
                case AlfaValueType.ByteArray: return "ByteArray";
                case AlfaValueType.Text: return "Text";
                case AlfaValueType.PropertySet: return "PropertySet";
                case AlfaValueType.Bindata: return "Bindata";
                case AlfaValueType.Picture: return "Picture";
                case AlfaValueType.Url: return "Url";
                case AlfaValueType.Email: return "Email";
                case AlfaValueType.DateArray: return "DateArray";
                case AlfaValueType.DateTimeArray: return "TimeArray";
                case AlfaValueType.RefImage: return "RefImage";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Returns the untyped field. The indexer casts to concrete subclasses to read their typed
        /// Datum instead.
        /// </summary>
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
        /// Returns true for a non-empty plain string translation. For an AlfaTrValueArray it
        /// returns the Defined state of the entry for the current thread culture, skipping LCID -1
        /// and the invariant culture. Every other case, including an empty string, a missing entry
        /// or an invariant culture, gives false.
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
            else if (TranslatedDatum is AlfaTrValueArray)
            {
                int culture = System.Threading.Thread.CurrentThread.CurrentCulture.LCID;
                if (culture != -1 && culture != AlfaMultiCultureManager.Invariant)
                {
                    AlfaTrValue aVal = ((AlfaTrValueArray)TranslatedDatum).FindByCulture(culture);
                    if (aVal != null)
                    {
                        return aVal.Defined();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A plain string translation is returned as is, even when empty, so "" never falls back to
        /// the value itself. For an array, the current culture's entry is used only if it is
        /// defined. Otherwise the result is the value's own ToString, or "" when the value is
        /// undefined.
        /// </summary>
        public string ToTranslatedString()
        {
            if (TranslatedDatum is string)
            {
                return TranslatedDatum.ToString();
            }
            else if (TranslatedDatum is AlfaTrValueArray)
            {
                int culture = System.Threading.Thread.CurrentThread.CurrentCulture.LCID;
                if (culture != -1 && culture != AlfaMultiCultureManager.Invariant)
                {
                    AlfaTrValue aVal = ((AlfaTrValueArray)TranslatedDatum).FindByCulture(culture);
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
        /// initialValue is a snapshot taken before a mutation. If Equals throws, for example on a
        /// null snapshot that it dereferences, the exception is logged at debug level and the
        /// changed flag is left untouched.
        /// </summary>
        protected void CheckValueChanged(AlfaValue initialValue)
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
                LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
            }
        }

        /// <summary>
        /// A plain string translation is wrapped in a new AlfaTrValue tagged with the requested
        /// culture, whatever that culture is. Otherwise TranslatedDatum is cast to AlfaTrValueArray
        /// and the result of FindByCulture is returned.
        /// </summary>
        public AlfaTrValue GetTranslation(int culture)
        {
            if (this.TranslatedDatum == null)
                return null;
            if (this.TranslatedDatum is string)
            {
                return new AlfaTrValue((string)this.TranslatedDatum, culture);
            }

            return ((AlfaTrValueArray)this.TranslatedDatum).FindByCulture(culture);
        }

        /// <summary>
        /// Text values also lose the culture from their RichTextDatum. After that, only an array
        /// translation has the culture removed, and a plain string translation is kept.
        /// </summary>
        public void ClearTranslation(int culture)
        {
            if ((this is AlfaTextValue) && ((AlfaTextValue)this).RichTextDatum != null)
            {
                ((AlfaTextValue)this).RichTextDatum.RemoveByCulture(culture);
            }
            if (TranslatedDatum == null || !(TranslatedDatum is AlfaTrValueArray))
                return;
            ((AlfaTrValueArray)this.TranslatedDatum).RemoveByCulture(culture);
        }

        /// <summary>
        /// The copy must be taken before TranslatedDatum changes, or CheckValueChanged would
        /// compare the new state with itself. A plain string translation is replaced by a new empty
        /// array and so discarded. On the base class the setter ignores the array and the getter
        /// returns null, so the null-conditional call skips the Add.
        /// </summary>
        public void PutTranslation(string aTrVal, int culture)
        {
            AlfaValue aCopy = this.GetCopy();
            if (!(this.TranslatedDatum is AlfaTrValueArray))
            {
                this.TranslatedDatum = new AlfaTrValueArray();
            }
            ((AlfaTrValueArray)this.TranslatedDatum)?.Add(aTrVal, culture);
            this.CheckValueChanged(aCopy);
        }

        /// <summary>
        /// IFormattable member. The format string and provider are ignored, and the plain ToString
        /// is returned.
        /// </summary>
        public string ToString(string str, IFormatProvider fProvider)
        {
            return ToString();
        }

        public string TypeToString()
        {
            return TypeToString(type);
        }

        /// <summary>
        /// The database form defaults to ToString, and SetFromDB reads it back.
        /// </summary>
        public virtual string ToDBString()
        {
            return ToString();
        }

        /// <summary>
        /// This calls the Set(string) overload. The base version of that overload does nothing, so
        /// this has an effect only where a subclass overrides it.
        /// </summary>
        public virtual void SetFromDB(string aStr)
        {
            Set(aStr);
        }

        public static string TypeToString(AlfaValueType aValType)
        {
            return aValType.ToString();
        }

        /// <summary>
        /// Two undefined values are equal even when their types differ, and exactly one undefined
        /// value makes them unequal. With defined values the datums must be equal. When obj is a
        /// text or string value, the translated strings for the current culture must also match.
        /// For example, two string values "a" whose current-culture translations are "x" and "y"
        /// compare unequal. obj is cast directly, so a non-AlfaValue argument throws
        /// InvalidCastException.
        /// </summary>
        public override bool Equals(object obj)
        {
            AlfaValue aVal = (AlfaValue)obj;

            if (!this.Defined() && !aVal.Defined())
                return true;
            if (!this.Defined() || !aVal.Defined())
                return false;
            bool dataEqual = this.Datum.Equals(aVal.Datum);
            if (!dataEqual)
                return false;

            var textValObj = obj as AlfaTextValue;
            if (textValObj != null)
                return this.ToTranslatedString() == textValObj.ToTranslatedString();

            var strValObj = obj as AlfaStrValue;
            if (strValObj != null)
                return this.ToTranslatedString() == strValObj.ToTranslatedString();

            return dataEqual;
        }

        /// <summary>
        /// When the flag is false this is plain Equals. When it is true, translated strings are
        /// compared before definedness, so two undefined text values with different current-culture
        /// translations are unequal. After that the same definedness and datum checks as Equals
        /// apply.
        /// </summary>
        public bool EqualsPrimaryNotDefined(object obj, bool bCheckValueTranslationsForCopy)
        {
            if (!bCheckValueTranslationsForCopy)
                return this.Equals(obj);
            AlfaValue aVal = (AlfaValue)obj;
            bool bDatumEq;

            if (bCheckValueTranslationsForCopy)
            {
                var textValObj = obj as AlfaTextValue;
                if (textValObj != null)
                {
                    if (this.ToTranslatedString() != textValObj.ToTranslatedString())
                        return false;
                }
                else
                {
                    var strValObj = obj as AlfaStrValue;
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
        /// Defined values hash by datum. Undefined values hash by their type tag.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.Defined())
                return this.Datum.GetHashCode();
            else
                return this.Type.GetHashCode();
        }

        /// <summary>
        /// Undefined values sort before defined ones, and two undefined values compare as 0. Datums
        /// that are not IComparable compare as 0. Otherwise the datum's own CompareTo decides, and
        /// that can throw when the runtime types differ, as Int32.CompareTo does with a string.
        /// </summary>
        public int CompareTo(object obj)
        {
            AlfaValue aVal = (AlfaValue)obj;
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

        /// <summary>
        /// Only the tag is set. datum stays null and changed stays 0, so a new value starts
        /// undefined and unchanged.
        /// </summary>
        public AlfaValue(AlfaValueType aType)
        {
            type = aType;
        }

        public AlfaValueType Type { get { return type; } }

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
        /// For a non-container, any index returns a copy of the whole value. For a supported array
        /// type, a null array or an index at or past Count gives a new undefined element value
        /// rather than an exception. Container tags without a case here return an empty
        /// AlfaStrValue.
        /// </summary>
        public AlfaValue this[int index]
        {
            get
            {
                if (!this.IsContainer())
                    return GetCopy();

                switch (this.type)
                {
                    case AlfaValueType.StringArray:
                        AlfaStrArray aSArr = ((AlfaStrCValue)this).Datum;

                        if (aSArr != null && index < aSArr.Count)
                            return new AlfaStrValue(aSArr[index]);
                        return new AlfaStrValue();

                    case AlfaValueType.IntegerArray:
                        AlfaIntArray aIArr = ((AlfaIntCValue)this).Datum;
                        if (aIArr != null && index < aIArr.Count)
                            return new AlfaIntValue(aIArr[index]);
                        return new AlfaIntValue();

                    case AlfaValueType.RealArray:
                        AlfaRealArray aRArr = ((AlfaRealCValue)this).Datum;

                        if (aRArr != null && index < aRArr.Count)
                            return new AlfaRealValue(aRArr[index]);
                        return new AlfaRealValue();

                    case AlfaValueType.TimeArray:
                        AlfaDTArray aDTArr = ((AlfaDateTimeCValue)this).Datum;

                        if (aDTArr != null && index < aDTArr.Count)
                            return new AlfaDateTimeValue(aDTArr[index]);
                        return new AlfaDateTimeValue();

                    case AlfaValueType.ReferenceArray:
                        AlfaRefArray aRefArr = ((AlfaRefCValue)this).Datum;

                        if (aRefArr != null && index < aRefArr.Count)
                            return new AlfaRefValue(aRefArr[index]);
                        return new AlfaRefValue();

                    default:
                        return new AlfaStrValue(); // ERROR
                }
            }
            // Negative indices are ignored, and a non-container passes the value to
            // Set(AlfaValue). For arrays, a value of the wrong element type is silently dropped.
            // The array is padded with the type's undefined marker up to index, the slot is
            // written, and the array is stored back with Set. That store is needed because an
            // array created here for a null Datum is not otherwise attached.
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
                        case AlfaValueType.StringArray:
                            if (value.Type != AlfaValueType.String)
                                return;
                            AlfaStrArray aSArr = ((AlfaStrCValue)this).Datum;
                            if (aSArr == null)
                                aSArr = new AlfaStrArray();
                            // For example, with Count 2 and index 4, count is 3 and three
                            // placeholders are added, making Count 5, before slot 4 is written.
                            // When index is less than Count, count is zero or negative and nothing
                            // is added.
                            int count = index + 1 - aSArr.Count;
                            for (int i = 0; i < count; i++)
                                aSArr.Add("");

                            if (value.Defined())
                                aSArr[index] = ((AlfaStrValue)value).Datum;
                            else
                                aSArr[index] = "";
                            Set(aSArr);
                            break;

                        case AlfaValueType.IntegerArray:
                            // Real values are also accepted. Convert.ToInt32 rounds them to the
                            // nearest integer, with halves going to even, so 2.5 becomes 2, and
                            // values outside the Int32 range throw OverflowException.
                            if (value.Type != AlfaValueType.Integer && value.Type != AlfaValueType.Real)
                                return;
                            AlfaIntArray aIArr = ((AlfaIntCValue)this).Datum;
                            if (aIArr == null)
                                aIArr = new AlfaIntArray();
                            count = index + 1 - aIArr.Count;
                            for (int i = 0; i < count; i++)
                                aIArr.Add(int.MinValue);

                            if (value.Defined())
                            {
                                if (value.Type == AlfaValueType.Integer)
                                    aIArr[index] = ((AlfaIntValue)value).Datum;
                                else
                                    aIArr[index] = Convert.ToInt32(((AlfaRealValue)value).Datum);
                            }
                            else
                                aIArr[index] = int.MinValue;
                            Set(aIArr);
                            break;

                        case AlfaValueType.RealArray:
                            if (value.Type != AlfaValueType.Integer && value.Type != AlfaValueType.Real)
                                return;
                            AlfaRealArray aRArr = ((AlfaRealCValue)this).Datum;
                            if (aRArr == null)
                                aRArr = new AlfaRealArray();
                            count = index + 1 - aRArr.Count;
                            for (int i = 0; i < count; i++)
                                aRArr.Add(double.MinValue);

                            if (value.Defined())
                            {
                                if (value.Type == AlfaValueType.Integer)
                                    aRArr[index] = Convert.ToDouble(((AlfaIntValue)value).Datum);
                                else
                                    aRArr[index] = ((AlfaRealValue)value).Datum;
                            }
                            else
                                aRArr[index] = double.MinValue;
                            Set(aRArr);
                            break;

                        case AlfaValueType.TimeArray:
                            // Date and Time values are accepted alongside DateTime, because
                            // MakeValue builds all three as AlfaDateTimeValue. DateTime.MinValue
                            // marks undefined slots.
                            if (value.Type != AlfaValueType.DateTime && value.Type != AlfaValueType.Date && value.Type != AlfaValueType.Time)
                                return;
                            AlfaDTArray aDTArr = ((AlfaDateTimeCValue)this).Datum;
                            if (aDTArr == null)
                                aDTArr = new AlfaDTArray();
                            count = index + 1 - aDTArr.Count;
                            for (int i = 0; i < count; i++)
                                aDTArr.Add(DateTime.MinValue);

                            if (value.Defined())
                                aDTArr[index] = ((AlfaDateTimeValue)value).Datum;
                            else
                                aDTArr[index] = DateTime.MinValue;
                            Set(aDTArr);
                            break;

                        case AlfaValueType.ReferenceArray:
                            if (value.Type != AlfaValueType.Reference)
                                return;
                            AlfaRefArray aRefArr = ((AlfaRefCValue)this).Datum;
                            if (aRefArr == null)
                                aRefArr = new AlfaRefArray();
                            count = index + 1 - aRefArr.Count;
                            // One aRef value is created and used for every padded slot and for an
                            // undefined assignment.
                            AlfaReference aRef = new AlfaReference();
                            for (int i = 0; i < count; i++)
                                aRefArr.Add(aRef);

                            if (value.Defined())
                                aRefArr[index] = ((AlfaRefValue)value).Datum;
                            else
                                aRefArr[index] = aRef;
                            Set(aRefArr);
                            break;
                    }
            }
        }

        /// <summary>
        /// String and Text targets take ToString. Integer uses int.TryParse, so unparsable text
        /// such as "12.5" yields 0. Real, DateTime and Date targets copy the datum only when the
        /// source is already that class, and give null otherwise. Reference parses ToString with
        /// AlfaReference.TryParse. Any other target type returns null.
        /// </summary>
        public AlfaValue ConvertToValueType(AlfaValueType valueType)
        {
            AlfaValue res = null;

            if (valueType == AlfaValueType.String)
            {
                string val = this.ToString();
                res = new AlfaStrValue { Datum = val };
            }

            else if (valueType == AlfaValueType.Text)
            {
                string val = this.ToString();
                res = new AlfaTextValue() { Datum = val };
            }

            else if (valueType == AlfaValueType.Integer)
            {
                int i;
                int.TryParse(ToString(), out i);
                res = new AlfaIntValue() { Datum = i };
            }

            else if (valueType == AlfaValueType.Boolean)
            {
                string val = this.ToString();
                bool bVal;
                // bool.TryParse accepts "True" or "false" in any case. Otherwise only "1" maps to
                // true, so "0", "yes" and "" all become false.
                if (!bool.TryParse(val, out bVal))
                {
                    if (val == "1")
                        bVal = true;
                    else
                        bVal = false;
                }
                res = new AlfaBoolValue() { Datum = bVal };
            }

            else if (valueType == AlfaValueType.Real)
            {
                AlfaRealValue aVal = this as AlfaRealValue;
                if (aVal != null)
                    res = new AlfaRealValue() { Datum = aVal.Datum };
            }

            else if (valueType == AlfaValueType.DateTime || valueType == AlfaValueType.Date)
            {
                AlfaDateTimeValue aVal = this as AlfaDateTimeValue;
                if (aVal != null)
                    res = new AlfaDateTimeValue() { Datum = aVal.Datum };
            }
            else if (valueType == AlfaValueType.Reference)
            {
                AlfaRefValue aVal = new AlfaRefValue();
                AlfaReference aRef;
                AlfaReference.TryParse(ToString(), out aRef);
                aVal.Datum = aRef;
                res = aVal;
            }
            return res;
        }

        /// <summary>
        /// Virtual, so subclasses can define their own notion of "undefined". The base version
        /// treats only a null datum as undefined.
        /// </summary>
        public virtual bool Defined()
        {
            if (this.datum != null)
                return true;
            return false;
        }

        /// <summary>
        /// Returns true both for a null reference and for an undefined value.
        /// </summary>
        public static bool IsNullOrEmpty(AlfaValue aVal)
        {
            if (aVal == null)
                return true;
            if (!aVal.Defined())
                return true;
            return false;
        }

        /// <summary>
        /// Nulling datum makes the base Defined return false.
        /// </summary>
        public virtual void Clear()
        {
            this.datum = null;
        }

        public virtual int Size()
        {
            return 0;
        }

        /// <summary>
        /// Each base Set overload ignores its argument and returns this for chaining. A value
        /// changes only through the overloads its subclass overrides.
        /// </summary>
        public virtual AlfaValue Set(object aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(AlfaValue aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(int aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(double aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(float aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(string aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(DateTime aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(bool aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(AlfaStrArray aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(AlfaIntArray aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(AlfaRealArray aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(AlfaDTArray aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(AlfaReference aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(AlfaRefImage aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(AlfaRefImageArray aVal)
        {
            return this;
        }

        public virtual AlfaValue Set(AlfaRefArray aVal)
        {
            return this;
        }

        /// <summary>
        /// AddAt and DetachAt do nothing in the base class.
        /// </summary>
        public virtual void AddAt(AlfaValue aVal, int index)
        {
        }

        public virtual void DetachAt(int index)
        {
        }

        /// <summary>
        /// Each call returns a new, empty array.
        /// </summary>
        public virtual AlfaRefArray GetReferences()
        {
            return new AlfaRefArray();
        }


        public virtual AlfaInstRefArray GetIReferences()
        {
            return new AlfaInstRefArray();
        }

        /// <summary>
        /// The XML datum hooks are empty in the base class. WriteXml and MakeValue(XmlReader) call
        /// them between the element and attribute handling.
        /// </summary>
        public virtual void WriteXmlDatum(AlfaXmlWriter xmlWriter)
        {
        }

        public virtual void ReadXmlDatum(System.Xml.XmlReader xmlReader)
        {
        }

        /// <summary>
        /// Returns one element for a non-null datum and an empty array otherwise.
        /// </summary>
        public virtual AlfaStrArray ToStringArray()
        {
            AlfaStrArray aList = new AlfaStrArray();
            if (datum != null)
                aList.Add(datum.ToString());
            return aList;
        }

        /// <summary>
        /// The base class ignores the translation flag and makes a plain copy.
        /// </summary>
        public virtual AlfaValue GetCopy(bool bCheckValueTranslationsForCopy)
        {
            return this.GetCopy();
        }

        /// <summary>
        /// Undefined values print as "".
        /// </summary>
        public override string ToString()
        {
            if (this.Defined())
                return this.Datum.ToString();
            return "";
        }

        /// <summary>
        /// Container status depends on enum order. Every tag whose value is at least ByteArray's
        /// counts as a container, so where a new enum member is placed decides its status.
        /// </summary>
        public static bool IsContainer(AlfaValueType aType)
        {
            if (aType >= AlfaValueType.ByteArray)
                return true;
            else
                return false;
        }

        public bool IsContainer()
        {
            if (this.type >= AlfaValueType.ByteArray)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The base version returns true no matter what datum holds, independently of Defined.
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
            return (this.type == AlfaValueType.ReferenceArray);
        }

        public bool IsReference()
        {
            return (this.type == AlfaValueType.Reference);
        }

        public bool IsRefValue()
        {
            return (this.type == AlfaValueType.Reference || this.type == AlfaValueType.ReferenceArray);
        }

        public bool IsText()
        {
            if (this.type == AlfaValueType.Text)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Maps a scalar tag to an array tag. Tags not listed return String rather than the input,
        /// whereas GetContainerType returns the input unchanged.
        /// </summary>
        static public AlfaValueType GetArrayValueType(AlfaValueType aType)
        {
            switch (aType)
            {
                case AlfaValueType.Integer:
                    return AlfaValueType.IntegerArray;
                case AlfaValueType.Real:
                    return AlfaValueType.RealArray;
                case AlfaValueType.String:
                    return AlfaValueType.StringArray;
                case AlfaValueType.Date:
                    return AlfaValueType.DateArray;
                case AlfaValueType.DateTime:
                    return AlfaValueType.TimeArray;
                case AlfaValueType.Time:
                    return AlfaValueType.DateTimeArray;
                case AlfaValueType.Reference:
                    return AlfaValueType.ReferenceArray;
            }
            return AlfaValueType.String;
        }

        /// <summary>
        /// Returns a new, undefined instance. Date and Time share AlfaDateTimeValue with a
        /// different tag, and an unknown tag yields a string value.
        /// </summary>
        public static AlfaValue MakeValue(AlfaValueType aType)
        {
            switch (aType)
            {
                case AlfaValueType.Integer: return new AlfaIntValue();
                case AlfaValueType.IntegerArray: return new AlfaIntCValue();
                case AlfaValueType.Real: return new AlfaRealValue();
                case AlfaValueType.RealArray: return new AlfaRealCValue();
                case AlfaValueType.String: return new AlfaStrValue();
                case AlfaValueType.StringArray: return new AlfaStrCValue();
                case AlfaValueType.DateTime: return new AlfaDateTimeValue();
                case AlfaValueType.Date: return new AlfaDateTimeValue(AlfaValueType.Date);
                case AlfaValueType.Time: return new AlfaDateTimeValue(AlfaValueType.Time);
                case AlfaValueType.TimeArray: return new AlfaDateTimeCValue();
                case AlfaValueType.Boolean: return new AlfaBoolValue();
                case AlfaValueType.Reference: return new AlfaRefValue();
                case AlfaValueType.ReferenceArray: return new AlfaRefCValue();
                case AlfaValueType.ByteArray: return new AlfaBufferValue();
                case AlfaValueType.Text: return new AlfaTextValue();
                case AlfaValueType.PropertySet: return new AlfaPropSetValue();
                case AlfaValueType.Bindata: return new AlfaBindataValue();
                case AlfaValueType.Picture: return new AlfaPicValue();
                case AlfaValueType.Url: return new AlfaUrlValue();
                case AlfaValueType.Email: return new AlfaEmailValue();
                case AlfaValueType.DateArray: return new AlfaDateTimeCValue(AlfaValueType.DateArray);
                case AlfaValueType.DateTimeArray: return new AlfaDateTimeCValue(AlfaValueType.DateTimeArray);
                case AlfaValueType.RefImage: return new AlfaRefImageValue();
                case AlfaValueType.RefImageArray: return new AlfaRefImageArrayValue();
                default: return new AlfaStrValue();
            }
        }

        /// <summary>
        /// Only the exact CLR types listed are matched, in this order. A null, long, float or bool
        /// argument returns null.
        /// </summary>
        public static AlfaValue MakeValue(object anObj)
        {
            if (anObj is string)
                return new AlfaStrValue((string)anObj);
            if (anObj is AlfaStrArray)
                return new AlfaStrCValue((AlfaStrArray)anObj);
            if (anObj is Int32)
                return new AlfaIntValue((Int32)anObj);
            if (anObj is AlfaIntArray)
                return new AlfaIntCValue((AlfaIntArray)anObj);
            if (anObj is double)
                return new AlfaRealValue((double)anObj);
            if (anObj is AlfaRealArray)
                return new AlfaRealCValue((AlfaRealArray)anObj);
            if (anObj is DateTime)
                return new AlfaDateTimeValue((DateTime)anObj);
            if (anObj is AlfaDTArray)
                return new AlfaDateTimeCValue((AlfaDTArray)anObj);
            if (anObj is AlfaReference)
                return new AlfaRefValue((AlfaReference)anObj);
            if (anObj is AlfaRefArray)
                return new AlfaRefCValue((AlfaRefArray)anObj);
            if (anObj is AlfaRefImage)
                return new AlfaRefImageValue((AlfaRefImage)anObj);
            return null;
        }

        /// <summary>
        /// The attribute name "Type" is matched case-sensitively, but its value is parsed ignoring
        /// case. Enum.Parse throws ArgumentException for an unknown name. ReadXmlDatum runs with
        /// the reader still on the Type attribute. If there is no Type attribute, an empty string
        /// value is returned and no datum is read.
        /// </summary>
        public static AlfaValue MakeValue(System.Xml.XmlReader reader)
        {
            AlfaValue aVal = null;

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Type")
                {
                    aVal = AlfaValue.MakeValue((AlfaValueType)Enum.Parse(typeof(AlfaValueType), reader.Value, true));
                    break;
                }
            }

            if (aVal != null)
                aVal.ReadXmlDatum(reader);
            else // invalid data must be cleared
                aVal = new AlfaStrValue();

            return aVal;
        }

        /// <summary>
        /// The element carries the enum name of the tag, which MakeValue(XmlReader) parses back.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("AlfaValue");
            xmlWriter.WriteAttributeString("Type", type.ToString());
            this.WriteXmlDatum(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Returns the undefined marker for each tag, and array tags give their element marker.
        /// These match the placeholders the indexer setter pads with. ByteArray gives a new
        /// one-byte array on each call.
        /// </summary>
        public static object GetUndefinedValue(AlfaValueType aType)
        {
            switch (aType)
            {
                case AlfaValueType.Integer: return int.MinValue;
                case AlfaValueType.IntegerArray: return int.MinValue;
                case AlfaValueType.Real: return double.MinValue;
                case AlfaValueType.RealArray: return double.MinValue;
                case AlfaValueType.String: return "";
                case AlfaValueType.StringArray: return "";
                case AlfaValueType.DateTime: return DateTime.MinValue;
                case AlfaValueType.Date: return DateTime.MinValue;
                case AlfaValueType.Time: return DateTime.MinValue;
                case AlfaValueType.TimeArray: return DateTime.MinValue;
                case AlfaValueType.DateArray: return DateTime.MinValue;
                case AlfaValueType.DateTimeArray: return DateTime.MinValue;
                case AlfaValueType.Boolean: return false;
                case AlfaValueType.Reference: return AlfaReference.Empty;
                case AlfaValueType.RefImage: return new AlfaRefImage();
                case AlfaValueType.ReferenceArray: return AlfaReference.Empty;
                case AlfaValueType.ByteArray: return new byte[1];
                case AlfaValueType.Text: return "";
                case AlfaValueType.PropertySet: return "";
                case AlfaValueType.Bindata: return "";
                case AlfaValueType.Picture: return "";
                case AlfaValueType.Url: return "";
                case AlfaValueType.Email: return "";

                default: return ""; //ERROR !
            }
        }

        /// <summary>
        /// Date, DateTime and Time all map to TimeArray. Tags not listed, including array tags, are
        /// returned unchanged.
        /// </summary>
        public static AlfaValueType GetContainerType(AlfaValueType aType)
        {
            switch (aType)
            {
                case AlfaValueType.Integer:      return AlfaValueType.IntegerArray;
                case AlfaValueType.Real:      return AlfaValueType.RealArray;
                case AlfaValueType.String:    return AlfaValueType.StringArray;
                case AlfaValueType.DateTime:  return AlfaValueType.TimeArray;
                case AlfaValueType.Date:      return AlfaValueType.TimeArray;
                case AlfaValueType.Time:      return AlfaValueType.TimeArray;
                case AlfaValueType.Reference:  return AlfaValueType.ReferenceArray;
            }
            return aType;
        }

        /// <summary>
        /// A string value is trimmed, and blank input gives "" without a translation call. A text
        /// value is split into an AlfaStrArray with Set, and a string array is used as is. Each
        /// element is translated and the results are joined with CRLF. Any other value is returned
        /// as ToString without translation.
        /// </summary>
        public static string TranslateMM(AlfaValue aVal)
        {
            if (aVal is AlfaStrValue)
            {
                string val = ((AlfaStrValue)aVal).Datum.Trim();
                if (val.Length == 0)
                {
                    return "";
                }
                else
                {
                    return Tr.TranslateMM(val);
                }
            }
            else if (aVal is AlfaTextValue)
            {
                string val = ((AlfaTextValue)aVal).Datum;
                AlfaStrArray sArr = new AlfaStrArray();
                sArr.Set(val);
                AlfaStrArray dArray = new AlfaStrArray();

                for (int i = 0; i < sArr.Count; i++)
                {
                    dArray.Add(Tr.TranslateMM(sArr[i]));
                }
                return dArray.ToString("\r\n");
            }
            else if (aVal is AlfaStrCValue)
            {
                AlfaStrArray sArr = ((AlfaStrCValue)aVal).Datum;
                AlfaStrArray dArray = new AlfaStrArray();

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
