/*
 * Presentation object with an explorer tree and a right-hand view host, plus width and resize
 * options.
 */
namespace MibeNor.Model.Response
{
    public class PresentationExplorerModel : PresentationObjectModel
    {        
        public ViewHostingModel RightViewHost { get; set; }

        public ExplorerTreeModel Tree { get; set; }

        public int? ExplorerWidth { get; set; }

        public string ExplorerTreeViewContainerId { get; set; } 

        public bool? ReserveSpaceForRightView { get; set; }

        public string ResizableHandleLocation { get; set; }

        /// <summary>
        /// Example: "pe1" gives "pe1_rvh", and the container ID helper gives "pe1_etvc"; both are
        /// static, so they need no instance.
        /// </summary>
        public static string GetRightViewHostingId(string presExpId) => presExpId + "_rvh";

        public static string GetExplorerTreeViewContainerId(string presExpId) => presExpId + "_etvc";
    }
}
