/*
 * A settings popup for a data workbench business chart. After the popup is submitted, it asks the
 * view model factory to rebuild the master presentation object's control and adds that to the
 * response. It also names the master's view as the content area to refresh.
 */
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.SubViews.PresObjButtonOpSubviews;

internal class DataWorkbenchBusinessChartSettingsSubView : SubView
{
	public override bool SplitOffViewFilters { get; protected set; }
	public override bool StackedViewLayout { get; protected set; }

	private readonly AlfaPresentationObject? _masterPresentationObject;
	private readonly IViewModelFactory _viewModelFactory;

	public DataWorkbenchBusinessChartSettingsSubView(AlfaView aView, AlfaPresentationObject masterPresentationObject, IViewModelFactory viewModelFactory)
		: base(aView)
	{
		SplitOffViewFilters = false;
		_masterPresentationObject = masterPresentationObject;
		_viewModelFactory = viewModelFactory;

	}

	/// <summary>
	/// Does nothing when there is no master object. Otherwise the refreshed chart control becomes
	/// part of this submit's response.
	/// </summary>
	public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
	{
		if (_masterPresentationObject != null)
		{
			ResponseModelPart partChart = _viewModelFactory.UpdateControls(_masterPresentationObject.Control);
			e.ResponseParts.Add(partChart);
		}
	}

	public override AlfaView? ContentArealItemToUpdateOnSubmit()
	{
		// Yields null when there is no master presentation object.
		return _masterPresentationObject?.View;
	}
}
