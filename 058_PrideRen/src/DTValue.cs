/*
 * Collects the values gathered for one data field and reduces them to a single value using the
 * field's aggregation function. The constructor seeds the list with one value, and callers append
 * more through Values. GetAggregatedValue then folds the list according to the field's
 * AggregationFun. The numeric and date branches skip undefined entries, and the first stored value
 * is the result whenever no entry qualifies.
 */
using QuanoLix;
using AlfaCore;
using System;

namespace PrideRen
{
	public class DTValue
	{
		/// <summary>
		/// GetAggregatedValue reads AggregationFun from this field to pick its branch, and it
		/// dereferences the field there, so the field must not be null.
		/// </summary>
		DTField field = null;
		/// <summary>
		/// Holds the pivot column index, which stays -1 until a caller assigns it through PivotCol.
		/// </summary>
		int pCol = -1;
		AlfaValArray values = new AlfaValArray();

		/// <summary>
		/// Seeds the list with one value, so values[0] exists unless a caller removes entries
		/// through Values. Every branch below reads values[0].
		/// </summary>
		public DTValue(DTField aField, AlfaValue aVal)
		{
			field = aField;
			values.Add(aVal);
		}

		public DTField Field
		{
			get { return field; }
		}
		public int PivotCol
		{
			get { return pCol; }
			set { pCol = value; }
		}
		/// <summary>
		/// Callers append further values here before aggregating. The getter returns the list
		/// itself, so changes made through it affect this object.
		/// </summary>
		public AlfaValArray Values
		{
			get { return values; }
		}

