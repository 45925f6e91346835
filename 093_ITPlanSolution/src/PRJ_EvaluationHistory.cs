/*
 * Lists the indicator assessment history recorded in ProjectIndicatorTrace for the base project.
 * Each entry is joined with its indicator type and project name and ordered by indicator name,
 * then update time. A single handler runs the query, points each row at its indicator type,
 * defines the visible columns and adds a picture column built from the raw value.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Project Evaluation History PO Handler
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_EvaluationHistory : AlfaExecutable
	{
		#region Constructors
		public PRJ_EvaluationHistory() { }
		#endregion Constructors
		#region Event Handlers

		/// <summary>
		/// Event handler for gettings the project's indicators assessment history.
		/// </summary>
		/// <param name="anObject"></param>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
            {
                AlfaReference baseRef = anObject.BaseReference;

                AlfaSql sql = new AlfaSql("ProjectIndicatorTrace",
                    "Project.Name,IndicatorType.REFSTR,IndicatorType.Name,ProjectIndicatorTrace.Value,ProjectIndicatorTrace.SemanticValue,ProjectIndicatorTrace.Comments,ProjectIndicatorTrace.TargetValue,ProjectIndicatorTrace.CurrentValue,ProjectIndicatorTrace.UpdateTime,ProjectIndicatorTrace.LAST_UPDATE_USER",
                    "IndicatorType.Name,ProjectIndicatorTrace.UpdateTime");
                sql.Join = "INNERJOIN IndicatorType ON ProjectIndicatorTrace.IndicatorType = IndicatorType.REFSTR\r\nINNERJOIN Project ON ProjectIndicatorTrace.Object = Project.REFSTR";
                sql.Where = "ProjectIndicatorTrace.Object CONTAINS '" + baseRef + "'";
                AlfaDataSet ds = Cntx.GetDataSet(sql);

                // An empty history only sets the caption. The empty data set is still laid out and
                // assigned.
                if (ds.Count == 0)
                    anObject.CaptionBarString = SolTr.Translate("The project has no evaluation history.");

				// Each row's reference is set to the indicator type instead of the trace record,
				// so row actions act on the indicator.
				for(int i=0; i<ds.Count; ++i)
					ds[i].Reference = ds.GetReference(i, "IndicatorType.REFSTR");

                // A new info object replaces the query's own layout, and only the columns listed
                // below get a title and width.
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Indicator"), ds.GetColIndex("IndicatorType.Name"), 15);
                ds.Info.CreateColInfo(SolTr.Translate("Value"), ds.GetColIndex("ProjectIndicatorTrace.SemanticValue"), 6);
                ds.Info.CreateColInfo(SolTr.Translate("Comments"), ds.GetColIndex("ProjectIndicatorTrace.Comments"), 15);
                ds.Info.CreateColInfo(SolTr.Translate("Target Value"), ds.GetColIndex("ProjectIndicatorTrace.TargetValue"), 6);
                ds.Info.CreateColInfo(SolTr.Translate("Current Value"), ds.GetColIndex("ProjectIndicatorTrace.CurrentValue"), 6);
                ds.Info.CreateColInfo(SolTr.Translate("Updated"), ds.GetColIndex("ProjectIndicatorTrace.UpdateTime"), 6);
                ds.Info.CreateColInfo(SolTr.Translate("Updated by"), ds.GetColIndex("ProjectIndicatorTrace.LAST_UPDATE_USER"), 15);

                ProjectEvaluationManager mngr = new ProjectEvaluationManager(Cntx);
                // The picture column is derived from the raw Value column, which has no column
                // info of its own.
                mngr.AddPictureColumn(ds, "ProjectIndicatorTrace.Value");
                ds.Info.RowHeight = 23;
                
                anObject.DataSet = ds;        
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.None);
			}
		}

		#endregion Event Handlers
	}
}
