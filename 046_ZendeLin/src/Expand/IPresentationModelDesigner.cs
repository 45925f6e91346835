using AlfaCore;
using PrideRen.Expand;

namespace ZendeLin.Expand {
    /// <summary>
    /// Adds the content area root and view manager access to the expand designer contracts.
    /// </summary>
    public interface IPresentationModelDesigner : IExpandDesignerTree, IExpandDesigner {
        IExpandDesignerTreeNode ContentAreaRootNode { get; set; }
        /// <summary>
        /// Defaults to the model source's view manager.
        /// </summary>
        AlfaViewManager VM => MS.ViewManager;
    }
}
