using PrideRen;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The data workbench Gantt asked for its data while the report is not to be executed yet
    /// draws nothing and returns, before it has a report definition.
    /// </summary>
    public class DataWorkbenchCustomGanttReportTests
    {
        private class NotExecutedGantt : DataWorkbenchCustomGanttReport
        {
            public NotExecutedGantt() { bExecute = false; }
        }

        [Fact]
        public void AGanttNotToBeExecutedReturnsWithoutAReportDefinition()
        {
            AlfaPresentationGanttDiagram gantt = new AlfaPresentationGanttDiagram(null, null);

            new NotExecutedGantt().OnGetGanttData(gantt);

            Assert.Null(gantt.GanttDiagram);
            Assert.Null(gantt.CaptionBarException);
        }
    }
}
