/*
 * Lists the current person's form upload jobs for the base object and gives access to their
 * attached documents. OnGetData queries FormUploadJob rows where Person and Object match, and sets
 * up four translated columns. OnDeleteInstance deletes the document attached to the job through
 * the document manager. OnExecuteAction handles DownloadDocument for the first selected job: it
 * returns the attached document as the result file, or a message when none is attached. Exceptions
 * are stored in ErrorState.
 */
using System;
using System.Data;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	////////////////////////////////////////////////////
	// CREP_FormUploadJobs
	////////////////////////////////////////////////////
	[AlfaClass("PresentationObjectHandler")]
	public class CREP_FormUploadJobs : AlfaExecutable
	{
		public CREP_FormUploadJobs()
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
				// The data set is cleared first, so when there is no current person, the early
				// return leaves no stale data.
				anObject.DataSet = null;
				AlfaReference userRef = PersonManager.GetCurrentPerson(Cntx);
				if (userRef.IsEmpty)
					return;
				AlfaSql comm = new AlfaSql("FormUploadJob", "Name,State,StartDate,ExpireDate",
					"Name,State,StartDate,ExpireDate");
				// Only jobs linked to both the current person and the base object are listed.
				comm.Where = "(AND Person Contains " + userRef.ToSqlString() +
					" Object Contains " + anObject.BaseReference.ToSqlString() + ")";
				AlfaDataSet ds = Cntx.GetDataSet(comm);
				ds.Info = new AlfaDataSetInfo();
				// Column widths are 33, 20, 33 and 20.
				ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 33, true);
				ds.Info.CreateColInfo(SolTr.Translate("Report Status"), ds.GetColIndex("State"), 20, true);
				ds.Info.CreateColInfo(SolTr.Translate("Creation Date"), ds.GetColIndex("StartDate"), 33, true);
				ds.Info.CreateColInfo(SolTr.Translate("Expiration Date"), ds.GetColIndex("ExpireDate"), 20, true);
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
				// A job without a Document reference leaves the document manager untouched.
				AlfaReference docRef = Cntx.GetRefValue(anInfo.Reference, "Document");
				if (!docRef.IsEmpty)
				{
					DocNodeInfo node = Cntx.ModelSource.DocManager.GetNodeInfoFromRef(docRef);
					Cntx.ModelSource.DocManager.DeleteDocument(node);
				}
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
					AlfaRefArray selectedRows = anObject.GetSelection();
					if (selectedRows.Count == 0)
						return;

					// Only the first selected row is used, even if several are selected.
					AlfaReference srcRef = selectedRows[0];
					AlfaReference docRef = Cntx.GetRefValue(srcRef, "Document");
					if (!docRef.IsEmpty)
					{
						// The result file names the document as "IDocument:" followed by its
						// reference.
						anInfo.ResultFile = "IDocument:" + docRef;
					}
					else
					{
						anInfo.NextOperation = ButtonOperation.Message;
						anInfo.Message = SolTr.Translate("A document is not attached.");
					}
				}
			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}
	}
}
