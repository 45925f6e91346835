/*
 * Runs pending object-change records as a batch job. Start reads the active rows of the change
 * class named by batchJobClassName and loads the change definition. It runs each row in "once"
 * mode in its own transaction, then purges old completed changes. ExecuteJob sends a row by change
 * type or subtype to OnNewObject, OnVanishingObject or OnChangeParentObject; each finds a
 * responsible user by walking up BelongsTo links and then calls the CreateAssignment overloads.
 * Those overloads build an Assignment from a text template, attach it to the change as its
 * GeneratedAssignment or as a sub-assignment of it, and collect it in createdAssignments for
 * optional mailing. The CreateAssignmentsFor* helpers fan assignments out to related objects,
 * sharing a used-reference list and skipping objects that IsExcludedObject rejects.
 */
namespace GaldaTo;

using QuanoLix;
using AlfaCore;
using ITPlanSolution;
using System;
using System.Collections;
using System.Data;

/// <summary>
/// Subclasses supply the per-class template choice and the follow-up assignments for affected
/// objects, and set the class, caption and template names that the shared code reads.
/// </summary>
[AlfaClass("ClassHandler")]
public abstract class ObjectChangesJob : AlfaExecutable
{
	/// <summary>
	/// Rows of the active change records read by Start, indexed by the job index that every handler
	/// takes. Handlers also write GeneratedAssignment and SuccessorObject back into it, so later
	/// reads within the same job see those values.
	/// </summary>
	protected AlfaDataSet dsJobs;
	/// <summary>
	/// Change definition reloaded on each Start; it supplies the type and subtype names, the
	/// default responsible user, the target span, the mail flag, the profile and the exclusion
	/// rules.
	/// </summary>
	protected ObjectChangeDef objChangeDef;
	/// <summary>
	/// Every assignment made by the CreateAssignment overloads is appended here. ExecuteJob mails
	/// and clears the list after each job only when mails are enabled; otherwise it keeps growing
	/// for the rest of the run.
	/// </summary>
	protected AlfaRefArray createdAssignments = new AlfaRefArray();
	/// <summary>
	/// Class whose records Start reads and DeleteCompletedChanges purges, and the key for reading
	/// the change definition; it stays empty unless a subclass sets it before Start.
	/// </summary>
	protected string batchJobClassName = "";
	/// <summary>
	/// Replaces {Object:TypeName} in the log messages.
	/// </summary>
	protected string objTypeCaption = "";
	/// <summary>
	/// Template name used for the main assignment of each handled change.
	/// </summary>
	protected string objTemplateName = "";
	/// <summary>
	/// The {Person:...} placeholders are filled only by the three-argument WriteLogInfo; the
	/// {Object:...} ones are filled by both overloads.
	/// </summary>
	protected string msgNewAssignmentCreated = "New assignment is created for person '{Person:ID} {Person:Name}' with object '{Object:ID} {Object:Name}' ";
	protected string msgNewObject = "New {Object:TypeName} '{Object:ID} {Object:Name}' is detected. ";
	protected string msgVanishingObject = "Vanished {Object:TypeName} '{Object:ID} {Object:Name}' is detected. ";
	protected string msgParentChangingObject = "parent-changing {Object:TypeName} '{Object:ID} {Object:Name}' is detected. ";
	protected string msgResponsibleNotFound = "No Responsible user for {Object:TypeName} '{Object:ID} {Object:Name}' found.";
	/// <summary>
	/// IsExcludedObject fills this inline, not WriteLogInfo, because its placeholders differ from
	/// the object ones.
	/// </summary>
	protected string msgExclusionRuleError = "Exclusion rule for class '{ClassName}', property '{PropertyName}':  getting excluding value of type '{ValueType}' fails. Exclusion rule is ignored.";
	/// <summary>
	/// Name of the template whose text goes in front of an assignment description when the assignee
	/// fell back to the default responsible user.
	/// </summary>
	protected string defaultRespMsgObjName = "ObjectChangeDefaultResponsible";

	public ObjectChangesJob()
	{
	}

	public virtual void Start(AlfaReference aBatchJobRef, string[] args)
	{
		// Handlers read only these columns of dsJobs, so a column they newly need has to be added
		// to this list.
		AlfaSql lquery = new AlfaSql(this.batchJobClassName, "Name,ChangeType,ChangeSubType,SourceObject,AffectedObject,SuccessorObject,ExecutionMode,GeneratedAssignment,ParentChange", "");
		lquery.Where = "Status like 'Active'";
		this.dsJobs = this.Cntx.GetDataSet(lquery);
		// With no active rows the method returns before DeleteCompletedChanges, so old completed
		// changes are purged only in runs that find at least one active change.
		if (this.dsJobs is null || this.dsJobs.Count == 0)
		{
			return;
		}
		// The first argument is the purge age in days; a missing or non-numeric argument leaves it
		// at 0, which means anything last updated before today.
		int chg_complete_del_period = 0;
		try
		{
			if (args.Length != 0)
			{
				chg_complete_del_period = Convert.ToInt32(args[0]);
			}
		}
		catch
		{
		}
		AlfaRefArray refs_for_set_passive = new AlfaRefArray();
		this.objChangeDef = new ObjectChangeDef(this.Cntx);
		this.objChangeDef.ReadXml(this.batchJobClassName);
		for (int idx = 0; idx < this.dsJobs.Count; idx++)
		{
			// Only rows in "once" mode are executed; rows in other modes, such as the "multiple"
			// that handlers set, are skipped but stay in dsJobs.
			if (this.dsJobs.GetString(idx, "ExecutionMode") == "once")
			{
				bool bcommited = false;
				try
				{
					// Each job runs in its own transaction. If ExecuteJob throws, bcommited stays
					// false, EndTransaction gets false and the exception leaves Start, so the
					// remaining jobs and the purge do not run in that call.
					this.Cntx.StartTransaction();
					AlfaReference row_ref = this.dsJobs[idx].Reference;
					((ArrayList)refs_for_set_passive).Add((object)row_ref);
					this.ExecuteJob(idx);
					// The change row is fetched for update and marked Inactive inside the same
					// transaction, so a committed job no longer matches the "Active" filter on the
					// next run.
					this.Cntx.GetInstanceForUpdate(row_ref);
					this.Cntx.PutValue(row_ref, "Status", "Inactive");
					bcommited = true;
				}
				finally
				{
					this.Cntx.EndTransaction(bcommited);
				}
			}
		}
		_ = this.DeleteCompletedChanges(chg_complete_del_period);
	}

