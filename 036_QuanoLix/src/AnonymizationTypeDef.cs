using System;

namespace QuanoLix
{
	public class AnonymizationTypeDef
	{
		#region Definitions of Methods Used to Anonymize Ropositories' Data
		/// <summary>
		/// ToBeLeftUnchanged is the fallback for unknown names and always allowed.
		/// </summary>
		public static AnonymizationType DefaultValue()
		{
			return AnonymizationType.ToBeLeftUnchanged;
		}

		/// <summary>
		/// To obtain exact enumerated type value from string type name
		/// </summary>
		/// <param name="type"> string value of enumerated type to be checked/set </param>
		/// <returns> exact value of the corresponding enumerated type </returns>
		public static AnonymizationType ToAnonymizationType( string type )
		{
			AnonymizationType anonType = DefaultValue();

			// Exact, case-sensitive match against enum names; anything else, including null, gives
			// the default.
			if ( type == AnonymizationType.ToBeNullified.ToString() )
			{ anonType = AnonymizationType.ToBeNullified; }
			else if ( type == AnonymizationType.ToBeLeftUnchanged.ToString() )
			{ anonType = AnonymizationType.ToBeLeftUnchanged; }
			else if ( type == AnonymizationType.ToBeRandomized.ToString() )
			{ anonType = AnonymizationType.ToBeRandomized; }
			else if ( type == AnonymizationType.ToBeReplacedByKey.ToString() )
			{ anonType = AnonymizationType.ToBeReplacedByKey; }			

			return anonType;
		}

		/// <summary>
		/// to get suitable anonymization type range for the given design destination attribute according to its property 
		/// </summary>
		/// <param name="propType"> attribute's property </param>
		/// <param name="mandatory"> mandatoriness </param>
		/// <param name="propName"> internal name of property </param>
		/// <param name="bInUniqueIndex"> flag if property is in unique index </param>
		/// <param name="bHasValidator"> flag if property has validator method </param>
		/// <param name="keys"> range of all column names of primary index, unique index, and all foreign keys to be changed by anonymizer </param>
		/// <returns> range of applicable anonymization types </returns>
		public static AlfaStrArray GetAnonRange(AlfaValueType propType, bool mandatory, string propName,
			bool bInUniqueIndex, bool bHasValidator, AlfaStrArray keys, string className, string userTrackingName)
		{
			AlfaStrArray res = new AlfaStrArray();

			// Leaving unchanged is always the first allowed option.
			res.Add(AnonymizationType.ToBeLeftUnchanged.ToString());

			#region Special treatment for attributes 'USER_NAME' and 'TECH_NAME' of class 'Person'
			// Non-short-circuit & is used, but both sides are plain comparisons, so the result is
			// the same as &&.
			if ((className == "Person") & ((propName == "USER_NAME") || (propName == "TECH_NAME")))
			{
				res.Add(AnonymizationType.ToBeReplacedByKey.ToString());
			}
			#endregion

			#region general definition of anonymization rules
			else if (propType == AlfaValueType.Picture && className == "Person" && propName == "Picture")
			{
				#region for Person.Picture
				// Nullifying is offered only when the field is optional and in neither a unique
				// index nor a key list, since an empty value there would break a constraint.
				if (!mandatory && !bInUniqueIndex && !keys.Contains(propName))
				{ res.Add(AnonymizationType.ToBeNullified.ToString()); }				
				#endregion
			}
			else if (propType == AlfaValueType.Url)
			{
				#region for VT_URL
				if (!mandatory && !bInUniqueIndex && !keys.Contains(propName))
				{ res.Add(AnonymizationType.ToBeNullified.ToString()); }
				#endregion
			}
			else if (propType == AlfaValueType.Email)
			{
				#region for VT_EMAIL
				if (!mandatory && !bInUniqueIndex && !keys.Contains(propName))
				{ res.Add(AnonymizationType.ToBeNullified.ToString()); }
				#endregion
			}
			else if (propType == AlfaValueType.Text)
			{
				#region for VT_TEXT
				if (!bInUniqueIndex && !keys.Contains(propName))
				{
					if (!mandatory)
					{ res.Add(AnonymizationType.ToBeNullified.ToString()); }
					// A validator could reject random text, so randomization needs none.
					if (!bHasValidator)
					{ res.Add(AnonymizationType.ToBeRandomized.ToString()); }
				}
				#endregion
			}
			else if (propType == AlfaValueType.String)
			{
				#region for VT_STRING
				bool includeUserTrackingName = (userTrackingName == propName) && (className == "Person");
				// The Person user tracking field is never nullified or randomized, but may still
				// be replaced by key.
				if (!bInUniqueIndex && !keys.Contains(propName) && !includeUserTrackingName)
				{
					if (!mandatory)
					{ res.Add(AnonymizationType.ToBeNullified.ToString()); }
					if (!bHasValidator)
					{ res.Add(AnonymizationType.ToBeRandomized.ToString()); }
				}
				// Replacement by key is offered for any string without a validator, even in unique
				// indexes or keys.
				if (!bHasValidator)
				{ res.Add(AnonymizationType.ToBeReplacedByKey.ToString()); }
				#endregion
			}
			#endregion

			return res;
		}

		/// <summary>
		/// To check and get exact anonymization type from the given range of anonymization types/rules
		/// </summary>
		/// <param name="range"> range of anonymization types/rules </param>
		/// <param name="aVal"> anonymization type /rule  name </param>
		/// <returns> exact anonymization type /rule value </returns>
		public static AnonymizationType GetAnonType(AlfaStrArray range, string aVal)
		{
			AnonymizationType res = DefaultValue();

			// Without a range the type is resolved from the name alone; a given range is only read.
			if (range == null) { range = new AlfaStrArray(); range.Add(aVal); }

			if (AnonymizationType.ToBeLeftUnchanged.ToString() == aVal)
			{ res = AnonymizationType.ToBeLeftUnchanged; }
			else if (AnonymizationType.ToBeNullified.ToString() == aVal)
			{
				if (IsValueInDS(range, aVal))
				{ res = AnonymizationType.ToBeNullified; }
				else
				{ res = AnonymizationType.ToBeLeftUnchanged; }
			}
			else if (AnonymizationType.ToBeRandomized.ToString() == aVal)
			{
				if (IsValueInDS(range, aVal))
				{ res = AnonymizationType.ToBeRandomized; }
				else
				{ res = AnonymizationType.ToBeLeftUnchanged; }
			}
			else if (AnonymizationType.ToBeReplacedByKey.ToString() == aVal)
			{
				if (IsValueInDS(range, aVal))
				{ res = AnonymizationType.ToBeReplacedByKey; }
				else
				{ res = AnonymizationType.ToBeLeftUnchanged; }
			}
			else
			{ res = AnonymizationType.ToBeLeftUnchanged; }

			return res;
		}

		/// <summary>
		/// to check whether the given value is in range (array) of the set of all acceptable/valid anonymization types
		/// </summary>
		/// <param name="aDS"> given range or array of all valid enumerated anonymization types </param>
		/// <param name="val"> enumerated anonymization type to be checked </param>
		/// <returns> flag whether the given anonymization type is valid or not </returns>
		public static bool IsValueInDS(AlfaStrArray aDS, string val)
		{
			if (aDS == null)
			{
				// A missing range accepts only an empty or null value.
				if (string.IsNullOrEmpty(val)) { return true; }
				else { return false; }
			}
			else
			{ return aDS.Contains(val); }
		}
		#endregion
	}

}
