/*
 * Manages the evaluation types attached to the base object: OnGetData lists the "EvaluationTypes"
 * references by name, OnAddInstance relates a new type, and OnDetachInstance removes the relation
 * and deletes the CapabilityIndicator records that use that type. Exceptions in each handler are
 * caught and stored in ErrorState, and OnExecuteAction is empty.
 */
using System;


namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CAPM_EvaluationTypes : AlfaExecutable
	{
		#region ○ CT ○  *** CONSTRUCTOR ***
		public CAPM_EvaluationTypes() {}
		#endregion
		#region ■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■

		#region ○ OM MaHa  OnGetData
		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject) 
		{
			try
			{
				// Reset first so a missing relation or an error leaves no stale rows shown.
				anObject.DataSet = null;
				AlfaRefArray evaluationTypes = Cntx.GetRefArrayValue(anObject.BaseReference,"EvaluationTypes");
				if (evaluationTypes.Count == 0)
				{
					return;
				}
				AlfaDataSet ds = Cntx.GetDataSet(evaluationTypes, "Name", "Name");
				// A fresh Info replaces any default one, leaving a single column captioned Name at
				// index 0.
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(SolTr.Translate("Name"), 0 );
				anObject.DataSet = ds;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		#endregion

		#region ○ OM MaHa  OnAddInstance
		[AlfaMethod("PresentationObjectHandler","OnAddInstance")]
		public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				Cntx.AddRelation(anObject.BaseReference, "EvaluationTypes", anInfo.Reference);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		#endregion

		#region ○ OM MaHa  OnDetachInstance
		[AlfaMethod("PresentationObjectHandler","OnDetachInstance")]
		public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				Cntx.RemoveRelation(anObject.BaseReference, "EvaluationTypes", anInfo.Reference);
				// Indicators whose EvaluationType contains the detached reference are deleted, so
				// none refer to a type no longer attached.
				AlfaDeleteSql del = new AlfaDeleteSql("CapabilityIndicator");
				del.Where = "EvaluationType CONTAINS '" + anInfo.Reference + "'";
				Cntx.ModelSource.ExecuteCommandSql(del);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		#endregion

		#region ○ OM MaHa  OnExecuteAction
		[AlfaMethod("PresentationObjectHandler","OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
		}
		#endregion

		#endregion
	}
}
