/*
 * Checks that GanttReportMilestone.Set carries the Query of a source milestone into a target
 * created with defaults.
 */
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// Set copies one milestone definition into another.
    /// </summary>
    public class GanttReportMilestoneTests
    {
        [Fact]
        public void SetCopiesTheQuery()
        {
            GanttReportMilestone source = new GanttReportMilestone { Name = "Gate", Query = "FIND Milestone" };
            GanttReportMilestone copy = new GanttReportMilestone();

            // Only Query is checked, though the source also has a Name.
            copy.Set(source);

            Assert.Equal("FIND Milestone", copy.Query);
        }
    }
}
