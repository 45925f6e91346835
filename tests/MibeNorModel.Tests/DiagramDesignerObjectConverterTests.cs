using System.Collections.Generic;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using PrideRen.PresentationEventHandlers;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class DiagramDesignerObjectConverterTests
{
    /// <summary>
    /// A link without ports that comes back from the designer with a bend keeps its start and end
    /// points around the new bend.
    /// </summary>
    [Fact]
    public void EdgeLayoutOfALinkWithoutPortsKeepsItsEnds()
    {
        AlfaDiagramLink link = new AlfaDiagramLink();
        link.Points.Add(new AlfaDPoint(10, 20));
        link.Points.Add(new AlfaDPoint(90, 70));
        DEdge edge = new DEdge { Bends = new List<DPoint> { new DPoint { X = 200, Y = 120 } } };

        new DiagramDesignerObjectConverter(null).UpdateEdgeLayout(link, edge);

        Assert.Equal(3, link.Points.Count);
        Assert.Equal(new AlfaDPoint(10, 20), link.Points[0]);
        Assert.Equal(new AlfaDPoint(50, 30), link.Points[1]);
        Assert.Equal(new AlfaDPoint(90, 70), link.Points[2]);
    }
}
