/*
 * Lists the open assignments of the current person together with those of absent people who have
 * the current person as their deputy for assignments. OnGetData runs one query per person and
 * merges the results. The inherited processing then shapes them, and target dates that fall within
 * the user's reminder period are marked. OnBeforeNavigate sends navigation from an assignment to
 * the instance it belongs to, and OnBeforeEdit picks a different view for assignments in the
 * private status. Clipboard use is turned off in the constructor.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using System.Drawing;

namespace ITPlanSolution
{
	// ----------------------------------------------------------------------------
	// ----------------------------------------------------------------------------
	[AlfaClass("PresentationObjectHandler")]
	public class Home_AssignmentsDataSet : ASMT_CreatorAssignmentsDataSet
	{

		// ----------------------------------------------------------------------------
		public Home_AssignmentsDataSet() : base()
        {
            bAllowClipboard = false;
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                bool alldata = false;

                anObject.DataSet = null;

                // Without a current person the handler returns with DataSet left null, so nothing
                // is shown.
                AlfaReference user = PersonManager.GetCurrentPerson(Cntx);
                if (user.IsEmpty)
                {
                    return;
                }

                bCreatorCol = true;

                Init(anObject);

                // The current user is added after the deputy lookup and duplicates are then
                // removed, so the list has at least one entry and each person is queried once;
                // this also means the loop always sets dataSet.
                AlfaRefArray persons = new AlfaPersonProxyManager(Cntx.ModelSource).GetAllAbsentByDeputyAndCategory(user, AlfaPersonProxy.Categories.Assignments).GetAllPersons();
                persons.Add(user);
                persons.RemoveDuplications();
                AlfaDataSet dataSet = null;
                for (int i = 0; i < persons.Count; i++)
                {
                    AlfaSql sql = new AlfaSql("Assignment", assignShowProps.ToCommaString(), "");
                    string where = "AssignedTo Contains " + persons[i].ToSqlString();
                    // alldata is false here, so the clause is always narrowed to assignments whose
                    // status is not the closed status or that have no status at all.
                    if (!alldata)
                    {
                        where = "(AND "+ where + " (OR Status NOT LIKE '" + closedStatus + "' Status IS NULL))";
                    }
                    sql.Where = where; 
                    AlfaDataSet tmpDataSet = Cntx.GetDataSet(sql);
                    if (dataSet == null)
                    {
                        dataSet = tmpDataSet;
                    }
                    else
                    {
                        // Results for later persons are appended into the first person's data set.
                        dataSet.AddDataSet(tmpDataSet, true);
                    }
                }
                dataSet = GetResultDataSet(dataSet);

                // if target date expire set different color
                AssignmentUserConfigManager mngr = new AssignmentUserConfigManager(Cntx);
                AssignmentUserOptions options = mngr.GetAssignmentOptions();

                DateTime reminderDate = DateTime.Today;
                try
                {
                    // AddDays throws for an out-of-range period, and the reminder date then stays
                    // at today. Example: today the 10th and ReminderPeriod 3 gives the 13th.
                    reminderDate = DateTime.Today.AddDays(options.ReminderPeriod);
                }
                catch { }

                new AlfaDataSetRowInfo
                {
                    BgColor = Color.Bisque
                };

                
                int targetDateColIdx = dataSet.GetColIndex("TargetDate");
                for (int i = 0; i < dataSet.Count; i++)
                {
                    DateTime targetDateVal = dataSet.GetDate(i, "TargetDate");
                    // MinValue marks an empty target date and is skipped. Any date up to and
                    // including the reminder date, past dates included, gets a salmon target-date
                    // cell.
                    if (targetDateVal != DateTime.MinValue && targetDateVal <= reminderDate)
                    {
                        dataSet[i].CreateCellInfo(targetDateColIdx, true).BgColor = Color.Salmon;
                    }
                }
                FillActiveSubAssignments(dataSet);
                FinishDataSet(dataSet);
                if (dataSet != null && dataSet.Info != null)
                {
                    // Row numbers are shown only when the view is not embedded in a content area
                    // item.
                    dataSet.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
                }
                anObject.DataSet = dataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The AuditTrail action keeps its default target. Other navigation goes to the
                // BelongsTo instance, and an assignment with no BelongsTo also keeps the default.
                if (anInfo.Name == "AuditTrail")
                {
                    return;
                }
                AlfaReference activity = Cntx.GetRefValue(anInfo.Reference, "BelongsTo");
                if (activity.IsEmpty)
                {
                    return;
                }

                AlfaInstance activityInstance = Cntx.GetInstance(activity);
                anInfo.Instance = activityInstance;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "ConfigureAssignment")
                {
                    // ConfigureAssignment edits a temporary CntxDummy instance instead of the
                    // selected assignment, and the status check below is skipped.
                    AlfaInstance cntx = Cntx.CreateTmpInstance("CntxDummy");

                    anInfo.Instance = cntx;
                    return;
                }

                string statusValue = Cntx.GetStrValue(anInfo.Reference, "Status", false);
                // The status compared against is statusDef.PrivateStatus when a status definition
                // exists, and Returned otherwise; a match opens the returned-assignment view.
                string statusFilter = "Returned";
                if (statusDef != null)
                {
                    statusFilter = statusDef.PrivateStatus;
                }

                if (statusValue == statusFilter)
                {
                    anInfo.View = "ASMT_AssignmentReturned";
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }

}
