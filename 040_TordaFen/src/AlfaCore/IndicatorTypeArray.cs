/*
 * A typed ArrayList of IndicatorType items, with linear lookups by name, technical name or
 * reference, plus a collector of the items' references.
 */
using System;
using System.Collections;
using QuanoLix;

namespace AlfaCore
{
	public class IndicatorTypeArray : ArrayList
	{
		public IndicatorTypeArray() : base(2)
		{
		}
		public IndicatorTypeArray(int aSize) : base(aSize)
		{
		}
		public IndicatorType this[int index]
		{
			get { return (IndicatorType)base[index]; }
			set { base[index] = value; }
		}
		/// <summary>
		/// Each finder returns the first match with ordinal string or reference equality, or null
		/// when nothing matches.
		/// </summary>
		public IndicatorType FindByName(String aName)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Name == aName)
				{
					return (this[i]);
				}
			}
			return null;
		}
		public IndicatorType FindByTechName(String aTechName)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].TechName == aTechName)
				{
					return (this[i]);
				}
			}
			return null;
		}
		public IndicatorType Find(AlfaReference aRef)
		{
			for (int i = 0; i < Count; i++)
			{
				if ((this[i].Reference).Equals(aRef))
				{
					return (this[i]);
				}
			}
			return null;
		}
		/// <summary>
		/// Skips items with an empty reference; the rest go through Adjoin.
		/// </summary>
		public AlfaRefArray GetReferences()
		{
			AlfaRefArray arRefs = new AlfaRefArray();
			for (int i = 0; i < Count; i++)
			{
				if (!this[i].Reference.IsEmpty)
				{
					arRefs.Adjoin(this[i].Reference);
				}
			}
			return arRefs;
		}
	}
}
