/*
 * Creates, copies, closes, returns and reassigns Assignment records in the Alfa model, and sends
 * the notification mails that go with them. Bulk operations load the chosen assignments into one
 * data set. For each row they write the new status with an update command, record a one-row audit
 * trail through SaveAssignmentAuditTrail and, when returning or reassigning, move the AssignedTo
 * relation. The mail methods follow one pattern: CreateNotificationInfo resolves the creator, the
 * assignee and the target object; CreateObjectViewLink and CreateAssignmentsLink build bookmark
 * links; a TextTemplateConverter fills a named template before SendMail. The class holds no state
 * of its own beyond its constants, so everything goes through the context passed in.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Text;

namespace ITPlanSolution
{
	/// <summary>
	/// Static helpers only; every method takes the IAlfaContext it reads from and writes to, so
	/// callers decide which transaction the changes belong to.
	/// </summary>
	public class AssignmentManager
	{
		/// <summary>
		/// Names of the assignment list actions: close, return or reassign the selected assignments
		/// or all listed ones (the sent-assignments list names its close actions the same way).
		/// </summary>
		public const string CLOSE_ASSIGNMENTS = "CloseAssignments";
		public const string CLOSE_ALL_ASSIGNMENTS = "CloseAllAssignments";
		public const string RETURN_ASSIGNMENTS = "ReturnAssignments";
		public const string RETURN_ALL_ASSIGNMENTS = "ReturnAllAssignments";
		public const string REASSIGN_ASSIGNMENTS = "ReassignAssignments";
		public const string REASSIGN_ALL_ASSIGNMENTS = "ReassignAllAssignments";

		/// <summary>
		/// Comma list of the columns that are serialized into each audit trail entry; the close,
		/// return and reassign methods also use it as the base of their select, so adding a column
		/// here both loads it and writes it into every audit record.
		/// </summary>
		public static readonly string AuditProperties = "Name,Status,TargetDate,AssignedTo,Documents";

		/// <summary>
		/// Fills an Assignment instance that must already exist under aRef: it sets three values
		/// and three relations and creates nothing itself.
		/// </summary>
		public static void CreateAssignment(IAlfaContext aCntx, AlfaReference aRef,
			string aName,string anAssignmentType, DateTime aTargetDate,AlfaReference anObject,
			AlfaReference aCreator, AlfaReference anAssignedTo)
		{
			AlfaInstance anInstance = aCntx.GetInstance(aRef);

			// Fails before any value is written, so a missing instance leaves nothing half-filled.
			if (anInstance == null)
				throw new AlfaSolutionException(Tr.Translate("Assignment instance has not been found."));

			aCntx.PutValue(aRef,"Name",aName);
			aCntx.PutValue(aRef,"AssignmentType",anAssignmentType);
			aCntx.PutValue(aRef, "TargetDate", aTargetDate);
			aCntx.AddRelation(aRef,"BelongsTo",anObject);
			aCntx.AddRelation(aRef, "Creator", aCreator);
			aCntx.AddRelation(aRef, "AssignedTo", anAssignedTo);
		}

		/// <summary>
		/// Hangs toRef under fromRef. The child copies the parent's target date and BelongsTo
		/// object and points its Root at the top of the chain.
		/// </summary>
		public static void CreateSubAssignment(IAlfaContext aCntx, AlfaReference fromRef, AlfaReference toRef)
		{
			AlfaDataSet ds = aCntx.GetTransactionalDataSet(fromRef, "Root,BelongsTo,TargetDate", "");
			AlfaInstance anInstance;
			AlfaReference anObject;
			AlfaReference aRootRef;

			// The parent is read transactionally, so a parent created earlier in the same
			// transaction is found too.
			if (ds.Count == 0)
				throw new AlfaSolutionException(SolTr.Translate("The ascendant assignment has not been found."));

			anInstance = aCntx.GetInstance(toRef);
			if (anInstance == null)
				throw new AlfaSolutionException(SolTr.Translate("The sub-assignment has not been found."));

			DateTime aTargetDate = ds.GetDate(0, "TargetDate");
			 anObject = ds.GetReference(0, "BelongsTo");
			aRootRef = ds.GetReference(0, "Root");
			// A parent with no Root is itself a top-level assignment, so it becomes the root.
			// Example: A has no Root, so sub-assignment B gets Root A; a sub-assignment C under B
			// then gets B's Root, which is again A, not B.
			if (aRootRef.IsEmpty)
				aRootRef = fromRef;

			// Only the target date is copied as a value; the name and type of the sub-assignment
			// are left to the caller.
			anInstance.PutValue("TargetDate", aTargetDate);
			aCntx.AddRelation(toRef, "Parent", fromRef);
			aCntx.AddRelation(toRef, "Root", aRootRef);
			aCntx.AddRelation(toRef, "BelongsTo", anObject);
		}

		/// <summary>
		/// Makes a new Assignment for each given assignment that still belongs to an object, with
		/// fromPerson as creator and toPerson as assignee. The originals are left unchanged.
		/// </summary>
		public static void ReuseAssignments(IAlfaContext aCntx, AlfaRefArray refs, AlfaReference fromPerson, AlfaReference toPerson,bool bSendMail)
		{
			// With either person missing, the method returns at once and creates nothing.
			if (fromPerson.IsEmpty || toPerson.IsEmpty)
				return;

			ArtifactManager aManager = new ArtifactManager(aCntx);
			AlfaInstRefArray aList = new AlfaInstRefArray(refs);

			// Loads all instances in one call; references that resolve to no instance are skipped
			// in the loop below.
			aCntx.ModelSource.GetInstances(aList);
			for (int i = 0; i < aList.Count; i++)
			{
				AlfaInstance anInstance = aList[i].Instance;
				if (anInstance != null)
				{
					AlfaReference anObjectRef = aCntx.GetRefValue(anInstance, "BelongsTo");
					// Assignments without a BelongsTo object are not copied.
					if (!anObjectRef.IsEmpty)
					{
						AlfaInstance anotherInst = aCntx.CreateInstance("Assignment");

						anotherInst.PutValue("AssignmentType", anInstance.GetValue("AssignmentType"));
						anotherInst.PutValue("Name", anInstance.GetValue("Name"));
						anotherInst.PutValue("TargetDate", anInstance.GetValue("TargetDate"));

						// Attachments are copied from the original onto the new instance through
						// ArtifactManager.
						aManager.CopyAttachments(anInstance, anotherInst);

						AlfaReference anotherRef = anotherInst.Reference;

						aCntx.AddRelation(anotherRef, "BelongsTo", anObjectRef);
						aCntx.AddRelation(anotherRef, "Creator", fromPerson);
						aCntx.AddRelation(anotherRef, "AssignedTo", toPerson);

						// Parent and Root are taken from the original, so the copy sits beside it
						// in the same hierarchy rather than under it.
						AlfaReference aVal = aCntx.GetRefValue(anInstance, "Parent");
						if (!aVal.IsEmpty)
							aCntx.AddRelation(anotherRef, "Parent", aVal);

						aVal = aCntx.GetRefValue(anInstance, "Root");
						if (!aVal.IsEmpty)
							aCntx.AddRelation(anotherRef, "Root", aVal);

						// One creation mail per copy, sent right after its relations are set so
						// the mail can resolve creator, assignee and object.
						if (bSendMail)
							SendCreationMail(aCntx, anotherRef);
					}
				}
			}
		}

		/// <summary>
		/// Compares only against the fixed literal, case-sensitively; the context argument is not
		/// read and no status definition is consulted.
		/// </summary>
		public static bool IsCompleted(IAlfaContext aCntx, string aStatus)
		{
			if (aStatus == "Work Completed")
				return true;

			return false;
		}

		/// <summary>
		/// Stores a snapshot of one assignment as XML in a new AssignmentAuditTrail instance,
		/// linked to the assignment and its object.
		/// </summary>
		public static void SaveAssignmentAuditTrail(IAlfaContext aCntx, AlfaReference aRef, AlfaReference anObjectRef,
			AlfaReference aPersonRef, AlfaDataSet dsCopy)
		{
			// Passing no data set writes no audit entry at all.
			if (dsCopy == null)
				return;

			AlfaInstance anInst = aCntx.CreateInstance("AssignmentAuditTrail");
			// Only the AuditProperties columns go into the XML, even when dsCopy holds more
			// columns such as BelongsTo or Creator.
			string sDoc = dsCopy.ToXmlString(AssignmentManager.AuditProperties);
			
			aCntx.AddRelation(anInst.Reference,"Object",anObjectRef);
			aCntx.AddRelation(anInst.Reference, "Assignment", aRef);
			// DateTime.Today stores the date without a time of day.
			aCntx.PutValue(anInst, "ChangeDate", DateTime.Today);
			aCntx.PutValue(anInst, "InstanceContent", sDoc);

			if (!aPersonRef.IsEmpty)
				aCntx.AddRelation(anInst.Reference, "ChangeUser", aPersonRef);
		}

		/// <summary>
		/// Sets every listed assignment to the closed status and writes one audit entry per
		/// assignment; no relations change and no mail is sent.
		/// </summary>
		public static void CloseAssignments(IAlfaContext aCntx,AlfaRefArray assignRefs, AlfaReference aChangePersonRef)
		{
			string sStatus = "Closed";
			// The configured closed status overrides the literal default when a status definition
			// exists for Assignment.
			AlfaReleaseStatusDef aStatDef = aCntx.ReleaseStatusManager.GetReleaseStatusDef("Assignment");
			if (aStatDef != null)
			{
				sStatus = aStatDef.ClosedStatus;
			}

			AlfaStrArray aNameArr = new AlfaStrArray(AssignmentManager.AuditProperties,',');
			// BelongsTo is loaded in addition to the audit columns because each audit entry is
			// linked to the assignment's object.
			aNameArr.Adjoin("BelongsTo");
			AlfaSelectSql selClosed = new AlfaSelectSql("Assignment",assignRefs,aNameArr.ToCommaString());
			AlfaDataSet assignments = aCntx.GetDataSet(selClosed);
			// An empty data set with the same columns, used to pass exactly one row at a time to
			// SaveAssignmentAuditTrail.
			AlfaDataSet dsCopy = assignments.CreateEmptyCopy(false);

			// the assignments are closed
			for (int i = 0; i < assignments.Count; i++)
			{
				AlfaReference anAssignmentRef = assignments[i].Reference;
				AlfaReference anObjectRef = assignments.GetReference(i,"BelongsTo");

				AlfaObjectUpdateSql updSql = new AlfaObjectUpdateSql("Assignment",anAssignmentRef);
				// Single quotes in the status are doubled so the value stays one N'...' literal; a
				// null status writes an empty string.
				updSql.Update = "Status = N'"+(sStatus ?? "").Replace("'", "''")+"'";
				aCntx.ModelSource.ExecuteCommandSql(updSql);

				// The row was loaded before the update ran, so the snapshot carries the values as
				// they were read, including the earlier Status.
				dsCopy.Rows.Add(assignments[i]);
				AssignmentManager.SaveAssignmentAuditTrail(aCntx,anAssignmentRef,anObjectRef,aChangePersonRef,dsCopy);
				// Clearing after each save keeps every audit entry to a single assignment.
				dsCopy.Rows.Clear();
			}
		}

		/// <summary>
		/// Hands each listed assignment back to its creator: it sets AssignedTo to the creator,
		/// keeps the previous assignee in LastAssignee, sets the returned status, writes an audit
		/// entry and sends one summary mail per creator.
		/// </summary>
		public static void ReturnAssignments(IAlfaContext aCntx, AlfaRefArray assignRefs, AlfaReference aChangePersonRef)
		{
			string sStatus = "Returned";
			AlfaReleaseStatusDef aStatDef = aCntx.ReleaseStatusManager.GetReleaseStatusDef("Assignment");
			// The configured private status replaces the literal default when a status definition
			// exists.
			if (aStatDef != null)
				sStatus = aStatDef.PrivateStatus;

			AlfaStrArray aNameArr = new AlfaStrArray(AssignmentManager.AuditProperties, ',');
			aNameArr.Adjoin("BelongsTo");
			aNameArr.Adjoin("Creator");
			aNameArr.Adjoin("AssignedTo");
			aNameArr.Adjoin("ID");
			AlfaSelectSql selClosed = new AlfaSelectSql("Assignment", assignRefs, aNameArr.ToCommaString());
			AlfaDataSet assignments = aCntx.GetDataSet(selClosed);
			AlfaDataSet dsCopy = assignments.CreateEmptyCopy(false);
			// Column positions are looked up once so the inner loops can read rows by index.
			int assignedToInd = assignments.Columns.IndexOf("AssignedTo");
			int belongsInd = assignments.Columns.IndexOf("BelongsTo");
			int nameInd = assignments.Columns.IndexOf("Name");
			int aIDInd = assignments.Columns.IndexOf("ID");
			AlfaRefArray colRefs = assignments.GetColumnRefArray("Creator");

			// One pass per distinct creator. Example: A1 and A2 created by C and A3 created by D
			// give two passes and so two mails, one listing A1 and A2 and one listing A3.
			colRefs.RemoveDuplications();
			AlfaDataSet dsCopyCreator = aCntx.GetDataSet(colRefs, "Name,FirstName,EMail,PreferredLanguage,USER_NAME", "");

			for (int i = 0; i < dsCopyCreator.Count; i++)
			{
				AlfaReference aCreatorRef = dsCopyCreator[i].Reference;
				PersonInfo aCreatorInfo = PersonManager.GetPersonInfo(aCntx, dsCopyCreator, i);
				// Selects the assignment rows whose Creator equals the current creator's
				// reference.
				AlfaDataSetRowArray aRows = assignments.FindRowsByValue("Creator", dsCopyCreator[i].Reference);
				AlfaRefArray aPersonRefs = new AlfaRefArray();

				for (int j = 0; j < aRows.Count; j++)
				{
					AlfaReference aPersonRef = aRows[j].GetReference(assignedToInd);
					aPersonRefs.Adjoin(aPersonRef);
				}

				// Person data for all assignees of this creator is fetched in one call and then
				// searched per row.
				PersonInfoArray aPersons = PersonManager.GetPersonInfo(aCntx, aPersonRefs);
				AlfaStrArray assignNames = new AlfaStrArray();
				AlfaStrArray assignPersons = new AlfaStrArray();
				AlfaRefArray aReferences = new AlfaRefArray();

				// the assignments are returned to their creator
				for (int j = 0; j < aRows.Count; j++)
				{
					AlfaDataSetRow aRow = aRows[j];
					AlfaReference anAssignmentRef = aRow.Reference;
					AlfaReference anObjectRef = aRow.GetReference(belongsInd);
					AlfaReference anAssignedRef = aRow.GetReference(assignedToInd);

					// An empty creator reference leaves AssignedTo unchanged, but the status
					// update and audit entry still happen.
					if (!aCreatorRef.IsEmpty)
						aCntx.AddRelation(anAssignmentRef,"AssignedTo",aCreatorRef);

					// LastAssignee records who held the assignment before the return, taken from
					// the row as loaded.
					if (!anAssignedRef.IsEmpty)
						aCntx.AddRelation(anAssignmentRef, "LastAssignee", anAssignedRef);

					AlfaObjectUpdateSql updSql = new AlfaObjectUpdateSql("Assignment",anAssignmentRef);
					updSql.Update = "Status = N'"+(sStatus ?? "").Replace("'", "''")+"'";
					aCntx.ModelSource.ExecuteCommandSql(updSql);

					dsCopy.Rows.Add(aRow);
					AssignmentManager.SaveAssignmentAuditTrail(aCntx, anAssignmentRef, anObjectRef, aChangePersonRef, dsCopy);
					dsCopy.Rows.Clear();
					
					// Each mail line starts with the assignment's ID and name; the assignee's
					// first and last name go at the same position in assignPersons, empty when the
					// assignee is unknown.
					String anAssignName = aRow.GetString(aIDInd, true) + " " + aRow.GetString(nameInd, true);
					String anAssignedName = "";
					PersonInfo anAssignedInfo = null;

					if (!anAssignedRef.IsEmpty)
						anAssignedInfo = aPersons.Find(anAssignedRef);
					if (anAssignedInfo != null)
						anAssignedName = anAssignedInfo.FirstName + " " + anAssignedInfo.Name;

					assignNames.Add(anAssignName);
					assignPersons.Add(anAssignedName);
					// assignNames, assignPersons and aReferences are filled in step, so index i
					// refers to the same assignment in each.
					aReferences.Add(aRows[j].Reference);

				}

				// The person making the change is passed as the mail's sender, so the mail comes
				// from that person when they have an e-mail address.
				if (assignNames.Count > 0)
					AssignmentManager.SendAssignmentsReturned(aCntx,aCreatorInfo, assignNames, assignPersons,aChangePersonRef, aReferences);
			}
		}

		/// <summary>
		/// Moves the listed assignments to aNewAsignee with the reassigned status. Each one gets an
		/// audit entry and a creation mail to the new assignee, and its creator gets a status mail
		/// when someone else made the change.
		/// </summary>
		public static void ReassignAssignments(IAlfaContext aCntx, AlfaRefArray assignRefs, AlfaReference aNewAsignee, AlfaReference aChangePersonRef)
		{
			string sStatus = "Re-Assigned";
			AlfaReleaseStatusDef aStatDef = aCntx.ReleaseStatusManager.GetReleaseStatusDef("Assignment");
			if (aStatDef != null)
			{
				// RedefinedStatus from the status definition replaces the literal default when one
				// exists.
				sStatus = aStatDef.RedefinedStatus;
			}

			AlfaStrArray aNameArr = new AlfaStrArray(AssignmentManager.AuditProperties, ',');
			aNameArr.Adjoin("BelongsTo");
			aNameArr.Adjoin("Creator");
			// Status is loaded so the old value can be reported in the status-changed mail after
			// the update.
			aNameArr.Adjoin("Status");
			AlfaSelectSql selClosed = new AlfaSelectSql("Assignment", assignRefs, aNameArr.ToCommaString());
			AlfaDataSet assignments = aCntx.GetDataSet(selClosed);
			AlfaDataSet dsCopy = assignments.CreateEmptyCopy(false);

			for (int i = 0; i < assignments.Count; i++)
			{
				AlfaReference anAssignmentRef = assignments[i].Reference;
				AlfaReference anObjectRef = assignments.GetReference(i, "BelongsTo");

				AlfaObjectUpdateSql updSql = new AlfaObjectUpdateSql("Assignment", anAssignmentRef);
				updSql.Update = "Status = N'" + (sStatus ?? "").Replace("'", "''") + "'";
				// The status is written by command first, and the audit snapshot taken next still
				// holds the row as loaded, before any change.
				aCntx.ModelSource.ExecuteCommandSql(updSql);
				dsCopy.Rows.Add(assignments[i]);
				AssignmentManager.SaveAssignmentAuditTrail(aCntx, anAssignmentRef, anObjectRef, aChangePersonRef, dsCopy);
				dsCopy.Rows.Clear();

				AlfaInstance anAssignInst = aCntx.ModelSource.GetInstance(anAssignmentRef);

				aCntx.AddRelation(anAssignmentRef, "AssignedTo", aNewAsignee);
				// The status is also set through the context, together with the new AssignedTo
				// relation.
				aCntx.PutValue(anAssignmentRef, "Status", sStatus);

				// The creation mail is sent after AssignedTo changes, so CreateNotificationInfo
				// resolves the new assignee as recipient.
				AssignmentManager.SendCreationMail(aCntx, anAssignmentRef);
				// send changed mail
				AlfaReference aCreatorRef = assignments.GetReference(i, "Creator");
				// The creator is told only when someone other than the creator reassigns; the old
				// status comes from the data set read before the update.
				if (!aChangePersonRef.Equals(aCreatorRef))
				{
					string sOldStatus = assignments.GetString(i,"Status");
					AssignmentManager.SendStatusChangedMail(aCntx, anAssignmentRef, sOldStatus);
				}
			}
		}

		/// <summary>
		/// Returns normally when the assignment and all its direct sub-assignments pass
		/// CanDeleteInstance; otherwise it throws.
		/// </summary>
		public static void CanDeleteAssignment(IAlfaContext aCntx, AlfaReference aRef)
		{
			ArtifactManager anArtifactManager = SolutionFactory.CreateArtifactManager(aCntx);

			// Whatever this call does when the assignment itself cannot be deleted reaches the
			// caller unchanged, unlike the checks on children below.
			anArtifactManager.CanDeleteInstance(aRef);

            // verify that all sub-assignments is deletable
            AlfaSql anSql = new AlfaSql("Assignment", "", "");
			// Finds assignments whose Parent relation contains aRef, that is direct children only;
			// quotes in the reference text are doubled to keep the literal intact.
			anSql.Where = "Parent CONTAINS '" + aRef.ToString().Replace("'", "''") + "'";

            AlfaDataSet assignments = aCntx.GetDataSet(anSql);
            bool bDeletable = true;

            for (int i = 0; i < assignments.Count; i++)
            {
                try
                {
                    // The first child that fails stops the loop; its exception is dropped and
                    // replaced by the single message thrown below.
                    anArtifactManager.CanDeleteInstance(assignments[i].Reference);
                }
                catch (Exception)
                {
                    bDeletable = false;
                    break;
                }
            }

            if (!bDeletable)
				throw new AlfaSolutionException(SolTr.Translate("Not all sub-assignments have the status 'Closed' or 'Created.'"));
		}

		/// <summary>
		/// Returns two status names, the closed one and the completed one, taken from the status
		/// definition when there is one and from the literals otherwise.
		/// </summary>
		public static AlfaStrArray GetCompletedStatuses(IAlfaContext aCntx)
		{
			AlfaStrArray aStatusArray = new AlfaStrArray();
			string sStatus = "Closed";
			string sStatus2 = "Work Completed";

			AlfaReleaseStatusDef aStatDef = aCntx.ReleaseStatusManager.GetReleaseStatusDef("Assignment");
			if (aStatDef != null)
			{
				sStatus = aStatDef.ClosedStatus;
				sStatus2 = aStatDef.ApprovedStatus;
			}
			aStatusArray.Add(sStatus);
			aStatusArray.Adjoin(sStatus2);
			return aStatusArray;
		}

		/// <summary>
		/// Same path as a creation mail, but with the AssignmentReassigned template instead of the
		/// default one.
		/// </summary>
		public static void SendReassignmentMail(IAlfaContext aCntx, AlfaReference aRef)
		{
			AssignmentManager.SendCreationMail(aCntx, aRef, "", false, "", "", "AssignmentReassigned");
		}

		/// <summary>
		/// The shorter SendCreationMail overloads each fill in one more default (no comments, no
		/// deputies, default view, current profile, default template) and end in the seven-argument
		/// version.
		/// </summary>
		public static void SendCreationMail(IAlfaContext aCntx, AlfaReference aRef)
		{
			AssignmentManager.SendCreationMail(aCntx, aRef, "");
		}

		public static void SendCreationMail(IAlfaContext aCntx, AlfaReference aRef,string aComments)
		{
			AssignmentManager.SendCreationMail(aCntx,aRef,aComments,false,"");
		}

		public static void SendCreationMail(IAlfaContext aCntx, AlfaReference aRef, string aComments, bool bNotifyDeputies)
		{
			AssignmentManager.SendCreationMail(aCntx,aRef,aComments,bNotifyDeputies,"");
		}

		public static void SendCreationMail(IAlfaContext aCntx, AlfaReference aRef, string aComments,
			bool bNotifyDeputies, string affectedObjectObjectView)
		{
			AssignmentManager.SendCreationMail(aCntx,aRef,aComments,bNotifyDeputies, affectedObjectObjectView,"");

		}

		public static void SendCreationMail(IAlfaContext aCntx, AlfaReference aRef, string aComments, 
			bool bNotifyDeputies, string affectedObjectObjectView, string aProfileName)
		{
			AssignmentManager.SendCreationMail(aCntx,aRef,aComments,bNotifyDeputies, affectedObjectObjectView,aProfileName,"");
		}

		/// <summary>
		/// Builds and sends the mail to the assignee from the creator, optionally copying the
		/// deputies of the assignment's object.
		/// </summary>
		public static void SendCreationMail(IAlfaContext aCntx, AlfaReference aRef, string aComments,
			bool bNotifyDeputies, string affectedObjectObjectView, string aProfileName, string aTextTemplate)
		{
			// When assignment mails are switched off in the solution options, nothing is built or
			// sent.
			if (!SolutionOptionsManager.GetOptions(aCntx).SendAssignmentMails)
				return;

			AssignmentNotificationInfo aNotInfo = CreateNotificationInfo(aCntx, aRef);

			// An empty template name falls back to AssignmentNew.
			if (aTextTemplate == "")
				aTextTemplate = "AssignmentNew";

			PersonInfoArray aAffectedObjectDeputyPersons = null;

            //if there are deputies and they are notified this change
			if (bNotifyDeputies && !aNotInfo.ObjectReference.IsEmpty)
			{
                AlfaRefArray objectRefs = new AlfaRefArray(aNotInfo.ObjectReference);
                AlfaRefArray deputyPersonRefs = ResponsibilitiesManager.GetAllObjectDeputyPersons(aCntx, objectRefs);
                aAffectedObjectDeputyPersons = PersonManager.GetPersonInfo(aCntx, deputyPersonRefs);
			}


			// The sender is the creator and the recipient the assignee. When either was not found,
			// CreateNotificationInfo supplies an empty PersonInfo, so these values come from that
			// empty object.
			string fromAddress = aNotInfo.Creator.GetSenderMail();
			string toAddress = aNotInfo.AssignedTo.EMail;
			string aReceipientList = toAddress;
			string anAssignmentsLink = AssignmentManager.CreateAssignmentsLink(aCntx, aProfileName);
			// The assignment link always uses the class's default view; the object link uses the
			// caller's view name when given.
			string mAssignLink = AssignmentManager.CreateObjectViewLink(aCntx, aRef, "", aProfileName);
			string anObjectLink = AssignmentManager.CreateObjectViewLink(aCntx, aNotInfo.ObjectReference, affectedObjectObjectView, aProfileName);
			AlfaRefImage aRefImage = aCntx.ModelSource.GetRefImage(aNotInfo.ObjectReference);
			string aName = aCntx.GetStrValue(aRef, "Name");
			// The template is rendered in the assignee's locale.
			TextTemplateConverter aConv = new TextTemplateConverter(aCntx.ModelSource, aTextTemplate, aNotInfo.AssignedTo.Locale);


			// Placeholders are named prefix:field. Explicit entries set single values, while
			// AddObjectPrefix lets the template read any field of the referenced object under that
			// prefix.
			aConv["Object:RefImage"] = aRefImage.Image;
			aConv["Object:Comments"] = aComments;
			aConv["Link:HomeStart"] = anAssignmentsLink;
			aConv["Link:ReceivedAssignments"] = anAssignmentsLink;
			aConv["Link:Assignment"] = mAssignLink;
			aConv["Link:Object"] = anObjectLink;
			aConv["Link:ObjectView"] = anObjectLink;
			aConv["Creator:FirstName"] = aNotInfo.Creator.FirstName;
			// An empty creator name, for example when the creator could not be resolved, is
			// replaced by a translated notice.
			aConv["Creator:Name"] = aNotInfo.Creator.Name != "" ? aNotInfo.Creator.Name : SolTr.Translate("The user has not been found.");
			aConv.AddObjectPrefix(aRef, "Assignment");
			aConv.AddObjectPrefix(aNotInfo.ObjectReference, "Object");
			aConv.AddObjectPrefix(aNotInfo.AssignedTo.Reference, "Person");
			aConv.AddObjectPrefix(aNotInfo.Creator.Reference, "Creator");
			// Caption and body are rendered before the try, so errors while rendering are not
			// caught by the handler below.
			string aCaption = aConv.Caption;
			string aMessage = aConv.Convert();

			try
			{
                //ReceipientList containing only email-addresses is accepted by the all mail-gateways, whereas those
                //containing AlfaReferences is not accepted by all mail-gateways
                string receipientListString = "";
                AlfaRefArray refsWithoutEMail = new AlfaRefArray();

                if (aAffectedObjectDeputyPersons != null)
                {
                    for (int i = 0; i < aAffectedObjectDeputyPersons.Count; i++)
                    {
                        PersonInfo deputyPerson = aAffectedObjectDeputyPersons[i];
                        // Deputies with an address are joined with ";"; those without one are
                        // gathered in refsWithoutEMail instead of the address list.
                        if (deputyPerson.EMail != "")
                        {
                            if (receipientListString != "")
                                receipientListString += ";";

                            receipientListString += deputyPerson.EMail;
                        }
                        else
                            refsWithoutEMail.Add(deputyPerson.Reference);    
                    }
                }

                string emailAddressesToBeNotified = aReceipientList;
                if (!string.IsNullOrEmpty(receipientListString))
                    emailAddressesToBeNotified = aReceipientList + ";" + receipientListString;

                // The assignee goes in the recipient argument and the deputy addresses in the
                // sixth argument, empty when there are no deputies.
                aCntx.SendMail("", fromAddress, aReceipientList, aCaption, aMessage, receipientListString, "", aConv.IsHtml);
			}
			catch (Exception anExc)
			{
				if (aCntx.LogWriter != null)
					aCntx.LogWriter.WriteError(SolTr.Translate("An error has occurred registering the email: ") + anExc.Message);
			}
		}

		/// <summary>
		/// Tells the creator that an assignment's status changed. It runs in the opposite direction
		/// from the creation mail: from the assignee to the creator, rendered in the creator's
		/// locale.
		/// </summary>
		public static void SendStatusChangedMail(IAlfaContext aCntx, AlfaReference aRef, string oldStatus)
		{
			if (!SolutionOptionsManager.GetOptions(aCntx).SendAssignmentMails)
				return;

			AssignmentNotificationInfo aNotInfo = CreateNotificationInfo(aCntx, aRef);

			string aReceipientList = aNotInfo.Creator.EMail;
			string fromAddress = aNotInfo.AssignedTo.GetSenderMail();
			string anObjectLink = AssignmentManager.CreateObjectViewLink(aCntx, aNotInfo.ObjectReference);
			string mAssignLink = AssignmentManager.CreateObjectViewLink(aCntx, aRef);
			AlfaRefImage aRefImage = aCntx.ModelSource.GetRefImage(aNotInfo.ObjectReference);
			string aName = aCntx.GetStrValue(aRef, "Name");
			TextTemplateConverter aConv = new TextTemplateConverter(aCntx.ModelSource, "AssignmentStatusChanged", aNotInfo.Creator.Locale);

			aConv["Assignment:OldStatus"] = oldStatus;
			aConv["Link:ObjectView"] = anObjectLink;
			aConv["Link:Assignment"] = mAssignLink;
			aConv.AddObjectPrefix(aRef, "Assignment");
			aConv.AddObjectPrefix(aNotInfo.ObjectReference, "Object");
			// Here the Person prefix means the creator and Assignee the assigned person, the
			// reverse roles from the creation mail.
			aConv.AddObjectPrefix(aNotInfo.Creator.Reference, "Person");
			aConv.AddObjectPrefix(aNotInfo.AssignedTo.Reference, "Assignee");

			string aCaption = aConv.Caption;
			string aMessage = aConv.Convert();

			try
			{
				AlfaRefArray aRefList = new AlfaRefArray();

				aCntx.SendMail("", fromAddress, aReceipientList, aCaption, aMessage, "", "", aConv.IsHtml);
			}
			catch (Exception anExc)
			{
				if (aCntx.LogWriter != null)
					aCntx.LogWriter.WriteError(SolTr.Translate("An error has occurred registering the email: ") + anExc.Message);
			}
		}

		/// <summary>
		/// Sends a note's text to the originator, the assignee or both, from the person who wrote
		/// the note.
		/// </summary>
		public static void SendAssignmentNoteMail(IAlfaContext aCntx, string aNoteText,
			AlfaReference aRef, AlfaReference aPersonRef, bool bNotifyOriginator, bool bNotifyAssignee)
		{
			// With neither recipient requested, the method returns before reading the options or
			// any person data.
			if (!bNotifyOriginator && !bNotifyAssignee)
				return;

			if (!SolutionOptionsManager.GetOptions(aCntx).SendAssignmentMails)
				return;
			
			PersonInfo aSender = PersonManager.GetPersonInfo(aCntx, aPersonRef);
			// An unknown sender stops the method, so no mail goes out without a From address.
			if (aSender == null)
				return;

			string fromAddress = aSender.GetSenderMail();

			AssignmentNotificationInfo aNotInfo = CreateNotificationInfo(aCntx, aRef);
			string anObjectLink = AssignmentManager.CreateObjectViewLink(aCntx, aNotInfo.ObjectReference);
			string mAssignLink = AssignmentManager.CreateObjectViewLink(aCntx, aRef);
			AlfaRefImage aRefImage = aCntx.ModelSource.GetRefImage(aNotInfo.ObjectReference);
			// One converter serves both mails; the shared values set here stay in place, and the
			// locale and object prefixes are set per recipient.
			TextTemplateConverter aConv = new TextTemplateConverter(aCntx.ModelSource, "AssignmentNoteCreated");

			aConv["Note:Text"] = aNoteText;
			aConv["Object:RefImage"] = aRefImage.Image;
			aConv["Link:ObjectView"] = anObjectLink;
			aConv["Link:Assignment"] = mAssignLink;

			if (bNotifyOriginator)
			{
				aConv.SetLocale(aNotInfo.Creator.Locale);
				aConv.AddObjectPrefix(aRef, "Assignment");
				aConv.AddObjectPrefix(aNotInfo.ObjectReference, "Object");
				aConv.AddObjectPrefix(aNotInfo.Creator.Reference, "Person");
				aConv.AddObjectPrefix(aSender.Reference, "Sender");

				try
				{
					AlfaRefArray aRefList = new AlfaRefArray();
					string aCaption = aConv.Caption;
					string aMessage = aConv.Convert();

					aCntx.SendMail("",fromAddress, aNotInfo.Creator.EMail, aCaption, aMessage, "", "", aConv.IsHtml);
				}
				catch (Exception anExc)
				{
					if (aCntx.LogWriter != null)
						aCntx.LogWriter.WriteError(SolTr.Translate("An error has occurred registering the email: ") + anExc.Message);
				}
			}

			if (bNotifyAssignee)
			{
				aConv.SetLocale(aNotInfo.AssignedTo.Locale);
				// Clearing the object prefixes drops those set for the originator mail, so Person
				// now resolves to the assignee and not the creator.
				aConv.ObjectHash.Clear();
				aConv.AddObjectPrefix(aRef, "Assignment");
				aConv.AddObjectPrefix(aNotInfo.ObjectReference, "Object");
				aConv.AddObjectPrefix(aNotInfo.AssignedTo.Reference, "Person");
				aConv.AddObjectPrefix(aSender.Reference, "Sender");

				try
				{
					string aCaption = aConv.Caption;
					string aMessage = aConv.Convert();

					aCntx.SendMail("",fromAddress, aNotInfo.AssignedTo.EMail, aCaption, aMessage, "", "", aConv.IsHtml);
				}
				catch (Exception anExc)
				{
					if (aCntx.LogWriter != null)
						aCntx.LogWriter.WriteError(SolTr.Translate("An error has occurred registering the email: ") + anExc.Message);
				}
			}
		}

		/// <summary>
		/// Sends reminders for the given assignments to one receiver, either one mail per
		/// assignment or one combined mail, as the assignment configuration decides.
		/// </summary>
		public static void SendReminderNotifications(IAlfaContext aCntx,PersonInfo aReceiver, AlfaRefArray assignRefs)
		{
			AssignmentUserConfigManager aUserConfigMgr = new AssignmentUserConfigManager(aCntx);
			AlfaUserManager aUserMgr = new AlfaUserManager(aCntx.ModelSource);
			AlfaDataSet ds = aCntx.GetDataSet(assignRefs, "Name,TargetDate,BelongsTo,Creator", "");
			AlfaRefArray aRefs = ds.GetColumnRefArray("Creator");
			aRefs.RemoveDuplications();
			// Creator names are loaded once for all distinct creators and looked up by row index
			// in the loop.
			AlfaDataSet dsCreators = aCntx.GetDataSet(aRefs,"Name,FirstName","");
			// Reminders are always sent from the system person's address, not from the creators.
			string aSender = PersonManager.CreateSystemPersonInfo(aCntx,"AssignmentManager").EMail;
			bool bSingleMail = AssignmentConfigDef.GetFromDB(aCntx).SingleReminderMail;


			TextTemplateConverter aConv = new TextTemplateConverter(aCntx.ModelSource, "AssignmentReminderNotification");
			aConv.SetLocale(aReceiver.Locale);
			
			string theSubject = "";
			StringBuilder aBody = new StringBuilder();
			AlfaRefArray refs = new AlfaRefArray();

			for (int i = 0; i < ds.Count; i++)
			{
				refs.Add(ds[i].Reference);
				AlfaReference aCreatorRef = ds.GetReference(i,"Creator");
				int ind = dsCreators.Rows.IndexOf(aCreatorRef);
				string aCreatorImage = "";

				// A creator not found among the loaded creators leaves the creator text empty.
				if (ind != -1)
				{
					aCreatorImage = dsCreators.GetRefImage(ind," ").Image;
				}

				AlfaReference anObjRef = ds.GetReference(i,"BelongsTo");
				string anObjectType = aCntx.GetClassName(anObjRef);
				string anObjectLink = AssignmentManager.CreateObjectViewLink(aCntx, anObjRef);
				string anAssignLink = AssignmentManager.CreateObjectViewLink(aCntx, ds[i].Reference);

				// Prefixes are cleared for each assignment so the previous assignment's objects
				// are not rendered into this one.
				aConv.ObjectHash.Clear();
				aConv.AddObjectPrefix(ds[i].Reference, "Assignment");
				aConv.AddObjectPrefix(anObjRef, "Object");
				aConv.AddObjectPrefix(aCreatorRef, "Creator");
				// Receiver and Person are both mapped to the receiver, and only when the receiver
				// has a reference.
				if (!aReceiver.Reference.IsEmpty)
				{
					aConv.AddObjectPrefix(aReceiver.Reference, "Receiver");
					aConv.AddObjectPrefix(aReceiver.Reference, "Person");
				}

				aConv["Assignment:Creator"] = aCreatorImage;
				aConv["Assignment:TargetDate"] = ds.GetDate(i,"TargetDate").ToShortDateString();
				aConv["Object:ObjectType"] = anObjectType;
				aConv["Link:ObjectView"] = anObjectLink;
				aConv["Link:Assignment"] = anAssignLink;
				string aSubject = aConv.Caption;
				string aMessage = aConv.Convert();

				if (bSingleMail)
				{
					// In single-mail mode the subject of the last assignment is kept and each
					// rendered body is followed by two line breaks.
					theSubject = aSubject;
					aBody.Append(aMessage);
					aBody.AppendLine("");
					aBody.AppendLine("");
				}
				else
				{
					try
					{
						aCntx.SendMail("", aSender, aReceiver.EMail, aSubject, aMessage, "", "", aConv.IsHtml);
					}
					catch (Exception anException)
					{
						if (aCntx.LogWriter != null)
							aCntx.LogWriter.WriteError(SolTr.Translate("An error has occurred registering the email: ") + anException.Message);
					}
				}
			}

			// The combined mail is sent even when there were no rows, in which case subject and
			// body are both empty; its HTML flag comes from the last conversion.
			if (bSingleMail)
			{
				try
				{
					aCntx.SendMail("", aSender, aReceiver.EMail, theSubject, aBody.ToString(), "", "", aConv.IsHtml);
				}
				catch (Exception anExc)
				{
					if (aCntx.LogWriter != null)
						aCntx.LogWriter.WriteError(SolTr.Translate("An error has occurred registering the email: ") + anExc.Message);
				}
			}
		}

		

		/// <summary>
		/// Overload with no sending person, so the mail comes from the system address.
		/// </summary>
		public static void SendAssignmentsReturned(IAlfaContext aCntx, PersonInfo aReceiver, AlfaStrArray assignNames, AlfaStrArray assignPersons, AlfaRefArray assignReferences)
		{
			SendAssignmentsReturned(aCntx,aReceiver,assignNames,assignPersons,AlfaReference.Empty,assignReferences);
		}

		/// <summary>
		/// Sends one mail to aReceiver that lists the returned assignments, one line each, with a
		/// link to the received assignments.
		/// </summary>
		public static void SendAssignmentsReturned(IAlfaContext aCntx, PersonInfo aReceiver,
			AlfaStrArray assignNames, AlfaStrArray assignPersons, AlfaReference fromPerson, AlfaRefArray assignReferences)
		{
			if (!SolutionOptionsManager.GetOptions(aCntx).SendAssignmentMails)
				return;

			string aSender = PersonManager.CreateSystemPersonInfo(aCntx, "AssignmentManager").EMail;
			string aReceipientList = aReceiver.EMail;

			// A sending person with a non-empty e-mail replaces the system address as sender;
			// otherwise the system address stays.
			if (!fromPerson.IsEmpty)
			{
				PersonInfo aPersonInfo = PersonManager.GetPersonInfo(aCntx, fromPerson);
				if (aPersonInfo != null)
				{
					if (aPersonInfo.EMail != "")
					{
						aSender = aPersonInfo.EMail;
					}
				}
			}


			string anAssignmentsLink = AssignmentManager.CreateAssignmentsLink(aCntx, "");

			TextTemplateConverter aConv = new TextTemplateConverter(aCntx.ModelSource, "AssignmentsReturned", aReceiver.Locale);
			string aTemplate = SolTr.Translate("{0} (returned from {1})");
			aTemplate = "{0} (returned from {1})";
			// The line pattern is translated for the locale's LCID; a locale name that CultureInfo
			// rejects is caught, and the untranslated pattern is used.
			if (aConv.CurrentLocale != "")
			{
				System.Globalization.CultureInfo aCultInfo = null;
				try
				{
					aCultInfo = new System.Globalization.CultureInfo(aConv.CurrentLocale);
				}
				catch {}
				if (aCultInfo != null)
					aTemplate = SolTr.Translate(aTemplate, aCultInfo.LCID);
			}

			string aMessage = "";
			// Lines are joined with CRLF. Example: names "12 Review" and "13 Test" with persons
			// "First Last" only give "12 Review (returned from First Last)" and "13 Test (returned
			// from )", since a missing person index yields an empty name.
			for (int i = 0; i < assignNames.Count; i ++)
			{
				string anAssignment = assignNames[i];
				string aPerson = "";
				if (i < assignPersons.Count)
					aPerson = assignPersons[i];
				string aNameContent = string.Format(aTemplate, anAssignment, aPerson);
				if (aMessage != "")
					aMessage += "\r\n";
				aMessage += aNameContent;
			}

			aConv.AddObjectPrefix(aReceiver.Reference, "Person");
			aConv["Assignments:Returned"] = aMessage;
			aConv["Link:ReceivedAssignments"] = anAssignmentsLink;

			string aSubject = aConv.Caption;
			string aMsg = aConv.Convert();

			try
			{
				aCntx.SendMail("", aSender, aReceipientList, aSubject, aMsg, "", "", aConv.IsHtml);
			}
			catch (Exception anExc)
			{
				if (aCntx.LogWriter != null)
					aCntx.LogWriter.WriteError(SolTr.Translate("An error has occurred registering the email: ") + anExc.Message);
			}
		}


		/// <summary>
		/// Resolves creator, assignee and owning object of an assignment into one
		/// AssignmentNotificationInfo for the mail methods.
		/// </summary>
		public static AssignmentNotificationInfo CreateNotificationInfo(IAlfaContext aCntx, AlfaReference aRef)
		{
			AlfaReference creatorRef = aCntx.GetRefValue(aRef, "Creator");
			AlfaReference aPersonRef = aCntx.GetRefValue(aRef, "AssignedTo");
			AlfaReference aDocRef = aCntx.GetRefValue(aRef, "BelongsTo");
			// Only non-empty references are passed on, so the persons are fetched in one call with
			// no empty entries.
			AlfaRefArray aRefs = new AlfaRefArray();

			if (!creatorRef.IsEmpty)
			{
				aRefs.Adjoin(creatorRef);
			}
			if (!aPersonRef.IsEmpty)
			{
				aRefs.Adjoin(aPersonRef);
			}
			PersonInfoArray infoArray = PersonManager.GetPersonInfo(aCntx, aRefs);
			PersonInfo aCreatorInfo = infoArray.Find(creatorRef);
			PersonInfo anAssignedInfo = infoArray.Find(aPersonRef);

			// Missing persons become empty PersonInfo objects, so callers can read Name, EMail or
			// Locale without null checks.
			if (aCreatorInfo == null)
				aCreatorInfo = new PersonInfo();
			if (anAssignedInfo == null)
				anAssignedInfo = new PersonInfo();

			AssignmentNotificationInfo aNotInfo = new AssignmentNotificationInfo(aRef);
			aNotInfo.Creator = aCreatorInfo;
			aNotInfo.AssignedTo = anAssignedInfo;
			// The object reference is passed on as read and may be empty when the assignment
			// belongs to no object.
			aNotInfo.ObjectReference = aDocRef;

			return aNotInfo;
		}

		/// <summary>
		/// Builds a link that opens the Home_Received_Assignments view, for the given profile or
		/// for the current user's profile when the name is empty.
		/// </summary>
		public static string CreateAssignmentsLink(IAlfaContext aCntx, string aProfileName)
		{
			if (aProfileName == "")
				aProfileName = aCntx.GetCurrentUserProfileName();

			AppBookMark aBookMark = new AppBookMark();

			aBookMark.Version = 5;

			// The bookmark names the business function that is current, when there is one, so the
			// link opens in the same function.
			if (aCntx.ModelSource.Solution.CurrentFunction != null)
				aBookMark.Function = ((AlfaObjectDef)aCntx.ModelSource.Solution.CurrentFunction).Name;

			aBookMark.BookmarkType = BookmarkType.BusinessFunction;
			aBookMark.View = "Home_Received_Assignments";
			aBookMark.BaseReference = "";
			aBookMark.Caption = "Assignments";
			aBookMark.Profile = aProfileName;

			// The bookmark XML is wrapped in a web message and then turned into a WorkMessage
			// link.
			string aWebMessage = AppBookMarkManager.CreateWebMessage(aCntx.ModelSource, "AssignmentMessage", aBookMark.WriteXml());
			return aCntx.ModelSource.CreateExpressViewLink("WorkMessage", aWebMessage);
		}

		/// <summary>
		/// Uses the class's default view and the current user's profile.
		/// </summary>
		public static string CreateObjectViewLink(IAlfaContext aCntx, AlfaReference aRef)
		{
			return AssignmentManager.CreateObjectViewLink(aCntx,aRef,"","");
		}

		/// <summary>
		/// Builds a link that opens aRef in the given view, or in its class's navigation view when
		/// none is given.
		/// </summary>
		public static string CreateObjectViewLink(IAlfaContext aCntx, AlfaReference aRef, string anObjectView, string aProfileName)
		{
			if (aProfileName == "")
				aProfileName = aCntx.GetCurrentUserProfileName();

			AppBookMark aBookMark = new AppBookMark();
			aBookMark.Version = 5;
			string anObjectCaption = aCntx.GetClassName(aRef);
			BookmarkType bmType = BookmarkType.ObjectView;
			if (anObjectView == "")
			{
				(AlfaViewType viewType, string defaultViewName) = aCntx.ModelSource.Solution.GetClassNavigationView(anObjectCaption);
				anObjectView = defaultViewName;
				// A default navigation view that is an SQL query is opened as a report bookmark;
				// an explicit view name always stays an object view.
				if (viewType == AlfaViewType.SqlQuery)
					bmType = BookmarkType.Report;
			}

			if (aCntx.ModelSource.Solution.CurrentFunction != null)
				aBookMark.Function = ((AlfaObjectDef)aCntx.ModelSource.Solution.CurrentFunction).Name;

			aBookMark.BookmarkType = bmType;
			aBookMark.View = anObjectView;
			// The object's reference text is the bookmark's base, and the class name serves as its
			// caption.
			aBookMark.BaseReference = aRef.ToString();
			aBookMark.Caption = anObjectCaption;
			aBookMark.Profile = aProfileName;

			string aWebMessage = AppBookMarkManager.CreateWebMessage(aCntx.ModelSource, "AssignmentMessage", aBookMark.WriteXml());
			string aLink = aCntx.ModelSource.CreateExpressViewLink("WorkMessage", aWebMessage);

			return aLink;
		}
	}
}
