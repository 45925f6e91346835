using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class DiagramShapeAndSchemeTests
{
    /// <summary>
    /// A cloned shape keeps the text settings of its source.
    /// </summary>
    [Fact]
    public void CloneKeepsTextAttributes()
    {
        AlfaDiagramObjectShape shape = new AlfaDiagramObjectShape();
        shape.TextAttr.HorAlign = HorAlignment.Right;

        AlfaDiagramObjectShape copy = (AlfaDiagramObjectShape)shape.Clone();

        Assert.Equal(HorAlignment.Right, copy.TextAttr.HorAlign);
    }

    /// <summary>
    /// The lane text of a cloned pool and the header text of a cloned table are the clone's own:
    /// editing them leaves the source shape as it was.
    /// </summary>
    [Fact]
    public void EditingClonedLaneAndHeaderTextLeavesSourceAlone()
    {
        AlfaDiagramPoolShape pool = new AlfaDiagramPoolShape();
        AlfaDiagramTableAggregateShape table = new AlfaDiagramTableAggregateShape();

        ((AlfaDiagramPoolShape)pool.Clone()).LaneTextAttr.HorAlign = HorAlignment.Right;
        ((AlfaDiagramTableAggregateShape)table.Clone()).HeaderAttr.HorAlign = HorAlignment.Right;

        Assert.Equal(HorAlignment.Center, pool.LaneTextAttr.HorAlign);
        Assert.NotEqual(HorAlignment.Right, table.HeaderAttr.HorAlign);
    }

    /// <summary>
    /// User links and user items made with a group and an item name are semantic, as the ones
    /// made by the default constructor are.
    /// </summary>
    [Fact]
    public void UserLinkAndItemWithNamesAreSemantic()
    {
        Assert.True(new AlfaDiagramUserLink("Process", "Flow").IsSemantic);
        Assert.True(new AlfaDiagramUserItem("Process", "Step").IsSemantic);
    }

    /// <summary>
    /// Merging a scheme updates this scheme's item of the same name, outside backward
    /// compatibility mode too.
    /// </summary>
    [Fact]
    public void MergeContentUpdatesExistingItem()
    {
        AlfaViewScheme scheme = new AlfaViewScheme();
        AlfaObjectViewCstm existing = new AlfaObjectViewCstm("Pump");
        scheme.Items.Add(existing);
        AlfaViewScheme source = new AlfaViewScheme();
        source.Items.Add(new AlfaObjectViewCstm("Pump") { DefaultCockpit = "Web" });

        scheme.MergeContent(source);

        Assert.Equal("Web", existing.DefaultCockpit);
    }
}
