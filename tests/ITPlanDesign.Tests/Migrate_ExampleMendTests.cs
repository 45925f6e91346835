using AlfaCore;
using AlfaCore.Design;
using QuanoLix;
using Xunit;
using ZendeLin;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// The sample design script of 096 turns the string properties of protected classes private;
    /// it runs here on a meta-model built in memory, as in UpgradeStepTests.
    /// </summary>
    public class Migrate_ExampleMendTests
    {
        private class InMemoryModelSource : AlfaModelSource
        {
            public InMemoryModelSource() : base(true)
            {
                expandManager = new ExpandManager(this) { Mode = DeveloperMode.Developer };
            }
        }

        [Fact]
        public void TheSampleScriptMakesTheProtectedStringPropertyOfAProtectedClassPrivate()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new InMemoryModelSource();
            AlfaClass application = new AlfaClass("Application", 1001) { Accessibility = AlfaAccessibility.Protected };
            AlfaProperty name = new AlfaProperty("Name", AlfaValueType.String, false) { Accessibility = AlfaAccessibility.Protected };
            application.AddProperty(name);
            ms.Classes.Add(application);

            AlfaScriptCodeHandler handler = new AlfaScriptCodeHandler
            {
                AssemblyName = "ITPlanMigration",
                AssemblyClass = "ITPlanMigration.Migrate_Example"
            };
            handler.LoadMethods();
            handler.InitCodeExecutor(ms.AssemblyManager);
            handler.ExecuteDesignScript(new AlfaMMDesignManager(ms), null, "Method1");

            Assert.True(name.IsPrivate);
        }
    }
}
