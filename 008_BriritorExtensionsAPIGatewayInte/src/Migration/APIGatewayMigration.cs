/*
 * Migration hook: nothing runs before the metamodel update, and after it a data update runs when
 * the product version is below 10020. The start, the end and any error are written to the design
 * tracer. An exception is logged with all its inner messages and is not rethrown to the caller.
 */
using System;
using System.Linq;
using Briritor.Extensions.Helpers;
using AlfaCore;
using ZendeLin;

namespace Briritor.Extensions.APIGatewayInterface.Migration
{
    [AlfaClass("ScriptHandler", "Migration")]
    public class APIGatewayMigration : AlfaMigrationHandler
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public override void ExecuteMigrationBeforeUpdateMM(AlfaMMDesignHelper aHelper)
        {
        }
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public override void ExecuteMigrationAfterUpdateMM(AlfaMMDesignHelper aHelper)
        {

            aHelper.DesignManager.Tracer.WriteLogInfo("Start ExecuteMigrationAfterUpdateMM - APIGatewayMigration");
            try
            {
                if ((int)aHelper.ProductVersion < 10020)
                {
                    UpdateForVersion10020(aHelper);
                }
            }
            catch (Exception ex)
            {

                aHelper.DesignManager.Tracer.WriteLogInfo(string.Format("Error from ExecuteMigrationAfterUpdateMM - APIGatewayMigration {0} ", ex.GetCombinedMessageFromAllExceptions()));
            }
            aHelper.DesignManager.Tracer.WriteLogInfo("End ExecuteMigrationAfterUpdateMM - APIGatewayMigration");
        }
        private void UpdateForVersion10020(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource modelSource = aHelper.MS;
            // Marks non-URL usages of the three listed connection types as master repository
            // records. The IS NULL test skips rows that are already set, so a repeated run changes
            // nothing more.
            string sql = "UPDATE INTEGRATIONCONNECTIONUSAGE SET ISMASTERREPOSITORYRECORD=1 WHERE USECASE!='URL' AND A_TYPE IN('APIGateway_DBConnection','APIPortal_DBConnection','CentraSite_DBConnection') AND ISMASTERREPOSITORYRECORD IS NULL";
            modelSource.ExecuteNativeSqlDirect(sql);
        }
    }
}
