/*
 * Wraps a GenericAttributeDictionary and reads or writes its entries by name, converting between
 * each attribute's typed storage and the values a property grid edits. GetValue and SetValue
 * dispatch on the attribute's AttributeType to typed getter and setter pairs. Integer and real
 * values travel as strings, with each type's MinValue standing for an unset value that is shown as
 * an empty string. StringEnum values are stored in native form and shown translated, both mapped
 * through the AlfaDataSet in the attribute's ControlInfo, whose first column also supplies the
 * pick-list built by GetCollection. Writes to a missing name change nothing, and reads of one
 * return a type default.
 */
using System;
using System.Text;

using QuanoLix;
using AlfaCore;
using System.Drawing;

namespace PrideRen
{
    /// <summary>
    /// used as base class for other objects holding a generic attribute
    /// </summary>
	public class GenericAttributeContainer
	{
		/// <summary>
		/// The constructor replaces this empty dictionary with its argument, so the container works
		/// on the caller's dictionary instance and not on a copy.
		/// </summary>
		protected GenericAttributeDictionary techDict = new GenericAttributeDictionary();

		public GenericAttributeContainer(GenericAttributeDictionary aTechDict)
			{
                this.techDict = aTechDict;
			}

        /// <summary>
        /// we need this function for the property grid
        /// </summary>
        public GenericAttribute GetAttribute(string aName)
        {

            // Returns null rather than throwing when no attribute has this name; the descriptors
            // check for that null before reading Type.
            GenericAttribute va;
            if (techDict.TryGetValue(aName, out va))
            {
                return va;
            }
            else return null;
        }

        public object GetValue(GenericAttribute anAttr)
        {
            // Each branch reads through a typed getter, so a missing name yields that getter's
            // default: "", false, Color.Empty or a default DateTime. Types with no case here,
            // ProgName among them, return "".
            switch (anAttr.Type)
            {
                case AttributeType.Boolean:
                    {

                        return this.GetBoolean(anAttr.TechName);
                    }
                case AttributeType.Color:
                    {

                        return this.GetColor(anAttr.TechName);
                    }
                case AttributeType.Date:
                    {

                        return this.GetDate(anAttr.TechName);
                    }
                // Integer and Real come back as strings, "" when unset, so the grid edits them as
                // text.
                case AttributeType.Integer:
                    {

                        return this.GetInteger(anAttr.TechName);
                    }
                case AttributeType.Real:
                    {
                        return this.GetReal(anAttr.TechName);
                    }
                case AttributeType.StringEnum:
                    {

                        return this.GetStringEnum(anAttr.TechName);
                    }
                case AttributeType.String:
                case AttributeType.Icon:
                case AttributeType.Text:
                case AttributeType.Command:
                    {
                        return this.GetString(anAttr.TechName);
                    }

                default: return "";

            }
        }

        public void SetValue(GenericAttribute anAttr, object aValue)
        {
            // A null value is written as an empty string through SetString, whatever the
            // attribute's type, and the typed setters are not reached.
            if (aValue == null)
            {
                this.SetString(anAttr.TechName, "");
                return;
            }
            switch (anAttr.Type)
            {
                case AttributeType.Boolean:
                    {
                        // Boolean, Color and Date use direct casts, so a boxed value of another
                        // type throws InvalidCastException.
                        bool val = (bool)aValue;
                        this.SetBoolean(anAttr.TechName, val);
                    }
                    break;
                case AttributeType.Color:
                    {
                        Color val = (Color)aValue;
                        this.SetColor(anAttr.TechName, val);
                    }
                    break;
                case AttributeType.Date:
                    {
                        DateTime val = (DateTime)aValue;
                        this.SetDate(anAttr.TechName, val);
                    }
                    break;
                case AttributeType.Integer:
                    {
                        // The value is expected as text. A non-string becomes null through the as
                        // cast, and SetInteger stores that as the unset int.MinValue.
                        string val = aValue as string;
                        this.SetInteger(anAttr.TechName, val);
                    }
                    break;
                case AttributeType.Real:
                    {
                        string val = aValue as string;
                        this.SetReal(anAttr.TechName, val);
                    }
                    break;
                case AttributeType.StringEnum:
                    {
                        string val = aValue as string;
                        SetStringEnum(anAttr.TechName, val);
                    }
                    break;
                // ProgName is accepted on writes and stored as a plain string.
                case AttributeType.String:
                case AttributeType.Icon:
                case AttributeType.ProgName:
                case AttributeType.Text:
                case AttributeType.Command:
                    {
                        string val = aValue as string;
                        this.SetString(anAttr.TechName, val);
                    }
                    break;
            }
        }


