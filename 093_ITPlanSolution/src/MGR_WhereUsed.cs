/*
 * Shows where a migration is used by building a two-level tree. Four queries look for IT
 * strategies, master plans, projects and demands whose Migrations relation contains the base
 * migration. Each category that has matches becomes a translated header row with its records as
 * children, and empty categories are omitted. Creating an instance from this view copies name,
 * description and date information from the migration and then links the new instance back to it.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;
using System.ComponentModel;

namespace ITPlanSolution
{
    [AlfaCore.AlfaClassAttribute("PresentationObjectHandler")]
    public class MGR_WhereUsed : AlfaCore.AlfaExecutable
    {
        /// <summary>
        /// Created and initialised on the first OnGetData, then reused by later calls on the same
        /// handler instance.
        /// </summary>
        private DemandManager demMngr;

        public MGR_WhereUsed()
        {
        }



        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(PrideRen.AlfaPresentationDataSet anObject)
        {
            try
            {
                if (demMngr == null)
                {
                    demMngr = new DemandManager(Cntx);
                    demMngr.Init();
                }

                demMngr.UpdateCreateButton(anObject, "");

                anObject.DataSet = null;

                AlfaCore.AlfaSql sql;

                sql = new AlfaCore.AlfaSql("ITStrategy", "Name", "Name");

                // All four queries use the same escaped base reference, with a null reference
                // treated as an empty string.
                sql.Where = "Migrations CONTAINSOR '" + AlfaCore.AlfaSql.GetSqlString(anObject.BaseReference?.ToString() ?? "") + "'";

                AlfaCore.AlfaDataSet itStrategy = Cntx.GetDataSet(sql);

                sql = new AlfaCore.AlfaSql("ITMasterPlan", "Name", "Name");

                sql.Where = "Migrations CONTAINSOR '" + AlfaCore.AlfaSql.GetSqlString(anObject.BaseReference?.ToString() ?? "") + "'";

                AlfaCore.AlfaDataSet itMasterPlan = Cntx.GetDataSet(sql);

                sql = new AlfaCore.AlfaSql("Project", "Name,Number", "Name");

                sql.Where = "Migrations CONTAINSOR '" + AlfaCore.AlfaSql.GetSqlString(anObject.BaseReference?.ToString() ?? "") + "'";

                AlfaCore.AlfaDataSet project = Cntx.GetDataSet(sql);
                // Name and Number are merged into the Name column with a space separator, so
                // project rows show both values.
                project.JoinColumns("Name,Number", "Name", " ");

                sql = new AlfaCore.AlfaSql("Demand", "Name", "Name");

                sql.Where = "Migrations CONTAINSOR '" + AlfaCore.AlfaSql.GetSqlString(anObject.BaseReference?.ToString() ?? "") + "'";

                AlfaCore.AlfaDataSet demand = Cntx.GetDataSet(sql);

                AlfaCore.AlfaDataSet ds = Cntx.CreateDataSet("", "");

                ds.AddColumn("Name", (QuanoLix.AlfaValueType)(byte)9, false);

                // Marks the dataset as a tree: each header row below holds the matching records as
                // child rows.
                ds.IsTree = true;

                if (itStrategy.Count > 0)
                {
                    AlfaCore.AlfaDataSetRow row = ds.AddEmptyRow();

                    // ds.Count - 1 is the index of the header row just added.
                    ds.PutValue(ds.Count - 1, "Name", SolTr.Translate("IT Strategy"));

                    row.AddRows(itStrategy.Rows);
                }

                if (itMasterPlan.Count > 0)
                {
                    AlfaCore.AlfaDataSetRow row = ds.AddEmptyRow();

                    ds.PutValue(ds.Count - 1, "Name", SolTr.Translate("Master Plan"));

                    row.AddRows(itMasterPlan.Rows);
                }

                if (project.Count > 0)
                {
                    AlfaCore.AlfaDataSetRow row = ds.AddEmptyRow();

                    ds.PutValue(ds.Count - 1, "Name", SolTr.Translate("Project"));

                    row.AddRows(project.Rows);
                }

                if (demand.Count > 0)
                {
                    AlfaCore.AlfaDataSetRow row = ds.AddEmptyRow();

                    ds.PutValue(ds.Count - 1, "Name", SolTr.Translate("Demand"));

                    row.AddRows(demand.Rows);
                }

                ds.Info = new AlfaCore.AlfaDataSetInfo();
                ds.Info.ShowRowNumbers = false;

                // The tree is two levels deep: category headers, then the records under them.
                ds.Info.TreeLevel = 2;

                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 100);

                anObject.DataSet = ds;
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }

        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(PrideRen.AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                // Properties are copied before the relation is written; the relation is added even
                // when the migration cannot be loaded and no properties are copied.
                SetInitialProperties(anInfo.Instance, anObject.BaseReference);
                Cntx.AddRelation(anInfo.Reference, "Migrations", anObject.BaseReference);
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }

        /// <summary>
        /// Returns without changes when the migration instance is not found. Classes other than
        /// Project and Demand get only Name and Description.
        /// </summary>
        private void SetInitialProperties(AlfaCore.AlfaInstance anObjInst, QuanoLix.AlfaReference aMigrationRef)
        {
            AlfaCore.AlfaInstance migInst = Cntx.GetInstance(aMigrationRef);

            if (migInst == null)
                return;

            // The migration's link inputs and outputs are looked up once and used as the affected
            // architecture in both branches.
            AlfaCore.AlfaRefArray outputs = MigrationManager.GetMigrationLinksInputsOutputs(Cntx, aMigrationRef);

            anObjInst.PutValue("Name", migInst.GetValue("Name"));
            anObjInst.PutValue("Description", migInst.GetValue("Description"));

            DateTime time = Cntx.GetDateTimeValue(migInst, "CompletionDate");

            switch (anObjInst.Class.Name)
            {
                case "Project":
                    {
                        DateTime sDate = DateTime.Today;
                        DateTime eDate = time;

                        // The end date is the migration's completion date, but never earlier than
                        // one day after today. For example, a completion date three days ago, or
                        // an unset date, gives an end date of tomorrow.
                        if (eDate < sDate)
                            eDate = sDate.AddDays(1);

                        anObjInst.PutValue("StartDate", sDate);
                        anObjInst.PutValue("EndDate", eDate);

                        var projMngr = new ProjectManager(Cntx);

                        projMngr.AssignAffectedArchitecture(anObjInst.Reference, outputs);

                    }
                    break;

                case "Demand":
                    {
                        // Demands take the completion date unchanged, with no adjustment against
                        // today.
                        anObjInst.PutValue("TargetDate", time);

                        DemandManager.AssignAffectedArchitecture(Cntx, anObjInst.Reference, outputs);
                    }
                    break;
            }
        }

    }
}
