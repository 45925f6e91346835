namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// A check box; Options are passed to the client widget.
/// </summary>
public class AlfaCheckBoxControlClientModel : AlfaControlClientModelBase
{
    public DxCheckBoxClientModel Options { get; set; }
}
