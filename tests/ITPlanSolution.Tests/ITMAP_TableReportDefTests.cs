using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The table report view checks its definition before it builds the report: each of the
    /// X, Y and Z objects must take a place of its own.
    /// </summary>
    public class ITMAP_TableReportDefTests
    {
        [Fact]
        public void TwoObjectsOnTheSameRowFailTheCheck()
        {
            ITMAP_TableReportDef def = new ITMAP_TableReportDef
            {
                VertQuery = "Processes",
                HorzQuery = "Organizations",
                XObject = "ROW:1",
                YObject = "ROW:1",
                ZObject = "COL:1"
            };

            Assert.Throws<AlfaSolutionException>(() => def.Check());
        }
    }
}
