/*
 * Drives a chain of dependent selection lists for building a license deployment: account
 * customers, then SAP customers, contracts, usage types, product families and versions. Each list
 * is loaded by LicenseServerManager from what is selected in the control before it, and
 * pre-selects the value already stored on the view's base object. The contract items grid is then
 * filled from all current selections. On a confirmed exit the stored values and the grid's data
 * are checked and a deployment is created. OnEnterView must run first, because every helper reads
 * controls through the saved view.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class LCS_DPL_Creator_EditorHandler : AlfaExecutable
	{
		#region private members
		/// <summary>
		/// Created on the first read of LcsManager, using Cntx, and reused for the rest of the
		/// handler's lifetime.
		/// </summary>
		private LicenseServerManager _lcsManager;
		/// <summary>
		/// Set in OnEnterView; the GetSelected helpers, GetContractItems and OnGetItems all read
		/// controls through it.
		/// </summary>
		protected AlfaView view;
		#endregion private members

		#region public members
		public LicenseServerManager LcsManager
		{
			get 
			{
				if (_lcsManager == null)
					_lcsManager = new LicenseServerManager(Cntx);

				return _lcsManager;
			}
		}
		#endregion public members

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			view = aView as AlfaView;

			// Tag links the view back to this handler instance.
			view.Tag = this;
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetOrgs(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				RemoveAllContractItems();

				// The account list has no parent selection, so it is always loaded; a stored
				// LCS_Account, when set, is pre-selected.
				aCtrl.DataSet = LcsManager.GetAccountCustomers();

                AlfaReference account = Cntx.GetRefValue(aView.BaseReference, "LCS_Account");
                if (!account.IsEmpty)
					aCtrl.DataSet.Select(account, true);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetVorgs(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				RemoveAllContractItems();

				// Reads the live selection of the Orga control rather than the stored field, so
				// the list follows the user's current choice; only the first selected row counts.
				AlfaReference orga = GetSelectedOrga();

				// With no organisation chosen the list is cleared by setting its data set to null.
				if (!orga.IsEmpty)
				{
					aCtrl.DataSet = LcsManager.GetSapCustomers(orga);

					AlfaReference vorga = Cntx.GetRefValue(aView.BaseReference, "LCS_Customer");
					if (!vorga.IsEmpty)
						aCtrl.DataSet.Select(vorga, true);
				}
				else
					aCtrl.DataSet = null;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetContracts(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				RemoveAllContractItems();

				AlfaReference vorga = GetSelectedVorga();

				if (!vorga.IsEmpty)
				{
					aCtrl.DataSet = LcsManager.GetSapCustomerContracts(vorga);

					// Contracts allow several values; the whole stored array is pre-selected when
					// it has at least one entry.
					var selContracts = Cntx.GetRefArrayValue(aView.BaseReference, "LCS_Contracts");
					if(selContracts.Count> 0)
						aCtrl.DataSet.Select(selContracts, true);
				}
				else
					aCtrl.DataSet = null;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetUsageTypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				RemoveAllContractItems();

				AlfaRefArray contracts = GetSelectedContracts();

				// Usage types depend on every selected contract, and an empty contract selection
				// clears the list.
				if (contracts.Count > 0)
				{
					aCtrl.DataSet = LcsManager.GetUsageTypes(contracts);

                    string usageType = Cntx.GetStrValue(aView.BaseReference, "UsageType");
					if (!string.IsNullOrWhiteSpace(usageType))
						aCtrl.DataSet.Select(usageType, true);
				}
				else
					aCtrl.DataSet = null;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetProductFamilies(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				RemoveAllContractItems();

				AlfaRefArray contracts = GetSelectedContracts();
                string usageType = GetSelectedUsageType();

                // Both a contract and a non-blank usage type are needed; for example, with
                // contracts selected but a usage type of "  ", the list is still cleared.
                if (contracts.Count > 0 && string.IsNullOrWhiteSpace(usageType) == false)
				{
					aCtrl.DataSet = LcsManager.GetProductFamilies(contracts, usageType);

                    AlfaReference productFamily = Cntx.GetRefValue(aView.BaseReference, "LCS_ProductFamily");
					if (!productFamily.IsEmpty)
						aCtrl.DataSet.Select(productFamily, true);
				}
				else
					aCtrl.DataSet = null;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetVersions(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				RemoveAllContractItems();

				AlfaReference prodfamily = GetSelectedProductFamily();

				if (!prodfamily.IsEmpty)
				{
					aCtrl.DataSet = LcsManager.GetProductVersions(prodfamily);

					string version = Cntx.GetStrValue(aView.BaseReference, "LCS_Version");
					if (!string.IsNullOrWhiteSpace(version))
						aCtrl.DataSet.Select(version, true);
				}
				else
					aCtrl.DataSet = null;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetItems(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Empty selections are not checked here; they are passed on as they stand.
				AlfaDataSet ds = LcsManager.GetContractItems(view.BaseReference, GetSelectedProductFamily(), GetSelectedContracts(), 
                    GetSelectedUsageType(), GetSelectedVersion());

                anObject.DataSet = ds;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Returns the first selected row of the Orga control, or AlfaReference.Empty when the
		/// control, its data set or a selection is missing.
		/// </summary>
		public AlfaReference GetSelectedOrga()
		{
			AlfaControl ctrl = view.FindControl("Orga") as AlfaControl;
			if (ctrl != null && ctrl.DataSet != null)
			{
				var selection = ctrl.DataSet.Selection;
				if (selection.Count > 0)
					return selection[0];
			}

			return AlfaReference.Empty;
		}

		/// <summary>
		/// Same first-row rule as GetSelectedOrga, applied to the VOrga control.
		/// </summary>
		public AlfaReference GetSelectedVorga()
		{
			AlfaControl ctrl = view.FindControl("VOrga") as AlfaControl;
			if (ctrl != null && ctrl.DataSet != null)
			{
				var selection = ctrl.DataSet.Selection;
				if (selection.Count > 0)
					return selection[0];
			}

			return AlfaReference.Empty;
		}

		/// <summary>
		/// Returns the whole selection, or a new empty array, so callers can test Count without a
		/// null check.
		/// </summary>
		public AlfaRefArray GetSelectedContracts()
		{
			AlfaControl ctrl = view.FindControl("Contracts") as AlfaControl;
			if (ctrl != null && ctrl.DataSet != null)
				return ctrl.DataSet.Selection;

			return new AlfaRefArray();
		}

		/// <summary>
		/// Usage type is read from the control's Data value, not from a data-set selection; a
		/// missing control gives an empty string.
		/// </summary>
		public string GetSelectedUsageType()
		{
			AlfaControl ctrl = view.FindControl("UsageType") as AlfaControl;
			if (ctrl != null)
				return ctrl.Data;

			return "";
		}

		/// <summary>
		/// Same first-row rule as GetSelectedOrga, applied to the ProductFamily control.
		/// </summary>
		public AlfaReference GetSelectedProductFamily()
		{
			AlfaControl ctrl = view.FindControl("ProductFamily") as AlfaControl;
			if (ctrl != null && ctrl.DataSet != null)
			{
				var selection = ctrl.DataSet.Selection;
				if (selection.Count > 0)
					return selection[0];
			}

			return AlfaReference.Empty;
		}

		/// <summary>
		/// Like GetSelectedUsageType, this reads the control's Data value.
		/// </summary>
		public string GetSelectedVersion()
		{
			AlfaControl ctrl = view.FindControl("Version") as AlfaControl;
			if (ctrl != null)
				return ctrl.Data;

			return "";
		}

		public AlfaDataSet GetContractItems()
		{
			// Returns the data set behind the ContractItems grid's presentation object, which
			// OnGetItems fills, or null when the control is absent.
			AlfaControl ctrl = view.FindControl("ContractItems") as AlfaControl;

            if (ctrl != null)
			{
				var po = ctrl.PresentationObject as AlfaPresentationDataSet;

				return po.DataSet;
			}

			return null;
		}

		private void RemoveAllContractItems()
		{
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// Nothing is saved when the view is left without confirmation.
			if (!bRes)
				return;

			try
			{
				AlfaReference baseRef = aView.BaseReference;

				// Customer, family, usage type and version come from the base object's stored
				// fields, not from the controls; only the item list comes from the grid.
				AlfaReference vorga = Cntx.GetRefValue(baseRef, "LCS_Customer");
                AlfaReference productFamily = Cntx.GetRefValue(baseRef, "LCS_ProductFamily");
                string usageType = Cntx.GetStrValue(baseRef, "UsageType");
                string version = Cntx.GetStrValue(baseRef, "LCS_Version");

                AlfaDataSet ds = GetContractItems();
                
                // CheckDeployment runs first; if it throws, CreateDeployment is skipped and the
                // exception goes to the view's error state.
                LcsManager.CheckDeployment(baseRef, productFamily, version, usageType, ds);
                LcsManager.CreateDeployment(baseRef, vorga, productFamily, version, usageType, ds);
            }
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
