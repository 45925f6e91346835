using BellaTra;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 067's AlfaTreeNode: a collapsed node shows no rows below it, even when one of its children
    /// is expanded.
    /// </summary>
    public class AlfaTreeNodeTests
    {
        [Fact]
        public void ACollapsedNodeWithAnExpandedChildHasNoVisibleNodes()
        {
            AssembliesPanelTests.EnsureDisplay();
            using (AlfaTreeView tree = new AlfaTreeView())
            {
                AlfaTreeNode collapsed = tree.Root.CreateNode("a");
                AlfaTreeNode expanded = collapsed.CreateNode("b");
                expanded.IsExpanded = true;
                expanded.CreateNode("c");

                Assert.Equal(0, collapsed.GetVisibleNodeCount());
            }
        }
    }
}
