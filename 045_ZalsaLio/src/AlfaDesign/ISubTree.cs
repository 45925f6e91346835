/*
 * Contract for a designer subtree: it reports its SubTreeType, rescans, sets the property grid
 * object and fills the context menu for a node, and saves meta model changes.
 */
namespace AlfaDesign
{
    using System.Windows.Forms;
    using BellaTra;

    public interface ISubTree
    {
        SubTreeType SubTreeType { get; }
        void RescanTree(object aSelObj);
        void SetPropertyGridObject(TreeNode aNode);
        bool FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode);
        void SaveMetaModelChange();
    }
}
