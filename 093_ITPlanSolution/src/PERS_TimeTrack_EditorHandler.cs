/*
 * Lets a user edit one person's time entries on one task, showing the task's whole period or one
 * month of it at a time. OnEnterView reads the Person and Task globals and the task dates, and
 * must run first because every other handler uses mngr, taskStart, taskEnd, selYear and selMonth.
 * The year and month combos only change selYear and selMonth. Each presentation refresh stashes
 * changed rows into unitHash by date, rebuilds the dataset for the chosen period and writes the
 * stashed values back, so edits survive month switches. A confirmed exit sends the stash to the
 * database.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Threading;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class PERS_TimeTrack_EditorHandler : AlfaExecutable
    {
		private TimeTrackManager mngr; 
		private AlfaDataSet dsTimeTrack;
		private IAlfaControl cmbYear;
		private IAlfaControl cmbMonth;
        private AlfaReference personRef = AlfaReference.Empty;
        private AlfaReference taskRef = AlfaReference.Empty;
		private int lastSelectedRow = -1;
		private DateTime taskStart = DateTime.MinValue; 
		private DateTime taskEnd = DateTime.MinValue; 
		/// <summary>
		/// -1 means no month filter, so the whole task period is shown at once; otherwise the year
		/// of the shown month.
		/// </summary>
		private int selYear = -1;  
		private int selMonth = -1; 
		/// <summary>
		/// Keyed by DateTime, holding TimeTrackUnit values for every changed day in every month
		/// viewed so far, including days cleared to zero.
		/// </summary>
		private Hashtable unitHash = new Hashtable();

		public PERS_TimeTrack_EditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The as casts give null for a missing or wrongly typed global, which
                // IsNullOrEmpty rejects before any work is done.
                personRef = aView.Globals["Person"] as AlfaReference;
                taskRef = aView.Globals["Task"] as AlfaReference;
                if (AlfaReference.IsNullOrEmpty(personRef) || AlfaReference.IsNullOrEmpty(taskRef))
                    throw new AlfaSolutionException(SolTr.Translate("The person and task must be defined for the global variables."));
				mngr = new TimeTrackManager(Cntx);
				taskStart = Cntx.GetDateTimeValue(taskRef, AttributeName.StartDate);
				taskEnd = Cntx.GetDateTimeValue(taskRef, AttributeName.EndDate);
				// task has no period
				if (taskStart == DateTime.MinValue || taskEnd == DateTime.MinValue || taskStart > taskEnd)
					return;
				cmbYear = aView.FindControl("cmbYear");
				cmbMonth = aView.FindControl("cmbMonth");
				// A task crossing a year boundary is paged by month, starting at its first month:
				// 2023-11-15 to 2024-02-10 gives selYear 2023 and selMonth 11. A single-year task
				// hides both combos and shows all its days.
				if (taskStart.Year != taskEnd.Year)
				{
					selYear = taskStart.Year;
					selMonth = taskStart.Month;
				}
				else
				{
					cmbYear.Visible = false;
					cmbMonth.Visible = false;
				}
				IAlfaControl edtCaption = aView.FindControl("txtCaption");
				if (edtCaption != null)
				{
					string caption = "";
					// The caption is "Project / Task". The project comes from the task or its
					// requestor, and from the resource plan's project when the requestor is a
					// ResourcePlan; with no project the caption is just the task name.
					AlfaReference projRef = Cntx.GetRefValue(taskRef, AttributeName.Project);
					if (projRef.IsEmpty)
						projRef = Cntx.GetRefValue(taskRef, AttributeName.Requestor);
					// if requestor is ResourcePlan, get Project from Resource Plan
					if (!projRef.IsEmpty && Cntx.GetClassName(projRef) == "ResourcePlan")
						projRef = Cntx.GetRefValue(projRef, AttributeName.Project);
					if (!projRef.IsEmpty)
					{
						caption = Cntx.GetStrValue(projRef, AttributeName.Name, true);
					}
					if (caption != "")
						caption += " / ";
					caption += Cntx.GetStrValue(taskRef, AttributeName.Name, true);
					edtCaption.Data = caption;
				}
			}
			catch (Exception e)
			{
                aView.ErrorState.Set(e, AppError.Cancelled);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// build dataset for cmbYear
				AlfaDataSet dsYear = Cntx.CreateDataSet(AttributeName.Name, "");
				// One row per calendar year from the start year to the end year inclusive, with
				// the row for selYear preselected.
				for (int i = taskStart.Year; i <= taskEnd.Year; i++)
				{
					dsYear.AddEmptyRow();
					dsYear.PutValue(dsYear.Count-1, AttributeName.Name, i.ToString());
					if (i == selYear)
						dsYear[dsYear.Count-1].IsSelected = true;
				}
				aCtrl.DataSet = dsYear;
			}
			catch (Exception e)
			{
                aView.ErrorState.Set(e, AppError.Cancelled);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetMonths(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// build dataset for cmbMonth
				AlfaDataSet dsMonth = Cntx.CreateDataSet(AttributeName.Name, "");
				// The month list is the part of the task period that falls inside selYear: for a
				// task from 2023-11-15 to 2024-02-10 with selYear 2024 it runs from 1 Jan to 10
				// Feb, listing January and February.
				DateTime startDate = new DateTime(selYear, 1, 1);
				if (startDate < taskStart)
					startDate = taskStart;
				DateTime endDate = new DateTime(startDate.Year, 12, 31);
				if (endDate > taskEnd)
					endDate = taskEnd;
                // Names come from the current culture, and OnSelectMonth maps them back by exact
                // match against the same array, so both must see the same culture.
                String[] monthNames = Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthNames;
				// The loop runs while the first of the month is not after endDate, so a month is
				// listed if the period reaches its first day; a task ending on the 1st of a month
				// lists that month.
				for (DateTime date = new DateTime(startDate.Year, startDate.Month, 1); date <= endDate; date = date.AddMonths(1))
				{
					dsMonth.AddEmptyRow();
					String name = monthNames[date.Month-1];
					dsMonth.PutValue(dsMonth.Count - 1, AttributeName.Name, name);
					if (selMonth == date.Month)
						dsMonth[dsMonth.Count-1].IsSelected = true;
				}
				aCtrl.DataSet = dsMonth;
			}
			catch (Exception e)
			{
                aView.ErrorState.Set(e, AppError.Cancelled);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnPutControlData")]
		public void OnSelectYear(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaDataSet dsYear = cmbYear.DataSet;
				for (int i = 0; i < dsYear.Count; i++)
				{
					if (dsYear[i].IsSelected)
					{
						// Changing the year resets the month to the first month of that year
						// inside the task: choosing 2023 for a task starting 2023-11-15 gives
						// selMonth 11, and choosing 2024 gives 1.
						selYear = Int32.Parse(dsYear.GetString(i, AttributeName.Name));
						DateTime startDate = new DateTime(selYear, 1, 1);
						if (startDate < taskStart)
							startDate = taskStart;
						selMonth = startDate.Month;
						break;
					}
				}
			}
			catch (Exception e)
			{
                aView.ErrorState.Set(e, AppError.Cancelled);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnPutControlData")]
		public void OnSelectMonth(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
                String[] monthNames = Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthNames;
				AlfaDataSet dsMonth = cmbMonth.DataSet;
				for (int i = 0; i < dsMonth.Count; i++)
				{
					if (dsMonth[i].IsSelected)
					{
						String name = dsMonth.GetString(i, AttributeName.Name);
						// Maps the displayed name back to a 1-based month by position in the
						// culture's array; with no match selMonth stays unchanged.
						for (int j = 0; j < monthNames.Length; j++)
						{
							if (monthNames[j] == name)
							{
								selMonth = j+1;
								break;
							}
						}
						break;
					}
				}
			}
			catch (Exception e)
			{
                aView.ErrorState.Set(e, AppError.Cancelled);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetTimeTrackDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
				// save changes if any
				SaveTemporaryResults(dsTimeTrack);
				// recalculate tabled period
				DateTime startDate = taskStart;
				DateTime endDate = taskEnd;
				if (selYear != -1)
				{
					// The shown month is clipped to the task: selYear 2024, selMonth 2 and a task
					// end of 2024-02-10 give 1 Feb to 10 Feb. December is handled apart because
					// selMonth+1 would be 13.
					startDate = new DateTime(selYear, selMonth, 1);
					if (startDate < taskStart)
						startDate = taskStart;
					if (selMonth == 12)
						endDate = new DateTime(selYear, 12, 31);
					else
						endDate = new DateTime(selYear, selMonth+1, 1).AddDays(-1);
					if (endDate > taskEnd)
						endDate = taskEnd;
				}
				dsTimeTrack = mngr.CreateTimeTrackDataSet(personRef, taskRef, startDate, endDate, false);
				// Rows whose date is in unitHash take its value and comment, so edits made before
				// a month switch reappear.
				RestoreTemporaryResults(dsTimeTrack);
				// The index is checked against the new row count, as a shorter month may have
				// fewer rows.
				if (lastSelectedRow != -1 && lastSelectedRow < dsTimeTrack.Count)
					dsTimeTrack[lastSelectedRow].IsSelected = true;
                anObject.DataSet = dsTimeTrack;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Cancelled);
			}
		}
		
        [AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnCopyValue(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				IAlfaControl edtHour = aView.FindControl("edtValue");
				if (edtHour != null)
				{
					// save value
					double val = Double.MinValue;
					// Only a non-negative number is applied. Zero clears both value and comment; a
					// positive value is set, and the comment is replaced only when one was typed.
					// Every touched row is marked Changed so SaveTemporaryResults copies it.
					if (Double.TryParse(edtHour.Data, out val) && val >= 0)
					{
						// save comment
						string comments = "";
						IAlfaControl edtComments = aView.FindControl("edtComment");
						if (edtComments != null)
							comments = edtComments.Data;
						// edit value
						int valueColIndex = dsTimeTrack.GetColIndex(AttributeName.Value);
						int commColIndex = dsTimeTrack.GetColIndex(AttributeName.Comments);
						lastSelectedRow = -1;
						for (int i = 0; i < dsTimeTrack.Count; i++)
						{
							if (dsTimeTrack[i].IsSelected)
							{
								if (val == 0)
								{
									dsTimeTrack[i][valueColIndex].Clear();
									dsTimeTrack[i][commColIndex].Clear();
									dsTimeTrack[i].Changed = true;
								}
								else
								{
									dsTimeTrack[i][valueColIndex].Set(val);
									if (!String.IsNullOrEmpty(comments))
										dsTimeTrack[i][commColIndex].Set(comments);
									dsTimeTrack[i].Changed = true;
								}
							}
						}
                    }
					// Saves right away, so the change is in unitHash even if the view then exits
					// without another refresh.
					SaveTemporaryResults(dsTimeTrack);
                }
			}
			catch (Exception e)
			{
                aView.ErrorState.Set(e, AppError.Cancelled);
			}
		}

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // On cancel, unitHash is dropped and nothing is written.
            if (!bRes) return; // nothing to do
            try
            {
                if (!AlfaDataSet.IsNullOrEmpty(dsTimeTrack) && !AlfaReference.IsNullOrEmpty(personRef) && !AlfaReference.IsNullOrEmpty(taskRef))
                {
					// save last temporary values
					SaveTemporaryResults(dsTimeTrack);
					// save the result to DB
                    mngr.UpdateTimeTrackingFromHash(unitHash, personRef, taskRef);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Cancelled);
            }
        }
		
		private void SaveTemporaryResults(AlfaDataSet ds)
		{
			// Tests the field dsTimeTrack rather than the parameter; every caller passes
			// dsTimeTrack itself. Changed rows with a date overwrite or create the unitHash entry
			// for that date, and rows without a date are skipped.
			if (AlfaDataSet.IsNullOrEmpty(dsTimeTrack))
				return;
			for (int i=0; i<ds.Count; i++)
			{
				if (ds[i].Changed)
				{
					double val = ds.GetReal(i, AttributeName.Value);
					DateTime date = ds.GetDate(i, AttributeName.Date);
					if (date == DateTime.MinValue)
						continue;
					AlfaReference trackRef = ds[i].Reference;
					string comments = ds.GetString(i, AttributeName.Comments);
					TimeTrackUnit ttUnit = unitHash[date] as TimeTrackUnit;
					if (ttUnit != null)
					{
						ttUnit.reference = trackRef;
						ttUnit.val = val;
						ttUnit.comments = comments;
					}
					else
					{
						ttUnit = new TimeTrackUnit();
						ttUnit.reference = ds[i].Reference;
						ttUnit.date = date;
						ttUnit.val = val;
						ttUnit.comments = comments;
						unitHash[date] = ttUnit;
					}
				}
			}
		}
		
		private void RestoreTemporaryResults(AlfaDataSet ds)
		{
			// Rows with no date, or with no stashed entry, keep the values the manager loaded.
			for (int i=0; i<ds.Count; i++)
			{
				DateTime date = ds.GetDate(i, AttributeName.Date);
				if (date == DateTime.MinValue)
					continue;
				TimeTrackUnit ttUnit = unitHash[date] as TimeTrackUnit;
				if (ttUnit != null)
				{
					ds.PutValue(i, AttributeName.Value, ttUnit.val);
					ds.PutValue(i, AttributeName.Comments, ttUnit.comments);
				}
			}
		}
	}
}
