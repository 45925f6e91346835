/*
 * Resolves dotted path expressions against a workflow step, records errors on a workflow and its
 * step, and builds a merged history dataset. GetExtendedActionSourceValue maps the first path
 * segment to a root value taken from the step, the workflow, the source object, the current user
 * or today's date. It then treats each further segment as a property of the object reached so far,
 * running one query per hop. SetError writes an error event, moves the workflow and the optional
 * step into Error, calls the code handler and emails the owners, inside a transaction it opens
 * only when none is active. GetHistoryDataSet queries workflow start events and step events
 * separately, then merges them under shared short column names.
 */
using System;
using QuanoLix;
using System.Text;
using ObdaLix;
using System.Security.Principal;
using System.Data;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;

namespace AlfaCore
{
	public partial class AlfaWorkflow
	{
		/// <summary>
		/// Lifecycle states of the whole workflow, kept apart from AlfaWorkflowStep.States, which
		/// tracks each step instance.
		/// </summary>
		public enum States
		{
			None,
			Running,
			Suspended,
			Finished,
			Withdrawn,
			Stopped,
			Error
		}

		public static QuanoLix.AlfaReference WF_EXPLORER_ROOT_REF = new QuanoLix.AlfaReference(1, 1, 1);
		/// <summary>
		/// Translated once, during static initialization of the class, not at each use.
		/// </summary>
		public static string MSG_LOCKED = Tr.Translate("The workflow activity is blocked or has already been performed by another user.");

		/// <summary>
		/// Turns aPath, for example "CURRENT_STEP.Artifact.Name", into resVal. Failures are caught
		/// and returned as an ErrorState instead of being thrown. resVal is assigned only on
		/// success, so on error the caller's value is left unchanged.
		/// </summary>
		private QuanoLix.ErrorState GetExtendedActionSourceValue(string aPath, AlfaWorkflowStep aStep, QuanoLix.AlfaReference aSourceObject, ref AlfaValue resVal)
		{
			QuanoLix.ErrorState res = new QuanoLix.ErrorState();
			try
			{
				// The first segment selects a root value, and each later segment names a property
				// of the object reached by the segments before it.
				string[] paths = aPath.Split('.');
				if (string.IsNullOrWhiteSpace(aPath) || paths.Length == 0)
				{
					throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate("A final property was not found in the statement {0}"), aPath));
				}

				AlfaValue resVal1 = null;

