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

        /// <summary>Runs the design script aMethod of class ITPlanMigration.aClass with aManager on ms's meta-model.</summary>
        private static void RunScript(AlfaModelSource ms, AlfaMMDesignManager aManager, string aClass, string aMethod)
        {
            AlfaScriptCodeHandler handler = new AlfaScriptCodeHandler
            {
                AssemblyName = "ITPlanMigration",
                AssemblyClass = "ITPlanMigration." + aClass
            };
            handler.LoadMethods();
            handler.InitCodeExecutor(ms.AssemblyManager);
            handler.ExecuteDesignScript(aManager, null, aMethod);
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

            RunScript(ms, new AlfaMMDesignManager(ms), "ClassModel_Updater", "SetClassKeysToProtected");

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

            RunScript(ms, new AlfaMMDesignManager(ms), "ClassModel_Updater", "UpdateNameAutomatedTranslations");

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

            RunScript(ms, new AlfaMMDesignManager(ms), "ClassModel_Updater", "ClearInvalidStereotypeDefaultValue");

            Assert.Equal("Standard", valid.DefaultValue.ToString());
            Assert.True(AlfaValue.IsNullOrEmpty(stale.DefaultValue));
        }

        // The business appraisal step of 096 turns the text property Aspect into a reference.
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

            RunScript(ms, new AlfaMMDesignManager(ms), "ITMapMigration", "UpdateBusinessAppraisal_TO_71");

            Assert.Same(aspect, appraisal.GetProperty("Aspect"));
        }

        // The checks of the meta-model analyzer of 096 are design scripts of their own; one is run
        // here directly.
        [Fact]
        public void TheClassSettingsEditorTypeCheckRunsWhenCalledDirectly()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new InMemoryModelSource();
            AlfaMMDesignManager manager = new AlfaMMDesignManager(ms);

            RunScript(ms, manager, "MMAnalyzer", "ReportClassSettingsEditorType");

            Assert.Contains(manager.Tracer.UpdateErrors.Errors, ds => ds.Name == "CheckClassSettings");
        }

        // The sample design script of 096 turns the string properties of protected classes private.
        [Fact]
        public void TheSampleScriptMakesTheProtectedStringPropertyOfAProtectedClassPrivate()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new InMemoryModelSource();
            AlfaClass application = new AlfaClass("Application", 1001) { Accessibility = AlfaAccessibility.Protected };
            AlfaProperty name = new AlfaProperty("Name", AlfaValueType.String, false) { Accessibility = AlfaAccessibility.Protected };
            application.AddProperty(name);
            ms.Classes.Add(application);

            RunScript(ms, new AlfaMMDesignManager(ms), "Migrate_Example", "Method1");

            Assert.True(name.IsPrivate);
        }
    }
}
