using System;
using System.Drawing;
using System.Globalization;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// One generic attribute (an instance of the GenericAttribute class of the meta-model): its
    /// definition (name, technical name, type, range, group, flags, name translations) and its
    /// value. The value is kept as text, as the GenericAttribute instance stores it in its Value
    /// property; the typed getters and setters read and write that text in the invariant culture.
    /// An unset integer reads as int.MinValue and an unset real as double.MinValue.
    /// </summary>
    public class GenericAttribute
    {
        private string name = "";
        private string techName = "";
        private string value = "";

        public GenericAttribute()
        {
            Type = AttributeType.String;
        }

        /// <summary>
        /// The technical name starts as the name.
        /// </summary>
        public GenericAttribute(string aName) : this()
        {
            Name = aName;
            TechName = aName;
        }

        public GenericAttribute(string aName, AttributeType aType) : this(aName)
        {
            Type = aType;
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        /// <summary>
        /// The key of the attribute in its owner's attribute set.
        /// </summary>
        public string TechName
        {
            get { return techName; }
            set { techName = value ?? ""; }
        }

        public AttributeType Type { get; set; }

        /// <summary>
        /// The type as stored in the definition, with its details after a colon (for a select
        /// attribute "select:EnumName").
        /// </summary>
        public string RawType { get; set; } = "";

        /// <summary>
        /// Sets the stored type and the type it names before the first colon.
        /// </summary>
        public void SetType(string aRawType)
        {
            RawType = aRawType ?? "";
            Type = GenericAttributeManager.ParseType(RawType);
        }

        /// <summary>
        /// The allowed values of a list attribute, one per line.
        /// </summary>
        public string Range { get; set; } = "";

        public string Group { get; set; } = "";

        public bool IsMandatory { get; set; }

        public bool isReadOnly;

        public AlfaTrValueArray NameTranslations { get; set; }

        /// <summary>
        /// The GenericAttribute instance this attribute was read from (the template of the value).
        /// </summary>
        public AlfaReference Reference { get; set; } = AlfaReference.Empty;

        /// <summary>
        /// The attribute definition this one is based on.
        /// </summary>
        public AlfaReference BaseAttrRef { get; set; } = AlfaReference.Empty;

        /// <summary>
        /// The object (or class configuration) the GenericAttribute instance belongs to.
        /// </summary>
        public AlfaReference Owner { get; set; } = AlfaReference.Empty;

        /// <summary>
        /// The translations of Range, one text per culture.
        /// </summary>
        public AlfaTrValueArray RangeTranslations { get; set; }

        /// <summary>
        /// The range translated into culture; "" when it has no translation there.
        /// </summary>
        public string GetTranslatedRange(int culture)
        {
            AlfaTrValue tr = RangeTranslations?.FindByCulture(culture);
            return (tr != null && tr.Defined()) ? tr.Datum : "";
        }

        /// <summary>
        /// The value as a Torlafen value of the type that fits Type (boolean, integer, real, date,
        /// long text, otherwise string), read from its database form; undefined when unset.
        /// </summary>
        public AlfaValue GetAlfaValue()
        {
            AlfaValue ret = CreateEmptyValue();
            if (Value.Length > 0)
                ret.SetFromDB(Value);
            return ret;
        }

        /// <summary>
        /// Shows the attribute values of a data set in the form of their type: in every row whose
        /// type column names an attribute type, the value column (the value in its database form)
        /// is replaced by the display text of the typed value. Rows whose type column holds no
        /// attribute type, and data sets without the two columns, stay as they are.
        /// </summary>
        public static void TransformAttributeDataSet(AlfaDataSet aDataSet, string aTypeColumn, string aValueColumn)
        {
            int iType = aDataSet.Columns.IndexOf(aTypeColumn);
            int iValue = aDataSet.Columns.IndexOf(aValueColumn);
            if (iType < 0 || iValue < 0)
                return;
            for (int r = 0; r < aDataSet.Count; r++)
            {
                AlfaDataSetRow row = aDataSet[r];
                AttributeType type;
                if (!Enum.TryParse(row[iType].ToString(), true, out type) || !Enum.IsDefined(typeof(AttributeType), type))
                    continue;
                GenericAttribute attr = new GenericAttribute("", type);
                attr.Value = row[iValue].ToString();
                row[iValue] = new AlfaStrValue(attr.GetAlfaValue().ToString());
            }
        }

        private AlfaValue CreateEmptyValue()
        {
            switch (Type)
            {
                case AttributeType.Boolean:
                case AttributeType.flag:
                    return new AlfaBoolValue();
                case AttributeType.Integer:
                    return new AlfaIntValue();
                case AttributeType.Real:
                    return new AlfaRealValue();
                case AttributeType.Date:
                    return new AlfaDateTimeValue(AlfaValueType.Date);
                case AttributeType.DateTime:
                    return new AlfaDateTimeValue();
                case AttributeType.Text:
                    return new AlfaTextValue();
                default:
                    return new AlfaStrValue();
            }
        }

        /// <summary>
        /// Data the editing control needs: for a pick-list the TorlafenDataSet of its values.
        /// </summary>
        public object ControlInfo { get; set; }

        /// <summary>
        /// The value as text; "" when unset.
        /// </summary>
        public string Value
        {
            get { return value; }
            set { this.value = value ?? ""; }
        }

        /// <summary>
        /// Sets the value from a Torlafen value in its database form; an undefined value clears it.
        /// </summary>
        public void SetAlfaValue(AlfaValue aValue)
        {
            Value = (aValue != null && aValue.Defined()) ? aValue.ToDBString() : "";
        }

        /// <summary>
        /// The value in the form its editor shows: bool, Color or DateTime for those types, the
        /// text for all others.
        /// </summary>
        public object GetValue()
        {
            switch (Type)
            {
                case AttributeType.Boolean: return GetBoolean();
                case AttributeType.Color: return GetColor();
                case AttributeType.Date: return GetDate();
                default: return Value;
            }
        }

        /// <summary>
        /// Sets the value from a bool, Color, DateTime or any other object (as its invariant
        /// text); null clears it.
        /// </summary>
        public void SetValue(object aValue)
        {
            if (aValue == null) Value = "";
            else if (aValue is bool) SetBoolean((bool)aValue);
            else if (aValue is Color) SetColor((Color)aValue);
            else if (aValue is DateTime) SetDate((DateTime)aValue);
            else Value = Convert.ToString(aValue, CultureInfo.InvariantCulture);
        }

        public string GetString()
        {
            return Value;
        }

        public void SetString(string aValue)
        {
            Value = aValue;
        }

        /// <summary>
        /// The native value of the picked list entry.
        /// </summary>
        public string GetStringEnum()
        {
            return Value;
        }

        public void SetStringEnum(string aValue)
        {
            Value = aValue;
        }

        public int GetInteger()
        {
            int result;
            return int.TryParse(Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : int.MinValue;
        }

        /// <summary>
        /// int.MinValue clears the value.
        /// </summary>
        public void SetInteger(int aValue)
        {
            Value = aValue == int.MinValue ? "" : aValue.ToString(CultureInfo.InvariantCulture);
        }

        public double GetReal()
        {
            double result;
            return double.TryParse(Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : double.MinValue;
        }

        /// <summary>
        /// double.MinValue clears the value.
        /// </summary>
        public void SetReal(double aValue)
        {
            Value = aValue == double.MinValue ? "" : aValue.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "true"/"false" (any case) or a number (non-zero is true); anything else is false.
        /// </summary>
        public bool GetBoolean()
        {
            string s = Value.Trim();
            bool result;
            if (bool.TryParse(s, out result)) return result;
            int number;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number != 0;
        }

        public void SetBoolean(bool aValue)
        {
            Value = aValue ? "true" : "false";
        }

        /// <summary>
        /// DateTime.MinValue when unset or not a date.
        /// </summary>
        public DateTime GetDate()
        {
            DateTime result;
            return DateTime.TryParse(Value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result) ? result : DateTime.MinValue;
        }

        /// <summary>
        /// Stored in the round-trip format; DateTime.MinValue clears the value.
        /// </summary>
        public void SetDate(DateTime aValue)
        {
            Value = aValue == DateTime.MinValue ? "" : aValue.ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Color.Empty when unset or not a color.
        /// </summary>
        public Color GetColor()
        {
            if (Value.Trim().Length == 0) return Color.Empty;
            try
            {
                return AlfaColorTranslator.FromHtml(Value.Trim());
            }
            catch (Exception)
            {
                return Color.Empty;
            }
        }

        /// <summary>
        /// Stored as HTML color text; Color.Empty clears the value.
        /// </summary>
        public void SetColor(Color aValue)
        {
            Value = aValue.IsEmpty ? "" : AlfaColorTranslator.ToHtml(aValue);
        }
    }
}
