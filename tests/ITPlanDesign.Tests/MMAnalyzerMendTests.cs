using AlfaCore;
using AlfaCore.Design;
using QuanoLix;
using Xunit;
using ZendeLin;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// The checks of the meta-model analyzer of 096 are design scripts of their own; one is run
    /// here directly, on a meta-model built in memory, as in UpgradeStepTests.
    /// </summary>
    public class MMAnalyzerMendTests
    {
        private class InMemoryModelSource : AlfaModelSource
        {
            public InMemoryModelSource() : base(true)
            {
                expandManager = new ExpandManager(this) { Mode = DeveloperMode.Developer };
            }
        }

        [Fact]
        public void TheClassSettingsEditorTypeCheckRunsWhenCalledDirectly()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new InMemoryModelSource();
            AlfaMMDesignManager manager = new AlfaMMDesignManager(ms);

            AlfaScriptCodeHandler handler = new AlfaScriptCodeHandler
            {
                AssemblyName = "ITPlanMigration",
                AssemblyClass = "ITPlanMigration.MMAnalyzer"
            };
            handler.LoadMethods();
            handler.InitCodeExecutor(ms.AssemblyManager);
            handler.ExecuteDesignScript(manager, null, "ReportClassSettingsEditorType");

            Assert.Contains(manager.Tracer.UpdateErrors.Errors, ds => ds.Name == "CheckClassSettings");
        }
    }
}
