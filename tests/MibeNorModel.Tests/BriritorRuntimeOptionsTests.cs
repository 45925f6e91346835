using System.Collections.Generic;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace MibeNorModel.Tests;

public class BriritorRuntimeOptionsTests
{
    /// <summary>
    /// The web host binds the runtime options from their configuration section; the virtual roots
    /// of the web resources and of the temporary files are derived from the bound values.
    /// </summary>
    [Fact]
    public void BoundOptionsGiveTheVirtualStorageRoots()
    {
        IConfiguration configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                [BriritorRuntimeOptions.DefaultConfigurationSectionName + ":BriritorRootMarker"] = "briritorRoot",
                [BriritorRuntimeOptions.DefaultConfigurationSectionName + ":LongTermStorageSegmentName"] = "Web",
                [BriritorRuntimeOptions.DefaultConfigurationSectionName + ":ShortTermStorageSegmentName"] = "Temp",
            })
            .Build();

        var options = configuration.GetSection(BriritorRuntimeOptions.DefaultConfigurationSectionName).Get<BriritorRuntimeOptions>();

        Assert.Equal("briritorRoot/Web/_content/TalleRia", options.LongTermStorageVirtualRoot);
        Assert.Equal("briritorRoot/Temp", options.ShortTermStorageVirtualRoot);
    }
}
