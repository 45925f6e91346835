using System.Drawing.Printing;
using AlfaDesign;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 045: the diagram print (AlfaDiagramPrint) lays the pages out on the printer's paper; with no
    /// printer installed (as here) it lays them out on A4 portrait, in millimetres.
    /// </summary>
    public class DiagramPrintTests
    {
        [Fact]
        public void WithoutAPrinterThePagesAreA4Portrait()
        {
            AlfaDiagram diagram = new AlfaDiagram { Attributes = new AlfaDiagramAttributes() };
            AlfaDiagramPrint print = new AlfaDiagramPrint(diagram, new PrintDocument());

            AlfaDSize paper = print.GetPaperLayoutSize();

            Assert.Equal(210, paper.Width, 1);
            Assert.Equal(297, paper.Height, 1);
        }
    }
}
