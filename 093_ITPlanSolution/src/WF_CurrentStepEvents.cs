/*
 * Fills a tree data set with the workflow events recorded for one step, ordered by time stamp. The
 * step is resolved once per handler instance through the virtual GetStepReference, so a subclass
 * can list the events of a different step with the same query and columns. When no step is found,
 * the presentation object gets no data.
 */
using System;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for WF_CurrentStepEvents.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class WF_CurrentStepEvents : AlfaSolutionPresentationObject
	{
		/// <summary>
		/// Set after the first OnGetData, so the step lookup is not repeated when the same handler
		/// refreshes the data.
		/// </summary>
		protected bool bInit;
		protected AlfaReference stepRef = AlfaReference.Empty;

		public WF_CurrentStepEvents()
			: base()
		{
			this.bAllowClipboard = false;
		}

		public virtual AlfaReference GetStepReference(AlfaPresentationObject anObject)
		{
			return anObject.BaseReference;
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				if (!bInit)
				{
					stepRef = this.GetStepReference(anObject);
					bInit = true;
				}
				// Nothing is listed when no step was resolved, for example when the subclass finds
				// no previous step. In that case the DataSet is left untouched.
				if (stepRef.IsEmpty)
					return;

				AlfaSql asql = new AlfaSql("WorkflowEventTable", "Type,ActorInfo,AffectedActorsInfo,Message,TimeStamp", "TimeStamp");
				asql.Where = "Step Contains " + stepRef.ToSqlString();

				AlfaDataSet ds = Cntx.GetDataSet(asql);
				ds.IsTree = true;
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(SolTr.Translate("Event"), ds.GetColIndex("Type"));
				ds.Info.CreateColInfo(SolTr.Translate("Initiator of Action"), ds.GetColIndex("ActorInfo"));
				ds.Info.CreateColInfo(SolTr.Translate("Affected Users"), ds.GetColIndex("AffectedActorsInfo"));
				ds.Info.CreateColInfo(SolTr.Translate("Comment"), ds.GetColIndex("Message"));
				ds.Info.CreateColInfo(SolTr.Translate("Time Stamp"), ds.GetColIndex("TimeStamp"));
				ds.ExpandAllRows();
				anObject.DataSet = ds;
			}
			catch (System.Exception ex)
			{
				// Any failure in the query or the column setup is reported on the presentation
				// object instead of being thrown.
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
