using BellaTra;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 067's SimpleGridDimention: deleting an element moves the stored length and the selection of
    /// every later element down by one, so they stay with their elements.
    /// </summary>
    public class SimpleGridDimentionTests
    {
        [Fact]
        public void DeleteShiftsTheLengthsAndSelectionOfTheLaterElements()
        {
            SimpleGridDimention dimention = new SimpleGridDimention();
            dimention.SelectionType = GridSelectionType.Multi;
            dimention.SetCount(5);
            dimention.SetLength(3, 50);
            dimention.Select(3);

            dimention.Delete(1);

            Assert.Equal(50, dimention.GetLength(2));
            Assert.Equal(dimention.DefLength, dimention.GetLength(3));
            Assert.True(dimention.IsSelected(2));
            Assert.False(dimention.IsSelected(3));
        }
    }
}
