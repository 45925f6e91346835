/*
 * Lists the people who have a personal usage entry for a report and lets users attach or detach
 * them. OnGetData reads the report's usage records into the reportUsage field. It keeps the
 * personal entries owned by Person objects and loads their user name and names into the grid.
 * OnAddInstance and OnExecuteAction look owners up in that same field, so they need OnGetData to
 * have run first on this handler instance. Detaching deletes the usage instance and also drops it
 * from the cached list.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class REP_Users : AlfaExecutable
    {
        /// <summary>
        /// Usage records of the current report, filled by OnGetData and read by the add and detach
        /// handlers. While it is still null, those handlers fail and report the failure through the
        /// error state.
        /// </summary>
        protected AlfaReportUsageArray reportUsage;

        public REP_Users()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // The grid is cleared first, so a failure further down leaves it empty instead of
            // showing the previous rows.
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                // Get report usage structure
                reportUsage = AlfaReportManager.ReadReportUsage(Cntx, anObject.BaseReference);
                int personClassId = Cntx.GetClassId("Person");
                // Create list of user references
                AlfaRefArray userRefs = new AlfaRefArray();

                for (int i = 0; i < reportUsage.Count; i++)
                {
                    AlfaReportUsage usage = reportUsage[i];

                    // Only Personal usages whose owner is a Person are listed; other usage types
                    // and other owner classes are skipped.
                    if (usage.Type == AlfaReportUsage.Types.Personal && usage.Owner.ClassId == personClassId)
                        userRefs.Add(usage.Owner);
                }

                // Get users' information
                AlfaDataSet ds = null;

                // With no owners, an empty dataset with the same three columns is created, so the
                // column setup below works the same in both branches.
                if (userRefs.Count > 0)
                {
                    AlfaSelectSql select = new AlfaSelectSql("Person", userRefs, "USER_NAME,FirstName,Name", "USER_NAME");
                    ds = Cntx.GetDataSet(select);
                }
                else
                    ds = Cntx.CreateDataSet("USER_NAME,FirstName,Name", "USER_NAME");

                // Fill dataset info
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("User Name"), ds.GetColIndex("USER_NAME"), 50);
                ds.Info.CreateColInfo(SolTr.Translate("First Name"), ds.GetColIndex("FirstName"), 50);
                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 50);

                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public virtual void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // An existing usage for this owner is reused and switched to Personal. Only a
                // newly created usage gets its Report set.
                AlfaReportUsage ru = reportUsage.FindByOwner(anInfo.Reference);

                if (ru == null)
                {
                    ru = new AlfaReportUsage();
                    ru.Report = anObject.BaseReference;
                }
                ru.Owner = anInfo.Reference;
                ru.Type = AlfaReportUsage.Types.Personal;

                AlfaReportManager.UpdateUsage(Cntx, ru);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "DetachReport")
                {
                    // Each selected row's reference is looked up as an owner in the cached usage
                    // list; rows with no matching usage are skipped.
                    AlfaRefArray selection = (anObject as PageableDataSetBasedPO).DataSet.Selection;

                    for (int i = 0; i < selection.Count; i++)
                    {
                        AlfaReportUsage ru = reportUsage.FindByOwner(selection[i]);

                        if (ru != null)
                        {
                            // Deleting the instance stores the detach, and removing it from the
                            // cache keeps later lookups in this session consistent with it.
                            Cntx.DeleteInstance(ru.Reference);
                            reportUsage.Remove(ru);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
