/*
 * Contract for navigating to a tree node by its text, by its tag or by a path of strings; each
 * method returns a bool.
 */
using QuanoLix;

namespace AlfaDesign
{
	public interface INavigateTreeNode
	{
		bool NavigateTreeNodeByText(string aNodeText);
		bool NavigateTreeNodeByTag(object aNodeTag);
        bool NavigateTreeNode(AlfaStrArray nodePath);
    }
}