	/// <summary>
	/// Walks up the BelongsTo chain from the parent of aSrcRef, so the source itself is not
	/// checked, and returns the first non-empty ResponsibleUser, or Empty when the chain ends
	/// first. Example: S belongs to A, which has no responsible user, and A belongs to B, whose
	/// ResponsibleUser is U. The first pass reads A (empty) and moves to B; the second pass reads U
	/// and the loop stops, returning U.
	/// </summary>
	protected virtual AlfaReference GetParentObjectResponsibleUser(AlfaReference aSrcRef)
	{
		AlfaReference lparent_objref = this.Cntx.GetRefValue(aSrcRef, "BelongsTo");
		AlfaReference lref_resp_user_ref = AlfaReference.Empty;
		// The increment reads the responsible user before moving up, so each pass checks the
		// current parent and only then replaces it with that parent's own parent.
		for (; lref_resp_user_ref.IsEmpty && !lparent_objref.IsEmpty; lref_resp_user_ref = this.Cntx.GetRefValue(lparent_objref, "ResponsibleUser"), lparent_objref = this.Cntx.GetRefValue(lparent_objref, "BelongsTo"))
		{
		}
		return lref_resp_user_ref;
	}

	/// <summary>
	/// Handles a "new" change. Without a subtype it creates at most one assignment per change,
	/// guarded by GeneratedAssignment, and switches the row to "multiple". With a subtype it always
	/// creates an assignment, which becomes a sub-assignment when one was already generated.
	/// Returns false only when neither the parent chain nor the definition yields a responsible
	/// user, and ExecuteJob ignores the result.
	/// </summary>
	protected virtual bool OnNewObject(int iJobIdx)
	{
		AlfaReference lref_src_ref = this.dsJobs.GetReference(iJobIdx, "SourceObject");
		bool lbIsResponsibleDefault = false;
		// The flag records a fallback to the default responsible user, so CreateAssignment
		// prepends the default-responsible text to the description.
		AlfaReference lref_resp_user_ref = this.GetParentObjectResponsibleUser(lref_src_ref);
		if (lref_resp_user_ref.IsEmpty)
		{
			lref_resp_user_ref = this.objChangeDef.DefaultResponsible;
			lbIsResponsibleDefault = true;
		}
		if (lref_resp_user_ref.IsEmpty)
		{
			this.WriteLogInfo(lref_src_ref, this.msgResponsibleNotFound);
			return false;
		}
		this.WriteLogInfo(lref_src_ref, this.msgNewObject);
		AlfaReference lref_asmt = AlfaReference.Empty;
		string lSubChangeType = this.dsJobs.GetString(iJobIdx, "ChangeSubType");
		AlfaReference lchg_ref = this.dsJobs[iJobIdx].Reference;
		if (lSubChangeType == "")
		{
			// An existing generated assignment means this change was already handled, so nothing
			// new is created.
			if (this.dsJobs.GetReference(iJobIdx, "GeneratedAssignment").IsEmpty)
			{
				lref_asmt = this.CreateAssignment(iJobIdx, lref_resp_user_ref, this.objTemplateName, lbIsResponsibleDefault);
				this.Cntx.PutValue(lchg_ref, "ExecutionMode", "multiple");
			}
		}
		else
		{
			AlfaReference ldep_change_ref = this.dsJobs.GetReference(iJobIdx, "ParentChange");
			lref_asmt = this.CreateAssignment(iJobIdx, lref_resp_user_ref, this.objTemplateName, lbIsResponsibleDefault);
			// When this change depends on another change, the row is set to "once" and Inactive,
			// and the new assignment gets the other change's generated assignment as its Parent.
			if (!ldep_change_ref.IsEmpty)
			{
				this.Cntx.PutValue(lchg_ref, "ExecutionMode", "once");
				this.Cntx.PutValue(lchg_ref, "Status", "Inactive");
				AlfaReference ldep_asmt_ref = this.Cntx.GetRefValue(ldep_change_ref, "GeneratedAssignment");
				this.Cntx.AddRelation(lref_asmt, "Parent", ldep_asmt_ref);
			}
			// For a spin-off, the subclass receives the affected object, not the source, with the
			// new assignment as the root for the follow-up assignments.
			if (lSubChangeType == this.objChangeDef.SubTypeSpinOff)
			{
				AlfaReference laffected_objref = this.dsJobs.GetReference(iJobIdx, "AffectedObject");
				this.CreateAffectedObjectsAssignments(iJobIdx, lref_asmt, laffected_objref);
			}
		}
		return true;
	}