				// The root keyword is matched case-insensitively after any leading '@' and ':'
				// characters are stripped. For example, "@base" becomes "@BASE" and then "BASE",
				// which selects the step artifact.
				string sPath = paths[0].ToUpperInvariant();
				sPath = sPath.TrimStart('@', ':');
				switch (sPath)
				{
					case "BASE":
						resVal1 = new AlfaRefValue(aStep.Artifact);
						break;
					case "WORKFLOW":
						resVal1 = new AlfaRefValue(reference);
						break;
					case "WORKFLOWBASE":
						resVal1 = new AlfaRefValue(artifact);
						break;
					case "CURRENT_STEP":
						resVal1 = new AlfaRefValue(aStep.Reference);
						break;
					case "PREVIOUS_STEP":
						resVal1 = new AlfaRefValue(aStep.PreviousStep);
						break;
					case "SOURCE":
						resVal1 = new AlfaRefValue(aSourceObject);
						break;
					case "CURRENT_USER":
						resVal1 = new AlfaRefValue(Cntx.GetCurrentUser().Reference);
						break;
					case "CURRENT_MANDATE":
						// CURRENT_MANDATE and TODAY produce integer and date values rather than
						// references, so any segments after them must pass the IsReference check
						// below.
						resVal1 = new AlfaIntValue(Cntx.GetCurrentUser().CurrentMandate);
						break;
					case "CURRENT_PROFILE":
						resVal1 = new AlfaRefValue(Cntx.GetCurrentUserProfile());
						break;
					case "TODAY":
						resVal1 = new AlfaDateTimeValue(DateTime.Today);
						break;
					default:
						throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate("Invalid parameter {0} in statement {1}"), sPath, aPath));
				}

				// A single-segment path returns the root value directly without touching the data
				// source.
				if (paths.Length == 1)
				{
					resVal = resVal1;
					return res;
				}

				if (!resVal1.IsReference())
				{
					throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate("No reference property {0} is available in the statement {1}"), paths[0], aPath));
				}

				// actObj is the object whose property the current segment names. It is replaced at
				// each intermediate hop.
				QuanoLix.AlfaReference actObj = ((AlfaRefValue)resVal1).Datum;
				for (int i = 1; i < paths.Length; i++)
				{
					if (actObj == null || actObj.IsEmpty)
					{
						throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate("Empty reference {0} in statement {1}"), sPath, aPath));
					}
					// The class is found from the reference's class id, so property names resolve
					// against the object's actual class.
					AlfaClass cl = Cntx.FindClassById(actObj.ClassId);
					if (cl == null)
					{
						throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate("Class {0} not found in statement {1}"), sPath, aPath));
					}

					AlfaProperty prop = cl.GetProperty(paths[i]);
					if (prop == null)
					{
						throw new QuanoLix.AlfaSolutionException(
							string.Format(Tr.Translate("Property {0} not found in statement {1}"), paths[i],
								aPath));
					}

					// One select per remaining segment fetches a single property value of actObj.
					// For example, "BASE.Owner.Name" runs two queries: Owner on the artifact, then
					// Name on the owner.
					AlfaSelectSql sql = new AlfaSelectSql(cl.Name, actObj, prop.Name);
					AlfaDataSet ds = Cntx.GetDataSet(sql);
					if (ds.Count == 0)
					{
						throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate("Instance {0} not found used in statement {1}"), prop.Name, aPath));
					}

					// Intermediate segments must be reference properties, because their value
					// becomes the object for the next hop.
					if (i < paths.Length - 1)
					{
						if (prop.Type != QuanoLix.AlfaValueType.Reference)
						{
							throw new QuanoLix.AlfaSolutionException(
								string.Format(Tr.Translate("No reference property {0} is available in the statement {1}"), prop.Name, aPath));
						}
						// The REFSTR column is read as a string and parsed into a reference. Other
						// reference properties are read with GetReference.
						if (prop.Name.Equals("REFSTR"))
						{
							actObj = new QuanoLix.AlfaReference(ds.GetString(0, prop.Name));
						}
						else
						{
							actObj = ds.GetReference(0, prop.Name);
						}
						// Updating sPath makes the empty-reference and class-not-found messages on
						// the next hop name this property rather than the root keyword.
						sPath = prop.Name;
					}
					else
					{
						// The last segment's value becomes the result. REFSTR is again turned into
						// a reference value, so callers receive a reference rather than its string
						// form.
						if (prop.Name.Equals("REFSTR"))
						{
							QuanoLix.AlfaReference refVal = new QuanoLix.AlfaReference(ds.GetString(0, prop.Name));
							resVal = new AlfaRefValue(refVal);
						}
						else
						{
							resVal = ds.GetValue(0, prop.Name);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Every exception, including the AlfaSolutionExceptions raised above, ends up in
				// res with error level.
				res.Set(ex, QuanoLix.AppError.Error);
			}
			return res;
		}

		/// <summary>
		/// Only the exception message is carried into the error state passed on to the overload
		/// below.
		/// </summary>
		public void SetError(Exception ex, AlfaWorkflowStep aStep)
		{
			QuanoLix.ErrorState errState = new QuanoLix.ErrorState();
			errState.SetError(ex.Message);
			SetError(errState, aStep);
		}
		
		/// <summary>
		/// aStep may be null for a workflow-level error. In that case the event gets an empty step
		/// reference and the notification settings come from the workflow template instead of the
		/// step template.
		/// </summary>
		public void SetError(QuanoLix.ErrorState errState, AlfaWorkflowStep aStep)
		{
			// A transaction is started here only when none is active. An outer transaction is left
			// for its owner to commit or roll back.
			bool startedtransheremgt = false;
			if (ms.GetActiveTransaction() == null)
			{
				Cntx.StartTransaction();
				startedtransheremgt = true;
			}

			// transok stays false if any call below throws. The finally block then ends this
			// method's own transaction with false, and the exception still propagates.
			bool transok = false;

			try
			{
				QuanoLix.AlfaReference stepRef = QuanoLix.AlfaReference.Empty;
				if (aStep != null)
				{
					stepRef = aStep.Reference;
				}
				// The event entry is written before the state changes, using the same message that
				// is later passed to the handler and the email.
				AddEventEntry(stepRef, owner, AlfaWorkflowEvent.Types.Error, DateTime.Now, errState.Message);
				UpdateState(States.Error);
				if (aStep != null)
				{
					aStep.UpdateState(AlfaWorkflowStep.States.Error);
				}
				CodeHandler.OnError(aStep, errState.Message);

				// Recipients are the workflow owner and the workflow template owner.
				AlfaRefArray toRefs = new AlfaRefArray();
				toRefs.Add(owner);
				toRefs.Add(Template.Owner);

				AlfaWorkflowNotification notificationSettings = null;
				if (aStep != null)
				{
					notificationSettings = aStep.Template.Notification;
				}
				else
				{
					notificationSettings = Template.Notification;
				}
				// The email uses the EMailTemplateByEscalate setting of whichever notification
				// settings were chosen above.
				EMailInfoArray emailArr = CreateNotifications(aStep, QuanoLix.AlfaReference.Empty, toRefs, null, null, errState.Message, notificationSettings.EMailTemplateByEscalate);
				SendEMails(emailArr);
				transok = true;
			}
			finally
			{
				if (startedtransheremgt)
				{
					Cntx.EndTransaction(transok);
				}
			}
		}

		/// <summary>
		/// History eines Workflows holen
		/// </summary>
		public AlfaDataSet GetHistoryDataSet(QuanoLix.AlfaReference aStep)
		{
			// First query: this workflow's WorkflowStarted events, joined with the workflow's own
			// columns and ordered by timestamp.
			AlfaSql sql = new AlfaSql("WorkflowEventTable", "Workflow.State,Workflow.Artifact,Workflow.Name,Workflow.Caption,Workflow.Start,Workflow.End,WorkflowEventTable.Actor,WorkflowEventTable.TimeStamp,WorkflowEventTable.Message,WorkflowEventTable.Type,WorkflowEventTable.ActorInfo,WorkflowEventTable.AffectedActorsInfo", "WorkflowEventTable.TimeStamp");
			sql.Join = "INNERJOIN Workflow ON Workflow.RefStr = WorkflowEventTable.Workflow";
			sql.Where = "(AND WorkflowEventTable.Workflow CONTAINS " + reference.ToSqlString() + " WorkflowEventTable.Type = '" + AlfaWorkflowEvent.Types.WorkflowStarted.ToString() + "')";

			AlfaDataSet dsWf = Cntx.GetDataSet(sql);

			//Workflow-Schritte ----------------------------------------------------------------
			sql = new AlfaSql("WorkflowEventTable", "WorkflowStep.RefStr,WorkflowStep.Artifact,WorkflowStep.Name,WorkflowStep.Caption,WorkflowStep.Start,WorkflowStep.End,WorkflowStep.State,WorkflowEventTable.Actor,WorkflowEventTable.TimeStamp,WorkflowEventTable.Message,WorkflowEventTable.Type,WorkflowEventTable.ActorInfo,WorkflowEventTable.AffectedActorsInfo", "WorkflowEventTable.TimeStamp");
			// Second query: confirmation, delegation and refusal events of this workflow's steps,
			// joined with the step columns.
			sql.Join = "INNERJOIN WorkflowStep On WorkflowEventTable.Step = WorkflowStep.RefStr";
			// The filter is written in prefix form, (AND a [b] (OR c d e)). The optional step
			// condition is added only when aStep is not empty, which lets one call return either
			// the whole history or a single step's history.
			sql.Where = "(AND WorkflowStep.Workflow CONTAINS " + reference.ToSqlString();
			if (!aStep.IsEmpty)
			{
				sql.Where += " WorkflowStep.RefStr CONTAINS " + aStep.ToSqlString();
			}
			sql.Where += " (OR WorkflowEventTable.Type = '" + AlfaWorkflowEvent.Types.StepConfirmed.ToString() + "' WorkflowEventTable.Type = '" + AlfaWorkflowEvent.Types.StepDelegated.ToString() + "' WorkflowEventTable.Type = '" + AlfaWorkflowEvent.Types.StepRefused.ToString()+"' )";
			sql.Where += ")";

			AlfaDataSet dsEvents = Cntx.GetDataSet(sql);
			// Renaming the prefixed columns to short names gives one column layout into which the
			// start events below can be copied.
			dsEvents.RenameColumn("WorkflowStep.RefStr", "Step");
			dsEvents.RenameColumn("WorkflowStep.Artifact", "Artifact");
			dsEvents.RenameColumn("WorkflowStep.Name", "Name");
			dsEvents.RenameColumn("WorkflowStep.Caption", "Caption");
			dsEvents.RenameColumn("WorkflowStep.Start", "Start");
			dsEvents.RenameColumn("WorkflowStep.End", "End");
			dsEvents.RenameColumn("WorkflowStep.State", "State");
			dsEvents.RenameColumn("WorkflowEventTable.Actor", "User");
			dsEvents.RenameColumn("WorkflowEventTable.TimeStamp", "TimeStamp");
			dsEvents.RenameColumn("WorkflowEventTable.Message", "Message");
			dsEvents.RenameColumn("WorkflowEventTable.Type", "Event");
			dsEvents.RenameColumn("WorkflowEventTable.ActorInfo", "ActorInfo");
			dsEvents.RenameColumn("WorkflowEventTable.AffectedActorsInfo", "AffectedActorsInfo");

			// Iterating backwards while inserting at index 0 keeps the start events in timestamp
			// order ahead of the step events. For example, with starts A then B, B goes in at 0,
			// then A goes in at 0, giving A, B, followed by the step rows.
			for (int i = dsWf.Count - 1; i >= 0; i--)
			{
				// The inserted row takes the reference of the start event row. Step is not
				// assigned for these rows.
				AlfaDataSetRow row = dsEvents.InsertRow(0, dsWf[i].Reference);
				row.Values[dsEvents.GetColIndex("Name")].Set(dsWf.GetString(i, "Workflow.Name"));
				row.Values[dsEvents.GetColIndex("Caption")].Set(dsWf.GetString(i, "Workflow.Caption"));
				row.Values[dsEvents.GetColIndex("Start")].Set(dsWf.GetString(i, "Workflow.Start"));
				row.Values[dsEvents.GetColIndex("End")].Set(dsWf.GetString(i, "Workflow.End"));
				row.Values[dsEvents.GetColIndex("State")].Set(dsWf.GetString(i, "Workflow.State"));
				row.Values[dsEvents.GetColIndex("Artifact")].Set(dsWf.GetReference(i, "Workflow.Artifact"));
				row.Values[dsEvents.GetColIndex("User")].Set(dsWf.GetReference(i, "WorkflowEventTable.Actor"));
				row.Values[dsEvents.GetColIndex("TimeStamp")].Set(dsWf.GetDate(i, "WorkflowEventTable.TimeStamp"));
				row.Values[dsEvents.GetColIndex("Message")].Set(dsWf.GetString(i, "WorkflowEventTable.Message"));
				row.Values[dsEvents.GetColIndex("Event")].Set(dsWf.GetString(i, "WorkflowEventTable.Type"));
				row.Values[dsEvents.GetColIndex("ActorInfo")].Set(dsWf.GetString(i, "WorkflowEventTable.ActorInfo"));
				row.Values[dsEvents.GetColIndex("AffectedActorsInfo")].Set(dsWf.GetString(i, "WorkflowEventTable.AffectedActorsInfo"));
			}
			return dsEvents;
		}
	}

}
