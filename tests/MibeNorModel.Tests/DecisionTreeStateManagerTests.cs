using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class DecisionTreeStateManagerTests
{
    private static DecisionTreeNodeDef Node(string aName)
    {
        DecisionTreeNodeDef node = new DecisionTreeNodeDef();
        node.Name = aName;
        return node;
    }

    private static void Branch(DecisionTreeNodeDef aFrom, string aName, string aNextNodeName)
    {
        DecisionTreeBranchDef branch = new DecisionTreeBranchDef();
        branch.Name = aName;
        branch.NextNodeName = aNextNodeName;
        aFrom.Branches.Add(branch);
    }

    /// <summary>
    /// After stepping back one level, pressing forward without re-picking a branch moves to the
    /// button of the branch chosen before; it moved to the first child button while the node
    /// became the chosen branch's next node, so button and node were out of step.
    /// </summary>
    [Fact]
    public void NextAfterBackKeepsButtonAndNodeInStep()
    {
        DecisionTreeDef tree = new DecisionTreeDef();
        DecisionTreeNodeDef root = Node("Root");
        tree.Nodes.Add(root);
        tree.Nodes.Add(Node("First"));
        tree.Nodes.Add(Node("Second"));
        Branch(root, "ToFirst", "First");
        Branch(root, "ToSecond", "Second");
        tree.LinkNodes();
        DecisionTreeStateManager manager = new DecisionTreeStateManager(tree);
        manager.Init();
        manager.SelectBranch(root.Branches[1]);
        Assert.Equal(DecisionTreeNextState.Next, manager.Next());
        manager.Back();

        Assert.Equal(DecisionTreeNextState.Next, manager.Next());

        Assert.Equal("Second", manager.CurrentNode.Name);
        Assert.Equal("Second", manager.GetNodeName(manager.CurrentButton));
    }
}
