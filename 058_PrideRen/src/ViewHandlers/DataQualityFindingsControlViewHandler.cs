/*
 * Fills a data-quality findings control. On each control-data request it fetches findings for the
 * parameters attached to the view definition and replaces the control's dataset. Rows that were
 * selected before the refresh stay selected. The public event entry points forward to protected
 * virtual Impl methods, which subclasses can override.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataQualityRules;
using MibeNor.Model.Response;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen.ViewHandlers;

public class DataQualityFindingsControlViewHandler : AlfaExecutable
{
	#region Event Listeners

	[AlfaMethod("ViewHandler", "OnGetControlData")]
	public void GetDataQualityFindingsItems(IAlfaView aView, IAlfaControl aCtrl)
	{
		GetDataQualityFindingsItemsImpl(aCtrl);
	}

	#endregion

	#region Object-Level Methods (alphabetically)

	protected virtual void GetDataQualityFindingsItemsImpl(IAlfaControl aCtrl)
	{
		SetDataQualityFindingsItemsDataset(aCtrl);
	}

	#endregion

	#region Feature Methods (categorically)


	protected void SetDataQualityFindingsItemsDataset(IAlfaControl aCtrl, bool bFetchAll = false)
	{
		// The `as` cast yields null when the view definition's TagObject is not a
		// DataQualityFindingsParameters, and that null is passed on to FetchFindings unchanged.
		DataQualityFindingsParameters lookupParameters = ((AlfaControl)aCtrl).View.ViewDef.TagObject as DataQualityFindingsParameters;

		// The selection is captured by row Reference before the dataset is replaced, because the
		// new dataset arrives with fresh row objects.
		var selectedRowRefs = aCtrl.DataSet != null
			? aCtrl.DataSet.Rows
				.Enumerate()
				.Where(row => row.IsSelected)
				.Select(row => row.Reference)
				.ToHashSet()
			: new HashSet<AlfaReference>();

		var newDataSet = this.Cntx.ModelSource.DataQualityManager.FetchFindings(lookupParameters);

		if (selectedRowRefs.Any())
		{
			// Rows are matched by Reference, so a previously selected finding that is absent from
			// the new result simply drops out of the selection.
			foreach (var row in newDataSet.Rows.Enumerate().Where(rw => selectedRowRefs.Contains(rw.Reference)))
			{
				row.IsSelected = true;
			}
		}


		aCtrl.DataSet = newDataSet;
	}

	#endregion

	[AlfaMethod("ViewHandler", "OnExecuteAction")]
	public void OnExecuteAction(AlfaControl anObject, AlfaActionInfo anInfo)
	{
		OnExecuteActionImpl(anObject, anInfo);
	}

	protected virtual void OnExecuteActionImpl(AlfaControl anObject, AlfaActionInfo anInfo)
	{
	}
}
