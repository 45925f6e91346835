/*
 * Tree list selection settings. Mode takes one of the SelectionMode strings, and every member is
 * left null unless assigned.
 */
namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    public class DxTreeListSelectionClientModel
    {
        public bool? AllowSelectAll { get; set; }

        public string Mode { get; set; }

        public bool? Recursive { get; set; }

        public static class SelectionMode 
        { 
            public const string None = "none"; 
            public const string Multiple = "multiple";
            public const string Single = "single";
        }
    }
}
