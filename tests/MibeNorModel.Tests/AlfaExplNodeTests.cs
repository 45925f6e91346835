using AlfaCore;
using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: children created from reference images get ids of their own, so each is found by its id.
/// </summary>
public class AlfaExplNodeTests
{
    [Fact]
    public void ChildrenFromRefImagesAreFoundByTheirIds()
    {
        var root = new AlfaExplNode("Root");
        var images = new AlfaRefImageArray();
        images.Add(new AlfaRefImage(10, 1, 0, "First"));
        images.Add(new AlfaRefImage(10, 2, 0, "Second"));

        root.CreateNodes(images);

        Assert.NotEqual(root.Nodes[0].Id, root.Nodes[1].Id);
        Assert.Same(root.Nodes[1], root.FindNodeById(root.Nodes[1].Id));
    }
}
