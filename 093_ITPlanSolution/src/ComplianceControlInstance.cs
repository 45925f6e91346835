/*
 * Holds control instance records and a list type that searches them by control or reference, lists
 * leaf controls and sorts them by LevelIDNum.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class ComplianceCInstance
	{
		public AlfaReference Reference;
		public AlfaReference Control;
		public string LevelID = "";
		public string LevelIDNum = "";
		public AlfaReference BelongsTo;
		public bool Leaf;
		public bool Shared;
		
		public CompliancePolicyAdjustment PolicyAdjustment;
	}
	
	public class ComplianceCInstances : AlfaObjectArray
	{
		public new ComplianceCInstance this[int index]
		{
			get { return (ComplianceCInstance)base[index]; }
			set { base[index] = value; }
		}
		
		/// <summary>
		/// Returns a new, possibly empty collection that holds every instance of the control, since
		/// one control can have several instances.
		/// </summary>
		public ComplianceCInstances FindByControl(AlfaReference aControl)
		{
			ComplianceCInstances found = new ComplianceCInstances();
			for (int i = 0; i < Count; ++i)
				if (this[i].Control.Equals(aControl))
					found.Add(this[i]);
			return found;
		}
		
		public ComplianceCInstance FindByReference(AlfaReference aRef)
		{
			for (int i = 0; i < Count; ++i)
				if (this[i].Reference.Equals(aRef))
					return this[i];
			// Null when no instance has the reference; the first match wins.
			return null;
		}
		
		public AlfaRefArray GetLeafControls()
		{
			AlfaRefArray leaves = new AlfaRefArray();
			for (int i = 0; i < Count; ++i)
				if (this[i].Leaf)
					leaves.Add(this[i].Control);
			return leaves;
		}
		
		public void SortByLevelID()
		{
			Sort(new CIComparer());
		}
		
		private class CIComparer : System.Collections.IComparer
		{
			public int Compare(object obj1, object obj2)
			{
				ComplianceCInstance a = (ComplianceCInstance)obj1;
				ComplianceCInstance b = (ComplianceCInstance)obj2;
				
				// Plain string comparison, so numeric-looking values sort as text: "10" comes
				// before "9" unless the values are padded to equal width.
				return a.LevelIDNum.CompareTo(b.LevelIDNum);
			}
		}
	}
}
