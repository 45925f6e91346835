/*
 * Represents one compliance control-set instance read from the data context. Read fills the scalar
 * attributes and replaces Policies with the policies owned by this instance. ReadControlInstances
 * separately replaces ControlInstances with its control instance rows, ordered by LevelIDNum. The
 * policy lookups go from a control to its control instances, then through each instance's
 * PolicyAdjustment to base-use policy references. Both reads must therefore run first, and
 * PolicyAdjustment must already be assigned, since ReadControlInstances leaves it null. The status
 * flags compare the stored status string with values held by the manager.
 */
using System;

using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
	public class ComplianceCSInstance
	{
		ComplianceManager manager;
		private string status = "";
		
		public AlfaReference Reference;
		public string Name = "";
		public AlfaReference ControlSet;
		public AlfaReference Domain;
		public DateTime StartDate = DateTime.MinValue;
		public DateTime EndDate = DateTime.MinValue;
		public bool Dirty;
		
		public AlfaReference PrioritizationPolicy = AlfaReference.Empty;
		
		public AlfaDataSet ControlDS;
		
		public CompliancePolicies Policies;
		public ComplianceCInstances ControlInstances;
		
		/// <summary>
		/// Only stores the reference and manager; every attribute keeps its default until Read
		/// runs.
		/// </summary>
		public ComplianceCSInstance(AlfaReference aRef, ComplianceManager aManager)
		{
			Reference = aRef;
			manager = aManager;
		}
		
		public string Status
		{
		  	get { return status; }
		}
		
		public bool Active
		{
		  	get { return Status == manager.CMPLIStatusDef.ApprovedStatus; }
		}
		
		public bool Closed
		{
		  	get { return Status == manager.CMPLIStatusDef.ClosedStatus; }
		}
		
		public bool Retired
		{
		  	get { return Status == manager.CMPLIStatusDef.RetiredStatusSet; }
		}
		
		/// <summary>
		/// Returns policy objects rather than references. References missing from Policies are
		/// skipped, and a policy used by several instances of the control is added once per
		/// instance, unlike GetControlsBaseUsePolicies, which removes duplicates.
		/// </summary>
		public CompliancePolicies GetControlBaseUsePolicies(AlfaReference aControl)
		{
			CompliancePolicies cmPols = new CompliancePolicies();
			ComplianceCInstances found = ControlInstances.FindByControl(aControl);
			for (int i = 0; i < found.Count; ++i)
			{
				AlfaRefArray pRefs = found[i].PolicyAdjustment.GetBaseUsePolicyReferences();
				for (int j = 0; j < pRefs.Count; ++j)
				{
				  	CompliancePolicy aPolicy = Policies[pRefs[j]];
				  	if (aPolicy != null)
				  		cmPols.Add(aPolicy);
				}
			}
			return cmPols;
		}
		
		/// <summary>
		/// Gathers the base-use references of every instance of the control and drops duplicates;
		/// the references are not checked against Policies here.
		/// </summary>
		public AlfaRefArray GetControlsBaseUsePolicies(AlfaReference aControl)
		{
			AlfaRefArray pols = new AlfaRefArray();
			ComplianceCInstances cis = ControlInstances.FindByControl(aControl);
			for (int i = 0; i < cis.Count; ++i)
			{
				AlfaRefArray pRefs = cis[i].PolicyAdjustment.GetBaseUsePolicyReferences();
				if (pRefs.Count > 0)
					pols.Add(pRefs);
			}
			pols.RemoveDuplications();
			return pols;
		}
		
		public void Read(IAlfaContext aCntx, ComplianceManager aManager)
		{
			ControlSet = aCntx.GetRefValue(Reference, "ControlSet");
			Domain = aCntx.GetRefValue(Reference, "Domain");
			Name = aCntx.GetStrValue(Reference, "Name");
			StartDate = aCntx.GetDateTimeValue(Reference, "StartDate");
			EndDate = aCntx.GetDateTimeValue(Reference, "EndDate");
			status = aCntx.GetStrValue(Reference, "Status", false);
			Dirty = aCntx.GetBoolValue(Reference, "Dirty");
			PrioritizationPolicy = aCntx.GetRefValue(Reference, "PrioritizationPolicy");
			
			// A fresh collection, so repeated Read calls replace the policies rather than
			// accumulate them.
			Policies = new CompliancePolicies();
			Policies.Read(aCntx, Reference);
		}
		
		public void ReadControlInstances(IAlfaContext aCntx)
		{
			ControlInstances = new ComplianceCInstances();
			AlfaSql aSql = new AlfaSql("ComplianceControlInstance", "Control,BelongsTo,Leaf,Shared,LevelID,LevelIDNum", "LevelIDNum");
			// Selects only rows whose CSInstance field contains this instance's reference; the
			// selection is ordered by LevelIDNum.
			aSql.Where = "CSInstance CONTAINS " + Reference.ToSqlString();
			AlfaDataSet aDS = aCntx.GetDataSet(aSql);
			for (int i = 0; i < aDS.Count; ++i)
			{
				AlfaReference aCtrl = aDS.GetReference(i, "Control");
				ComplianceCInstance aCI = new ComplianceCInstance();
				aCI.Reference = aDS[i].Reference;
				aCI.Control = aCtrl;
				aCI.BelongsTo = aDS.GetReference(i, "BelongsTo");
				aCI.Leaf = aDS.GetBool(i, "Leaf");
				aCI.Shared = aDS.GetBool(i, "Shared");
				aCI.LevelID = aDS.GetString(i, "LevelID");
				aCI.LevelIDNum = aDS.GetString(i, "LevelIDNum");
				ControlInstances.Add(aCI);
			}
		}
	}
}
