/*
 * Builds a side-by-side business comparison of two projects as a tree data set for a presentation
 * object. The base project comes from the presentation object, and the compare project is read
 * from its context. For each project the method collects the as-is and to-be applications, then
 * the organisations, business functions, processes, products and business data tied to them. It
 * builds a three-column tree with one top row per project, and ABComparator fills each top row by
 * comparing that project's aspects with the other project's. Any exception is recorded in the
 * presentation object's error state instead of being rethrown.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class PRJ_BusinessComparisonReport : AlfaExecutable
{
    public PRJ_BusinessComparisonReport() : base()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
        try
        {
            int BusinessProcess = Cntx.GetClassId("BusinessProcess");
            int OrgaUnit = Cntx.GetClassId("OrgaUnit");
            AlfaReference aBaseRef = anObject.BaseReference;
            AlfaReference aCompareProjectRef = Cntx.GetRefValue(anObject.ContextReference, "CompareProject");
            // With no compare project set, the method returns before anObject.DataSet is cleared,
            // so the existing data set is left in place.
            if (aCompareProjectRef.IsEmpty)
                return;

            AlfaRefArray RefArray = new AlfaRefArray(aBaseRef);
            RefArray.Add(aCompareProjectRef);
            AlfaDataSet PrjDS = Cntx.GetDataSet(RefArray, "Name", "");
            // Rows 0 and 1 of PrjDS later supply the captions of the two top rows. If fewer than
            // two rows come back, the method stops here.
            if (PrjDS.Count != 2)
                return;

            // The data set is cleared before the empty-application check, so that error path shows
            // no table.
            anObject.DataSet = null;

            //lade alle AsIs- und ToBeApps der Projekte
            AlfaRefArray SrcApps = ArchitecturePlanManager.GetAsIsApplications(Cntx, aBaseRef);
            // Adjoin merges the to-be applications into the as-is list, so each side covers both
            // states.
            SrcApps.Adjoin(ArchitecturePlanManager.GetToBeApplications(Cntx, aBaseRef));
            AlfaRefArray TrgApps = ArchitecturePlanManager.GetAsIsApplications(Cntx, aCompareProjectRef);
            TrgApps.Adjoin(ArchitecturePlanManager.GetToBeApplications(Cntx, aCompareProjectRef));

            // The report needs applications on both sides. If either list is empty, an error
            // caption is set and no table is built.
            if (SrcApps.Count == 0 || TrgApps.Count == 0)
            {
                anObject.CaptionBarString = SolTr.Translate("No application has been found in the source/target project. Therefore, the comparison report cannot be generated.");
                anObject.CaptionBarType = CaptionBarType.Error;
                return;
            }
            else
                anObject.CaptionBarString = "";

            //lade alle Prozesse
            AlfaSql sql = new AlfaSql("BusinessProcess", "LevelIDNum,LevelID,Name", "LevelIDNum");
            Cntx.GetDataSet(sql);

            //lade alle Produkte
            sql = new AlfaSql("MarketProduct", "Name,Version", "");
            Cntx.GetDataSet(sql);

            // The Processes and Products columns of these rows are used later to collect the
            // processes and products of each side.
            AlfaDataSet SrcAppDS = Cntx.GetDataSet(SrcApps, "Processes,Products", "");
            AlfaDataSet TrgAppDS = Cntx.GetDataSet(TrgApps, "Processes,Products", "");

            //lade DataUsages
            sql = new AlfaSql("BusinessDataUsage", "Data");
            // The AQL list restricts usages to those whose Object is one of the source
            // applications.
            sql.Where = "Object IN " + SrcApps.ToString_AQL();
            AlfaDataSet DataUsageDS = Cntx.GetDataSet(sql);
            RefArray = DataUsageDS.GetColumnRefArray("Data");
            RefArray.RemoveDuplications();
            // The distinct Data references replace the usage rows, so DataUsageDS now holds data
            // objects sorted by Name and Version.
            DataUsageDS = Cntx.GetDataSet(RefArray, "Name,Version", "Name,Version");

            sql = new AlfaSql("BusinessDataUsage", "Data");
            sql.Where = "Object IN " + TrgApps.ToString_AQL();
            AlfaDataSet TrgDataUsageDS = Cntx.GetDataSet(sql);
            RefArray = TrgDataUsageDS.GetColumnRefArray("Data");
            RefArray.RemoveDuplications();
            TrgDataUsageDS = Cntx.GetDataSet(RefArray, "Name,Version", "Name,Version");

            //lade Vernetzungen
            sql = new AlfaSql("BusinessSupport", "XObject,YObject,ObjectState", "XObject,YObject");
            // ContainsOR matches support links whose Object is any of the comma-separated source
            // applications.
            sql.Where = "(AND Object ContainsOR '" + SrcApps.ToCommaString() + "')";
            AlfaDataSet SrcSupportDS = Cntx.GetDataSet(sql);
            sql = new AlfaSql("SolutionBusinessSupport", "XObject,YObject,ObjectState", "XObject,YObject");
            // Solution-level links also drop deleted rows (Deleted is 0 or NULL) and rows in the
            // retired object state.
            sql.Where = "(AND Object ContainsOR '" + SrcApps.ToCommaString() + "' (OR Deleted = 0 Deleted IS NULL ) ObjectState NOT LIKE '" + ObjectStateManager.GetRetiredStateName(Cntx) + "')";
            // Solution links are appended to the plain BusinessSupport rows, so one data set holds
            // both kinds for the source side.
            SrcSupportDS.AddDataSet(Cntx.GetDataSet(sql), true);

            sql = new AlfaSql("BusinessSupport", "XObject,YObject,ObjectState", "XObject,YObject");
            sql.Where = "(AND Object ContainsOR '" + TrgApps.ToCommaString() + "')";
            AlfaDataSet TrgSupportDS = Cntx.GetDataSet(sql);
            sql = new AlfaSql("SolutionBusinessSupport", "XObject,YObject,ObjectState", "XObject,YObject");
            // The target side is built the same way as the source side, including the deleted and
            // retired filters.
            sql.Where = "(AND Object ContainsOR '" + TrgApps.ToCommaString() + "' (OR Deleted = 0 Deleted IS NULL ) ObjectState NOT LIKE '" + ObjectStateManager.GetRetiredStateName(Cntx) + "')";
            TrgSupportDS.AddDataSet(Cntx.GetDataSet(sql), true);

            //lade Anwendungsfunktionen
            AlfaDataSet SrcFuncDS = BusinessServiceManager.GetObjectProvidedServices(Cntx, SrcApps);
            AlfaDataSet TrgFuncDS = BusinessServiceManager.GetObjectProvidedServices(Cntx, TrgApps);
            // Each Function reference is kept once and then reloaded sorted by name.
            RefArray = SrcFuncDS.GetColumnRefArray("Function");
            RefArray.RemoveDuplications();
            AlfaDataSet SrcFunctionDS = Cntx.GetDataSet(RefArray, "Name", "Name"); //für Sortierung
            RefArray = TrgFuncDS.GetColumnRefArray("Function");
            RefArray.RemoveDuplications();
            AlfaDataSet TrgFunctionDS = Cntx.GetDataSet(RefArray, "Name", "Name"); //für Sortierung

            //lade Prozesse
            RefArray = SrcAppDS.GetColumnRefArray("Processes");
            // Processes are the applications' own Processes plus the XObject end of every support
            // link, de-duplicated and then filtered against the BusinessProcess class.
            RefArray.Adjoin(SrcSupportDS.GetColumnRefArray("XObject"));
            RefArray.RemoveDuplications();
            RefArray.RemoveIfClass(Cntx.GetClassId("BusinessProcess"), false);
            AlfaDataSet SrcProcessDS = Cntx.GetDataSet(RefArray, "LevelIDNum,LevelID,Name", "LevelIDNum"); //für Sortierung

            RefArray = TrgAppDS.GetColumnRefArray("Processes");
            RefArray.Adjoin(TrgSupportDS.GetColumnRefArray("XObject"));
            RefArray.RemoveDuplications();
            RefArray.RemoveIfClass(Cntx.GetClassId("BusinessProcess"), false);
            AlfaDataSet TrgProcessDS = Cntx.GetDataSet(RefArray, "LevelIDNum,LevelID,Name", "LevelIDNum"); //für Sortierung

            //lade Produkte
            RefArray = SrcAppDS.GetColumnRefArray("Products");
            RefArray.Adjoin(SrcSupportDS.GetColumnRefArray("YObject"));
            // The YObject ends of support links can be processes, products or organisations, so
            // the list is filtered against BusinessProcess before the MarketProduct filter is
            // applied.
            RefArray.RemoveIfClass(BusinessProcess, true);
            RefArray.RemoveDuplications();
            RefArray.RemoveIfClass(Cntx.GetClassId("MarketProduct"), false);
            AlfaDataSet SrcProductDS = Cntx.GetDataSet(RefArray, "Name,Version", "Name,Version"); //für Sortierung

            RefArray = TrgAppDS.GetColumnRefArray("Products");
            RefArray.Adjoin(TrgSupportDS.GetColumnRefArray("YObject"));
            RefArray.RemoveIfClass(BusinessProcess, true);
            RefArray.RemoveDuplications();
            RefArray.RemoveIfClass(Cntx.GetClassId("MarketProduct"), false);
            AlfaDataSet TrgProductDS = Cntx.GetDataSet(RefArray, "Name,Version", "Name,Version"); //für Sortierung

            //lade Organisationen
            RefArray = SrcSupportDS.GetColumnRefArray("YObject");
            RefArray.RemoveIfClass(OrgaUnit, false);
            RefArray.RemoveDuplications();
            RefArray.RemoveIfClass(Cntx.GetClassId("OrgaUnit"), false);
            AlfaDataSet SrcOrgaDS = Cntx.GetDataSet(RefArray, "Name", "Name"); //für Sortierung

            RefArray = TrgSupportDS.GetColumnRefArray("YObject");
            RefArray.RemoveIfClass(OrgaUnit, false);
            RefArray.RemoveDuplications();
            RefArray.RemoveIfClass(Cntx.GetClassId("OrgaUnit"), false);
            AlfaDataSet TrgOrgaDS = Cntx.GetDataSet(RefArray, "Name", "Name"); //für Sortierung

            //erzeuge Tabelle
            AlfaDataSet NewDS = Cntx.CreateDataSet("", "");
            // The result is a tree up to three levels deep, shown in columns titled Project,
            // Business Aspect and Overlap with widths 30, 60 and 10.
            NewDS.IsTree = true;
            NewDS.AddColumn("Application", AlfaValueType.String, false);
            NewDS.AddColumn("Category", AlfaValueType.String, false);
            NewDS.AddColumn("Overlap", AlfaValueType.String, false);
            NewDS.Info = new AlfaDataSetInfo();
            NewDS.Info.TreeLevel = 3;
            NewDS.Info.CreateColInfo(SolTr.Translate("Project"), 0, 30);
            NewDS.Info.CreateColInfo(SolTr.Translate("Business Aspect"), 1, 60);
            NewDS.Info.CreateColInfo(SolTr.Translate("Overlap"), 2, 10);
            AlfaDataSetRowInfo CategoryInfo = DSStyle.GetCategoryInfo(NewDS);
            // This is the first top row, captioned with PrjDS row 0. CategoryInfo styles it and is
            // also passed to the comparators.
            AlfaDataSetRow NewRow = NewDS.AddEmptyRow();
            NewRow.RowInfo = CategoryInfo;
            NewRow[0].Set(PrjDS.GetRefImage(0, " ").Image);

            // Each call gets this top row, the first side as its own data and the second side as
            // the data to compare against. The calls run in the order organisations, functions,
            // processes, products, data.
            ABComparator.CompareOrganizations(Cntx, NewRow, SrcOrgaDS, TrgOrgaDS, CategoryInfo);
            ABComparator.CompareBusinessFunctions(Cntx, NewRow, SrcFunctionDS, TrgFunctionDS, CategoryInfo);
            ABComparator.CompareBusinessProcesses(Cntx, NewRow, SrcProcessDS, TrgProcessDS, CategoryInfo);
            ABComparator.CompareBusinessProducts(Cntx, NewRow, SrcProductDS, TrgProductDS, CategoryInfo);
            ABComparator.CompareBusinessData(Cntx, NewRow, DataUsageDS, TrgDataUsageDS, CategoryInfo);

            //Gleiches für die anderen Projekte erzeugen
            NewRow = NewDS.AddEmptyRow();
            NewRow.RowInfo = CategoryInfo;
            NewRow[0].Set(PrjDS.GetRefImage(1, " ").Image);

            // The arguments are swapped, so this second row shows the compare project measured
            // against the base project.
            ABComparator.CompareOrganizations(Cntx, NewRow, TrgOrgaDS, SrcOrgaDS, CategoryInfo);
            ABComparator.CompareBusinessFunctions(Cntx, NewRow, TrgFunctionDS, SrcFunctionDS, CategoryInfo);
            ABComparator.CompareBusinessProcesses(Cntx, NewRow, TrgProcessDS, SrcProcessDS, CategoryInfo);
            ABComparator.CompareBusinessProducts(Cntx, NewRow, TrgProductDS, SrcProductDS, CategoryInfo);
            ABComparator.CompareBusinessData(Cntx, NewRow, TrgDataUsageDS, DataUsageDS, CategoryInfo);

            // The table is published only after both rows are complete. An exception after the
            // clearing leaves DataSet null.
            anObject.DataSet = NewDS;
        }
        catch (Exception E)
        {
            // Every exception from the steps above is reported as an AppError.Error on the
            // presentation object.
            anObject.ErrorState.Set(E, AppError.Error);
        }
    }
}
