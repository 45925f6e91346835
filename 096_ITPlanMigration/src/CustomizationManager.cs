/*
 * Removes all stored user settings whose object type is csmlayout, using a direct SQL delete on
 * ALFA_OBJECTUSERSETTINGS.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class CustomizationManager : AlfaExecutable
    {
        private AlfaModelSource ms;
        private AlfaViewManager vm;
        private AlfaViewScheme adminViewScheme;

        #region 11.3
        /// <summary>
        /// 11.3 Clean all 'csmlayout' user settings from database table ALFA_OBJECTUSERSETTINGS
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CleanUp113CACustomizations()
        {
            ms = Cntx.ModelSource;
            string aStrSql = $"DELETE FROM ALFA_OBJECTUSERSETTINGS WHERE OBJECTTYPE = 'csmlayout'";
            // Any exception from the delete is swallowed, so the design script goes on even if the
            // statement fails, and the failure is not reported anywhere.
            try
            {
            ms.ExecuteNativeSqlDirect(aStrSql);

            }
            catch { }
        }
        #endregion
    }
}
