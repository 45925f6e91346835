namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// A colour box; Options are passed to the client widget.
/// </summary>
public class AlfaColorPickerControlClientModel : AlfaControlClientModelBase
{
    public DxColorBoxClientModel Options { get; set; }
}
