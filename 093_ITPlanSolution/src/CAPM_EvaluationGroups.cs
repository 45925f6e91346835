/*
 * Manages the list of evaluation groups attached to the base object: OnGetData lists the
 * "EvaluationGroups" references by name, OnAddInstance adds a relation, and OnDetachInstance
 * removes one and deletes the CapabilityIndicator records tied to that group. Each handler catches
 * its exceptions and stores them in the presentation object's ErrorState instead of throwing, and
 * OnExecuteAction does nothing.
 */
using System;



namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CAPM_EvaluationGroups : AlfaExecutable
	{
		#region ○ CT ○  *** CONSTRUCTOR ***
		public CAPM_EvaluationGroups() {}
		#endregion
		#region ■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■

		#region ○ OM MaHa  OnGetData
		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject) 
		{
			try
			{
				// Clearing the data set first means an empty relation or an exception leaves the
				// view with no data instead of an earlier result.
				anObject.DataSet = null;
				AlfaRefArray evaluationGroups = Cntx.GetRefArrayValue(anObject.BaseReference,"EvaluationGroups");
				if (evaluationGroups.Count == 0)
				{
					return;
				}
				AlfaDataSet ds = Cntx.GetDataSet(evaluationGroups, "Name", "Name");
				ds.CreateDefaultInfo();
				// Only the first column gets a translated caption, and the guard skips this when
				// the default info produced no columns.
				if (ds.Info.Columns.Count>0)
				{
					ds.Info.Columns[0].ShowName = Tr.Translate("Name");
				}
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
				Cntx.AddRelation(anObject.BaseReference, "EvaluationGroups", anInfo.Reference);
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
				Cntx.RemoveRelation(anObject.BaseReference, "EvaluationGroups", anInfo.Reference);
				// Detaching also deletes every CapabilityIndicator whose Evaluator contains this
				// group's reference, so its indicators do not outlive its membership.
				AlfaDeleteSql delete = new AlfaDeleteSql("CapabilityIndicator");
				delete.Where = "Evaluator CONTAINS '" + anInfo.Reference + "'";
				Cntx.ModelSource.ExecuteCommandSql(delete);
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
