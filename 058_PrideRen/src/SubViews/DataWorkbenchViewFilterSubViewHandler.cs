using QuanoLix;
using AlfaCore;
using PrideRen.DataWorkbench;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections;

namespace PrideRen.SubViews;

[AlfaClass("ViewHandler")]
public class DataWorkbenchViewFilterSubViewHandler : AlfaExecutable
{
    [AlfaMethod("ViewHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
    }

    [AlfaMethod("ViewHandler", "OnButtonClick")]
    public void OnSubmit(IAlfaView aView, IAlfaControl aControl)
    {
        // Extract PO used in the current parent view's existing client-side dwb state
        if(aView.Globals[DataWorkbenchViewFilterSubView.DataWorkbenchFilterSubViewPresentationObject] is AlfaPresentationObject po)
        {
            if (((AlfaPresentationDef)po.View.ViewDef).OwnerTag is AlfaDataWorkbench dwb)
            {
                // Date parsing is off so date-like strings in the filter stay as text and are not
                // turned into DateTime.
                var settings = new JsonSerializerSettings
                {
                    DateParseHandling = DateParseHandling.None
                };
                // The null-forgiving operator assumes the filter builder always sends a JSON list.
                IList? currentFilter = JsonConvert.DeserializeObject<IList>(aView.FindControl("fb").Data, settings);
                dwb.UpdateFilterInClientSideState(currentFilter!, po);

                // This will force a reset to current filter in the PO when new PresentationEvent is triggered.
                po.RescanObject();
            }
        }
    }
}