        public void SetInteger(string aName, string aValue)
        {
            GenericAttribute va;
            if (this.techDict.TryGetValue(aName, out va))
            {

                // int.MinValue marks an unset value. For example, "42" stores 42, while "" or "  "
                // stores int.MinValue, which GetInteger turns back into "". Text that is not an
                // integer makes int.Parse throw a FormatException.
                int val = int.MinValue;
                if (!string.IsNullOrWhiteSpace(aValue))
                {
                    val = int.Parse(aValue);
                }
                va.SetInteger(val);
            }
        }

		public string GetInteger(string aName)
		{
			string res= "";
            GenericAttribute va;
			if (this.techDict.TryGetValue(aName,out va))
			{
					
				int val = va.GetInteger();
				if (val != int.MinValue)
				{
					res = val.ToString();
				}
			}
			return res;
		}
        public void SetReal(string aName, string aValue)
        {
            GenericAttribute va;
            if (this.techDict.TryGetValue(aName, out va))
            {

                // Uses the same scheme as SetInteger, with double.MinValue as the unset marker.
                // double.Parse reads the text in the current culture, so whether "1,5" or "1.5"
                // parses as one and a half depends on that culture.
                double val = double.MinValue;
                if (!string.IsNullOrWhiteSpace(aValue))
                {
                    val = double.Parse(aValue);
                }
                va.SetReal(val);
            }
        }

        public string GetReal(string aName)
		{
			string res= "";
            GenericAttribute va;
            if (this.techDict.TryGetValue(aName, out va))
            
			{
					
				double val = va.GetReal();
				if (val != double.MinValue)
				{
					// ToString also formats in the current culture, so the text round-trips
					// through SetReal under the same culture.
					res = val.ToString();
				}
			}
			return res;
		}
        public void SetBoolean(string aName, bool aValue)
        {
            GenericAttribute va;
            if (this.techDict.TryGetValue(aName, out va))
            {

                va.SetBoolean(aValue);
            }
        }
		
		public bool GetBoolean(string aName)
		{
			// A missing name reads as false and cannot be told apart from a stored false.
			bool res = false;
            GenericAttribute va;
            if (this.techDict.TryGetValue(aName, out va))
            {

                res = va.GetBoolean();
				
			}
			return res;
		}

		public   void SetString(string aName, string aValue)
		{
            GenericAttribute va;
			if (this.techDict.TryGetValue(aName,out va))
			{
				va.SetString(aValue);
			}
		}

	    public string GetString(string aName)
		{
			string res = "";
            GenericAttribute va;
            if (this.techDict.TryGetValue(aName, out va))
            
			{
				res = va.GetString();
			}   
			return res;
		}

		public   void SetIcon(string aName, string aValue)
		{
			
			// Icons are stored as plain strings under the same name, so GetIcon and GetString read
			// the same value.
			this.SetString(aName,aValue);
		}

		public string GetIcon(string aName)
		{
            return GetString(aName);
			
		}


        public   void SetDate(string aName, DateTime aDate)
		{
            GenericAttribute va;
			if (this.techDict.TryGetValue(aName,out va))
			{
				va.SetDate(aDate);
			}
		}

	    public DateTime GetDate(string aName)
		{
			// new DateTime() equals DateTime.MinValue, which is returned when the name is missing.
			DateTime res = new DateTime();
            GenericAttribute va;
            if (this.techDict.TryGetValue(aName, out va))
			{
				res = va.GetDate();
			}   
			return res;
		}
		    
		public   void SetColor(string aName, Color aValue)
		{
            GenericAttribute va;
            if (this.techDict.TryGetValue(aName, out va))
			{
				va.SetColor(aValue);
			}
		}

	    public Color GetColor(string aName)
		{
			// Color.Empty lets a caller tell a missing name apart from any real color.
			Color res= Color.Empty;
            GenericAttribute va;
            if (this.techDict.TryGetValue(aName, out va))
            
			{
				res = va.GetColor();
			}   
			return res;
		}

		
			
