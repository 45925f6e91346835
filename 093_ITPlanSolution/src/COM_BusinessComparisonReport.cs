/*
 * Builds a three-column tree that compares the business aspects of two objects: the base object
 * and the one referenced by the context's CompareTo. For each side it collects processes,
 * products, provided services and business data, removes duplicates and loads their display
 * fields. It then adds one root row per object and passes that row, both sides' sets and a shared
 * category style to ABComparator: first with the base object's sets in front, then with the order
 * reversed. Without a CompareTo reference, DataSet stays null.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COM_BusinessComparisonReport : AlfaExecutable
    {

        public COM_BusinessComparisonReport() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so the early return or an exception leaves no old data on display.
                anObject.DataSet = null;

                string mainClassName = Cntx.GetClassName(anObject.BaseReference);
                string rootCaption = Cntx.GetClassCaption(anObject.BaseReference);
                AlfaReference ar = anObject.BaseReference;
                AlfaReference ar2 = Cntx.GetRefValue(anObject.ContextReference, "CompareTo");
                if (ar2.IsEmpty) { return; }

                AlfaSql sql = new AlfaSql("BusinessProcess", "LevelIDNum,LevelID,Name", "LevelIDNum");
                AlfaDataSet bpds = Cntx.GetDataSet(sql);

                sql = new AlfaSql("OrgaUnit", "Name", "Name");
                AlfaDataSet outds = Cntx.GetDataSet(sql);

                sql = new AlfaSql("MarketProduct", "Name,Version", "");
                AlfaDataSet proddss = Cntx.GetDataSet(sql);

                AlfaRefArray refs= new AlfaRefArray(anObject.BaseReference);
                refs.Add(ar2);
                // Row 0 holds the base object and row 1 the comparison object, in the order the
                // references were added; the two root rows below rely on this.
                AlfaDataSet aoMainDS = Cntx.GetDataSet(refs, "Name,Version", "");

                AlfaDataSet obj1ds = Cntx.GetDataSet(ar, "Processes,Products", "");
                AlfaDataSet obj2ds = Cntx.GetDataSet(ar2, "Processes,Products", "");

                AlfaRefArray refs1= obj1ds.GetColumnRefArray("Processes");
                AlfaRefArray refs2 = obj2ds.GetColumnRefArray("Processes");
                // A process listed more than once is loaded only once.
                refs1.RemoveDuplications();
                refs2.RemoveDuplications();

                AlfaDataSet bp1 = Cntx.GetDataSet(refs1, "LevelIDNum,LevelID,Name", "LevelIDNum");
                AlfaDataSet bp2 = Cntx.GetDataSet(refs2, "LevelIDNum,LevelID,Name", "LevelIDNum");

                refs1 = obj1ds.GetColumnRefArray("Products");
                refs2 = obj2ds.GetColumnRefArray("Products");
                refs1.RemoveDuplications();
                refs2.RemoveDuplications();

                AlfaDataSet prod1 = Cntx.GetDataSet(refs1, "Name,Version", "Name");
                AlfaDataSet prod2 = Cntx.GetDataSet(refs2, "Name,Version", "Name");

                AlfaDataSet serv1 = BusinessServiceManager.GetObjectProvidedServices(Cntx, ar);
                AlfaDataSet serv2 = BusinessServiceManager.GetObjectProvidedServices(Cntx, ar2);

                sql = new AlfaSql("BusinessDataUsage", "Data");
                // Business data are found through BusinessDataUsage rows whose Object is this
                // object; the Data references are deduplicated and then loaded with Name and
                // Version.
                sql.Where = "Object = '" + ar + "'";
                AlfaDataSet db1= Cntx.GetDataSet(sql);
                AlfaRefArray ra = db1.GetColumnRefArray("Data");
                ra.RemoveDuplications();

                db1 = Cntx.GetDataSet(ra, "Name,Version", "Name,Version");

                sql = new AlfaSql("BusinessDataUsage", "Data");
                sql.Where = "Object = '" + ar2 + "'";
                AlfaDataSet db2= Cntx.GetDataSet(sql);
                ra = db2.GetColumnRefArray("Data");
                ra.RemoveDuplications();

                db2 = Cntx.GetDataSet(ra, "Name,Version", "Name,Version");


                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                // TreeLevel is 3; column 0 is titled with the base object's class caption, column
                // 1 with the business aspect and column 2 with the overlap.
                ds.IsTree = true;
                ds.AddColumn(mainClassName, AlfaValueType.Reference, false);
                ds.AddColumn("Category", AlfaValueType.Reference, false);
                ds.AddColumn("Overlap", AlfaValueType.Reference, false);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.TreeLevel = 3;
                ds.Info.CreateColInfo(SolTr.Translate(rootCaption), 0, 30);
                ds.Info.CreateColInfo(SolTr.Translate("Business Aspect"), 1, 20);
                ds.Info.CreateColInfo(SolTr.Translate("Overlap"), 2, 10);
                System.Drawing.Font f=ds.GetFont("Tahoma", 8, System.Drawing.FontStyle.Bold);

                // First root row, in bold, for the base object.
                AlfaDataSetRow r = ds.AddEmptyRow();
                r.RowInfo = new AlfaDataSetRowInfo(f);
                r[0].Set(aoMainDS.GetCombinedString(0, "Name,Version", " ", true));

                AlfaDataSetRowInfo rowInfo= DSStyle.GetCategoryInfo(ds);

                // In each call the first set belongs to this row's object; the second row below
                // passes the same sets in reverse order.
                ABComparator.CompareBusinessProcesses(Cntx, r, bp1, bp2, rowInfo);
                ABComparator.CompareBusinessProducts(Cntx, r, prod1, prod2, rowInfo);
                ABComparator.CompareBusinessServices(Cntx, r, serv1, serv2, rowInfo);
                ABComparator.CompareBusinessData(Cntx, r, db1, db2, rowInfo);

                r = ds.AddEmptyRow();
                r.RowInfo = new AlfaDataSetRowInfo(ds.GetFont("Verdana", 8, System.Drawing.FontStyle.Bold));
                r[0].Set(aoMainDS.GetCombinedString(1, "Name,Version", " ", true));
                ABComparator.CompareBusinessProcesses(Cntx, r, bp2, bp1, rowInfo);
                ABComparator.CompareBusinessProducts(Cntx, r, prod2, prod1, rowInfo);
                ABComparator.CompareBusinessServices(Cntx, r, serv2, serv1, rowInfo);
                ABComparator.CompareBusinessData(Cntx, r, db2, db1, rowInfo);

                // Set only after both sides are complete, so a failure part-way leaves DataSet
                // null.
                anObject.DataSet = ds;

            }
			catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
		}

	}
}
