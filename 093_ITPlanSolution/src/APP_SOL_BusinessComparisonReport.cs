/*
 * Builds a comparison report between two objects: the base reference and the object named by the
 * context's "CompareTo" property. For each side it loads the definition row, its processes,
 * products, business supports, business services and data usages, plus unfiltered lookup sets of
 * all business processes, org units and market products. It then fills a three-column tree data
 * set with one bold, powder-blue header row per side. Under each header it calls the five
 * ABComparator methods, passing that side's sets first and the other side's sets second.
 */
using System;
using alfac = AlfaCore;

using System.Drawing;  // für Font, Color

namespace ITPlanSolution
{
    [alfac.AlfaClass("PresentationObjectHandler")]
    public class APP_SOL_BusinessComparisonReport : alfac.AlfaExecutable
    {
        public APP_SOL_BusinessComparisonReport()
        {
        }

        #region PresentationObject-Implementierung

        [alfac.AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(PrideRen.AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so that an early return or an exception leaves no data set from an
                // earlier call.
                anObject.DataSet = null;

                alfac.ObjectStateManager.GetRetiredStateName(Cntx);

                QuanoLix.AlfaReference v1 = anObject.BaseReference;
                // The second side is read from the "CompareTo" property of the context reference,
                // not of the base reference; when it is empty the method returns and DataSet stays
                // null.
                QuanoLix.AlfaReference v2 = Cntx.GetRefValue(anObject.ContextReference, "CompareTo");
                if (v2.IsEmpty) return;

                // Both definitions request the same columns, so the Processes and Products
                // reference columns can be read from either side further below.
                alfac.AlfaDataSet v1Def = Cntx.GetDataSet(v1, "Name,Version,Processes,Products", "Name,Version");
                alfac.AlfaDataSet v2Def = Cntx.GetDataSet(v2, "Name,Version,Processes,Products", "Name,Version");

                // These three lookup sets cover all instances of their class, not just either
                // side, and are used only by CompareBusinessSupport.
                alfac.AlfaSql sql = new alfac.AlfaSql("BusinessProcess", "LevelIDNum,LevelID,Name", "LevelIDNum");
                alfac.AlfaDataSet processDef = Cntx.GetDataSet(sql);

                sql = new alfac.AlfaSql("OrgaUnit", "Name", "Name");
                alfac.AlfaDataSet orgDef = Cntx.GetDataSet(sql);

                sql = new alfac.AlfaSql("MarketProduct", "Name,Version", "");
                alfac.AlfaDataSet marketDef = Cntx.GetDataSet(sql);

                // The first side's supports come from SolutionBusinessSupport and exclude rows
                // whose Deleted is neither 0 nor null; the second side's come from BusinessSupport
                // with no Deleted filter.
                sql = new alfac.AlfaSql("SolutionBusinessSupport", "XObject,YObject,ObjectState", "XObject,YObject");
                sql.Where = "(AND Object Contains '" + v1?.ToString() + "' (OR Deleted = 0 Deleted IS NULL))";

                alfac.AlfaDataSet v1Supports = Cntx.GetDataSet(sql);

                sql = new alfac.AlfaSql("BusinessSupport", "XObject,YObject,ObjectState", "XObject,YObject");
                sql.Where = "(AND Object Contains '" + v2?.ToString() + "')";
                alfac.AlfaDataSet v2Supports = Cntx.GetDataSet(sql);

                // Services are read asymmetrically in the same way, from SolutionBusinessService
                // for the first side and BusinessService for the second.
                sql = new alfac.AlfaSql("SolutionBusinessService", "Name,Function", "Name");
                sql.Where = "Object Contains '" + v1?.ToString() + "'";
                alfac.AlfaDataSet v1Service = Cntx.GetDataSet(sql);

                sql = new alfac.AlfaSql("BusinessService", "Name,Function", "Name");
                sql.Where = "Object Contains '" + v2?.ToString() + "'";
                alfac.AlfaDataSet v2Service = Cntx.GetDataSet(sql);

                sql = new alfac.AlfaSql("BusinessDataUsage", "Data");
                sql.Where = "Object = '" + v1?.ToString() + "'";
                alfac.AlfaDataSet v1DataUsage = Cntx.GetDataSet(sql);
                // The Data references are deduplicated and reloaded as Name,Version, so a data
                // object used by three usage rows appears once in the set handed to
                // CompareBusinessData.
                alfac.AlfaRefArray refs = v1DataUsage.GetColumnRefArray("Data");
                refs.RemoveDuplications();
                v1DataUsage = Cntx.GetDataSet(refs, "Name,Version", "Name,Version");

                sql = new alfac.AlfaSql("BusinessDataUsage", "Data");
                sql.Where = "Object = '" + v2?.ToString() + "'";
                alfac.AlfaDataSet v2DataUsage = Cntx.GetDataSet(sql);
                refs = v2DataUsage.GetColumnRefArray("Data");
                refs.RemoveDuplications();
                v2DataUsage = Cntx.GetDataSet(refs, "Name,Version", "Name,Version");

                // Process and product references come from each definition's reference columns,
                // are deduplicated, and are loaded with the same columns and sort order on both
                // sides so the two sets are comparable.
                refs = v1Def.GetColumnRefArray("Processes");
                refs.RemoveDuplications();
                alfac.AlfaDataSet v1Procs = Cntx.GetDataSet(refs, "LevelIDNum,LevelID,Name", "LevelIDNum");

                refs = v2Def.GetColumnRefArray("Processes");
                refs.RemoveDuplications();
                alfac.AlfaDataSet v2Proces = Cntx.GetDataSet(refs, "LevelIDNum,LevelID,Name", "LevelIDNum");

                refs = v1Def.GetColumnRefArray("Products");
                refs.RemoveDuplications();
                alfac.AlfaDataSet v1Products = Cntx.GetDataSet(refs, "Name,Version", "Name,Version");

                refs = v2Def.GetColumnRefArray("Products");
                refs.RemoveDuplications();
                alfac.AlfaDataSet v2Products = Cntx.GetDataSet(refs, "Name,Version", "Name,Version");

                // The result is a tree with three string columns; CreateColInfo below gives them
                // translated captions and the values 30, 60 and 10 as their third argument.
                alfac.AlfaDataSet result = Cntx.CreateDataSet("", "");
                result.IsTree = true;
                result.AddColumn("Application", QuanoLix.AlfaValueType.String, false);
                result.AddColumn("Category", QuanoLix.AlfaValueType.String, false);
                result.AddColumn("Overlap", QuanoLix.AlfaValueType.String, false);
                result.Info = new alfac.AlfaDataSetInfo();
                result.Info.TreeLevel = 3;
                result.Info.CreateColInfo(SolTr.Translate("Application"), 0, 30);
                result.Info.CreateColInfo(SolTr.Translate("Business Aspect"), 1, 60);
                result.Info.CreateColInfo(SolTr.Translate("Overlap"), 2, 10);

                // Header row for the first side, whose first cell holds Name and Version of
                // v1Def's first row joined by a space.
                alfac.AlfaDataSetRow nextRow = result.AddEmptyRow();
                nextRow.RowInfo = new alfac.AlfaDataSetRowInfo(result.GetFont("Verdana",8f, System.Drawing.FontStyle.Bold));
                nextRow.RowInfo.BgColor = System.Drawing.Color.PowderBlue;
                nextRow[0].Set(v1Def.GetCombinedString(0, "Name,Version", " ", true));

                // One category row style is created once and shared by all ten comparison calls.
                alfac.AlfaDataSetRowInfo categoryInfo = DSStyle.GetCategoryInfo(result);
                ABComparator.CompareBusinessProcesses(Cntx, nextRow, v1Procs, v2Proces, categoryInfo);
                ABComparator.CompareBusinessProducts(Cntx, nextRow, v1Products, v2Products, categoryInfo);
                ABComparator.CompareBusinessSupport(Cntx, nextRow,
                    v1Supports, v2Supports, processDef, orgDef, marketDef, categoryInfo);
                ABComparator.CompareBusinessServices(Cntx,nextRow, v1Service, v2Service, categoryInfo);
                ABComparator.CompareBusinessData(Cntx, nextRow, v1DataUsage, v2DataUsage, categoryInfo);

                nextRow = result.AddEmptyRow();
                nextRow.RowInfo = new alfac.AlfaDataSetRowInfo(result.GetFont("Verdana",8f, System.Drawing.FontStyle.Bold));
                nextRow.RowInfo.BgColor = System.Drawing.Color.PowderBlue;
                nextRow[0].Set(v2Def.GetCombinedString(0, "Name,Version", " ", true));

                // The same five comparisons with the arguments swapped, so the second header row
                // describes the second side against the first.
                ABComparator.CompareBusinessProcesses(Cntx, nextRow, v2Proces, v1Procs, categoryInfo);
                ABComparator.CompareBusinessProducts(Cntx, nextRow, v2Products, v1Products, categoryInfo);
                ABComparator.CompareBusinessSupport(Cntx, nextRow,
                    v2Supports, v1Supports, processDef, orgDef, marketDef, categoryInfo);
                ABComparator.CompareBusinessServices(Cntx, nextRow, v2Service, v1Service,categoryInfo);
                ABComparator.CompareBusinessData(Cntx, nextRow, v2DataUsage, v1DataUsage, categoryInfo);

                // Assigned only after both halves are built, so a partly filled report is never
                // published.
                anObject.DataSet = result;
            }
            catch (Exception ex)
            {
                // Any exception is reported through the object's ErrorState, and DataSet keeps the
                // null set at the start.
                anObject.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
        }
        #endregion
    }
}
