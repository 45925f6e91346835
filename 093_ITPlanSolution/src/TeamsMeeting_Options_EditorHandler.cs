/*
 * Drives the editor where the current user answers a Teams meeting by accepting, declining,
 * answering tentatively, cancelling or proposing a new time. OnEnterView checks the Teams
 * configuration and access, copies meeting data from the view's base reference into instance
 * fields, and disables controls the chosen operation does not use. The OnGetControlData handlers
 * then fill and enable the date and time controls from those fields. On confirmation, OnExitView
 * sends the response through the TeamsManager created in OnEnterView, deletes the local meeting on
 * cancel, and otherwise writes the response status to the local attendee rows. OnEnterView must
 * therefore run before the other handlers.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class TeamsMeeting_Options_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Local meeting instance. Cancel deletes it, and the other operations use it to find the
        /// meeting's attendee rows.
        /// </summary>
        AlfaReference aTeamsMeetingRef;
        DateTime aStartDate = DateTime.Now.Date;
        DateTime aEndDate = DateTime.Now.Date;
        /// <summary>
        /// Default values for the time pickers when they are empty. For all-day meetings these are
        /// the next whole hour and thirty minutes after it, not the meeting's own times.
        /// </summary>
        DateTime initialStartDate;
        DateTime initialEndDate;
        string id = "";
        string icaluid = "";
        /// <summary>
        /// Chosen response, read in OnEnterView. It decides which controls stay editable and what
        /// OnExitView sends and stores.
        /// </summary>
        string operation = "";

        /// <summary>
        /// Created lazily in OnEnterView. OnExitView uses it without a null check.
        /// </summary>
        private TeamsManager tm;

        public TeamsMeeting_Options_EditorHandler()
        {

        }

        #region View Handling
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The catch block records the error on the view and rethrows it, so the view does
                // not open when Teams or access is disabled.
                if (!AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(Cntx.ModelSource).TeamsCollaborationEnabled)
                {
                    throw new Exception(SolTr.Translate("Teams functionality is not enabled."));
                }
                if (tm is null)
                {
                    tm = new TeamsManager(Cntx.ModelSource);
                }
                if(!tm.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.TEAMS_CALENDAR_OPTIONS))
                {
                    throw new Exception(SolTr.Translate("Access to MS Teams Meetings functionality is not enabled."));
                }

                IAlfaControl ctrlLabelMessage;
                ctrlLabelMessage = aView.FindControl("StaticTextMessage");
                if (ctrlLabelMessage != null)
                {
                    string strMessage = Cntx.GetStrValue(aView.BaseReference, "StatusMsg");
                    ctrlLabelMessage.Data = strMessage;
                }

                aStartDate = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");
                aEndDate = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
                bool isAllDay = Cntx.GetBoolValue(aView.BaseReference, "IsAllDay");
                if (isAllDay)
                {
                    // The all-day end date is moved back one day, so a meeting stored as running
                    // from the 10th to the 11th shows as ending on the 10th.
                    aEndDate = aEndDate.AddDays(-1);
                    DateTime now = DateTime.Now;
                    // At 14:37 this gives 15:00 today and an end of 15:30. At 23:10 it gives
                    // midnight of the next day.
                    this.initialStartDate = ((DateTime)now.Date).AddHours((double)(now.TimeOfDay.Hours + 1));
                    initialEndDate = initialStartDate.AddMinutes(30);
                }
                else
                {
                    initialStartDate = aStartDate;
                    initialEndDate = aEndDate;
                }

                // The all-day checkbox only shows the stored flag and is disabled for every
                // operation, so IsAllDay always reflects the stored value.
                IAlfaControl ctrl = aView.FindControl("chkIsAllDay");
                if (ctrl != null)
                {
                    if (isAllDay)
                        ctrl.Data = "True";
                    ctrl.Enabled = false;
                }

                id = Cntx.GetStrValue(aView.BaseReference, "MeetingId");
                icaluid = Cntx.GetStrValue(aView.BaseReference, "ICalUid");
                operation = Cntx.GetStrValue(aView.BaseReference, "Operation");
                aTeamsMeetingRef = Cntx.GetRefValue(aView.BaseReference, "MeetingRef");

                // When ShowWarning is set, the status message read above is replaced by the
                // synchronization notice and the caption is cleared.
                if(Cntx.GetBoolValue(aView.BaseReference, "ShowWarning"))
                {
                    ctrlLabelMessage = aView.FindControl("StaticTextMessage");
                    if (ctrlLabelMessage != null)
                    {
                        ctrlLabelMessage.Data = SolTr.Translate("The meeting dates have been synchronized. Please check changes.");
                        ctrlLabelMessage.Caption = "";
                    }
                }

                // Only ProposeNewTime leaves the date and time controls editable.
                if (operation != "ProposeNewTime")
                {
                    ctrl = aView.FindControl("StartDate");
                    if (ctrl != null)
                    {
                        ctrl.Enabled = false;
                    }
                    ctrl = aView.FindControl("EndDate");
                    if (ctrl != null)
                    {
                        ctrl.Enabled = false;
                    }
                    ctrl = aView.FindControl("tpStartTime");
                    if (ctrl is not null)
                    {
                        ctrl.Enabled = false;
                    }
                    ctrl = aView.FindControl("tpEndTime");
                    if (ctrl is not null)
                    {
                        ctrl.Enabled = false;
                    }
                    ctrl = aView.FindControl("chkIsAllDay");
                    if (ctrl is not null)
                    {
                        ctrl.Enabled = false;
                    }
                }

                // Cancel also disables the comment box. OnExitView still reads whatever text it
                // holds.
                if (operation == "Cancel")
                {
                    ctrl = aView.FindControl("Comments");
                    if (ctrl != null)
                        ctrl.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
                throw;
            }
        }

        /// <summary>
        /// Reads the flag from the checkbox text. A missing control or text that does not parse
        /// gives false.
        /// </summary>
        public bool IsAllDay(IAlfaView aView)
        {
            IAlfaControl ctrl = aView.FindControl("chkIsAllDay");
            if (ctrl != null)
            {
                bool isAllDay;
                bool.TryParse(ctrl.Data, out isAllDay);
                return isAllDay;
            }
            return false;
        }

		/// <summary>
		/// Fills an empty end-time control with initialEndDate. When a new time is proposed, the
		/// control is disabled and blanked for all-day meetings, because only dates matter there.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetEndTime(IAlfaView aView, IAlfaControl aCtrl)
		{
			if (string.IsNullOrEmpty(aCtrl.Data))
			{
				string strPattern = GetTimePattern();
				aCtrl.Data = initialEndDate.ToString(strPattern);
			}
			if (operation != "ProposeNewTime")
            {
				return;
            }            
			if (IsAllDay(aView))
			{
				aCtrl.Enabled = false;
				aCtrl.Data = "";
			}
			else
			{
				aCtrl.Enabled = true;
			}
		}
		/// <summary>
		/// Keeps the first two parts of the culture's long time pattern so seconds are dropped.
		/// With ':' as separator, "HH:mm:ss" becomes "HH:mm" and "h:mm:ss tt" becomes "h:mm tt",
		/// with the AM/PM marker added back for 12-hour hours. Any exception is logged and the full
		/// long time pattern is returned.
		/// </summary>
		private string GetTimePattern()
		{
			System.Globalization.CultureInfo culture = Cntx.ModelSource.CurrentCulture;
			string strPattern = culture.DateTimeFormat.LongTimePattern;
			try
			{
				AlfaStrArray parts = new AlfaStrArray(culture.DateTimeFormat.LongTimePattern, culture.DateTimeFormat.TimeSeparator);
				strPattern = parts[0] + culture.DateTimeFormat.TimeSeparator + parts[1];
				if (parts[0] == "h" || parts[0] == "hh")
				{
					strPattern += " tt";
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
			}
			return strPattern;
		}
		/// <summary>
		/// Mirrors OnGetEndTime, but uses initialStartDate.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]

		public void OnGetStartTime(IAlfaView aView, IAlfaControl aCtrl)
		{
			if (string.IsNullOrEmpty(aCtrl.Data))
			{
				string strPattern = GetTimePattern();
				aCtrl.Data = initialStartDate.ToString(strPattern);
			}
			if (operation != "ProposeNewTime")
            {
				return;
            }            
			if (IsAllDay(aView))
			{
				aCtrl.Enabled = false;
				aCtrl.Data = "";
			}
			else
			{
				aCtrl.Enabled = true;
			}
		}
		/// <summary>
		/// The start date is never disabled here. In ProposeNewTime it stays editable because
		/// OnEnterView left it enabled.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetStartDate(IAlfaView aView, IAlfaControl aCtrl)
		{
			if (string.IsNullOrEmpty(aCtrl.Data))
			{
				aCtrl.Data = ((DateTime)aStartDate).ToString(Cntx.ModelSource.CurrentCulture.DateTimeFormat.ShortDatePattern);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetEndDate(IAlfaView aView, IAlfaControl aCtrl)
		{
			if (string.IsNullOrEmpty(aCtrl.Data))
			{
				aCtrl.Data = ((DateTime)aEndDate).ToString(Cntx.ModelSource.CurrentCulture.DateTimeFormat.ShortDatePattern);
			}
			// This is the reverse of the time controls. A timed meeting takes its end from the
			// start date plus the end time, so the end date is enabled only for all-day meetings
			// and is blanked otherwise.
			if (operation != "ProposeNewTime")
				return;

			if (IsAllDay(aView)){
                aCtrl.Enabled = true;
            }
			else{
                aCtrl.Enabled = false;
				aCtrl.Data = "";
            }
		}
		/// <summary>
		/// Builds the proposed start and end from the controls. A timed meeting uses the start date
		/// for both ends, so it cannot cross midnight and must end strictly after it starts. An
		/// all-day meeting uses both date controls and may start and end on the same day.
		/// </summary>
		private Tuple<DateTime, DateTime> GetDatesFromControls(AlfaView aView)
        {
			DateTime dStart = new DateTime();
			DateTime dEnd = new DateTime();
			string strStartDate = "";
			string strEndDate = "";
			// -1 marks a time that was not parsed. A parse failure is only logged, and the check
			// that follows turns it into a validation error.
			int startHour = -1;
			int startMinute = -1;
			int endHour = -1;
			int endMinute = -1;
			AlfaControl ctrl = aView.FindControlByName("StartDate");
			if (ctrl != null)
			{
				strStartDate = ctrl.Data;
			}
			if (String.IsNullOrEmpty(strStartDate))
			{
				throw new AlfaSolutionException(SolTr.Translate("Start Date not defined."));
			}
			bool isAllDay = this.IsAllDay(aView);
			if (!isAllDay)
			{
				ctrl = aView.FindControlByName("tpStartTime");
				if (ctrl != null && !String.IsNullOrEmpty(ctrl.Data))
				{
					try
					{
						DateTime time = AlfaDateTimeValue.Parse(ctrl.Data);
						startHour = time.Hour;
						startMinute = time.Minute;
					}
					catch (Exception ex2)
					{
						LogHelper.WriteDebug(LogSubjects.None, ex2.Message, ex2);
					}
				}
				if (startHour < 0 || startMinute < 0)
				{
					throw new AlfaSolutionException(SolTr.Translate("Start Time not valid."));
				}
				ctrl = aView.FindControlByName("tpEndTime");
				if (ctrl != null && !String.IsNullOrEmpty(ctrl.Data))
				{
					try
					{
						DateTime time = AlfaDateTimeValue.Parse(ctrl.Data);
						endHour = time.Hour;
						endMinute = time.Minute;
					}
					catch (Exception ex2)
					{
						LogHelper.WriteDebug(LogSubjects.None, ex2.Message, ex2);
					}
					if (endHour < 0 || endMinute < 0)
					{
						throw new AlfaSolutionException(SolTr.Translate("End Time not valid."));
					}
				}
			}
			else
			{
				ctrl = aView.FindControlByName("EndDate");
				if (ctrl != null)
				{
					strEndDate = ctrl.Data;
				}
				if (String.IsNullOrEmpty(strEndDate))
				{
					throw new AlfaSolutionException(SolTr.Translate("End Date not defined."));
				}
			}

			dStart = AlfaDateTimeValue.Parse(strStartDate);
			if (!isAllDay)
			{
				// prev keeps the start date at midnight, so the end time is added to the same day.
				// Start 09:30 and end 10:15 give a 45-minute slot, while end 09:00 is rejected
				// below.
				var prev = dStart;
				dStart = dStart.AddHours(startHour);
				dStart = dStart.AddMinutes(startMinute);
				dEnd = prev.AddHours(endHour);
				dEnd = dEnd.AddMinutes(endMinute);
			}
			else
			{
				dEnd = AlfaDateTimeValue.Parse(strEndDate);
			}

			if (!isAllDay && dStart >= dEnd)
			{
				throw new AlfaSolutionException(SolTr.Translate("Invalid date time slot selected for the meeting: Please review the Start Time and End Time."));
			}
			if (isAllDay && dStart > dEnd)
			{
				throw new AlfaSolutionException(SolTr.Translate("Invalid date time slot selected for the meeting: Please review the Start Date and End Date."));
			}
			return new Tuple<DateTime, DateTime>(dStart, dEnd);
		}

		/// <summary>
		/// Acts only when the user confirms. Errors are recorded on the view and rethrown as
		/// AlfaSolutionException carrying the same message.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                if (bRes == false)
                    return;

                string comment = "";
				AlfaControl ctrl = ((AlfaView)aView).FindControlByName("Comments");
				if (ctrl != null)
				{
					comment = ctrl.Data;
				}
				if (operation == "ProposeNewTime")
				{
					var aDates = GetDatesFromControls((AlfaView)aView);
					var startDate = aDates.Item1;
					var endDate = aDates.Item2;
					// A proposed time is sent as a tentative acceptance with the new start, end
					// and all-day flag.
					tm.ChangeStateCalendarEvent(id, "tentativelyAccept", comment, startDate, endDate, true, IsAllDay(aView));
				}
				else
				{
					// Other operations are sent as the lowercased operation name, so "Accept"
					// becomes "accept". Only "tentative" is renamed. Dates are left at their
					// defaults and all-day is false.
					string response = operation.ToLower();
					switch (response)
					{
						case "tentative":
							response = "tentativelyAccept";
							break;
						default:
							break;
					}

					tm.ChangeStateCalendarEvent(id, response, comment, default, default, true, false);

					if (operation == "Cancel")
					{
						// The local meeting is removed after the response is sent. The attendee
						// update below is skipped for Cancel.
						Cntx.ModelSource.DeleteInstance(aTeamsMeetingRef);
					}
				}

				// Update in localDB teams meeting attendees responsestatus
				if (operation != "Cancel")
				{
					string responseStatus = operation.ToLower();
					// Maps the operation to the status text stored for attendees. An unlisted
					// operation keeps its lowercased name.
					switch (responseStatus)
					{
						case "tentative":
						case "proposenewtime":
							responseStatus = "TentativelyAccepted";
							break;
						case "decline":
							responseStatus = "Declined";
							break;
						case "accept":
							responseStatus = "Accepted";
							break;
					}
					// Maps lowercased attendee email to attendee row reference. When two rows
					// share an email, the later row wins.
					Hashtable tableMembers = new Hashtable();
					// Single quotes are doubled so the reference stays a valid SQL string literal.
					string qry = "SELECT REFSTR,EMAIL FROM " + TeamsManager.TEAMSMEETINGATTENDEES_TABLENAME + " WHERE A_REF = '" + aTeamsMeetingRef.ToString().Replace("'", "''") + "' ";
					AlfaDataSet aDS = Cntx.ModelSource.GetDataSetSql(qry);
					for (int i = 0; i < aDS.Count; i++)
					{
						string email = aDS.GetString(i, "EMAIL");
						if (!String.IsNullOrEmpty(email))
						{
							email = email.ToLower();
						}
						tableMembers[email] = aDS.GetReference(i, "REFSTR");
					}
					// The user's Teams id is looked up among the email keys first, and then the
					// user's email. Each match updates its row, so the same row may be written
					// twice with identical values.
					if (!String.IsNullOrEmpty(Cntx.ModelSource.User.teamsInfo.TeamsUserId.ToLower()))
					{
						AlfaReference targetRef = (AlfaReference)(tableMembers[Cntx.ModelSource.User.teamsInfo.TeamsUserId.ToLower()]);
						if (!AlfaReference.IsNullOrEmpty(targetRef))
						{
							string updateQuery = $"UPDATE {TeamsManager.TEAMSMEETINGATTENDEES_TABLENAME} SET RESPONSESTATUS ='{responseStatus.Replace("'", "''")}',RESPONSEDATE = {AlfaSql.GetDateTimeSql(DateTime.Now, Cntx.ModelSource.DatabaseDriver)} WHERE REFSTR = " + $"'{targetRef.ToString().Replace("'", "''")}'";
							Cntx.ModelSource.ExecuteNativeSqlDirect(updateQuery);
						}
					}
					if (!String.IsNullOrEmpty(Cntx.ModelSource.User.EMail.ToLower()))
					{
						AlfaReference targetRef = (AlfaReference)(tableMembers[Cntx.ModelSource.User.EMail.ToLower()]);
						if (!AlfaReference.IsNullOrEmpty(targetRef))
						{
							string updateQuery = $"UPDATE {TeamsManager.TEAMSMEETINGATTENDEES_TABLENAME} SET RESPONSESTATUS ='{responseStatus.Replace("'", "''")}',RESPONSEDATE = {AlfaSql.GetDateTimeSql(DateTime.Now, Cntx.ModelSource.DatabaseDriver)} WHERE REFSTR = " + $"'{targetRef.ToString().Replace("'", "''")}'";
							Cntx.ModelSource.ExecuteNativeSqlDirect(updateQuery);
						}
					}
				}
			}
			catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
                throw new AlfaSolutionException(e.Message);
            }
        }

        #endregion

    }
}
