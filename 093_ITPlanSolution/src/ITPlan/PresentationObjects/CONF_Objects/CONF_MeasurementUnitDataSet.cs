/*
 * Loads measurement units into a presentation dataset: it queries Name, Description, Code and
 * Symbol from MeasurementUnit, attaches translated column captions, and hands the result to the
 * caller's object. Any exception is recorded on that object's error state instead of propagating.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;
using System.Security.Cryptography;

namespace ITPlan.PresentationObjects.CONF_Objects
{
	[AlfaClass("PresentationObjectHandler")]
	public class CONF_MeasurementUnitDataSet : AlfaExecutable
	{

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaSql qry = new AlfaSql("MeasurementUnit", "Name,Description,Code,Symbol" , "Name");
				AlfaDataSet dataSet = Cntx.GetDataSet(qry);
				dataSet.Info = new AlfaDataSetInfo();
				dataSet.Info.CreateColInfo(ITPlanSolution.SolTr.Translate("Name"), dataSet.GetColIndex("Name"));
				dataSet.Info.CreateColInfo(ITPlanSolution.SolTr.Translate("Description"), dataSet.GetColIndex("Description"));
                dataSet.Info.CreateColInfo(ITPlanSolution.SolTr.Translate("Measurement Unit Code"), dataSet.GetColIndex("Code"));
                dataSet.Info.CreateColInfo(ITPlanSolution.SolTr.Translate("Measurement Unit Symbol"), dataSet.GetColIndex("Symbol"));

                // Assigned only after every caption is attached, so on failure this method never
                // sets a dataset.
                anObject.DataSet = dataSet;
			}
			catch (Exception e) 
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
