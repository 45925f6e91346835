using AlfaCore;
using AlfaCore.Design;
using QuanoLix;
using Xunit;
using ZendeLin;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// The business appraisal step of 096 turns the text property Aspect into a reference; it runs
    /// here on a meta-model built in memory, as in UpgradeStepTests.
    /// </summary>
    public class ITMapMigrationMendTests
    {
        private class InMemoryModelSource : AlfaModelSource
        {
            public InMemoryModelSource() : base(true)
            {
                expandManager = new ExpandManager(this) { Mode = DeveloperMode.Developer };
            }
        }

        [Fact]
        public void ASecondRunLeavesTheMigratedAspectReferenceAlone()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new InMemoryModelSource();
            ms.Classes.Add(new AlfaClass("ITMapAspectOld", 1001));
            AlfaClass appraisal = new AlfaClass("BusinessAppraisal", 1002);
            AlfaProperty aspect = new AlfaProperty("Aspect", AlfaValueType.Reference, false) { TechName = "ASPECT" };
            appraisal.AddProperty(aspect);
            appraisal.CreateGlobalProperties();
            ms.Classes.Add(appraisal);
            ms.SourceManager.RebuildClassesHash();

            AlfaScriptCodeHandler handler = new AlfaScriptCodeHandler
            {
                AssemblyName = "ITPlanMigration",
                AssemblyClass = "ITPlanMigration.ITMapMigration"
            };
            handler.LoadMethods();
            handler.InitCodeExecutor(ms.AssemblyManager);
            handler.ExecuteDesignScript(new AlfaMMDesignManager(ms), null, "UpdateBusinessAppraisal_TO_71");

            Assert.Same(aspect, appraisal.GetProperty("Aspect"));
        }
    }
}
