/*
 * Builds a check-in report for one solution as a two-column data set (Category, Comments) whose
 * rows point back at the objects they describe. The method first loads each solution-scoped class
 * filtered by the solution reference. It then validates every object, adding red error rows and
 * yellow update warnings, and sets the report's Tag to false for the findings treated as errors.
 * When other solution references are supplied, it appends highlighted section headers. Under them
 * it uses raw SQL, run chunk by chunk over those solutions, to flag plans that collide with this
 * solution's retirements, ICT objects and production dates.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;
using MibeNor;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace ITPlanSolution
{
    public partial class ArchitecturePlanManager
    {
        /// <summary>
        /// Returns the filled report. aSolRef is the solution being checked in, and aSolRefs are
        /// the solutions it is compared with in the second half. Tag starts true and is only ever
        /// set false, so after the call it tells whether any error check failed. When aSolRefs is
        /// empty, only the validation part runs.
        /// </summary>
        public static AlfaDataSet SolutionCheckInReport(IAlfaContext aCntx, AlfaReference aSolRef, AlfaRefArray aSolRefs)
        {
            // Splits aSolRefs into a list of reference arrays using GetStepRange(). Each
            // cross-solution query below then runs once per array and the partial results are
            // merged, so no single generated IN list covers the whole set.
            List<AlfaRefArray> lSolRefArrays = SplitRefArray(aSolRefs, GetStepRange());
            // Compared with a supported object's ClassId to decide whether a business-support date
            // conflict, or a retired inventory application, clears Tag.
            int nApplicationClassId = aCntx.GetClassId("Application");
            int nSolutionApplicationClassId = aCntx.GetClassId("SolutionApplication");
            int nComponentClassId = aCntx.GetClassId("Component");
            // Name of the retired object state. It is compared with ObjectState strings in the
            // business-support sections and embedded in SQL as a state filter for inventory
            // endpoints.
            string sRetired = ObjectStateManager.GetRetiredStateName(aCntx);
            // A null name becomes an empty string, then quotes are doubled so the value can sit
            // inside a SQL string literal. For example, a name with one apostrophe carries two in
            // the SQL text.
            string sRetiredSql = (sRetired ?? string.Empty).Replace("'", "''");
            // The solution reference as text, quote-doubled the same way. It fills the PROJECT =
            // '...' conditions of the hand-written SQL further down.
            string sSolRefSql = Convert.ToString(aSolRef).Replace("'", "''");

            // As-is ICT objects of this solution. A planned application or component naming an
            // ICTObject outside this set is reported as an error, and the set is also handed to
            // the helper for devices and platforms.
            AlfaRefArray aCheckInInventoryRefs = GetAsIsICTObjects(aCntx, aSolRef);

            // Each query below selects only the columns the checks read and is scoped to the
            // solution through its Project field. Deleted marks an object the solution retires,
            // Updating one that changes the existing object named in Base, and Dirty together with
            // Updating triggers an update warning.
            AlfaSql asql = new AlfaSql("SolutionApplication", "Name,Version,Variant,Base,Deleted,Updating,Dirty,StartDate,EndDate,ICTObject", "Name,Version");
            asql.Where = "Project Contains '" + aSolRef + "'";
            AlfaDataSet dsSolutionApplications = aCntx.GetDataSet(asql);

            asql = new AlfaSql("SolutionComponent", "Name,Version,Base,Deleted,Updating,Dirty,StartDate,EndDate,ICTObject", "Name,Version");
            asql.Where = "Project Contains '" + aSolRef + "'";
            AlfaDataSet dsSolutionComponents = aCntx.GetDataSet(asql);

            // Flows load FromOwner/ToOwner and From/To so their endpoints can be resolved, which
            // the call below relies on.
            asql = new AlfaSql("SolutionInformationFlow", "Name,Base,Deleted,Updating,Dirty,FromOwner,ToOwner,From,To,StartDate,EndDate", "");
            asql.Where = "Project Contains '" + aSolRef + "'";
            AlfaDataSet dsSolutionInformationFlows = aCntx.GetDataSet(asql);
            //Fill the From and To colums BaseRefs in memory, we need it for validation
            ReviseConnectionDataSet(aCntx, dsSolutionInformationFlows);

            // Business data rows need only Name and Version, because the unique-key check is the
            // only test they go through.
            asql = new AlfaSql("SolutionBusinessData", "Name,Version", "");
            asql.Where = "Project Contains '" + aSolRef + "'";
            AlfaDataSet dsSolutionBusinessDatas = aCntx.GetDataSet(asql);

            // Business supports load ObjectState and the names of XObject and YObject through
            // dotted paths. Object is the supporting inventory object, resolved later through
            // dsInventoryAfter.
            asql = new AlfaSql("SolutionBusinessSupport", "ObjectState,Base,Deleted,Updating,Dirty,Object,XObject.Name,YObject.Name,StartDate,EndDate", "");
            asql.Where = "Project Contains '" + aSolRef + "'";
            AlfaDataSet dsSolutionBusinessSupports = aCntx.GetDataSet(asql);

            // Peripherals carry no ICTObject column, and their helper call below gets null in
            // place of the as-is set.
            asql = new AlfaSql("SolutionPeripheral", "Name,Version,Base,Deleted,Updating,Dirty,StartDate,EndDate", "Name,Version");
            asql.Where = "Project Contains '" + aSolRef + "'";
            AlfaDataSet dsSolutionPeripherals = aCntx.GetDataSet(asql);

            // Devices and standard platforms include ICTObject, and their helper calls receive
            // aCheckInInventoryRefs.
            asql = new AlfaSql("SolutionDevice", "Name,Version,Base,Deleted,Updating,Dirty,StartDate,EndDate,ICTObject", "Name,Version");
            asql.Where = "Project Contains '" + aSolRef + "'";
            AlfaDataSet dsSolutionDevices = aCntx.GetDataSet(asql);

            asql = new AlfaSql("SolutionStandardPlatform", "Name,Version,Base,Deleted,Updating,Dirty,StartDate,EndDate,ICTObject", "Name,Version");
            asql.Where = "Project Contains '" + aSolRef + "'";
            AlfaDataSet dsSolutionStandardPlatforms = aCntx.GetDataSet(asql);


            AlfaDataSet dsSolutionAfter = aCntx.GetDataSet(aSolRefs, "Name", "");

            // Report rows hold a short Category text and a long Comments text. Tag true means no
            // error has been recorded yet; yellow update warnings never change it.
            AlfaDataSet dsReport = aCntx.CreateDataSet("", "");
            dsReport.Tag = true;
            dsReport.AddColumn("Category", AlfaValueType.String, false);
            dsReport.AddColumn("Comments", AlfaValueType.Text, false);
            dsReport.Info = new AlfaDataSetInfo();
            // Captions go through SolTr.Translate, and indexes 0 and 1 follow the AddColumn order
            // above.
            dsReport.Info.CreateColInfo(SolTr.Translate("Category"), 0, 30);
            dsReport.Info.CreateColInfo(SolTr.Translate("Comments"), 1, 70);


            // Style for the section header rows appended after validation.
            AlfaDataSetRowInfo rowInfoHighLight = DSStyle.GetCategoryInfo(dsReport);
            // sText and tdsRow are scratch values reused throughout. Each AddEmptyRow result goes
            // into tdsRow, and values are written to dsReport.Count - 1, the row just appended.
            string sText = "";
            AlfaDataSetRow tdsRow = null;

            // Validation pass for planned applications. A retired (Deleted) one only needs an end
            // date. A planned one needs both dates, an as-is ICT object if it names one, and a
            // unique inventory key, and it gets a yellow warning when it updates and is Dirty.
            // Each failed check adds its own row. For example, missing both dates plus an
            // out-of-scope ICT object gives two red rows for one application.
            for (int i = 0; i < dsSolutionApplications.Count; i++)
            {
                // DateTime.MinValue is treated as an unset date everywhere in this method.
                DateTime dtStart = dsSolutionApplications.GetDate(i, "StartDate");
                DateTime dtEnd = dsSolutionApplications.GetDate(i, "EndDate");

                if (dsSolutionApplications.GetBool(i, "Deleted"))
                {
                    if (dtEnd == DateTime.MinValue)
                    {
                        // Tag goes false as soon as an error row like this one is added. No line
                        // sets it back to true.
                        dsReport.Tag = false;
                        // The row is created with the application's reference so the report entry
                        // points back at the offending object.
                        tdsRow = dsReport.AddEmptyRow(dsSolutionApplications[i].Reference);
                        tdsRow.RowInfo = DSStyle.RedInfo;
                        // Category shows name and version joined by a space.
                        sText = dsSolutionApplications.GetCombinedString(i, "Name,Version", " ", true);
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        sText = SolTr.Translate("You must define an end date for the retired application.");
                        dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                    }
                }
                else
                {
                    // A planned application fails when either date is unset. For example, a start
                    // date with no end date still produces this row.
                    if (dtStart == DateTime.MinValue || dtEnd == DateTime.MinValue)
                    {
                        dsReport.Tag = false;
                        tdsRow = dsReport.AddEmptyRow(dsSolutionApplications[i].Reference);
                        tdsRow.RowInfo = DSStyle.RedInfo;
                        sText = dsSolutionApplications.GetCombinedString(i, "Name,Version", " ", true);
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        sText = SolTr.Translate("Start and end dates must be defined for the planned application.");
                        dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                    }

                    // An empty ICTObject skips this check; only a set reference that is missing
                    // from aCheckInInventoryRefs counts as an error.
                    AlfaReference ictObject = dsSolutionApplications.GetReference(i, "ICTObject");
                    if (!ictObject.IsEmpty && (!aCheckInInventoryRefs.Contains(ictObject)))
                    {
                        dsReport.Tag = false;
                        tdsRow = dsReport.AddEmptyRow(dsSolutionApplications[i].Reference);
                        tdsRow.RowInfo = DSStyle.RedInfo;
                        sText = dsSolutionApplications.GetCombinedString(i, "Name,Version", " ", true);
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        sText = SolTr.Translate("The ICT object referenced by the planned application is not part of the project's as-is architecture. You must first add the ICT object to the project's as-is architecture.");
                        dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                    }

                    // Base names the inventory object this row updates. It is read regardless of
                    // Updating but only used when Updating is true.
                    bool bUpdatingObject = dsSolutionApplications.GetBool(i, "Updating");
                    AlfaReference orgRef = dsSolutionApplications.GetReference(i, "Base");

                    // CheckInventoryUniqueKey signals a violation by throwing. The exception
                    // message becomes the Comments text and the loop moves on. When updating, the
                    // base object is passed as well.
                    try
                    {
                        if (bUpdatingObject)
                        {
                            CheckInventoryUniqueKey(aCntx, "Application", dsSolutionApplications[i].Reference, orgRef);
                        }
                        else
                        {
                            CheckInventoryUniqueKey(aCntx, "Application", dsSolutionApplications[i].Reference);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A unique-key failure also counts as an error and clears Tag.
                        dsReport.Tag = false;
                        tdsRow = dsReport.AddEmptyRow(dsSolutionApplications[i].Reference);
                        tdsRow.RowInfo = DSStyle.RedInfo;
                        sText = dsSolutionApplications.GetCombinedString(i, "Name,Version", " ", true);
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        dsReport.SetValue(dsReport.Count - 1, "Comments", ex.Message);
                    }
                    // An updating object that is also Dirty gets a yellow row whose text comes
                    // from GetUpdateWarningMessage for its base; Tag is left unchanged.
                    if (bUpdatingObject && dsSolutionApplications.GetBool(i, "Dirty"))
                    {
                        tdsRow = dsReport.AddEmptyRow(dsSolutionApplications[i].Reference);
                        tdsRow.RowInfo = DSStyle.YellowInfo;
                        sText = dsSolutionApplications.GetCombinedString(i, "Name,Version", " ", true);
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        sText = GetUpdateWarningMessage(aCntx, orgRef);
                        dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                    }
                }
            }

            // Same checks as for applications, applied to planned components with component
            // wording and the Component inventory class.
            for (int i = 0; i < dsSolutionComponents.Count; i++)
            {
                DateTime dtStart = dsSolutionComponents.GetDate(i, "StartDate");
                DateTime dtEnd = dsSolutionComponents.GetDate(i, "EndDate");

                if (dsSolutionComponents.GetBool(i, "Deleted"))
                {
                    if (dtEnd == DateTime.MinValue)
                    {
                        dsReport.Tag = false;
                        tdsRow = dsReport.AddEmptyRow(dsSolutionComponents[i].Reference);
                        tdsRow.RowInfo = DSStyle.RedInfo;
                        sText = dsSolutionComponents.GetCombinedString(i, "Name,Version", " ", true);
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        sText = SolTr.Translate("You must define an end date for the retired component.");
                        dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                    }
                }
                else
                {
                    if (dtStart == DateTime.MinValue || dtEnd == DateTime.MinValue)
                    {
                        dsReport.Tag = false;
                        tdsRow = dsReport.AddEmptyRow(dsSolutionComponents[i].Reference);
                        tdsRow.RowInfo = DSStyle.RedInfo;
                        sText = dsSolutionComponents.GetCombinedString(i, "Name,Version", " ", true);
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        sText = SolTr.Translate("Start and end dates must be defined for the planned component.");
                        dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                    }

                    // Same rule as for applications: only a set ICTObject outside the as-is set is
                    // an error.
                    AlfaReference ictObject = dsSolutionComponents.GetReference(i, "ICTObject");
                    if (!ictObject.IsEmpty && (!aCheckInInventoryRefs.Contains(ictObject)))
                    {
                        dsReport.Tag = false;
                        tdsRow = dsReport.AddEmptyRow(dsSolutionComponents[i].Reference);
                        tdsRow.RowInfo = DSStyle.RedInfo;
                        sText = dsSolutionComponents.GetCombinedString(i, "Name,Version", " ", true);
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        sText = SolTr.Translate("The ICT object is referenced by the planned component and is not part of the project's as-is architecture. You must first add the ICT object to the project's as-is architecture.");
                        dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                    }

                    bool bUpdatingObject = dsSolutionComponents.GetBool(i, "Updating");
                    AlfaReference orgRef = dsSolutionComponents.GetReference(i, "Base");

                    try
                    {
                        if (bUpdatingObject)
                        {
                            CheckInventoryUniqueKey(aCntx, "Component", dsSolutionComponents[i].Reference, orgRef);
                        }
                        else
                        {
                            CheckInventoryUniqueKey(aCntx, "Component", dsSolutionComponents[i].Reference);
                        }
                    }
                    catch (Exception ex)
                    {
                        dsReport.Tag = false;
                        tdsRow = dsReport.AddEmptyRow(dsSolutionComponents[i].Reference);
                        tdsRow.RowInfo = DSStyle.RedInfo;
                        sText = dsSolutionComponents.GetCombinedString(i, "Name,Version", " ", true);
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        dsReport.SetValue(dsReport.Count - 1, "Comments", ex.Message);
                    }
                    if (bUpdatingObject && dsSolutionComponents.GetBool(i, "Dirty"))
                    {
                        tdsRow = dsReport.AddEmptyRow(dsSolutionComponents[i].Reference);
                        tdsRow.RowInfo = DSStyle.YellowInfo;
                        sText = dsSolutionComponents.GetCombinedString(i, "Name,Version", " ", true);
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        sText = GetUpdateWarningMessage(aCntx, orgRef);
                        dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                    }
                }
            }

            //SolutionPeripheral
            CheckSolutionClassForCheckInReport(aCntx, dsSolutionPeripherals, dsReport, "Peripheral", null);
            //SolutionDevice
            CheckSolutionClassForCheckInReport(aCntx, dsSolutionDevices, dsReport, "Device", aCheckInInventoryRefs);
            //SolutionStandardPlatform
            CheckSolutionClassForCheckInReport(aCntx, dsSolutionStandardPlatforms, dsReport, "StandardComponent", aCheckInInventoryRefs);

            // Information flows get only the date checks and the update warning, with no
            // ICT-object or unique-key check. Category shows the flow name alone.
            for (int i = 0; i < dsSolutionInformationFlows.Count; i++)
            {
                DateTime dtStart = dsSolutionInformationFlows.GetDate(i, "StartDate");
                DateTime dtEnd = dsSolutionInformationFlows.GetDate(i, "EndDate");

                // A retired flow only needs an end date, matching the rule for retired
                // applications.
                if (dsSolutionInformationFlows.GetBool(i, "Deleted"))
                {
                    if (dtEnd == DateTime.MinValue)
                    {
                        dsReport.Tag = false;
                        tdsRow = dsReport.AddEmptyRow(dsSolutionInformationFlows[i].Reference);
                        tdsRow.RowInfo = DSStyle.RedInfo;
                        sText = dsSolutionInformationFlows.GetCombinedString(i, "Name", " ", true);
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        sText = SolTr.Translate("You must define an end date for the retired information flow.");
                        dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                    }
                }
                else
                {
                    if (dtStart == DateTime.MinValue || dtEnd == DateTime.MinValue)
                    {
                        dsReport.Tag = false;
                        tdsRow = dsReport.AddEmptyRow(dsSolutionInformationFlows[i].Reference);
                        tdsRow.RowInfo = DSStyle.RedInfo;
                        sText = dsSolutionInformationFlows.GetCombinedString(i, "Name", " ", true);
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        sText = SolTr.Translate("Start and end dates must be defined for the planned information flow.");
                        dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                    }

                    // Base is read only inside this branch because it is needed only for the
                    // warning text.
                    if (dsSolutionInformationFlows.GetBool(i, "Updating") && dsSolutionInformationFlows.GetBool(i, "Dirty"))
                    {
                        AlfaReference orgRef = dsSolutionInformationFlows.GetReference(i, "Base");
                        tdsRow = dsReport.AddEmptyRow(dsSolutionInformationFlows[i].Reference);
                        tdsRow.RowInfo = DSStyle.YellowInfo;
                        sText = dsSolutionInformationFlows.GetCombinedString(i, "Name", " ", true);
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        sText = GetUpdateWarningMessage(aCntx, orgRef);
                        dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                    }
                }
            }

            // Loads the supporting objects of all business supports once, with their names and
            // production dates, and later sections look up a support's Object here by reference. A
            // support whose object is not found (IndexOf gives -1) produces no row in this section
            // or in the later business-support sections.
            AlfaRefArray lRefArray = dsSolutionBusinessSupports.GetColumnRefArray("Object");
            AlfaDataSet dsInventoryAfter = aCntx.GetDataSet(lRefArray, "Name,Version,StartDate,EndDate", "");
            for (int i = 0; i < dsSolutionBusinessSupports.Count; i++)
            {
                // Business supports get no date validation here; only non-deleted supports that
                // are both Updating and Dirty add a yellow warning.
                if (!dsSolutionBusinessSupports.GetBool(i, "Deleted"))
                {
                    if (dsSolutionBusinessSupports.GetBool(i, "Updating"))
                    {
                        if (dsSolutionBusinessSupports.GetBool(i, "Dirty"))
                        {
                            AlfaReference objRef = dsSolutionBusinessSupports.GetReference(i, "Object");
                            int nRow = dsInventoryAfter.Rows.IndexOf(objRef);
                            if (nRow != -1)
                            {
                                AlfaReference orgRef = dsSolutionBusinessSupports.GetReference(i, "Base");
                                tdsRow = dsReport.AddEmptyRow(dsSolutionBusinessSupports[i].Reference);
                                tdsRow.RowInfo = DSStyle.YellowInfo;
                                DateTime dtStart = dsSolutionBusinessSupports.GetDate(i, "StartDate");
                                DateTime dtEnd = dsSolutionBusinessSupports.GetDate(i, "EndDate");
                                sText = dsInventoryAfter.GetCombinedString(nRow, "Name,Version", " ", true);
                                // Category takes the form "object name version/XName/YName
                                // start-end", and each date part is left out when unset.
                                sText += "/" + dsSolutionBusinessSupports.GetCombinedString(i, "XObject.Name,YObject.Name", "/", true);
                                if (dtStart != DateTime.MinValue)
                                    sText += " " + dtStart.ToShortDateString();
                                if (dtEnd != DateTime.MinValue)
                                    sText += "-" + dtEnd.ToShortDateString();
                                dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                                sText = GetUpdateWarningMessage(aCntx, orgRef);
                                dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                            }
                        }


                    }
                }
            }
            
            // Every business data row goes through the unique-key check, whatever its flags, and a
            // thrown message becomes a red error row.
            for (int i = 0; i < dsSolutionBusinessDatas.Count; i++)
            {
                try
                {
                    // Checked against the BusinessData inventory class; unlike updating
                    // applications, no base reference is passed.
                    CheckInventoryUniqueKey(aCntx, "BusinessData", dsSolutionBusinessDatas[i].Reference);
                }
                catch (Exception ex)
                {
                    dsReport.Tag = false;
                    tdsRow = dsReport.AddEmptyRow(dsSolutionBusinessDatas[i].Reference);
                    tdsRow.RowInfo = DSStyle.RedInfo;
                    sText = dsSolutionBusinessDatas.GetCombinedString(i, "Name,Version", " ", true);
                    dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                    dsReport.SetValue(dsReport.Count - 1, "Comments", ex.Message);
                }
            }

            // With no solutions to compare against, the report ends after validation and none of
            // the section headers below are added.
            if (aSolRefs.Count == 0)
            {
                return dsReport;
            }

            // First section: header for the applications this solution retires.
            tdsRow = dsReport.AddEmptyRow();
            tdsRow.RowInfo = rowInfoHighLight;
            dsReport.SetValue(dsReport.Count - 1, "Category", SolTr.Translate("Retired Applications"));

            // Default select expressions carrying the aliases later read back through GetColIndex;
            // renaming an alias breaks those lookups.
            string sPrjName2 = "PRJ.NAME PRJNAME";
            string sXName = "XOBJ.NAME XNAME";
            string sYName = "YOBJ.NAME YNAME";
            string sAppName2 = "SAPP1.NAME APPNAME";
            // For translated data, each name falls back to its culture column. COALESCE returns
            // NAME when it is not null and otherwise the NAME_ column suffixed with DataCulture.
            if (aCntx.ModelSource.IsDataTranslated)
            {
                sPrjName2 = string.Format("COALESCE(PRJ.NAME, PRJ.NAME_{0}) PRJNAME", aCntx.ModelSource.DataCulture);
                sXName = string.Format("COALESCE(XOBJ.NAME, XOBJ.NAME_{0}) XNAME", aCntx.ModelSource.DataCulture);
                sYName = string.Format("COALESCE(YOBJ.NAME, YOBJ.NAME_{0}) YNAME", aCntx.ModelSource.DataCulture);
            }

            // The header above is added regardless, but the queries and rows of this section
            // depend on the solution having applications.
            if (dsSolutionApplications.Count > 0)
            {
                //Information flows to apps deleted in planning
                asql.SQLStatement = "SELECT SAPP2.REFSTR APPREF, {0}, SIF.NAME IFNAME FROM PROJECT PRJ " + "\r\n";
                // Each row pairs a non-deleted information flow of a compared solution with this
                // solution's retired copy SAPP2 (DELETED = 1) of an application. The flow's owner
                // is the shared base, and the flow ends after the end date of SAPP1, a solution
                // application with that base. APPREF is SAPP2's reference, so rows can be grouped
                // per retired application.
                asql.SQLStatement += "INNER JOIN SOLUTIONINFORMATIONFLOW SIF ON SIF.PROJECT = PRJ.REFSTR" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP1 ON (SIF.FROMOWNER = SAPP1.BASE OR SIF.TOOWNER = SAPP1.BASE) AND SIF.ENDDATE > SAPP1.ENDDATE AND (SIF.DELETED IS NULL OR SIF.DELETED = 0)" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP2 ON SAPP2.BASE = SAPP1.BASE AND SAPP2.PROJECT = '{1}' AND SAPP2.DELETED = 1" + "\r\n";
                // {0} receives the project-name expression and {1} the escaped solution reference.
                // lSolRefArrays is handed to ExecuteSqlForHugeWhereProjects, which returns a
                // single data set.
                asql.SQLStatement = string.Format(asql.SQLStatement, sPrjName2, sSolRefSql);
                AlfaDataSet dsSolutionInformationFlowForDeletedApps = ExecuteSqlForHugeWhereProjects(aCntx, asql.SQLStatement, lSolRefArrays);
                // Hashed on APPREF so the per-application loop below fetches matching rows by key.
                dsSolutionInformationFlowForDeletedApps.CreateInternalHash("APPREF");

                //Business support to apps deleted in planning
                asql.SQLStatement = "SELECT SAPP2.REFSTR APPREF, {0}, {1}, {2} FROM PROJECT PRJ " + "\r\n";
                // The four UNION ALL branches differ only in the tables joined for XObject
                // (BUSINESSPROCESS or DOMAIN) and YObject (ORGAUNIT or MARKETPRODUCT); the inner
                // joins keep the branch whose tables hold both objects, which yields XNAME and
                // YNAME. Each branch finds non-deleted supports in compared solutions on an
                // application copy whose base this solution retires, ending after that copy.
                // Placeholders: {0} to {2} are name expressions, {3} the solution reference, {4}
                // one chunk's IN clause.
                asql.SQLStatement += "INNER JOIN SOLUTIONBUSINESSSUPPORT BS ON BS.PROJECT = PRJ.REFSTR" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP1 ON BS.OBJECT = SAPP1.REFSTR AND BS.ENDDATE > SAPP1.ENDDATE AND (BS.DELETED IS NULL OR BS.DELETED = 0)" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP2 ON SAPP2.BASE = SAPP1.BASE AND SAPP2.PROJECT = '{3}' AND SAPP2.DELETED = 1" + "\r\n";
                asql.SQLStatement += "INNER JOIN BUSINESSPROCESS XOBJ ON BS.XOBJECT = XOBJ.REFSTR" + "\r\n";
                asql.SQLStatement += "INNER JOIN ORGAUNIT YOBJ ON BS.YOBJECT = YOBJ.REFSTR" + "\r\n";
                asql.SQLStatement += "WHERE {4}" + "\r\n";
                asql.SQLStatement += "UNION ALL" + "\r\n";
                asql.SQLStatement += "SELECT SAPP2.REFSTR APPREF, {0}, {1}, {2} FROM PROJECT PRJ " + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONBUSINESSSUPPORT BS ON BS.PROJECT = PRJ.REFSTR" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP1 ON BS.OBJECT = SAPP1.REFSTR AND BS.ENDDATE > SAPP1.ENDDATE AND (BS.DELETED IS NULL OR BS.DELETED = 0)" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP2 ON SAPP2.BASE = SAPP1.BASE AND SAPP2.PROJECT = '{3}' AND SAPP2.DELETED = 1" + "\r\n";
                asql.SQLStatement += "INNER JOIN DOMAIN XOBJ ON BS.XOBJECT = XOBJ.REFSTR" + "\r\n";
                asql.SQLStatement += "INNER JOIN ORGAUNIT YOBJ ON BS.YOBJECT = YOBJ.REFSTR" + "\r\n";
                asql.SQLStatement += "WHERE {4}" + "\r\n";
                asql.SQLStatement += "UNION ALL" + "\r\n";
                asql.SQLStatement += "SELECT SAPP2.REFSTR APPREF, {0}, {1}, {2} FROM PROJECT PRJ " + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONBUSINESSSUPPORT BS ON BS.PROJECT = PRJ.REFSTR" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP1 ON BS.OBJECT = SAPP1.REFSTR AND BS.ENDDATE > SAPP1.ENDDATE AND (BS.DELETED IS NULL OR BS.DELETED = 0)" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP2 ON SAPP2.BASE = SAPP1.BASE AND SAPP2.PROJECT = '{3}' AND SAPP2.DELETED = 1" + "\r\n";
                asql.SQLStatement += "INNER JOIN BUSINESSPROCESS XOBJ ON BS.XOBJECT = XOBJ.REFSTR" + "\r\n";
                asql.SQLStatement += "INNER JOIN MARKETPRODUCT YOBJ ON BS.YOBJECT = YOBJ.REFSTR" + "\r\n";
                asql.SQLStatement += "WHERE {4}" + "\r\n";
                asql.SQLStatement += "UNION ALL" + "\r\n";
                asql.SQLStatement += "SELECT SAPP2.REFSTR APPREF, {0}, {1}, {2} FROM PROJECT PRJ " + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONBUSINESSSUPPORT BS ON BS.PROJECT = PRJ.REFSTR" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP1 ON BS.OBJECT = SAPP1.REFSTR AND BS.ENDDATE > SAPP1.ENDDATE AND (BS.DELETED IS NULL OR BS.DELETED = 0)" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP2 ON SAPP2.BASE = SAPP1.BASE AND SAPP2.PROJECT = '{3}' AND SAPP2.DELETED = 1" + "\r\n";
                asql.SQLStatement += "INNER JOIN DOMAIN XOBJ ON BS.XOBJECT = XOBJ.REFSTR" + "\r\n";
                asql.SQLStatement += "INNER JOIN MARKETPRODUCT YOBJ ON BS.YOBJECT = YOBJ.REFSTR" + "\r\n";
                asql.SQLStatement += "WHERE {4}" + "\r\n";

                // Accumulates results across chunks: the first chunk's data set is kept and later
                // ones are appended with AddDataSet.
                AlfaDataSet dsSolutionBusinessSupportForDeletedApps = null;

                for (int i = 0; i < lSolRefArrays.Count; i++)
                {
                    AlfaRefArray aSolRefs1 = lSolRefArrays[i];
                    // Formatted per chunk, so the WHERE clause of every branch lists only that
                    // chunk's solution references.
                    string sSQL = string.Format(asql.SQLStatement, sPrjName2, sXName, sYName, sSolRefSql, AlfaSql.GetSQLStatement_IN("PRJ.REFSTR", aSolRefs1));
                    AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sSQL);
                    if (dsSolutionBusinessSupportForDeletedApps == null)
                    {
                        dsSolutionBusinessSupportForDeletedApps = ds;
                    }
                    else
                    {
                        dsSolutionBusinessSupportForDeletedApps.AddDataSet(ds, false);
                    }
                }

                // Hashed only after all chunks are merged, so lookups see rows from every chunk.
                dsSolutionBusinessSupportForDeletedApps.CreateInternalHash("APPREF");

                // One row per application this solution retires, in the form "name version must
                // retire at date". Its comment lists each compared solution that plans a flow or
                // business support lasting past the retirement. Only when at least one such line
                // exists does the row turn red and receive Comments, and these red rows do not
                // change Tag.
                for (int i = 0; i < dsSolutionApplications.Count; i++)
                {
                    if (dsSolutionApplications.GetBool(i, "Deleted"))
                    {
                        DateTime dtEnd = dsSolutionApplications.GetDate(i, "EndDate");
                        tdsRow = dsReport.AddEmptyRow(dsSolutionApplications[i].Reference);
                        sText = dsSolutionApplications.GetCombinedString(i, "Name,Version", " ", true);
                        // "must retire" is translated on its own, while " at " and the
                        // short-format date are appended untranslated.
                        sText += " " + SolTr.Translate("must retire");
                        if (dtEnd != DateTime.MinValue)
                            sText += " at " + dtEnd.ToShortDateString();
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);

                        StringBuilder sb = new StringBuilder();
                        // Lookup uses the reference's string form, which has to match the
                        // SAPP2.REFSTR value stored in APPREF.
                        AlfaDataSetRowArray arrDSRows = dsSolutionInformationFlowForDeletedApps.GetRowsFromHash("APPREF", dsSolutionApplications[i].Reference.ToString());
                        for (int j = 0; j < arrDSRows.Count; j++)
                        {
                            sText = string.Format(SolTr.Translate("Solution {0} plans a new information flow {1} to retire application."), arrDSRows[j].GetString(dsSolutionInformationFlowForDeletedApps.GetColIndex("PRJNAME"), true), arrDSRows[j].GetString(dsSolutionInformationFlowForDeletedApps.GetColIndex("IFNAME"), true));
                            sb.AppendLine(sText);
                        }
                        arrDSRows = dsSolutionBusinessSupportForDeletedApps.GetRowsFromHash("APPREF", dsSolutionApplications[i].Reference.ToString());
                        for (int j = 0; j < arrDSRows.Count; j++)
                        {
                            sText = string.Format(SolTr.Translate("Solution {0} plans a new business support {1}/{2} to retire application."), arrDSRows[j].GetString(dsSolutionBusinessSupportForDeletedApps.GetColIndex("PRJNAME"), true), arrDSRows[j].GetString(dsSolutionBusinessSupportForDeletedApps.GetColIndex("XNAME"), true), arrDSRows[j].GetString(dsSolutionBusinessSupportForDeletedApps.GetColIndex("YNAME"), true));
                            sb.AppendLine(sText);
                        }
                        // An empty sb means no compared solution depends on the application past
                        // its retirement, so the row keeps the default style.
                        if (sb.Length > 0)
                        {
                            tdsRow.RowInfo = DSStyle.RedInfo;
                            dsReport.SetValue(dsReport.Count - 1, "Comments", sb.ToString());
                        }
                    }
                }
            }

            // Second section: this solution's planned applications and clashes over their ICT
            // objects.
            tdsRow = dsReport.AddEmptyRow();
            tdsRow.RowInfo = rowInfoHighLight;
            dsReport.SetValue(dsReport.Count - 1, "Category", SolTr.Translate("New Applications"));

            if (dsSolutionApplications.Count > 0)
            {
                string sAppName = "SAPP1.NAME APPNAME";
                if (aCntx.ModelSource.IsDataTranslated)
                    sAppName = string.Format("COALESCE(SAPP1.NAME, SAPP1.NAME_{0}) APPNAME", aCntx.ModelSource.DataCulture);

                //Application used by multiple solutions at same time
                asql.SQLStatement = "SELECT SAPP2.REFSTR APPREF, {0}, {1}, SAPP1.VERSION APPVER FROM PROJECT PRJ " + "\r\n";
                // Finds non-deleted applications in compared solutions that point at the same
                // ICTObject as a non-deleted application of this solution. APPREF is this
                // solution's application; APPNAME and APPVER describe the other solution's
                // application.
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP1 ON SAPP1.PROJECT = PRJ.REFSTR AND (SAPP1.DELETED IS NULL OR SAPP1.DELETED = 0) AND SAPP1.ICTOBJECT IS NOT NULL" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP2 ON SAPP2.ICTOBJECT = SAPP1.ICTOBJECT AND SAPP2.PROJECT = '{2}' AND (SAPP2.DELETED IS NULL OR SAPP2.DELETED = 0) AND SAPP1.ICTOBJECT IS NOT NULL" + "\r\n";
                asql.SQLStatement = string.Format(asql.SQLStatement, sPrjName2, sAppName, sSolRefSql);
                // The statement has no chunk filter of its own; lSolRefArrays goes to the helper,
                // as for the retired-application flows.
                AlfaDataSet dsSolutionApplicationForApps = ExecuteSqlForHugeWhereProjects(aCntx, asql.SQLStatement, lSolRefArrays);
                dsSolutionApplicationForApps.CreateInternalHash("APPREF");

                // Every non-deleted application gets a row with its dates. Comments start with New
                // or Updating Application, then add one line per other solution planning the same
                // ICT object, and any such line turns the row red without touching Tag.
                for (int i = 0; i < dsSolutionApplications.Count; i++)
                {
                    if (!dsSolutionApplications.GetBool(i, "Deleted"))
                    {
                        DateTime dtStart = dsSolutionApplications.GetDate(i, "StartDate");
                        DateTime dtEnd = dsSolutionApplications.GetDate(i, "EndDate");

                        tdsRow = dsReport.AddEmptyRow(dsSolutionApplications[i].Reference);
                        sText = dsSolutionApplications.GetCombinedString(i, "Name,Version", " ", true);
                        if (dtStart != DateTime.MinValue)
                            sText += " " + dtStart.ToShortDateString();
                        if (dtEnd != DateTime.MinValue)
                            sText += "-" + dtEnd.ToShortDateString();
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);

                        StringBuilder sb = new StringBuilder();
                        // Updating selects the label: a change to an existing inventory object
                        // rather than a new one.
                        if (dsSolutionApplications.GetBool(i, "Updating"))
                        {
                            sText = SolTr.Translate("Updating Application");
                        }
                        else
                        {
                            sText = SolTr.Translate("New Application");
                        }
                        sb.AppendLine(sText);
                        // Comments are written only inside this check, so an application without
                        // an ICT object shows its Category alone.
                        if (!dsSolutionApplications.GetReference(i, "ICTObject").IsEmpty)
                        {
                            AlfaDataSetRowArray arrDSRows = dsSolutionApplicationForApps.GetRowsFromHash("APPREF", dsSolutionApplications[i].Reference.ToString());
                            for (int j = 0; j < arrDSRows.Count; j++)
                            {
                                // Each matching row names the other solution together with its
                                // application's name and version.
                                sText = string.Format(SolTr.Translate("Solution {0} plans another version for the same ICT object: {1} {2}."), arrDSRows[j].GetString(dsSolutionApplicationForApps.GetColIndex("PRJNAME"), true), arrDSRows[j].GetString(dsSolutionApplicationForApps.GetColIndex("APPNAME"), true), arrDSRows[j].GetString(dsSolutionApplicationForApps.GetColIndex("APPVER"), true));
                                sb.AppendLine(sText);
                                tdsRow.RowInfo = DSStyle.RedInfo;
                            }
                            if (sb.Length > 0)
                                dsReport.SetValue(dsReport.Count - 1, "Comments", sb.ToString());
                        }
                    }
                }
            }

            //SolutionComponents
            CheckNewRetiredSolutionClassForCheckInReport(aCntx, dsSolutionComponents, dsReport, "Component", aSolRef, aSolRefs);
            //SolutionPeripheral
            CheckNewRetiredSolutionClassForCheckInReport(aCntx, dsSolutionPeripherals, dsReport, "Peripheral", aSolRef, aSolRefs);
            //SolutionDevice
            CheckNewRetiredSolutionClassForCheckInReport(aCntx, dsSolutionDevices, dsReport, "Device", aSolRef, aSolRefs);
            //SolutionStandardPlatform
            CheckNewRetiredSolutionClassForCheckInReport(aCntx, dsSolutionStandardPlatforms, dsReport, "StandardPlatform", aSolRef, aSolRefs);

            // Third section: each information flow the solution retires, listed without comment or
            // colour.
            tdsRow = dsReport.AddEmptyRow();
            tdsRow.RowInfo = rowInfoHighLight;
            dsReport.SetValue(dsReport.Count - 1, "Category", SolTr.Translate("Retired Information Flows"));
            for (int i = 0; i < dsSolutionInformationFlows.Count; i++)
            {
                if (dsSolutionInformationFlows.GetBool(i, "Deleted"))
                {
                    DateTime dtEnd = dsSolutionInformationFlows.GetDate(i, "EndDate");
                    tdsRow = dsReport.AddEmptyRow(dsSolutionInformationFlows[i].Reference);
                    // Category uses Name alone, with the end date appended after a hyphen when
                    // set.
                    sText = dsSolutionInformationFlows.GetString(i, "Name");
                    sText += " " + SolTr.Translate("must retire");
                    if (dtEnd != DateTime.MinValue)
                        sText += "-" + dtEnd.ToShortDateString();
                    dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                }
            }

            // Fourth section: this solution's planned flows, checked against retirements in
            // compared solutions and against the lifetimes or states of their endpoints.
            tdsRow = dsReport.AddEmptyRow();
            tdsRow.RowInfo = rowInfoHighLight;
            dsReport.SetValue(dsReport.Count - 1, "Category", SolTr.Translate("New Information Flows"));

            if (dsSolutionInformationFlows.Count > 0)
            {
                //Information flows with updated dates
                string sAppName = "SAPP2.NAME APPNAME";
                if (aCntx.ModelSource.IsDataTranslated)
                    sAppName = string.Format("COALESCE(SAPP2.NAME, SAPP2.NAME_{0}) APPNAME", aCntx.ModelSource.DataCulture);

                // Each branch starts from a non-deleted flow of this solution and one endpoint
                // SAPP1, which is a solution application, inventory application, solution
                // component or inventory component. It then finds a deleted copy SAPP2 in a
                // compared solution that shares the endpoint's base and ends before the flow. An
                // inventory object is its own base, so SAPP2.BASE is matched to SAPP1.REFSTR
                // there. {2} is the chunk's IN clause on PRJ.REFSTR and {3} the solution
                // reference, the reverse of the business-support query's order.
                asql.SQLStatement = "SELECT SIF.REFSTR IFREF, {0}, {1}, SAPP2.VERSION APPVER FROM SOLUTIONINFORMATIONFLOW SIF" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP1 ON (SIF.FROMOWNER = SAPP1.REFSTR OR SIF.TOOWNER = SAPP1.REFSTR)" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP2 ON SAPP2.BASE = SAPP1.BASE AND SAPP2.DELETED = 1 AND SIF.ENDDATE > SAPP2.ENDDATE" + "\r\n";
                asql.SQLStatement += "INNER JOIN PROJECT PRJ ON SAPP2.PROJECT = PRJ.REFSTR AND {2}" + "\r\n";
                asql.SQLStatement += "WHERE SIF.PROJECT = '{3}' AND (SIF.DELETED IS NULL OR SIF.DELETED = 0)" + "\r\n";
                asql.SQLStatement += "UNION ALL" + "\r\n";
                asql.SQLStatement += "SELECT SIF.REFSTR IFREF, {0}, {1}, SAPP2.VERSION APPVER FROM SOLUTIONINFORMATIONFLOW SIF" + "\r\n";
                asql.SQLStatement += "INNER JOIN APPLICATION SAPP1 ON (SIF.FROMOWNER = SAPP1.REFSTR OR SIF.TOOWNER = SAPP1.REFSTR)" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP2 ON SAPP2.BASE = SAPP1.REFSTR AND SAPP2.DELETED = 1 AND SIF.ENDDATE > SAPP2.ENDDATE" + "\r\n";
                asql.SQLStatement += "INNER JOIN PROJECT PRJ ON SAPP2.PROJECT = PRJ.REFSTR AND {2}" + "\r\n";
                asql.SQLStatement += "WHERE SIF.PROJECT = '{3}' AND (SIF.DELETED IS NULL OR SIF.DELETED = 0)" + "\r\n";
                asql.SQLStatement += "UNION ALL" + "\r\n";
                asql.SQLStatement += "SELECT SIF.REFSTR IFREF, {0}, {1}, SAPP2.VERSION APPVER FROM SOLUTIONINFORMATIONFLOW SIF" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONCOMPONENT SAPP1 ON (SIF.FROMOWNER = SAPP1.REFSTR OR SIF.TOOWNER = SAPP1.REFSTR)" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONCOMPONENT SAPP2 ON SAPP2.BASE = SAPP1.BASE AND SAPP2.DELETED = 1 AND SIF.ENDDATE > SAPP2.ENDDATE" + "\r\n";
                asql.SQLStatement += "INNER JOIN PROJECT PRJ ON SAPP2.PROJECT = PRJ.REFSTR AND {2}" + "\r\n";
                asql.SQLStatement += "WHERE SIF.PROJECT = '{3}' AND (SIF.DELETED IS NULL OR SIF.DELETED = 0)" + "\r\n";
                asql.SQLStatement += "UNION ALL" + "\r\n";
                asql.SQLStatement += "SELECT SIF.REFSTR IFREF, {0}, {1}, SAPP2.VERSION APPVER FROM SOLUTIONINFORMATIONFLOW SIF" + "\r\n";
                asql.SQLStatement += "INNER JOIN COMPONENT SAPP1 ON (SIF.FROMOWNER = SAPP1.REFSTR OR SIF.TOOWNER = SAPP1.REFSTR)" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONCOMPONENT SAPP2 ON SAPP2.BASE = SAPP1.REFSTR AND SAPP2.DELETED = 1 AND SIF.ENDDATE > SAPP2.ENDDATE" + "\r\n";
                asql.SQLStatement += "INNER JOIN PROJECT PRJ ON SAPP2.PROJECT = PRJ.REFSTR AND {2}" + "\r\n";
                asql.SQLStatement += "WHERE SIF.PROJECT = '{3}' AND (SIF.DELETED IS NULL OR SIF.DELETED = 0)" + "\r\n";

                AlfaDataSet dsSolutionInformationFlowForUpdatedApps = null;

                for (int i = 0; i < lSolRefArrays.Count; i++)
                {
                    AlfaRefArray aSolRefs1 = lSolRefArrays[i];
                    string sSQL = string.Format(asql.SQLStatement, sPrjName2, sAppName, AlfaSql.GetSQLStatement_IN("PRJ.REFSTR", aSolRefs1), sSolRefSql);

                    AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sSQL);
                    if (dsSolutionInformationFlowForUpdatedApps == null)
                    {
                        dsSolutionInformationFlowForUpdatedApps = ds;
                    }
                    else
                    {
                        dsSolutionInformationFlowForUpdatedApps.AddDataSet(ds, false);
                    }
                }

                // Hashed on IFREF, the flow reference, for the per-flow loop below.
                dsSolutionInformationFlowForUpdatedApps.CreateInternalHash("IFREF");

                //We need retired info flows in inventory to determine if new info flows are attached to them or not
                asql.SQLStatement = "SELECT SIF.REFSTR IFREF FROM SOLUTIONINFORMATIONFLOW SIF" + "\r\n";
                // Five branches, one per endpoint table, each returning a flow of this solution
                // whose endpoint's production window does not overlap the flow's: the endpoint
                // ends before the flow starts, or starts after it ends. For inventory
                // applications, components and peripherals, a retired ObjectState also counts. For
                // example, an endpoint ending the day before the flow's start date matches the
                // first condition.
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP1 ON (SIF.FROMOWNER = SAPP1.REFSTR OR SIF.TOOWNER = SAPP1.REFSTR)" + "\r\n";
                asql.SQLStatement += "WHERE SIF.PROJECT = '{0}' AND (SIF.DELETED IS NULL OR SIF.DELETED = 0) AND (SAPP1.ENDDATE < SIF.STARTDATE OR SAPP1.STARTDATE > SIF.ENDDATE)" + "\r\n";
                asql.SQLStatement += "UNION ALL" + "\r\n";
                asql.SQLStatement += "SELECT SIF.REFSTR IFREF FROM SOLUTIONINFORMATIONFLOW SIF" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONCOMPONENT SAPP1 ON (SIF.FROMOWNER = SAPP1.REFSTR OR SIF.TOOWNER = SAPP1.REFSTR)" + "\r\n";
                asql.SQLStatement += "WHERE SIF.PROJECT = '{0}' AND (SIF.DELETED IS NULL OR SIF.DELETED = 0) AND (SAPP1.ENDDATE < SIF.STARTDATE OR SAPP1.STARTDATE > SIF.ENDDATE)" + "\r\n";
                asql.SQLStatement += "UNION ALL" + "\r\n";
                asql.SQLStatement += "SELECT SIF.REFSTR IFREF FROM SOLUTIONINFORMATIONFLOW SIF" + "\r\n";
                asql.SQLStatement += "INNER JOIN APPLICATION SAPP1 ON (SIF.FROMOWNER = SAPP1.REFSTR OR SIF.TOOWNER = SAPP1.REFSTR)" + "\r\n";
                asql.SQLStatement += "WHERE SIF.PROJECT = '{0}' AND (SIF.DELETED IS NULL OR SIF.DELETED = 0) AND (SAPP1.ENDDATE < SIF.STARTDATE OR SAPP1.STARTDATE > SIF.ENDDATE OR SAPP1.OBJECTSTATE = N'{1}')" + "\r\n";
                asql.SQLStatement += "UNION ALL" + "\r\n";
                asql.SQLStatement += "SELECT SIF.REFSTR IFREF FROM SOLUTIONINFORMATIONFLOW SIF" + "\r\n";
                asql.SQLStatement += "INNER JOIN COMPONENT SAPP1 ON (SIF.FROMOWNER = SAPP1.REFSTR OR SIF.TOOWNER = SAPP1.REFSTR)" + "\r\n";
                asql.SQLStatement += "WHERE SIF.PROJECT = '{0}' AND (SIF.DELETED IS NULL OR SIF.DELETED = 0) AND (SAPP1.ENDDATE < SIF.STARTDATE OR SAPP1.STARTDATE > SIF.ENDDATE OR SAPP1.OBJECTSTATE = N'{1}')" + "\r\n";
                asql.SQLStatement += "UNION ALL" + "\r\n";
                asql.SQLStatement += "SELECT SIF.REFSTR IFREF FROM SOLUTIONINFORMATIONFLOW SIF" + "\r\n";
                asql.SQLStatement += "INNER JOIN PERIPHERAL SAPP1 ON (SIF.FROMOWNER = SAPP1.REFSTR OR SIF.TOOWNER = SAPP1.REFSTR)" + "\r\n";
                asql.SQLStatement += "WHERE SIF.PROJECT = '{0}' AND (SIF.DELETED IS NULL OR SIF.DELETED = 0) AND (SAPP1.ENDDATE < SIF.STARTDATE OR SAPP1.STARTDATE > SIF.ENDDATE OR SAPP1.OBJECTSTATE = N'{1}')";
                // {0} is the escaped solution reference and {1} the escaped retired-state name
                // placed inside an N'' Unicode literal.
                asql.SQLStatement = string.Format(asql.SQLStatement, sSolRefSql, sRetiredSql);
                // Runs once rather than per chunk, since it involves only this solution's flows
                // and their endpoints.
                AlfaDataSet dsInfoFlowToRetiredApps = aCntx.ModelSource.GetDataSetSql(asql.SQLStatement);
                dsInfoFlowToRetiredApps.CreateInternalHash("IFREF");

                // For each non-deleted flow, Category gives the name and dates. Comments start
                // with New or Updating Information Flow, then add one line per retiring copy in a
                // compared solution and one conflict line per matching row of
                // dsInfoFlowToRetiredApps. A flow whose source and target both conflict therefore
                // gets the same sentence twice. Any of these lines turns the row red; Tag is not
                // changed here.
                for (int i = 0; i < dsSolutionInformationFlows.Count; i++)
                {
                    if (!dsSolutionInformationFlows.GetBool(i, "Deleted"))
                    {
                        DateTime dtStart = dsSolutionInformationFlows.GetDate(i, "StartDate");
                        DateTime dtEnd = dsSolutionInformationFlows.GetDate(i, "EndDate");

                        tdsRow = dsReport.AddEmptyRow(dsSolutionInformationFlows[i].Reference);
                        sText = dsSolutionInformationFlows.GetString(i, "Name");
                        if (dtStart != DateTime.MinValue)
                            sText += " " + dtStart.ToShortDateString();
                        if (dtEnd != DateTime.MinValue)
                            sText += "-" + dtEnd.ToShortDateString();
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);

                        StringBuilder sb = new StringBuilder();

                        if (dsSolutionInformationFlows.GetBool(i, "Updating"))
                        {
                            sText = SolTr.Translate("Updating Information Flow");
                        }
                        else
                        {
                            sText = SolTr.Translate("New Information Flow");
                        }
                        sb.AppendLine(sText);
                        // Rows are matched through the IFREF hash using the flow reference's
                        // string form.
                        AlfaDataSetRowArray arrDSRows = dsSolutionInformationFlowForUpdatedApps.GetRowsFromHash("IFREF", dsSolutionInformationFlows[i].Reference.ToString());
                        for (int k = 0; k < arrDSRows.Count; k++)
                        {
                            sText = string.Format(SolTr.Translate("Solution {0} plans to retire {1} {2}, which is the source/target of the information flow."), arrDSRows[k].GetString(dsSolutionInformationFlowForUpdatedApps.GetColIndex("PRJNAME"), true), arrDSRows[k].GetString(dsSolutionInformationFlowForUpdatedApps.GetColIndex("APPNAME"), true), arrDSRows[k].GetString(dsSolutionInformationFlowForUpdatedApps.GetColIndex("APPVER"), true));
                            sb.AppendLine(sText);
                            tdsRow.RowInfo = DSStyle.RedInfo;
                        }
                        arrDSRows = dsInfoFlowToRetiredApps.GetRowsFromHash("IFREF", dsSolutionInformationFlows[i].Reference.ToString());
                        for (int k = 0; k < arrDSRows.Count; k++)
                        {
                            sText = SolTr.Translate("There is a conflict in the production dates/state between the information flow and the source/target objects.");
                            sb.AppendLine(sText);
                            tdsRow.RowInfo = DSStyle.RedInfo;
                        }

                        // sb always holds the New/Updating line at this point, so Comments are
                        // always written for these rows.
                        if (sb.Length > 0)
                            dsReport.SetValue(dsReport.Count - 1, "Comments", sb.ToString());
                    }
                }
            }

            // Fifth section: business supports whose ObjectState equals the retired state name.
            // Deleted supports are only noted through bRetired here and are listed in the last
            // section.
            tdsRow = dsReport.AddEmptyRow();
            tdsRow.RowInfo = rowInfoHighLight;
            dsReport.SetValue(dsReport.Count - 1, "Category", SolTr.Translate("Retired Business Support"));

            // Set when any business support is Deleted; it decides whether the final section is
            // added.
            bool bRetired = false;
            for (int i = 0; i < dsSolutionBusinessSupports.Count; i++)
            {
                // ObjectState is read before the Deleted test but is used only for non-deleted
                // supports.
                string sObjectSt = dsSolutionBusinessSupports.GetString(i, "ObjectState", false);
                if (dsSolutionBusinessSupports.GetBool(i, "Deleted"))
                {
                    bRetired = true;
                    continue;
                }

                // A support in the retired state is listed with a "must retire" category and
                // compared against the supporting object's end date from dsInventoryAfter.
                if (sObjectSt == sRetired)
                {
                    AlfaReference objRef = dsSolutionBusinessSupports.GetReference(i, "Object");
                    int nRow = dsInventoryAfter.Rows.IndexOf(objRef);
                    if (nRow != -1)
                    {
                        DateTime dtStart = dsSolutionBusinessSupports.GetDate(i, "StartDate");
                        DateTime dtEnd = dsSolutionBusinessSupports.GetDate(i, "EndDate");
                        tdsRow = dsReport.AddEmptyRow(dsSolutionBusinessSupports[i].Reference);
                        sText = dsInventoryAfter.GetCombinedString(nRow, "Name,Version", " ", true);
                        sText += "/" + dsSolutionBusinessSupports.GetCombinedString(i, "XObject.Name,YObject.Name", "/", true);
                        sText += " " + SolTr.Translate("must retire");
                        if (dtEnd != DateTime.MinValue)
                            sText += "-" + dtEnd.ToShortDateString();
                        dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                        sText = SolTr.Translate("Retired Business Support");
                        dsReport.SetValue(dsReport.Count - 1, "Comments", sText);

                        // If the object has no end date, dtInventoryEnd is MinValue, so any set
                        // support end date counts as a conflict.
                        DateTime dtInventoryEnd = dsInventoryAfter.GetDate(nRow, "EndDate");
                        if (dtEnd > dtInventoryEnd) //Business support end date cannot be outside provider application end date
                        {
                            // The conflict row is tied to the inventory object rather than the
                            // support and carries only Comments. Tag is cleared only when that
                            // object is an Application.
                            tdsRow = dsReport.AddEmptyRow(dsInventoryAfter[nRow].Reference);
                            tdsRow.RowInfo = DSStyle.RedInfo;
                            sText = SolTr.Translate("There is a conflict in the retire dates between the business support and the application.");
                            if (dtInventoryEnd != DateTime.MinValue)
                                sText += "  " + dtInventoryEnd.ToShortDateString();
                            dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                            if (objRef.ClassId == nApplicationClassId)
                            {
                                dsReport.Tag = false;
                            }
                        }
                    }
                }
            }

            // Sixth section: active business supports, checked against the supporting object's
            // state and production window and against retirements planned by compared solutions.
            tdsRow = dsReport.AddEmptyRow();
            tdsRow.RowInfo = rowInfoHighLight;
            dsReport.SetValue(dsReport.Count - 1, "Category", SolTr.Translate("New Business Support"));

            if (dsSolutionBusinessSupports.Count > 0)
            {
                // Finds non-deleted supports of this solution whose object is a solution
                // application with a deleted copy (same base) in a compared solution that ends
                // before the support does. {1} applies the chunk's IN clause to SAPP2.PROJECT and
                // {2} is this solution's reference.
                asql.SQLStatement = "SELECT BS.REFSTR BSREF, {0} FROM SOLUTIONBUSINESSSUPPORT BS" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP1 ON BS.OBJECT = SAPP1.REFSTR" + "\r\n";
                asql.SQLStatement += "INNER JOIN SOLUTIONAPPLICATION SAPP2 ON SAPP1.BASE = SAPP2.BASE AND SAPP2.DELETED = 1 AND BS.ENDDATE > SAPP2.ENDDATE AND {1}" + "\r\n";
                asql.SQLStatement += "INNER JOIN PROJECT PRJ ON PRJ.REFSTR = SAPP2.PROJECT" + "\r\n";
                asql.SQLStatement += "WHERE BS.PROJECT = '{2}' AND (BS.DELETED IS NULL OR BS.DELETED = 0)";

                AlfaDataSet dsSolutionBusinessSupportFilteredApps = null;

                for (int i = 0; i < lSolRefArrays.Count; i++)
                {
                    AlfaRefArray aSolRefs1 = lSolRefArrays[i];
                    string sSQL = string.Format(asql.SQLStatement, sPrjName2, AlfaSql.GetSQLStatement_IN("SAPP2.PROJECT", aSolRefs1), sSolRefSql);

                    AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sSQL);
                    if (dsSolutionBusinessSupportFilteredApps == null)
                    {
                        dsSolutionBusinessSupportFilteredApps = ds;
                    }
                    else
                    {
                        dsSolutionBusinessSupportFilteredApps.AddDataSet(ds, false);
                    }
                }

                dsSolutionBusinessSupportFilteredApps.CreateInternalHash("BSREF");

                // Deleted supports and supports in the retired state belong to the sections around
                // this one and are skipped here.
                for (int i = 0; i < dsSolutionBusinessSupports.Count; i++)
                {
                    string sObjectSt = dsSolutionBusinessSupports.GetString(i, "ObjectState", false);
                    if (dsSolutionBusinessSupports.GetBool(i, "Deleted") || sObjectSt == sRetired)
                    {
                        continue;
                    }
                    else
                    {
                        bool bUpdating = dsSolutionBusinessSupports.GetBool(i, "Updating");
                        AlfaReference objRef = dsSolutionBusinessSupports.GetReference(i, "Object");
                        // Same lookup and skip rule as in the other business-support sections.
                        int nRow = dsInventoryAfter.Rows.IndexOf(objRef);
                        if (nRow != -1)
                        {
                            DateTime dtStart = dsSolutionBusinessSupports.GetDate(i, "StartDate");
                            DateTime dtEnd = dsSolutionBusinessSupports.GetDate(i, "EndDate");
                            tdsRow = dsReport.AddEmptyRow(dsSolutionBusinessSupports[i].Reference);
                            sText = dsInventoryAfter.GetCombinedString(nRow, "Name,Version", " ", true);
                            sText += "/" + dsSolutionBusinessSupports.GetCombinedString(i, "XObject.Name,YObject.Name", "/", true);
                            if (dtStart != DateTime.MinValue)
                                sText += " " + dtStart.ToShortDateString();
                            if (dtEnd != DateTime.MinValue)
                                sText += "-" + dtEnd.ToShortDateString();
                            dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                            // dsReport.Count - 1 will point at a conflict row if one is added
                            // below, so the support row and its index are saved for the later
                            // styling and Comments write.
                            AlfaDataSetRow supportRow = tdsRow;
                            int nSupportRow = dsReport.Count - 1;

                            StringBuilder sb = new StringBuilder();
                            sText = SolTr.Translate("New Business Support");
                            if (!bUpdating)
                            {
                                sText = SolTr.Translate("New Business Support");
                            }
                            else
                            {
                                sText = SolTr.Translate("Updating Business Support");
                            }
                            sb.AppendLine(sText);

                            // The object's ObjectState is read from the context, because
                            // dsInventoryAfter was loaded without it. A retired inventory
                            // application adds a red row tied to that object and clears Tag.
                            if (objRef.ClassId == nApplicationClassId && aCntx.GetStrValue(objRef, "ObjectState", false) == sRetired)
                            {
                                tdsRow = dsReport.AddEmptyRow(dsInventoryAfter[nRow].Reference);
                                tdsRow.RowInfo = DSStyle.RedInfo;
                                sText = SolTr.Translate("The inventory application has a retired state.");
                                dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                                dsReport.Tag = false;
                            }
                            else
                            {
                                // Production window of the supporting object, as loaded into
                                // dsInventoryAfter.
                                DateTime dtInventoryStart = dsInventoryAfter.GetDate(nRow, "StartDate");
                                DateTime dtInventoryEnd = dsInventoryAfter.GetDate(nRow, "EndDate");
                                // A conflict exists when the support starts before or ends after
                                // the object's window. An unset inventory start is MinValue and
                                // never conflicts, while an unset inventory end conflicts with any
                                // set support end. For example, an object ending earlier than the
                                // support fails the second test.
                                if (dtStart < dtInventoryStart || dtEnd > dtInventoryEnd)
                                {
                                    tdsRow = dsReport.AddEmptyRow(dsInventoryAfter[nRow].Reference);
                                    tdsRow.RowInfo = DSStyle.RedInfo;

                                    sText = SolTr.Translate("There is a conflict in the production dates between the business support and the application.");
                                    if (dtInventoryStart != DateTime.MinValue)
                                        sText += "   " + dtInventoryStart.ToShortDateString();
                                    if (dtInventoryEnd != DateTime.MinValue)
                                        sText += "-" + dtInventoryEnd.ToShortDateString();
                                    dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                                    // Only application objects turn this conflict into an error
                                    // for Tag; for other classes the row is red but Tag stays as
                                    // it was.
                                    if (objRef.ClassId == nApplicationClassId)
                                    {
                                        dsReport.Tag = false;
                                    }
                                }
                                // The lines below style and fill the support row, even when a
                                // date conflict row was added after it.
                                AlfaDataSetRowArray arrDSRows = dsSolutionBusinessSupportFilteredApps.GetRowsFromHash("BSREF", dsSolutionBusinessSupports[i].Reference.ToString());
                                // One line per compared solution that plans to retire the
                                // providing application; any such line turns the saved support row
                                // red.
                                for (int j = 0; j < arrDSRows.Count; j++)
                                {
                                    sText = string.Format(SolTr.Translate("Solution {0} plans to retire the providing application."), arrDSRows[j].GetString(dsSolutionBusinessSupportFilteredApps.GetColIndex("PRJNAME"), true));
                                    sb.AppendLine(sText);
                                    supportRow.RowInfo = DSStyle.RedInfo;
                                }
                                if (sb.Length > 0)
                                    dsReport.SetValue(nSupportRow, "Comments", sb.ToString());
                            }
                        }
                    }
                }
            }

            // Last section, added only when a deleted business support exists. It sits under a
            // header with the same text as the fifth section.
            if (bRetired)
            {
                tdsRow = dsReport.AddEmptyRow();
                tdsRow.RowInfo = rowInfoHighLight;
                dsReport.SetValue(dsReport.Count - 1, "Category", SolTr.Translate("Retired Business Support"));

                for (int i = 0; i < dsSolutionBusinessSupports.Count; i++)
                {
                    if ((dsSolutionBusinessSupports.GetBool(i, "Deleted")))
                    {
                        AlfaReference objRef = dsSolutionBusinessSupports.GetReference(i, "Object");
                        // Same lookup as above: a deleted support whose object was not loaded adds
                        // no row.
                        int nRow = dsInventoryAfter.Rows.IndexOf(objRef);
                        if (nRow != -1)
                        {
                            DateTime dtStart = dsSolutionBusinessSupports.GetDate(i, "StartDate");
                            DateTime dtEnd = dsSolutionBusinessSupports.GetDate(i, "EndDate");
                            tdsRow = dsReport.AddEmptyRow(dsSolutionBusinessSupports[i].Reference);
                            sText = dsInventoryAfter.GetCombinedString(nRow, "Name,Version", " ", true);
                            sText += "/" + dsSolutionBusinessSupports.GetCombinedString(i, "XObject.Name,YObject.Name", "/", true);
                            if (dtStart != DateTime.MinValue)
                                sText += " " + dtStart.ToShortDateString();
                            if (dtEnd != DateTime.MinValue)
                                sText += "-" + dtEnd.ToShortDateString();
                            dsReport.SetValue(dsReport.Count - 1, "Category", sText);
                            // Deleted supports get this fixed translated comment instead of a
                            // check result.
                            sText = SolTr.Translate("Deleted Business Support");
                            dsReport.SetValue(dsReport.Count - 1, "Comments", sText);
                        }
                    }
                }
            }

            // Tag now reflects every error check above, and the rows follow the order in which the
            // sections were appended.
            return dsReport;
        }
    }
}
