/*
 * Shows and saves how a unit's legal ownership is split among owning organisations. On data load,
 * the Scheme grid is cleared and filled with each owner's name and ownership value. On a confirmed
 * exit, each row's value is parsed and written back to its LegalOwnership record. Rows whose value
 * cannot be parsed are left unchanged.
 */
using AlfaCore;
using PrideRen;
using System;
using System.Globalization;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class LEGOWN_AllocationEditorHandler : AlfaExecutable
	{
		public LEGOWN_AllocationEditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{

		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetScheme(IAlfaView aView, IAlfaControl aCtrl)
		{
			try 
			{
				((AlfaControl)aCtrl).ClearData();

				AlfaDataSet ds = CreateDistributionDataSet(aView.BaseReference);

				aCtrl.DataSet = ds;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
			try
			{
				// Changes are written only on a confirmed exit, and only when the Scheme grid and
				// its data set exist.
				if (!bRes)
					return;

				IAlfaControl ctrl = aView.FindControl("Scheme");
				if (ctrl == null)
					return;

				AlfaDataSet ds = ctrl.DataSet;
				if (ds == null)
					return;

				UpdateDistribution(ds);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		public AlfaDataSet CreateDistributionDataSet(AlfaReference anOrgaUnit)
		{
			// Selects owner name and ownership for rows whose OwnedOrganization is the given unit,
			// joining OrgaUnit through OwningOrganization.
			AlfaSql sql = new AlfaSql("LegalOwnership", "OrgaUnit.Name,LegalOwnership.Ownership", "OrgaUnit.Name");
			sql.Join = "INNERJOIN OrgaUnit ON LegalOwnership.OwningOrganization = OrgaUnit.REFSTR";
			sql.Where = "LegalOwnership.OwnedOrganization = " + anOrgaUnit.ToSqlString();

			AlfaDataSet ds = Cntx.GetDataSet(sql);

			// UpdateDistribution reads the value under the short column name "Ownership", so these
			// renames must stay in step with it.
			ds.RenameColumn("OrgaUnit.Name", "Name");
			ds.RenameColumn("LegalOwnership.Ownership", "Ownership");

			return ds;
		}

		public void UpdateDistribution(AlfaDataSet ds)
		{
			if (ds.Count == 0)
				return;

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaValue value = ds.GetValue(i, "Ownership");
				// Each row's reference identifies the LegalOwnership record that is updated below.
				AlfaReference itemRef = ds[i].Reference;

				string ownership = value.ToString();
				double parsed;
				// Values that are not invariant-culture numbers, or are NaN, infinite or beyond
				// decimal range, are skipped; for example "12,5" fails because thousands
				// separators are not allowed, while "1e2" parses as 100.
				if (!double.TryParse(ownership, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed)
					|| double.IsNaN(parsed) || double.IsInfinity(parsed)
					|| Math.Abs(parsed) > (double)decimal.MaxValue)
					continue;

				AlfaObjectUpdateSql upd = new AlfaObjectUpdateSql("LegalOwnership", itemRef);
				// The parsed value is written in plain invariant decimal form.
				upd.Update = "Ownership = " + ((decimal)parsed).ToString(CultureInfo.InvariantCulture);

				Cntx.ModelSource.ExecuteCommandSql(upd);
			}
		}
	}
}
