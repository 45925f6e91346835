/*
 * Builds the tree data set for a report of projects that affect architecture elements connected to
 * the base object. OnGetData reads the ShowBy setting from the context. Depending on it, the
 * report covers either the elements owned by the base object (ICT objects plus the applications
 * attached to them) or the applications in business support links to it. It adds a parent row per
 * element that has projects and a sub-row per project. Project queries are limited by the user's
 * mandate mask, and an exception is stored on the presentation object's error state instead of
 * being thrown.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_PRJ_AffectedReport : AlfaExecutable
    {
        #region Метод Обработчик

        /*========================================================
         *
         *                          OnGetData
         *
        ========================================================*/
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so an early return, an unmatched ShowBy value or an exception
                // leaves no data set behind.
                anObject.DataSet = null;
                string showBy = Cntx.GetStrValue(anObject.ContextReference, "ShowBy");
                // ShowBy is compared against exact literal strings; any other value produces no
                // data set.
                if (showBy == "By Owned Architecture Elements")
                {
                    AlfaDataSet result = Cntx.CreateDataSet("", "");
                    result.IsTree = true;
                    result.AddColumn("Object", AlfaValueType.String, false);
                    result.AddColumn("ObjectType", AlfaValueType.String, false);
                    result.AddColumn("Project", AlfaValueType.String, false);
                    result.AddColumn("Status", AlfaValueType.String, false);
                    result.AddColumn("StartDate", AlfaValueType.DateTime, false);
                    result.AddColumn("EndDate", AlfaValueType.DateTime, false);

                    int ictObjectClassId = Cntx.GetClassId("ICTObject");
                    int applicationClassId = Cntx.GetClassId("Application");
                    // Selects ICT objects whose Owner contains the base reference, ordered by
                    // name.
                    AlfaSql sql = new AlfaSql("ICTObject", "Name,StartDate,EndDate", "Name");
                    sql.Where = "Owner CONTAINS '" + anObject.BaseReference + "'";
                    AlfaDataSet allObjects1 = Cntx.GetDataSet(sql);
                    // Without owned ICT objects there are no applications to look for either, so
                    // the report stays empty.
                    if (allObjects1.Count == 0)
                    {
                        return;
                    }
                    // A Version column is added so the ICT rows line up with the application rows,
                    // which have one, when the two sets are merged below.
                    allObjects1.AddColumn("Version", AlfaValueType.String, false);
                    sql = new AlfaSql("Application", "Name,StartDate,EndDate,Version", "Name,Version");
                    // Applications attached to any owned ICT object. After the merge, the set
                    // holds both kinds of element.
                    sql.Where = "ICTObject CONTAINSOR '" + allObjects1.GetRowsReferences().ToCommaString() + "'";
                    AlfaDataSet allObjects2 = Cntx.GetDataSet(sql);
                    allObjects2.AddDataSet(allObjects1, true);

                    string sTXTObjTypeName = SolTr.Translate("ICT Object");
                    string sTXTAppTypeName = SolTr.Translate("Application");

                    for (int i = 0; i < allObjects2.Count; i++)
                    {
                        // Projects linked to the element through ProjectArch, filtered by the
                        // user's mandates.
                        sql = new AlfaSql("Project", "Project.Name,Project.Number,Project.Status,Project.StartDate,Project.EndDate", "Project.Name");
                        sql.Join = "INNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR";
                        sql.Where = "ProjectArch.Object Contains '" + allObjects2[i].Reference + "'";
                        sql.Mandates = Cntx.UserMandateMask;
                        AlfaDataSet projects = Cntx.GetDataSet(sql);
                        // Elements without visible projects get no row at all.
                        if (projects.Count == 0)
                        {
                            continue;
                        }
                        // Name and number are joined with a space into Project.Name, which the
                        // sub-rows display.
                        projects.JoinColumns("Project.Name,Project.Number", "Project.Name", " ");

                        AlfaReference objRef = allObjects2[i].Reference;
                        AlfaDataSetRow row = result.AddEmptyRow(objRef);
                        int index = result.Rows.Count - 1;
                        result.SetValue(result.Count - 1, "Object", allObjects2.GetCombinedString(i, "Name,Version", " ", true));
                        // The type label is chosen from the reference's class id; an element of
                        // any other class gets no type text.
                        if (objRef.ClassId == ictObjectClassId)
                        {
                            row[result.Columns.IndexOf("ObjectType")].Set(sTXTObjTypeName);
                        }
                        else if (objRef.ClassId == applicationClassId)
                        {
                            row[result.Columns.IndexOf("ObjectType")].Set(sTXTAppTypeName);
                        }

                        // One sub-row per project under the element row, each referencing its
                        // project.
                        for (int k = 0; k < projects.Count; k++)
                        {
                            AlfaDataSetRow childRow = row.CreateSubRow();
                            childRow.Reference = projects[k].Reference;
                            childRow[result.Columns.IndexOf("Project")].Set(projects.GetString(k, "Project.Name"));
                            childRow[result.Columns.IndexOf("Status")].Set(projects.GetValue(k, "Project.Status"));
                            childRow[result.Columns.IndexOf("StartDate")].Set(projects.GetDate(k, "Project.StartDate"));
                            childRow[result.Columns.IndexOf("EndDate")].Set(projects.GetDate(k, "Project.EndDate"));
                        }

                        // Expanded so the project sub-rows show without user action.
                        result.ExpandRow(index);
                    }

                    // Column headers are translated; the last argument is the column width.
                    result.Info = new AlfaDataSetInfo();
                    result.Info.CreateColInfo(SolTr.Translate("Architecture Element"), result.Columns.IndexOf("Object"), 35);
                    result.Info.CreateColInfo(SolTr.Translate("Type"), result.Columns.IndexOf("ObjectType"), 10);
                    result.Info.CreateColInfo(SolTr.Translate("Project"), result.Columns.IndexOf("Project"), 35);
                    result.Info.CreateColInfo(SolTr.Translate("Status"), result.Columns.IndexOf("Status"), 10);
                    result.Info.CreateColInfo(SolTr.Translate("Start Date"), result.Columns.IndexOf("StartDate"), 10);
                    result.Info.CreateColInfo(SolTr.Translate("End Date"), result.Columns.IndexOf("EndDate"), 10);

                    anObject.DataSet = result;
                }
                else if (showBy == "By Business Supports")
                {
                    AlfaDataSet result = Cntx.CreateDataSet("", "");
                    result.IsTree = true;
                    result.AddColumn("Application", AlfaValueType.String, false);
                    result.AddColumn("Process", AlfaValueType.String, false);
                    result.AddColumn("Project", AlfaValueType.String, false);
                    result.AddColumn("Status", AlfaValueType.String, false);
                    result.AddColumn("StartDate", AlfaValueType.DateTime, false);
                    result.AddColumn("EndDate", AlfaValueType.DateTime, false);

                    Cntx.GetClassId("BusinessSupport");
                    Cntx.GetClassId("Application");
                    // Business support links whose YObject contains the base reference. Object is
                    // the application and XObject.Name is the business process.
                    AlfaSql sql = new AlfaSql("BusinessSupport", "Object,XObject.Name");
                    sql.Where = " YObject contains '" + anObject.BaseReference + "'";
                    AlfaDataSet bpAppAssos = Cntx.GetDataSet(sql);

                    // Distinct application references are loaded once, with name and version.
                    AlfaRefArray appRefs = bpAppAssos.GetColumnRefArray("Object");
                    appRefs.RemoveDuplications();
                    AlfaDataSet appDs = Cntx.GetDataSet(appRefs, "Name,Version", "");
                    // appRefs is replaced by the row references of appDs, so an index into it is
                    // also a row index of appDs.
                    appRefs = appDs.GetRowsReferences();

                    for (int i = 0; i < bpAppAssos.Count; i++)
                    {
                        AlfaReference appRef = bpAppAssos.GetReference(i, "Object");
                        // This is -1 when the application is not in appDs, and the Application
                        // cell is then left empty.
                        int appIndex = appRefs.IndexOf(appRef);

                        sql = new AlfaSql("Project", "Project.Name,Project.Number,Project.Status,Project.StartDate,Project.EndDate", "Project.Name");
                        sql.Join = "INNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR";
                        sql.Where = "ProjectArch.Object Contains '" + appRef + "'";
                        sql.Mandates = Cntx.UserMandateMask;
                        AlfaDataSet projects = Cntx.GetDataSet(sql);
                        if (projects.Count == 0)
                        {
                            continue;
                        }
                        projects.JoinColumns("Project.Name,Project.Number", "Project.Name", " ");

                        // One row per business support link, so an application supporting several
                        // processes appears once per process. The row refers to the link, not to
                        // the application.
                        AlfaDataSetRow row = result.AddEmptyRow(bpAppAssos[i].Reference);
                        int index = result.Rows.Count - 1;

                        if (appIndex > -1)
                        {
                            result.SetValue(result.Count - 1, "Application", appDs.GetCombinedString(appIndex, "Name,Version", " ", true));
                        }
                        result.SetValue(result.Count - 1, "Process", bpAppAssos.GetString(i, "XObject.Name"));
                        

                        for (int k = 0; k < projects.Count; k++)
                        {
                            AlfaDataSetRow childRow = row.CreateSubRow();
                            childRow.Reference = projects[k].Reference;
                            childRow[result.Columns.IndexOf("Project")].Set(projects.GetString(k, "Project.Name"));
                            childRow[result.Columns.IndexOf("Status")].Set(projects.GetValue(k, "Project.Status"));
                            childRow[result.Columns.IndexOf("StartDate")].Set(projects.GetDate(k, "Project.StartDate"));
                            childRow[result.Columns.IndexOf("EndDate")].Set(projects.GetDate(k, "Project.EndDate"));
                        }

                        // Expanded so the project sub-rows show without user action.
                        result.ExpandRow(index);
                    }

                    result.Info = new AlfaDataSetInfo();
                    result.Info.CreateColInfo(SolTr.Translate("Application"), result.Columns.IndexOf("Application"), 35);
                    result.Info.CreateColInfo(SolTr.Translate("Business Process"), result.Columns.IndexOf("Process"), 35);
                    result.Info.CreateColInfo(SolTr.Translate("Project"), result.Columns.IndexOf("Project"), 35);
                    result.Info.CreateColInfo(SolTr.Translate("Status"), result.Columns.IndexOf("Status"), 10);
                    result.Info.CreateColInfo(SolTr.Translate("Start Date"), result.Columns.IndexOf("StartDate"), 10);
                    result.Info.CreateColInfo(SolTr.Translate("End Date"), result.Columns.IndexOf("EndDate"), 10);

                    anObject.DataSet = result;
                }
            }
            catch (Exception Ex)
            {
                // The exception is recorded on the presentation object instead of being rethrown,
                // and DataSet stays null.
                anObject.ErrorState.Set(Ex, AppError.Error);
            }
        }

        #endregion
    }
}
