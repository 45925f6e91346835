using AlfaCore;
using ObdaLix;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The box-in-box layout of a node-arc report maps each user item to a layout object grouped
    /// under its container's, whatever the order of the items in the diagram and at any nesting
    /// depth, and then lays them out.
    /// </summary>
    public class DiagramLayouterTests
    {
        [Fact]
        public void AThreeLevelBoxInBoxLayoutListedFromTheInnermostItemCompletes()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaDiagram dia = new AlfaDiagram();
            AlfaDiagramUserItem a = new AlfaDiagramUserItem { Box = new AlfaDRect(0, 0, 200, 200) };
            AlfaDiagramUserItem b = new AlfaDiagramUserItem { Box = new AlfaDRect(0, 0, 100, 100), NodeInNodeContainingUserItem = a };
            AlfaDiagramUserItem c = new AlfaDiagramUserItem { Box = new AlfaDRect(0, 0, 40, 40), NodeInNodeContainingUserItem = b };
            dia.Objects.Add(c);
            dia.Objects.Add(b);
            dia.Objects.Add(a);

            new DiagramLayouter(ms.Context).MakeBoxInBoxLayout(dia, "", new RectangleD(0, 0, 0, 0), true, null);

            Assert.True(a.Box.Contains(b.Box));
            Assert.Equal(new AlfaDSize(40, 40), c.Box.Size);
        }
    }
}
