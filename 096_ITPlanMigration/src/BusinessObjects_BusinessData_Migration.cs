/*
 * Two migrations on BusinessDataUsage records, each first setting the shared ms field from the
 * context. One deletes records that have no Object. The other creates a BusinessDataUsage record
 * for each Data relation from objects of a fixed list of classes, where no matching record exists
 * yet. It builds a lookup of existing Object/Data pairs first, then writes each class's new
 * records in its own in-memory transaction.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using MibeNor;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class BusinessObjects_BusinessData_Migration : AlfaExecutable
    {
        private AlfaModelSource ms;

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void DeleteEmptyBusinessDataUsage(AlfaMMDesignHelper aHelper)
        {
            ms = Cntx.ModelSource;
            AlfaDeleteSql deleteSql = new AlfaDeleteSql("BusinessDataUsage");
            deleteSql.Where = "Object IS NULL";
            ms.ExecuteCommandSqlDirect(deleteSql);
        }


        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateBusinessData_TO_71(AlfaMMDesignHelper aHelper)
        {
            ms = Cntx.ModelSource;

            AlfaSql ssql = new AlfaSql("BusinessDataUsage", "Object,Data");
            AlfaDataSet ds = Cntx.GetDataSet(ssql);
            Hashtable hs = new Hashtable();
            for (int i = 0; i < ds.Count; i++)
            {
                // The key is the Object and Data references joined by an underscore; a null
                // reference adds no text, leaving just the underscore plus the other reference.
                string key = ds.GetReference(i, "Object")?.ToString() + "_" + ds.GetReference(i, "Data")?.ToString();
                hs[key] = i;
            }

            var cls = ms.FindClassByName("BusinessDataUsage");

            AlfaStrArray businessDataClasses = new AlfaStrArray(
                "BusinessFunction,BusinessProcess,SolutionBusinessProcess,Application,Component,SolutionApplication,SolutionComponent,BusinessService,LocalComponent,SolutionBusinessService,SolutionLocalComponent", ',');
            for (int b = 0; b < businessDataClasses.Count; b++)
            {
                var clsBD = ms.FindClassByName(businessDataClasses[b]);
                // A missing class stops the whole run; classes before it have already had their
                // records written.
                if (clsBD == null)
                    throw new Exception(string.Format(Tr.Translate("Class '{0}' has not been found."), businessDataClasses[b]));

                // Matches relations whose source reference starts with the class Id and a hyphen,
                // so Id 12 gives '12-%', and whose property is Data.
                string sqlBD = string.Format("SELECT FROMREF, TOREF FROM RELATIONS WHERE FROMREF LIKE '{0}-%' AND PROPERTY = 'Data'", clsBD.Id);
                AlfaDataSet dsBD = ms.GetDataSetSql(sqlBD);

                ms.StartInMemoryTransaction(true);
                bool success = false;
                try
                {
                    for (int re = 0; re < dsBD.Count; re++)
                    {
                        string fromRef = dsBD.GetString(re, "FROMREF");
                        string toRef = dsBD.GetString(re, "TOREF");
                        string key = fromRef + "_" + toRef;
                        // Only pairs that existed before this method ran are checked.
                        if (!hs.ContainsKey(key))
                        {
                            AlfaInstance inst = ms.CreateInstance(cls);
                            inst.PutValue("Object", new AlfaReference(fromRef));
                            inst.PutValue("Data", new AlfaReference(toRef));
                        }
                    }
                    success = true;
                }
                finally
                {
                    ms.EndInMemoryTransaction(success, false);
                }
            }
        }
    }
}
