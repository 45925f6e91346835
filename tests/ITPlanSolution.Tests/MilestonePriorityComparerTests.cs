using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// Gantt items are sorted by the priority of their milestone definition; items without one
    /// sort first, and two such items are equal to each other.
    /// </summary>
    public class MilestonePriorityComparerTests
    {
        [Fact]
        public void TwoItemsWithoutAMilestoneDefinitionCompareEqual()
        {
            AlfaGanttItem a = new AlfaGanttItem(new AlfaGuiScheme("Test"));
            AlfaGanttItem b = new AlfaGanttItem(new AlfaGuiScheme("Test"));
            MilestonePriorityComparer comparer = new MilestonePriorityComparer();

            Assert.Equal(0, comparer.Compare(a, b));
            Assert.Equal(0, comparer.Compare(b, a));
        }
    }
}
