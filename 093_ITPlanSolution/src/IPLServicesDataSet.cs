/*
 * Lists the host object's "Services" references with their Name and Description. It also links
 * each instance created from this view into that relation, so the new instance appears in the
 * list. Errors from either handler are stored in the error state instead of being thrown.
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
	public class IPLServicesDataSet : AlfaExecutable
	{
		public IPLServicesDataSet() : base()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try {
				var services = Cntx.GetRefArrayValue(anObject.BaseReference,"Services");
				var ds = Cntx.GetDataSet(services, "Name,Description", "Name");
				((PageableDataSetBasedPO)anObject).DataSet = ds;
			}
			catch (System.Exception e) {
				((PageableDataSetBasedPO)anObject).ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try {
					Cntx.AddRelation(anObject.BaseReference,"Services",anInfo.Reference);
					}
			catch (Exception e) {
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
