/*
 * Typed collection of report templates over AlfaObjectArray, with a casting indexer and lookup by
 * template name.
 */
using System;

namespace AlfaCore
{
	public class AlfaReportTemplateArray : QuanoLix.AlfaObjectArray
	{
		public AlfaReportTemplateArray() : base(4)
		{
		}

		public AlfaReportTemplateArray(int aSize) : base (aSize)
		{		
		}
		public AlfaReportTemplate this[int index] { get { return (AlfaReportTemplate)(((System.Collections.ArrayList)this)[index]); } set { ((System.Collections.ArrayList)this)[index] = value; } }

        /// <summary>
        /// Linear scan with an ordinal, case-sensitive match; the first hit wins, and null is
        /// returned when there is none.
        /// </summary>
        public AlfaReportTemplate FindByName(string aName)
		{
			for(int i=0; i<this.Count; i++)
				if(this[i].Name.Equals(aName))
					return this[i];
			return null;
		}
	}
}
