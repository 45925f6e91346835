/*
 * Keeps links between demands and other objects as DemandArch rows, each pairing an Object with a
 * Demand. Static helpers read these rows to map demands to objects and back, add missing links,
 * and merge the links of several source objects into one target by rewriting or deleting rows with
 * native SQL. Two enumerations, DemandClassification and DemandPriority, are read into lists of
 * their Name values. Each instance holds baseClass, looked up from DemandClassName both at
 * construction and again in Init.
 */
using System;
using System.Collections;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("SolutionManagerHandler")]
    public class DemandManager : SolutionStereotypeManager
    {
        public string DemandClassName { get; set; } = "Demand";

        public DemandManager(IAlfaContext aCntx) : base(aCntx)
        {
            xmlObjectName = "DemandManager";
            xmlObjectTag = "DemandManager";

            // The property initializer runs before this body, so the lookup here uses "Demand";
            // Init repeats it, so a DemandClassName set after construction is used from then on.
            baseClass = Cntx.FindClassByName(DemandClassName);
        }

        public override void Init()
        {
            base.Init();
            baseClass = Cntx.FindClassByName(DemandClassName);
        }

		public void CreateDemand(AlfaReference baseRef)
		{
		}

		public void DeleteDemand(AlfaReference demRef)
		{
		}

        /// <summary>
        /// Перемещает сгруппированные запросы в группу aTargetRef. Несколько запросов, которые были в группе перемещенных
        /// </summary>
        public static void MergeDemandArch(IAlfaContext aCntx, AlfaReference aTargetRef, AlfaRefArray aSrcRefs)
        {
            AlfaSql sql = new AlfaSql("DemandArch", "Object,Demand");
            sql.Where = "Object = '" + aTargetRef + "'";
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            // ht is the set of demands already linked to the target, used to spot duplicates among
            // the source rows.
            Hashtable ht = ds.CreateHashTableForColumn("Demand");

            sql = new AlfaSql("DemandArch", "Object,Demand");
            sql.Where = "Object IN " + aSrcRefs.ToString_AQL();
            ds = aCntx.GetDataSet(sql);
            // Example: the target already has D1, and the source rows are (S1,D1), (S2,D2),
            // (S3,D2). The D1 row is deleted, the first D2 row is moved to the target, and the
            // second D2 row is deleted, leaving one target link per demand.
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference demRef = ds.GetReference(i, "Demand");
                if (ht[demRef] == null)
                {
                    // если такое связывание запроса с группой еще не проставлено - сделать его
                    AlfaNativeSql command = new AlfaNativeSql(string.Format("UPDATE DEMAND_ARCH SET OBJECT = '{0}' WHERE REFSTR = '{1}'", QuoteSql(aTargetRef), QuoteSql(ds[i].Reference)));
                    command.ExecutionType = AQLExecutionType.DBMS;
                    aCntx.ModelSource.ExecuteCommandSql(command);
                    // Recording the demand sends any later source row with the same demand into
                    // the delete branch.
                    ht[demRef] = demRef;
                }
                else
                {
                    // иначе - удалить старые зависимости
                    AlfaNativeSql command = new AlfaNativeSql(string.Format("DELETE FROM DEMAND_ARCH WHERE REFSTR = '{0}'", QuoteSql(ds[i].Reference)));
                    command.ExecutionType = AQLExecutionType.DBMS;
                    aCntx.ModelSource.ExecuteCommandSql(command);
                }
            }
        }

        private static string QuoteSql(object aValue)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL literal.
            return Convert.ToString(aValue).Replace("'", "''");
        }


        public static AlfaStrArray GetDemandClassifications(IAlfaContext aCntx)
        {
            AlfaDataSet ds = aCntx.CreateEnumDataSet("DemandClassification", true, false);
            AlfaStrArray result = new AlfaStrArray();
            // A null or empty dataset gives an empty list, not null.
            if (ds == null || ds.Count == 0)
                return result;

            for (int i = 0; i < ds.Count; i++)
                result.Add(ds.GetString(i, "Name"));
            return result;
        }


        public static AlfaStrArray GetDemandPriorities(IAlfaContext aCntx)
        {
            AlfaDataSet ds = aCntx.CreateEnumDataSet("DemandPriority", false, false);
            AlfaStrArray result = new AlfaStrArray();
            if (ds == null || ds.Count == 0)
                return result;

            for (int i = 0; i < ds.Count; i++)
                result.Add(ds.GetString(i, "Name"));
            return result;
        }


        public static AlfaRefArray GetArchitectureElements(IAlfaContext aCntx, AlfaReference aDemRef)
        {
            AlfaSql sql = new AlfaSql("DemandArch", "Object");
            sql.Where = "Demand CONTAINS '" + aDemRef + "'";

            AlfaDataSet ds = aCntx.GetDataSet(sql);
            AlfaRefArray result = ds.GetColumnRefArray("Object");
            // One demand may link to the same object through several rows, so repeats are dropped.
            result.RemoveDuplications();
            return result;
        }


        /// <summary>
        ///  получить вcе список запросов архитектуры
        /// </summary>
        public static AlfaRefArray GetDemandsByArchitecture(IAlfaContext aCntx, AlfaRefArray anArchRefs)
        {
            AlfaSql sql = new AlfaSql("DemandArch", "Demand");
            // All references are joined into one comma string, and CONTAINSOR matches rows whose
            // Object is any of them.
            sql.Where = "Object CONTAINSOR '" + anArchRefs.ToCommaString() + "'";

            AlfaDataSet ds = aCntx.GetDataSet(sql);
            AlfaRefArray result = ds.GetColumnRefArray("Demand");
            result.RemoveDuplications();
            return result;
        }

        public static void AssignAffectedArchitecture(IAlfaContext aCntx, AlfaReference aDemRef, AlfaRefArray refs)
        {
            // Only adds links: objects already linked but absent from refs keep their rows.
            AlfaRefArray curArch = GetArchitectureElements(aCntx, aDemRef);
            for (int i = 0; i < refs.Count; i++)
            {
                if (!curArch.Contains(refs[i]))
                {
                    AlfaInstance aInstance = aCntx.CreateInstance("DemandArch");
                    aInstance.PutValue("Demand", aDemRef);
                    aInstance.PutValue("Object", refs[i]);
                    // Adding the reference here stops a value repeated in refs from creating a
                    // second row.
                    curArch.Add(refs[i]);
                }
            }
        }
    }
}
