/*
 * Rebuilds another presentation object's data workbench controls after this sub view is submitted,
 * and disposes the view when the sub view is hidden. The rebuilt controls are added to the submit
 * event's response parts.
 */
using System.Collections.Generic;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.SubViews;

internal class MultillevelDataWorkbenchCustomizeColumnsSubView : SubView
{
	private readonly AlfaPresentationObject _dataWorkbenchPresentationObject;
	private readonly string _buttonNameToRefreshDataWorkbench;

	public MultillevelDataWorkbenchCustomizeColumnsSubView(AlfaView aView, AlfaPresentationObject dataWorkbenchPresentationObject, string buttonNameToRefreshDataWorkbench) : base(aView)
	{
		_dataWorkbenchPresentationObject = dataWorkbenchPresentationObject;
		_buttonNameToRefreshDataWorkbench = buttonNameToRefreshDataWorkbench;
	}

	public override bool SplitOffViewFilters { get; protected set; }
	public override bool StackedViewLayout { get; protected set; }

	public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
	{
		var button = view.FindControlById(e.ButtonId);
		// A button id that matches no control counts the same as pressing the named refresh
		// button.
		if (button == null
			|| button.Name == _buttonNameToRefreshDataWorkbench)
		{
			// Without a workbench object, nothing is rebuilt or added.
			if (_dataWorkbenchPresentationObject != null)
			{
				ResponseModelPart responseModelPart = pm.BriritorServicesProvider
					.GetRequiredService<IViewModelFactory>()
					.UpdateControls(_dataWorkbenchPresentationObject.Control);
				((List<ResponseModelPart>)e.ResponseParts).Add(responseModelPart);
			}
		}
	}

	public override void OnHide(PresentationEvent e)
	{
		// The null check skips disposal when no view is set.
		view?.Dispose();
	}
}
