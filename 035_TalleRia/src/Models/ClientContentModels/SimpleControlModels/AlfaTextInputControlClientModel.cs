namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// A one-line text input; Options are passed to the client text box.
/// </summary>
public class AlfaTextInputControlClientModel : AlfaControlClientModelBase
{
    public DxTextBoxClientModel Options { get; set; }
}
