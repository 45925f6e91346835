/*
 * Editor hooks for a notification monitor. They are built like the consistency monitor handler but
 * use M_NOTE templates and require two queries: the object query in InlineQuery and the recipient
 * query in RecipientQuery. Each query must be non-empty and pass CheckQuery. The first failure
 * stops the checks and lands in the view's error state.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class CONF_NotificationMonitorEditorHandler : AlfaExecutable
	{
		public CONF_NotificationMonitorEditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}
		
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetTextTemplates(IAlfaView aView, IAlfaControl aCtrl)
		{
			try {
				AlfaDataSet ds = GetTextTemplatesDataSet();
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
			if (!bRes)
				return;
			
			try {
				CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");
				
				// Check that query given
				string strSql = Cntx.GetStrValue(aView.BaseReference, "InlineQuery");
				if (strSql == "")
					throw new AlfaSolutionException(SolTr.Translate("The object query must be defined for the notification monitor."));
				
				// The object query is validated before the recipient query is read, so an invalid
				// object query is reported even when the recipient query is empty.
				CheckQuery(strSql);
				
				strSql = Cntx.GetStrValue(aView.BaseReference, "RecipientQuery");
				if (strSql == "")
					throw new AlfaSolutionException(SolTr.Translate("The recipient query must be defined for the notification monitor."));
				
				CheckQuery(strSql);
				
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// Same construction as in the consistency monitor handler, but over the M_NOTE templates.
		/// Unresolved names are skipped, rows are sorted by Name, and then a row is inserted at
		/// position 0.
		/// </summary>
		private AlfaDataSet GetTextTemplatesDataSet()
		{
			AlfaStrArray names = this.Cntx.ModelSource.ViewManager.GetTextTemplateNames("M_NOTE");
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
		
		/// <summary>
		/// Accepts a query that is either Alfa SQL or a native SELECT statement, and throws
		/// otherwise. Only Alfa SQL is passed on to CreateAlfaSqlQuery; a native SELECT passes once
		/// IsSelectStatement accepts it. For example, a native UPDATE statement fails both tests
		/// and raises the "Only SELECT" error.
		/// </summary>
		protected void CheckQuery(string aQuery)
		{
			bool inlineChecked = false;
			if (AlfaSqlParser.IsAQL(aQuery)) {
			} else if (NativeSqlParser.IsSelectStatement(aQuery, Cntx.ModelSource, null)) {
				inlineChecked = true;
			} else {
				throw new AlfaSolutionException(Tr.Translate("Only SELECT statements in native SQL are allowed."));
			}
			
			if (!inlineChecked) {
				AlfaReportManager.CreateAlfaSqlQuery(Cntx, aQuery);
			}


		}
	}
}
