using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Slider control: one slider item per row of the control's data set. Each row gives the
    /// item's name, value (or From/To pair in range mode), unit, colour and optionally its own
    /// bounds; the control's XmlDef (element "Slider") gives the mode, the default bounds and the
    /// column names. Values travel as one string: the items separated by ';', a range item as
    /// "from|to", numbers in the invariant culture. Date sliders carry their values as OLE
    /// automation dates (whole days).
    /// </summary>
    public class PresentationSlider : AlfaPresentationObject
    {
        /// <summary>
        /// Constraint on the values of all items: SumLessEqual and SumEqual compare the sum with
        /// CompareValue; Date sliders pick dates; Combined mixes item kinds and is not measured.
        /// </summary>
        public enum SliderSetType
        {
            None,
            SumLessEqual,
            SumEqual,
            Date,
            Combined
        }

        /// <summary>Numeric bounds and step of one slider item.</summary>
        public class SliderRange
        {
            public double MinValue { get; set; }
            public double MaxValue { get; set; }
            public double Step { get; set; }

            public SliderRange(double aMin, double aMax, double aStep)
            {
                MinValue = Math.Min(aMin, aMax);
                MaxValue = Math.Max(aMin, aMax);
                Step = aStep > 0 ? aStep : 1;
            }
        }

        public const char ValueSeparator = ';';
        public const char RangeSeparator = '|';

        private AlfaDataSet dataSet;
        private SliderSetType mode = SliderSetType.None;
        private bool bLockable;
        private bool bRangeType;
        private double rangeMinValue = 0;
        private double rangeMaxValue = 100;
        private double rangeStep = 1;
        private double compareValue = 100;
        private int itemNameWidthInPercent = 50;
        private string emptyMessage = "";
        private DateTime? minDate;
        private DateTime? maxDate;
        private string nameColumn = "Name";
        private string valueColumn = "Value";
        private string valueToColumn = "ValueTo";
        private string minColumn = "Min";
        private string maxColumn = "Max";
        private string stepColumn = "Step";
        private string unitColumn = "Unit";
        private string colorColumn = "Color";
        private string lockedColumn = "Locked";

        /// <summary>Current values per row: (min, max) where a single value has min == max.</summary>
        private readonly List<(double min, double max)> values = new List<(double min, double max)>();
        private readonly List<bool> unsetValues = new List<bool>();

        public PresentationSlider(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            ReadSettings();
        }

        /// <summary>
        /// After the base initialisation the items are read from the control's data set and the
        /// values stored in the view's context (e.g. by the global filter) are applied.
        /// </summary>
        public override void Init()
        {
            base.Init();
            AssignDsFromControl();
        }

        #region Properties
        public override string Name
        {
            get { return control != null && !string.IsNullOrEmpty(control.Name) ? control.Name : base.Name; }
        }

        public SliderSetType Mode
        {
            get { return mode; }
        }

        public AlfaDataSet DataSet
        {
            get { return dataSet; }
        }

        /// <summary>Only a SumEqual slider can lock items (unless the XmlDef says otherwise).</summary>
        public bool IsLockable
        {
            get { return bLockable; }
        }

        /// <summary>True: every item holds a From/To pair instead of a single value.</summary>
        public bool RangeType
        {
            get { return bRangeType; }
        }

        public double CompareValue
        {
            get { return compareValue; }
        }

        public int ItemNameWidthInPercent
        {
            get { return itemNameWidthInPercent; }
        }

        /// <summary>The translated text shown when the slider has no data set.</summary>
        public string EmptyMessage
        {
            get { return !string.IsNullOrEmpty(emptyMessage) ? Tr.Translate(emptyMessage) : Tr.Translate("No data to show."); }
        }
        #endregion

        #region Settings and data
        /// <summary>
        /// Reads the attributes of the "Slider" element of the control's XmlDef. Missing
        /// attributes keep their defaults.
        /// </summary>
        private void ReadSettings()
        {
            string xml = control?.ControlDef?.XmlDef;
            if (string.IsNullOrEmpty(xml))
                return;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException)
            {
                return;
            }
            XmlElement el = doc.DocumentElement;
            if (el == null)
                return;
            if (el.Name != "Slider" && el.SelectSingleNode("//Slider") is XmlElement inner)
                el = inner;

            string s = el.GetAttribute("Mode");
            if (!string.IsNullOrEmpty(s) && Enum.TryParse(s, true, out SliderSetType aMode))
                mode = aMode;
            bLockable = mode == SliderSetType.SumEqual;
            bLockable = ReadBool(el, "Lockable", bLockable);
            bRangeType = ReadBool(el, "RangeType", false);
            rangeMinValue = ReadDouble(el, "RangeMinValue", rangeMinValue);
            rangeMaxValue = ReadDouble(el, "RangeMaxValue", rangeMaxValue);
            rangeStep = ReadDouble(el, "RangeStep", rangeStep);
            compareValue = ReadDouble(el, "CompareValue", compareValue);
            itemNameWidthInPercent = (int)ReadDouble(el, "ItemNameWidthInPercent", itemNameWidthInPercent);
            emptyMessage = el.GetAttribute("EmptyMessage");
            minDate = ReadDate(el, "MinDate");
            maxDate = ReadDate(el, "MaxDate");
            nameColumn = ReadString(el, "NameColumn", nameColumn);
            valueColumn = ReadString(el, "ValueColumn", valueColumn);
            valueToColumn = ReadString(el, "ValueToColumn", valueToColumn);
            minColumn = ReadString(el, "MinColumn", minColumn);
            maxColumn = ReadString(el, "MaxColumn", maxColumn);
            stepColumn = ReadString(el, "StepColumn", stepColumn);
            unitColumn = ReadString(el, "UnitColumn", unitColumn);
            colorColumn = ReadString(el, "ColorColumn", colorColumn);
            lockedColumn = ReadString(el, "LockedColumn", lockedColumn);
        }

        private static string ReadString(XmlElement el, string anAttr, string aDefault)
        {
            string s = el.GetAttribute(anAttr);
            return string.IsNullOrEmpty(s) ? aDefault : s;
        }

        private static bool ReadBool(XmlElement el, string anAttr, bool aDefault)
        {
            string s = el.GetAttribute(anAttr);
            if (string.IsNullOrEmpty(s))
                return aDefault;
            return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static double ReadDouble(XmlElement el, string anAttr, double aDefault)
        {
            string s = el.GetAttribute(anAttr);
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : aDefault;
        }

        private static DateTime? ReadDate(XmlElement el, string anAttr)
        {
            string s = el.GetAttribute(anAttr);
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d.Date : (DateTime?)null;
        }

        /// <summary>
        /// Takes the control's (possibly replaced) data set, reads the item values from it and
        /// then applies the values stored in the view's context under the slider's names.
        /// </summary>
        public void AssignDsFromControl()
        {
            dataSet = control?.DataSet;
            values.Clear();
            unsetValues.Clear();
            if (dataSet == null)
                return;
            for (int i = 0; i < dataSet.Count; i++)
            {
                bool bUnset;
                double from = ReadRowValue(i, valueColumn, out bUnset);
                double to = from;
                if (bRangeType && HasColumn(valueToColumn))
                    to = ReadRowValue(i, valueToColumn, out _);
                if (bUnset)
                {
                    SliderRange r = GetItemRange(i);
                    from = r.MinValue;
                    to = bRangeType ? r.MaxValue : r.MinValue;
                }
                values.Add((Math.Min(from, to), Math.Max(from, to)));
                unsetValues.Add(bUnset);
            }

            AlfaHashTable hash = view?.ContextValueHash;
            if (hash == null || control == null)
                return;
            if (hash[control.Name] is AlfaValue all && all.Datum != null)
                ApplyValues(GetValueStrList(all.Datum.ToString()));
            else
            {
                List<string> lst = new List<string>();
                for (int i = 0; i < values.Count; i++)
                {
                    AlfaValue v = hash[GetValueCntxVarName(control, i)] as AlfaValue;
                    lst.Add(v?.Datum?.ToString());
                }
                ApplyValues(lst);
            }
        }

        private bool HasColumn(string aColName)
        {
            return dataSet != null && !string.IsNullOrEmpty(aColName) && dataSet.HasColumn(aColName);
        }

        private double ReadRowValue(int aRow, string aColName, out bool bUnset)
        {
            bUnset = true;
            if (!HasColumn(aColName))
                return 0;
            string s = dataSet.GetString(aRow, aColName);
            if (string.IsNullOrEmpty(s))
                return 0;
            bUnset = false;
            if (mode == SliderSetType.Date)
            {
                DateTime d = dataSet.GetDate(aRow, aColName);
                if (d == DateTime.MinValue)
                {
                    bUnset = true;
                    return 0;
                }
                return d.Date.ToOADate();
            }
            return dataSet.GetReal(aRow, aColName);
        }

        private double? ReadRowBound(int aRow, string aColName)
        {
            double d = ReadRowValue(aRow, aColName, out bool bUnset);
            return bUnset ? (double?)null : d;
        }
        #endregion

        #region Items
        public string GetItemName(int aRow)
        {
            return HasColumn(nameColumn) ? dataSet.GetString(aRow, nameColumn) ?? "" : "";
        }

        public string GetItemUnit(int aRow)
        {
            return HasColumn(unitColumn) ? dataSet.GetString(aRow, unitColumn) ?? "" : "";
        }

        public string GetItemColor(int aRow)
        {
            return HasColumn(colorColumn) ? dataSet.GetString(aRow, colorColumn) ?? "" : "";
        }

        /// <summary>
        /// The bounds of an item: its own Min/Max/Step columns where the data set has them,
        /// otherwise the slider's range (for dates MinDate/MaxDate, then the item's value).
        /// </summary>
        public SliderRange GetItemRange(int aRow)
        {
            double? min = ReadRowBound(aRow, minColumn);
            double? max = ReadRowBound(aRow, maxColumn);
            double step = rangeStep;
            if (HasColumn(stepColumn) && !string.IsNullOrEmpty(dataSet.GetString(aRow, stepColumn)))
                step = dataSet.GetReal(aRow, stepColumn);
            if (mode == SliderSetType.Date)
            {
                double? val = ReadRowBound(aRow, valueColumn);
                double today = DateTime.Today.ToOADate();
                min = min ?? minDate?.ToOADate() ?? val ?? today;
                max = max ?? maxDate?.ToOADate() ?? val ?? today;
                step = 1;
            }
            return new SliderRange(min ?? rangeMinValue, max ?? rangeMaxValue, step);
        }

        /// <summary>
        /// Date bounds and value of an item; isUnset tells that the row had no date, the value
        /// is then the lower bound.
        /// </summary>
        public (DateTime minDate, DateTime maxDate, DateTime val, bool isUnset) GetItemRangeDates(int aRow)
        {
            SliderRange r = GetItemRange(aRow);
            bool bUnset = aRow < unsetValues.Count ? unsetValues[aRow] : true;
            double v = aRow < values.Count ? values[aRow].min : r.MinValue;
            return (DateTime.FromOADate(r.MinValue), DateTime.FromOADate(r.MaxValue), DateTime.FromOADate(v), bUnset);
        }

        public double GetSingleValue(int aRow)
        {
            return values[aRow].min;
        }

        public (double min, double max) GetRangeValue(int aRow)
        {
            return values[aRow];
        }

        /// <summary>The texts of the lower and upper bound of an item as shown under its bar.</summary>
        public Tuple<string, string> GetStringsForRangeValues(int aRow)
        {
            SliderRange r = GetItemRange(aRow);
            if (mode == SliderSetType.Date)
                return Tuple.Create(DateTime.FromOADate(r.MinValue).ToShortDateString(), DateTime.FromOADate(r.MaxValue).ToShortDateString());
            return Tuple.Create(r.MinValue.ToString(CultureInfo.CurrentCulture), r.MaxValue.ToString(CultureInfo.CurrentCulture));
        }

        /// <summary>"1" for each item locked by the data set's Locked column, else "0"; separated by ';'.</summary>
        public string GetInitLocksStr()
        {
            StringBuilder sb = new StringBuilder();
            int count = dataSet?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                    sb.Append(ValueSeparator);
                bool bLocked = false;
                if (HasColumn(lockedColumn))
                {
                    string s = dataSet.GetString(i, lockedColumn);
                    bLocked = s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
                }
                sb.Append(bLocked ? '1' : '0');
            }
            return sb.ToString();
        }

        /// <summary>The bounds of all items: "min|max|step" per item, separated by ';'.</summary>
        public string GetRangesStr()
        {
            StringBuilder sb = new StringBuilder();
            int count = dataSet?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                    sb.Append(ValueSeparator);
                SliderRange r = GetItemRange(i);
                sb.Append(ToStr(r.MinValue)).Append(RangeSeparator).Append(ToStr(r.MaxValue)).Append(RangeSeparator).Append(ToStr(r.Step));
            }
            return sb.ToString();
        }
        #endregion

        #region Values
        private static string ToStr(double d)
        {
            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        private string GetItemValueStr(int aRow)
        {
            (double min, double max) v = values[aRow];
            return bRangeType ? ToStr(v.min) + RangeSeparator + ToStr(v.max) : ToStr(v.min);
        }

        /// <summary>The values of all items in the value string format (see the class).</summary>
        public string GetValuesStr()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < values.Count; i++)
            {
                if (i > 0)
                    sb.Append(ValueSeparator);
                sb.Append(GetItemValueStr(i));
            }
            return sb.ToString();
        }

        /// <summary>Splits a value string into the value strings of its items.</summary>
        public static List<string> GetValueStrList(string aValuesStr)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(aValuesStr))
                return result;
            foreach (string s in aValuesStr.Split(ValueSeparator))
                result.Add(s.Trim());
            return result;
        }

        /// <summary>The context variable holding the value of item anIndex: "&lt;control&gt;_&lt;index&gt;".</summary>
        public static string GetValueCntxVarName(AlfaControl aControl, int anIndex)
        {
            return aControl.Name + "_" + anIndex.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Takes the values sent by the client, keeps them inside the item bounds, writes them
        /// into the data set and the control's Data.
        /// </summary>
        public void PutControlData(string aValuesStr)
        {
            ApplyValues(GetValueStrList(aValuesStr));
            if (dataSet != null)
            {
                for (int i = 0; i < values.Count && i < dataSet.Count; i++)
                {
                    if (unsetValues[i])
                        continue;
                    if (HasColumn(valueColumn))
                        dataSet.SetValue(i, valueColumn, ToColumnValue(values[i].min));
                    if (bRangeType && HasColumn(valueToColumn))
                        dataSet.SetValue(i, valueToColumn, ToColumnValue(values[i].max));
                }
            }
            if (control != null)
                control.Data = GetValuesStr();
        }

        private object ToColumnValue(double d)
        {
            if (mode == SliderSetType.Date)
                return DateTime.FromOADate(d);
            return d;
        }

        /// <summary>
        /// Applies item value strings; empty or unreadable entries keep the item's value, the
        /// others are kept within the item's bounds.
        /// </summary>
        private void ApplyValues(List<string> aValues)
        {
            for (int i = 0; i < aValues.Count && i < values.Count; i++)
            {
                string s = aValues[i];
                if (string.IsNullOrEmpty(s))
                    continue;
                string[] parts = s.Split(RangeSeparator);
                if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double from))
                    continue;
                double to = from;
                if (bRangeType && parts.Length > 1 && !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out to))
                    to = from;
                SliderRange r = GetItemRange(i);
                from = Math.Max(r.MinValue, Math.Min(r.MaxValue, from));
                to = Math.Max(r.MinValue, Math.Min(r.MaxValue, to));
                values[i] = (Math.Min(from, to), Math.Max(from, to));
                unsetValues[i] = false;
            }
        }

        /// <summary>
        /// Stores the slider's values in the view's context: the whole value string under the
        /// control's name and each item's value under GetValueCntxVarName.
        /// </summary>
        public void PutIntoCntxValueHash(AlfaHashTable aCntxValueHash)
        {
            if (control == null || aCntxValueHash == null)
                return;
            if (!string.IsNullOrEmpty(control.Data))
                ApplyValues(GetValueStrList(control.Data));
            aCntxValueHash[control.Name] = new AlfaStrValue(GetValuesStr());
            for (int i = 0; i < values.Count; i++)
                aCntxValueHash[GetValueCntxVarName(control, i)] = new AlfaStrValue(GetItemValueStr(i));
        }
        #endregion
    }
}
