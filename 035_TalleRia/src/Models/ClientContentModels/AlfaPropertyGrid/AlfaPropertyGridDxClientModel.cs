/*
 * A property grid presentation object for the client that holds category names, the data grid
 * showing the rows, and the key of the row being edited, and always reports "property-grid"
 * through its overridden presentation type.
 */
using TalleRia.Models.ClientContentModels.DxDataGrid;
using TalleRia.Models.PresentationObjectsClientModels;

namespace TalleRia.Models.ClientContentModels.AlfaPropertyGrid
{
    public class AlfaPropertyGridDxClientModel : PresentationObjectClientModelBase
    {
        public IList<string>? Categories { get; set; }
        public DxDataGridClientModel? DataGrid { get; set; }
        public string? EditingRowKey { get; set; }
        public override string ClientPresentationType => "property-grid";
    }
}
