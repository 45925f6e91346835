/*
 * Lists the deployments a project affects, as a two-column dataset. Each category row names an
 * item and is followed by one row per deployment of that item. Four sections come in order:
 * retired applications, deleted information flows, application versions with a base, and
 * information flows with a base. The last three are read from the project's SolutionApplication
 * and SolutionInformationFlow records. Items without deployments add no rows.
 */
using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_AffectedDeployments : AlfaExecutable
    {
        public PRJ_AffectedDeployments()
            : base()
        {
        }

        #region Events

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so a failure leaves no dataset from an earlier call. The result
                // is assigned only at the end.
                anObject.DataSet = null;
                AlfaSql sql = null;
                AlfaReference projRef = anObject.BaseReference;
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Category", AlfaValueType.String, false);
                ds.AddColumn("Deployment", AlfaValueType.String, false);

                // This reference array is reused as a scratch list in the flow sections below.
                AlfaRefArray refs = ArchitecturePlanManager.GetRetiredApplications(Cntx, projRef);
                AlfaDataSet apps = Cntx.GetDataSet(refs, "Name,Version", "Name,Version");
                for (int i = 0; i < apps.Count; i++)
                {
                    sql = new AlfaSql("Deployment", "ID,Name,Locations.Name", "");
                    // Deployments are found by their Object property containing the application
                    // reference.
                    sql.Where = "Object Contains '" + (apps[i].Reference)?.ToString() + "'";
                    AlfaDataSet depls = Cntx.GetDataSet(sql);
                    if (depls.Count == 0)
                        continue;
                    // The category row has no reference and only Category set. Deployment rows
                    // carry the deployment reference and only Deployment. ds.Count - 1 therefore
                    // always addresses the row just added.
                    ds.AddEmptyRow();
                    string str = apps.GetCombinedString(i, "Name,Version", " ", true);
                    str = string.Format(SolTr.Translate("Application version {0} is planned to retire"), str);
                    ds.SetValue(ds.Count - 1, "Category", str);
                    for (int j = 0; j < depls.Count; j++)
                    {
                        ds.AddEmptyRow(depls[j].Reference);
                        ds.SetValue(ds.Count - 1, "Deployment", depls.GetCombinedString(j, "ID,Name,Locations.Name", " ", true));
                    }
                }

                sql = new AlfaSql("SolutionInformationFlow", "Name,FromOwner,From,ToOwner,To,Base", "");
                // Deleted = 1 selects the flows that the project removes.
                sql.Where = "(AND Project Contains '" + projRef + "' Deleted = 1)";
                apps = Cntx.GetDataSet(sql);

                ArchitecturePlanManager.ReviseConnectionDataSet(Cntx, apps);
                for (int i = 0; i < apps.Count; i++)
                {
                    // Collects the flow's two owners and its base. A flow with none of these is
                    // skipped, and ContainsOR matches deployments of any of them.
                    refs.Clear();
                    refs.Adjoin(apps.GetReference(i, "FromOwner"));
                    refs.Adjoin(apps.GetReference(i, "ToOwner"));
                    refs.Adjoin(apps.GetReference(i, "Base"));
                    if (refs.Count == 0)
                        continue;
                    sql = new AlfaSql("Deployment", "ID,Name,Locations.Name", "");
                    sql.Where = "Object ContainsOR '" + refs.ToCommaString() + "'";
                    AlfaDataSet depls = Cntx.GetDataSet(sql);
                    if (depls.Count == 0)
                        continue;
                    ds.AddEmptyRow();
                    string str = apps.GetString(i, "Name");
                    str = string.Format(SolTr.Translate("Information flow version {0} is planned to retire"), str);
                    ds.SetValue(ds.Count - 1, "Category", str);
                    for (int j = 0; j < depls.Count; j++)
                    {
                        ds.AddEmptyRow(depls[j].Reference);
                        ds.SetValue(ds.Count - 1, "Deployment", depls.GetCombinedString(j, "ID,Name,Locations.Name", " ", true));
                    }
                }

                sql = new AlfaSql("SolutionApplication", "Name,Version,Base", "Name,Version");
                // Non-deleted records with a Base are the project's new versions of existing
                // items. Their deployments are found through the base.
                sql.Where = "(AND Project Contains '" + projRef + "' (OR Deleted IS NULL Deleted = 0) Base IS NOT NULL)";
                apps = Cntx.GetDataSet(sql);

                for (int i = 0; i < apps.Count; i++)
                {
                    sql = new AlfaSql("Deployment", "ID,Name,Locations.Name", "");
                    sql.Where = "Object Contains '" + (apps.GetReference(i, "Base"))?.ToString() + "'";
                    AlfaDataSet depls = Cntx.GetDataSet(sql);
                    if (depls.Count == 0)
                        continue;
                    ds.AddEmptyRow();
                    string str = apps.GetCombinedString(i, "Name,Version", " ", true);
                    str = string.Format(SolTr.Translate("A new application version {0} is planned"), str);
                    ds.SetValue(ds.Count - 1, "Category", str);
                    for (int j = 0; j < depls.Count; j++)
                    {
                        ds.AddEmptyRow(depls[j].Reference);
                        ds.SetValue(ds.Count - 1, "Deployment", depls.GetCombinedString(j, "ID,Name,Locations.Name", " ", true));
                    }
                }

                sql = new AlfaSql("SolutionInformationFlow", "Name,FromOwner,From,ToOwner,To,Base", "");
                sql.Where = "(AND Project Contains '" + projRef + "' (OR Deleted IS NULL Deleted = 0) Base IS NOT NULL)";
                apps = Cntx.GetDataSet(sql);
                ArchitecturePlanManager.ReviseConnectionDataSet(Cntx, apps);
                for (int i = 0; i < apps.Count; i++)
                {
                    // Same collection as in the deleted-flow section, now for the flows with a
                    // base.
                    refs.Clear();
                    refs.Adjoin(apps.GetReference(i, "FromOwner"));
                    refs.Adjoin(apps.GetReference(i, "ToOwner"));
                    refs.Adjoin(apps.GetReference(i, "Base"));
                    if (refs.Count == 0)
                        continue;
                    sql = new AlfaSql("Deployment", "ID,Name,Locations.Name", "");
                    sql.Where = "Object ContainsOR '" + refs.ToCommaString() + "'";
                    AlfaDataSet depls = Cntx.GetDataSet(sql);
                    if (depls.Count == 0)
                        continue;
                    ds.AddEmptyRow();
                    string str = apps.GetString(i, "Name");
                    str = string.Format(SolTr.Translate("A new information flow version {0} is planned"), str);
                    ds.SetValue(ds.Count - 1, "Category", str);
                    for (int j = 0; j < depls.Count; j++)
                    {
                        ds.AddEmptyRow(depls[j].Reference);
                        ds.SetValue(ds.Count - 1, "Deployment", depls.GetCombinedString(j, "ID,Name,Locations.Name", " ", true));
                    }
                }

                // Column infos by index 0 and 1 follow the order in which the columns were added,
                // with widths 30 and 70.
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Category"), 0, 30);
                ds.Info.CreateColInfo(SolTr.Translate("Deployment"), 1, 70);
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }


        #endregion
    }
}
