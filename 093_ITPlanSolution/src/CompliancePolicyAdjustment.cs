/*
 * Holds per-control-instance policy entries, each naming a policy with BaseUse and Update flags,
 * and returns the policy references that match each flag. BaseUse defaults to true and Update to
 * false, so a new entry counts only as base use.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class CompliancePolicyAdjustEntry
	{
		public AlfaReference Reference = AlfaReference.Empty;
		public AlfaReference Policy = AlfaReference.Empty;
		public bool BaseUse = true;
		public bool Update = false;
	}
	
	public class CompliancePolicyAdjustment : AlfaObjectArray
	{
		public new CompliancePolicyAdjustEntry this[int index]
		{
			get { return (CompliancePolicyAdjustEntry)base[index]; }
			set { base[index] = value; }
		}
		
		/// <summary>
		/// Returns the first entry for the policy, or null. Entries are not deduplicated, so later
		/// entries for the same policy are never returned here.
		/// </summary>
		public CompliancePolicyAdjustEntry FindByPolicy(AlfaReference aPolicy)
		{
			for (int i = 0; i < Count; ++i)
				if (this[i].Policy.Equals(aPolicy))
					return this[i];
			return null;
		}
		
		public AlfaRefArray GetPolicyReferences()
		{
			AlfaRefArray refs = new AlfaRefArray();
			for (int i = 0; i < Count; ++i)
				refs.Add(this[i].Policy);
			return refs;
		}
		
		public AlfaRefArray GetBaseUsePolicyReferences()
		{
			AlfaRefArray refs = new AlfaRefArray();
			for (int i = 0; i < Count; ++i)
				if (this[i].BaseUse)
					refs.Add(this[i].Policy);
			return refs;
		}
		
		public AlfaRefArray GetUpdatePolicyReferences()
		{
			AlfaRefArray refs = new AlfaRefArray();
			for (int i = 0; i < Count; ++i)
				if (this[i].Update)
					refs.Add(this[i].Policy);
			return refs;
		}
	}
}
