namespace TalleRia.Models.ClientContentModels.DxDataGrid
{
    /// <summary>
    /// The items an inline cell editor offers (a chooser's entries, with the chosen ones selected).
    /// </summary>
    public class AlfaEditableDataSetCellDataClientModel : ControlDataBaseClientModel
    {
        public DxListItemClientModel[] Content { get; set; }
    }
}
