namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// A check box shown as an on/off switch; Options are passed to the client widget.
/// </summary>
public class AlfaSwitchControlClientModel : AlfaControlClientModelBase
{
    public AlfaSwitchControlClientModel()
    {
        Type = "switch";
    }

    public DxSwitchClientModel Options { get; set; }
}
