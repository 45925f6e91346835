/*
 * Backs an editor view that creates or edits a Teams calendar event and its attendee list.
 * OnEnterView seeds the handler's fields, such as the start and end dates, sensitivity, read-only
 * flag and existing attendees parsed from the view's event data, and the control-data callbacks
 * then fill the date, time, sensitivity, calendar-type and attendee controls from those fields.
 * Attendees live in parallel structures that the add, remove and cell-edit handlers keep in step:
 * the dsUsersDataSet rows, userAttendance, userValues and the lowercase allAttendeeEmails list
 * used for duplicate checks. OnButtonClick asks the TeamsManager for suggested time slots, and
 * OnExitView takes the chosen slot or the typed dates, sends the event and writes the returned
 * ids, dates and attendee records back to the instance.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static AlfaCore.DsInfoBase;

namespace ITPlanSolution;

/// <summary>
/// Each public callback is bound to a view event through an AlfaMethod attribute, and state passes
/// between callbacks only through the fields below. The order in which the view raises them
/// therefore matters: OnEnterView must run before the date and time getters read aStartDate,
/// aEndDate, initialStartDate and initialEndDate, and before OnButtonClick or OnExitView use the
/// TeamsManager field.
/// </summary>
[AlfaClass("EditorHandler")]
public class TeamsMeeting_EditorHandler : AlfaExecutable
{
    /// <summary>
    /// dsMeetingTimes holds the last suggestion table built by OnButtonClick and is null before a
    /// search or after a failed one. dsUsersDataSet holds one attendee per row, with the row
    /// reference as key. dsSensitivity is the choice list built by OnGetSensitivity, and its
    /// selection is read back in OnExitView.
    /// </summary>
    private AlfaDataSet dsMeetingTimes,
                       dsUsersDataSet,
                       dsSensitivity;

    /// <summary>
    /// All-day state seen on the previous availability refresh. When the state flips, the
    /// suggestion rows are cleared because they were computed for the other mode.
    /// </summary>
    private bool lastIsAllDayValue = false;
    /// <summary>
    /// _sensitivity starts as Normal and is replaced from the event data or from the list
    /// selection. lastDsAttendeesWarningMessage carries a duplicate-attendee warning from
    /// HandleAddUser to the next attendee-grid refresh, which raises it once and then clears it.
    /// </summary>
    private string _sensitivity = "Normal",
                   lastDsAttendeesWarningMessage = "";
    /// <summary>
    /// Defaults for empty time controls. For a new event, and for an all-day event being edited,
    /// they hold the next full hour and thirty minutes later. Otherwise they hold the event's own
    /// start and end.
    /// </summary>
    private DateTime initialStartDate, 
                     initialEndDate;
    /// <summary>
    /// Created on the first OnEnterView while still null. OnButtonClick and OnExitView use it
    /// without a null check, so they depend on OnEnterView having run.
    /// </summary>
    private TeamsManager tm;
    /// <summary>
    /// Attendees parsed from the existing event in OnEnterView. Only CreateUsersDataSet reads them,
    /// to seed the grid on its first build.
    /// </summary>
    private List<TeamsMeetingAttendee> attendeesOld;
    /// <summary>
    /// Lowercased addresses of the current attendees. Every helper below lowercases its argument,
    /// so lookups and removals ignore letter case.
    /// </summary>
    private List<string> allAttendeeEmails = new();
    /// <summary>
    /// Maps each attendee row reference to 'required' or 'optional'. Iterating this map decides
    /// which attendees are sent, so a reference missing here is left out even if its grid row
    /// remains.
    /// </summary>
    private Dictionary<AlfaReference, string> userAttendance = new();
    /// <summary>
    /// Maps each row reference to a KeyValuePair of address and display name. A Hashtable returns
    /// null for an unknown key, and OnRemoveUser sets the entry to null instead of deleting it, so
    /// readers check for null and for the pair type before casting.
    /// </summary>
    private Hashtable userValues = new();
    /// <summary>
    /// Event start and end as last known. They start at today's midnight, are replaced from the
    /// instance and the event data in OnEnterView, and are replaced from the controls after a
    /// suggestion search. The date getters fill empty controls from them.
    /// </summary>
    private DateTime aStartDate = DateTime.Now.Date,
                     aEndDate = DateTime.Now.Date;
    /// <summary>
    /// Id parsed from the event data of an existing event. OnExitView passes it so that the call
    /// targets that event, while a new event passes an empty id.
    /// </summary>
    private string oldMeetingId = "";
    /// <summary>
    /// Object the meeting is attached to: the activator's reference for a new event, or the stored
    /// Artifact value otherwise. GetDetails uses it to build the external link sentence.
    /// </summary>
    private AlfaReference artifactRef = AlfaReference.Empty;

    public TeamsMeeting_EditorHandler()
    {
    }

    /// <summary>
    /// Parse Event Data 
    /// </summary>
    /// <param name="akey"></param>
    /// <param name="bParseToInternal"></param>
    /// <returns></returns>
    private object ParseEventData(string akey, bool bParseToInternal = false)
    {
        // Delegates to the static TeamsManager parser with the raw event data stored by
        // OnEnterView. Before that assignment editEventData is null, so only the edit branch calls
        // this. Callers pass true for organizer and attendees and cast the result to
        // TeamsMeetingAttendee types.
        return AlfaCore.TeamsManager.ParseEventData(akey, editEventData, bParseToInternal);
    }

    /// <summary>
    /// Raw value of the view global 'ms-event-data'. It is assigned only when an existing instance
    /// is opened.
    /// </summary>
    private object editEventData;

    /// <summary>
    /// Add Attendee to List
    /// </summary>
    /// <param name="address"></param>
    private void AddAttendeeToList(string address)
    {
        // Null or empty addresses are ignored, and an address already present in any letter case
        // is not added again, so the list holds no duplicates.
        if (string.IsNullOrEmpty(address))
            return;

        if (!IsAttendeeInList(address))
            allAttendeeEmails.Add(address.ToLower());
    }

    /// <summary>
    /// Remove from Attendes
    /// </summary>
    /// <param name="address"></param>
    private void RemoveFromAttendes(string address)
    {
        if (string.IsNullOrEmpty(address))
            return;
        // List.Remove deletes only the first match. AddAttendeeToList never stores an address
        // twice, so that first match is the only one.
        allAttendeeEmails.Remove(address.ToLower());
    }

    /// <summary>
    /// Is Attendee in List
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    private bool IsAttendeeInList(string address)
    {
        if (string.IsNullOrEmpty(address))
            return false;

        // Compares the lowercased argument with the lowercased stored entries, so an address typed
        // in capitals matches the same address stored in lower case.
        return allAttendeeEmails.Contains(address.ToLower());
    }

    /// <summary>
    /// Set in OnEnterView for recurring events and for events the current user does not organize.
    /// Once it is true, the getters stop toggling enablement, attendee cells become read-only, the
    /// grid buttons are hidden and OnExitView returns without saving.
    /// </summary>
    private bool bReadOnly = false;

    /// <summary>
    /// Runs when the view opens. It first stops with an exception unless the configuration has
    /// collaboration enabled and the schedule-meeting button is allowed. It then branches: a new
    /// instance gets default times and sensitivity, while an existing one is loaded from stored
    /// values and from the event-data global. Any failure is put into the view's error state and
    /// rethrown.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
        try
        {
            var tmp = AlfaCore.AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(Cntx.ModelSource);
            if (!tmp.TeamsCollaborationEnabled)
                throw new Exception(SolTr.Translate("Teams functionality is not enabled."));

            // The manager is built once and kept, so a second OnEnterView on the same handler
            // reuses it.
            if (tm == null)
                tm = new TeamsManager(Cntx.ModelSource);

            if (!tm.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.scheduleMeeting))
                throw new Exception(SolTr.Translate("Access to MS Teams Meetings functionality is not enabled."));

            IAlfaControl ctrl = null;
            string statusMsg = "";
            bool isRecurring = false;

            if (Cntx.IsInstanceNew(aView.BaseReference))
            {
                // The default slot is the next full hour. At 14:37 the date plus fifteen hours
                // gives 15:00, and the end is 15:30. During the 23rd hour the sum is 24, which
                // moves the start to midnight of the next day.
                DateTime tmp1 = DateTime.Now;
                aStartDate = tmp1.Date.AddHours(tmp1.TimeOfDay.Hours + 1);
                aEndDate = aStartDate.AddMinutes(30);
                initialStartDate = aStartDate;
                initialEndDate = aEndDate;

                // A new event has no organizer yet, so the organizer field is hidden.
                ctrl = aView.FindControl("edtOrganizer");
                if (ctrl != null)
                    ctrl.Visible = false;

                // The artifact is taken from the activating view only when that view has a
                // non-empty reference; otherwise artifactRef stays empty and GetDetails adds no
                // link.
                if (aView.Activator != null && !AlfaReference.IsNullOrEmpty(aView.Activator.BaseReference))
                {
                    artifactRef = aView.Activator.BaseReference;
                }

                // set default sensitivity
                Cntx.PutValue(aView.BaseReference, "Sensitivity", _sensitivity);
            }
            else
            {
                // The stored dates are read first as a fallback. The event-data values below
                // override them when they parse.
                aStartDate = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");
                aEndDate = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
                artifactRef = Cntx.GetRefValue(aView.BaseReference, "Artifact");

                editEventData = aView.Globals["ms-event-data"];

                statusMsg = (string)ParseEventData("status-msg");
                oldMeetingId = (string)ParseEventData("id");

                // An empty or missing sensitivity in the event data falls back to Normal, so the
                // sensitivity list always has a value to preselect.
                _sensitivity = (string)ParseEventData("sensitivity");
                if (string.IsNullOrEmpty(_sensitivity))
                    _sensitivity = "Normal";

                // Any non-null recurrence entry marks the event as recurring, which later forces
                // read-only mode.
                isRecurring = ParseEventData("recurrence") != null;

                // If the parsed start is null or not a DateTime, the unboxing cast throws. The
                // catch then reloads the stored StartDate, so the view still opens.
                try
                {
                    aStartDate = (DateTime)ParseEventData("start");
                }
                catch (Exception)
                {
                    aStartDate = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");
                }

                try
                {
                    aEndDate = (DateTime)ParseEventData("end");
                }
                catch (Exception)
                {
                    aEndDate = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
                }

                // For a stored all-day event the end is moved back one day, because OnExitView
                // stores all-day ends one day after the chosen end date. For example, an event
                // stored from day D to day D+1 shows D to D. The time defaults fall back to the
                // next-hour slot.
                if (Cntx.GetBoolValue(aView.BaseReference, "IsAllDay"))
                {
                    ctrl = aView.FindControl("chkIsAllDay");
                    if (ctrl != null)
                        ctrl.Data = "True";

                    aEndDate = aEndDate.AddDays(-1);

                    DateTime now = DateTime.Now;
                    initialStartDate = now.Date.AddHours(now.TimeOfDay.Hours + 1);
                    initialEndDate = initialStartDate.AddMinutes(30);
                }
                else
                {
                    initialStartDate = aStartDate;
                    initialEndDate = aEndDate;
                }

                ctrl = aView.FindControl("edtSubject");
                if (ctrl != null)
                    ctrl.Data = ParseEventData("subject") as string;

                ctrl = aView.FindControl("edtOrganizer");
                if (ctrl != null)
                {
                    // The true flag makes the parser return a typed attendee. The field shows the
                    // address and then the name, separated by a space.
                    TeamsMeetingAttendee organizer = ParseEventData("organizer", true) as TeamsMeetingAttendee;
                    if (organizer != null)
                        ctrl.Data = organizer.emailAddress.address + " " + organizer.emailAddress.name;
                }

                ctrl = aView.FindControl("edtDetails");
                if (ctrl != null)
                {
                    // The details are stored on the instance as a text value: its plain datum is
                    // the preview, and its rich-text entry holds the full body under the default
                    // or configured culture. The control shows the preview, or the body when it
                    // can display rich text.
                    int cultureCode = Cntx.ModelSource.MultiCultureManager.DefaultOrConfigCultureCode;
                    string bodyPreview = ParseEventData("bodyPreview") as string;
                    string body = ParseEventData("body") as string;

                    AlfaTextValue meetingDetails = new AlfaTextValue();
                    meetingDetails.Datum = bodyPreview;
                    meetingDetails.PutRichTextTrValue(body, cultureCode, cultureCode);
                    Cntx.ModelSource.PutValue(aView.BaseReference, "MeetingDetails", meetingDetails);

                    ctrl.Data = bodyPreview;
                    if (ctrl.ControlDef.IsRichTextCapable)
                        ((AlfaControl)ctrl).RichTextData = body;
                }

                // Kept for CreateUsersDataSet, which runs at the end of this branch. The
                // assignment has to come first, or the grid would be built empty.
                attendeesOld = ParseEventData("attendees", true) as List<TeamsMeetingAttendee>;

                AlfaReference creatorUserRef = Cntx.GetRefValue(aView.BaseReference, "CreatorUser");
                // The organizer comparison ignores letter case. A missing organizer id, or a
                // current user without Teams info, also makes the view read-only. The null test on
                // teamsInfo comes before the TeamsUserId access, and the || chain stops at the
                // first true test.
                string organizerUserId = Cntx.GetStrValue(aView.BaseReference, "Organizer");

                // Recurring meetings or meetings of another organizer can only be viewed
                if (isRecurring || 
                    string.IsNullOrEmpty(organizerUserId) || 
                    Cntx.ModelSource.User.teamsInfo == null || 
                    organizerUserId.ToLower() != Cntx.ModelSource.User.teamsInfo.TeamsUserId.ToLower())
                {
                    // Disabling every control and hiding the availability button leaves a
                    // view-only editor. The flag set here also governs the later callbacks.
                    bReadOnly = true;
                    aView.EnableAllControls(false);
                    IAlfaControl btnAvailabilityCtrl = aView.FindControl("btnAvailability");
                    if (btnAvailabilityCtrl != null)
                        btnAvailabilityCtrl.Visible = false;
                }

                // The sensitivity is written back only when the event can be edited, so a
                // view-only instance is not changed.
                if (!bReadOnly)
                {
                    // set default sensitivity
                    Cntx.PutValue(aView.BaseReference, "Sensitivity", _sensitivity);
                }

                // The getters are called directly so the date and time controls are filled from
                // the fields just loaded. Date controls that already hold a value keep it, and
                // time controls that hold a value are reformatted to hour and minute.
                IAlfaControl ctrl1 = ((AlfaView)aView).FindControlByName("StartDate");
                if (ctrl1 != null)
                    OnGetStartDate(aView, ctrl1);

                ctrl1 = ((AlfaView)aView).FindControlByName("EndDate");
                if (ctrl1 != null)
                    OnGetEndDate(aView, ctrl1);

                ctrl1 = ((AlfaView)aView).FindControlByName("tpStartTime");
                if (ctrl1 != null)
                    OnGetStartTime(aView, ctrl1);

                ctrl1 = ((AlfaView)aView).FindControlByName("tpEndTime");
                if (ctrl1 != null)
                    OnGetEndTime(aView, ctrl1);

                // Seeds the attendee grid from attendeesOld. A new instance skips this call, and
                // its grid is built later, empty, by the first grid refresh.
                CreateUsersDataSet();
            }

            // New and existing events both start the suggestion search with 100 percent minimum
            // attendance and 10 candidates. OnButtonClick reads these values back and validates
            // them.
            ctrl = aView.FindControl("MinAttendance");
            if (ctrl != null)
                ctrl.Data = "100";

            ctrl = aView.FindControl("MaxCandidates");
            if (ctrl != null)
                ctrl.Data = "10";

            // The status message parsed from the event data is shown here. A new event has none,
            // so the text is empty.
            IAlfaControl staticTextCtrl = aView.FindControl("StaticText_BasicPage");
            if (staticTextCtrl != null)
            {
                staticTextCtrl.Data = statusMsg;
                staticTextCtrl.Caption = "";
            }

            // Clears any failure flag left by an earlier OnExitView on this handler, so the next
            // value change is handled normally.
            bOnExitFailed = false;
        }
        catch (Exception exc)
        {
            // The error is recorded on the view and then rethrown, so the caller also sees that
            // opening failed.
            aView.ErrorState.Set(exc);
            throw;
        }
    }

    /// <summary>
    /// Supplies the attendee grid and sets its buttons. Both add buttons start hidden and are shown
    /// only when the event is editable, the external-user button stays hidden when no external
    /// person source exists, and in read-only mode the remove and add buttons are hidden. A pending
    /// duplicate warning is thrown after the data set is assigned and caught below, so it reaches
    /// the caption bar while the grid still shows its rows.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetSqlUsersDataSet(AlfaPresentationDataSet anObject)
    {
        try
        {
            // FindRecursive locates a button by name, also within nested buttons. A button that is
            // not found is simply left alone by the checks below.
            QuanoLix.AlfaButton loadUserBtn = anObject.Buttons.FindRecursive(b => { return (b.Name == "AddUsers"); });
            QuanoLix.AlfaButton loadExternalUserBtn = anObject.Buttons.FindRecursive(b => { return (b.Name == "AddExternalUser"); });


            if (loadUserBtn != null)
                loadUserBtn.Visible = false;

            if (loadExternalUserBtn != null)
                loadExternalUserBtn.Visible = false;

            if (!bReadOnly)
            {
                anObject.EnableButton("RemoveUsers", true);

                if (loadUserBtn != null)
                {
                    loadUserBtn.Visible = true;
                    anObject.EnableButton("AddUsers", true);
                }

                if (loadExternalUserBtn != null)
                {
                    loadExternalUserBtn.Visible = true;
                    if (!CommonUtil.PersonExternalSourceExists(Cntx))
                    {
                        loadExternalUserBtn.Visible = false;
                        anObject.EnableButton("AddExternalUser", false);
                    }
                }
            }
            else
            {
                QuanoLix.AlfaButton buttonRemove = anObject.Buttons.FindRecursive(b => { return (b.Name == "RemoveUsers"); });
                if (buttonRemove != null)
                    buttonRemove.Visible = false;

                QuanoLix.AlfaButton buttonAdd = anObject.Buttons.FindRecursive(b => { return (b.Name == "Add"); });
                if (buttonAdd != null)
                    buttonAdd.Visible = false;
            }

            // Builds the grid for a new instance, where OnEnterView did not. attendeesOld is null
            // in that case, so the grid starts with no rows.
            if (dsUsersDataSet == null)
                CreateUsersDataSet();

            anObject.DataSet = dsUsersDataSet;

            if (!string.IsNullOrEmpty(lastDsAttendeesWarningMessage))
            {
                AlfaSolutionException warningException = new AlfaSolutionException(lastDsAttendeesWarningMessage);
                // The message is cleared before the throw, so each warning is shown on one refresh
                // only.
                lastDsAttendeesWarningMessage = "";
                throw warningException;
            }
        }
        catch (Exception exp)
        {
            anObject.CaptionBarException = exp;
        }
    }

    /// <summary>
    /// Create Users DataSet
    /// </summary>
    private void CreateUsersDataSet()
    {
        // Builds the grid only on the first call. Later calls return without touching the existing
        // rows.
        if (dsUsersDataSet == null)
        {
            AlfaClass personClass = Cntx.ModelSource.FindClassByName("Person");
            dsUsersDataSet = new AlfaDataSet();
            // Three string columns are created. The headers are then defined in a different order
            // (Type, then the e-mail caption for TeamsUserId, then Name), which sets the displayed
            // order.
            dsUsersDataSet.AddColumn("Type", AlfaValueType.String, true);
            dsUsersDataSet.AddColumn("Name", AlfaValueType.String, true);
            dsUsersDataSet.AddColumn("TeamsUserId", AlfaValueType.String, true);

            dsUsersDataSet.Info = new();
            dsUsersDataSet.Info.CreateColInfo(SolTr.Translate("Type"), dsUsersDataSet.GetColIndex("Type"));
            // The TeamsUserId column is captioned with the Person class's EMail caption. Rows
            // loaded from event data put the attendee's e-mail address in this column.
            dsUsersDataSet.Info.CreateColInfo(Tr.TranslateMM(personClass.GetPropertyCaption("EMail", true)), dsUsersDataSet.GetColIndex("TeamsUserId"));
            dsUsersDataSet.Info.CreateColInfo(Tr.TranslateMM(personClass.GetPropertyCaption("Name", true)), dsUsersDataSet.GetColIndex("Name"));

            // Choice list for each Type cell. Each AlfaStrValue pairs the raw keyword with its
            // display text, and later code compares the raw keyword.
            AlfaDataSet typeListDs = new AlfaDataSet();
            typeListDs.AddColumn("Name", AlfaValueType.String, true);

            typeListDs.AddEmptyRow();
            typeListDs.PutValue(typeListDs.Count - 1, "Name", new AlfaStrValue("required", SolTr.Translate("required")));

            typeListDs.AddEmptyRow();
            typeListDs.PutValue(typeListDs.Count - 1, "Name", new AlfaStrValue("optional", SolTr.Translate("optional")));


            int colIndexType = dsUsersDataSet.GetColIndex("Type");

            // Each existing attendee gets a temporary Person instance. Its reference keys the grid
            // row, userAttendance and userValues alike, so edits and removals find all three
            // through the row reference.
            if (attendeesOld != null && attendeesOld.Count > 0)
            {
                for (int i = 0; i < attendeesOld.Count; i++)
                {
                    dsUsersDataSet.AddEmptyRow();
                    AlfaReference refNew = Cntx.CreateTmpInstance("Person").Reference;
                    dsUsersDataSet[dsUsersDataSet.Count - 1].Reference = refNew;

                    dsUsersDataSet.PutValue(dsUsersDataSet.Count - 1, "TeamsUserId", attendeesOld[i].emailAddress.address);
                    dsUsersDataSet.PutValue(dsUsersDataSet.Count - 1, "Name", attendeesOld[i].emailAddress.name);
                    AlfaDataSetCellInfo cellInfo = dsUsersDataSet.CreateCellInfo(dsUsersDataSet.Count - 1, colIndexType, typeListDs);
                    // Marks the cell so that changing its value submits the data set.
                    cellInfo.ValueChangeBehaviour = ValueChangeAction.SubmitDataSet;


                    // The type is lowercased to match the keywords in the choice list and the
                    // comparisons in OnButtonClick and OnExitView. For example, 'Required' becomes
                    // 'required'.
                    string usrType = attendeesOld[i].type.ToLower();
                    dsUsersDataSet[dsUsersDataSet.Count - 1].Values[colIndexType].Set(new AlfaStrValue(usrType, SolTr.Translate(usrType)));

                    userAttendance.Add(refNew, usrType);
                    userValues[refNew] = new KeyValuePair<string, string>(attendeesOld[i].emailAddress.address, attendeesOld[i].emailAddress.name);

                    // Recording the address in allAttendeeEmails as well lets HandleAddUser refuse
                    // to add an existing attendee a second time.
                    AddAttendeeToList(attendeesOld[i].emailAddress.address);

                    // In read-only mode the type cell is locked, and SaveCell ignores locked
                    // cells.
                    if (bReadOnly)
                        cellInfo.ReadOnly = true;

                }
            }
        }
    }

    /// <summary>
    /// Builds the four sensitivity choices when the list is missing or empty, and selects
    /// _sensitivity, which OnEnterView has set by then. OnExitView reads the selected raw keyword
    /// back. A failure goes to the view's error state and is not rethrown.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetSensitivity(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            if (dsSensitivity == null || dsSensitivity.Count == 0)
            {
                dsSensitivity = new AlfaDataSet("Name");
                dsSensitivity.AddEmptyRow();

                AlfaValue val = new AlfaStrValue("Normal", SolTr.Translate("Normal"));
                dsSensitivity.PutValue(dsSensitivity.Count - 1, "Name", val);

                dsSensitivity.AddEmptyRow();
                val = new AlfaStrValue("Personal", SolTr.Translate("Personal"));
                dsSensitivity.PutValue(dsSensitivity.Count - 1, "Name", val);

                dsSensitivity.AddEmptyRow();
                val = new AlfaStrValue("Private", SolTr.Translate("Private"));
                dsSensitivity.PutValue(dsSensitivity.Count - 1, "Name", val);

                dsSensitivity.AddEmptyRow();
                val = new AlfaStrValue("Confidential", SolTr.Translate("Confidential"));
                dsSensitivity.PutValue(dsSensitivity.Count - 1, "Name", val);

                dsSensitivity.Select(_sensitivity, true);
            }
            aCtrl.DataSet = dsSensitivity;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }

    /// <summary>
    /// Refreshes the suggestion grid. If the all-day checkbox changed since the last refresh, the
    /// old suggestions are cleared. Otherwise each row is made selectable and enabled only for
    /// timed events. The current state is then stored for the next comparison. Before any search,
    /// dsMeetingTimes is null and the grid gets no data.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetSqlAvailabilityDataSet(AlfaPresentationDataSet anObject)
    {
        try
        {
            anObject.DataSet = dsMeetingTimes;
            bool isAllDay = IsAllDay(anObject.View);
            if (dsMeetingTimes != null)
            {
                if (isAllDay != lastIsAllDayValue)
                    dsMeetingTimes.Clear();
                else
                {
                    for (int i = 0; i < dsMeetingTimes.Count; i++)
                    {
                        dsMeetingTimes[i].IsSelectable = !isAllDay;
                        dsMeetingTimes[i].IsEnabled = !isAllDay;
                    }
                }                          
            }
            lastIsAllDayValue = isAllDay;
        }
        catch (Exception e)
        {
            anObject.CaptionBarException = e;
        }
    }

    /// <summary>
    /// AddUserToDataSet
    /// </summary>
    /// <param name="aUser"></param>
    /// <param name="val"></param>
    public void AddUserToDataSet(AlfaUser aUser, string val)
    {
        // Appends a row for a platform user, keyed by the user's own reference instead of a
        // temporary instance, so it matches the userAttendance and userValues entries made by
        // HandleAddUser. The Teams user id is preferred, with the e-mail address as the fallback,
        // the same choice HandleAddUser makes for the attendee id.
        dsUsersDataSet.AddEmptyRow();
        dsUsersDataSet[dsUsersDataSet.Count - 1].Reference = aUser.Reference;
        dsUsersDataSet.PutValue(dsUsersDataSet.Count - 1, "Type", new AlfaStrValue(val, SolTr.Translate(val)));
        dsUsersDataSet.PutValue(dsUsersDataSet.Count - 1, "Name", aUser.PersonFullName);
        if (!string.IsNullOrEmpty(aUser.teamsInfo.TeamsUserId))
            dsUsersDataSet.PutValue(dsUsersDataSet.Count - 1, "TeamsUserId", aUser.teamsInfo.TeamsUserId);
        else
            dsUsersDataSet.PutValue(dsUsersDataSet.Count - 1, "TeamsUserId", aUser.EMail);

        // Same two-entry choice list as in CreateUsersDataSet, built again for each added row.
        AlfaDataSet typeListDs = new AlfaDataSet();
        typeListDs.AddColumn("Name", AlfaValueType.String, true);

        typeListDs.AddEmptyRow();
        typeListDs.PutValue(typeListDs.Count - 1, "Name", new AlfaStrValue("required", SolTr.Translate("required")));

        typeListDs.AddEmptyRow();
        typeListDs.PutValue(typeListDs.Count - 1, "Name", new AlfaStrValue("optional", SolTr.Translate("optional")));

        int colIndexType = dsUsersDataSet.GetColIndex("Type");

        AlfaDataSetCellInfo cellInfo = dsUsersDataSet.CreateCellInfo(dsUsersDataSet.Count - 1, colIndexType, typeListDs);
        cellInfo.ValueChangeBehaviour = ValueChangeAction.SubmitDataSet;

        string newValue = "";

        // The Type cell is first set from the value passed in and then overwritten from
        // userAttendance when the reference is there. HandleAddUser adds that entry before calling
        // this method, so both values are the same on that path.
        if (userAttendance.TryGetValue(aUser.Reference, out newValue))
            dsUsersDataSet[dsUsersDataSet.Count - 1].Values[colIndexType].Set(new AlfaStrValue(newValue, SolTr.Translate(newValue)));

        if (bReadOnly)
            cellInfo.ReadOnly = true;
    }

    /// <summary>
    /// Adds one chosen user or, when the button allows multi-select, every reference in the
    /// selected block. Each goes through HandleAddUser, so duplicates are skipped one by one and
    /// only a warning is left for the next grid refresh.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnAddInstance")]
    public void OnAddUser(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
        try
        {
            if (!anInfo.Button.MultiSelect)
                HandleAddUser(anInfo.Reference);
            else
            {
                for (int i = 0; i < anInfo.RefBlock.Count; i++)
                    HandleAddUser(anInfo.RefBlock[i]);
            }
        }
        catch (Exception ex)
        {
            anObject.ErrorState.Set(ex);
        }
    }

    private void HandleAddUser(AlfaReference aUserRef)
    {
        // The attendee id is the Teams user id, or the e-mail address when that is empty. A user
        // with neither is skipped without a warning. The id is refused when it is already in
        // allAttendeeEmails in any letter case, or when the user's reference is already in
        // userAttendance. In that case only the warning is set. Otherwise the user is registered
        // as required in all three structures before the row is appended.
        AlfaUser user = Cntx.ModelSource.UserManager.ReadUser(aUserRef);
        string attendeeId = user.teamsInfo.TeamsUserId;
        if (string.IsNullOrEmpty(attendeeId))
            attendeeId = user.EMail;

        if (!string.IsNullOrEmpty(attendeeId))
        {
            if (!IsAttendeeInList(attendeeId) && !userAttendance.ContainsKey(aUserRef))
            {
                string usrType = "required";
                userAttendance.Add(aUserRef, usrType);
                userValues[aUserRef] = new KeyValuePair<string, string>(attendeeId, user.PersonFullName);
                AddAttendeeToList(attendeeId);

                AddUserToDataSet(user, usrType);
            }
            else
                lastDsAttendeesWarningMessage = SolTr.Translate("Records with duplicating email have been removed.");
            
        }
    }

    /// <summary>
    /// Get Dates From Controls
    /// </summary>
    /// <param name="aView"></param>
    /// <returns></returns>
    /// <exception cref="AlfaSolutionException"></exception>
    private Tuple<DateTime, DateTime> GetDatesFromControls(AlfaView aView)
    {
        // Builds start and end from the date and time controls. A timed event takes both ends from
        // the start date plus the two times. An all-day event takes the two date controls and
        // ignores the times. Missing or unparsable input throws an AlfaSolutionException carrying
        // a message for the user.
        DateTime aStartDate = new();
        DateTime aEndDate = new();

        string startDtStr = "";
        string endDtStr = "";
        // A value of -1 marks a time that has not been read. A parse failure leaves it at -1,
        // which the range checks turn into an error.
        int startTimeHH = -1;
        int startTimeMM = -1;
        int endTimeHH = -1;
        int endTimeMM = -1;

        IAlfaControl ctrl = aView.FindControlByName("StartDate");
        if (ctrl != null)
            startDtStr = ctrl.Data;
        if (string.IsNullOrEmpty(startDtStr))
            throw new AlfaSolutionException(SolTr.Translate("Start Date not defined."));

        bool isAllDay = IsAllDay(aView);
        if (!isAllDay)
        {
            ctrl = aView.FindControlByName("tpStartTime");
            if (ctrl != null && !string.IsNullOrEmpty(ctrl.Data))
            {
                try  
                {
                    // Only the hour and minute of the parsed value are used. A parse error is
                    // logged at debug level and left to the range check below.
                    DateTime tempDate = AlfaDateTimeValue.Parse(ctrl.Data);
                    startTimeHH = tempDate.Hour;
                    startTimeMM = tempDate.Minute;
                }
                catch (Exception exc) 
                {
                    LogHelper.WriteDebug(LogSubjects.Application, exc.Message, exc);
                }
            }
            if (startTimeHH < 0 || startTimeMM < 0)
                throw new AlfaSolutionException(SolTr.Translate("Start Time not valid."));

            ctrl = aView.FindControlByName("tpEndTime");
            if (ctrl != null && !string.IsNullOrEmpty(ctrl.Data))
            {
                try
                {
                    DateTime tempDate = AlfaDateTimeValue.Parse(ctrl.Data);
                    endTimeHH = tempDate.Hour;
                    endTimeMM = tempDate.Minute;
                }
                catch (Exception exc) 
                {
                    LogHelper.WriteDebug(LogSubjects.Application, exc.Message, exc);
                }
                if (endTimeHH < 0 || endTimeMM < 0)
                    throw new AlfaSolutionException(SolTr.Translate("End Time not valid."));
            }
        }
        else
        {
            // In all-day mode the end date control is required, and the times are not read.
            ctrl = aView.FindControlByName("EndDate");
            if (ctrl != null)
                endDtStr = ctrl.Data;
            if (string.IsNullOrEmpty(endDtStr))
                throw new AlfaSolutionException(SolTr.Translate("End Date not defined."));
        }

        aStartDate = AlfaDateTimeValue.Parse(startDtStr);

        if (!isAllDay)
        {
            // Both ends of a timed event are offsets from the same start date, so a timed meeting
            // cannot cross midnight. For example, day D with 09:30 and 10:15 gives D 09:30 to D
            // 10:15, while 10:15 to 09:30 fails the strict check below. An all-day range may start
            // and end on the same day.
            DateTime dtTmp = aStartDate;
            aStartDate = aStartDate.AddHours(startTimeHH);
            aStartDate = aStartDate.AddMinutes(startTimeMM);
            aEndDate = dtTmp.AddHours(endTimeHH);
            aEndDate = aEndDate.AddMinutes(endTimeMM);
        }
        else
            aEndDate = AlfaDateTimeValue.Parse(endDtStr);

        if (!isAllDay && aStartDate >= aEndDate)
            throw new AlfaSolutionException(SolTr.Translate("Invalid date time slot selected for the meeting: Please review the Start Time and End Time."));

        if (isAllDay && aStartDate > aEndDate)
            throw new AlfaSolutionException(SolTr.Translate("Invalid date time slot selected for the meeting: Please review the Start Date and End Date."));

        return new Tuple<DateTime, DateTime>(aStartDate, aEndDate);
    }

    /// <summary>
    /// Get body
    /// </summary>
    /// <param name="aView"></param>
    /// <param name="bConvertDetailsToHTML"></param>
    /// <returns></returns>
    private string GetDetails(IAlfaView aView, out bool bConvertDetailsToHTML)
    {
        // Returns the meeting body from the details control and sets the out flag. The flag is
        // false when the control holds rich-text data and true for plain text or when there is no
        // control, in which case the body is empty. OnExitView forwards the flag to the calendar
        // call.
        bConvertDetailsToHTML = true;

        string details = "";
        string detailsPreview = "";
        IAlfaControl ctrl = aView.FindControl("edtDetails");
        if (ctrl != null)
        {
            if (((AlfaControl)ctrl).UseRichTextData)
            {
                details = ((AlfaControl)ctrl).RichTextData;
                detailsPreview = ctrl.Data;

                bConvertDetailsToHTML = false;
            }
            else
            {
                details = ctrl.Data;
                detailsPreview = details;
            }
        }

        bool bIncludeExternalLink = false;
        IAlfaControl ctrl1 = aView.FindControl("chkAddExternalLink");
        // The checkbox text is lowercased before TryParse. A value that does not parse leaves the
        // flag false.
        if (ctrl1 != null)
            bool.TryParse(ctrl1.Data.ToLower(), out bIncludeExternalLink);

        // The link sentence is added only when the checkbox is on and the meeting has an artifact.
        // Its caption uses the artifact's reference image when that is non-empty, and otherwise
        // the URL itself.
        if (bIncludeExternalLink && !AlfaReference.IsNullOrEmpty(artifactRef))
        {
            string artifactNamePreview = "";
            // The URL is the external access page with a query naming the artifact reference and
            // an anonymous user type.
            string externalLinkUrl1 = Cntx.ModelSource.GetWebServerExternalAccessPage() + "?AccessType=ExternalAccess&" + "Object=" + artifactRef + "&UserType=Anonymous";

            AlfaCore.AlfaRefImage artifactRefImage = Cntx.ModelSource.GetRefImage(artifactRef);
            if (artifactRefImage != null && !string.IsNullOrEmpty(artifactRefImage.Image))
                artifactNamePreview = artifactRefImage.Image;
            else
                artifactNamePreview = externalLinkUrl1;

            // A rich-text control receives an HTML anchor wrapped in a div. A plain control
            // receives a caption-colon-URL sentence. The preview always uses the plain form, since
            // the preview is plain text.
            string externalLinkSentence;
            if (ctrl != null && ctrl.ControlDef.IsRichTextCapable)
                externalLinkSentence = $"<div><a href=\"{externalLinkUrl1}\" target=\"_blank\">" + string.Format(SolTr.Translate("Link to Briritor object '{0}'"), artifactNamePreview) + "</a></div>";
            else
                externalLinkSentence = string.Format(SolTr.Translate("Link to Briritor object '{0}'"), artifactNamePreview) + ": " + externalLinkUrl1;
            string externalLinkSentencePreview = string.Format(SolTr.Translate("Link to Briritor object '{0}'"), artifactNamePreview) + ": " + externalLinkUrl1;

            // A new event simply appends the link. For an existing event the body is searched for
            // the underscore separator line: when found, the link is placed before it, and
            // otherwise it is appended. The preview is handled the same way further below.
            if (Cntx.IsInstanceNew(aView.BaseReference))
            {
                details += externalLinkSentence;
                detailsPreview += externalLinkSentencePreview;
            }
            else
            {
                int positionMarker = details.IndexOf("____________________________________________");
                if (positionMarker > -1)
                {
                    if (ctrl != null && ctrl.ControlDef.IsRichTextCapable)
                    {
                        // In rich text the insert point is moved to just after the first closing
                        // tag before the separator: the first '</' is found, then the next '>'
                        // after it. For example, with '<p>Hi</p><hr>' followed by the separator,
                        // the link goes after '</p>'. With no closing tag before the separator,
                        // the link goes at the very start.
                        string partialDetails = details.Substring(0, positionMarker);
                        int positionPreStartTag = partialDetails.IndexOf("</");
                        if (positionPreStartTag > -1)
                        {
                            positionPreStartTag = partialDetails.IndexOf(">", positionPreStartTag);
                            details = details.Substring(0, positionPreStartTag + 1) + externalLinkSentence + details.Substring(positionPreStartTag + 1);
                        }
                        else
                        {
                            details = externalLinkSentence + details;
                        }
                    }
                    else
                    {
                        details = details.Substring(0, positionMarker) + externalLinkSentence + details.Substring(positionMarker);
                    }
                }
                else
                {
                    details += externalLinkSentence;
                }

                positionMarker = detailsPreview.IndexOf("____________________________________________");
                if (positionMarker > -1)
                {
                    detailsPreview = detailsPreview.Substring(0, positionMarker) + externalLinkSentencePreview + detailsPreview.Substring(positionMarker);
                }
                else
                {
                    detailsPreview += externalLinkSentencePreview;
                }
            }

            // Stores the preview and, for rich-text controls, the full body as MeetingDetails,
            // replacing the value OnEnterView stored. When no link is added, this block is skipped
            // and the instance value is left as it was.
            AlfaTextValue alfaDetails = new AlfaTextValue();
            alfaDetails.Datum = detailsPreview;
            if (ctrl != null && ctrl.ControlDef.IsRichTextCapable)
                alfaDetails.PutRichTextTrValue(details, Cntx.ModelSource.MultiCultureManager.DefaultOrConfigCultureCode, Cntx.ModelSource.MultiCultureManager.DefaultOrConfigCultureCode);
            Cntx.ModelSource.PutValue(aView.BaseReference, "MeetingDetails", alfaDetails);
        }

        return details;
    }


    /// <summary>
    /// Runs the meeting-time search. It reads calendar type, the organizer-optional flag, minimum
    /// attendance and candidate count, validates them, gets the range from GetDatesFromControls,
    /// splits attendees into required and optional dictionaries and passes everything to the
    /// TeamsManager. The suggestions become a new availability table in local time. Any exception
    /// clears dsMeetingTimes and is shown in the view's error state without being rethrown.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnButtonClick")]
    public void OnButtonClick(AlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            string calendarType = "work";
            int minAttendance = 100;
            int maxCandidates = 10;
            bool isOrganizerOptional = false;

            // aCtrl is reused for each control lookup, so the clicked control passed in is not
            // read.
            aCtrl = aView.FindControl("ActivityDomain");
            if (aCtrl != null)
                calendarType = aCtrl.DataSet.GetSelectedValue(0);

            aCtrl = aView.FindControl("IsOrganizerOptional");
            if (aCtrl != null)
                bool.TryParse(aCtrl.Data, out isOrganizerOptional);

            aCtrl = aView.FindControl("MinAttendance");
            // int.TryParse writes 0 on failure, so a non-numeric minimum attendance becomes 0,
            // which is inside the accepted range of 0 to 100.
            if (aCtrl != null)
                int.TryParse(aCtrl.Data, out minAttendance);

            if (calendarType != "work" && calendarType != "personal" && calendarType != "unrestricted")
                throw new AlfaSolutionException(SolTr.Translate("Calendar Type not valid."));
            if (minAttendance < 0 || minAttendance > 100)
                throw new AlfaSolutionException(SolTr.Translate("Min. Attendance value not valid."));

            // Without the control the count stays 10. A non-numeric, zero or negative value
            // becomes -1 and is passed on unchanged.
            aCtrl = aView.FindControl("MaxCandidates");
            if (aCtrl != null)
            {
                if (!int.TryParse(aCtrl.Data, out maxCandidates) || maxCandidates < 1)
                    maxCandidates = -1;
            }

            Tuple<DateTime, DateTime> dates = GetDatesFromControls(aView);
            DateTime aStartDate = dates.Item1;
            DateTime aEndDate = dates.Item2;

            Dictionary<string, string> attendeesReq = new Dictionary<string, string>();
            Dictionary<string, string> attendeesOpt = new Dictionary<string, string>();

            // Only references in userAttendance whose grid row still exists are sent. The Type
            // cell's raw value decides the group and defaults to 'required' when the cell is
            // undefined. Any other type, compared without case, leaves the attendee out. Addresses
            // are lowercased as dictionary keys.
            foreach (KeyValuePair<AlfaReference, string> pair in userAttendance)
            {
                List<AlfaDataSetRow> rows = dsUsersDataSet.FindRowsByReference(pair.Key);
                if (rows.Count == 0)
                    continue;

                AlfaDataSetRow row = rows[0];

                string usrType = "required";
                AlfaCore.AlfaValue val = row.Values[dsUsersDataSet.GetColIndex("Type")];
                if (val != null && val.Defined())
                    usrType = (string)val.Datum;

                if (userValues[pair.Key] != null && userValues[pair.Key] is KeyValuePair<string, string>)
                {
                    KeyValuePair<string, string> keyValPair = (KeyValuePair<string, string>)userValues[pair.Key];
                    if (usrType.ToLower() == "optional")
                        attendeesOpt.Add(keyValPair.Key.ToLower(), keyValPair.Value);
                    else if (usrType.ToLower() == "required")
                        attendeesReq.Add(keyValPair.Key.ToLower(), keyValPair.Value);
                }
            }

            // The validated range is stored in the fields before the all-day adjustment below, so
            // the date getters see the range as entered.
            this.aStartDate = aStartDate;
            this.aEndDate = aEndDate;

            // For an all-day search the end is moved one day later so the range covers the whole
            // last day. For example, D to D becomes D at midnight to D+1 at midnight.
            if (IsAllDay(aView))
                aEndDate = aEndDate.AddDays(1);

            IAlfaControl staticTextCtrl = null;
            TeamsMeetingSuggestions suggestions = tm.FindMeetingTimes(aStartDate, aEndDate, attendeesReq, attendeesOpt, minAttendance, calendarType, isOrganizerOptional, maxCandidates);
            // When the result carries an empty-suggestions reason, it is shown in the message
            // control. Otherwise the message is cleared. In all-day mode a note is then appended,
            // after a line break if text is already there.
            if (suggestions != null && !string.IsNullOrEmpty(suggestions.emptySuggestionsReason))
            {
                staticTextCtrl = aView.FindControl("StaticTextMessage");
                if (staticTextCtrl != null)
                {
                    staticTextCtrl.Data = string.Format(SolTr.Translate("The 'FindMeetingTimes' endpoint did not return meeting slots: '{0}'."), suggestions.emptySuggestionsReason);
                    staticTextCtrl.Visible = true;
                }
            }
            else
            {
                staticTextCtrl = aView.FindControl("StaticTextMessage");
                if (staticTextCtrl != null)
                    staticTextCtrl.Data = "";
            }


            if (IsAllDay(aView) && staticTextCtrl != null)
            {
                if (!string.IsNullOrEmpty(staticTextCtrl.Data))
                    staticTextCtrl.Data += "\r\n";

                staticTextCtrl.Data += SolTr.Translate("The 'FindMeetingTimes' endpoint does not return suggestions for 'All Day' calendar events. The default 30 min. slot is used.");
                staticTextCtrl.Visible = true;
            }

            aCtrl = aView.FindControl("dsAvailability");
            if (aCtrl != null)
            {
                // The table keeps display strings and typed DateTime columns side by side.
                // OnExitView reads StartDateTime and EndDateTime from the selected row, while
                // Start and End are only for display.
                AlfaDataSet availabilityTimes = new AlfaDataSet();
                availabilityTimes.AddColumn("Start", AlfaValueType.String, true);
                availabilityTimes.AddColumn("End", AlfaValueType.String, true);
                availabilityTimes.AddColumn("StartDateTime", AlfaValueType.DateTime, true);
                availabilityTimes.AddColumn("EndDateTime", AlfaValueType.DateTime, true);
                availabilityTimes.AddColumn("Reason", AlfaValueType.String, true);
                availabilityTimes.AddColumn("Confidence", AlfaValueType.String, true);
                availabilityTimes.AddColumn("NotAvailable", AlfaValueType.Text, true);

                availabilityTimes.Info = new();
                availabilityTimes.Info.CreateColInfo(SolTr.Translate("% Attendance"), availabilityTimes.GetColIndex("Confidence"));
                availabilityTimes.Info.CreateColInfo(SolTr.Translate("Start"), availabilityTimes.GetColIndex("Start"));
                availabilityTimes.Info.CreateColInfo(SolTr.Translate("End"), availabilityTimes.GetColIndex("End"));
                availabilityTimes.Info.CreateColInfo(SolTr.Translate("Reason"), availabilityTimes.GetColIndex("Reason"));
                availabilityTimes.Info.CreateColInfo(SolTr.Translate("Not Available"), availabilityTimes.GetColIndex("NotAvailable"));
                if (suggestions != null)
                {
                    for (int i = 0; i < suggestions.MeetingTimeSuggestions.Count; i++)
                    {
                        availabilityTimes.AddEmptyRow();

                        DateTime dtStart = new DateTime();
                        // Each slot edge is parsed with DateTime.TryParse, which yields
                        // DateTime.MinValue on failure. It is then converted from the slot's own
                        // time zone to local time.
                        DateTime.TryParse(suggestions.MeetingTimeSuggestions[i].meetingTimeSlot.start.dateTime, out dtStart);
                        string timeZone = suggestions.MeetingTimeSuggestions[i].meetingTimeSlot.start.timeZone;
                        dtStart = TeamsManager.ConvertToLocal(dtStart, timeZone);

                        DateTime dtEnd = new DateTime();
                        DateTime.TryParse(suggestions.MeetingTimeSuggestions[i].meetingTimeSlot.end.dateTime, out dtEnd);
                        timeZone = suggestions.MeetingTimeSuggestions[i].meetingTimeSlot.end.timeZone;
                        dtEnd = TeamsManager.ConvertToLocal(dtEnd, timeZone);

                        availabilityTimes.PutValue(availabilityTimes.Count - 1, "StartDateTime", dtStart);
                        // The display text is the short date and short time patterns of the
                        // current culture, joined by a space.
                        availabilityTimes.PutValue(availabilityTimes.Count - 1, "Start", dtStart.ToString(Cntx.ModelSource.CurrentCulture.DateTimeFormat.ShortDatePattern) + " " + dtStart.ToString(Cntx.ModelSource.CurrentCulture.DateTimeFormat.ShortTimePattern));
                        availabilityTimes.PutValue(availabilityTimes.Count - 1, "EndDateTime", dtEnd);
                        availabilityTimes.PutValue(availabilityTimes.Count - 1, "End", dtEnd.ToString(Cntx.ModelSource.CurrentCulture.DateTimeFormat.ShortDatePattern) + " " + dtEnd.ToString(Cntx.ModelSource.CurrentCulture.DateTimeFormat.ShortTimePattern));
                        availabilityTimes.PutValue(availabilityTimes.Count - 1, "Reason", suggestions.MeetingTimeSuggestions[i].suggestionReason);
                        availabilityTimes.PutValue(availabilityTimes.Count - 1, "Confidence", suggestions.MeetingTimeSuggestions[i].GetConfidence());

                        // The NotAvailable cell starts with an organizer note when the organizer
                        // is not 'free'. It then gets one line per attendee whose availability is
                        // not 'free': the address, then ' - name' and ' (type) ' when present. For
                        // example, two busy attendees give two lines. When everyone is free, the
                        // cell stays undefined.
                        string notAvailableReason = "";
                        if (suggestions.MeetingTimeSuggestions[i].organizerAvailability != "free")
                            notAvailableReason = SolTr.Translate("organizer not available");
                        for (int j = 0; j < suggestions.MeetingTimeSuggestions[i].attendeeAvailability.Count; j++)
                        {
                            if (suggestions.MeetingTimeSuggestions[i].attendeeAvailability[j].availability == "free")
                                continue;

                            if (!string.IsNullOrEmpty(notAvailableReason))
                                notAvailableReason += "\r\n";

                            notAvailableReason += suggestions.MeetingTimeSuggestions[i].attendeeAvailability[j].attendee.emailAddress.address;

                            if (!string.IsNullOrEmpty(suggestions.MeetingTimeSuggestions[i].attendeeAvailability[j].attendee.emailAddress.name))
                                notAvailableReason += " - " + suggestions.MeetingTimeSuggestions[i].attendeeAvailability[j].attendee.emailAddress.name;

                            if (!string.IsNullOrEmpty(suggestions.MeetingTimeSuggestions[i].attendeeAvailability[j].attendee.type))
                                notAvailableReason += " (" + suggestions.MeetingTimeSuggestions[i].attendeeAvailability[j].attendee.type + ") ";


                        }
                        if (!string.IsNullOrEmpty(notAvailableReason))
                            availabilityTimes.PutValue(availabilityTimes.Count - 1, "NotAvailable", notAvailableReason);
                    }
                }

                // The same table goes to the control and to dsMeetingTimes, so the availability
                // refresh toggles the rows the user sees.
                aCtrl.DataSet = availabilityTimes;
                dsMeetingTimes = availabilityTimes;
            }
        }
        catch (Exception exc)
        {
            // Clearing the field leaves the availability grid empty until the next successful
            // search.
            dsMeetingTimes = null;
            aView.ErrorState.Set(exc);
        }
    }

    /// <summary>
    /// After a failed save, the next value-change event is consumed: the flag is reset and a rescan
    /// is requested instead of applying the edit. Otherwise the edit goes through HandleFieldEdit.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnMasterPropertyValueChanged")]
    public void OnMasterPropertyValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
        if (bOnExitFailed)
        {
            bOnExitFailed = false;
            anInfo.RescanAfterExecution = true;
            return;
        }

        HandleFieldEdit(anObject, anInfo);
    }

    /// <summary>
    /// Handle Field Edit
    /// </summary>
    /// <param name="anObject"></param>
    /// <param name="anInfo"></param>
    private void HandleFieldEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
        // For each updated cell that has a choice range, the selection is rebuilt from the new
        // value: everything is deselected, then each line of the value is selected. String arrays
        // are first joined with CRLF so they split back into their elements. An empty or undefined
        // value selects the empty entry. Every update, with or without a range, is then passed to
        // SaveCell.
        ICollection<CellUpdateInfo> infos = anObject.LatestUpdateInfo;
        if (infos == null || !infos.Any())
            return;

        for (int i = 0; i < infos.Count; i++)
        {
            CellUpdateInfo update = infos.ElementAt(i);

            if (update.CellInfo.Range != null)
            {
                update.CellInfo.Range.SelectAll(false);

                List<string> newValueList = new List<string>();

                AlfaValue val = update.NewValue;
                if (val != null && val.Defined())
                {
                    string[] seps = ["\r\n"];
                    string valueString = "";
                    if (val != null && val.Defined())
                    {
                        if (val.Type == AlfaValueType.StringArray)
                            valueString = ((AlfaStrArray)val.Datum).ToDelimeterString("\r\n");
                        else
                            valueString = (string)val.Datum;
                    }

                    string[] elements = valueString.Split(seps, StringSplitOptions.None);
                    newValueList.AddRange(elements);
                }

                for (int j = 0; j < newValueList.Count; j++)
                    update.CellInfo.Range.Select(newValueList[j], true);

                if (newValueList.Count == 0)
                    update.CellInfo.Range.Select("", true);
            }

            SaveCell(anObject.DataSet, update);
        }
    }

    /// <summary>
    /// Saves the values in the row selected for editing in detail view,
    /// </summary>
    /// <param name="Ds"></param>
    /// <param name="cellUpdateInfo"></param>
    /// <returns></returns>
    private bool SaveCell(AlfaDataSet Ds, CellUpdateInfo cellUpdateInfo)
    {
        // Returns false for a missing data set or an unchanged cell, and true otherwise, even when
        // nothing was stored. Only Type edits on cells that are not read-only take effect: the
        // first selected entry of the cell's choice list is read and, when it has a value,
        // replaces the row reference's entry in userAttendance.
        if (Ds == null)
        {
            return false;
        }
        if (!cellUpdateInfo.IsChanged)
        {
            return false;
        }
        int col = cellUpdateInfo.CellInfo.Col;
        AlfaDataSetRow row = cellUpdateInfo.Row;

        string columnName = Ds.Columns[col];
        AlfaDataSetCellInfo cellInfo = cellUpdateInfo.CellInfo;

        if (columnName == "Type")
        {
            string selectedVal = "";
            int selectedRow = -1;
            if (cellInfo != null && !cellInfo.ReadOnly)
            {
                AlfaIntArray sel = cellInfo.Range.SelectedIndexes;
                if (sel.Count > 0)
                    selectedRow = sel[0];

                AlfaValue valCol = cellInfo.Range.GetValue(selectedRow, "Name");
                if (valCol != null && valCol.Defined())
                    selectedVal = (string)valCol.Datum;

                if (!string.IsNullOrEmpty(selectedVal))
                {
                    AlfaReference tmpRef = row.Reference;
                    // Remove followed by Add replaces the entry without throwing on an existing
                    // key. For a reference not yet present, Remove just returns false.
                    userAttendance.Remove(tmpRef);
                    userAttendance.Add(tmpRef, selectedVal);
                }

            }
        }
        return true;
    }

    /// <summary>
    /// Removes the attendee from every structure: its address from allAttendeeEmails, its reference
    /// from userAttendance, its userValues entry (set to null, which readers treat as absent) and
    /// its grid row. It then clears the grid selection. A pending duplicate warning is dropped
    /// first, so no stale warning appears after the removal.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnDetachInstance")]
    public void OnRemoveUser(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
        try
        {
            lastDsAttendeesWarningMessage = "";
            if (userValues[anInfo.Reference] != null && userValues[anInfo.Reference] is KeyValuePair<string, string>)
            {
                KeyValuePair<string, string> keyValPair = (KeyValuePair<string, string>)userValues[anInfo.Reference];
                RemoveFromAttendes(keyValPair.Key);
            }

            userAttendance.Remove(anInfo.Reference);
            userValues[anInfo.Reference] = null;
            
            dsUsersDataSet.RemoveRow(anInfo.Reference);
            anObject.SelectedRow = -1;
        }
        catch (Exception exc)
        {
            anObject.ErrorState.Set(exc);
        }
    }

    /// <summary>
    /// Fills the calendar-type list once, while it is empty. A blank row comes first when the
    /// control allows clearing, then work (preselected), personal and unrestricted. OnButtonClick
    /// reads the raw keyword and accepts only these three.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetCalendarType(IAlfaView aView, IAlfaControl aCtrl)
    {
        if (aCtrl.DataSet.Count == 0)
        {
            AlfaDataSet tmpDs = new AlfaDataSet();
            tmpDs.AddColumn("Name", AlfaValueType.String, true);
            if (aCtrl.ControlDef.AllowClearValue)
                tmpDs.AddEmptyRow();

            tmpDs.AddEmptyRow();
            tmpDs.PutValue(tmpDs.Count - 1, "Name", new AlfaStrValue("work", SolTr.Translate("work")));
            tmpDs.Select(tmpDs.Count - 1, true);

            tmpDs.AddEmptyRow();
            tmpDs.PutValue(tmpDs.Count - 1, "Name", new AlfaStrValue("personal", SolTr.Translate("personal")));

            tmpDs.AddEmptyRow();
            tmpDs.PutValue(tmpDs.Count - 1, "Name", new AlfaStrValue("unrestricted", SolTr.Translate("unrestricted")));


            aCtrl.DataSet = tmpDs;
        }
    }


    /// <summary>
    /// An empty control gets the default end time. A non-empty one is parsed again and reformatted,
    /// so it always shows hour and minute. Unless the view is read-only, the control is enabled
    /// only for timed events and cleared for all-day ones, where GetDatesFromControls ignores
    /// times.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetEndTime(IAlfaView aView, IAlfaControl aCtrl)
    {
        if (string.IsNullOrEmpty(aCtrl.Data))
        {
            string timePattern = GetTimePattern();
            aCtrl.Data = initialEndDate.ToString(timePattern);
        }
        else
        {
            DateTime tempDate = AlfaDateTimeValue.Parse(aCtrl.Data);
            string timePattern = GetTimePattern();
            aCtrl.Data = tempDate.ToString(timePattern);
        }

        if (bReadOnly)
            return;

        if (IsAllDay(aView))
        {
            aCtrl.Enabled = false;
            aCtrl.Data = "";
        }
        else
            aCtrl.Enabled = true;
    }

    /// <summary>
    /// Builds an hour-and-minute pattern from the culture's long time pattern by splitting on the
    /// time separator and keeping the first two parts. For example, 'HH:mm:ss' gives 'HH:mm', and
    /// 'h:mm:ss tt' gives 'h:mm' with ' tt' added back because the hour part is 12-hour. If
    /// building it throws, the error is logged and the long pattern is returned.
    /// </summary>
    private string GetTimePattern()
    {
        CultureInfo info = Cntx.ModelSource.CurrentCulture;
        string str = info.DateTimeFormat.LongTimePattern;
        try
        {
            AlfaStrArray tmpArr = new AlfaStrArray(info.DateTimeFormat.LongTimePattern, info.DateTimeFormat.TimeSeparator);
            str = tmpArr[0] + info.DateTimeFormat.TimeSeparator + tmpArr[1];
            if (tmpArr[0] == "h" || tmpArr[0] == "hh")
                str += " tt";
        }
        catch (Exception exc)
        {
            LogHelper.WriteDebug(LogSubjects.Application, exc.Message, exc);
        }
        return str;
    }

    /// <summary>
    /// Same as OnGetEndTime, but the default comes from initialStartDate.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetStartTime(IAlfaView aView, IAlfaControl aCtrl)
    {
        if (string.IsNullOrEmpty(aCtrl.Data))
        {
            string timePattern = GetTimePattern();
            aCtrl.Data = initialStartDate.ToString(timePattern);
        }
        else
        {
            DateTime tempDate = AlfaDateTimeValue.Parse(aCtrl.Data);
            string timePattern = GetTimePattern();
            aCtrl.Data = tempDate.ToString(timePattern);
        }

        if (bReadOnly)
            return;

        if (IsAllDay(aView))
        {
            aCtrl.Enabled = false;
            aCtrl.Data = "";
        }
        else
            aCtrl.Enabled = true;
    }

    /// <summary>
    /// Is All Day
    /// </summary>
    /// <param name="aView"></param>
    /// <returns></returns>
    public bool IsAllDay(IAlfaView aView)
    {
        // Reads the checkbox text. A missing control, or text other than true or false in any
        // case, counts as not all-day. OnEnterView writes 'True' here for stored all-day events.
        IAlfaControl ctrl = aView.FindControl("chkIsAllDay");
        if (ctrl != null)
        {
            bool isAllDay = false;
            bool.TryParse(ctrl.Data, out isAllDay);
            return isAllDay;
        }
        return false;
    }

    /// <summary>
    /// Fills only an empty control, using aStartDate and the culture's short date pattern, so a
    /// date already entered is kept. The start date stays editable in both modes.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetStartDate(IAlfaView aView, IAlfaControl aCtrl)
    {
        if (string.IsNullOrEmpty(aCtrl.Data))
        {
            aCtrl.Data = aStartDate.ToString(Cntx.ModelSource.CurrentCulture.DateTimeFormat.ShortDatePattern);
        }
    }

    /// <summary>
    /// Works the opposite way from the time controls. Unless the view is read-only, the end date is
    /// enabled only for all-day events and cleared for timed ones, since a timed event ends on its
    /// start date.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetEndDate(IAlfaView aView, IAlfaControl aCtrl)
    {
        if (string.IsNullOrEmpty(aCtrl.Data))
        {
            aCtrl.Data = aEndDate.ToString(Cntx.ModelSource.CurrentCulture.DateTimeFormat.ShortDatePattern);
        }

        if (bReadOnly)
            return;

        if (IsAllDay(aView))
            aCtrl.Enabled = true;
        else
        {
            aCtrl.Enabled = false;
            aCtrl.Data = "";
        }
    }

    /// <summary>
    /// Set when OnExitView fails, and cleared by OnEnterView and by the next
    /// OnMasterPropertyValueChanged.
    /// </summary>
    private bool bOnExitFailed;

    /// <summary>
    /// Saves the event when the view closes with a positive result and is not read-only. It checks
    /// the subject, builds the body, takes the dates from a selected suggestion (timed events only)
    /// or otherwise from the controls, splits attendees by type, sends everything to the
    /// TeamsManager and mirrors the result onto the instance and its attendee records. A failure
    /// sets the error state and bOnExitFailed and is rethrown as an AlfaSolutionException carrying
    /// the original message.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
        try
        {
            if (!bRes)
                return;

            if (bReadOnly)
                return;


            DateTime aStartDate = new(),
                     aEndDate = new();
        
            string meetingSubjectCtrlData = "";
            IAlfaControl ctrl = aView.FindControl("edtSubject");
            if (ctrl != null)
                meetingSubjectCtrlData = ctrl.Data;
            if (string.IsNullOrEmpty(meetingSubjectCtrlData))
                throw new AlfaSolutionException(SolTr.Translate("Meeting subject cannot be empty."));

            // GetDetails runs before the date checks, so its MeetingDetails write takes place even
            // when a later check throws.
            bool bIsDetailsHTML = true;
            string bodyMessage = GetDetails(aView, out bIsDetailsHTML);

            if (!Cntx.IsInstanceNew(aView.BaseReference))
            {
                aStartDate = this.aStartDate;
                aEndDate = this.aEndDate;
            }

            bool isAllDay = IsAllDay(aView);
            bool datesSelectedFromAvailabilityList = false;

            // For a timed event, a suggestion selected in the availability grid takes priority
            // over the typed dates. An all-day event always uses the date controls.
            if (!isAllDay)
            {
                ctrl = aView.FindControl("dsAvailability");
                if (ctrl != null)
                {
                    AlfaDataSet ds = ctrl.DataSet;
                    if (ds != null)
                    {
                        AlfaIntArray indexes = ds.SelectedIndexes;
                        if (indexes.Count > 0)
                        {
                            int selectedRow = indexes[0];
                            aStartDate = ds.GetDate(selectedRow, "StartDateTime");
                            aEndDate = ds.GetDate(selectedRow, "EndDateTime");
                            datesSelectedFromAvailabilityList = true;

                            if (isAllDay)
                                throw new Exception(SolTr.Translate("The selected date slot is not valid to schedule an 'All Day' calendar event."));
                        }
                    }
                }
            }

            if (!datesSelectedFromAvailabilityList)
            {
                Tuple<DateTime, DateTime> dates = GetDatesFromControls((AlfaView)aView);
                aStartDate = dates.Item1;
                aEndDate = dates.Item2;
            }

            // Either end equal to default(DateTime) is rejected before anything is sent.
            if (aStartDate == new DateTime() || aEndDate == new DateTime())
                throw new AlfaSolutionException(SolTr.Translate("Select valid dates for the meeting."));

            // Same attendee split as in OnButtonClick, read from the grid's current Type cells.
            Dictionary<string, string> attendeesReq = new Dictionary<string, string>();
            Dictionary<string, string> attendeesOpt = new Dictionary<string, string>();

            foreach (KeyValuePair<AlfaReference, string> pair in userAttendance)
            {
                List<AlfaDataSetRow> rows = dsUsersDataSet.FindRowsByReference(pair.Key);
                if (rows.Count == 0)
                    continue;

                AlfaDataSetRow row = rows[0];

                string usrType = "required";
                AlfaCore.AlfaValue val = row.Values[dsUsersDataSet.GetColIndex("Type")];
                if (val != null && val.Defined())
                    usrType = (string)val.Datum;

                if (userValues[pair.Key] != null && userValues[pair.Key] is KeyValuePair<string, string>)
                {
                    KeyValuePair<string, string> keyValPair = (KeyValuePair<string, string>)userValues[pair.Key];
                    if (usrType.ToLower() == "optional")
                        attendeesOpt.Add(keyValPair.Key.ToLower(), keyValPair.Value);
                    else if (usrType.ToLower() == "required")
                        attendeesReq.Add(keyValPair.Key.ToLower(), keyValPair.Value);
                }
            }

            // A selection in the sensitivity list replaces _sensitivity. If the list was never
            // built, the value from OnEnterView is kept.
            if (dsSensitivity != null && dsSensitivity.SelectedIndexes.Count > 0)
                _sensitivity = dsSensitivity.GetSelectedValue(0);
            Cntx.PutValue(aView.BaseReference, "Sensitivity", _sensitivity);

            Dictionary<string, string> responsesTbl = null;
            // Both branches make the same call except for the id argument: empty for a new event,
            // and oldMeetingId for an existing one. A null result skips every local update below.
            if (Cntx.IsInstanceNew(aView.BaseReference))    // new calendar event
                responsesTbl = tm.CreateOrUpdateCalendarEvent(meetingSubjectCtrlData, "", bodyMessage, aStartDate, aEndDate, attendeesReq, attendeesOpt, true, "UTC", "", bIsDetailsHTML, aView.BaseReference, _sensitivity, IsAllDay(aView));
            else                                        // modified calendar event 
                responsesTbl = tm.CreateOrUpdateCalendarEvent(meetingSubjectCtrlData, "", bodyMessage, aStartDate, aEndDate, attendeesReq, attendeesOpt, true, "UTC", oldMeetingId, bIsDetailsHTML, aView.BaseReference, _sensitivity, IsAllDay(aView));

            if (responsesTbl != null)
            {
                AlfaClass meetingsAttendeesTempClass = Cntx.FindClassByName(TeamsManager.TEAMSMEETINGATTENDEES_CLASSNAME);
                if (Cntx.IsInstanceNew(aView.BaseReference))    // new meeting
                {
                    // For a new event, the returned id and icaluid are stored when present,
                    // together with the creator, the activating artifact and the current user's
                    // Teams ids as organizer. OnEnterView later compares the stored Organizer with
                    // the current user to choose read-only mode.
                    string organizer1 = "";
                    if (responsesTbl.TryGetValue("id", out organizer1))
                        Cntx.PutValue(aView.BaseReference, "MeetingId", organizer1);

                    string icaluid = "";
                    if (responsesTbl.TryGetValue("icaluid", out icaluid))
                        Cntx.PutValue(aView.BaseReference, "ICALUID", icaluid);

                    Cntx.PutValue(aView.BaseReference, "IsBriritor", true);
                    Cntx.PutValue(aView.BaseReference, "CreatorUser", Cntx.ModelSource.User.Reference);
                    if (aView.Activator != null && !AlfaReference.IsNullOrEmpty(aView.Activator.BaseReference))
                        Cntx.PutValue(aView.BaseReference, "Artifact", aView.Activator.BaseReference);
                    Cntx.PutValue(aView.BaseReference, "Organizer", Cntx.ModelSource.User.teamsInfo.TeamsUserId);
                    Cntx.PutValue(aView.BaseReference, "OrganizerInternalId", Cntx.ModelSource.User.teamsInfo.TeamsUserInternalId);
                }

                // update attendees
                Hashtable tbl = new Hashtable();
                // For an existing event, the stored attendee records are loaded into tbl keyed by
                // lowercased e-mail, so the loops below update matching records instead of
                // creating new ones.
                if (!Cntx.IsInstanceNew(aView.BaseReference))    // modified calendar event
                {
                    AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(string.Format("SELECT {0}, {1} FROM {2} WHERE {3} = '{4}' ",
                                                                                                    "REFSTR",
                                                                                                    "EMAIL",
                                                                                                    TeamsManager.TEAMSMEETINGATTENDEES_TABLENAME,
                                                                                                    "A_REF",
                                                                                                    aView.BaseReference.ToString().Replace("'", "''")
                                                                                                    )
                                                                    );

                    for (int i = 0; i < ds.Count; i++)
                    {
                        string emailAttendee = ds.GetString(i, "EMAIL");
                        if (!string.IsNullOrEmpty(emailAttendee))
                            emailAttendee = emailAttendee.ToLower();

                        tbl[emailAttendee] = ds.GetReference(i, "REFSTR");
                    }
                }

                if (attendeesReq != null)
                {                    
                    foreach (KeyValuePair<string, string> attendee in attendeesReq)
                    {
                        // A Hashtable returns null for a missing key, which the empty-reference
                        // test treats as a new attendee. An existing record has its name and
                        // attendance type overwritten, so an attendee moved between optional and
                        // required keeps one record.
                        AlfaReference refVal = (AlfaReference)tbl[attendee.Key.ToLower()];
                        if (!AlfaReference.IsNullOrEmpty(refVal))
                        {
                            Cntx.PutValue(refVal, "FullName", attendee.Value);
                            Cntx.PutValue(refVal, "AttendanceType", "required");
                        }
                        else
                        {
                            AlfaInstance newAttendee = Cntx.CreateInstance(TeamsManager.TEAMSMEETINGATTENDEES_CLASSNAME);
                            newAttendee.PutValue("FullName", attendee.Value);
                            newAttendee.PutValue("EMail", attendee.Key);
                            newAttendee.PutValue("A_REF", aView.BaseReference);
                            newAttendee.PutValue("AttendanceType", "required");
                        }
                    }
                }

                if (attendeesOpt != null)
                {
                    foreach (KeyValuePair<string, string> attendee in attendeesOpt)
                    {
                        AlfaReference refVal = (AlfaReference)tbl[attendee.Key.ToLower()];
                        if (!AlfaReference.IsNullOrEmpty(refVal))
                        {
                            Cntx.PutValue(refVal, "FullName", attendee.Value);
                            Cntx.PutValue(refVal, "AttendanceType", "optional");
                        }
                        else
                        {
                            AlfaInstance newAttendee = Cntx.CreateInstance(TeamsManager.TEAMSMEETINGATTENDEES_CLASSNAME);
                            newAttendee.PutValue("FullName", attendee.Value);
                            newAttendee.PutValue("EMail", attendee.Key);
                            newAttendee.PutValue("A_REF", aView.BaseReference);
                            newAttendee.PutValue("AttendanceType", "optional");
                        }
                    }
                }

                // Stored records whose address appears in neither dictionary belong to removed
                // attendees and are deleted.
                if (!Cntx.IsInstanceNew(aView.BaseReference))    // modified calendar event
                {
                    IDictionaryEnumerator enm = tbl.GetEnumerator();
                    while (enm.MoveNext())
                    {
                        string email = ((string)enm.Key).ToLower();
                        if (!attendeesOpt.ContainsKey(email) && !attendeesReq.ContainsKey(email))
                            Cntx.DeleteInstance((AlfaReference)enm.Value);
                    }
                }

                // The dates are written in the stored convention: an all-day end is one day after
                // the chosen end date, which OnEnterView undoes when the event is opened again.
                Cntx.PutValue(aView.BaseReference, "IsAllDay", isAllDay);
                Cntx.PutValue(aView.BaseReference, "StartDate", aStartDate);
                if (!isAllDay)
                    Cntx.PutValue(aView.BaseReference, "EndDate", aEndDate);
                else
                    Cntx.PutValue(aView.BaseReference, "EndDate", aEndDate.AddDays(1));

                // The join URL is stored only when the result contains one.
                string joinUrl = "";
                if (responsesTbl.TryGetValue("joinurl", out joinUrl))
                    Cntx.PutValue(aView.BaseReference, "JOINURL", joinUrl);
            }
        }
        catch(Exception exp)
        {
            // The flag makes OnMasterPropertyValueChanged consume the next value change instead of
            // applying it.
            aView.ErrorState.Set(exp);
            bOnExitFailed = true;

            throw new AlfaSolutionException(string.Format(SolTr.Translate("Error scheduling the calendar event: {0}"), exp.Message));
        }
    }

}
