using AlfaCore;
using AlfaCore.Design;
using QuanoLix;
using Xunit;
using ZendeLin;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// The upgrade steps of 096 are design scripts: the engine's script code handler finds the
    /// step in assembly ITPlanMigration by its name and runs it with a design helper on the
    /// meta-model of the model source. The meta-model here is built in memory (no repository:
    /// saving the class model then writes no tables).
    /// </summary>
    public class UpgradeStepTests
    {
        /// <summary>A model source whose meta-model is built here: its expand manager reads nothing from a repository.</summary>
        private class InMemoryModelSource : AlfaModelSource
        {
            public InMemoryModelSource() : base(true)
            {
                expandManager = new ExpandManager(this) { Mode = DeveloperMode.Developer };
            }
        }

        [Fact]
        public void TheClassKeyStepProtectsTheKeysOfTheConfigurationsClassesOnly()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new InMemoryModelSource();
            AlfaClass application = new AlfaClass("Application", 1001) { Accessibility = AlfaAccessibility.Public };
            application.Keys.Add(new AlfaClassKey { Accessibility = AlfaAccessibility.Public });
            AlfaClass own = new AlfaClass("ProjectSettings", 1002) { Accessibility = AlfaAccessibility.Private };
            own.Keys.Add(new AlfaClassKey { Accessibility = AlfaAccessibility.Public });
            ms.Classes.Add(application);
            ms.Classes.Add(own);

            AlfaScriptCodeHandler handler = new AlfaScriptCodeHandler
            {
                AssemblyName = "ITPlanMigration",
                AssemblyClass = "ITPlanMigration.ClassModel_Updater"
            };
            handler.LoadMethods();
            handler.InitCodeExecutor(ms.AssemblyManager);
            handler.ExecuteDesignScript(new AlfaMMDesignManager(ms), null, "SetClassKeysToProtected");

            Assert.True(application.Keys[0].IsProtected);
            Assert.True(own.Keys[0].IsPublic);
        }

        [Fact]
        public void TheNameTranslationStepKeepsTheNameOfTheListedClassesOutOfAutomatedTranslation()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new InMemoryModelSource();
            AlfaClass application = new AlfaClass("Application", 1001);
            application.AddProperty(new AlfaProperty("Name", AlfaValueType.String, false));
            application.CreateGlobalProperties();
            application.PropertyAutomatedTranslation.Add(new PropertyAutoTrInfo { PropName = "Name", AutoTranslate = true });
            ms.Classes.Add(application);

            AlfaScriptCodeHandler handler = new AlfaScriptCodeHandler
            {
                AssemblyName = "ITPlanMigration",
                AssemblyClass = "ITPlanMigration.ClassModel_Updater"
            };
            handler.LoadMethods();
            handler.InitCodeExecutor(ms.AssemblyManager);
            handler.ExecuteDesignScript(new AlfaMMDesignManager(ms), null, "UpdateNameAutomatedTranslations");

            PropertyAutoTrInfo rule = Assert.Single(application.PropertyAutomatedTranslation);
            Assert.Equal("Name", rule.PropName);
            Assert.False(rule.AutoTranslate);
        }

        [Fact]
        public void TheStereotypeDefaultStepClearsOnlyADefaultThatNamesNoStereotypeOfTheClass()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new InMemoryModelSource();
            AlfaClass application = new AlfaClass("Application", 1001);
            application.Stereotypes.Add(new AlfaStereotype { Name = "Standard" });
            AlfaProperty valid = new AlfaProperty("Stereotype", AlfaValueType.String, false) { DefaultValue = AlfaValue.MakeValue("Standard") };
            application.AddProperty(valid);
            AlfaClass device = new AlfaClass("Device", 1002);
            device.Stereotypes.Add(new AlfaStereotype { Name = "Server" });
            AlfaProperty stale = new AlfaProperty("Stereotype", AlfaValueType.String, false) { DefaultValue = AlfaValue.MakeValue("Standard") };
            device.AddProperty(stale);
            ms.Classes.Add(application);
            ms.Classes.Add(device);

            AlfaScriptCodeHandler handler = new AlfaScriptCodeHandler
            {
                AssemblyName = "ITPlanMigration",
                AssemblyClass = "ITPlanMigration.ClassModel_Updater"
            };
            handler.LoadMethods();
            handler.InitCodeExecutor(ms.AssemblyManager);
            handler.ExecuteDesignScript(new AlfaMMDesignManager(ms), null, "ClearInvalidStereotypeDefaultValue");

            Assert.Equal("Standard", valid.DefaultValue.ToString());
            Assert.True(AlfaValue.IsNullOrEmpty(stale.DefaultValue));
        }
    }
}
