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
        // The default body (=> MS.ViewManager) cannot run on the .NET Framework runtime (net48):
        // the one implementer, PresentationModelDesigner, gives its own view manager.
        AlfaViewManager VM { get; }
    }
}
