/*
 * Three design-script migrations over ADIF schemes; each reads all schemes from the database,
 * edits them in memory and saves them back. One computes table-usage data for schemes whose
 * accessibility is not the enum's default and copies that usage into ADIF event templates that
 * have none. One renames a scheme assistant value. One forces private accessibility down through
 * the items and set entries of private schemes. The methods share no fields.
 */
using QuanoLix;
using System.Linq;
using AlfaCore;
using AlfaCore.ADIF;
using AlfaCore.ADIF.ADIF_SchemeAnalysis;
using AlfaCore.Events;
using ZendeLin;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class AdifManager_Migration : AlfaExecutable
    {
        //Nov-30-2023: We need to perform this migration in the beginning of Custom Adif Schemes Migration functions because the function that adds all
        //new info uses TablesUsage property of each scheme.
        //The problem is we can't update all schemes in DB if we don't call ADIF_SchemeManager.ReadFromDatabase automatically reading TablesUsages property
        //for each scheme is unnecessarily long.
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void AddTableUsageInfoToADIFSchemes(AlfaMMDesignHelper aHelper)
        {
            var ms = Cntx.ModelSource;
            var schemes = ADIF_SchemeManager.ReadFromDatabase(Cntx);
            var updatedSchemes = new ADIF_SchemeArray();
            var tableUsageAnalyzer = new ADIF_Scheme_TableUsageAnalyzer(ms);
            // Only schemes whose accessibility differs from the enum's default value are analyzed;
            // the rest keep their stored table usage.
            foreach (var customSch in schemes.Cast<ADIF_Scheme>().Where(sch => sch.Accessibility != default(AlfaAccessibility)))
            {
                // UpdateTableUsage reports whether it changed the scheme, so only changed schemes
                // are collected and saved.
                if (tableUsageAnalyzer.UpdateTableUsage(customSch))
                    updatedSchemes.Add(customSch);
            }

            if (updatedSchemes.Count > 0)
            {
                ADIF_SchemeManager.SaveIntoDatabase(ms, updatedSchemes, true);
            }
                        
            // Templates are loaded fresh before the loop. The schemes searched below are the same
            // in-memory objects just analyzed, so templates receive the updated usage without
            // reading it back.
            ms.EventManager.ReadFromDatabase();
            foreach (var aems in ms.EventManager.EventTemplates)
            {
                if (aems is not AEMF_AdifEventTemplate evTmpl)
                    continue;
                var adifScheme = schemes.FindByName(evTmpl.Scheme);
                // Usage is copied only into templates whose own usage is empty, so templates that
                // already carry usage keep it, and a rerun changes nothing for them.
                if (adifScheme != null && !adifScheme.TablesUsage.IsEmpty && evTmpl.TablesUsage.IsEmpty)
                {
                    evTmpl.TablesUsage.Add(adifScheme.TablesUsage);
                    evTmpl.Changed = true;
                }
            }

            // The event manager is saved once, after every template has been processed, even when
            // none was changed.
            ms.EventManager.SaveIntoDatabase();
        }
        //15-Aug-2022: The ServiceNowImportSchemaAssistant class was removed in 7.8.0 so we need to update the ADIF_Scheme XMLs in DB
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateServiceNowAssistant(AlfaMMDesignHelper aHelper)
        {
            ADIF_SchemeArray schemeArray = ADIF_SchemeManager.ReadFromDatabase(aHelper.MS.Context);
            for (int i = 0; i < schemeArray.Count; i++)
            {
                ADIF_Scheme currentScheme = schemeArray[i];
                // This is an exact, case-sensitive string match; any other assistant value is left
                // untouched.
                if (currentScheme.Assistant == "ServiceNowImportSchemaAssistant")
                {
                    currentScheme.Assistant = "ServiceNowImport_Assistant";
                    currentScheme.Changed = true;
                }
            }
            // The whole array is passed to the save, with Changed marking the renamed schemes.
            ADIF_SchemeManager.SaveIntoDatabase(Cntx.ModelSource, schemeArray, true);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateAccessibility(AlfaMMDesignHelper aHelper)
        {
            ADIF_SchemeArray schemeArray = ADIF_SchemeManager.ReadFromDatabase(aHelper.MS.Context);
            for (int i = 0; i < schemeArray.Count; i++)
            {
                ADIF_Scheme currentScheme = schemeArray[i];
                // Non-private schemes are skipped entirely, and their items keep whatever
                // accessibility they have.
                if (currentScheme.Accessibility == AlfaAccessibility.Private)
                {
                    for (int j = 0; j < currentScheme.Items.Count; j++)
                    {
                        ADIF_BaseObject obj = currentScheme.Items[j] as ADIF_BaseObject;
                        // Changed is set only when a value actually differs, so a scheme that is
                        // already fully private stays unmarked.
                        if (obj != null && obj.Accessibility != AlfaAccessibility.Private)
                        {
                            obj.Accessibility = AlfaAccessibility.Private;
                            currentScheme.Changed = true;
                        }
                        // A null item fails this is-test too and is skipped. Entries are walked
                        // only for import and export sets, the two set types handled.
                        if (obj is ADIF_ImportSet)
                        {
                            ADIF_ImportSet importSet = obj as ADIF_ImportSet;
                            for (int k = 0; k < importSet.Entries.Count; k++)
                            {
                                ADIF_BaseObject entry = importSet.Entries[k];
                                if (entry != null && entry.Accessibility != AlfaAccessibility.Private)
                                {
                                    entry.Accessibility = AlfaAccessibility.Private;
                                    currentScheme.Changed = true;
                                }
                            }
                        }
                        else if (obj is ADIF_ExportSet)
                        {
                            ADIF_ExportSet exportSet = obj as ADIF_ExportSet;
                            for (int k = 0; k < exportSet.Entries.Count; k++)
                            {
                                ADIF_BaseObject entry = exportSet.Entries[k];
                                if (entry != null && entry.Accessibility != AlfaAccessibility.Private)
                                {
                                    entry.Accessibility = AlfaAccessibility.Private;
                                    currentScheme.Changed = true;
                                }
                            }
                        }
                    }
                }
            }
            ADIF_SchemeManager.SaveIntoDatabase(Cntx.ModelSource, schemeArray, true);
        }
    }
}
