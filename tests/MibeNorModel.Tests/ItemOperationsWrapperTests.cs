using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// Wrapping item operations and converting them back keeps the Show and SetRights flags.
/// </summary>
public class ItemOperationsWrapperTests
{
    [Fact]
    public void ShowAndSetRightsSurviveTheWrapper()
    {
        DiagramItemOperations operations = DiagramItemOperations.Default | DiagramItemOperations.SetRights;

        Assert.Equal(operations, new ItemOperationsWrapper(operations).ItemOperations);
    }
}
