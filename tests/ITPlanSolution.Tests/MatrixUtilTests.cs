using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The layout optimisation of a matrix report gives items with the same key one level across
    /// the cells of a column (or row); two items with the same key in one cell must still get two
    /// levels, or one is drawn over the other.
    /// </summary>
    public class MatrixUtilTests
    {
        private static AlfaMatrixItem AddItem(AlfaMatrixCell aCell, string anImage)
        {
            AlfaMatrixItem item = new AlfaMatrixItem(new AlfaGuiScheme("Test"), aCell) { Image = anImage };
            aCell.Items.Add(item);
            return item;
        }

        [Fact]
        public void TwoItemsWithOneKeyInACellOfAColumnGetTwoLevels()
        {
            AlfaMatrix matrix = new AlfaMatrix(null, null);
            matrix.MatrixSize = new System.Drawing.Size(2, 3);
            AddItem(matrix.GetCell(1, 1), "Server");
            AlfaMatrixItem first = AddItem(matrix.GetCell(2, 1), "Server");
            AlfaMatrixItem second = AddItem(matrix.GetCell(2, 1), "Server");

            new MatrixUtil().OptimizeLayoutVer(matrix, "");

            Assert.Equal(0, first.Level);
            Assert.NotEqual(first.Level, second.Level);
        }

        [Fact]
        public void TwoItemsWithOneKeyInACellOfARowGetTwoLevels()
        {
            AlfaMatrix matrix = new AlfaMatrix(null, null);
            matrix.MatrixSize = new System.Drawing.Size(3, 2);
            AddItem(matrix.GetCell(1, 1), "Server");
            AlfaMatrixItem first = AddItem(matrix.GetCell(1, 2), "Server");
            AlfaMatrixItem second = AddItem(matrix.GetCell(1, 2), "Server");

            new MatrixUtil().OptimizeLayoutHor(matrix, "");

            Assert.Equal(0, first.Level);
            Assert.NotEqual(first.Level, second.Level);
        }
    }
}
