/*
 * Base class for objects that expose an array of typed values by index or by name. Subclasses map
 * a name to an index through GetValueIndex, which returns -1 here. The typed getters read the
 * value at that index and return a fixed fallback when it is undefined or of another type: false,
 * MinValue, or an empty array or reference. CompareTo gives a lexicographic order over the value
 * arrays.
 */
using System;
using QuanoLix;

namespace AlfaCore
{
	public abstract class AlfaDataValueGetter : IComparable
	{
		internal AlfaValArray values= new AlfaValArray();

		public AlfaDataValueGetter()
		{
		}
		public AlfaValArray Values
		{
            get { return values;  }
            set { values = value; }
		}
		public virtual int GetValueIndex(string aStr)
		{
			// Name lookups depend on an override of this method, such as the data-net node's
			// column mapping.
			return -1;
		}
		public AlfaValue GetValue(string aName)
		{
			int index= this.GetValueIndex(aName);
			return this.GetValue(index);
		}
		public int CompareTo(object anObj)
		{
			// Only another value getter can be compared; any other type throws ArgumentException.
			if(!(anObj is AlfaDataValueGetter))
				throw new ArgumentException(Tr.Translate("Invalid object type for the comparison of two AlfaDataValueGetter objects") + " : " + anObj.GetType().Name);
            AlfaDataValueGetter dvg = (AlfaDataValueGetter)anObj;
            if (dvg == this) return 0;
            // Values are compared pairwise up to the shorter length. Undefined on both sides is
            // skipped, and undefined on one side sorts first. If all shared values tie, the
            // shorter array is smaller, so (1, 2) sorts before (1, 2, 3).
            int count= Math.Min(values.Count, dvg.values.Count);
			for(int i=0; i<count; i++)
			{
				AlfaValue val1 = values[i];
				AlfaValue val2 = dvg.values[i];
				bool undef1 = val1 == null || !val1.Defined();
				bool undef2 = val2 == null || !val2.Defined();
				if(undef1 && undef2)
					continue;
				if(undef1)
					return -1;
				if(undef2)
					return 1;
				int cRes= val1.CompareTo(val2);
				if(cRes != 0)
					return cRes;
			}			
			if(values.Count < dvg.values.Count)
				return -1;
			if(values.Count > dvg.values.Count)
				return 1;
			return 0;
		}
        public AlfaValue GetValue(int index)
        {
            return values[index];
        }
		public string GetString(string aName, bool bGetTranslated)
		{
			int index= this.GetValueIndex(aName);
			return GetString(index, bGetTranslated);
		}
        public string GetString(int index, bool bGetTranslated)
        {
            AlfaValue val = values[index];
            // The translated text is used only when it is asked for and the value has a
            // translation.
            if (bGetTranslated && val.TranslationDefined())
                return val.ToTranslatedString();
            else
                return val.ToString();
        }
        public string GetString(string aName)
        {
            int index = this.GetValueIndex(aName);
            return GetString(index);
        }
        public string GetString(int index)
        {
            // Unlike the typed getters, this applies no type check and uses the value's own
            // ToString.
            return values[index].ToString();
        }
        public bool GetBool(string aName)
        {
            int index = GetValueIndex(aName);
            return GetBool(index);
        }
        public bool GetBool(int index)
        {
            // Undefined or non-Boolean values read as false.
            if (!values[index].Defined() || values[index].Type != AlfaValueType.Boolean)
                return false;
            return ((AlfaBoolValue)values[index]).Datum;
        }
        public int GetInt(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetInt(index);
		}
        public int GetInt(int index)
        {
            // int.MinValue marks a missing or non-integer value, so it cannot be told apart from a
            // stored int.MinValue.
            if (!values[index].Defined() || values[index].Type != AlfaValueType.Integer)
                return int.MinValue;
            return ((AlfaIntValue)values[index]).Datum;
        }
        public double GetReal(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetReal(index);
		}
        public double GetReal(int index)
        {
            // Like GetInt, double.MinValue stands for an undefined or non-Real value.
            if (!values[index].Defined() || values[index].Type != AlfaValueType.Real)
                return double.MinValue;
            return ((AlfaRealValue)values[index]).Datum;
        }
        public DateTime GetDate(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetDate(index);
		}
        public DateTime GetDate(int index)
        {
            // Date and DateTime values are both read as AlfaDateTimeValue; anything else gives
            // DateTime.MinValue.
            if (!values[index].Defined() ||
                (values[index].Type != AlfaValueType.Date && values[index].Type != AlfaValueType.Date && values[index].Type != AlfaValueType.DateTime))
                return DateTime.MinValue;
            return ((AlfaDateTimeValue)values[index]).Datum;
        }
        public AlfaReference GetReference(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetReference(index);
		}
        public AlfaReference GetReference(int index)
        {
            // A new empty reference is returned instead of null, so callers need no null check.
            if (!values[index].Defined() || values[index].Type != AlfaValueType.Reference)
                return new AlfaReference();
            return ((AlfaRefValue)values[index]).Datum;
        }
        public AlfaRefArray GetRefArray(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetRefArray(index);
		}
        public AlfaRefArray GetRefArray(int index)
        {
            // The array getters likewise return a new empty array for an undefined or mismatched
            // value; a defined value of the right type returns its Datum.
            if (!values[index].Defined() || values[index].Type != AlfaValueType.ReferenceArray)
                return new AlfaRefArray();
            return ((AlfaRefCValue)values[index]).Datum;
        }
        public AlfaStrArray GetStrArray(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetStrArray(index);
		}
        public AlfaStrArray GetStrArray(int index)
        {
            if (!values[index].Defined() || values[index].Type != AlfaValueType.StringArray)
                return new AlfaStrArray();
            return ((AlfaStrCValue)values[index]).Datum;
        }
        public AlfaIntArray GetIntArray(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetIntArray(index);
		}
        public AlfaIntArray GetIntArray(int index)
        {
            if (!values[index].Defined() || values[index].Type != AlfaValueType.IntegerArray)
                return new AlfaIntArray();
            return ((AlfaIntCValue)values[index]).Datum;
        }
        public AlfaRealArray GetRealArray(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetRealArray(index);
		}
        public AlfaRealArray GetRealArray(int index)
        {
            if (!values[index].Defined() || values[index].Type != AlfaValueType.RealArray)
                return new AlfaRealArray();
            return ((AlfaRealCValue)values[index]).Datum;
        }
        public AlfaDTArray GetDTArray(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetDTArray(index);
		}
        public AlfaDTArray GetDTArray(int index)
        {
            if (!values[index].Defined() || values[index].Type != AlfaValueType.DateArray)
                return new AlfaDTArray();
            return ((AlfaDateTimeCValue)values[index]).Datum;
        }
    }
}
