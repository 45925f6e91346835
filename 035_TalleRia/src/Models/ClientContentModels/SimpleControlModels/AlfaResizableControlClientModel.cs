namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// Makes the element named by ContainerId resizable on the client with the given widget options.
/// </summary>
public class AlfaResizableControlClientModel : AlfaControlClientModelBase
{
    public AlfaResizableControlClientModel()
    {
        Type = "resizable";
    }

    public DxResizableClientModel Options { get; set; }
}