	/// <summary>
	/// Uses the same responsible lookup and subtype handling as OnNewObject, except that with any
	/// subtype the subclass is always asked for follow-up assignments, and for the source object
	/// rather than the affected one.
	/// </summary>
	protected virtual bool OnVanishingObject(int iJobIdx)
	{
		AlfaReference lref_src_ref = this.dsJobs.GetReference(iJobIdx, "SourceObject");
		bool lbIsResponsibleDefault = false;
		AlfaReference lref_resp_user_ref = this.GetParentObjectResponsibleUser(lref_src_ref);
		if (lref_resp_user_ref.IsEmpty)
		{
			lref_resp_user_ref = this.objChangeDef.DefaultResponsible;
			lbIsResponsibleDefault = true;
		}
		if (lref_resp_user_ref.IsEmpty)
		{
			this.WriteLogInfo(lref_src_ref, this.msgResponsibleNotFound);
			return false;
		}
		this.WriteLogInfo(lref_src_ref, this.msgVanishingObject);
		AlfaReference lref_asmt = AlfaReference.Empty;
		string lSubChangeType = this.dsJobs.GetString(iJobIdx, "ChangeSubType");
		AlfaReference lchg_ref = this.dsJobs[iJobIdx].Reference;
		if (lSubChangeType == "")
		{
			if (this.dsJobs.GetReference(iJobIdx, "GeneratedAssignment").IsEmpty)
			{
				lref_asmt = this.CreateAssignment(iJobIdx, lref_resp_user_ref, this.objTemplateName, lbIsResponsibleDefault);
				this.Cntx.PutValue(lchg_ref, "ExecutionMode", "multiple");
			}
		}
		else
		{
			AlfaReference ldep_change_ref = this.dsJobs.GetReference(iJobIdx, "ParentChange");
			lref_asmt = this.CreateAssignment(iJobIdx, lref_resp_user_ref, this.objTemplateName, lbIsResponsibleDefault);
			if (!ldep_change_ref.IsEmpty)
			{
				this.Cntx.PutValue(lchg_ref, "ExecutionMode", "once");
				this.Cntx.PutValue(lchg_ref, "Status", "Inactive");
				AlfaReference ldep_asmt_ref = this.Cntx.GetRefValue(ldep_change_ref, "GeneratedAssignment");
				this.Cntx.AddRelation(lref_asmt, "Parent", ldep_asmt_ref);
			}
			AlfaReference laffected_objref = this.dsJobs.GetReference(iJobIdx, "SourceObject");
			this.CreateAffectedObjectsAssignments(iJobIdx, lref_asmt, laffected_objref);
		}
		return true;
	}

	/// <summary>
	/// Handles a parent change. A missing SuccessorObject is filled with the source's current
	/// BelongsTo, both in the store and in dsJobs, before one assignment is created, so the
	/// assignment text, which reads SuccessorObject from dsJobs, names the new parent.
	/// </summary>
	protected virtual bool OnChangeParentObject(int iJobIdx)
	{
		AlfaReference lref_src_ref = this.dsJobs.GetReference(iJobIdx, "SourceObject");
		bool lbIsResponsibleDefault = false;
		AlfaReference lref_resp_user_ref = this.GetParentObjectResponsibleUser(lref_src_ref);
		if (lref_resp_user_ref.IsEmpty)
		{
			lref_resp_user_ref = this.objChangeDef.DefaultResponsible;
			lbIsResponsibleDefault = true;
		}
		if (lref_resp_user_ref.IsEmpty)
		{
			this.WriteLogInfo(lref_src_ref, this.msgResponsibleNotFound);
			return false;
		}
		this.WriteLogInfo(lref_src_ref, this.msgParentChangingObject);
		AlfaReference lchg_ref = this.dsJobs[iJobIdx].Reference;
		if (this.dsJobs.GetReference(iJobIdx, "SuccessorObject").IsEmpty)
		{
			AlfaReference lref_parent_obj = this.Cntx.GetRefValue(lref_src_ref, "BelongsTo");
			this.Cntx.AddRelation(lchg_ref, "SuccessorObject", lref_parent_obj);
			this.dsJobs.PutValue(iJobIdx, "SuccessorObject", new AlfaRefValue(lref_parent_obj));
		}
		_ = this.CreateAssignment(iJobIdx, lref_resp_user_ref, this.objTemplateName, lbIsResponsibleDefault);
		return true;
	}

	/// <summary>
	/// Fills the {Object:...} placeholders from the object's ID and Name and writes an info entry;
	/// any other placeholders stay as literal text.
	/// </summary>
	protected void WriteLogInfo(AlfaReference aSrcRef, string aLogMessage)
	{
		string lid = this.Cntx.GetStrValue(aSrcRef, "ID");
		string lname = this.Cntx.GetStrValue(aSrcRef, "Name");
		aLogMessage = aLogMessage.Replace("{Object:TypeName}", this.objTypeCaption);
		aLogMessage = aLogMessage.Replace("{Object:ID}", lid);
		aLogMessage = aLogMessage.Replace("{Object:Name}", lname);
		this.Cntx.LogWriter.WriteInfo(aLogMessage);
	}

	/// <summary>
	/// Works like the other overload and also fills {Person:ID} and {Person:Name} from aPersonRef.
	/// </summary>
	protected void WriteLogInfo(AlfaReference aSrcRef, AlfaReference aPersonRef, string aLogMessage)
	{
		string lid = this.Cntx.GetStrValue(aSrcRef, "ID");
		string lname = this.Cntx.GetStrValue(aSrcRef, "Name");
		aLogMessage = aLogMessage.Replace("{Object:TypeName}", this.objTypeCaption);
		aLogMessage = aLogMessage.Replace("{Object:ID}", lid);
		aLogMessage = aLogMessage.Replace("{Object:Name}", lname);
		lid = this.Cntx.GetStrValue(aPersonRef, "ID");
		aLogMessage = aLogMessage.Replace("{Person:ID}", lid);
		lname = this.Cntx.GetStrValue(aPersonRef, "Name");
		aLogMessage = aLogMessage.Replace("{Person:Name}", lname);
		this.Cntx.LogWriter.WriteInfo(aLogMessage);
	}

