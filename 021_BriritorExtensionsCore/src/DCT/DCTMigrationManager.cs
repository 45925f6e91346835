/*
 * Runs DCT migration after an MM update and logs each step through the design manager's tracer.
 * The DQR migration in DCTUtility runs only when the helper's product version is below 11040, and
 * the number of migrated objects is logged. Exceptions are caught and logged with their combined
 * messages instead of being rethrown, so the method returns normally. The closing End line is
 * written on both paths.
 */
#region

using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using System;

#endregion

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// DCT migration manager
    /// </summary>
    public class DCTMigrationManager
    {
        /// <summary>
        /// Execute after MM update migration
        /// </summary>
        public static void ExecuteMigrationAfterUpdateMM(IAlfaContext aCntx, AlfaMMDesignHelper aHelper)
        {
            aHelper.DesignManager.Tracer.WriteLogInfo("Start ExecuteMigrationAfterUpdateMM - DCTMigration");
            try
            {
                if ((int)aHelper.ProductVersion < 11040)
                {
                    aHelper.DesignManager.Tracer.WriteLogInfo("Start MigrateExecuteDQR");
                    int count = DCTUtility.MigrateExecuteDQR(aCntx);
                    aHelper.DesignManager.Tracer.WriteLogInfo("Number of migrated objects " + count);
                    aHelper.DesignManager.Tracer.WriteLogInfo("MigrateExecuteDQR Completed");
                }

                aHelper.DesignManager.Tracer.WriteLogInfo("DCTMigration Completed");
            }
            catch (Exception ex)
            {
                aHelper.DesignManager.Tracer.WriteLogInfo($"Error from {nameof(ExecuteMigrationAfterUpdateMM)} - DCTMigration {ex.GetCombinedMessageFromAllExceptions()}");
            }

            aHelper.DesignManager.Tracer.WriteLogInfo("End ExecuteMigrationAfterUpdateMM - DCTMigration");
        }
    }
}
