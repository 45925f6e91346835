/*
 * Declares a tree contract: the explorer creates root nodes and child nodes under a given parent,
 * and each node can expand, collapse or clear its children.
 */
namespace ZendeLin.Expand
{
    public interface IMMDesignerExplorer
    {
        IMMDesignerExplorerNode CreateRootNode(string aName, string aText, object aTag, string anImage);

        IMMDesignerExplorerNode CreateSubNode(IMMDesignerExplorerNode aParentNode, string aName, string aText, object aTag, string anImage);
    }

    public interface IMMDesignerExplorerNode
    {
        void Expand();

        void Collapse();

        void ClearSubNodes();
    }
}
