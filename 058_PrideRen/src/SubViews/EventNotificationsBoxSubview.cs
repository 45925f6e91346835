/*
 * Subview hosting the event notifications box. After a submit it refreshes the notifications
 * control when the executed action asks for a GUI rescan; otherwise it answers with an empty
 * response. Hiding does nothing.
 */
using System.Linq;
using QuanoLix;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.SubViews;

internal class EventNotificationsBoxSubview : SubView
{
    public override bool SplitOffViewFilters { get; protected set; } = false;

    public override bool StackedViewLayout { get; protected set; } = false;

    public EventNotificationsBoxSubview(AlfaView aView) : base(aView)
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
        // The object is rescanned first, and then the first notifications-box control is turned
        // into an update response part.
        View.RescanObject();
        // First throws if the view holds no notifications box control.
        AlfaControl noticesControl = View.TraverseControls().First(ctrl => ctrl.Type == AlfaUiTokens.I_EVENTNOTIFICATIONSBOX);
        ResponseModelPart responseModelPart = viewModelFactory.UpdateControls(noticesControl);
        e.ResponseParts.Add(responseModelPart);
    }

    public override void OnHide(PresentationEvent e)
    {
        
    }

    
}
