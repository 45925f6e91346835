/*
 * On a confirmed exit the shared date check runs first. A business support in the retired object
 * state must have an end date that is not after the referenced Object's end date; any other state
 * goes through BusinessSupportManager validation.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;


namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class SOLBSP_EditorHandler : BSUPPORT_EditorHandler
	{
		public SOLBSP_EditorHandler() { }

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes) { return; }

			try
			{
				CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");

				string retiredState = ObjectStateManager.GetRetiredStateName(Cntx);

				if (Cntx.GetStrValue(aView.BaseReference, "ObjectState") == retiredState)
				{
					if (CommonUtil.IsPropertyControlAvailable(aView, "EndDate"))
					{
						// Despite its name, startDate holds the EndDate value here, and
						// DateTime.MinValue means no end date was entered.
						DateTime startDate = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
						if (startDate == DateTime.MinValue)
						{
							throw new AlfaSolutionException(SolTr.Translate("You must define an end date for the retired business support."));
						}

						AlfaReference refObject = Cntx.GetRefValue(aView.BaseReference, "Object");

						AlfaDataSet objDS = Cntx.GetDataSet(refObject, "EndDate", "");
						// An empty data set means the referenced Object could not be read, so the
						// comparison can't be made.
						if (objDS.Count == 0)
							throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));

						DateTime objectEndDate = objDS.GetDate(0, "EndDate");

						// An object without an end date (MinValue) skips the comparison, and equal
						// end dates pass.
						if (objectEndDate != DateTime.MinValue && startDate > objectEndDate)
						{
							throw new AlfaSolutionException(SolTr.Translate("The end date of the selected object does not correspond to the end date of the application."));
						}
					}
				}
				else
				{
					CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");

					BusinessSupportManager.ValidateBusinessSupportObject(Cntx, aView.BaseReference);
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
