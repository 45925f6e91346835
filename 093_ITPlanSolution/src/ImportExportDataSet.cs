/*
 * Shows the outcome of an import. OnExecuteAction runs a BFImport for the
 * "ImportBusinessFunctions" action and keeps its data set in the ds field. OnGetData shows that
 * data set, or, while there is none, a one-column set with a single "No Action" row.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using ITPlanSolution;


namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ImportExportDataSet : AlfaExecutable
	{
		/// <summary>
		/// Null until an import action has run on this handler instance.
		/// </summary>
		AlfaDataSet ds;
		public ImportExportDataSet() : base()
		{
		}


		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try {
				((PageableDataSetBasedPO)anObject).DataSet = null;
				if(ds == null){
					AlfaDataSet ds = Cntx.CreateDataSet("","");
					ds.AddColumn("Import/Export Result", AlfaValueType.String);

					ds.AddEmptyRow()[0].Set("----------- No Action -----------");
					((PageableDataSetBasedPO)anObject).DataSet = ds;
				}else{
					((PageableDataSetBasedPO)anObject).DataSet = ds;
				}
			}
			catch (System.Exception e) {
				((PageableDataSetBasedPO)anObject).ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try {
				if(anInfo.Name == "ImportBusinessFunctions"){
					BFImport import = new BFImport(Cntx);
					import.Import();
					ds = import.GetDataSet();
				}
			}
			catch (System.Exception e) {
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