	/// <summary>
	/// Dispatches one job row. ChangeType is checked first; the subtype is checked for the
	/// parent-change case only when the type is neither new nor vanishing, so a new or vanishing
	/// change never reaches OnChangeParentObject.
	/// </summary>
	protected virtual void ExecuteJob(int iJobIdx)
	{
		string lChangeType = this.dsJobs.GetString(iJobIdx, "ChangeType");
		string lSubChangeType = this.dsJobs.GetString(iJobIdx, "ChangeSubType");
		if (lChangeType == this.objChangeDef.TypeNew)
		{
			_ = this.OnNewObject(iJobIdx);
		}
		else if (lChangeType == this.objChangeDef.TypeVanishing)
		{
			_ = this.OnVanishingObject(iJobIdx);
		}
		else if (lSubChangeType == this.objChangeDef.SubTypeParentChanged)
		{
			_ = this.OnChangeParentObject(iJobIdx);
		}
		// Mails are sent while the job's transaction in Start is still open, for all assignments
		// collected since the list was last cleared.
		if (this.objChangeDef.SendEmails)
		{
			this.SendAssignmentsCreationMails();
			this.createdAssignments.Clear();
		}
	}

	/// <summary>
	/// The per-class helpers call this with a class name to pick the template for assignments on
	/// objects of that class.
	/// </summary>
	protected abstract string GetClassTemplateName(string aClassName);

	/// <summary>
	/// OnNewObject calls this for spin-offs with the affected object, and OnVanishingObject with
	/// the source object; both pass the assignment just created as the root.
	/// </summary>
	protected abstract void CreateAffectedObjectsAssignments(int iJobIdx, AlfaReference aRootAssignment, AlfaReference aSourceObject);

	/// <summary>
	/// Purges old change records in one outer transaction and returns the count. All completed
	/// records of the batch class last updated before the cut-off are deleted. A "Ready For Delete"
	/// organizational change is deleted only when another organizational change, updated at or
	/// after it, names it as ParentChange. Example: with deletePeriod 30 the cut-off is today minus
	/// 30 days, so a completed record last updated 31 days ago is deleted.
	/// </summary>
	public int DeleteCompletedChanges(int deletePeriod)
	{
		bool bcommited = false;
		int total_deleted = 0;
		this.Cntx.StartTransaction();
		try
		{
			// A negative period moves the cut-off into the future; for example, -5 gives today
			// plus 5 days.
			DateTime cut_off_period = DateTime.Today.AddDays(-deletePeriod);
			AlfaSql query = new AlfaSql(this.batchJobClassName, "");
			query.Where = "( AND  LAST_UPDATE < '" + this.Cntx.GetDateSqlString(cut_off_period) + "' Status = 'Completed')";
			AlfaDataSet deleteSet = this.Cntx.GetDataSet(query);
			AlfaRefArray deleteRows = deleteSet.GetRowsReferences();
			if (((ArrayList)deleteRows).Count > 0)
			{
				this.Cntx.LogWriter.WriteInfo(SolTr.Translate("--- Delete changes with completed status updated before: ") + cut_off_period.ToShortDateString());
				// This begins a second transaction while the outer one is open. Its own finally
				// block ends it before the outer one is ended.
				this.Cntx.StartTransaction();
				bool bdel_commited = false;
				try
				{
					for (int i = 0; i < ((ArrayList)deleteRows).Count; i++)
					{
						this.Cntx.DeleteInstance(deleteRows[i]);
					}
					bdel_commited = true;
				}
				finally
				{
					this.Cntx.EndTransaction(bdel_commited);
				}
			}
			// The count is the number of rows the first query found, taken after they were
			// deleted.
			total_deleted = deleteSet.Count;
			query = new AlfaSql("OrganizationalChange", "LAST_UPDATE");
			query.Where = "( AND  LAST_UPDATE < '" + this.Cntx.GetDateSqlString(cut_off_period) + "' Status = 'Ready For Delete')";
			deleteSet = this.Cntx.GetDataSet(query);
			deleteRows = deleteSet.GetRowsReferences();
			for (int i = 0; i < ((ArrayList)deleteRows).Count; i++)
			{
				// Each candidate's own LAST_UPDATE becomes the lower bound when searching for
				// later changes that refer to it.
				DateTime pCutOff = deleteSet.GetDate(i, "LAST_UPDATE");
				query = new AlfaSql("OrganizationalChange", "");
				query.Where = "( AND  LAST_UPDATE >= '" + this.Cntx.GetDateSqlString(pCutOff) + "' ParentChange contains '" + ((object)deleteRows[i]).ToString() + "')";
				AlfaDataSet newSet = this.Cntx.GetDataSet(query);
				// A candidate with no such later referring change is kept.
				if (newSet != null && newSet.Count > 0)
				{
					this.Cntx.DeleteInstance(deleteRows[i]);
					total_deleted++;
				}
			}
			bcommited = true;
		}
		finally
		{
			// Ends the transaction and logs either the total, only when it is above zero, or a
			// rollback notice; after a rollback the exception propagates and nothing is returned.
			this.Cntx.EndTransaction(bcommited);
			if (bcommited)
			{
				if (total_deleted > 0)
				{
					this.Cntx.LogWriter.WriteInfo(SolTr.Translate("--- Delete completed organizational changes: ") + total_deleted.ToString() + SolTr.Translate(" deleted"));
				}
			}
			else
			{
				this.Cntx.LogWriter.WriteInfo(SolTr.Translate("--- Delete completed organizational changes: ") + SolTr.Translate("Transaction Rollback"));
			}
		}
		return total_deleted;
	}

