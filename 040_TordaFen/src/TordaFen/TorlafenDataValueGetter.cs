using System;
using QuanoLix;

namespace TordaFen
{
	/// <summary>
	/// Base for records that hold a value list. Lookups by name need a subclass that overrides
	/// GetValueIndex.
	/// </summary>
	public abstract class TorlafenDataValueGetter : IComparable
	{
		internal TorlafenValArray values= new TorlafenValArray();

		public TorlafenDataValueGetter()
		{
		}
		public TorlafenValArray Values
		{
            get { return values;  }
            set { values = value; }
		}
		public virtual int GetValueIndex(string aStr)
		{
			return -1;
		}
		public TorlafenValue GetValue(string aName)
		{
			int index= this.GetValueIndex(aName);
			return this.GetValue(index);
		}
		/// <summary>
		/// Compares position by position over the shared length. An undefined value sorts first.
		/// When all shared positions are equal, the shorter list sorts first: (1,2) comes before
		/// (1,2,3).
		/// </summary>
		public int CompareTo(object anObj)
		{
			if(!(anObj is TorlafenDataValueGetter))
				throw new ArgumentException(Tr.Translate("Invalid object type for the comparison of two TorlafenDataValueGetter objects") + " : " + anObj.GetType().Name);
            TorlafenDataValueGetter dvg = (TorlafenDataValueGetter)anObj;
            if (dvg == this) return 0;
            int count= Math.Min(values.Count, dvg.values.Count);
			for(int i=0; i<count; i++)
			{
				TorlafenValue val1 = values[i];
				TorlafenValue val2 = dvg.values[i];
				if(val1 == null || !val1.Defined())
					return -1;
				if(val2 == null || !val2.Defined())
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
        public TorlafenValue GetValue(int index)
        {
            return values[index];
        }
		public string GetString(string aName, bool bGetTranslated)
		{
			int index= this.GetValueIndex(aName);
			return GetString(index, bGetTranslated);
		}
        /// <summary>
        /// Falls back to the plain string when no translation is defined.
        /// </summary>
        public string GetString(int index, bool bGetTranslated)
        {
            TorlafenValue val = values[index];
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
            return values[index].ToString();
        }
        public bool GetBool(string aName)
        {
            int index = GetValueIndex(aName);
            return GetBool(index);
        }
        /// <summary>
        /// The typed getters return a fallback when the value is undefined or of another type. Here
        /// the fallback is false, so it cannot be told apart from a stored false.
        /// </summary>
        public bool GetBool(int index)
        {
            if (!values[index].Defined() || values[index].Type != TorlafenValueType.Boolean)
                return false;
            return ((TorlafenBoolValue)values[index]).Datum;
        }
        public int GetInt(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetInt(index);
		}
        public int GetInt(int index)
        {
            // int.MinValue marks an undefined value or one of another type.
            if (!values[index].Defined() || values[index].Type != TorlafenValueType.Integer)
                return int.MinValue;
            return ((TorlafenIntValue)values[index]).Datum;
        }
        public double GetReal(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetReal(index);
		}
        public double GetReal(int index)
        {
            // double.MinValue marks an undefined value or one of another type.
            if (!values[index].Defined() || values[index].Type != TorlafenValueType.Real)
                return double.MinValue;
            return ((TorlafenRealValue)values[index]).Datum;
        }
        public DateTime GetDate(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetDate(index);
		}
        public DateTime GetDate(int index)
        {
            // Accepts all three date types. Anything else returns DateTime.MinValue.
            if (!values[index].Defined() ||
                (values[index].Type != TorlafenValueType.Date && values[index].Type != TorlafenValueType.DateOfBirth && values[index].Type != TorlafenValueType.DateTimeInfo))
                return DateTime.MinValue;
            return ((TorlafenDateTimeValue)values[index]).Datum;
        }
        public TorlafenReference GetReference(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetReference(index);
		}
        public TorlafenReference GetReference(int index)
        {
            // An undefined value or one of another type gives a new empty reference, not null.
            if (!values[index].Defined() || values[index].Type != TorlafenValueType.Reference)
                return new TorlafenReference();
            return ((TorlafenRefValue)values[index]).Datum;
        }
        public TorlafenRefArray GetRefArray(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetRefArray(index);
		}
        public TorlafenRefArray GetRefArray(int index)
        {
            // Array getters return a new empty array, not null, when the type does not match.
            if (!values[index].Defined() || values[index].Type != TorlafenValueType.ReferenceArray)
                return new TorlafenRefArray();
            return ((TorlafenRefCValue)values[index]).Datum;
        }
        public TorlafenStrArray GetStrArray(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetStrArray(index);
		}
        public TorlafenStrArray GetStrArray(int index)
        {
            if (!values[index].Defined() || values[index].Type != TorlafenValueType.StringArray)
                return new TorlafenStrArray();
            return ((TorlafenStrCValue)values[index]).Datum;
        }
        public TorlafenIntArray GetIntArray(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetIntArray(index);
		}
        public TorlafenIntArray GetIntArray(int index)
        {
            if (!values[index].Defined() || values[index].Type != TorlafenValueType.IntegerArray)
                return new TorlafenIntArray();
            return ((TorlafenIntCValue)values[index]).Datum;
        }
        public TorlafenRealArray GetRealArray(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetRealArray(index);
		}
        public TorlafenRealArray GetRealArray(int index)
        {
            if (!values[index].Defined() || values[index].Type != TorlafenValueType.RealArray)
                return new TorlafenRealArray();
            return ((TorlafenRealCValue)values[index]).Datum;
        }
        public TorlafenDTArray GetDTArray(string aName)
		{
			int index= this.GetValueIndex(aName);
			return GetDTArray(index);
		}
        public TorlafenDTArray GetDTArray(int index)
        {
            // Only DateOfBirthArray is accepted here.
            if (!values[index].Defined() || values[index].Type != TorlafenValueType.DateOfBirthArray)
                return new TorlafenDTArray();
            return ((TorlafenDateTimeCValue)values[index]).Datum;
        }
    }
}
