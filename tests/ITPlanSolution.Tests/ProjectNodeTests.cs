using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The depth of a project tree counts the levels of its longest branch (ProjectNode.GetMaxDepth):
    /// siblings each start from their parent's level.
    /// </summary>
    public class ProjectNodeTests
    {
        [Fact]
        public void ARootWithTwoLeafChildrenIsTwoLevelsDeep()
        {
            ProjectNode root = new ProjectNode();
            root.AddChild(new ProjectNode());
            root.AddChild(new ProjectNode());

            Assert.Equal(2, root.GetMaxDepth());
        }
    }
}