		/// <summary>
		/// Folds all collected values into one according to the field's aggregation function. The
		/// Min, Max and Average branches take their type from the first entry, and their casts
		/// assume every defined entry has that same type.
		/// </summary>
		public AlfaValue GetAggregatedValue()
		{
			DTAggregationFun aggFun = field.AggregationFun;
			switch (aggFun)
			{
            // Unknown functions and None both return the first collected value unchanged.
            default:
            case DTAggregationFun.None:
                return values[0];
            case DTAggregationFun.Count:
                {
                    // Counts only defined entries. For example, three values of which one is
                    // undefined give the integer 2.
                    int count = 0;
                    for (int i = 0; i < values.Count; ++i)
                    {
                        if (values[i].Defined())
                        {
                            ++count;
                        }
                    }
                    return new AlfaIntValue(count);
                }
            case DTAggregationFun.Sum:
                {
                    // The minimum representable numbers act as "nothing summed yet" markers. Each
                    // total is reset to zero the first time a value of its kind appears.
                    double real_sum = Double.MinValue;
                    int int_sum = Int32.MinValue;
                    for (int i = 0; i < values.Count; ++i)
                    {
                        if (values[i].Defined())
                        {
                            // Only Integer and Real entries are summed; defined entries of any
                            // other type are ignored.
                            if (values[i].Type == AlfaValueType.Integer)
                            {
                                if (int_sum == Int32.MinValue)
                                {
                                    int_sum = 0;
                                }
                                int_sum += ((AlfaIntValue)values[i]).Datum;
                            }
                            else if (values[i].Type == AlfaValueType.Real)
                            {
                                if (real_sum == Double.MinValue)
                                {
                                    real_sum = 0;
                                }
                                real_sum += ((AlfaRealValue)values[i]).Datum;
                            }
                        }
                    }
                    // When any real value was seen, the real total is returned and the integer
                    // total is left out. For example, 2, 1.5 and 3 yield the real value 1.5.
                    if (real_sum != Double.MinValue)
                    {
                        return new AlfaRealValue(real_sum);
                    }
                    if (int_sum != Int32.MinValue)
                    {
                        return new AlfaIntValue(int_sum);
                    }
                    // With no defined Integer or Real entry, the first value is returned
                    // unchanged.
                    return values[0];
                }
            case DTAggregationFun.Min:
                {
                    // The first value fixes both the comparison type and the result returned when
                    // no entry is defined.
                    AlfaValue rr = values[0];
                    switch (rr.Type)
                    {
                        case AlfaValueType.Integer:
                            {
                                // Int32.MinValue marks "no minimum yet", and the first defined
                                // entry replaces it. Later entries win only when strictly smaller,
                                // so on a tie the earliest entry is kept.
                                int minValue = Int32.MinValue;
                                for (int i = 0; i < values.Count; ++i)
                                {
                                    if (values[i].Defined())
                                    {
                                        int val = ((AlfaIntValue)values[i]).Datum;
                                        if (minValue == Int32.MinValue || val < minValue)
                                        {
                                            minValue = val;
                                            // rr keeps the entry itself rather than its number, so
                                            // the returned object is one of the collected values.
                                            rr = values[i];
                                        }
                                    }
                                }
                                return rr;
                            }
                        case AlfaValueType.Real:
                            {
                                double minValue = Double.MinValue;
                                for (int i = 0; i < values.Count; ++i)
                                {
                                    if (values[i].Defined())
                                    {
                                        Double val = ((AlfaRealValue)values[i]).Datum;
                                        if (minValue == Double.MinValue || val < minValue)
                                        {
                                            minValue = val;
                                            rr = values[i];
                                        }
                                    }
                                }
                                return rr;
                            }
                        case AlfaValueType.DateTime:
						case AlfaValueType.Date:
                            {
                                DateTime minValue = DateTime.MinValue;
                                for (int i = 0; i < values.Count; ++i)
                                {
                                    if (values[i].Defined())
                                    {
                                        // Only the calendar date is compared. Two entries on the
                                        // same day but at different times tie, and the earlier one
                                        // in the list is kept.
                                        DateTime val = ((AlfaDateTimeValue)values[i]).Datum.Date;
                                        if (minValue == DateTime.MinValue || val < minValue)
                                        {
                                            minValue = val;
                                            rr = values[i];
                                        }
                                    }
                                }
                                return rr;
                            }
                        case AlfaValueType.Text:
                        case AlfaValueType.String:
                            {
                                // Text entries are compared by their ToString form with the
                                // culture-sensitive string.CompareTo. Entries that render as null
                                // or empty are skipped rather than checked with Defined, and the
                                // empty string marks "no minimum yet".
                                string minValue = "";
                                for (int i = 0; i < values.Count; ++i)
                                {
                                    string val = values[i].ToString();
                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        if (minValue == "")
                                        {
                                            minValue = val;
                                            rr = values[i];
                                        }
                                        else if (val.CompareTo(minValue) < 0)
                                        {
                                            minValue = val;
                                            rr = values[i];
                                        }
                                    }
                                }
                                return rr;
                            }
                        // Other types have no ordering here and return the first value.
                        default:
                            return values[0];
                    }
                }
            case DTAggregationFun.Max:
                {
                    // Mirrors Min with the comparisons reversed; the first value again sets the
                    // type and the fallback.
                    AlfaValue rr = values[0];
                    switch (rr.Type)
                    {
                        case AlfaValueType.Integer:
                            {
                                int maxValue = Int32.MinValue;
                                for (int i = 0; i < values.Count; ++i)
                                {
                                    if (values[i].Defined())
                                    {
                                        int val = ((AlfaIntValue)values[i]).Datum;
                                        if (maxValue == Int32.MinValue || val > maxValue)
                                        {
                                            maxValue = val;
                                            rr = values[i];
                                        }
                                    }
                                }
                                return rr;
                            }
                        case AlfaValueType.Real:
                            {
                                double maxValue = Double.MinValue;
                                for (int i = 0; i < values.Count; ++i)
                                {
                                    if (values[i].Defined())
                                    {
                                        Double val = ((AlfaRealValue)values[i]).Datum;
                                        if (maxValue == Double.MinValue || val > maxValue)
                                        {
                                            maxValue = val;
                                            rr = values[i];
                                        }
                                    }
                                }
                                return rr;
                            }
                        case AlfaValueType.DateTime:
                        case AlfaValueType.Date:
                            {
                                DateTime maxValue = DateTime.MinValue;
                                for (int i = 0; i < values.Count; ++i)
                                {
                                    if (values[i].Defined())
                                    {
                                        // As in Min, the time of day is dropped before comparing,
                                        // so same-day entries tie and the first one is kept.
                                        DateTime val = ((AlfaDateTimeValue)values[i]).Datum.Date;
                                        if (maxValue == DateTime.MinValue || val > maxValue)
                                        {
                                            maxValue = val;
                                            rr = values[i];
                                        }
                                    }
                                }
                                return rr;
                            }
                        case AlfaValueType.Text:
                        case AlfaValueType.String:
                            {
                                string maxValue = "";
                                for (int i = 0; i < values.Count; ++i)
                                {
                                    string val = values[i].ToString();
                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        if (maxValue == "")
                                        {
                                            maxValue = val;
                                            rr = values[i];
                                        }
                                        else if (val.CompareTo(maxValue) > 0)
                                        {
                                            maxValue = val;
                                            rr = values[i];
                                        }
                                    }
                                }
                                return rr;
                            }
                        default:
                            return values[0];
                    }
                }
            case DTAggregationFun.Average:
                {
                    AlfaValue rr = values[0];
                    switch (rr.Type)
                    {
                        case AlfaValueType.Integer:
                            {
                                // Integer averages use integer division, which truncates; for
                                // example, 7 and 8 give 15 / 2 = 7. When no entry is defined, cnt
                                // stays zero and the first value is returned instead of dividing.
                                int sum = 0;
                                int cnt = 0;
                                for (int i = 0; i < values.Count; ++i)
                                {
                                    if (values[i].Defined())
                                    {
                                        sum += ((AlfaIntValue)values[i]).Datum;
                                        ++cnt;
                                    }
                                }
                                if (cnt != 0)
                                {
                                    return new AlfaIntValue(sum / cnt);
                                }
                                return rr;
                            }
                        case AlfaValueType.Real:
                            {
                                double sum = 0;
                                int cnt = 0;
                                for (int i = 0; i < values.Count; ++i)
                                {
                                    if (values[i].Defined())
                                    {
                                        sum += ((AlfaRealValue)values[i]).Datum;
                                        ++cnt;
                                    }
                                }
                                if (cnt != 0)
                                {
                                    // Real averages keep the fraction; for example, 7.0 and 8.0
                                    // give 7.5.
                                    return new AlfaRealValue(sum / cnt);
                                }
                                return rr;
                            }
                        // Dates, text and other types are not averaged; the first value is
                        // returned.
                        default:
                            return rr;
                    }
                }
			}
		}
	}
}
