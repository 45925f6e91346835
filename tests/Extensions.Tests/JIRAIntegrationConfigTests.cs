/*
 * Parses a JIRA integration configuration whose DataConnections element is self-closing and checks
 * that the ExportSettings sibling after it is still read.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.UIHandlers;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>024: a configuration whose DataConnections element is written self-closing.</summary>
    public class JIRAIntegrationConfigTests
    {
        [Fact]
        public void EmptyDataConnectionsKeepsTheExportSettingsThatFollow()
        {
            var config = new JIRAIntegrationConfig(
                "<JIRAIntegrationConfig><DataConnections/><ExportSettings MaxThreadCount=\"7\"/></JIRAIntegrationConfig>",
                new List<string>());

            // No connections are expected, yet MaxThreadCount 7 from the next element must still
            // arrive.
            Assert.Empty(config.DataConnections);
            Assert.Equal(7, config.ExportSettings.MaxThreadCount);
        }
    }
}
