/*
 * Editor hooks for a consistency monitor. OnGetTextTemplates offers the M_CON text templates in a
 * picker with the stored TextTemplate selected. OnExitView checks the date pair and the inline
 * query when the view is accepted. Failures from either step go into the view's error state
 * instead of being thrown.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class CONF_ConsistencyMonitorEditorHandler : AlfaExecutable
	{
		public CONF_ConsistencyMonitorEditorHandler()
		{
		}

		/// <summary>
		/// Nothing is prepared on entry; each handler below reads what it needs from the view.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}
		
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetTextTemplates(IAlfaView aView, IAlfaControl aCtrl)
		{
			try {
				AlfaDataSet ds = GetTextTemplatesDataSet();
				// The stored TextTemplate string is used to select the matching row of the
				// template list.
				string name = Cntx.GetStrValue(aView.BaseReference, "TextTemplate");
				ds.Select(name, true);
				aCtrl.DataSet = ds;
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// A cancelled exit skips all checks.
			if (!bRes)
				return;

			try {				
				CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");
				
				// Check that query given
				string strSql = Cntx.GetStrValue(aView.BaseReference, "InlineQuery");
				// An empty inline query is rejected with a translated message, which the catch
				// below puts into the error state.
				if (strSql == "")
					throw new AlfaSolutionException(SolTr.Translate("The query has not been defined for the monitor."));
								
				// If Alfa SQL see that it can be parsed
				if (AlfaSqlParser.IsAQL(strSql))
					AlfaReportManager.CreateAlfaSqlQuery(Cntx, strSql);
				

			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// Builds a one-column data set of the M_CON template names. Each row carries its caption
		/// in the model's culture as translated text. Names for which GetTextTemplate returns null
		/// are left out, and the rows are sorted by Name with a row inserted at position 0.
		/// </summary>
		private AlfaDataSet GetTextTemplatesDataSet()
		{
			AlfaStrArray names = this.Cntx.ModelSource.ViewManager.GetTextTemplateNames("M_CON");
			AlfaTextTemplateArray templates = new AlfaTextTemplateArray(names.Count);
			for (int i = 0; i < names.Count; i++) {
				AlfaTextTemplate aTemplate = this.Cntx.ModelSource.ViewManager.GetTextTemplate(names[i]);
				if (aTemplate != null)
					templates.Add(aTemplate);
			}
			AlfaDataSet ds = this.Cntx.CreateDataSet("", "");
			ds.AddColumn("Name", AlfaValueType.String, false);
			string mmSrcCulture = new AlfaMMCulture(this.Cntx.ModelSource.MMCulture).Name;
			for (int i = 0; i < templates.Count; i++){
				AlfaTextTemplate aTemplate = templates[i];
				string locstr = aTemplate.GetLocaleCaption(mmSrcCulture);
				AlfaDataSetRow dsRow = ds.AddEmptyRow();
				dsRow[0].Set(aTemplate.Name);
				dsRow[0].TranslatedDatum = locstr;
			}
			ds.SortByColumn("Name");
			ds.InsertRow(0);
			return ds;
		}
	}
}
