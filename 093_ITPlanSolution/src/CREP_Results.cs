/*
 * Lists the documents owned by the current user and lets the user download or delete them.
 * OnGetData first removes the user's expired documents, at most once per handler instance. It then
 * queries ALFA_IDOCUMENT for the user's documents, showing name, creation date and expiry date.
 * OnDeleteInstance deletes the document node resolved from the action's reference. OnExecuteAction
 * handles DownloadDocument when at least one row is selected: it returns the action's reference as
 * an "IDocument:" result file and asks for an Edit operation next. Errors are stored in
 * ErrorState.
 */
using System;
using System.Data;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	////////////////////////////////////////////////////
	// CREP_Results
	////////////////////////////////////////////////////
	[AlfaClass("PresentationObjectHandler")]
	public class CREP_Results : AlfaExecutable
	{
		/// <summary>
		/// Guards DeleteExpiredDocuments so that the cleanup runs only on the first OnGetData of
		/// this instance.
		/// </summary>
		private bool bDeleteDocuments = true;

		public CREP_Results()
		{
		}

		////////////////////////////////////////////////////////////////////////////////////////
		// OnGetData
		//
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Expired documents are removed before the query, so they never appear in the
				// list.
				DeleteExpiredDocuments();

				anObject.DataSet = null;
				AlfaReference userRef = Cntx.GetCurrentUser().Reference;
				AlfaSql comm = new AlfaSql("ALFA_IDOCUMENT",
					"SHOW_NAME,CREATION_DATE,EXPIRE_DATE",
					"SHOW_NAME,CREATION_DATE,EXPIRE_DATE");
				// The user reference is quoted as a string literal in the USER filter.
				comm.Where = "USER Contains '" + userRef + "'";
				AlfaDataSet ds = Cntx.GetDataSet(comm);
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(SolTr.Translate("Name"),
					ds.Columns.IndexOf("SHOW_NAME"), 33, true);
				ds.Info.CreateColInfo(SolTr.Translate("Creation Date"),
					ds.Columns.IndexOf("CREATION_DATE"), 33, true);
				ds.Info.CreateColInfo(SolTr.Translate("Expiration Date"),
					ds.Columns.IndexOf("EXPIRE_DATE"), 33, true);
				anObject.DataSet = ds;
			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}

		////////////////////////////////////////////////////////////////////////////////////////
		// OnDeleteInstance
		//
		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The action's reference is resolved directly to a document node, since each row
				// here is a document.
				DocNodeInfo docNode = Cntx.ModelSource.DocManager.GetNodeInfoFromRef(anInfo.Reference);
				Cntx.ModelSource.DocManager.DeleteDocument(docNode);
			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}

		////////////////////////////////////////////////////////////////////////////////////////
		// OnExecuteAction
		//
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public virtual void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "DownloadDocument")
				{
					// The selection is only checked to be non-empty; the file returned comes from
					// anInfo.Reference, not from the selection.
					AlfaRefArray selectedRows = anObject.GetSelection();
					if (selectedRows.Count == 0)
						return;
					anInfo.ResultFile = "IDocument:" + anInfo.Reference;
					anInfo.NextOperation = ButtonOperation.Edit;
				}
			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}

		////////////////////////////////////////////////////////////////////////////////////////
		// DeleteExpiredDocuments
		//
		private void DeleteExpiredDocuments()
		{
			if (!bDeleteDocuments)
				return;
			// The flag is cleared before the delete runs, so the cleanup is not attempted again
			// even if the delete throws.
			bDeleteDocuments = false;
			AlfaReference userRef = Cntx.GetCurrentUser().Reference;
			DateTime dte = DateTime.Today;
			AlfaDeleteSql sql = new AlfaDeleteSql("ALFA_IDOCUMENT");
			// A document is removed once its expiry date is today or earlier, so one that expires
			// today is already deleted.
			sql.Where = "(AND USER Contains '" + userRef +
				"' EXPIRE_DATE <= '" + Cntx.GetDateSqlString(dte) + "')";
			Cntx.ModelSource.ExecuteCommandSqlDirect(sql, true);
		}
	}
}
