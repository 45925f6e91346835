/*
 * Converts a loosely typed REST value to the property's value type and stores it on the instance;
 * a null value clears the property, and each value type picks its own parser.
 */
using System;
using AlfaCore;
using QuanoLix;
using AlfaCore.Rest.v2;

namespace CyriZa.Rest
{
public sealed partial class RestModelSource
{
	/// <summary>
	/// Writes a value received over REST into an instance's property; dates and times come in the
	/// SQL formats, or in the Windows client's formats when aDateFormat is "Windows".
	/// </summary>
	public void PutInstanceValue(AlfaInstance anInst, AlfaProperty aProp, object aNewVal, string aDateFormat)
	{
		AlfaValue value = anInst.GetValue(aProp.Name);
		if (aNewVal == null)
		{
			value.Clear();
			return;
		}
		bool windows = string.Equals(aDateFormat, "Windows", StringComparison.OrdinalIgnoreCase);
		switch (aProp.Type)
		{
			case AlfaValueType.String:
				{
					string str = aNewVal.ToString();
					// Strings longer than the property size are cut: with Size 10, "abcdefghijkl"
					// is stored as "abcdefghij".
					if (str.Length > aProp.Size)
						str = str.Substring(0, aProp.Size);
					value.Set(str);
					break;
				}
			case AlfaValueType.Text:
			case AlfaValueType.Memo:
				value.Set(aNewVal.ToString());
				break;
			// Anything that is neither an int nor an integer string is tried as a double and
			// truncated, so "12.7" stores 12; only text that no parser accepts throws error 941.
			case AlfaValueType.Integer:
				if (aNewVal is int)
					value.Set(aNewVal);
				else if (int.TryParse(aNewVal.ToString(), out int iVal))
					value.Set(iVal);
				else if (double.TryParse(aNewVal.ToString(), out double dInt))
					value.Set((int)dInt);
				else
					throw new RestException(new RestError(941, "update") { details = aProp.Name + ": " + aNewVal });
				break;
			// Unlike Integer, an unparseable Real neither throws nor sets anything, so the old
			// value stays.
			case AlfaValueType.Real:
				if (aNewVal is double)
					value.Set(aNewVal);
				else if (double.TryParse(aNewVal.ToString(), out double dVal))
					value.Set(dVal);
				break;
			case AlfaValueType.Date:
				value.Set(windows ? ParseDateWindows(aNewVal.ToString()) : ParseDate(aNewVal.ToString()));
				break;
			// Times take one format, whatever aDateFormat says.
			case AlfaValueType.Time:
				value.Set(ParseTime(aNewVal.ToString()));
				break;
			case AlfaValueType.TimeSpan:
				value.Set(windows ? ParseDateTimeWindows(aNewVal.ToString()) : ParseDateTime(aNewVal.ToString()));
				break;
			// Any string other than "true" in any case, "1" and "yes" included, stores false.
			case AlfaValueType.Boolean:
				if (aNewVal is bool)
					value.Set(aNewVal);
				else
					value.Set(aNewVal.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase));
				break;
		}
	}
}
}
