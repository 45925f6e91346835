using AlfaCore;
using Xunit;
using ZendeLin;

namespace Consoles.Tests
{
    /// <summary>The solution's delete script as 044's console finds it: a method marked for scripts.</summary>
    public class DeleteScript
    {
        [AlfaMethod("DeleteConsoleManager", "OnExecuteScript")]
        public void Execute(object logWriter, string classes, string where, string query)
        {
        }

        public void Helper()
        {
        }
    }

    /// <summary>
    /// 044's delete console through its own Main: without a repository it gets as far as its
    /// argument rules (alias and classes are required) and the model source alias. The script it
    /// runs is found by 046's script code handler by name and method type.
    /// </summary>
    public class DeleteConsoleTests
    {
        [Fact]
        public void AlfaDeleteConsole_NeedsClasses_AndStopsAtUnknownAlias()
        {
            using ConsoleRun run = new ConsoleRun();
            Assert.Equal(1, run.Main("AlfaDeleteConsole", "-msalias", ConsoleRun.UnknownAlias, "-msaliasesfile", run.AliasFile, "-logpath", run.Folder));
            Assert.Contains("Command line syntax", run.Output);
            Assert.Contains("-classes", run.Output);

            Assert.Equal(1, run.Main("AlfaDeleteConsole", "-msalias", ConsoleRun.UnknownAlias, "-msaliasesfile", run.AliasFile, "-logpath", run.Folder, "-classes", "ALFA_ANY"));
            Assert.Contains("The model source alias " + ConsoleRun.UnknownAlias + " has not been found", run.Log);
        }

        [Fact]
        public void ScriptCodeHandler_FindsTheScriptMethodByNameAndType()
        {
            AlfaScriptCodeHandler handler = new AlfaScriptCodeHandler();
            handler.AssemblyName = typeof(DeleteScript).Assembly.GetName().Name;
            handler.AssemblyClass = typeof(DeleteScript).FullName;
            handler.LoadMethods();

            Assert.NotNull(handler.FindMethod("Execute", "OnExecuteScript"));
            Assert.Null(handler.FindMethod("Execute", "OnExecuteDesignScript"));
            Assert.Null(handler.FindMethod("Helper", "OnExecuteScript"));
        }
    }
}
