/*
 * Presentation handler for the cost-centre allocation objects that link a cost centre to objects.
 * OnGetData loads the allocation data set and sets the enabled state of the EditAllocation and
 * AddProject buttons. It also caches the equal-allocation flag and the "CCA" allocation references
 * in fields. OnAddInstance and OnDetachInstance create or delete allocation objects. When equal
 * allocation is on, they update the cached references and pass them to
 * UpdateEqualAllocationObjects to recompute the shares. For this, they rely on OnGetData having
 * run on the same instance first. OnExecuteAction handles ReallocateCosts by recomputing
 * allocation values over the base object's fiscal years and then allocating the costs.
 */
using System;
using System.Data;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	////////////////////////////////////////////////////
	// COSTC_ObjectsDataSet
	////////////////////////////////////////////////////
	[AlfaClass("PresentationObjectHandler")]
	public class COSTC_ObjectsDataSet : AlfaExecutable
	{
		/// <summary>
		/// Allocation references taken from the "CCA" column by OnGetData. Add and detach edit this
		/// list in place, and it is the full set passed to UpdateEqualAllocationObjects.
		/// </summary>
		AlfaRefArray ccaRefs = new AlfaRefArray();
		/// <summary>
		/// Cached EqualAllocation value of the base object. It is read in OnGetData and decides
		/// whether add and detach rebalance the allocations.
		/// </summary>
		bool bEqualAllocation;

		public COSTC_ObjectsDataSet()
		{
		}

		////////////////////////////////////////////////////////////////////////////////////////
		// OnGetData
		//
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			bEqualAllocation = Cntx.GetBoolValue(anObject.BaseReference,
				"EqualAllocation");
			AlfaButton editButton = anObject.FindButtonByName("EditAllocation");
			if (editButton != null)
			{
				// Manual editing of allocations is disabled while equal allocation is on.
				editButton.Enabled = !bEqualAllocation;
			}
			AlfaButton addButton = anObject.FindButtonByName("AddProject");
			if (addButton != null)
			{
				ProjectManager ctrManager = new ProjectManager(Cntx);
				ctrManager.Init();
				ProjectStereotypeArray availableStereotypes = ctrManager.GetSearchableStereotypes();

				// Projects can be added only if at least one project stereotype is searchable.
				addButton.Enabled = (availableStereotypes.Count > 0);
			}
			try
			{
				CostCentreManager xManager = new CostCentreManager(Cntx);
				AlfaDataSet ds = xManager.CreateCCAllocationPresentationDataSet(anObject.BaseReference) as AlfaDataSet;


				anObject.DataSet = ds;

				if (bEqualAllocation && ds != null)
				{
					// Under equal allocation, the data set carried in the presentation data set's
					// Tag is synchronized; this assumes Tag holds an AlfaDataSet.
					AlfaDataSet tmpDs = (AlfaDataSet)ds.Tag;
					xManager.SynchronizeEqualAllocationObjects(tmpDs);
				}

				if (ds != null)
				{
					// The references are refreshed only when a data set exists; otherwise the
					// previous contents of ccaRefs remain.
					ccaRefs = anObject.DataSet.GetColumnRefArray("CCA");
				}
			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}


		////////////////////////////////////////////////////////////////////////////////////////
		// OnAddInstance
		//
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// An object whose reference is already a row in the data set is not attached a
				// second time.
				if (anObject.DataSet != null && anObject.DataSet.Rows.IndexOf(anInfo.Reference) != -1)
					return;
				CostCentreManager xManager = new CostCentreManager(Cntx);
				AlfaReference ccaRef = xManager.CreateCCAllocationObject(anObject.BaseReference, anInfo.Reference);
				// The new allocation joins the cached list so that the equal shares are recomputed
				// across all allocations, including the new one.
				if (bEqualAllocation)
				{
					ccaRefs.Add(ccaRef);
					xManager.UpdateEqualAllocationObjects(ccaRefs);
				}
			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}

		////////////////////////////////////////////////////////////////////////////////////////
		// OnDetachInstance
		//
		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anObject.DataSet == null)
				{
					return;
				}
				// The detached object is found by its row. The row's "CCA" column gives the
				// allocation object that is deleted, not the object itself.
				int nRow = anObject.DataSet.Rows.IndexOf(anInfo.Reference);

				if (nRow != -1)
				{
					AlfaReference costAllocationRef = anObject.DataSet.GetReference(nRow, "CCA");
					CostCentreManager xManager = new CostCentreManager(Cntx);
					xManager.DeleteCCAllocationObject(costAllocationRef);
					if (bEqualAllocation)
					{
						// The deleted allocation is dropped from the cached list before the shares
						// are recomputed across the remaining ones.
						ccaRefs.Remove(costAllocationRef);
						xManager.UpdateEqualAllocationObjects(ccaRefs);
					}
				}
			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}

		////////////////////////////////////////////////////////////////////////////////////////
		// OnExecuteAction
		//
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "ReallocateCosts")
				{

					MonetaryManagerDef monetaryDef = MonetaryManagerDef.GetDefinition(Cntx);
					MonetaryCode monetaryCode = monetaryDef.CostCentreCosts.GetEditableMonetaryCodes();

					CostCentreCostManager xManager = new CostCentreCostManager(Cntx);

					// The manager's StartYear and EndYear are set from the fiscal years of the
					// base object's StartDate and EndDate. An unset date (DateTime.MinValue)
					// leaves that bound at the manager's own value.
					DateTime projectDte = Cntx.GetDateTimeValue(anObject.BaseReference, "StartDate");
					if (projectDte != DateTime.MinValue)
					{
						xManager.StartYear = monetaryDef.GetFiscalYear(projectDte);
					}
					projectDte = Cntx.GetDateTimeValue(anObject.BaseReference, "EndDate");
					if (projectDte != DateTime.MinValue)
					{
						xManager.EndYear = monetaryDef.GetFiscalYear(projectDte);
					}

					// The allocation values are updated first, and the data set returned by that
					// step is the input from which AllocateCosts distributes the costs, using the
					// same editable monetary codes.
					AlfaDataSet dataSet = xManager.UpdateCCAValues(anObject.BaseReference, null,
						monetaryCode);

					xManager.AllocateCosts(anObject.BaseReference, dataSet, monetaryCode);
				}
			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}
	}
}
