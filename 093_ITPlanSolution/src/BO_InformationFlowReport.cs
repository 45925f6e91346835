/*
 * Builds a flat report of business data and the information flows that use it, for the
 * presentation object's base object. The class of the base object picks the source rows:
 * SolutionBusinessData uses the solution-specific data set definitions, BusinessObject collects
 * every BusinessData whose Type contains it, and BusinessData reports only itself. After each data
 * row, the rows of flows whose Data relation contains that row are appended, and the finished set
 * is assigned to anObject.DataSet. Exceptions are stored in the object's ErrorState rather than
 * thrown.
 */
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution {

[AlfaClass("PresentationObjectHandler")]
public class BO_InformationFlowReport : ObjectRelationExDataSet {
	public BO_InformationFlowReport() {
	}

	[AlfaMethod("PresentationObjectHandler", "OnGetData")]
	public override void OnGetData(AlfaPresentationDataSet anObject) {
		try {
			ReadDefinition(anObject);
			string className = Cntx.GetClassName(anObject.BaseReference);
			if (className == "SolutionBusinessData") {
				AlfaDataSet ds = dsConf.GetDataSet("SolBusinessDataDS", new AlfaRefArray(anObject.BaseReference));
				AlfaDataSet result = dsConf.CreateDataSet("SolResultDS");
				for (int i = 0; i < ds.Count; i++) {
					// Each data row is followed directly by its flows, so data D1 with flows F1
					// and F2, then D2 with none, yields D1, F1, F2, D2.
					AlfaDataSetRow row = result.AddEmptyRow(ds[i].Reference);
					dsConf.PutValues(result, row, ds, i);
					string relationStr = "Data Contains '" + ds[i].Reference + "'";
					AlfaDataSet idf = dsConf.GetDataSet("SolInformationFlowDS", "SolutionInformationFlow", relationStr);
					if (idf.Count != 0) {
						for (int j = 0; j < idf.Count; j++) {
							row = result.AddEmptyRow(idf[j].Reference);
							dsConf.PutValues(result, row, idf, j);
						}
					}
				}
				// The column info is attached only once every data and flow row is in place.
				result.Info = dsConf.CreateDataSetInfo("SolResultDS", "SolResultDSInfo");
				anObject.DataSet = result;
			}
			else {
				AlfaDataSet ds = null;
				switch (className) {
					case "BusinessObject" : {
						// Here the base object is a type, so the rows are all BusinessData linked
						// to it through Type.
						string relationStr = "Type Contains '" + anObject.BaseReference + "'";
						ds = dsConf.GetDataSet("BusinessDataDS", "BusinessData", relationStr);
						break;
					}
					case "BusinessData" : {
						// Here the base object is itself the data row, so the report holds it plus
						// its flows.
						ds = dsConf.GetDataSet("BusinessDataDS", new AlfaRefArray(anObject.BaseReference));
						break;
					}
				}
				AlfaDataSet result = dsConf.CreateDataSet("ResultDS");
				for (int i = 0; i < ds.Count; i++) {
					AlfaDataSetRow row = result.AddEmptyRow(ds[i].Reference);
					dsConf.PutValues(result, row, ds, i);
					string relationStr = "Data Contains '" + ds[i].Reference + "'";
					AlfaDataSet idf = dsConf.GetDataSet("InformationFlowDS", "InformationFlow", relationStr);
					if (idf.Count != 0) {
						for (int j = 0; j < idf.Count; j++) {
							row = result.AddEmptyRow(idf[j].Reference);
							dsConf.PutValues(result, row, idf, j);
						}
					}
				}
				result.Info = dsConf.CreateDataSetInfo("ResultDS", "ResultDSInfo");
				anObject.DataSet = result;
			}
		}
		catch (Exception e) {
			anObject.ErrorState.Set(e);
		}
	}
}
}
