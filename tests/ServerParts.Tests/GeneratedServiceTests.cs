using System;
using System.IO;
using System.Reflection;
using AlfaCore;
using Xunit;

namespace ServerParts.Tests
{
    /// <summary>
    /// 064's generated service: its Main sets up the host that 063's Main sets up, whose services
    /// the start's logging set-up needs, before the service runs.
    /// </summary>
    public class GeneratedServiceTests
    {
        /// <summary>Runs the generated Main in a domain of its own, whose runtime environment starts without a host.</summary>
        public class MainRunner : MarshalByRefObject
        {
            public bool RunMainAndHasHost(string exe)
            {
                Assembly.LoadFrom(exe).EntryPoint.Invoke(null, null);
                return AlfaRunTimeEnv.HostServiceProvider != null;
            }
        }

        [Fact]
        public void GeneratedMainSetsUpTheHost()
        {
            string dir = Path.Combine(Path.GetTempPath(), "AlfaServiceGen" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string oldDir = Directory.GetCurrentDirectory();
            try
            {
                File.Copy(typeof(AlfaServerService.AlfaSService).Assembly.Location, Path.Combine(dir, "AlfaServerService.exe"));
                Directory.SetCurrentDirectory(dir);
                new AlfaServerServiceGenerator.AlfaSServiceGenerator("myalias").Execute();
                Directory.SetCurrentDirectory(oldDir);

                AppDomain domain = AppDomain.CreateDomain("generated service", null, AppDomain.CurrentDomain.SetupInformation);
                MainRunner runner = (MainRunner)domain.CreateInstanceAndUnwrap(typeof(MainRunner).Assembly.FullName, typeof(MainRunner).FullName);
                Assert.True(runner.RunMainAndHasHost(Path.Combine(dir, "AlfaServerServicemyalias.exe")));
            }
            finally
            {
                Directory.SetCurrentDirectory(oldDir);
                Directory.Delete(dir, true);
            }
        }
    }
}
