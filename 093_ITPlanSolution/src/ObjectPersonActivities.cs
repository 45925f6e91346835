/*
 * Lists, for the current user, the workflow steps on the base object that are still waiting for
 * their sign-off and the open assignments they hold on it. Both lists are combined into one
 * dataset whose Category column names each group on its first row only.
 */
#region

using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

#endregion


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectPersonActivities : AlfaExecutable
    {
        public ObjectPersonActivities()
        {

        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
			try
			{
				AlfaReference userRef = Cntx.ModelSource.User.Reference;

				AlfaSql sql = new AlfaSql("WorkflowStep", "WorkflowStep.Caption,WorkflowStep.Start,WorkflowStep.End,WorkflowStep.State,WorkflowStep.SignOnUsers,WorkflowStep.SignOffUsers", "");
                // Steps are matched by their Artifact containing the base object's reference.
                sql.SetVersion5();
                sql.Where = "WorkflowStep.Artifact CONTAINS " + anObject.BaseReference.ToSqlString();
				AlfaDataSet dsWF = Cntx.GetDataSet(sql);
				dsWF.InsertColumn(0, "Category", AlfaValueType.String);
				dsWF.Info = new AlfaDataSetInfo();
				dsWF.Info.CreateColInfo(SolTr.Translate("Category"), dsWF.GetColIndex("Category"), 20);
				dsWF.Info.CreateColInfo(SolTr.Translate("Caption"), dsWF.GetColIndex("WorkflowStep.Caption"), 100);

				// A step stays only if it is Pending, the user is among its sign-on users and not
				// yet among its sign-off users; the loop runs backwards so that removing a row
				// does not skip the next one.
				for (int i = dsWF.Count - 1; i >= 0; i--)
				{
					string state = dsWF.GetString(i, "WorkflowStep.State");
					AlfaRefArray signOnUsers = dsWF.GetRefArray(i, "WorkflowStep.SignOnUsers");
					AlfaRefArray signOffUsers = dsWF.GetRefArray(i, "WorkflowStep.SignOffUsers");

					if (state.Equals(AlfaWorkflowStep.States.Pending.ToString()) &&
						signOnUsers.Contains(userRef) &&
						!signOffUsers.Contains(userRef))
					{
						continue;
					}

					dsWF.Rows.RemoveAt(i);
				}

				// The user lists are needed only for filtering, so they are dropped afterwards.
				dsWF.RemoveColumn("WorkflowStep.SignOnUsers");
				dsWF.RemoveColumn("WorkflowStep.SignOffUsers");

				if (dsWF.Count > 0)
				{
					dsWF.SetValue(0, "Category", SolTr.Translate("Workflow Activities"));
				}

				// "Closed" is used unless a release status definition for Assignment supplies its
				// own closed status.
				string statusClosed = "Closed";
				AlfaReleaseStatusDef rd = Cntx.ReleaseStatusManager.GetReleaseStatusDef("Assignment");
				
				if (rd != null)
                {
					statusClosed = rd.ClosedStatus;
				}
				
				sql = new AlfaSql("Assignment", "Name", "Name");
				// Assignments must belong to the object, be assigned to the user, and have a
				// status that is either null or not like the closed status.
				sql.Where = "(AND BelongsTo Contains " + anObject.BaseReference.ToSqlString() + " AssignedTo Contains " + userRef.ToSqlString() + "(OR Status NOT LIKE '" + statusClosed + "' Status IS NULL))";
				AlfaDataSet dsAss = Cntx.GetDataSet(sql);
				dsAss.InsertColumn(0, "Category", AlfaValueType.String);
				// Assignment rows are appended only when there are any, after adding the date and
				// state columns.
				if (dsAss.Count > 0)
				{
					dsAss.SetValue(0, "Category", SolTr.Translate("Assignments"));
					dsAss.AddColumn("StartDate", AlfaValueType.DateTime);
					dsAss.AddColumn("EndDate", AlfaValueType.DateTime);
					dsAss.AddColumn("State", AlfaValueType.String);
					dsWF.AddDataSet(dsAss);
				}

				anObject.DataSet = dsWF;
			}
			catch (Exception ex)
			{
				// Only the exception message is kept in the error state.
				anObject.ErrorState.SetError(ex.Message);
			}
		}
	}
}
