namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// A button; Options are passed to the client widget.
/// </summary>
public class AlfaButtonControlClientModel : AlfaControlClientModelBase
{
    public DxButtonClientModel Options { get; set; }
}
