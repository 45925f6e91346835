using PrideRen.DataWorkbench;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: the chart name read back from a visualize menu argument keeps every colon in it.
/// </summary>
public class AlfaDataWorkbenchTests
{
    [Fact]
    public void AChartNameWithAColonComesBackWhole()
    {
        string command = AlfaDataWorkbench.CreateContItemVisualizeMenuCommandArgument(AlfaDataWorkbench.EventType.OnSwitchToChart, "Sales: 2024");

        var (evType, chartName) = AlfaDataWorkbench.ParseContItemVisualizeMenuCommandArgument(command);

        Assert.Equal(AlfaDataWorkbench.EventType.OnSwitchToChart, evType);
        Assert.Equal("Sales: 2024", chartName);
    }
}
