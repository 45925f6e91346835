/*
 * Lists the steps of one workflow that are in the states named in the filter, with one query per
 * artifact class because each class is joined as its own table. A first query finds the distinct
 * step classes. A second finds which steps have events with a message. Each per-class result is
 * then appended into one data set. A final pass over the rows fills the computed columns:
 * remaining days to the due date, the locking user's name with red strikeout styling, comment
 * flags, and row categories. OnExecuteAction releases the lock of the selected step.
 */
using System;
using System.Drawing;
using System.Text;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for WF_CurrentSteps.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class WF_CurrentSteps : AlfaSolutionPresentationObject
	{

		private const int maxRecCount = 300;
		public WF_CurrentSteps() : base()
		{
			this.bAllowClipboard = false;
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				this.ReadDefinition(anObject);

				AlfaSql asql;
				AlfaDataSet mainDs = null;

				// Distinct class and artifact pairs of the workflow's steps. The class named here
				// is later joined as the table that holds each step's artifact.
				asql = new AlfaSql("WorkflowStep", "BaseClass,Artifact",
					"BaseClass");
				asql.Distinct = true;
				asql.Where = "Workflow CONTAINS " +
					anObject.BaseReference.ToSqlString();

				AlfaDataSet baseClassDs = Cntx.GetDataSet(asql);
				AlfaStrArray stepClasses = new AlfaStrArray();

				for (int i = 0; i < baseClassDs.Count; i++)
				{
					string baseClass = baseClassDs.GetString(i, "BaseClass");
					// A step without BaseClass takes its class from the artifact instance itself.
					if (baseClass == "")
					{
						// workflow over the engine step
						AlfaReference artifRef = new AlfaReference(
							baseClassDs.GetString(i, "Artifact"));
						baseClass = Cntx.GetClassName(artifRef);
					}
					string extObject = "";
					// The stored name is reduced to the plain class name, which is used below as a
					// table name.
					baseClass = AlfaClass.ParseClassName(baseClass, ref extObject); // odrzi se ExtObject
					stepClasses.Add(baseClass);
				}
				// Several steps can share a class, so duplicates are removed and each table is
				// queried only once.
				stepClasses.RemoveDuplications();
				baseClassDs = null;
				asql = new AlfaSql("WorkflowEventTable", "Step", "");
				// These are the distinct steps of this workflow that have at least one event with
				// a message. Each row's own step and previous step are looked up here to set the
				// two comment flags.
				asql.Where = "(AND Workflow CONTAINS " + anObject.BaseReference.ToSqlString() + " Message IS NOT NULL)";
				asql.Distinct = true;
				AlfaDataSet commentsDs = Cntx.GetDataSet(asql);
				for (int i = 0; i < stepClasses.Count; i++)
				{
					// An empty class name cannot be joined as a table, so it is skipped.
					if (stepClasses[i] == "")
						continue;
					string talbeName = stepClasses[i];
					// dohvat podakata za workflow koji nisu startStep i koji nisu izvrseni
					// ili su u trenutnom startu
					asql = new AlfaSql("WorkflowStep",
						"Workflow.RefStr,Workflow.Locker,Workflow.Caption,WorkflowStep.Caption,WorkflowStep.StartStep," +
						"WorkflowStep.Buttons,WorkflowStep.Name,WorkflowStep.Confirmable,WorkflowStep.State,WorkflowStep.LastError,Workflow.Template,WorkflowStep.ID," +
						"WorkflowStep.Start,WorkflowStep.Locker,WorkflowStep.Artifact,WorkflowStep.PreviousStep,WorkflowStep.DueDate,WorkflowStep.Buttons," +
						talbeName + ".ID" + "," + talbeName + ".Name",
						"WorkflowStep.Start,WorkflowStep.Caption,WorkflowStep.Confirmable,Workflow.Caption");
					// Inner joins drop any step whose workflow or artifact row is not found. As a
					// result, each step appears only under the class table that holds its
					// artifact.
					asql.Join = "INNERJOIN Workflow ON Workflow.RefStr = WorkflowStep.Workflow" +
						" INNERJOIN " + talbeName + " ON WorkflowStep.Artifact = " + talbeName + ".RefStr";
					// The filter is built in prefix form, (AND workflow-condition (OR state = ...
					// state = ...)). The closing "))" ends both the OR group and the AND group.
					asql.Where = "(AND WorkflowStep.Workflow CONTAINS " + anObject.BaseReference.ToSqlString();
					asql.Where += "(OR  WorkflowStep.State = '" + AlfaWorkflowStep.States.Canceled.ToString() + "'";
					asql.Where += " WorkflowStep.State = '" + AlfaWorkflowStep.States.Suspended.ToString() + "'";
					asql.Where += " WorkflowStep.State = '" + AlfaWorkflowStep.States.Suspended.ToString() + "'";
					asql.Where += " WorkflowStep.State = '" + AlfaWorkflowStep.States.Suspended.ToString() + "'";
					asql.Where += " WorkflowStep.State = '" + AlfaWorkflowStep.States.Suspended.ToString() + "'";
					asql.Where += " WorkflowStep.State = '" + AlfaWorkflowStep.States.Suspended.ToString() + "'";
					asql.Where += " WorkflowStep.State = '" + AlfaWorkflowStep.States.Pending.ToString() + "'";
					asql.Where += "))";

					AlfaDataSet ds = Cntx.GetDataSet(asql);

					// These computed columns start empty and are filled only in the row pass
					// below.
					ds.AddColumn("Remain", AlfaValueType.Integer);
					ds.AddColumn("LockedBy", AlfaValueType.String);
					ds.AddColumn("CurrentStepComment", AlfaValueType.Boolean);
					ds.AddColumn("PreviousStepComment", AlfaValueType.Boolean);

					ds.Info = new AlfaDataSetInfo();
					ds.Info.CreateColInfo(SolTr.Translate("Workflow"), ds.GetColIndex("Workflow.Caption"));
					ds.Info.CreateColInfo(SolTr.Translate("Object Name"), ds.GetColIndex(talbeName + ".Name"));
					ds.Info.CreateColInfo(SolTr.Translate("Object ID"), ds.GetColIndex(talbeName + ".ID"));
					ds.Info.CreateColInfo(SolTr.Translate("Current Workflow Step"), ds.GetColIndex("WorkflowStep.Caption"));
					ds.Info.CreateColInfo(SolTr.Translate("Current Workflow Step ID"), ds.GetColIndex("WorkflowStep.ID"));
					ds.Info.CreateColInfo(SolTr.Translate("Current Workflow Step State"), ds.GetColIndex("WorkflowStep.State"));
					ds.Info.CreateColInfo(SolTr.Translate("Enter Date"), ds.GetColIndex("WorkflowStep.Start"));
					ds.Info.CreateColInfo(SolTr.Translate("Remaining Days"), ds.GetColIndex("Remain"));
					ds.Info.CreateColInfo(SolTr.Translate("Ready"), ds.GetColIndex("WorkflowStep.Confirmable"));
					ds.Info.CreateColInfo(SolTr.Translate("Locked By"), ds.GetColIndex("LockedBy"));
					ds.Info.CreateColInfo(SolTr.Translate("Current Workflow Step Comments"), ds.GetColIndex("CurrentStepComment"));
					ds.Info.CreateColInfo(SolTr.Translate("Previous Workflow Step Comments"), ds.GetColIndex("PreviousStepComment"));

					// The first per-class result becomes the main set and later ones are appended
					// to it. If every class was skipped, mainDs stays null and the presentation
					// object receives a null DataSet.
					if (mainDs == null)
						mainDs = ds;
					else
						mainDs.AddDataSet(ds, true);
				}
				if (mainDs != null)
				{
					for (int i = 0; i < mainDs.Count; i++)
					{
						// start time
						DateTime stime = mainDs.GetDate(i, "WorkflowStep.Start");
						DateTime dueTime = mainDs.GetDate(i, "WorkflowStep.DueDate");
						// MinValue means the step has no due date, so Remain stays empty.
						// Otherwise it counts whole calendar days from today. For example, due on
						// the 12th and today the 9th gives 3, and due on the 7th gives -2.
						if (dueTime != DateTime.MinValue)
						{
							DateTime now = DateTime.Today;
							int depth = (int)dueTime.Date.Subtract(now.Date).TotalDays;
							mainDs[i].Values[mainDs.GetColIndex("Remain")].Set(depth);
						}
						AlfaReference lockRef = mainDs.GetReference(i, "WorkflowStep.Locker");
						// A locked step is shown in red with strikeout in the application font.
						// LockedBy gets the locker's first name and name joined by a space.
						if (!lockRef.IsEmpty)
						{
							mainDs[i].RowInfo = DSStyle.RedInfo;
							TextAttributes atts = Cntx.ModelSource.GuiScheme.AppFont;
							Font font = mainDs.GetFont(atts.Name, atts.Size, FontStyle.Strikeout);
							mainDs[i].RowInfo.Font = font;
							string sname = Cntx.GetInstanceImage(lockRef, "FirstName,Name", " ");
							mainDs[i].Values[mainDs.GetColIndex("LockedBy")].Set(sname);
						}
						// The flag is set only when this row's own step has a commented event;
						// otherwise the cell stays unset.
						if (commentsDs.FindRowByValue("Step", mainDs[i].Reference) != null)
							mainDs[i].Values[mainDs.GetColIndex("CurrentStepComment")].Set(true);
						AlfaReference previousStepRef = mainDs.GetReference(i, "WorkflowStep.PreviousStep");
						if (!previousStepRef.IsEmpty && commentsDs.FindRowByValue("Step", previousStepRef) != null)
							mainDs[i].Values[mainDs.GetColIndex("PreviousStepComment")].Set(true);
						// Steps that failed because no responsible users were found get a category
						// that marks them for resolving.
						if (mainDs.GetString(i, "WorkflowStep.LastError").Equals(WorkflowErrors.StepResponsiblesNotFound.ToString()))
							mainDs[i].Category = "ResolveResponsibleNotFound";
						// A non-start step whose button flags include delegation gets "Delegate"
						// added to its category. A row can then carry both categories, for example
						// "ResolveResponsibleNotFound,Delegate".
						if (!mainDs.GetBool(i, "WorkflowStep.StartStep"))
						{
							AlfaWorkflowStepTemplate.Buttons buttons = (AlfaWorkflowStepTemplate.Buttons)mainDs.GetInt(i, "WorkflowStep.Buttons");
							if (buttons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_DELEGATE))
							{
								if (String.IsNullOrWhiteSpace(mainDs[i].Category))
									mainDs[i].Category = "Delegate";
								else
									mainDs[i].Category += ",Delegate";
							}
						}
					}
				}
				anObject.DataSet = mainDs;
			}
			catch (System.Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			// The base handling always runs first. The lock release below happens only when at
			// least one row is selected.
			base.OnExecuteAction(anObject, anInfo);
			try
			{
				if (anObject.GetSelection().Count == 0)
					return;

				if (anInfo.Name == "ReleaseLock")
				{
					// The step is taken from anInfo.Reference. ObjectUpdate is set as the next
					// operation, so the list can be refreshed and show the step unlocked.
					AlfaWorkflow.UnlockStep(Cntx.ModelSource, anInfo.Reference);
					anInfo.Message = SolTr.Translate("The lock for the workflow step has been released.");
					anInfo.NextOperation = ButtonOperation.ObjectUpdate;
				}
			}
			catch (System.Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}

		}
	}
}
