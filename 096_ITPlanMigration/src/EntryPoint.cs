/*
 * Upgrades an existing design model and its stored data to the version held by a resource
 * meta-model, running as a design-script handler. Update forwards to Execute, which reads the
 * source version into the static CustomProdVersion and rejects anything below 10150. It then
 * switches auditing off, forces expand mode and builds every migration helper with the same Cntx.
 * Three phases follow in fixed order: steps before the standard meta-model update, the update
 * itself, and steps after it. Most steps are gated by a numeric comparison on CustomProdVersion,
 * and a finally block restores expand mode and auditing whether the phases succeed or throw.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using ZendeLin;

namespace ITPlanMigration;

/// <summary>
/// Tags the class with the "ScriptHandler" name that Update's AlfaMethod attribute also uses. All
/// run state lives in fields that Execute writes, so two runs on one instance share and overwrite
/// that state.
/// </summary>
[AlfaClass("ScriptHandler")]
public class EntryPoint : AlfaExecutable
{
    /// <summary>
    /// Numeric source version of the database being migrated. Execute sets it first, and every
    /// version gate reads it, including ExecuteUsageTracking. It is static, so all instances share
    /// it and the last Execute to run overwrites it; read before any Execute, it holds the enum's
    /// default value.
    /// </summary>
    public static AlfaProductVersions CustomProdVersion;

    /// <summary>
    /// Model source of the design manager being migrated, taken from
    /// helper.DesignManager.ModelSource. The audit switch, expand mode, vocabulary cleanup, license
    /// rescan and usage-tracking lookups all work on this one object.
    /// </summary>
    private AlfaModelSource ms;
    /// <summary>
    /// Helper handed in by the script host. Nearly every migration step receives it as its
    /// argument, so all updaters work against the same design manager and resource meta-model.
    /// </summary>
    private AlfaMMDesignHelper helper;
    /// <summary>
    /// Design manager whose Tracer receives all progress, error and log output. It is assigned only
    /// after the version check passes, so the check's exception is thrown before any tracer call is
    /// made.
    /// </summary>
    private AlfaMMDesignManager manager;

    /// <summary>
    /// Migration helpers used by the three phases. Execute creates each one and calls
    /// SetContext(Cntx) on it before any phase runs, so a phase method called on an instance that
    /// has not been through that setup dereferences a null field. More steps call mmUpdater than
    /// any other helper.
    /// </summary>
    private ClassModel_Updater mmUpdater;
    private CustomizationManager cstmUpdater;

    /// <summary>
    /// Called once, from ExecuteScriptsBeforeUpdateMM, through DeleteFilesFromIDocument.
    /// </summary>
    private GuidePageMigration gpUpdater;

    /// <summary>
    /// Brackets the migration: CheckBeforeMigration runs early in the before phase and
    /// CheckAfterMigration near the end of the after phase, so both checks run on the same model
    /// source, one on each side of the update.
    /// </summary>
    private MMAnalyzer mmAnalyzer;
    private PresentationModel_Migration pmUpdater;
    private WorkflowMigration wfUpdater;
    private RightsManager_Migration rmUpdater;
    private ReportManager_Migration rpmUpdater;
    private BusinessObjects_BusinessData_Migration boUpdater;
    private ITMapMigration itmapUpdater;
    private BusinessCaseMigration bcMigration;
    private OrgaUnitMigration orgaMigration;
    private DemandMigration demMigration;
    private AdifManager_Migration adifMigration;
    private ProjectManagementMigration prjMigration;
    /// <summary>
    /// Has hooks on both sides of the meta-model update. ExecuteMigrationBeforeUpdateMM runs
    /// unconditionally in the before phase, and ExecuteMigrationAfterUpdateMM is the first call of
    /// the after phase.
    /// </summary>
    private ExtensionMigrationManager extMan;
    private UserManager_Migration userMan;
    private SolutionInstancesMigration siMan;
    private DiagramManagerMigration dmMan;
    private WidgetManager_Migration widgetManager;
    private CustomReportsFeatures_Migration gridReportsManager;
    private DevExpDashboards_Migration devExpDashboardMgr;
    private ExportDocumentSizeManager_Migration exportDocumentSizeMgr;
    private NodeArcLayoutEditor_Migration nodeArcLayoutEditor_Migration;
    private CustomPivotTableReport_Migration customPivotTableReport_Migration;
    private Reports_AddingSemanticAnalysisData reports_AddingSemanticAnalysisData;
    private DbViews_AddSemanticAnalysisData dbViews_AddSemanticAnalysisData;
    private BasicScripts basicScripts;
    private GantReportDesignMigration gantReportMigration;
    private OfflineExecutionMigration offlineExecutionMigration;
    private AddXssSuspectibleFileExtensionsToBlackList addXssSuspectibleFileExtensionsToBlackList; 
    private Notification_Migration notification_Migration;
    private UITheme_Migration uiIThemeMigration;
    private MeasurementUnitMigration measurementUnitMigration;
    /// <summary>
    /// Seven of its ten calls in the after phase are skipped when bOnlyMigrateExistingData is true.
    /// SetDefaultGenericAttributesPropertyGroup, SetObjectViewVersion and
    /// RescanClassSettingsConfig_118 do not depend on that flag.
    /// </summary>
    private Migration10to11 migration10to11;
    private ProductScope_Migration productScope;
    private LocalRightsRulesMigration localRightsRulesMigration;
    private MigrateAdditionalUserProps migrateAdditionalUserProps;
    /// <summary>
    /// Used in both phases under the same bound of 11090 or below.
    /// CheckIfRestrictToAdminProfilesAlreadyIn runs before the update and
    /// DoMoveRestrictedFieldToAlfaReports runs near the end of the after phase.
    /// </summary>
    private MoveRestrictedFieldToAlfaReports moveRestrictedFieldToAlfaReports;
    private HelpContextContent_Migration helpContextContentMigration;
    private AlfaEventBus_Migration anEventBusMigration;
    /// <summary>
    /// The only step gated by a lower bound alone (11090 or later). Unlike most steps, it runs for
    /// newer sources rather than older ones.
    /// </summary>
    private CalculatedProperties_Correction _calculatedProperties_Correction;
    /// <summary>
    /// True when the design manager's UpdateInfo has Migration10To11Selection equal to
    /// MigrateExistingData; only the after phase reads it, and only to skip steps. Execute sets it
    /// only when UpdateInfo is non-null; otherwise it keeps its current value, which is false on a
    /// new instance.
    /// </summary>
    private bool bOnlyMigrateExistingData;
    /// <summary>
    /// Holds the same number as the lower bound that Execute enforces. Execute compares against the
    /// literal 10150, not this constant, so changing one does not change the other.
    /// </summary>
    public const AlfaProductVersions PREVIOUS_VERSION = (AlfaProductVersions)10150;

    /// <summary>
    /// Entry point tagged for the "OnExecuteDesignScript" handler. It only forwards the helper to
    /// Execute, so every exception that Execute does not catch reaches the caller.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void Update(AlfaMMDesignHelper aHelper) => Execute(aHelper);

    /// <summary>
    /// The order matters. The version guard runs before auditing is switched off and before expand
    /// mode changes, so a rejected database leaves both untouched and never enters the try.
    /// Everything changed after the try begins is undone in finally, even when a phase throws.
    /// </summary>
    private void Execute(AlfaMMDesignHelper aHelper)
    {
        // helper and ms must be set before the guard, because the version is read from
        // ms.EnvOptions.
        helper = aHelper;
        ms = helper.DesignManager.ModelSource;
        // Converts the stored product version of the model being migrated into the enum that every
        // gate uses. All later comparisons cast it to int, so they are plain numeric tests: with
        // 11071, the test <= 11071 is true and < 11071 is false.
        CustomProdVersion = AlfaProductVersion.GetProductVersion(ms.EnvOptions.ProductVersion);

        // Rejects sources below 10150 with a translated message. A source that converts to 10140
        // throws here and no migration step runs; 10150 itself passes.
        if ((int)CustomProdVersion < 10150)
            throw new Exception(ITPlanSolution.SolTr.Translate("The database is incompatible with the version of the AMM update file. Please contact Service and Support for further information."));

        // Same object as the helper.DesignManager read above. It is kept in a field because every
        // step reports through manager.Tracer.
        manager = aHelper.DesignManager;

        // Opens the run's progress reporting. The closing ReportBegin(100, ...) success message at
        // the end of the try is reached only when all three phases return normally.
        manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Begin Automatic Migration"));
        manager.Tracer.WriteLogInfo(string.Format(ITPlanSolution.SolTr.Translate("Current Product Version: {0}"), ms.EnvOptions.ProductVersion));
        // The target is read from helper.ResourceMetaModel's model source, while the current
        // version comes from ms, so the two logged versions come from two different model sources.
        manager.Tracer.WriteLogInfo(string.Format(ITPlanSolution.SolTr.Translate("Target Product Version: {0}"), aHelper.ResourceMetaModel.ModelSource.EnvOptions.ProductVersion));
        
        // Remembers whether auditing was on, so the finally block re-enables it only in that case;
        // auditing that was off at the start stays off after the run.
        bool bIsAuditActive = ms.IsAuditActive;
        if (bIsAuditActive)
            ms.EnableAudit(false);

        // Saves the developer mode so the finally block can restore it after the migration has run
        // in DeveloperMode.Expand.
        DeveloperMode ccMode = ms.ExpandManager.Mode;

        try
        {
            // Switched inside the try, so the restore in finally always pairs with this change.
            ms.ExpandManager.Mode = DeveloperMode.Expand;

            // Each helper is constructed and given the same Cntx before any phase starts, and the
            // phases only use the fields. Adding a step therefore means adding a field, a
            // construct-and-SetContext pair here, and a call in one of the phases.
            mmUpdater = new ClassModel_Updater();
            mmUpdater.SetContext(Cntx);

            cstmUpdater = new CustomizationManager();
            cstmUpdater.SetContext(Cntx);

            pmUpdater = new PresentationModel_Migration();
            pmUpdater.SetContext(Cntx);

            rmUpdater = new RightsManager_Migration();
            rmUpdater.SetContext(Cntx);

            wfUpdater = new WorkflowMigration();
            wfUpdater.SetContext(Cntx);

            gpUpdater = new GuidePageMigration();
            gpUpdater.SetContext(Cntx);

            mmAnalyzer = new MMAnalyzer();
            mmAnalyzer.SetContext(Cntx);

            rpmUpdater = new ReportManager_Migration();
            rpmUpdater.SetContext(Cntx);

            boUpdater = new BusinessObjects_BusinessData_Migration();
            boUpdater.SetContext(Cntx);

            itmapUpdater = new ITMapMigration();
            itmapUpdater.SetContext(Cntx);

            bcMigration = new BusinessCaseMigration();
            bcMigration.SetContext(Cntx);

            orgaMigration = new OrgaUnitMigration();
            orgaMigration.SetContext(Cntx);

            demMigration = new DemandMigration();
            demMigration.SetContext(Cntx);

            adifMigration = new AdifManager_Migration();
            adifMigration.SetContext(Cntx);

            prjMigration = new ProjectManagementMigration();
            prjMigration.SetContext(Cntx);

            extMan = new ExtensionMigrationManager();
            extMan.SetContext(Cntx);

            userMan = new UserManager_Migration();
            userMan.SetContext(Cntx);

            siMan = new SolutionInstancesMigration();
            siMan.SetContext(Cntx);

            dmMan = new DiagramManagerMigration();
            dmMan.SetContext(Cntx);

            widgetManager = new WidgetManager_Migration();
            widgetManager.SetContext(Cntx);

            gridReportsManager = new CustomReportsFeatures_Migration();
            gridReportsManager.SetContext(Cntx);

            devExpDashboardMgr = new DevExpDashboards_Migration();
            devExpDashboardMgr.SetContext(Cntx);

            exportDocumentSizeMgr = new ExportDocumentSizeManager_Migration();
            exportDocumentSizeMgr.SetContext(Cntx);

            nodeArcLayoutEditor_Migration = new NodeArcLayoutEditor_Migration();
            nodeArcLayoutEditor_Migration.SetContext(Cntx);

            customPivotTableReport_Migration = new CustomPivotTableReport_Migration();
            customPivotTableReport_Migration.SetContext(Cntx);

            reports_AddingSemanticAnalysisData = new Reports_AddingSemanticAnalysisData();
            reports_AddingSemanticAnalysisData.SetContext(Cntx);

            dbViews_AddSemanticAnalysisData = new DbViews_AddSemanticAnalysisData();
            dbViews_AddSemanticAnalysisData.SetContext(Cntx);

            basicScripts = new BasicScripts();
            basicScripts.SetContext(Cntx);

            gantReportMigration = new GantReportDesignMigration();
            gantReportMigration.SetContext(Cntx);

			offlineExecutionMigration = new OfflineExecutionMigration();
			offlineExecutionMigration.SetContext(Cntx);

            addXssSuspectibleFileExtensionsToBlackList = new AddXssSuspectibleFileExtensionsToBlackList();
            addXssSuspectibleFileExtensionsToBlackList.SetContext(Cntx);

            notification_Migration = new Notification_Migration();
            notification_Migration.SetContext(Cntx);

            uiIThemeMigration = new UITheme_Migration();
            uiIThemeMigration.SetContext(Cntx);

            // Runs during helper setup, before all three phases. Of these, only
            // ExecuteScriptsAfterUpdateMM reads bOnlyMigrateExistingData.
            if(aHelper.DesignManager.UpdateInfo != null)
                bOnlyMigrateExistingData = aHelper.DesignManager.UpdateInfo.Migration10To11Selection == AlfaMMUpdateInfo.Alfa10To11MigrationValues.MigrateExistingData;

			migration10to11 = new Migration10to11();
            migration10to11.SetContext(Cntx);

            productScope = new ProductScope_Migration();
            productScope.SetContext(Cntx);

            measurementUnitMigration = new MeasurementUnitMigration();
            measurementUnitMigration.SetContext(Cntx);

            localRightsRulesMigration = new LocalRightsRulesMigration();
            localRightsRulesMigration.SetContext(Cntx);

            migrateAdditionalUserProps = new MigrateAdditionalUserProps();
            migrateAdditionalUserProps.SetContext(Cntx);

            moveRestrictedFieldToAlfaReports = new MoveRestrictedFieldToAlfaReports();
            moveRestrictedFieldToAlfaReports.SetContext(Cntx);

            helpContextContentMigration = new HelpContextContent_Migration();
            helpContextContentMigration.SetContext(Cntx);

            anEventBusMigration = new AlfaEventBus_Migration();
            anEventBusMigration.SetContext(Cntx);

            _calculatedProperties_Correction = new CalculatedProperties_Correction();
            _calculatedProperties_Correction.SetContext(Cntx);

            // Fixed order: steps on the existing model, then UpdateMMStandard, then the
            // post-update steps. An exception escaping any phase skips the remaining phases and
            // the success message, but the finally block still runs.
            ExecuteScriptsBeforeUpdateMM();
            ExecuteUpdateMM();
            ExecuteScriptsAfterUpdateMM();

            // Reached only when all three phases returned without throwing.
            manager.Tracer.ReportBegin(100, ITPlanSolution.SolTr.Translate("Automatic migration successfully done."));
        }
        finally
        {
            // Restores expand mode and, if it was on at the start, auditing. This runs on success
            // and on any exception from the phases.
            ms.ExpandManager.Mode = ccMode;
            if (bIsAuditActive)
                ms.EnableAudit(true);
        }
    }

    /// <summary>
    /// Runs on the model before UpdateMMStandard. Steps without a gate run for every source; gated
    /// steps run when CustomProdVersion passes their comparison. Most steps let exceptions
    /// propagate, which aborts the migration through Execute's finally; the steps wrapped in
    /// try/catch report or log the failure and continue. It is public and virtual but depends on
    /// the fields that Execute initializes.
    /// </summary>
    public virtual void ExecuteScriptsBeforeUpdateMM()
    {
        //=============================================================================
        manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Remove Wizard Usages with NULL objects"));
        // First unconditional step. It and the class-settings cleanup run before
        // CheckBeforeMigration, so the analyzer sees the model after both cleanups.
        pmUpdater.CleanUpWizardUsage(helper);
        manager.Tracer.ReportEnd(1);
        //=============================================================================
        //=============================================================================
        manager.Tracer.ReportBegin(2, ITPlanSolution.SolTr.Translate("Clean up Class Settings"));
        pmUpdater.CleanUpClassSettungs(helper);
        manager.Tracer.ReportEnd(2);
        //=============================================================================
        //=============================================================================
        manager.Tracer.ReportBegin(2, ITPlanSolution.SolTr.Translate("Check Meta-Model Before Update"));
        // Runs after the two presentation-model cleanups and before any other change in this
        // phase.
        mmAnalyzer.CheckBeforeMigration(helper);
        manager.Tracer.ReportEnd(2);
        //=============================================================================
        //=============================================================================
        manager.Tracer.ReportBegin(3, ITPlanSolution.SolTr.Translate("Update Property Empty Technical Names"));
        // This step and the two after it run for every source and have no catch; an exception from
        // any of them ends the migration.
        mmUpdater.UpdatePropertyEmptyTechNames(helper);
        manager.Tracer.ReportEnd(3);
        //=============================================================================
        //=============================================================================
        manager.Tracer.ReportBegin(3, ITPlanSolution.SolTr.Translate("Convert Report Chart View Mode"));
        rpmUpdater.ConvertChartViewOption(helper);
        manager.Tracer.ReportEnd(3);
        //=============================================================================
        //=============================================================================
        manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Convert Data Workbench Business Functions to Profile Menu Items"));
        userMan.ConvertDataWorkbenchBFuns(helper);
        manager.Tracer.ReportEnd(3);
        //=============================================================================
        extMan.ExecuteMigrationBeforeUpdateMM(helper);
        //============================================================================
        if((int)CustomProdVersion <= 10061)
        {
            // Gated at 10061 or below. The after phase calls UpdateInterfaceSystemBaseReference
            // under the same bound.
            siMan.CheckInterfaceSystemBasePropertyInOriginalDatabase(helper);
        }
        //=============================================================================
        if((int)CustomProdVersion <= 10060)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Include email properties in audit class."));
            // This block and the next share the bound of 10060 or below but are written as
            // separate blocks; both run in this order when the bound holds.
            mmUpdater.CheckAuditEmailProperties(helper);
            manager.Tracer.ReportEnd(2);
        }
        //=============================================================================
        if ((int)CustomProdVersion <= 10060)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Remove duplicated role type config records."));
            siMan.RemoveDuplicatedRoleTypeConfig(helper);
            manager.Tracer.ReportEnd(2);
        }
        //=============================================================================
        manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Remove Protected Wizards"));
        // Runs for every source, without a catch.
        pmUpdater.RemoveProtectedWizards(helper);
        manager.Tracer.ReportEnd(2);
        //=============================================================================
        if((int)CustomProdVersion <= 10051)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Class Object Comments"));
            mmUpdater.UpdateObjectCommentsClass(helper);
            manager.Tracer.ReportEnd(2);
        }
        //=============================================================================
        if((int)CustomProdVersion < 10050)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update User Login Details"));
            userMan.UpdateUserLoginDetails(helper);
            manager.Tracer.ReportEnd(2);
        }
        //=============================================================================
        if((int)CustomProdVersion <= 10040)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Compliance Control Types"));
            basicScripts.UpdateComplianceControlEnum(helper);
            manager.Tracer.ReportEnd(2);
        }
        //=============================================================================
        if ((int)CustomProdVersion < 10021)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Searchable Properties"));
            pmUpdater.UpdateSearchbaleProperties_1021(helper);
            manager.Tracer.ReportEnd(2);
        }
        //=============================================================================
        if ((int)CustomProdVersion <= 10020)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Reference Data Configuration"));
            mmUpdater.UpdateRefDataConfig(helper);
            manager.Tracer.ReportEnd(2);
        }
        //=============================================================================
        if ((int)CustomProdVersion <= 10040)
        {
            manager.Tracer.ReportBegin(3, ITPlanSolution.SolTr.Translate("Update the XML object PlatformConfiguration"));
            mmUpdater.UpdatePlatformConfigurationXml(helper);
            manager.Tracer.ReportEnd(4);
        }
        //=============================================================================
        if ((int)CustomProdVersion <= 10011)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Enumeration Captions"));
            mmUpdater.UpdateEnumCaptions(helper);
            manager.Tracer.ReportEnd(2);
        }
        //=============================================================================
        if ((int)CustomProdVersion <= 10010)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update User's Recent Passwords"));
            userMan.UpdateRecentPasswords(helper);
            manager.Tracer.ReportEnd(2);
            //=============================================================================
            manager.Tracer.ReportBegin(3, ITPlanSolution.SolTr.Translate("Update Extensions Data"));
            extMan.UpdateTo10010(helper);
            manager.Tracer.ReportEnd(4);
        }
        //=============================================================================
        if ((int)CustomProdVersion < 10030)
        {
            // The gates are < 10030 here and < 10031 for the next block, so a source at exactly
            // 10030 runs only UpdateGuiScheme_101. Older sources run UpdateGuiScheme_103 first and
            // then UpdateGuiScheme_101.
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update GUI Scheme 10.3"));
            pmUpdater.UpdateGuiScheme_103(helper);
            manager.Tracer.ReportEnd(2);
        }
        //============================================================================= 
        if ((int)CustomProdVersion < 10031)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Gui Scheme 10.1"));
            pmUpdater.UpdateGuiScheme_101(helper);
            manager.Tracer.ReportEnd(1);
        }
        //=============================================================================
        if ((int)CustomProdVersion == 10030)
        {
            // Exact match only. A source at 10030 takes this call here, before the update, while
            // sources below 10030 reach UpdateAutomatedTranslationInVoc in the after phase
            // instead; the two gates never both pass.
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Automated Translation Indicator in Vocabularies"));
            mmUpdater.UpdateAutomatedTranslationInVoc(helper);
            manager.Tracer.ReportEnd(2);
        }
        //=============================================================================
        if ((int)CustomProdVersion <= 10031)
        {
            // Gated at 10031 or below, inclusive, unlike the strict < 10031 used two blocks
            // earlier.
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Custom Report Features"));
            gridReportsManager.UpgradeCustomReports(helper);
            manager.Tracer.ReportEnd(2);
        }
        //=============================================================================
        if ((int)CustomProdVersion == 10040)
        {
            // Exact match on 10040 only; sources on either side skip the dashboard update.
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Analytics Dashboard Definitions"));
            devExpDashboardMgr.UpdateDevExpDashboards(helper);
            manager.Tracer.ReportEnd(2);
        }
        //=============================================================================
        if ((int)CustomProdVersion == 10030)
        {
            // Exact match on 10030. The after phase runs RemoveNoInstanceAutomatedTranslations and
            // RemoveDuplicateAutomatedTranslations for sources strictly below 10030, so no source
            // runs them in both phases. Here the three calls run in a fixed order under separate
            // tracer entries.
            manager.Tracer.ReportBegin(3, ITPlanSolution.SolTr.Translate("Remove Automated Translations of Deleted Objects"));
            mmUpdater.RemoveNoInstanceAutomatedTranslations(helper);
            manager.Tracer.ReportEnd(4);

            manager.Tracer.ReportBegin(5, ITPlanSolution.SolTr.Translate("Update the special characters for the COMPUTED_ORIGINAL and COMPUTED_TRANSLATION columns"));
            mmUpdater.UpdateComputedColumnsSpecialChars(helper);
            manager.Tracer.ReportEnd(6);

            manager.Tracer.ReportBegin(7, ITPlanSolution.SolTr.Translate("Remove Duplicated Automated Translations"));
            mmUpdater.RemoveDuplicateAutomatedTranslations(helper);
            manager.Tracer.ReportEnd(8);
        }
        
        manager.Tracer.ReportBegin(7, ITPlanSolution.SolTr.Translate("Migrate UI Theme."));
        // MigrateDefaultGroupStyleAttributes runs for every source, and CleanUITheme runs only at
        // 11091 or below; both sit inside one tracer entry. For example, 11090 runs both and 11100
        // runs only the first.
        uiIThemeMigration.MigrateDefaultGroupStyleAttributes(helper);
        if ((int)CustomProdVersion <= 11091)
        {
            uiIThemeMigration.CleanUITheme(helper);
        }
        manager.Tracer.ReportEnd(8);

        if((int)CustomProdVersion <= 11070)
        {
            // Failures are reported to the tracer and swallowed, and the finally closes the tracer
            // entry even when the call throws. A source at 11070 runs this step; 11071 does not.
            try
            {
                manager.Tracer.ReportBegin(8, ITPlanSolution.SolTr.Translate("Migrate owner of Default DWB views"));
                mmUpdater.MigrateDWBDefaultViewsOwner(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.ReportError(e);
            }
            finally
            {
                manager.Tracer.ReportEnd(8);
            }
        }

        if((int)CustomProdVersion <= 11071)
        {
            // Same pattern as the block above, but inclusive at 11071, so 11071 runs it and 11080
            // does not.
            try
            {
                manager.Tracer.ReportBegin(8, ITPlanSolution.SolTr.Translate("Migrate Evaluation Type Indicators not Registered in Relations"));
                mmUpdater.MigrateNotRegisteredEvaluationTypeIndicators(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.ReportError(e);
            }
            finally
            {
                manager.Tracer.ReportEnd(8);
            }
        }

        //=============================================================================
        manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update ADIF Schemes"));
        // Both ADIF calls run for every source, in this order, without a catch.
        adifMigration.UpdateAccessibility(helper);
        adifMigration.UpdateServiceNowAssistant(helper);
        manager.Tracer.ReportEnd(1);
        //=============================================================================
        try
        {
            // Deletes the compilation of every translation culture that the model's culture list
            // no longer contains. For example, with stored cultures en-US and fr-FR and only en-US
            // in MMCultures, the compilation for fr-FR is deleted. The same loop runs again at the
            // start of the after phase.
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Remove vocabularies not in use."));
            AlfaTranslationManager tmTranslation = new AlfaTranslationManager(ms);
            var lstTranslations = tmTranslation.ReadTranslationCultures();
            for (int i = 0; i < lstTranslations.Count; i++)
            {
                // Find returning null means the model does not know the culture, so its
                // compilation is removed.
                if (ms.MultiCultureManager.MMCultures.Find(lstTranslations[i]) == null)
                    tmTranslation.DeleteCompilation(lstTranslations[i]);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including one partway through the loop, goes only to the debug log; the
            // remaining cultures are skipped and the phase continues.
            LogHelper.WriteDebug(LogSubjects.Debug, $"Exception: {ex.Message}");
        }
        finally
        {
            manager.Tracer.ReportEnd(2);
        }
        //=============================================================================
        try
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Clean up ALFA_VOCABULARIES orphan translations."));
            // Failures are written to both the debug log and the tracer, and the phase continues.
            mmUpdater.RemoveUnusedVocabularies(helper);
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(LogSubjects.Debug, $"RemoveUnusedVocabularies: {ex.Message}");
            manager.Tracer.ReportError(ex);
        }
        finally
        {
            manager.Tracer.ReportEnd(2);
        }
        //=============================================================================
        manager.Tracer.ReportBegin(11, ITPlanSolution.SolTr.Translate("Check Non-Reference Support Relations"));
        // This step and the next two run for every source and have no catch, so an exception from
        // any of them ends the migration.
        mmUpdater.FixNonRefSupportRelationProblem(helper);
        manager.Tracer.ReportEnd(12);
        //=============================================================================
        //=============================================================================
        manager.Tracer.ReportBegin(14, ITPlanSolution.SolTr.Translate("Remove report usage information that has no owner report."));
        rpmUpdater.RemoveReportUsageWithEmptyOwner(helper);
        manager.Tracer.ReportEnd(15);
        //=============================================================================
        //=============================================================================
        manager.Tracer.ReportBegin(16, ITPlanSolution.SolTr.Translate("Delete the documents generated by the guide page project."));
        gpUpdater.DeleteFilesFromIDocument(helper);
        manager.Tracer.ReportEnd(17);
        //=============================================================================
        if((int)CustomProdVersion < 11070)
        {
            manager.Tracer.ReportBegin(18, ITPlanSolution.SolTr.Translate("Adapt Multi-Configuration classes."));
            // Strict < 11070: a source at exactly 11070 skips this but still runs the next block,
            // which uses <= 11070.
            mmUpdater.AdaptMultiConfigClasses(helper);
            manager.Tracer.ReportEnd(19);

        }
        //=============================================================================
        if((int)CustomProdVersion <= 11070)
        {
            manager.Tracer.ReportBegin(20, ITPlanSolution.SolTr.Translate("Migrate Data Quality Technical Name."));
            // Both data-quality migrations share the <= 11070 gate and run in this order; 11070
            // runs them and 11071 does not. Neither has a catch.
            mmUpdater.MigrateDataQualityTechnicalName(helper);
            manager.Tracer.ReportEnd(21);

            manager.Tracer.ReportBegin(20, ITPlanSolution.SolTr.Translate("Migrate DQRG_Rules XML Defintion."));
            mmUpdater.MigrateDQRG_RulesDefinitions(helper);
            manager.Tracer.ReportEnd(21);
        }
        //=============================================================================
        try
        {
            manager.Tracer.ReportBegin(22, ITPlanSolution.SolTr.Translate("Delete Duplicated System Content Repository Items from Class Settings"));
            // Runs for every source, and failures are only logged. The after phase calls the same
            // method again for sources at or below 11090, that time without a tracer entry of its
            // own.
            mmUpdater.DeleteDuplicatedSystemContentRepoItemsFromClassSettings(helper);
        }
        catch (Exception ex)
        {
            manager.Tracer.WriteLogError("Delete Duplicated System Content Repository Items from Class Settings: " + ex.Message);
        }
        finally
        {
            manager.Tracer.ReportEnd(22);
        }
        //=============================================================================
        if((int)CustomProdVersion <= 11080)
        {
            // The profile-attribute update sits inside the tracer entry. The blockout-calendar
            // update that follows runs outside it, and each call has its own catch, so a failure
            // in the first does not stop the second.
            manager.Tracer.ReportBegin(22, ITPlanSolution.SolTr.Translate("Update User Profile Attributes"));
            try
            {
                mmUpdater?.UpdateProfileAttributes(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.ReportError(ex.Message);
            }
            manager.Tracer.ReportEnd(22);
            // Runs in the same version block but after ReportEnd, so only its own error message is
            // written if it fails.
            try
            {
                mmUpdater?.UpdateBlockoutCalendarItemProtectedPropsAttributes(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.ReportError("Update BlockoutCalendarItem properties to protected: " + ex.Message);
            }
        }
        //=============================================================================
        if ((int)CustomProdVersion < 11080)
        {
            // Strict < 11080, while the block above uses <= 11080: a source at exactly 11080 runs
            // the profile updates but not this check.
            manager.Tracer.ReportBegin(22, ITPlanSolution.SolTr.Translate("Check for duplicate Class Operations"));
            try
            {
                mmUpdater?.CheckDuplicateClassOperation(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.ReportError(ex.Message);
            }
            manager.Tracer.ReportEnd(22);
        }

        if ((int)CustomProdVersion <= 11090)
        {
            manager.Tracer.ReportBegin(22, ITPlanSolution.SolTr.Translate("Check for ALFA_REPORT.RESTRICTTOADMINPROFILES property"));
            try
            {
                // Runs before the update for sources at or below 11090. The after phase calls
                // DoMoveRestrictedFieldToAlfaReports under the same bound, so such sources reach
                // both calls of this helper in one run.
                moveRestrictedFieldToAlfaReports.CheckIfRestrictToAdminProfilesAlreadyIn(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.ReportError(ex.Message);
            }
            manager.Tracer.ReportEnd(22);
        }

        // ExecuteUsageTracking is evaluated here and again in the after phase. The pre-update hook
        // OnBeforeAlfaPresUsageTracking runs only when the check returns true at this point.
        if (ExecuteUsageTracking())
        {
            manager.Tracer.ReportBegin(22, ITPlanSolution.SolTr.Translate("Preprocessing presentation usage tracking"));
            mmUpdater?.OnBeforeAlfaPresUsageTracking(helper);
            manager.Tracer.ReportEnd(23);
        }
        //=============================================================================
        manager.Tracer.ReportBegin(23, ITPlanSolution.SolTr.Translate("Clean up end-user data related to Content Area Configuration."));
        // The only call in this phase that takes no helper argument. It runs for every source and
        // has no catch.
        cstmUpdater.CleanUp113CACustomizations();
        manager.Tracer.ReportEnd(23);
        //=============================================================================
        if ((int)CustomProdVersion >= 11050 && (int)CustomProdVersion <= 11070 && Cntx.HasProperty("IndicatorType", "MeasurementUnit", AlfaValueType.String))
        {
            manager.Tracer.ReportBegin(24, ITPlanSolution.SolTr.Translate("Migrate Measurement Unit from String to Reference data type"));
            measurementUnitMigration.MigrateMeasurementUnit(helper);
            manager.Tracer.ReportEnd(24);
        }

        if ((int)CustomProdVersion >= 11090)
        {
            manager.Tracer.ReportBegin(23, ITPlanSolution.SolTr.Translate("Cleaning up class tables with for classes with calculated properties."));
            // Runs for 11090 and every later source, without a catch.
            _calculatedProperties_Correction.CorrectStrawCalculatedPropertiesColumns(helper);
            manager.Tracer.ReportEnd(23);
        }

        // The tracer entry opens and closes for every source, but CleanHelpContextContents runs
        // only at 11090 or below.
        manager.Tracer.ReportBegin(24, ITPlanSolution.SolTr.Translate("Migrate HelpContextContent."));
        if ((int)CustomProdVersion <= 11090)
        {
            helpContextContentMigration.CleanHelpContextContents(helper);
        }
        manager.Tracer.ReportEnd(24);
    }

    /// <summary>
    /// Builds a fresh AlfaMMUpdateInfo from the resource meta-model and hands it to
    /// UpdateMMStandard. This is the step between the two script phases, and it has no catch, so a
    /// failure here skips the entire after phase.
    /// </summary>
    private void ExecuteUpdateMM()
    {
        manager.Tracer.ReportBegin(25, ITPlanSolution.SolTr.Translate("Update Standard Meta-Model"));

        AlfaMMUpdateInfo updInfo = new AlfaMMUpdateInfo(helper.ResourceMetaModel);
        helper.DesignManager.UpdateMMStandard(updInfo);

        manager.Tracer.ReportEnd(27);
    }

    /// <summary>
    /// Runs after UpdateMMStandard. Error handling varies by step. Some steps are unguarded, and
    /// some report through Tracer.ReportError or WriteLogError and continue.
    /// SetInitialDesignTemplateOriginal writes only to the debug log. Four steps log and then
    /// rethrow, ending the run: MigrateDataTableReports, MigrateDataWorkbenchUsage,
    /// MigrateAlfaIndicatorScan and CheckClassTranslatableProperties.
    /// </summary>
    private void ExecuteScriptsAfterUpdateMM()
    {
        // Uses the ReportBegin overload that takes only a message, unlike the numbered calls
        // elsewhere.
        manager.Tracer.ReportBegin(ITPlanSolution.SolTr.Translate("Execute Scripts after Meta-Model Update"));
        // Extension migration runs first, before any other post-update step.
        extMan.ExecuteMigrationAfterUpdateMM(helper);
        //============================================================================
        try
        {
            // The same culture cleanup loop as in the before phase, repeated after the update;
            // failures again go only to the debug log.
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Remove vocabularies not in use."));
            AlfaTranslationManager tmTranslation = new AlfaTranslationManager(ms);
            var lstTranslations = tmTranslation.ReadTranslationCultures();
            for (int i = 0; i < lstTranslations.Count; i++)
            {
                if (ms.MultiCultureManager.MMCultures.Find(lstTranslations[i]) == null)
                    tmTranslation.DeleteCompilation(lstTranslations[i]);
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(LogSubjects.Debug, $"Exception: {ex.Message}");
        }
        finally
        {
            manager.Tracer.ReportEnd(1);
        }
        //============================================================================
        manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Set Default Generic Attributes Property Group"));
        // Unconditional: this call and SetObjectViewVersion run for every source, regardless of
        // bOnlyMigrateExistingData.
        migration10to11.SetDefaultGenericAttributesPropertyGroup(helper);
        manager.Tracer.ReportEnd(2);
        //============================================================================
        manager.Tracer.ReportBegin(2, ITPlanSolution.SolTr.Translate("Set Content Area Version"));
        migration10to11.SetObjectViewVersion(helper);
        manager.Tracer.ReportEnd(3);
        //============================================================================
        if((int)CustomProdVersion == 11060)
        {
            manager.Tracer.ReportBegin(3, ITPlanSolution.SolTr.Translate("Rescan Product Scope Workspaces"));
            productScope.RescanWorkspaces_1170(helper);
            manager.Tracer.ReportEnd(4);
        }
        //============================================================================
        if ((int)CustomProdVersion < 11000)
        {
            manager.Tracer.ReportBegin(95, ITPlanSolution.SolTr.Translate("Migrate Data Table Reports' Configurations"));
            try
            {
                // Failure is logged and rethrown, so for sources below 11000 a problem here ends
                // the whole migration.
                mmUpdater.MigrateDataTableReports(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError(e.Message);
                throw;
            }
        }

        // Skipped entirely when only existing data is migrated. Inside, each call has its own
        // strict bound: a source at 11075 runs only MigrateViewSchemes (< 11080), while 11065 runs
        // all four.
        if (!bOnlyMigrateExistingData)
        {
            if ((int)CustomProdVersion < 11071)
            {
                manager.Tracer.ReportBegin(4, ITPlanSolution.SolTr.Translate("Convert Object Views to Content Areas"));
                migration10to11.Convert_CustomerObjectViewsToContentAreas(helper);
                manager.Tracer.ReportEnd(5);
            }
            if ((int)CustomProdVersion < 11070)
            {
                manager.Tracer.ReportBegin(6, ITPlanSolution.SolTr.Translate("Create Class Settings for View Schemes"));
                migration10to11.CreateViewSchemeClassSettings(helper);
                manager.Tracer.ReportEnd(7);
            }
            if ((int)CustomProdVersion < 11080)
            {
                manager.Tracer.ReportBegin(8, ITPlanSolution.SolTr.Translate("Migrate View Scheme-based object configurations"));
                migration10to11.MigrateViewSchemes(helper);
                manager.Tracer.ReportEnd(9);
            }
            if ((int)CustomProdVersion < 11070)
            {
                manager.Tracer.ReportBegin(11, ITPlanSolution.SolTr.Translate("Migrate Cockpit Visibility Conditions"));
                migration10to11.MigrateCockpitVisibilityConditions(helper);
                manager.Tracer.ReportEnd(12);
            }
        }

        // Not tied to bOnlyMigrateExistingData, unlike the block above; it runs for any source
        // below 11070.
        if ((int)CustomProdVersion < 11070)
        {
            manager.Tracer.ReportBegin(2, ITPlanSolution.SolTr.Translate("Empty Class Settings Search Properties"));
            pmUpdater.EmptySearchPropsInClassSettings(helper);
            manager.Tracer.ReportEnd(13);
        }
        
        // Runs at 11080 or below whether or not only existing data is migrated.
        if ((int)CustomProdVersion <= 11080)
        {
            manager.Tracer.ReportBegin(6, ITPlanSolution.SolTr.Translate("Rescan Class Settings based Configuration"));
            migration10to11.RescanClassSettingsConfig_118(helper);
            manager.Tracer.ReportEnd(7);
        }

        // Both calls share the <= 11071 gate and run in order, without a catch.
        if ((int)CustomProdVersion <= 11071)
        {
            manager.Tracer.ReportBegin(8, ITPlanSolution.SolTr.Translate("Migrate ID of Reference Data"));
            mmUpdater.MigrateIdRefereceDataClasses(helper);
            manager.Tracer.ReportEnd(9);

            manager.Tracer.ReportBegin(8, ITPlanSolution.SolTr.Translate("Migrate DataQualityRule Edit Class Operation"));
            mmUpdater.MigrateClassOperation(helper);
            manager.Tracer.ReportEnd(9);
        }
        
        // Needs both a source below 11000 and a full migration; if either condition fails, both
        // merges are skipped.
        if ((int)CustomProdVersion < 11000 && !bOnlyMigrateExistingData)
        {
            manager.Tracer.ReportBegin(8, ITPlanSolution.SolTr.Translate("Merge Property Groups"));
            migration10to11.MigrateAcceleratorPropertyGroups(helper);
            manager.Tracer.ReportEnd(9);
            
            manager.Tracer.ReportBegin(9, ITPlanSolution.SolTr.Translate("Merge Icons"));
            migration10to11.MigrateAcceleratorIcons(helper);
            manager.Tracer.ReportEnd(9);
        }

        // Three independent steps under one bound. RemoveInvalidPlatformsRelations is called again
        // later, next to RemoveGarbage_SolutionBS, under a tighter bound.
        if ((int)CustomProdVersion <= 10110)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Remove invalid Standard Platform Relations"));
            siMan.RemoveInvalidPlatformsRelations(helper);
            manager.Tracer.ReportEnd(1);

            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Set ID property for Device Composition and Device Detail"));
            siMan.SetDeviceCompositionAndDetailId(helper);
            manager.Tracer.ReportEnd(1);

            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Rename obsolete PO names in reports"));
            rpmUpdater.RenameTreeMapReportPO(helper);
            manager.Tracer.ReportEnd(1);
        }

        if ((int)CustomProdVersion <= 10070)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Set ID property for Business Data Attributes"));
            siMan.SetBusinessDataAttributeId(helper);
            manager.Tracer.ReportEnd(2);
        }

        // The bounds step up: <= 11030 here and <= 11040 for the next two blocks. A source at
        // 11030 runs all three in order, while 11040 runs only DeleteExtensionsSourceVocs and
        // InitIsMasterOriginalSysVocEntry.
        if ((int)CustomProdVersion <= 11030)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Migrate Extensions Vocabulary Translations"));
            mmUpdater.MigrateExtensionsSourceVocs(helper);
            manager.Tracer.ReportEnd(2);
        }
        
        if ((int)CustomProdVersion <= 11040)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Delete Extensions Vocabularies due to Obsoleted Source"));
            mmUpdater.DeleteExtensionsSourceVocs(helper);
            manager.Tracer.ReportEnd(2);
        }

        if((int)CustomProdVersion <= 11040)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Initialize Is Master Original value in System Vocabularies"));
            mmUpdater.InitIsMasterOriginalSysVocEntry(helper);
            manager.Tracer.ReportEnd(2);
        }

        // Also requires the static ShowStructureButton flag of DataSetCustomizeColumnsSubView to
        // be true; a source below 11040 skips the step when the flag is false.
        if ((int)CustomProdVersion < 11040 && PrideRen.SubViews.PresObjButtonOpSubviews.DataSetCustomizeColumnsSubView.ShowStructureButton)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Migrate Configure button from Editable Class View reports"));
            mmUpdater.MigrateEditableClassViewConfigButton(helper);
            manager.Tracer.ReportEnd(2);
        }

        if ((int)CustomProdVersion <= 10061)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Set Base property value for Interface systems"));
            siMan.UpdateInterfaceSystemBaseReference(helper);
            manager.Tracer.ReportEnd(2);
        }

        if ((int)CustomProdVersion <= 10060)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Device Object Views With Cluster-Condition"));
            pmUpdater.UpdateDeviceObjectViewsWithClusterCondition(helper);
            manager.Tracer.ReportEnd(2);
        }
        if ((int)CustomProdVersion <= 10060)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Rescan View Schemes For Not Existing Class Stereotypes"));
            pmUpdater.RescanViewSchemesForNotExistingStereotypes(helper);
            manager.Tracer.ReportEnd(2);
        }

        if ((int)CustomProdVersion <= 10060)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Custom Diagram Definitions"));
            dmMan.UpdateCustomDiagramDefinitions(helper);
            manager.Tracer.ReportEnd(2);
        }

        if((int)CustomProdVersion <= 10060)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Set Initial Interface System Order"));
            siMan.UpdateInterfaceSystemOrder(helper);
            manager.Tracer.ReportEnd(2);
        }

        if ((int)CustomProdVersion < 10060)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Set Translated Vocabularies Creation Date to 01-01-2020"));
            mmUpdater.SetVocabulariesCreationDate(helper);
            manager.Tracer.ReportEnd(2);
        }

        if ((int)CustomProdVersion <= 10070)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Set Default Orig Culture in Vocabularies"));
            mmUpdater.SetInitialOrigCulture(helper);
            manager.Tracer.ReportEnd(2);
        }

        if ((int)CustomProdVersion <= 10070)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Create Runtime Data for Questionnaires"));
            mmUpdater.CreateRuntimeDataForQuestionnaires(helper);
            manager.Tracer.ReportEnd(2);
        }

        if((int)CustomProdVersion <= 10110)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Check Runtime Data for Questionnaires"));
            mmUpdater.CheckQuestionnaireRuntimeInstIds(helper);
            manager.Tracer.ReportEnd(2);
        }

        // A failure here goes only to the debug log, and the tracer entry is still closed because
        // ReportEnd follows the try.
        if ((int)CustomProdVersion <= 10110)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Set Initial Design Template Original"));
            try
            {
                mmUpdater.SetInitialDesignTemplateOriginal(helper);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Debug, $" SetInitialDesignTemplateOriginal Exception: {e.Message}");
            }
            manager.Tracer.ReportEnd(2);
        }
		
		if((int)CustomProdVersion <= 10070)
		{
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Cleaning up orphan offline execution records"));
            offlineExecutionMigration.CleanupOrphanOfflineResults(helper);
			manager.Tracer.ReportEnd(2);
		}
        
        // Second evaluation of ExecuteUsageTracking, now after the update;
        // OnAfterAlfaPresUsageTracking runs only if the check returns true at this point.
        if(ExecuteUsageTracking())
        {
            manager.Tracer.ReportBegin(3, ITPlanSolution.SolTr.Translate("Process existing presentation usage tracking"));
            mmUpdater?.OnAfterAlfaPresUsageTracking(helper);
            manager.Tracer.ReportEnd(5);
        }

        //=============================================================================
        if ((int)CustomProdVersion <= 10051)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update ICTObject Technopedia subscription level value"));
            siMan.UpdateICTObjectSubscriptionLevelValue(helper);
            manager.Tracer.ReportEnd(1);
        }

        if ((int)CustomProdVersion <= 10060)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update report support for AlfaBot"));
            rpmUpdater.SetReportApplicableForAlfaBot(helper);
            manager.Tracer.ReportEnd(1);
        }

        if ((int)CustomProdVersion <= 10050)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Upgrade the definitions of legacy export page formats"));
            exportDocumentSizeMgr.UpgradePageSizeDefinitions(helper);
            manager.Tracer.ReportEnd(1);

            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update diagram view report definitions"));
            rpmUpdater.UpdateDiagramViewReportDefinitions(helper);
            manager.Tracer.ReportEnd(1);

            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update node-arc report definitions"));
            nodeArcLayoutEditor_Migration.UpdateToNodeArcLayoutEditor(helper);
            manager.Tracer.ReportEnd(1);

            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update references to ADIF-session from details"));
            siMan.UpdateADIFSessionDetailReferences(helper);
            manager.Tracer.ReportEnd(1);
        }

        if ((int)CustomProdVersion <= 10041)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Business Data Attributes"));
            siMan.UpdateBusinessDataAttributes(helper);
            manager.Tracer.ReportEnd(1);
        }

        if ((int)CustomProdVersion <= 10040)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Report Definitions"));
            rpmUpdater.UpdateSubmitButtonHandling(helper);
            manager.Tracer.ReportEnd(1);
        }

        if ((int)CustomProdVersion <= 10040)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update the object state values"));
            siMan.UpdateObjectStates(helper);
            manager.Tracer.ReportEnd(1);
        }

        if ((int)CustomProdVersion <= 10031)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Risk Indicator values"));
            siMan.UpdateRiskIndicators(helper);
            manager.Tracer.ReportEnd(1);
        }

        if ((int)CustomProdVersion <= 10030)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update new Object Profile usage"));
            pmUpdater.ChangeToNewObjectProfiles_103(helper);
            manager.Tracer.ReportEnd(1);

        }
        if ((int)CustomProdVersion <= 10030)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Custom Report Definitions"));
            rpmUpdater.UpdateCustomReportDefinitions(helper);
            manager.Tracer.ReportEnd(1);

        }
        if ((int)CustomProdVersion <= 10030)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Migrate Project Manager Definition"));
            pmUpdater.MigrateProjectManagerDefinition(helper);
            manager.Tracer.ReportEnd(1);
        }

        // Exact match on 10020 only.
        if ((int)CustomProdVersion == 10020)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Remove Garbage Objects by Changed Integrity"));
            siMan.RemoveGarbage_ByChangedIntegrityInfo_10_1_0_To_10_2_0(helper);
            manager.Tracer.ReportEnd(1);
        }

        if ((int)CustomProdVersion <= 10021)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Remove Garbage Solution Business Services"));
            siMan.RemoveGarbage_SolutionBS(helper);
            siMan.RemoveInvalidPlatformsRelations(helper);
            manager.Tracer.ReportEnd(1);
        }

        if ((int)CustomProdVersion < 10020)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Report User Interface Behavior"));
            rpmUpdater.UpdateReportUIBehaviour(helper);
            manager.Tracer.ReportEnd(2);

            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Report User Interface Behavior"));
            rpmUpdater.UpdateReportUIBehaviour(helper);
            manager.Tracer.ReportEnd(2);
        }

        if ((int)CustomProdVersion < 11030)
        {
            manager.Tracer.ReportBegin(1, ITPlanSolution.SolTr.Translate("Update Report Folder User Interface Behavior"));
            rpmUpdater.UpdateReportFolderUIBehaviour(helper);
            manager.Tracer.ReportEnd(2);
        }
        if ((int)CustomProdVersion < 10020)
        {
            manager.Tracer.ReportBegin(3, ITPlanSolution.SolTr.Translate("Update User IS_BRIRITOR"));
            userMan.UpdateIsBriritor(helper);
            manager.Tracer.ReportEnd(4);

        }
        if ((int)CustomProdVersion <= 10020)
        {
            manager.Tracer.ReportBegin(5, ITPlanSolution.SolTr.Translate("Set Person Default Stereotype"));
            userMan.SetDefaultStereotype(helper);
            manager.Tracer.ReportEnd(6);

        }
        if ((int)CustomProdVersion < 10070)
        {
            manager.Tracer.ReportBegin(5, ITPlanSolution.SolTr.Translate("Generate password for all users with empty password"));
            userMan.GeneratePassForUsers(helper);
            manager.Tracer.ReportEnd(6);
        }
        if ((int)CustomProdVersion <= 10020)
        {
            manager.Tracer.ReportBegin(4, ITPlanSolution.SolTr.Translate("Update Administrative Views"));
            pmUpdater.UpdateAdminViews(helper);
            manager.Tracer.ReportEnd(4);

        }
        if ((int)CustomProdVersion <= 10020)
        {
            manager.Tracer.ReportBegin(4, ITPlanSolution.SolTr.Translate("Update Local Component Stereotype"));
            siMan.UpdateLocalComponentStereotype(helper);
            manager.Tracer.ReportEnd(4);

            manager.Tracer.ReportBegin(4, ITPlanSolution.SolTr.Translate("Set Interface System ID"));
            siMan.SetInterfaceSystemId(helper);
            manager.Tracer.ReportEnd(4);
        }
        if ((int)CustomProdVersion < 10010)
        {
            manager.Tracer.ReportBegin(4, ITPlanSolution.SolTr.Translate("Rescan Internal Documents"));
            pmUpdater.CleanUpBindata();
            manager.Tracer.ReportEnd(5);

        }
        if ((int)CustomProdVersion < 10020)
        {
            manager.Tracer.ReportBegin(6, ITPlanSolution.SolTr.Translate("Update Cost Type Stereotype"));
            mmUpdater.UpdateCostCentreStereotype(helper);
            manager.Tracer.ReportEnd(7);
        }
        if ((int)CustomProdVersion <= 10020)
        {
            manager.Tracer.ReportBegin(8, ITPlanSolution.SolTr.Translate("Update the Capture Data Functionality"));
            mmUpdater.UpdateBusinessFunctionCaptureData(helper);
            manager.Tracer.ReportEnd(9);
        }
        if ((int)CustomProdVersion <= 10020)
        {
            manager.Tracer.ReportBegin(10, ITPlanSolution.SolTr.Translate("Update User Profile ID"));
            userMan.UpdateProfileID(helper);
            manager.Tracer.ReportEnd(11);
        }
        if ((int)CustomProdVersion <= 10020)
        {
            manager.Tracer.ReportBegin(12, ITPlanSolution.SolTr.Translate("Update Enable Instance Translation"));
            mmUpdater.UpdateEnableInstanceTranslation(helper);
            manager.Tracer.ReportEnd(13);
        }
        // Counterpart of the == 10030 blocks in the before phase. UpdateAutomatedTranslationInVoc,
        // RemoveNoInstanceAutomatedTranslations and RemoveDuplicateAutomatedTranslations run here
        // only for sources strictly below 10030. The other three calls in this block sit only
        // under this gate.
        if ((int)CustomProdVersion < 10030)
        {
            manager.Tracer.ReportBegin(14, ITPlanSolution.SolTr.Translate("Update Automated Translation Indicator in Vocabularies"));
            mmUpdater.UpdateAutomatedTranslationInVoc(helper);
            manager.Tracer.ReportEnd(15);

            manager.Tracer.ReportBegin(14, ITPlanSolution.SolTr.Translate("Update COMPUTED_ORIGINAL and COMPUTED_TRANSLATION"));
            mmUpdater.UpdateComputedColumns(helper);
            manager.Tracer.ReportEnd(15);

            manager.Tracer.ReportBegin(16, ITPlanSolution.SolTr.Translate("Update A_CLASS_ID, A_INSTANCE_ID in ALFA_INSTANCE_VOC_AUTO"));
            mmUpdater.UpdateClassIdAlfaInstanceVocAuto(helper);
            manager.Tracer.ReportEnd(17);

            manager.Tracer.ReportBegin(18, ITPlanSolution.SolTr.Translate("Update Class Automated Translatable properties: Name no auto translatable"));
            mmUpdater.UpdateNameAutomatedTranslations(helper);
            manager.Tracer.ReportEnd(19);

            manager.Tracer.ReportBegin(20, ITPlanSolution.SolTr.Translate("Remove configured reports, report folders, and workflow templates from the database table ALFA_INSTANCE_VOC_AUTO."));
            mmUpdater.RemoveMMClassesFromALFA_INSTANCE_VOC_AUTO(helper);
            manager.Tracer.ReportEnd(21);

            manager.Tracer.ReportBegin(22, ITPlanSolution.SolTr.Translate("Remove Automated Translations of Deleted Objects"));
            mmUpdater.RemoveNoInstanceAutomatedTranslations(helper);
            manager.Tracer.ReportEnd(23);

            manager.Tracer.ReportBegin(24, ITPlanSolution.SolTr.Translate("Remove Duplicated Automated Translations"));
            mmUpdater.RemoveDuplicateAutomatedTranslations(helper);
            manager.Tracer.ReportEnd(25);
        }

        // Strict < 11030: a source at 11020 runs the ADIF import update, while 11030 skips it.
        if((int)CustomProdVersion < 11030)
        {
            manager.Tracer.ReportBegin(26, ITPlanSolution.SolTr.Translate("Update ADIF Import Scheme Execute Data Quality attribute."));
            mmUpdater.UpdateADIFImportExecuteDataQuality(helper);
            manager.Tracer.ReportEnd(27);
        }

        if ((int)CustomProdVersion < 10040)
        {
            manager.Tracer.ReportBegin(26, ITPlanSolution.SolTr.Translate("Update ALFA_ADIF_SCHEME Description"));
            mmUpdater.UpdateALFA_ADIF_SCHEME_Description(helper);
            manager.Tracer.ReportEnd(27);

            manager.Tracer.ReportBegin(28, ITPlanSolution.SolTr.Translate("Update ALFA_TEXTSEARCH Culture"));
            mmUpdater.Update_ALFA_TEXTSEARCH_Culture(helper);
            manager.Tracer.ReportEnd(29);
        }

        if ((int)CustomProdVersion <= 10040)
        {
            manager.Tracer.ReportBegin(30, ITPlanSolution.SolTr.Translate("Update Diagram View Type Values"));
            siMan.UpdateDiagramViewType(helper);
            manager.Tracer.ReportEnd(31);
        }
        if ((int)CustomProdVersion <= 10041)
        {
            manager.Tracer.ReportBegin(32, ITPlanSolution.SolTr.Translate("Update UIDATACULTURE"));
            mmUpdater.UpdateUIDATACULTURE(helper);
            manager.Tracer.ReportEnd(33);
        }
        if ((int)CustomProdVersion <= 10050)
        {
            manager.Tracer.ReportBegin(34, ITPlanSolution.SolTr.Translate("Remove Questionnaire Indicator"));
            mmUpdater.Remove_QuestionaryIndicator_EmptyQuestionary(helper);
            manager.Tracer.ReportEnd(35);
        }
        if ((int)CustomProdVersion <= 10050)
        {
            manager.Tracer.ReportBegin(36, ITPlanSolution.SolTr.Translate("Delete Invalid Event for the Feedback Bot"));
            mmUpdater.DeleteInvalid_FeedbackBot_Event(helper);
            manager.Tracer.ReportEnd(37);
        }
        if ((int)CustomProdVersion <= 10050)
        {
            manager.Tracer.ReportBegin(38, ITPlanSolution.SolTr.Translate("Update new Questionnaire properties"));
            mmUpdater.UpdateQuestionnaires(helper);
            manager.Tracer.ReportEnd(39);
        }
        //=============================================================================
        if ((int)CustomProdVersion <= 10061)
        {
            manager.Tracer.ReportBegin(40, ITPlanSolution.SolTr.Translate("Look for Custom Selectors Misalignments"));
            mmUpdater.ValidateCustomSelectorsDefinition(helper);
            manager.Tracer.ReportEnd(41);
        }
        //=============================================================================
        if ((int)CustomProdVersion <= 10110)
        {
            manager.Tracer.ReportBegin(42, ITPlanSolution.SolTr.Translate("Update 'AddToClipboard' buttons of reports to set 'DisableInShowMode=false'."));
            rpmUpdater.UpdateAddToClipboard_DoNotDisableInShowMode(helper);
            manager.Tracer.ReportEnd(43);
        }
        //=============================================================================
        manager.Tracer.ReportBegin(64, ITPlanSolution.SolTr.Translate("Update ARIS API Environment"));
        // This step and the next three run for every source without a catch, so an exception from
        // any of them ends the run.
        mmUpdater.UpdateArisApiEnvironment(helper);
        manager.Tracer.ReportEnd(65);
        //=============================================================================
        manager.Tracer.ReportBegin(65, ITPlanSolution.SolTr.Translate("Delete Obsolete Deputies"));
        mmUpdater.DeleteGarbageDeputies(helper);
        manager.Tracer.ReportEnd(66);
        //=============================================================================
        manager.Tracer.ReportBegin(66, ITPlanSolution.SolTr.Translate("Delete Obsolete Contract Deliverables"));
        mmUpdater.DeleteGarbageConractDeliverables(helper);
        manager.Tracer.ReportEnd(67);
        //=============================================================================
        manager.Tracer.ReportBegin(67, ITPlanSolution.SolTr.Translate("Update Visualization Items"));
        pmUpdater.UpdateVisualizationItems(helper);
        manager.Tracer.ReportEnd(68);
        //=============================================================================
        if ((int)CustomProdVersion <= 11090)
        {
            // Runs at 11090 or below. A failure is reported through ReportError and the phase
            // continues, and the finally always closes the tracer entry.
            try
            {
                manager.Tracer.ReportBegin(67, ITPlanSolution.SolTr.Translate("Migrate Default Content Areas"));
                pmUpdater.MigrateContentAreas(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.ReportError(ex);
            }
            finally
            {
                manager.Tracer.ReportEnd(68);
            }
        }
        //=============================================================================
        if ((int)CustomProdVersion < 11090)
        {
            try
            {
                manager.Tracer.ReportBegin(68, ITPlanSolution.SolTr.Translate("User content area settings to adapt: mark user added entries"));
                pmUpdater.MarkAddedUserEntriesInUserContentAreaSettings(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.ReportError(ex);
            }
            finally
            {
                manager.Tracer.ReportEnd(68);
            }
        }
        //=============================================================================
        try
        {
            // This step and the next three run for every source, each in its own try, so a
            // reported failure in one does not stop the next.
            manager.Tracer.ReportBegin(65, ITPlanSolution.SolTr.Translate("Set Initial Object State for Organizations"));
            orgaMigration.SetInitialObjectState(helper);
            manager.Tracer.ReportEnd(70);
        }
        catch (Exception ex)
        {
            manager.Tracer.ReportError(ex);
        }
        //=============================================================================
        try
        {
            manager.Tracer.ReportBegin(71, ITPlanSolution.SolTr.Translate("Remove Invalid Class Settings"));
            mmUpdater.RemoveInvalidClassSettings(helper);
            manager.Tracer.ReportEnd(72);
        }
        catch (Exception ex)
        {
            manager.Tracer.ReportError(ex);
        }
        //=============================================================================
        try
        {
            manager.Tracer.ReportBegin(73, ITPlanSolution.SolTr.Translate("Rebuild Audit Triggers"));
            mmUpdater.RebuildAuditTriggers(helper);
            manager.Tracer.ReportEnd(74);
        }
        catch (Exception ex)
        {
            manager.Tracer.ReportError(ex);
        }
        //=============================================================================
        try
        {
            manager.Tracer.ReportBegin(73, ITPlanSolution.SolTr.Translate("Check Presentation Object Source Definitions"));
            mmUpdater.CheckWronglyRenamedEmbeddedObjects(helper);
            manager.Tracer.ReportEnd(74);
        }
        catch (Exception ex)
        {
            manager.Tracer.ReportError(ex);
        }
        //=============================================================================
        if ((int)CustomProdVersion <= 10051)
        {
            try
            {
                // Both steps under this bound have separate tries, so a failure removing class
                // keys does not stop the source-control configuration check.
                manager.Tracer.ReportBegin(75, ITPlanSolution.SolTr.Translate("Remove Redundant Class Keys and Audit Keys"));
                mmUpdater.RemoveRedundantClassKeys(helper);
                manager.Tracer.ReportEnd(76);
            }
            catch (Exception ex)
            {
                manager.Tracer.ReportError(ex);
            }
            try
            {
                manager.Tracer.ReportBegin(77, ITPlanSolution.SolTr.Translate("Check the configuration of the XML object SourceControlIntegration."));
                mmUpdater.CheckSourceControlIntegrationConfiguration(helper);
                manager.Tracer.ReportEnd(78);
            }
            catch (Exception ex)
            {
                manager.Tracer.ReportError(ex);
            }
        }
        //=============================================================================
        try
        {
            // Runs for every source; a failure is reported and the phase continues.
            manager.Tracer.ReportBegin(79, ITPlanSolution.SolTr.Translate("Push Protected Enumeration Hints"));
            mmUpdater.PushProtectedEnumerationHints(helper);
            manager.Tracer.ReportEnd(80);
        }
        catch (Exception ex)
        {
            manager.Tracer.ReportError(ex);
        }
        //=============================================================================
        if ((int)CustomProdVersion <= 10060)
        {
            manager.Tracer.ReportBegin(81, ITPlanSolution.SolTr.Translate("Migrate Feedback Conversation References"));
            mmUpdater.MigrateFeedbackConversationReference(helper);
            manager.Tracer.ReportEnd(82);
        }
        //=============================================================================
        if ((int)CustomProdVersion <= 10060)
        {
            manager.Tracer.ReportBegin(83, ITPlanSolution.SolTr.Translate("Set Active Analysis Reports State to Retired"));
            customPivotTableReport_Migration.SetActiveAnalisysReportsToRetired(helper);
            manager.Tracer.ReportEnd(84);
        }
        //=============================================================================
        if ((int)CustomProdVersion <= 10061)
        {
            // Translates the pattern first and then inserts the literal "ValueManager" into it.
            manager.Tracer.ReportBegin(85, string.Format(ITPlanSolution.SolTr.Translate("Migrate '{0}' XML object"), "ValueManager"));
            mmUpdater.MigrateValueManagerStructure(helper);
            manager.Tracer.ReportEnd(86);
        }
        //=============================================================================

        if ((int)CustomProdVersion <= 10110)
        {
            manager.Tracer.ReportBegin(87,  ITPlanSolution.SolTr.Translate("Add Semantic Analysis Data to Database Views"));
            dbViews_AddSemanticAnalysisData.AddSemanticAnalysisDataToDbViews(helper);
            manager.Tracer.ReportEnd(88);
        }

        if ((int)CustomProdVersion <= 10061)
        {
            manager.Tracer.ReportBegin(89, ITPlanSolution.SolTr.Translate("Update Custom Questionnaire Evaluation Reports"));
            mmUpdater.UpdateQuestionnaireEvaluationReport(helper);
            manager.Tracer.ReportEnd(90);
        }

        if ((int)CustomProdVersion <= 10061)
        {
            manager.Tracer.ReportBegin(91, ITPlanSolution.SolTr.Translate("Update Answer/Question Sort Number"));
            mmUpdater.UpdateAnswerSortNum(helper);
            mmUpdater.UpdateQuestionSortNum(helper);
            manager.Tracer.ReportEnd(92);
        }

        if ((int)CustomProdVersion <= 10090)
        {
            manager.Tracer.ReportBegin(91, ITPlanSolution.SolTr.Translate("Remove ALFA_EMAIL_SENTDATES table."));
            mmUpdater.RemoveTable_ALFA_EMAIL_SENTDATES(helper);
            manager.Tracer.ReportEnd(92);
        }

        if ((int)CustomProdVersion <= 10090)
        {
            manager.Tracer.ReportBegin(93, ITPlanSolution.SolTr.Translate("Add or Update Table Usage Data in ADIF Schemes and Event Templates"));
            adifMigration.AddTableUsageInfoToADIFSchemes(helper);
            manager.Tracer.ReportEnd(94);
        }
        
        if ((int)CustomProdVersion <= 10110)
        {
            try
            {
                manager.Tracer.ReportBegin(93, ITPlanSolution.SolTr.Translate("Update MicrosoftTeamsIntegrationConfig Xml Object"));
                mmUpdater.UpdateMicrosoftTeamsIntegrationConfig_PLAN30607(helper);
                manager.Tracer.ReportEnd(94);
            }
            catch(Exception ex)
            {
                manager.Tracer.ReportError(ex);
            }
        }

        if ((int)CustomProdVersion <= 10110)
        {
            manager.Tracer.ReportBegin(93, ITPlanSolution.SolTr.Translate("Update ALFA_MM_INFO CREATION_DATE."));
            mmUpdater.UpdateAlfaPM_AlfaMMCreateDate(helper);
            manager.Tracer.ReportEnd(94);
        }
        if ((int)CustomProdVersion <= 10110)
        {
            manager.Tracer.ReportBegin(93, ITPlanSolution.SolTr.Translate("Update Unread Briritor Teams Collaborations."));
            mmUpdater.UpdateUnreadTeamsCollaborations(helper);
            manager.Tracer.ReportEnd(94);
        }
        if ((int)CustomProdVersion < 10110)
        {
            try
            {
                manager.Tracer.ReportBegin(93, ITPlanSolution.SolTr.Translate("Migrate REST API Permissions."));
                mmUpdater.MigrateRESTAPIPermissions_PLAN30862(helper);
                manager.Tracer.ReportEnd(94);
            }
            catch (Exception ex)
            {
                manager.Tracer.ReportError(ex);
            }
        }
        if ((int)CustomProdVersion < 10110)
        {
            manager.Tracer.ReportBegin(95, ITPlanSolution.SolTr.Translate("Enforce file extensions black liks entries for XSS suspectible files."));
            addXssSuspectibleFileExtensionsToBlackList.Do(helper);
            manager.Tracer.ReportEnd(96);
        }

        if ((int)CustomProdVersion <= 10090)
        {
            manager.Tracer.ReportBegin(95, ITPlanSolution.SolTr.Translate("Set default object profile 'Generic_NoReviewNotify_Profile' for object views with an empty object profile that have been created for surveys."));
            mmUpdater.UpdateSurveyObjectProfileToDefault(helper);
            manager.Tracer.ReportEnd(96);
        }

        if ((int)CustomProdVersion < 10150)
        {
            manager.Tracer.ReportBegin(95, ITPlanSolution.SolTr.Translate("Migrate ALFA_DATAWORKBENCH_USAGE: Replace TOTAL_RECORDS by <Record Count>."));
            mmUpdater.UpdateDataWorkbenchUsage(helper);
            manager.Tracer.ReportEnd(96);
        }
        // Both calls log and rethrow. A failure in MigrateDataWorkbenchUsage therefore prevents
        // MigrateAlfaIndicatorScan and every later step. For example, 11060 runs both and 11070
        // neither.
        if((int)CustomProdVersion <= 11060)
        {
            manager.Tracer.ReportBegin(95, ITPlanSolution.SolTr.Translate("Migrate ALFA_DATAWORKBENCH_USAGE to ALFA_VIEW_CONTENT"));
            try
            {
                mmUpdater.MigrateDataWorkbenchUsage(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError(e.Message);
                throw;
            }

            manager.Tracer.ReportBegin(95, ITPlanSolution.SolTr.Translate("Initialize ALFA_INDICATOR_SCAN class"));
            try
            {
                mmUpdater.MigrateAlfaIndicatorScan(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError(e.Message);
                throw;
            }
            manager.Tracer.ReportEnd(96);
        }

        if ((int)CustomProdVersion <= 11020)
        {
            // Runs at 11020 or below with no tracer entry and no catch, so an exception here ends
            // the run.
            mmUpdater.IncreaseObjectUserSettingsObjectNameColumn(helper);
        }

        // This block and the next both run at 11030 or below, in this order, and neither has a
        // catch.
        if ((int)CustomProdVersion <= 11030)
        {
            manager.Tracer.ReportBegin(95, ITPlanSolution.SolTr.Translate("Migrate User Notification messages"));
            notification_Migration.MigrateEventNotificationTextToTextModel(helper);
            manager.Tracer.ReportEnd(96);
        }
        
        if ((int)CustomProdVersion <= 11030)
        {
            manager.Tracer.ReportBegin(95, ITPlanSolution.SolTr.Translate("Update Report UI Behavior"));
            mmUpdater.UpdateReportUIBehavior(helper);
            manager.Tracer.ReportEnd(96);
        }
        // Strict < 11030, with log and rethrow: at 11020 a failure ends the run, while 11030 skips
        // the step.
        if ((int)CustomProdVersion < 11030)
        {
            manager.Tracer.ReportBegin(96, ITPlanSolution.SolTr.Translate("Recreate Classes Not Enabled for Data Translation"));
            try
            {
                mmUpdater.CheckClassTranslatableProperties(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError(e.Message);
                throw;
            }
            manager.Tracer.ReportEnd(96);
        }
        // Runs at 11040 or below; a failure is only logged with this message and the phase
        // continues.
        if ((int)CustomProdVersion <= 11040)
        {
            try
            {
                mmUpdater.CheckDefaultCultureNotTranslatable(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Default meta-model culture should not support instance translation: " + e.Message);
            }
        }
        if ((int)CustomProdVersion <= 11040)
        {
            try
            {
                mmUpdater.CheckDefaultCultureNotTranslatable(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Create DATA_WORKBENCH_REFS table error: " + e.Message);
            }
        }
        // A failure goes to the debug log with the exception object attached, not to the tracer.
        if ((int)CustomProdVersion <= 11040)
        {
            try
            {
                mmUpdater.MigrateDataQualityRuleID(helper);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Debug, e.Message, e);
            }
        }
        if ((int)CustomProdVersion <= 11040)
        {
            try
            {
                // Runs at 11040 or below; errors are logged and the phase continues.
                siMan.CheckGlobalIndicatorHostObject(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Check Global Indicator Host Object error: " + e.Message);
            }
        }
        if ((int)CustomProdVersion <= 11050)
        {
            try
            {
                // Runs at 11050 or below; a failure is logged and the phase continues.
                mmUpdater.UpdateObjectStateEnumFormXmlObject(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Check Global Indicator Host Object error: " + e.Message);
            }
        }
        // This step and the next run at 11060 or below without a catch.
        if ((int)CustomProdVersion <= 11060)
        {
            manager.Tracer.ReportBegin(96, ITPlanSolution.SolTr.Translate("Migrate Views with Button 'Open Diagram'"));
            pmUpdater.Remove_OpenDiagramButton(helper);
            manager.Tracer.ReportEnd(97);
        }
        if ((int)CustomProdVersion <= 11060)
        {
            manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Migrate Class Settings of Semantic Class 'Application'"));
            pmUpdater.UpdateApplicationClassSettings(helper);
            manager.Tracer.ReportEnd(97);
        }
        if ((int)CustomProdVersion < 11060)
        {
            // Strict < 11060; a failure is logged and the finally closes the tracer entry.
            try
            {
                manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Migrate Generic Attributes"));
                mmUpdater.MigrateGenericAttributes(helper);
            }
            catch(Exception e)
            {
                manager.Tracer.WriteLogError("Migrate Generic Attributes error: " + e.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(97);
            }
        }
        if ((int)CustomProdVersion <= 11071)
        {
            try
            {
                manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Migrate OnDeleteInstance Method in Affected Architecture Reports"));
                mmUpdater.MigrateOnDeleteInstanceAffectedArchitectureReport(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Migrate OnDeleteInstance Method in Affected Architecture Reports: " + e.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(97);
            }
        }
        // Three guarded steps, each with its own try/finally so one failure does not stop the
        // next. UpdateNodeArcReport follows without a catch. The third entry's text goes to the
        // tracer without SolTr.Translate.
        if ((int)CustomProdVersion <= 11070)
        {
            try
            {
                manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Enable Navigate Column in the Attachments View"));
                mmUpdater.EnableNavigateColumnAttachmentsView(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Enable Navigate Column in the Attachments View: " + e.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(97);
            }

            try
            {
                manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Migrate Preview Properties to Object Details Group"));
                mmUpdater.MigratePreviewPropertiesToObjectDetailsGroup(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Migrate Preview Properties to Object Details Group error: " + e.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(97);
            }

            try
            {
                manager.Tracer.ReportBegin(97, "Set 'Is Data Workbench Template' for WorkbenchCard Widget");
                mmUpdater.SetWorkbenchCardWidgetIsDataWorkbenchTemplate(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Set 'Is Data Workbench Template' for WorkbenchCard Widget error: " + e.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(97);
            }
            manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Migrate Reports of Template 'NodeArcReport'"));
            rpmUpdater.UpdateNodeArcReport(helper);
            manager.Tracer.ReportEnd(97);
        }
        // The two calls share one try. If AdaptReportProperties49871 throws, the workflow-template
        // update is skipped and only the message is logged.
        if ((int)CustomProdVersion <= 11071)
        {
            try
            {
                manager.Tracer.ReportBegin(98, ITPlanSolution.SolTr.Translate("Set 'Access In User Interface' to ReadAccess for Report Properties"));
                mmUpdater.AdaptReportProperties49871(helper);

                manager.Tracer.ReportBegin(98, ITPlanSolution.SolTr.Translate("Migrate Workflow Template Diagrams"));
                wfUpdater.UpdateTemplatesDiagramObjectsUniqueId(helper);
                manager.Tracer.ReportEnd(98);
            }
            catch (Exception ex)
            {
                manager.Tracer.WriteLogError(ex.Message);
            }
        }

        // Only full migrations from below 11000 run these; each call has its own catch, so the
        // second runs even if the first fails.
        if((int)CustomProdVersion < 11000 && !bOnlyMigrateExistingData)
        {
            try
            {
                manager.Tracer.ReportBegin(98, ITPlanSolution.SolTr.Translate("Migrate Custom Properties to the 'Additional Details' Property Group"));
                mmUpdater.IncludeCustomPropertiesInAdditionalDetailsPropertyGroup(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.WriteLogError(ex.Message);
            }
            manager.Tracer.ReportEnd(98);

            try
            {
                manager.Tracer.ReportBegin(98, ITPlanSolution.SolTr.Translate("Set 'Access in User Interface' to 'WriteAccess' for All Custom Properties"));
                mmUpdater.SetAccessInUserInterfacteWriteAccessForAllCustomProperties(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Set 'Access in User Interface' to 'WriteAccess' for All Custom Properties: " + e.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(98);
            }
        }

        // Runs at 11071 or below; a failure is logged and the finally closes the tracer entry.
        if ((int)CustomProdVersion <= 11071)
        {
            try
            {
                manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Move WFS_Profile Operations"));
                mmUpdater.MoveWFSProfileOperations(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Move WFS_Profile Operations: " + e.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(97);
            }
        }
        // Seven steps at 11090 or below, each in its own try, so any one can fail without stopping
        // the rest. The help-image removal closes its tracer entry after the catch, and the last
        // call has no tracer entry.
        if ((int)CustomProdVersion <= 11090)
        {
            try
            {
                manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Adapt Standard View Base Classes..."));
                mmUpdater.AdaptStandardViewBaseClasses(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Adapt Standard View Base Classes: " + e.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(97);
            }

            try
            {
                manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Adapt Views Restricted to Administrative User Profiles..."));
                mmUpdater.AdaptViewsRestrictedToAdministrativeUserProfiles(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Adapt Views Restricted to Administrative User Profiles: " + e.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(97);
            }

            try
            {
                manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Adapt Empty Recent Objects Menu Item"));
                mmUpdater.AdaptEmptyRecentObjectsMenuItem(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Adapt Empty Recent Objects Menu Item: " + e.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(97);
            }

            try
            {
                manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Define ResourceManager XML Template"));
                mmUpdater.DefineResourceManagerXmlTemplate(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Define ResourceManager XML Template: " + e.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(97);
            }

            try
            {
                manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Configure OnGetMultipleObjectsRights in RightsManager XML"));
                mmUpdater.IncludeOnGetMultipleObjectsRightsInRightsManager(helper);
            }
            catch (Exception e)
            {
                manager.Tracer.WriteLogError("Configure OnGetMultipleObjectsRights in RightsManager XML: " + e.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(97);
            }

            try
            {
                manager.Tracer.ReportBegin(99, ITPlanSolution.SolTr.Translate("Removing HelpContentImage from ALFA_ICON"));
                mmUpdater.RemoveUnusedHelpContentImage(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.WriteLogError(ex.Message);
            }
            manager.Tracer.ReportEnd(100);

            try
            {
                mmUpdater.DeleteDuplicatedSystemContentRepoItemsFromClassSettings(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.WriteLogError("Delete Duplicated System Content Repository Items from Class Settings: " + ex.Message);
            }
        }

        // Runs for every source without a catch.
        manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Migrate Reports of Template 'DiagramView'"));
        rpmUpdater.UpdateDiagramViewReportDefinitions_1103(helper);
        manager.Tracer.ReportEnd(97);

        //=============================================================================
        manager.Tracer.ReportBegin(97, ITPlanSolution.SolTr.Translate("Check Meta-Model"));
        // The post-migration analyzer check runs after all the gated steps above it, but before
        // the default home page, admin menus, guide views, rights rules and the remaining steps
        // below.
        mmAnalyzer.CheckAfterMigration(helper);
        manager.Tracer.ReportEnd(98);

        //============================================================================
        if ((int)CustomProdVersion <= 11000 && !bOnlyMigrateExistingData)
        {
            manager.Tracer.ReportBegin(98, ITPlanSolution.SolTr.Translate("Update User Profile with default home page"));
            try
            {
                userMan.CreateDefaultHomePage(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.WriteLogError(ex.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(98);
            }
        }
        //============================================================================
        if ((int)CustomProdVersion < 11000 && !bOnlyMigrateExistingData)
        {
            manager.Tracer.ReportBegin(98, ITPlanSolution.SolTr.Translate("Create Default Admin menus"));
            try
            {
                userMan.CreateDefaultAdminMenus(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.WriteLogError(ex.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(98);
            }
        }
        //============================================================================
        if ((int)CustomProdVersion < 11000 && !bOnlyMigrateExistingData)
        {
            try
            {
                manager.Tracer.ReportBegin(99, ITPlanSolution.SolTr.Translate("Migrate Guide View to Content Area"));
                migration10to11.ConvertGuideViews(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.WriteLogError(ex.Message);
            }
            finally
            {
                manager.Tracer.ReportEnd(100);
            }
        }

        if((int)CustomProdVersion <= 11071)
        {
            // Runs at 11071 or below; a failure is logged and the phase continues.
            manager.Tracer.ReportBegin(10, ITPlanSolution.SolTr.Translate("Migrate Local Rights Rules"));
            try
            {
                localRightsRulesMigration.MigrateLocalRightsRules(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.WriteLogError(ex.Message);
            }
            manager.Tracer.ReportEnd(40);
        }
        if((int)CustomProdVersion < 11090)
        {
            // Strict < 11090: a source at 11080 normalizes the table and 11090 skips it.
            manager.Tracer.ReportBegin(10, ITPlanSolution.SolTr.Translate("Migrate Additional User Properties table"));
            try
            {
                migrateAdditionalUserProps.NormalizeDatabaseTable(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.WriteLogError(ex.Message);
            }
            manager.Tracer.ReportEnd(100);
        }
        if ((int)CustomProdVersion <= 11090)
        {
            // Runs at 11090 or below; a failure goes through ReportError and the phase continues.
            manager.Tracer.ReportBegin(99, ITPlanSolution.SolTr.Translate("Removing invalid relations to As-Is architecture diagrams"));
            try
            {
                prjMigration.RemoveInvalidAsIsArchitectureDiagramRelations(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.ReportError(ex);
            }
            manager.Tracer.ReportEnd(99);
        }
        if ((int)CustomProdVersion == 11090)
        {
            // Exact match: only a source stored at 11090 changes these captions.
            manager.Tracer.ReportBegin(99, ITPlanSolution.SolTr.Translate("Changing captions for Data Action Classes"));
            try
            {
                mmUpdater.ChangeCaptionsForDataActionClasses(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.ReportError(ex);
            }
            manager.Tracer.ReportEnd(99);
        }
        // The second call on moveRestrictedFieldToAlfaReports; the first ran in the before phase
        // under the same <= 11090 bound.
        if ((int)CustomProdVersion <= 11090)
        {
            manager.Tracer.ReportBegin(99, ITPlanSolution.SolTr.Translate("Upgrading ALFA_REPORT table. This may take a while..."));
            try
            {
                moveRestrictedFieldToAlfaReports.DoMoveRestrictedFieldToAlfaReports(helper);
            }
            catch (Exception ex)
            {
                manager.Tracer.ReportError(ex);
            }
            manager.Tracer.ReportEnd(99);
        }
        //=============================================================================
        manager.Tracer.ReportBegin(99, ITPlanSolution.SolTr.Translate("Clear invalid default value for Stereotype properties"));
        // Runs for every source; a failure is reported and the phase continues.
        try
        {
            mmUpdater.ClearInvalidStereotypeDefaultValue(helper);
        }
        catch (Exception ex)
        {
            manager.Tracer.ReportError(ex);
        }
        manager.Tracer.ReportEnd(99);
        //=================================================================================
        manager.Tracer.ReportBegin(50, ITPlanSolution.SolTr.Translate("Apply Briritor License to the configuration items."));
        try
        {
            // Rescans the license on ms for every source; a failure is only logged.
            ms.RescanLicense();
        }
        catch (Exception ex)
        {
            manager.Tracer.WriteLogError(ex.Message);
        }
        manager.Tracer.ReportEnd(99);
        //=================================================================================
        try
        {
            // The version check sits inside the try, so for sources above 11090 only the final
            // ReportEnd runs; a failure at or below 11090 is logged and the method still reaches
            // that ReportEnd.
            if ((int)CustomProdVersion <= 11090)
            {
                manager.Tracer.ReportBegin(50, ITPlanSolution.SolTr.Translate("Update ALFA_EVENT_BUS.EVENT_ARGS table."));
                anEventBusMigration.ObfuscateEventArgsContent(helper);
            }
        }
        catch (Exception ex)
        {
            manager.Tracer.WriteLogError(ex.Message);
        }
        //=================================================================================
        manager.Tracer.ReportEnd(100);
    }

    /// <summary>
    /// Decides whether the usage-tracking hooks run. It returns true for sources below 10060, when
    /// the model has no class named ALFA_PRES_USAGE_TRACKING, or when the database already has the
    /// table ALFA_PRES_USAGE_TRACKING_TMP. A source at 11090 with the class present and no such
    /// table returns false, so neither hook runs. Nothing is cached, so each call checks the model
    /// and database afresh.
    /// </summary>
    bool ExecuteUsageTracking()
    {
        if ((int)CustomProdVersion < 10060)
            return true;
        // A missing class returns before the database is queried.
        if (ms.FindClassByName("ALFA_PRES_USAGE_TRACKING") == null)
            return true;

        // Reached only for sources at 10060 or later whose model has the class; the table lookup
        // then decides the result.
        if (ms.DB.IsTableInDatabase("ALFA_PRES_USAGE_TRACKING_TMP"))
            return true;

        return false;
    }

}
