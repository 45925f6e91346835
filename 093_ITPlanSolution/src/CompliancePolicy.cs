/*
 * Models compliance policies read from CompliancePolicy rows, plus a collection that looks them up
 * by position, reference, set of references or class name. Both Read overloads request the
 * Properties column list, and SetAttributes reads those same columns by name, so the three must
 * stay in step. Each Read clears the collection first, so a reread replaces its contents.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class CompliancePolicy
	{
		public const string Properties = "Class,Name,CheckResp,RoleTypes,ObjectQueries,RightsQueries";
		 
		public AlfaReference Reference = AlfaReference.Empty;
		public string ClassName = "";
		public string Name = "";
		public bool CheckResp;
		public AlfaRefArray RoleTypes = new AlfaRefArray();
		public AlfaRefArray RightsQueries = new AlfaRefArray();
		public AlfaRefArray ObjectQueries = new AlfaRefArray();
		
		public void SetAttributes(AlfaReference aRef, AlfaDataSet aDS, int iRow)
		{
		  	Reference = aRef;
		  	
		  	ClassName = aDS.GetString(iRow, "Class");
		  	Name = aDS.GetString(iRow, "Name");
			CheckResp = aDS.GetBool(iRow, "CheckResp");
			RoleTypes = aDS.GetRefArray(iRow, "RoleTypes");
			RightsQueries = aDS.GetRefArray(iRow, "RightsQueries");
			ObjectQueries = aDS.GetRefArray(iRow, "ObjectQueries");
		}
	}
	
	public class CompliancePolicies : AlfaObjectArray
	{
		public new CompliancePolicy this[int index]
		{
			get { return (CompliancePolicy)base[index]; }
			set { base[index] = value; }
		}
		
		/// <summary>
		/// Linear search that returns the first policy with the reference, or null.
		/// </summary>
		public CompliancePolicy this[AlfaReference aRef]
		{
			get
			{
				for (int i = 0; i < Count; ++i)
					if (this[i].Reference.Equals(aRef))
						return this[i];
				return null;
			}
		}
		
		/// <summary>
		/// Results follow the order of aRefs; unknown references are skipped, and repeated
		/// references yield repeated entries.
		/// </summary>
		public CompliancePolicies this[AlfaRefArray aRefs]
		{
		  	get
		  	{
		  		CompliancePolicies found = new CompliancePolicies();
		  		for (int i = 0; i < aRefs.Count; ++i)
		  		{
		  			CompliancePolicy aPolicy = this[aRefs[i]];
		  			if (aPolicy != null)
		  				found.Add(aPolicy);
		  		}
		  		return found;
		  	}
		}
		
		public CompliancePolicies this[string aClassName]
		{
			get
			{
				CompliancePolicies found = new CompliancePolicies();
				// Exact, case-sensitive class name match through Equals.
				for (int i = 0; i < Count; ++i)
					if (this[i].ClassName.Equals(aClassName))
						found.Add(this[i]);
				return found;
			}
		}
		
		public AlfaStrArray Classes
		{
		  	get
		  	{
		  		AlfaStrArray strs = new AlfaStrArray();
		  		for (int i = 0; i < Count; ++i)
		  			strs.Adjoin(this[i].ClassName);
		  		return strs;
		  	}
		}
		
		public AlfaRefArray References
		{
			get
		  	{
		  		AlfaRefArray refs = new AlfaRefArray();
		  		for (int i = 0; i < Count; ++i)
		  			refs.Add(this[i].Reference);
		  		return refs;
		  	}
		}
		
		public AlfaRefArray GetObjectQueries()
		{
			AlfaRefArray refs = new AlfaRefArray();
			for (int i = 0; i < Count; ++i)
				refs.Adjoin(this[i].ObjectQueries);
			return refs;
		}
		
		public void Read(IAlfaContext aCntx, AlfaReference anOwnerRef)
		{
			Clear();
			AlfaSql aSql = new AlfaSql("CompliancePolicy", CompliancePolicy.Properties, "Class");
			// Selects rows whose Owner field contains the owner reference, sorted by Class.
			aSql.Where = "Owner CONTAINS '" + anOwnerRef + "'";
			AlfaDataSet aDS = aCntx.GetDataSet(aSql);
			for (int i = 0; i < aDS.Count; ++i)
			{
				CompliancePolicy aPol = new CompliancePolicy();
				aPol.SetAttributes(aDS[i].Reference, aDS, i);
				Add(aPol);
			}
		}
		
		public void Read(IAlfaContext aCntx, AlfaRefArray refs)
		{
			Clear();
			// Loads the listed references directly with the same columns; only rows the data set
			// returns become policies.
			AlfaDataSet ds = aCntx.GetDataSet(refs, CompliancePolicy.Properties, "Class");
			for (int i = 0; i < ds.Count; ++i)
			{
				CompliancePolicy aPol = new CompliancePolicy();
				aPol.SetAttributes(ds[i].Reference, ds, i);
				Add(aPol);
			}
		}
	}
}
