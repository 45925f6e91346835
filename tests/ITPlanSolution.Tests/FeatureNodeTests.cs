using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The depth of a feature tree counts the levels of its longest branch (FeatureNode.GetMaxDepth):
    /// siblings each start from their parent's level.
    /// </summary>
    public class FeatureNodeTests
    {
        [Fact]
        public void ARootWithTwoLeafChildrenIsTwoLevelsDeep()
        {
            FeatureNode root = new FeatureNode();
            root.AddChild(new FeatureNode());
            root.AddChild(new FeatureNode());

            Assert.Equal(2, root.GetMaxDepth());
        }
    }
}
