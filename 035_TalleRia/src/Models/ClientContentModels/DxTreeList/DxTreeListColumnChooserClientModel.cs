/*
 * Holds tree list column chooser settings: a nullable enabled flag and a mode string whose two
 * known values are the constants below.
 */
namespace TalleRia.Models.ClientContentModels.DxTreeList;

public class DxTreeListColumnChooserClientModel
{
    public bool? Enabled { get; set; }
    
    public string Mode { get; set; }
    
    public const string Mode_Select = "select";
    public const string Mode_DragAndDrop = "dragAndDrop";
}
