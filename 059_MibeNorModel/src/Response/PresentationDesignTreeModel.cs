/*
 * Presentation object pairing an explorer tree with a property grid.
 */
using MibeNor.Model.Response.AlfaControlModels.PropertyGrid;

namespace MibeNor.Model.Response
{
    public class PresentationDesignTreeModel : PresentationObjectModel
    {
        public ExplorerTreeModel Tree { get; set; }
        public PropertyGridModel Grid { get; set; }

        public int? ExplorerWidth { get; set; }

        public string ExplorerTreeViewContainerId { get; set; }

        /// <summary>
        /// Example: "pe1" gives "pe1_etvc", the same suffix PresentationExplorerModel uses.
        /// </summary>
        public static string GetExplorerTreeViewContainerId(string presExpId) => presExpId + "_etvc";
    }
}
