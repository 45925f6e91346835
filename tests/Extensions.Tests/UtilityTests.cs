using AlfaCore;
using Briritor.Extensions.Core.DCT;
using QuanoLix;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 021: the template editors' "move to top" button moves the selected rows to the top, in their
    /// order, and keeps them selected there.
    /// </summary>
    public class UtilityTests
    {
        [Fact]
        public void MoveToTopMovesTheSelectedRowsToTheTopInTheirOrder()
        {
            var ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String, false);
            for (int i = 0; i < 6; i++)
            {
                ds.AddEmptyRow()[0].Set("r" + i);
            }
            ds.Rows[2].IsSelected = true;
            ds.Rows[3].IsSelected = true;

            Utility.DoPropMoveToTop(ds);

            string[] expected = { "r2", "r3", "r0", "r1", "r4", "r5" };
            for (int i = 0; i < 6; i++)
            {
                Assert.Equal(expected[i], ds.GetString(i, "Name"));
            }
            Assert.Equal(new[] { 0, 1 }, ds.SelectedIndexes.ToArray());
        }
    }
}
