namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// A search box whose items are loaded from the server as the user types; ControlOptions are
/// passed to the client select box, DataSourceOptions say where the items are loaded from.
/// </summary>
public class AlfaEditSearchControlClientModel : AlfaControlClientModelBase
{
    public DxSelectBoxClientModel ControlOptions { get; set; }

    public DxDataSourceClientModel DataSourceOptions { get; set; }
}