	/// <summary>
	/// The creator is the ResponsibleUser of the AffectedObject's BelongsTo, falling back to the
	/// default responsible user, and the assignment is placed on the job's source object.
	/// </summary>
	protected AlfaReference CreateAssignment(int iJobIdx, AlfaReference assignedToPrsn, string asmtTemplateName, bool bDefaultResponsible)
	{
		AlfaReference lref_objAffected = this.dsJobs.GetReference(iJobIdx, "AffectedObject");
		AlfaReference lref_asmtObj = this.Cntx.GetRefValue(lref_objAffected, "BelongsTo");
		AlfaReference lref_creator = this.Cntx.GetRefValue(lref_asmtObj, "ResponsibleUser");
		if (lref_creator.IsEmpty)
		{
			lref_creator = this.objChangeDef.DefaultResponsible;
		}
		return this.CreateAssignment(iJobIdx, assignedToPrsn, lref_creator, asmtTemplateName, bDefaultResponsible);
	}

	/// <summary>
	/// Returns true when any exclusion rule for the object's class matches its property value.
	/// Undefined values, and value types without a case here, never match. For scalar types, a
	/// match with any listed value is enough. For the date, integer and real array types, the value
	/// must equal the whole list, element by element in order.
	/// </summary>
	protected bool IsExcludedObject(AlfaReference aRef)
	{
		string lclassName = this.Cntx.GetClassName(aRef.ClassId);
		ObjectChangeExclusionRuleDetailArray lexlusionRuleDetails = this.objChangeDef.GetAllClassRuleDetails(lclassName);
		if (lexlusionRuleDetails.Count == 0)
		{
			return false;
		}
		for (int j = 0; j < lexlusionRuleDetails.Count; j++)
		{
			ObjectChangeExclusionRuleDetail lexlusionRuleDetail = lexlusionRuleDetails[j];
			AlfaValue lval = this.Cntx.GetValue(aRef, lexlusionRuleDetail.PropertyName);
			if (lval is not null && lval.Defined())
			{
				switch (lval.Type)
				{
					case AlfaValueType.String:
						{
							AlfaStrArray laStrEx = lexlusionRuleDetail.ExcludedValues;
							string lstrVal = ((AlfaStrValue)lval).Datum;
							if (laStrEx.IndexOf(lstrVal) != -1)
							{
								return true;
							}

							break;
						}

					case AlfaValueType.Text:
						{
							AlfaStrArray laStrEx = lexlusionRuleDetail.ExcludedValues;
							string ltxtVal = ((AlfaTextValue)lval).Datum;
							if (laStrEx.IndexOf(ltxtVal) != -1)
							{
								return true;
							}

							break;
						}

					case AlfaValueType.StringArray:
						{
							AlfaStrArray laStrEx = lexlusionRuleDetail.ExcludedValues;
							// A string array is excluded when its difference against the excluded
							// list is empty.
							if (((AlfaStrCValue)lval).Datum.Difference(laStrEx).Count == 0)
							{
								return true;
							}

							break;
						}

					case AlfaValueType.Date:
					case AlfaValueType.DateTime:
						{
							AlfaStrArray laDtEx = lexlusionRuleDetail.ExcludedValues;
							DateTime ldtVal = ((AlfaDateTimeValue)lval).Datum;
							// If a listed value cannot be converted, a warning is logged and the
							// rest of this rule's values are skipped; the outer loop then goes on
							// with the next rule.
							try
							{
								for (int i = 0; i < laDtEx.Count; i++)
								{
									if (Convert.ToDateTime(laDtEx[i]) == ldtVal)
									{
										return true;
									}
								}
							}
							catch (Exception)
							{
								string lmsg = this.msgExclusionRuleError;
								lmsg = lmsg.Replace("{ClassName}", lclassName);
								lmsg = lmsg.Replace("{PropertyName}", lexlusionRuleDetail.PropertyName);
								lmsg = lmsg.Replace("{ValueType}", lval.Type.ToString());
								this.Cntx.LogWriter.WriteWarning(lmsg);
							}

							break;
						}

					case AlfaValueType.DateTimeArray:
						{
							AlfaStrArray laDtEx = lexlusionRuleDetail.ExcludedValues;
							AlfaDTArray ladtVal = ((AlfaDateTimeCValue)lval).Datum;
							// The lengths must match first. Example: the value [d1, d2] against
							// the excluded list ["d1","d2"] runs i up to 2 and matches, while
							// ["d2","d1"] breaks at 0 and does not.
							if (ladtVal.Count == laDtEx.Count)
							{
								try
								{
									int i = 0;
									for (; i < laDtEx.Count; i++)
									{
										if (Convert.ToDateTime(laDtEx[i]) != ladtVal[i])
										{
											break;
										}
									}

									// i reaches the count only when no element broke the loop.
									if (i == ladtVal.Count)
									{
										return true;
									}
								}
								catch (Exception)
								{
									string lmsg = this.msgExclusionRuleError;
									lmsg = lmsg.Replace("{ClassName}", lclassName);
									lmsg = lmsg.Replace("{PropertyName}", lexlusionRuleDetail.PropertyName);
									lmsg = lmsg.Replace("{ValueType}", lval.Type.ToString());
									this.Cntx.LogWriter.WriteWarning(lmsg);
								}
							}

							break;
						}

					case AlfaValueType.Boolean:
						{
							AlfaStrArray laBlEx = lexlusionRuleDetail.ExcludedValues;
							bool lBlVal = ((AlfaBoolValue)lval).Datum;
							try
							{
								for (int i = 0; i < laBlEx.Count; i++)
								{
									if (Convert.ToBoolean(laBlEx[i]) == lBlVal)
									{
										return true;
									}
								}
							}
							catch (Exception)
							{
								string lmsg = this.msgExclusionRuleError;
								lmsg = lmsg.Replace("{ClassName}", lclassName);
								lmsg = lmsg.Replace("{PropertyName}", lexlusionRuleDetail.PropertyName);
								lmsg = lmsg.Replace("{ValueType}", lval.Type.ToString());
								this.Cntx.LogWriter.WriteWarning(lmsg);
							}

							break;
						}

					case AlfaValueType.Integer:
						{
							AlfaStrArray laBlEx = lexlusionRuleDetail.ExcludedValues;
							int lIntVal = ((AlfaIntValue)lval).Datum;
							try
							{
								for (int i = 0; i < laBlEx.Count; i++)
								{
									if (Convert.ToInt32(laBlEx[i]) == lIntVal)
									{
										return true;
									}
								}
							}
							catch (Exception)
							{
								string lmsg = this.msgExclusionRuleError;
								lmsg = lmsg.Replace("{ClassName}", lclassName);
								lmsg = lmsg.Replace("{PropertyName}", lexlusionRuleDetail.PropertyName);
								lmsg = lmsg.Replace("{ValueType}", lval.Type.ToString());
								this.Cntx.LogWriter.WriteWarning(lmsg);
							}

							break;
						}

					case AlfaValueType.IntegerArray:
						{
							AlfaStrArray laBlEx = lexlusionRuleDetail.ExcludedValues;
							AlfaIntArray lintVal = ((AlfaIntCValue)lval).Datum;
							if (lintVal.Count == laBlEx.Count)
							{
								try
								{
									int i = 0;
									for (; i < laBlEx.Count; i++)
									{
										if (Convert.ToInt32(laBlEx[i]) != lintVal[i])
										{
											break;
										}
									}

									if (i == lintVal.Count)
									{
										return true;
									}
								}
								catch (Exception)
								{
									string lmsg = this.msgExclusionRuleError;
									lmsg = lmsg.Replace("{ClassName}", lclassName);
									lmsg = lmsg.Replace("{PropertyName}", lexlusionRuleDetail.PropertyName);
									lmsg = lmsg.Replace("{ValueType}", lval.Type.ToString());
									this.Cntx.LogWriter.WriteWarning(lmsg);
								}
							}

							break;
						}

					case AlfaValueType.Real:
						{
							AlfaStrArray laBlEx = lexlusionRuleDetail.ExcludedValues;
							double lRealVal = ((AlfaRealValue)lval).Datum;
							try
							{
								for (int i = 0; i < laBlEx.Count; i++)
								{
									// Real values are compared with exact equality after
									// conversion.
									if (Convert.ToDouble(laBlEx[i]) == lRealVal)
									{
										return true;
									}
								}
							}
							catch (Exception)
							{
								string lmsg = this.msgExclusionRuleError;
								lmsg = lmsg.Replace("{ClassName}", lclassName);
								lmsg = lmsg.Replace("{PropertyName}", lexlusionRuleDetail.PropertyName);
								lmsg = lmsg.Replace("{ValueType}", lval.Type.ToString());
								this.Cntx.LogWriter.WriteWarning(lmsg);
							}

							break;
						}

					case AlfaValueType.RealArray:
						{
							AlfaStrArray laBlEx = lexlusionRuleDetail.ExcludedValues;
							AlfaRealArray lrealVal = ((AlfaRealCValue)lval).Datum;
							if (lrealVal.Count == laBlEx.Count)
							{
								try
								{
									int i = 0;
									for (; i < laBlEx.Count; i++)
									{
										if (Convert.ToDouble(laBlEx[i]) != lrealVal[i])
										{
											break;
										}
									}

									if (i == lrealVal.Count)
									{
										return true;
									}
								}
								catch (Exception)
								{
									string lmsg = this.msgExclusionRuleError;
									lmsg = lmsg.Replace("{ClassName}", lclassName);
									lmsg = lmsg.Replace("{PropertyName}", lexlusionRuleDetail.PropertyName);
									lmsg = lmsg.Replace("{ValueType}", lval.Type.ToString());
									this.Cntx.LogWriter.WriteWarning(lmsg);
								}
							}

							break;
						}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Mails each collected assignment with its stored description and the definition's profile;
	/// ExecuteJob clears the list afterwards.
	/// </summary>
	protected void SendAssignmentsCreationMails()
	{
		for (int i = 0; i < ((ArrayList)this.createdAssignments).Count; i++)
		{
			AlfaReference lasmting = this.createdAssignments[i];
			AssignmentManager.SendCreationMail(this.Cntx, lasmting, this.Cntx.GetStrValue(lasmting, "Description"), false, "", this.objChangeDef.Profile);
		}
	}

	/// <summary>
	/// Uses the job's source object as the object of the assignment.
	/// </summary>
	protected AlfaReference CreateAssignment(int iJobIdx, AlfaReference asmtAssignedTo, AlfaReference aCreator, string asmtTemplateName, bool bDefaultResponsible)
	{
		AlfaReference lref_src = this.dsJobs.GetReference(iJobIdx, "SourceObject");
		return this.CreateAssignment(iJobIdx, lref_src, asmtAssignedTo, aCreator, asmtTemplateName, bDefaultResponsible);
	}

	/// <summary>
	/// The first call for a change creates a top-level assignment and stores it as the change's
	/// GeneratedAssignment, both in the store and in dsJobs. Every later call for that job finds it
	/// there and creates a sub-assignment under it.
	/// </summary>
	protected AlfaReference CreateAssignment(int iJobIdx, AlfaReference anAsmtObj, AlfaReference asmtAssignedTo, AlfaReference aCreator, string asmtTemplateName, bool bDefaultResponsible)
	{
		AlfaInstance inst_asmt = this.Cntx.CreateInstance("Assignment");
		AlfaReference lref_asmt = inst_asmt.Reference;
		TextTemplateConverter convTxt = new TextTemplateConverter(this.Cntx.ModelSource, asmtTemplateName);
		AlfaReference lref_obj_src = this.dsJobs.GetReference(iJobIdx, "SourceObject");
		AlfaReference lref_obj_succ = this.dsJobs.GetReference(iJobIdx, "SuccessorObject");
		// For a spin-off the template roles shift: the source object fills SuccessorObject, and
		// the affected object fills SourceObject.
		if (this.dsJobs.GetString(iJobIdx, "ChangeSubType") == this.objChangeDef.SubTypeSpinOff)
		{
			lref_obj_succ = lref_obj_src;
			lref_obj_src = this.dsJobs.GetReference(iJobIdx, "AffectedObject");
		}
		AlfaReference lchg_ref = this.dsJobs[iJobIdx].Reference;
		string lstrID = this.Cntx.GetStrValue(lref_obj_src, "ID");
		string lstrName = this.Cntx.GetStrValue(lref_obj_src, "Name");
		convTxt["SourceObject"] = lstrID + " " + lstrName;
		lstrID = this.Cntx.GetStrValue(lref_obj_succ, "ID");
		lstrName = this.Cntx.GetStrValue(lref_obj_succ, "Name");
		convTxt["SuccessorObject"] = lstrID + " " + lstrName;
		convTxt.AddObjectPrefix(lchg_ref, "");
		// Caption gives the short text used as the assignment name; Convert gives the long text
		// used as the description.
		string lShortMsg = convTxt.Caption;
		string lLongMsg = convTxt.Convert();
		if (bDefaultResponsible)
		{
			convTxt = new TextTemplateConverter(this.Cntx.ModelSource, this.defaultRespMsgObjName);
			string defaultResponsibleMsg = convTxt.Convert();
			lLongMsg = defaultResponsibleMsg + lLongMsg;
		}
		AlfaReference lrefParentAsmt = this.dsJobs.GetReference(iJobIdx, "GeneratedAssignment");
		if (lrefParentAsmt.IsEmpty)
		{
			// The target end date is today plus the definition's span; for example, a span of 14
			// gives two weeks from today.
			DateTime ltgtEndDt = DateTime.Today.AddDays(this.objChangeDef.DefaultTargetSpanInDays);
			AssignmentManager.CreateAssignment(this.Cntx, lref_asmt, lShortMsg, "Mandatory", ltgtEndDt, anAsmtObj, aCreator, asmtAssignedTo);
			this.Cntx.AddRelation(lchg_ref, "GeneratedAssignment", lref_asmt);
			this.dsJobs.PutValue(iJobIdx, "GeneratedAssignment", new AlfaRefValue(lref_asmt));
		}
		else
		{
			// A sub-assignment gets its object, assignee, creator and name set here directly, not
			// through AssignmentManager.CreateAssignment.
			AssignmentManager.CreateSubAssignment(this.Cntx, lrefParentAsmt, lref_asmt);
			this.Cntx.AddRelation(lref_asmt, "BelongsTo", anAsmtObj);
			this.Cntx.AddRelation(lref_asmt, "AssignedTo", asmtAssignedTo);
			this.Cntx.AddRelation(lref_asmt, "Creator", aCreator);
			inst_asmt.PutValue("Name", lShortMsg);
		}
		this.WriteLogInfo(anAsmtObj, asmtAssignedTo, this.msgNewAssignmentCreated);
		inst_asmt.PutValue("Description", lLongMsg);
		((ArrayList)this.createdAssignments).Add((object)lref_asmt);
		return lref_asmt;
	}

	/// <summary>
	/// Creates an assignment with the given template for each reference not yet in anUsedRefs. It
	/// is assigned to the object's ResponsibleUser or, failing that, to the default responsible
	/// user. The reference is added to anUsedRefs before the exclusion check, so an excluded object
	/// is also never reconsidered by later calls sharing the list.
	/// </summary>
	protected void CreateAssignmentsForObjects(AlfaReference aSourceObject, int iJobIdx, AlfaReference aRootAssignment, AlfaReference aCreator, AlfaRefArray anUsedRefs, AlfaRefArray aRefs, string aTemplateName)
	{
		for (int i = 0; i < ((ArrayList)aRefs).Count; i++)
		{
			AlfaReference lref_assmtAssignedTo = aRefs[i];
			if (!((ArrayList)anUsedRefs).Contains((object)lref_assmtAssignedTo))
			{
				anUsedRefs.Add((object)lref_assmtAssignedTo);
				if (!this.IsExcludedObject(lref_assmtAssignedTo))
				{
					AlfaReference lref_assmtResponsibleUser = this.Cntx.GetRefValue(lref_assmtAssignedTo, "ResponsibleUser");
					AlfaReference laa;
					if (lref_assmtResponsibleUser.IsEmpty)
					{
						laa = this.CreateAssignment(iJobIdx, lref_assmtAssignedTo, this.objChangeDef.DefaultResponsible, aCreator, aTemplateName, true);
					}
					else
					{
						laa = this.CreateAssignment(iJobIdx, lref_assmtAssignedTo, lref_assmtResponsibleUser, aCreator, aTemplateName, false);
					}
					if (!aRootAssignment.IsEmpty)
					{
						this.Cntx.AddRelation(laa, "Parent", aRootAssignment);
					}
				}
			}
		}
	}

	/// <summary>
	/// Works like the overload above, but picks the template per object class through
	/// GetClassTemplateName. Excluded objects are not recorded as used, so a later call with the
	/// same list checks them again.
	/// </summary>
	protected void CreateAssignmentsForObjects(AlfaReference aSourceObject, int iJobIdx, AlfaReference aRootAssignment, AlfaReference aCreator, AlfaRefArray anUsedRefs, AlfaRefArray aRefs)
	{
		for (int i = 0; i < ((ArrayList)aRefs).Count; i++)
		{
			AlfaReference lref_assmtAssignedTo = aRefs[i];
			if (!((ArrayList)anUsedRefs).Contains((object)lref_assmtAssignedTo) && !this.IsExcludedObject(lref_assmtAssignedTo))
			{
				anUsedRefs.Add((object)lref_assmtAssignedTo);
				AlfaReference lref_assmtResponsibleUser = this.Cntx.GetRefValue(lref_assmtAssignedTo, "ResponsibleUser");
				string lclassName = this.Cntx.GetClassName(lref_assmtAssignedTo.ClassId);
				string tname = this.GetClassTemplateName(lclassName);
				AlfaReference laa;
				if (lref_assmtResponsibleUser.IsEmpty)
				{
					laa = this.CreateAssignment(iJobIdx, lref_assmtAssignedTo, this.objChangeDef.DefaultResponsible, aCreator, tname, true);
				}
				else
				{
					laa = this.CreateAssignment(iJobIdx, lref_assmtAssignedTo, lref_assmtResponsibleUser, aCreator, tname, false);
				}
				if (!aRootAssignment.IsEmpty)
				{
					this.Cntx.AddRelation(laa, "Parent", aRootAssignment);
				}
			}
		}
	}

	/// <summary>
	/// Finds objects through Role records whose Responsible contains the source object, removes
	/// duplicates and skips objects whose class is not found in the model. The rest are handled as
	/// in the per-class variant.
	/// </summary>
	protected void CreateAssignmentsForObjectsOverRoles(AlfaReference aSourceObject, int iJobIdx, AlfaReference aRootAssignment, AlfaReference aCreator, AlfaRefArray anUsedRefs)
	{
		AlfaSql lquery = new AlfaSql("Role", "Object");
		lquery.Where = "Responsible CONTAINS '" + aSourceObject + "'";
		AlfaRefArray lrefs = this.Cntx.GetDataSet(lquery).GetColumnRefArray("Object");
		lrefs.RemoveDuplications();
		for (int i = 0; i < ((ArrayList)lrefs).Count; i++)
		{
			AlfaReference lref_assmtAssignedTo = lrefs[i];
			if (!((ArrayList)anUsedRefs).Contains((object)lref_assmtAssignedTo))
			{
				AlfaClass lcls_info = this.Cntx.ModelSource.FindClassById(lref_assmtAssignedTo.ClassId);
				if (!(lcls_info is null) && !this.IsExcludedObject(lref_assmtAssignedTo))
				{
					anUsedRefs.Add((object)lref_assmtAssignedTo);
					AlfaReference lref_assmtResponsibleUser = this.Cntx.GetRefValue(lref_assmtAssignedTo, "ResponsibleUser");
					string tname = this.GetClassTemplateName(lcls_info.Name);
					AlfaReference laa;
					if (lref_assmtResponsibleUser.IsEmpty)
					{
						laa = this.CreateAssignment(iJobIdx, lref_assmtAssignedTo, this.objChangeDef.DefaultResponsible, aCreator, tname, true);
					}
					else
					{
						laa = this.CreateAssignment(iJobIdx, lref_assmtAssignedTo, lref_assmtResponsibleUser, aCreator, tname, false);
					}
					if (aRootAssignment != AlfaReference.Empty)
					{
						this.Cntx.AddRelation(laa, "Parent", aRootAssignment);
					}
				}
			}
		}
	}

	/// <summary>
	/// Scans every record of aClassName and, for each one not used or excluded, creates an
	/// assignment only when its aPropName references include the source object. Each scanned record
	/// is marked used even when it does not reference the source.
	/// </summary>
	protected void CreateAssignmentsForMapObjects(AlfaReference aSourceObject, int iJobIdx, AlfaReference aRootAssignment, AlfaReference aCreator, AlfaRefArray anUsedRefs, string aClassName, string aPropName)
	{
		AlfaSql lquery = new AlfaSql(aClassName, aPropName);
		AlfaRefArray lTeafRefs = this.Cntx.GetDataSet(lquery).GetRowsReferences();
		for (int i = 0; i < ((ArrayList)lTeafRefs).Count; i++)
		{
			AlfaReference lref_assmtAssignedTo = lTeafRefs[i];
			if (!((ArrayList)anUsedRefs).Contains((object)lref_assmtAssignedTo) && !this.IsExcludedObject(lref_assmtAssignedTo))
			{
				anUsedRefs.Add((object)lref_assmtAssignedTo);
				AlfaRefArray lrefsArr = this.Cntx.GetRefArrayValue(lref_assmtAssignedTo, aPropName);
				if (((ArrayList)lrefsArr).Contains((object)aSourceObject))
				{
					AlfaReference lref_assmtResponsibleUser = this.Cntx.GetRefValue(lref_assmtAssignedTo, "ResponsibleUser");
					string tname = this.GetClassTemplateName(aClassName);
					AlfaReference laa;
					if (lref_assmtResponsibleUser.IsEmpty)
					{
						laa = this.CreateAssignment(iJobIdx, lref_assmtAssignedTo, this.objChangeDef.DefaultResponsible, aCreator, tname, true);
					}
					else
					{
						laa = this.CreateAssignment(iJobIdx, lref_assmtAssignedTo, lref_assmtResponsibleUser, aCreator, tname, false);
					}
					if (!aRootAssignment.IsEmpty)
					{
						this.Cntx.AddRelation(laa, "Parent", aRootAssignment);
					}
				}
			}
		}
	}
}
