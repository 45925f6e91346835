/*
 * Shows, for the base object, every other object that shares one of its measure types, grouped by
 * value node and objective, with the shared measures as child rows. A relations query finds the
 * sharing objects and the measure types they share. Two queries then list those objects: objective
 * rows with their value node, and value node rows. For each listed row, a VMMeasureManager builds
 * plan and fact measure rows for the shared types, which become sub-rows. The first non-empty
 * measure set also adds the measure columns.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class VMND_MeasuresOverlapReport : AlfaExecutable {
    public VMND_MeasuresOverlapReport() : base() {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject) {
        try {
            //set the default DataSet...
            anObject.DataSet = null;
            AlfaRefArray measureTypes = Cntx.GetRefArrayValue(anObject.BaseReference,
                "MeasureTypes");
            // Without measure types on the base object the DataSet stays null.
            if (measureTypes.Count == 0){
                return;
            }
            // Finds other objects whose MeasureTypes include any of the base's types; single
            // quotes in the base reference are doubled for the SQL literal.
            string sql = "SELECT FROMREF,TOREF FROM RELATIONS " +
                         "WHERE (FROMREF <> '" + Convert.ToString(anObject.BaseReference).Replace("'", "''") + 
                         "' AND PROPERTY = N'MeasureTypes' AND TOREF IN " 
                         + measureTypes.ToString_NativeSql() + ")";
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            AlfaRefArray allObjectives = ds.GetColumnRefArray("FROMREF");
            // The base object is put first and duplicates are removed, so it appears once even if
            // it also shows up in the query.
            allObjectives.Insert(0, anObject.BaseReference);
            allObjectives.RemoveDuplications();
            // measureTypes now holds only the types that at least one other object shares.
            measureTypes = ds.GetColumnRefArray("TOREF");
            measureTypes.RemoveDuplications();
            AlfaSql sq = new AlfaSql("ValueNode", "ValueNode.Name,VMObjective.Name,VMObjective.REFSTR",
                "ValueNode.Name,VMObjective.Name");
            sq.Join = "INNERJOIN VMObjective ON VMObjective.ValueNode = ValueNode.REFSTR";
            sq.Where = "VMObjective.REFSTR IN " + allObjectives.ToString_AQL();
            AlfaDataSet ds1 = Cntx.GetDataSet(sq);
            sq = new AlfaSql("ValueNode", "ValueNode.Name", "ValueNode.Name");
            sq.SetVersion5();
            // Adds value nodes whose own reference is in the list; the two extra columns give them
            // the same layout as ds1, and their objective columns stay empty.
            sq.Where = "ValueNode.REFSTR IN " + allObjectives.ToString_AQL();
            AlfaDataSet ds2 = Cntx.GetDataSet(sq);
            ds2.AddColumn("VMObjective.Name", AlfaValueType.String, false);
            ds2.AddColumn("VMObjective.REFSTR", AlfaValueType.Reference, false);
            ds1.AddDataSet(ds2, true);
            ds1.Info = new AlfaDataSetInfo();
            AlfaDataSetColInfo cinfo = ds1.Info.CreateColInfo("", -1);
            cinfo.CreateColInfo(SolTr.Translate("Value Node"), ds1.GetColIndex("ValueNode.Name"));
            cinfo.CreateColInfo(SolTr.Translate("Objective"), ds1.GetColIndex("VMObjective.Name"));
            AlfaDataSetRowInfo boldInfo = DSStyle.GetBoldInfo(ds1);

            VMMeasureManager mm = new VMMeasureManager(Cntx);
            mm.ShowPlan = true;
            mm.ShowFact = true;
            bool firstTime = true;
            // Counted before measure columns are added: ValueNode.Name, VMObjective.Name and
            // VMObjective.REFSTR give 3.
            int objsCount = ds1.Columns.Count;
            for (int i = 0; i < ds1.Count; i++){
                // Objective rows carry the objective in its own column; value node rows leave it empty.
                var objRef = ds1.GetReference(i, "VMObjective.REFSTR");
                if (ds1[i].Reference.Equals(anObject.BaseReference) 
                    || objRef.Equals(anObject.BaseReference)){
                    ds1[i].RowInfo = boldInfo;
                }
                // Value node rows use their own reference; objective rows use the objective.
                var rowRef = objRef.IsEmpty ? ds1[i].Reference : objRef;
                AlfaRefArray mts = Cntx.GetRefArrayValue(rowRef,
                    "MeasureTypes");
                // Only the row's types that are also shared are shown.
                mts = measureTypes.Intersection(mts);
                AlfaDataSet mds = mm.CreateMeasuresDataSet(rowRef, mts);
                if( AlfaDataSet.IsNullOrEmpty(mds)){
                    continue;
                }
                // The first non-empty measure set defines the added columns. Its column infos are
                // shifted past the object columns, for example mds column 0 becomes ds1 column 3.
                if( firstTime){
                    firstTime = false;
                    for (int j = 0; j < mds.Columns.Count; j++){
                        ds1.AddColumn(mds.Columns[j], mds.ValueTypes[j], false);    
                    }
                    var colInfos = mds.Info.GetEndColumns();
                    for (int j = 0; j < colInfos.Count; j++){
                        colInfos[j].ColIndex += objsCount;
                    }
                    for(int j = 0; j < mds.Info.Columns.Count; j++){    
                        ds1.Info.Columns.Add(mds.Info.Columns[j]);
                    }
                }
                for( int j = 0; j < mds.Count; j++){
                    AlfaDataSetRow subRow = ds1[i].CreateSubRow();
                    subRow.Reference = mds[j].Reference;
                    for (int k = 0; k < mds.Columns.Count; k++){
                        // Measure value k goes to column objsCount + k, matching the shifted
                        // layout.
                        subRow[objsCount + k].Set(mds[j][k]);
                    }
                }
            }
            ds1.IsTree = true;
            ds1.TreeInfoType = DSTreeInfoType.RowId;
            // Two levels: object rows and their measure sub-rows.
            ds1.Info.TreeLevel = 2;    
            ds1.ExpandAllRows();
            anObject.DataSet = ds1;
        }
        catch (Exception e) {
            anObject.ErrorState.Set(e, AppError.Warning);
        }
    }

}
