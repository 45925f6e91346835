using System;
using System.IO;
using System.Reflection;
using AlfaCore;
using AlfaServerService;
using Xunit;

namespace ServerParts.Tests
{
    /// <summary>
    /// 063's log: an alias that switches logging on for some subjects (not for All) gets its
    /// service's start and its refusal written to the log file.
    /// </summary>
    public class AlfaServerServiceLogTests
    {
        [Fact]
        public void StartWithLoggingOnWritesTheStartAndItsRefusalToTheLog()
        {
            string trace = Path.Combine(Path.GetTempPath(), "AlfaServerServiceLog" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(AlfaMSAliasManager.FileFullName,
                "<BriritorAliases><AlfaMSAlias Name=\"logged\"><LOGCONFIG Active=\"true\" TraceDirectory=\"" + trace + "\">"
                + "<LogItem Subject=\"System\" Level=\"Information\" File=\"true\" /><LogItem Subject=\"License\" Level=\"Information\" File=\"true\" />"
                + "</LOGCONFIG></AlfaMSAlias></BriritorAliases>");
            // the host that 063's Main sets up before the service runs
            using var scope = PrideRen.Infrastructure.PresentationServicesBuilder.CreateStandaloneAppScope(typeof(AlfaSService).Assembly.GetName().Name, null, null);
            MethodInfo onStart = typeof(AlfaSService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic);

            Assert.Throws<TargetInvocationException>(() => onStart.Invoke(new AlfaSService(), new object[] { new string[0] }));

            string log = File.ReadAllText(trace + "_logged.log");
            Assert.Contains("Running Briritor Version", log);
            Assert.Contains("Lic no valid licence: the environment is not licensed.", log);
            Assert.Contains("Briritor Server cannot be started", log);
            File.Delete(trace + "_logged.log");
        }
    }
}
