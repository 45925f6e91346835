/*
 * Runs a migration step after a metamodel update. For products older than Ver10020, it finds the
 * import scheme entries that belong to this extension's assembly. Entries whose
 * ExecutionInstructions are blank get a comma-separated list of the data connection names from the
 * ARIS extension configuration. The full scheme list is then saved back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;
using AlfaControl.Infrastructure.DesignHelpers;
using AlfaCore;
using ZendeLin;
using AlfaCore.InternalApi.Exceptions;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ARISDataGetter
{
    [AlfaClass("ScriptHandler", "Migration")]
    public class ARISDataGetterMigration : AlfaMigrationHandler
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public override void ExecuteMigrationBeforeUpdateMM(AlfaMMDesignHelper aHelper)
        {
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public override void ExecuteMigrationAfterUpdateMM(AlfaMMDesignHelper aHelper)
        {
            aHelper.DesignManager.Tracer.WriteLogInfo("Start ExecuteMigrationAfterUpdateMM - ARISDataGetterMigration");
            try
            {
                // On Ver10020 or later nothing is changed, and only the start and end entries are
                // logged.
                if (aHelper.ProductVersion < ApplicationVersion.Ver10020)
                {
                    UpdateForVersion10020(aHelper);
                }
            }
            catch (Exception exception)
            {
                // The error is logged and swallowed, so a failed migration does not stop the
                // update, and the end entry is still written.
                aHelper.DesignManager.Tracer.WriteLogInfo($"Error from ExecuteMigrationAfterUpdateMM - ARISDataGetterMigration {exception.GetExceptionMessage()}");
            }
            aHelper.DesignManager.Tracer.WriteLogInfo("End ExecuteMigrationAfterUpdateMM - ARISDataGetterMigration");
        }

        private void UpdateForVersion10020(AlfaMMDesignHelper aHelper)
        {
            var schemeArray = ADIF_SchemeManager.ReadFromDatabase(aHelper.MS.Context);
            // Scheme entries are matched against the simple name of the assembly that contains
            // ARISAPIConfigInvoker.
            var extensionName = typeof(ARISAPIConfigInvoker).Assembly.GetName().Name;
            ArisExtensionConfig apiConfig = new ArisExtensionConfig();
            apiConfig.ReadXml(Cntx);
            List<string> lstDataConName = new List<string>();
            apiConfig.GenericConnectivity.Dataconnections.ForEach(item =>
            {
                lstDataConName.Add(item.DataConnectionName);
            });
            // For example, connections named "A" and "B" give "A,B"; with no connections this is
            // an empty string.
            var dataConnections = string.Join(",", lstDataConName);
            for (int i = 0; i < schemeArray.Count; i++)
            {
                var assemblyName = schemeArray[i]?.AssemblyName;
                if (!string.IsNullOrWhiteSpace(assemblyName))
                {
                    // The match ignores case, and entries that already have instructions keep
                    // them, so running this again leaves them unchanged.
                    if (string.Equals(extensionName, assemblyName, StringComparison.OrdinalIgnoreCase) &&
                                         string.IsNullOrWhiteSpace(schemeArray[i]?.ExecutionInstructions))
                    {
                        schemeArray[i].ExecutionInstructions = dataConnections;
                        schemeArray[i].Changed = true;
                        aHelper.DesignManager.Tracer.WriteLogInfo($"Update Scheme Entry - {schemeArray[i]?.Name} - completed.");

                    }
                }
            }

            // The whole array is passed back, including entries that were not flagged as Changed.
            ADIF_SchemeManager.SaveIntoDatabase(Cntx?.ModelSource, schemeArray, true);
        }
    }
}