		public void SetStringEnum(string aName, string aValue)
		{
            GenericAttribute va;
            if (this.techDict.TryGetValue(aName, out va))
            {
                AlfaDataSet ds = va.ControlInfo as AlfaDataSet;
                // The display text chosen in the grid is mapped back to its native datum before
                // storing, so the dictionary keeps untranslated values.
                string val = this.GetNativeValue(ds, aValue);
                
				va.SetStringEnum(val);

			}
		}

        /// <summary>
        /// Returns "" when ControlInfo is not a TorlafenDataSet, even if a value is stored.
        /// </summary>
        public string GetStringEnum(string aName)
		{
			string res="";
            GenericAttribute va;
            if (this.techDict.TryGetValue(aName, out va))
            {
                AlfaDataSet ds = va.ControlInfo as AlfaDataSet;
                if (ds != null)
                {
                    // The stored native value is turned into its display text. For example, a row
                    // whose datum is "A" and whose translation is "Alpha" makes a stored "A" read
                    // as "Alpha".
                    res = this.GetTranslatedValue(ds, va.GetStringEnum());
                }
            }
			return res;
		}

	    string GetTranslatedValue(AlfaDataSet ds, string aValue)	
		{
			// An empty dataset, or one whose first column is not a string type, leaves the value
			// unchanged. So does a value that matches no row.
			if (AlfaDataSet.IsNullOrEmpty(ds)) {return aValue;}

			if (ds.ValueTypes == null || ds.ValueTypes.Length == 0) {return aValue;}
			if (ds.ValueTypes[0] != AlfaValueType.String) {return aValue;}


			// Rows are scanned in order, and the translation of the first defined row whose datum
			// equals the value is returned. A matching row whose translation is missing or not a
			// string does not end the scan.
			for (int i=0;i<ds.Count;i++)
			{
				// Only column 0 of each row is used. The result is dereferenced without a null
				// check, so column 0 must hold a TorlafenStrValue.
				AlfaStrValue val = ds[i][0]	as AlfaStrValue;
				if (val.Defined())
				{
					if (val.Datum== aValue)
					{
						if (val.TranslationDefined())
						{
							if (val.TranslatedDatum is string)
							{	
								return val.TranslatedDatum as string;
									
							}
						}
					}
				}
			}
			return aValue;
		}

        string GetNativeValue(AlfaDataSet ds, string aTransValue)
		{
			// Inverse of GetTranslatedValue, with the same guards. The first defined row whose
			// string translation equals the text gives back its datum, so "Alpha" stores "A". Rows
			// without a translation never match, so their datum, which is also their display text,
			// passes through unchanged at the final return.
			if (AlfaDataSet.IsNullOrEmpty(ds)) {return aTransValue;}

			if (ds.ValueTypes == null || ds.ValueTypes.Length == 0) {return aTransValue;}
			if (ds.ValueTypes[0] != AlfaValueType.String) {return aTransValue;}


			for (int i=0;i<ds.Count;i++)
			{
				AlfaStrValue val = ds[i][0]	as AlfaStrValue;
				if (val.Defined())
				{
					
					if (val.TranslationDefined())
					{
						string transVal;
						if (val.TranslatedDatum is string)
						{							
							transVal =  val.TranslatedDatum as string;
							if (transVal == aTransValue)
							{
								return val.Datum;
							}	
						}
					}
				}
			}
			return aTransValue;
		}


        public AlfaStrArray GetCollection(AlfaDataSet ds)
        {
            // Builds the pick-list with one entry per defined row, in row order. Each entry is the
            // row's string translation where one exists and its datum otherwise, so the list holds
            // the same texts GetStringEnum shows. Undefined rows are skipped, and an empty or
            // non-string dataset gives an empty array.
            AlfaStrArray res = new AlfaStrArray();
            if (AlfaDataSet.IsNullOrEmpty(ds)) { return res; }

            if (ds.ValueTypes == null || ds.ValueTypes.Length == 0) { return res; }
            if (ds.ValueTypes[0] != AlfaValueType.String) { return res; }


            for (int i = 0; i < ds.Count; i++)
            {
                AlfaStrValue val = ds[i][0] as AlfaStrValue;
                if (val.Defined())
                {
                    string k = val.Datum;
                    if (val.TranslationDefined())
                    {
                        if (val.TranslatedDatum is string)
                        {
                            k = val.TranslatedDatum as string;
                        }
                    }
                    res.Add(k);
                }
            }
            return res;


        }


    }
}
