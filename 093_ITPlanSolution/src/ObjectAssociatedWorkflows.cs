/*
 * Builds a three-level tree of the workflow steps attached to the presented object, and releases
 * step locks on request. OnGetData runs three queries: the steps with their workflows, the steps
 * that have event messages, and the people holding locks. It then groups each step under its
 * workflow, and each workflow under its template. Step rows get flags, colours and a Category
 * string of action names that depend on the current user's sign-on state and on who holds the
 * lock. OnExecuteAction handles only the "ReleaseLock" action and asks the caller to refresh
 * afterwards.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Drawing;
using System.Text;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ObjectAssociatedWorkflows : AlfaExecutable
	{
		public ObjectAssociatedWorkflows()
		{
		}

		/// <summary>
		/// The query is sorted by workflow caption, workflow start and step start, so rows of one
		/// workflow arrive together. Template and workflow parent rows are created on first sight
		/// and found again through the two hashtables. Any exception is reported through the
		/// presented object's error state instead of being thrown, and no data set is assigned in
		/// that case.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaReference myUserReference = base.Cntx.ModelSource.User.Reference;
				Color selectedColor = Color.Yellow;
				Color blue = Color.LightSteelBlue;
				AlfaSql alfaSql = new AlfaSql("WorkflowStep", "Workflow.ID,Workflow.Locker,Workflow.Caption,Workflow.State,Workflow.Start,Workflow.End,Workflow.Template,WorkflowStep.ID,WorkflowStep.Caption,WorkflowStep.Start,WorkflowStep.Workflow,WorkflowStep.End,WorkflowStep.State,WorkflowStep.SignOnUsers,WorkflowStep.SignOffUsers,WorkflowStep.PreviousStep,WorkflowStep.Locker,WorkflowStep.Buttons,WorkflowStep.Confirmable,WorkflowStep.StartStep", "Workflow.Caption,Workflow.Start,WorkflowStep.Start");
				alfaSql.Join = "INNERJOIN Workflow ON Workflow.RefStr = WorkflowStep.Workflow";
				alfaSql.Where = "WorkflowStep.Artifact CONTAINS " + anObject.BaseReference.ToSqlString();
				AlfaDataSet dataSet = base.Cntx.GetDataSet(alfaSql);
				AlfaRefArray rowsReferences = dataSet.GetRowsReferences();
				// Previous steps are added to the step references so that the comment query also
				// covers them, which PreviousStepComment relies on. RemoveDuplications keeps a
				// step from being listed twice when it is also another step's predecessor.
				rowsReferences.AddRange(dataSet.GetColumnRefArray("WorkflowStep.PreviousStep"));
				rowsReferences.RemoveDuplications();
				AlfaSelectSql alfaSelectSql = new AlfaSelectSql("WorkflowStep", rowsReferences, "WorkflowEventTable.Step");
				alfaSelectSql.Join = "INNERJOIN WorkflowEventTable ON WorkflowEventTable.Step = WorkflowStep.RefStr";
				alfaSelectSql.Where = "WorkflowEventTable.Message IS NOT NULL";
				// Distinct leaves one row per step that has at least one non-null event message.
				// Only the presence of a row is tested later, so the message text itself is never
				// needed.
				alfaSelectSql.Distinct = true;
				AlfaDataSet dataSetComments = base.Cntx.GetDataSet(alfaSelectSql);
				// Workflow and step lockers are both used to load person names.
				AlfaRefArray lockerRefs = dataSet.GetColumnRefArray("Workflow.Locker");
				lockerRefs.AddRange(dataSet.GetColumnRefArray("WorkflowStep.Locker"));
				alfaSelectSql = new AlfaSelectSql("Person", lockerRefs, "FirstName,Name");
				AlfaDataSet lockerPersons = base.Cntx.GetDataSet(alfaSelectSql);
				AlfaDataSet resultSet = base.Cntx.CreateDataSet("", "");
				resultSet.IsTree = true;
				resultSet.AddColumn("Caption", AlfaValueType.String, true);
				resultSet.AddColumn("ID", AlfaValueType.String, true);
				resultSet.AddColumn("Start", AlfaValueType.Date, true);
				resultSet.AddColumn("End", AlfaValueType.Date, true);
				resultSet.AddColumn("State", AlfaValueType.String, true);
				resultSet.AddColumn("My", AlfaValueType.Boolean, true);
				resultSet.AddColumn("CurrentStepComment", AlfaValueType.Boolean, true);
				resultSet.AddColumn("PreviousStepComment", AlfaValueType.Boolean, true);
				resultSet.AddColumn("LockedBy", AlfaValueType.String, false);
				resultSet.Info = new AlfaDataSetInfo();
				// TreeLevel 3 matches the template → workflow → step nesting built in the loop
				// below.
				resultSet.Info.TreeLevel = 3;
				resultSet.Info.CreateColInfo(SolTr.Translate("Caption"), resultSet.GetColIndex("Caption"));
				resultSet.Info.CreateColInfo(SolTr.Translate("ID"), resultSet.GetColIndex("ID"));
				resultSet.Info.CreateColInfo(SolTr.Translate("Start Date"), resultSet.GetColIndex("Start"));
				resultSet.Info.CreateColInfo(SolTr.Translate("End Date"), resultSet.GetColIndex("End"));
				resultSet.Info.CreateColInfo(SolTr.Translate("Workflow State"), resultSet.GetColIndex("State"));
				resultSet.Info.CreateColInfo(SolTr.Translate("My Pending Activity"), resultSet.GetColIndex("My"));
				resultSet.Info.CreateColInfo(SolTr.Translate("Current Workflow Step Comments"), resultSet.GetColIndex("CurrentStepComment"));
				resultSet.Info.CreateColInfo(SolTr.Translate("Previous Workflow Step Comments"), resultSet.GetColIndex("PreviousStepComment"));
				resultSet.Info.CreateColInfo(SolTr.Translate("Locked By"), resultSet.GetColIndex("LockedBy"));
				Hashtable templateRows = new Hashtable();
				Hashtable workflowRows = new Hashtable();
				// locker is declared outside the loop and reused for both workflow and step
				// lockers. Inside the pending-step branch it is reassigned before the test on it,
				// so no value from an earlier row is read there.
				AlfaReference locker = AlfaReference.Empty;
				for (int i = 0; i < dataSet.Count; i++)
				{
					AlfaReference reference = dataSet.GetReference(i, "Workflow.Template");
					// The template row's caption is taken from the caption of the first workflow
					// seen for that template, not from the template itself.
					AlfaDataSetRow templateRow = (AlfaDataSetRow)templateRows[reference];
					if (templateRow == null)
					{
						templateRow = resultSet.AddEmptyRow(reference);
						templateRow.Values[resultSet.GetColIndex("Caption")].Set(dataSet.GetString(i, "Workflow.Caption"));
						templateRows[reference] = templateRow;
					}
					reference = dataSet.GetReference(i, "WorkflowStep.Workflow");
					AlfaDataSetRow workflowRow = (AlfaDataSetRow)workflowRows[reference];
					bool isMyStep;
					AlfaReference previousStep;
					AlfaDataSetRow lockerRow;
					AlfaRefArray signOnUsers;
					AlfaRefArray signOffUsers;
					if (workflowRow == null)
					{
						workflowRow = templateRow.CreateSubRow();
						workflowRow.Reference = reference;
						workflowRow.Values[resultSet.GetColIndex("Caption")].Set(dataSet.GetString(i, "Workflow.Caption"));
						workflowRow.Values[resultSet.GetColIndex("ID")].Set(dataSet.GetString(i, "Workflow.ID"));
						workflowRow.Values[resultSet.GetColIndex("Start")].Set(dataSet.GetDate(i, "Workflow.Start"));
						workflowRow.Values[resultSet.GetColIndex("End")].Set(dataSet.GetDate(i, "Workflow.End"));
						workflowRow.Values[resultSet.GetColIndex("State")].Set(dataSet.GetString(i, "Workflow.State"));
						locker = dataSet.GetReference(i, "Workflow.Locker");
						if (!locker.IsEmpty)
						{
							lockerRow = lockerPersons.Rows.FindRowByReference(locker);
							if (lockerRow != null)
							{
								// A locked workflow shows the locker's name and is drawn in red
								// with a strikeout font. A locker with no matching Person row
								// leaves the row unstyled.
								workflowRow.Values[resultSet.GetColIndex("LockedBy")].Set(lockerRow.GetImage(" "));
								workflowRow.RowInfo = DSStyle.RedInfo;
								TextAttributes appFont = base.Cntx.ModelSource.GuiScheme.AppFont;
								Font font = resultSet.GetFont(appFont.Name, appFont.Size, FontStyle.Strikeout);
								workflowRow.RowInfo.Font = font;
							}
						}
						workflowRows[reference] = workflowRow;
					}
					AlfaDataSetRow stepRow = workflowRow.CreateSubRow();
					stepRow.RowInfo = new AlfaDataSetRowInfo();
					stepRow.Reference = dataSet[i].Reference;
					stepRow.Values[resultSet.GetColIndex("Caption")].Set(dataSet.GetString(i, "WorkflowStep.Caption"));
					stepRow.Values[resultSet.GetColIndex("ID")].Set(dataSet.GetString(i, "WorkflowStep.ID"));
					stepRow.Values[resultSet.GetColIndex("State")].Set(dataSet.GetString(i, "WorkflowStep.State"));
					stepRow.Values[resultSet.GetColIndex("Start")].Set(dataSet.GetDate(i, "WorkflowStep.Start"));
					stepRow.Values[resultSet.GetColIndex("End")].Set(dataSet.GetDate(i, "WorkflowStep.End"));
					bool isPerforming = dataSet.GetString(i, "WorkflowStep.State", false).Equals(AlfaWorkflowStep.States.Pending.ToString());
					signOnUsers = dataSet.GetRefArray(i, "WorkflowStep.SignOnUsers");
					signOffUsers = dataSet.GetRefArray(i, "WorkflowStep.SignOffUsers");
					// A step counts as "mine" only when its state is Pending, the user is in
					// SignOnUsers and the user is not in SignOffUsers. For example, a Pending step
					// that the user has signed on to and also signed off gives false.
					isMyStep = (!isPerforming ? false : signOnUsers.Contains(myUserReference) && !signOffUsers.Contains(myUserReference));
					if (isMyStep)
					{
						stepRow.Values[resultSet.GetColIndex("My")].Set(isMyStep);
						stepRow.RowInfo = new AlfaDataSetRowInfo(selectedColor, blue);
					}
					if (dataSetComments.FindRowByValue("WorkflowEventTable.Step", dataSet[i].Reference) != null)
					{
						stepRow.Values[resultSet.GetColIndex("CurrentStepComment")].Set(true);
					}
					previousStep = dataSet.GetReference(i, "WorkflowStep.PreviousStep");
					if (!previousStep.IsEmpty && dataSetComments.FindRowByValue("WorkflowEventTable.Step", previousStep) != null)
					{
						stepRow.Values[resultSet.GetColIndex("PreviousStepComment")].Set(true);
					}
					if (isPerforming)
					{
						locker = dataSet.GetReference(i, "WorkflowStep.Locker");
						if (!locker.IsEmpty)
						{
							if (locker.Equals(myUserReference))
							{
								// "OwnDirtyLock" is set before the button names and is then joined
								// to them with a comma. With Perform and Complete flags, for
								// example, Category becomes "OwnDirtyLock,Perform,Complete".
								stepRow.Category = "OwnDirtyLock";
							}
							lockerRow = lockerPersons.Rows.FindRowByReference(locker);
							if (lockerRow != null)
							{
								stepRow.Values[resultSet.GetColIndex("LockedBy")].Set(lockerRow.GetImage(" "));
								stepRow.RowInfo = DSStyle.RedInfo;
								TextAttributes textAttribute = base.Cntx.ModelSource.GuiScheme.AppFont;
								Font lockFont = resultSet.GetFont(textAttribute.Name, textAttribute.Size, FontStyle.Strikeout);
								stepRow.RowInfo.Font = lockFont;
							}
						}
						// Action names are offered only for the user's own pending step, and only
						// when the step is unlocked or locked by that same user. A step locked by
						// someone else keeps only its red styling.
						if (isMyStep && (locker.IsEmpty || locker.Equals(myUserReference)))
						{
							AlfaWorkflowStepTemplate.Buttons buttons = (AlfaWorkflowStepTemplate.Buttons)dataSet.GetInt(i, "WorkflowStep.Buttons");
							AlfaStrArray buttonNames = new AlfaStrArray();
							if (buttons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_PERFORM))
							{
								buttonNames.Add("Perform");
							}
							if (buttons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_CONFIRM))
							{
								buttonNames.Add("Confirm");
							}
							if (buttons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_COMPLETE))
							{
								buttonNames.Add("Complete");
							}
							// Refuse and Delegate are withheld on a start step even when their
							// flags are set.
							if (!dataSet.GetBool(i, "WorkflowStep.StartStep"))
							{
								if (buttons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_REFUSE))
								{
									buttonNames.Add("Refuse");
								}
								if (buttons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_DELEGATE))
								{
									buttonNames.Add("Delegate");
								}
							}
							if (buttonNames.Count > 0 && !string.IsNullOrEmpty(stepRow.Category))
							{
								stepRow.Category = stepRow.Category + ",";
							}
							stepRow.Category = stepRow.Category + buttonNames.ToCommaString();
							// Only an unlocked confirmable step gets the yellow-on-dark-green bold
							// style. A locked step keeps the red strikeout style assigned above.
							if (dataSet.GetBool(i, "WorkflowStep.Confirmable") && locker.IsEmpty)
							{
								stepRow.RowInfo.FgColor = Color.Yellow;
								stepRow.RowInfo.BgColor = Color.DarkGreen;
								TextAttributes confirmAppFont = base.Cntx.ModelSource.GuiScheme.AppFont;
								Font confirmFont = resultSet.GetFont(confirmAppFont.Name, confirmAppFont.Size, FontStyle.Bold);
								stepRow.RowInfo.Font = confirmFont;
							}
						}
					}
				}
				// The built tree is handed to the presentation fully expanded.
				resultSet.ExpandAllRows();
				anObject.DataSet = resultSet;
			}
			catch (Exception exception)
			{
				anObject.ErrorState.SetError(exception.Message);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// An empty selection ends the call without any action or message.
				if (anObject.GetSelection().Count == 0)
				{
					return;
				}
				if (anInfo.Name == "ReleaseLock")
				{
					// The lock is released on the step given by anInfo.Reference, not on the
					// selection. Refresh is requested so that OnGetData rebuilds the lock columns
					// and styles.
					AlfaWorkflow.UnlockStep(base.Cntx.ModelSource, anInfo.Reference);
					anInfo.Message = SolTr.Translate("The workflow lock has been released.");
					anInfo.NextOperation = ButtonOperation.Refresh;
				}
			}
			catch (Exception exception)
			{
				anObject.ErrorState.Set(exception, AppError.Error);
			}
		}
	}
}
