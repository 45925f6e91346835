using PrideRen;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The orga unit matrix accepts drops only in its content row; a drop on the header row stays
    /// refused.
    /// </summary>
    public class OrgaUnitArchitectureMatrixHandlerTests
    {
        [Fact]
        public void ADropOnTheHeaderRowIsRefused()
        {
            AlfaMatrix matrix = new AlfaMatrix(null, null);
            AlfaActionInfo info = new AlfaActionInfo { Row = 0, Column = 1, ClassName = "OrgaUnit" };

            new OrgaUnitArchitectureMatrixHandler().CanDropItem(matrix, info);

            Assert.True(matrix.ErrorState.IsError);
        }
    }
}
