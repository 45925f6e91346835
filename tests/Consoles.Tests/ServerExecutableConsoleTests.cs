using AlfaInterfaceCommon.StandardServerJobs;
using Xunit;

namespace Consoles.Tests
{
    /// <summary>
    /// The rules of the base of the server-job consoles (099, 100, 091, 073, 003) that hold without
    /// a repository: how a command line is read into switches and the idle time they wait for the
    /// server.
    /// </summary>
    public class ServerExecutableConsoleTests
    {
        private sealed class JobConsole : AlfaServerExecutable_Console
        {
            public JobConsole() : base(null)
            {
            }

            public int IdleTimeFor(params string[] args)
            {
                arguments.ResultArguments = GetArgumentCollection(args);
                ReadBaseArguments();
                return idleTime;
            }

            public string ValueOf(string name, params string[] args)
            {
                return GetArgumentCollection(args)[name];
            }
        }

        [Fact]
        public void IdleTimeIsAtLeastSixtySeconds()
        {
            Assert.Equal(120, new JobConsole().IdleTimeFor("-idletime", "120"));
            Assert.Equal(60, new JobConsole().IdleTimeFor("-idletime", "30"));
            Assert.Equal(60, new JobConsole().IdleTimeFor("-idletime", "soon"));
        }

        [Fact]
        public void SwitchesAreLowerCasedAndTakeTheNextTokenUnlessItIsASwitch()
        {
            JobConsole console = new JobConsole();
            Assert.Equal("Prod", console.ValueOf("msalias", "--MsAlias", "Prod"));
            Assert.Equal("", console.ValueOf("logverbose", "-logverbose", "-msalias", "Prod"));
            Assert.Equal("a-b", console.ValueOf("pool", "-pool", "a-b"));
        }
    }
}
