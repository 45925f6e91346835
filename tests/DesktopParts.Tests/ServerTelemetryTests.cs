/*
 * Calls the server form's private static telemetry setup through reflection to check that a
 * BriritorApplicationInsights.json beside the server assembly turns telemetry on only when its
 * connection string has content. The test writes the file twice, first with a blank string and
 * then with one carrying an instrumentation key, runs the setup after each write, and deletes the
 * file at the end.
 */
using System.IO;
using System.Reflection;
using AlfaServer;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 062: the server window's start turns telemetry on only when BriritorApplicationInsights.json
    /// beside the program names a connection string.
    /// </summary>
    public class ServerTelemetryTests
    {
        private static (TelemetryClient, TelemetryConfiguration) Configure()
        {
            // GetMethod returns null if the method is renamed or stops being static, and the
            // Invoke below would then throw.
            MethodInfo configure = typeof(AlfaServerForm).GetMethod("ConfigureApplicationInsights", BindingFlags.Static | BindingFlags.NonPublic);
            return ((TelemetryClient, TelemetryConfiguration))configure.Invoke(null, null);
        }

        [Fact]
        public void TelemetryIsOnOnlyWithAConnectionString()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(AlfaServerForm).Assembly.Location), "BriritorApplicationInsights.json");
            try
            {
                // A connection string that is only a space counts as none, so the setup must
                // return no client.
                File.WriteAllText(file, "{ \"AppInsights\": { \"ConnectionString\": \" \" } }");
                Assert.Null(Configure().Item1);

                File.WriteAllText(file, "{ \"AppInsights\": { \"ConnectionString\": \"InstrumentationKey=00000000-0000-0000-0000-000000000001\" } }");
                (TelemetryClient client, TelemetryConfiguration configuration) = Configure();
                Assert.NotNull(client);
                Assert.Equal("00000000-0000-0000-0000-000000000001", configuration.InstrumentationKey);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
