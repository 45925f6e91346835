/*
 * Runs as a batch job in four steps over Assignment objects: it optionally deletes old closed
 * ones, closes overdue optional ones, returns overdue mandatory ones to their creators, and sends
 * reminder mails. The first three steps each run in their own transaction, and each closed or
 * returned assignment is also written to the audit trail of its BelongsTo object. The status names
 * come from the "Assignment" release status definition when one exists, and the first command-line
 * argument sets the deletion age in days. The reminder step runs only when the solution options
 * allow assignment mails.
 */
using System;
using AlfaCore;
using QuanoLix;
using ITPlanSolution;

// application domain: Jobs
// layer: Business Logic

namespace GaldaTo
{
	// class AssignmentClassJob

	[AlfaClass("ClassHandler")]
	public class AssignmentClassJob : AlfaExecutable
	{
		public AssignmentClassJob()
		    : base()
		{
		}

		// --- Method Invocation ---

		public	void Start(AlfaReference aBatchJobRef, string[] args)
		{
			IAlfaLogWriter logWriter = Cntx.LogWriter;

			// Stays empty for the whole run and is passed as is to every SaveAssignmentAuditTrail
			// call.
			AlfaReference relID = AlfaReference.Empty;
			DateTime today = DateTime.Today;
			int delNumObjs = 0;
			// Set to true only as the last statement of each try block, so EndTransaction gets
			// true when every delete or update in that step finished and false when an exception
			// left the block early.
			bool rollback = false;

			string stClosed = "Closed";
			string stWorkCompl = "Work Completed";
			string stReturned = "Returned";
			// With no "Assignment" definition, the literal names above are kept; otherwise the
			// closed, approved and private statuses take their place.
			AlfaReleaseStatusDef def = Cntx.ReleaseStatusManager.GetReleaseStatusDef("Assignment");
			if (def != null)
			{
				stClosed = def.ClosedStatus;
				stWorkCompl = def.ApprovedStatus;
				stReturned = def.PrivateStatus;
			}
			
			// Stays 0 when no argument is given or args[0] does not parse as an integer, and then
			// the deletion step is skipped.
			int numDaysForDel = 0;
			if (args.Length > 0)
			{
				try
				{
					numDaysForDel = int.Parse(args[0]);
				}
				catch
				{
				}
			}

			// === delete closed assignments with days before target date
			if (numDaysForDel > 0)
			{
				// With args[0] = "30", relDate is today minus 30 days, and only assignments in the
				// closed status whose TargetDate is earlier than that are deleted.
				DateTime relDate = DateTime.Today.AddDays(-numDaysForDel);

				AlfaSql nAs = new AlfaSql("Assignment", "", "");
				// The filter lists its conditions after a leading AND inside parentheses, the same
				// form every query in this method uses.
				nAs.Where = "( AND  TargetDate < '" + Cntx.GetDateSqlString(relDate) + "' Status = '" + stClosed + "')";
				AlfaDataSet dsAs = Cntx.GetDataSet(nAs);
				AlfaRefArray raAs = dsAs.GetRowsReferences();

				logWriter.WriteInfo(Tr.Translate("--- Delete closed assignments with target date before: ") + relDate.ToShortDateString());

				Cntx.StartTransaction();
				try
				{
					for (int i = 0; i < raAs.Count; i++)
					{
						Cntx.DeleteInstance(raAs[i]);
					}
					// delNumObjs takes the row count of the query, not a tally of the delete
					// calls.
					rollback = true;
					delNumObjs = dsAs.Count;
				}
				finally
				{
					Cntx.EndTransaction(rollback); 
	 				if (rollback) 
						logWriter.WriteInfo(Tr.Translate("--- Delete closed assignments: ") + delNumObjs.ToString() + Tr.Translate(" deleted"));
	 				else 
						logWriter.WriteInfo(Tr.Translate("--- Delete closed assignments: ") +  Tr.Translate("Transaction Rollback"));
				}
			}

			// Starts from the audit property list plus BelongsTo, so the optional-closing query
			// can both write the audit trail and find the owning object.
			AlfaStrArray fetchProps = new AlfaStrArray(AssignmentManager.AuditProperties, ',');
			fetchProps.Adjoin("BelongsTo");
			
			// === close optional assignments
			logWriter.WriteInfo(Tr.Translate("--- Close optional assignments"));
			// The counter and the flag are reset so this step's log line reflects only its own
			// transaction.
			delNumObjs = 0;
			rollback = false;
			Cntx.StartTransaction();
			try
			{
				AlfaSql nAs = new AlfaSql("Assignment", fetchProps.ToCommaString(), "");
				// Selects optional assignments due today or earlier that are not yet in the closed
				// status.
				nAs.Where = "( AND AssignmentType = '" + AssignmentType.Optional 
							+ "' TargetDate <= '" + Cntx.GetDateSqlString(today) 
							+ "' Status NOT LIKE '" + stClosed + "')";				
				AlfaDataSet dsAs = Cntx.GetDataSet(nAs);
				// An empty dataset with the same columns, used to hand exactly one assignment at a
				// time to the audit trail.
				AlfaDataSet dsCopyAs = dsAs.CreateEmptyCopy(false);
				for (int i = 0; i < dsAs.Count; i++ )
				{
					AlfaReference asstRef = dsAs[i].Reference;
					AlfaReference asstBelongsTo = dsAs.GetReference(i, "BelongsTo");
										
					AlfaObjectUpdateSql nUpdSql = new AlfaObjectUpdateSql("Assignment", asstRef);
					nUpdSql.Update = "Status = '" + stClosed + "'";
					Cntx.ModelSource.ExecuteCommandSql(nUpdSql);

					// make copy of assignment, write it into audit trail (that is stored in project (BelongsTo))
					dsCopyAs.Rows.Add(dsAs[i]);
					// The copy holds only the current row and is cleared right after, so each
					// audit entry covers a single assignment.
					AssignmentManager.SaveAssignmentAuditTrail(Cntx, asstRef, asstBelongsTo, relID, dsCopyAs);
					dsCopyAs.Rows.Clear();

					string name = dsAs.GetString(i, "Name");
					logWriter.WriteInfo(Tr.Translate("assignment ") + name + Tr.Translate(" closed"));
				}
				rollback = true;
				delNumObjs = dsAs.Count;
			}
			finally
			{
				Cntx.EndTransaction(rollback); 
	 			if (rollback) 
					logWriter.WriteInfo(Tr.Translate("--- Close optional assignments: ") + delNumObjs.ToString() + Tr.Translate(" closed"));
	 			else 
					logWriter.WriteInfo(Tr.Translate("--- Close optional assignments: ") +  Tr.Translate("Transaction Rollback"));
			}

			// Creator, AssignedTo and ID are added only now, because the mandatory query below
			// reads these columns by name.
			fetchProps.Adjoin("Creator");
			fetchProps.Adjoin("AssignedTo");
			fetchProps.Adjoin("ID");

			// === return mandatory assignments	with target date <= today	
			logWriter.WriteInfo(Tr.Translate("--- Return mandatory assignments"));
			delNumObjs = 0;
			rollback = false;
			Cntx.StartTransaction();
			try
			{
				AlfaSql nAs = new AlfaSql("Assignment", fetchProps.ToCommaString(), "");
				// Selects mandatory assignments due today or earlier that are in none of the
				// closed, returned or work-completed statuses.
				nAs.Where = "( AND AssignmentType = '" + AssignmentType.Mandatory 
							+ "' TargetDate <= '" + Cntx.GetDateSqlString(today) 
							+ "' Status NOT LIKE '" + stClosed 
							+ "' Status NOT LIKE '" + stReturned 
							+ "' Status NOT LIKE '" + stWorkCompl + "')";				
				AlfaDataSet allAs = Cntx.GetDataSet(nAs);
				AlfaDataSet dsCopyAs = allAs.CreateEmptyCopy(false);

				// creatorIdx holds the column index of AssignedTo, and the inner loops read the
				// current assignee through it.
				int creatorIdx = allAs.Columns.IndexOf("AssignedTo");
				int projIdx = allAs.Columns.IndexOf("BelongsTo");
				int nameIdx = allAs.Columns.IndexOf("Name");
				int idIdx = allAs.Columns.IndexOf("ID");

				// Each distinct creator is loaded once, and the assignments are then handled
				// creator by creator so that each creator gets one mail listing all of their
				// returned assignments.
				AlfaRefArray raCreator = allAs.GetColumnRefArray("Creator");
				raCreator.RemoveDuplications();
				AlfaDataSet dsCreator = Cntx.GetDataSet(raCreator, "Name,FirstName,EMail,PreferredLanguage,USER_NAME", "");

				for (int i = 0; i < dsCreator.Count; i++)
				{
					AlfaReference userRef = dsCreator[i].Reference;
					PersonInfo persInfo = PersonManager.GetPersonInfo(Cntx, dsCreator, i);

					// find those rows that the user is creator of
					AlfaDataSetRowArray raAs = allAs.FindRowsByValue("Creator", dsCreator[i].Reference);					
					// Gathers the current assignees of this creator's assignments so their person
					// details can be fetched in one call.
					AlfaRefArray raLA = new AlfaRefArray();
					for (int j = 0; j < raAs.Count; j++)
					{
						AlfaReference lArch = raAs[j].GetReference(creatorIdx);
						raLA.Adjoin(lArch);
					}
					
					// find out fullnames for all assignedTo persons at a time
					PersonInfoArray raPL = PersonManager.GetPersonInfo(Cntx, raLA);

					AlfaStrArray asNames = new AlfaStrArray();
					AlfaStrArray asPersName = new AlfaStrArray();
					AlfaRefArray raAsRefs = new AlfaRefArray();

					for (int j = 0; j < raAs.Count; j++)
					{
						AlfaDataSetRow row = raAs[j];
						AlfaReference asstRef = row.Reference;
						AlfaReference projectRef = row.GetReference(projIdx);
						AlfaReference asstTo = row.GetReference(creatorIdx);
						// Hands the assignment back by making the creator the assignee and keeping
						// the previous assignee as LastAssignee; empty references are skipped.
						if (!userRef.IsEmpty)
							Cntx.AddRelation(asstRef, "AssignedTo", userRef);
						if (!asstTo.IsEmpty)
							Cntx.AddRelation(asstRef, "LastAssignee", asstTo);

						AlfaObjectUpdateSql nUpdSql = new AlfaObjectUpdateSql("Assignment", asstRef);
						nUpdSql.Update = "Status = '" + stReturned + "'";
						Cntx.ModelSource.ExecuteCommandSql(nUpdSql);

						// make copy of assignment, write it into audit trail (that is stored in project (BelongsTo))
						dsCopyAs.Rows.Add(row);
						AssignmentManager.SaveAssignmentAuditTrail(Cntx, asstRef, projectRef, relID, dsCopyAs);
						dsCopyAs.Rows.Clear();

						// strings for notify
						string name = row.GetString(nameIdx, true);
						// The mail lists each assignment as ID and name together, for example "A17
						// Review", next to the full name of the previous assignee, or an empty
						// string when none is found.
						string asID = row.GetString(idIdx, true);
						string asName = asID + " " + name;
						string asUserName = "";
						PersonInfo person = null;
						if (!asstTo.IsEmpty)
							person = raPL.Find(asstTo);
						if (person != null)
							asUserName = person.FirstName + " " + person.Name;
						asNames.Add(asName);
						asPersName.Add(asUserName);
						raAsRefs.Add(asstRef);

						logWriter.WriteInfo(Tr.Translate("assignment ") + asID + " " + name + Tr.Translate(" returned"));
						delNumObjs++;
					}

					// send mail about returned assignments
					if (asNames.Count > 0)
						AssignmentManager.SendAssignmentsReturned(Cntx, persInfo, asNames, asPersName, raAsRefs);
				}

				rollback = true;
			}
			finally
			{
				Cntx.EndTransaction(rollback); 
	 			if (rollback) 
					logWriter.WriteInfo(Tr.Translate("--- Return mandatory assignments: ") + delNumObjs.ToString() + Tr.Translate(" returned"));
	 			else 
					logWriter.WriteInfo(Tr.Translate("--- Return mandatory assignments: ") +  Tr.Translate("Transaction Rollback"));
			}

			// Closing and returning are already committed here; only the reminder step depends on
			// this option.
			SolutionOptions options = SolutionOptionsManager.GetOptions(Cntx);
			if (options.SendAssignmentMails == false)
				return;

			// === send reminder notifications for all persons with assignments
			logWriter.WriteInfo(Tr.Translate("--- Send reminder notifications"));
			delNumObjs = 0;
			
			// get all assignments that are neither closed nor work completed
			AlfaSql aasSql = new AlfaSql("Assignment", "TargetDate,AssignedTo", "");
			// Only assignments due after today and in neither the closed nor the work-completed
			// status can trigger a reminder.
			aasSql.Where = "( AND TargetDate > '" + Cntx.GetDateSqlString(today) 
						+ "' Status NOT LIKE '" + stClosed 
						+ "' Status NOT LIKE '" + stWorkCompl + "')";
			AlfaDataSet aas = Cntx.GetDataSet(aasSql); 
			// Each distinct assignee is handled once in the loop below.
			AlfaRefArray raUsers = aas.GetColumnRefArray("AssignedTo");
			raUsers.RemoveDuplications();

			// get user info
			AlfaStrArray props = new AlfaStrArray("Name,FirstName,EMail,PreferredLanguage,USER_NAME", ',');
			props.Adjoin("USER_NAME");
			AlfaDataSet dsPersons = Cntx.GetDataSet(raUsers, props.ToCommaString(), "");

			// = reminder
			AssignmentUserConfigManager configMgr = new AssignmentUserConfigManager(Cntx);

			int targetDateIdx = aas.Columns.IndexOf("TargetDate");
			for (int i = 0; i < dsPersons.Count; i++)
			{
				PersonInfo person = PersonManager.GetPersonInfo(Cntx, dsPersons, i);
				// Persons for whom GetPersonInfo returns null get no reminders.
				if (person == null)
					continue;													// maybe license number exceeded
				AlfaReference relRef = dsPersons[i].Reference;
				AssignmentUserOptions nAssUserOptions = configMgr.GetAssignmentOptions(relRef);

				if (nAssUserOptions.ReminderNotifications == false)
					continue; // sending switched off

				// read reminder period
				DateTime rmDate = DateTime.Today;
				// If AddDays throws, rmDate stays today, and since every fetched TargetDate is
				// later than today no row is selected and the person is skipped.
				try
				{
					rmDate = DateTime.Today.AddDays(nAssUserOptions.ReminderPeriod);	// property should be integer
				}
				catch{ 	}

				AlfaDataSetRowArray rows = aas.FindRowsByValue("AssignedTo", dsPersons[i].Reference);
				AlfaRefArray raLA = new AlfaRefArray(rows.Count);
				for (int j = 0; j < rows.Count; j++)
				{
					// With a period of 3, assignments due one to three days after today are
					// included.
					if (rows[j].GetDate(targetDateIdx) <= rmDate)
						raLA.Add(rows[j].Reference);
				}

				// Persons with nothing due inside their reminder window get no mail and no log
				// line.
				if (raLA.Count == 0)
					continue;

				string info;
				AssignmentManager.SendReminderNotifications(Cntx, person, raLA);
				// One log line is written per person, with the count of assignments included in
				// the reminder.
				info = "  " + string.Format(SolTr.Translate("To person: {0}"), person.Name) + " " + string.Format(SolTr.Translate("{0} notifications sent"), raLA.Count.ToString());
				logWriter.WriteInfo(info);
			}

			logWriter.WriteInfo(Tr.Translate("--- Send reminder notifications: finished"));
		}
	}
}
