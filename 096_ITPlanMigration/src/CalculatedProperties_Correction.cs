using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class CalculatedProperties_Correction : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CorrectStrawCalculatedPropertiesColumns(AlfaMMDesignHelper aHelper)
        {
            var db = Cntx.ModelSource.DB;
            var cultures = Cntx.ModelSource.MultiCultureManager.DataCultures;
            // DROP COLUMN IF EXISTS lets the script rerun without failing on columns already
            // dropped.
            const string strawTableTemplate = "ALTER TABLE {0} DROP COLUMN IF EXISTS {1};";
            
            // 01-Oct-2020: We don't know anymore what is found in those physical tables in DB, and if those have a stored procedure which updates the columns
            // in [calculated properties with straw] relationship.
            // This [calculated properties with straw] used to be ok until 2020-09-06, but in some cases
            // since 2020-09-06, something has gone wrong.
            // Removing these physical columns is the quickest way to address the problem (if that would be considered as such) with a subsequent release of the platform
            foreach (var straw in Cntx.ModelSource.Classes.Where(cls => cls.CalculatedProperties.Any()))
            {
                try
                {
                    var ssql = string.Format(strawTableTemplate,
                                             db.GetClassTableName(straw),
                                             string.Join(",", straw.CalculatedProperties.Select(prop => prop.TechName)));
                    db.ExecuteSql(ssql);
                }
                catch (Exception e)
                {
                    aHelper.DesignManager.Tracer.WriteLogInfo(e.Message);
                }
            }

        }
    }
}
