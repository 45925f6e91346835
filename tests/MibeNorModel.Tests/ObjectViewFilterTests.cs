/*
 * The test reads one XML string with ObjectViewFilterManager.ReadXml and then looks the filters up
 * by class name with FindClassFilters, so the reading and the lookup are checked together.
 */
using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: a filter holding a non-Item child element keeps its later items and the filters after it.
/// </summary>
public class ObjectViewFilterTests
{
    [Fact]
    public void NonItemChildDoesNotEndFilterOrManagerEarly()
    {
        var manager = new ObjectViewFilterManager(null);
        // The Note element comes before the Item in the first filter, so reading has to pass over
        // it and still reach the Item and that filter's end tag.
        manager.ReadXml(
            "<ObjectViewFilters>" +
            "<ObjectViewFilter ClassName=\"Process\" Stereotype=\"Core\">" +
            "<Note>Hides the cost views</Note>" +
            "<Item Type=\"View\" Name=\"Costs\"/>" +
            "</ObjectViewFilter>" +
            "<ObjectViewFilter ClassName=\"Application\" Stereotype=\"Legacy\">" +
            "<Item Type=\"WS\" Name=\"Roadmap\"/>" +
            "</ObjectViewFilter>" +
            "</ObjectViewFilters>");

        var processFilters = manager.FindClassFilters("Process");
        Assert.NotNull(processFilters);
        Assert.Single(processFilters);
        Assert.Single(processFilters[0].Items);
        Assert.Equal("Costs", processFilters[0].Items[0].Name);

        // Finding the Application filter shows that the read went on past the first filter.
        var applicationFilters = manager.FindClassFilters("Application");
        Assert.NotNull(applicationFilters);
        Assert.Equal("Roadmap", applicationFilters[0].Items[0].Name);
    }
}
