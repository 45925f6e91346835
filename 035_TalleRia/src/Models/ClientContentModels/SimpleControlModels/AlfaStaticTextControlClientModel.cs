namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// A static text; Options are passed to the client label.
/// </summary>
public class AlfaStaticTextControlClientModel : AlfaControlClientModelBase
{
    public DxLabelClientModel Options { get; set; }
}
