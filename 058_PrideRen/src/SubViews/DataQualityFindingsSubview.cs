/*
 * Subview hosting the data quality findings control. After a submit it refreshes that control when
 * the executed action asks for a GUI rescan; otherwise it answers with an empty response. Hiding
 * does nothing.
 */
using System.Linq;
using QuanoLix;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.SubViews;

internal class DataQualityFindingsSubview : SubView
{
    public override bool SplitOffViewFilters { get; protected set; } = false;

    public override bool StackedViewLayout { get; protected set; } = false;

    public DataQualityFindingsSubview(AlfaView aView) : base(aView)
    {

    }

    public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
    {
        if (e.ActionInfo?.RescanGUIAfterExecution ?? false)
        {
            var viewModelFactory = pm.BriritorServicesProvider.GetRequiredService<IViewModelFactory>();
            RefreshView(e, viewModelFactory);
        }
        else
            e.ResponseParts.Add(EmptyResponseModel.Default);
    }

    internal void RefreshView(PresentationEvent e, IViewModelFactory viewModelFactory)
    {
        // The view object is rescanned before the control update is built, so the response part is
        // made from the rescanned state.
        View.RescanObject();
        // First throws if the view holds no control of the findings type.
        AlfaControl findingsControl = View.TraverseControls().First(ctrl => ctrl.Type == AlfaUiTokens.I_DATAQUALITYFINDINGSCONTROL);
        ResponseModelPart responseModelPart = viewModelFactory.UpdateControls(findingsControl);
        e.ResponseParts.Add(responseModelPart);
    }

    public override void OnHide(PresentationEvent e)
    {
        
    }

    
}
