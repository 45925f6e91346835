/*
 * Lists the Teams meetings stored in the TeamsManager tables, either those tied to one base
 * reference or, when the view has no base reference, those of every artifact, and runs the row
 * actions on them. On its first call, OnGetData creates the TeamsManager held in tm, fixes the
 * all-artifact mode and loads teamsConfig. The navigate, action and edit handlers call tm without
 * creating it, so they need OnGetData to have run first on the same instance. OnGetData builds one
 * SQL query from the filter context, keeps meetings the user organizes or attends without
 * declining, and copies up to 300 rows into a dataset. The action handlers synchronize the
 * selected meeting through tm before opening an editor or cancelling it, and RemoveTeamsMeeting
 * deletes the stored instance inside an in-memory transaction.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

using AlfaActionInfo = PrideRen.AlfaActionInfo;
using AlfaPresentationObject = PrideRen.AlfaPresentationObject;

namespace ITPlanSolution
{
    /// <summary>
    /// Registered as a presentation object handler, with each AlfaMethod attribute naming the event
    /// that reaches a method; the three fields hold state across the event calls made on one
    /// instance.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class USER_MS_Teams_Meetings: AlfaExecutable
    {
        /// <summary>
        /// Stays null until OnGetData (or CheckButtonVisibility) creates it; OnBeforeNavigate,
        /// OnExecuteAction and OnBeforeEdit dereference it directly.
        /// </summary>
        TeamsManager tm;
        /// <summary>
        /// Loaded in the same first OnGetData call that creates tm. TeamsEnabled gates the whole
        /// view, and TeamsCollaborationEnabled gates the edit, create, delete and state buttons.
        /// </summary>
        AlfaMSTeamsSharedConfiguration teamsConfig;
        /// <summary>
        /// True when the view has no base reference, so meetings of all artifacts are listed and
        /// the filter context can pick an artifact. It is set only together with tm, so it keeps
        /// the value from the first OnGetData call.
        /// </summary>
        bool bReadAllArtifactMeetings;
        public USER_MS_Teams_Meetings()
        {
        }

        /// <summary>
        /// Decides where a navigation from the selected row goes. OpenInOutlook fetches the event's
        /// webLink through tm, and Join uses the stored JOINURL. Any other action, in all-artifact
        /// mode only, retargets the navigation to the meeting's artifact. Each branch does nothing
        /// when no row is selected.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "OpenInOutlook")
                {
                    if (anObject.DataSet.SelectedIndexes.Count == 0)
                    {
                        return;
                    }
                    // ICALUID identifies the event in the user's calendar, and
                    // ReadCalendarEventValue is asked for its webLink field.
                    string iCalUid = Cntx.GetStrValue(anInfo.Reference, "ICALUID");
                    object eventObject = tm.ReadCalendarEventValue(iCalUid, "webLink", false);
                    // A null result means the event was not found for this user, so the message is
                    // raised and then caught below into the error state instead of navigating.
                    if (eventObject == null)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("We couldn't find the selected meeting in your calendar. It may have been moved, deleted or declined."));
                    }
                    string webLink = (string)eventObject;
                    // Setting the operation to an external URL and putting the link in View is how
                    // the redirect is made; View carries a URL here, not a view name.
                    anInfo.SetOperation(ButtonOperation.NavigateToExternalUrl);
                    anInfo.View = webLink;
                }
                else if(anInfo.Name == "Join")
                {
                    if (anObject.DataSet.SelectedIndexes.Count == 0)
                    {
                        return;
                    }
                    // JOINURL is taken from the stored meeting as is, without any call to tm.
                    string joinUrl = Cntx.GetStrValue(anInfo.Reference, "JOINURL");
                    anInfo.SetOperation(ButtonOperation.NavigateToExternalUrl);
                    anInfo.View = joinUrl;
                }
                else if (bReadAllArtifactMeetings)
                {
                    if (anObject.DataSet.SelectedIndexes.Count == 0)
                    {
                        return;
                    }
                    AlfaReference artifactRef = Cntx.GetRefValue(anInfo.Reference, "Artifact");
                    // When the meeting has an artifact, Reference and Instance are both replaced
                    // so that the artifact opens. When it has none, anInfo is left as it is and
                    // the meeting row stays the target.
                    if (!AlfaReference.IsNullOrEmpty(artifactRef))
                    {
                        AlfaInstance instance = Cntx.GetInstance(artifactRef);
                        anInfo.Reference = artifactRef;
                        anInfo.Instance = instance;
                    }
                }

            }
            catch (Exception exc)
            {
                // Failures are reported through the object's error state rather than thrown to the
                // framework.
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// ProposeNewTime and Accept, Tentative or Decline return quietly for the organizer. For
        /// anyone else they open TeamsMeeting_Options_Editor on a temporary CntxTeamsMeetingOptions
        /// instance filled from the synchronized event. Detach deletes only the stored meeting.
        /// Cancel, allowed to the organizer alone, cancels the calendar event through tm and then
        /// deletes the stored meeting.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "ProposeNewTime")
                {
                    string organizer = Cntx.GetStrValue(anInfo.Reference, "Organizer");
                    // Organizer is compared with the user's Teams user id after lowering both.
                    // When they match, the action returns with no message and no editor.
                    if (organizer.ToLower() == Cntx.ModelSource.User.teamsInfo.TeamsUserId.ToLower())
                    {
                        return;
                    }

                    DateTime startDate = Cntx.GetDateTimeValue(anInfo.Reference, "StartDate");
                    DateTime endDate = Cntx.GetDateTimeValue(anInfo.Reference, "EndDate");
                    string iCalUid = Cntx.GetStrValue(anInfo.Reference, "ICALUID");

                    bool isBriritorMeeting = Cntx.GetBoolValue(anInfo.Reference, "IsBriritor");

                    // The view's dates and ICALUID are passed so tm can refresh the meeting from
                    // the calendar. The second argument is false here, whereas OnBeforeEdit passes
                    // whether the user is the organizer.
                    object eventObject = tm.SynchronizeCalendarEventFromView(anInfo.Reference, false, isBriritorMeeting, startDate, endDate, iCalUid);

                    if (eventObject == null)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("We couldn't find the selected meeting in your calendar. It may have been moved, deleted or declined."));
                    }

                    // AllowNewTimeProposals is read from the event object returned by the sync,
                    // not from the stored row.
                    bool allowNewTimeProposals = (bool)TeamsManager.ParseEventData("AllowNewTimeProposals", eventObject, false);

                    if (!allowNewTimeProposals)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("The selected meeting does not allow new time proposals."));
                    }

                    // These are read again after the sync. If the stored StartDate or EndDate
                    // changed between the two reads, ShowWarning is set on the options instance.
                    DateTime proposalStartDate = Cntx.GetDateTimeValue(anInfo.Reference, "StartDate");
                    DateTime proposalEndDate = Cntx.GetDateTimeValue(anInfo.Reference, "EndDate");

                    // Everything the editor gets goes through the options instance: the meeting
                    // reference, the two dates, status-msg and id from the event, the ICALUID, and
                    // the action name in Operation.
                    anInfo.Tag = "AllowNewTimeProposals";
                    AlfaInstance optionsInstance = Cntx.CreateTmpInstance("CntxTeamsMeetingOptions");
                    optionsInstance.PutValue("MeetingRef", anInfo.Reference);

                    if (startDate != proposalStartDate || endDate != proposalEndDate)
                    {
                        optionsInstance.PutValue("ShowWarning", true);
                    }
                    optionsInstance.PutValue("StartDate", proposalStartDate);
                    optionsInstance.PutValue("EndDate", proposalEndDate);

                    string statusMsg = (string)TeamsManager.ParseEventData("status-msg", eventObject, false);
                    optionsInstance.PutValue("StatusMsg", statusMsg);

                    string meetingId = (string)TeamsManager.ParseEventData("id", eventObject, false);
                    optionsInstance.PutValue("MeetingId", meetingId);
                    optionsInstance.PutValue("ICalUid", iCalUid);
                    optionsInstance.PutValue("Operation", anInfo.Name);

                    anInfo.Instance = optionsInstance;
                    anInfo.View = "TeamsMeeting_Options_Editor";
                    // Nothing is sent to the calendar in this branch; only the editor view, its
                    // instance and a postback are prepared.
                    anInfo.NextOperation = ButtonOperation.Postback;
                }
                else if (anInfo.Name == "Detach")
                {
                    // Only the stored instance is removed. No call to tm is made, so the calendar
                    // event is left as it is.
                    RemoveTeamsMeeting(anInfo.Reference);
                }
                else if (anInfo.Name == "Cancel")
                {
                    string organizer = Cntx.GetStrValue(anInfo.Reference, "Organizer");
                    // Unlike the other actions, a non-organizer gets an error message here instead
                    // of a silent return.
                    if (organizer.ToLower() == Cntx.ModelSource.User.teamsInfo.TeamsUserId.ToLower())
                    {                        
                        DateTime startDate = Cntx.GetDateTimeValue(anInfo.Reference, "StartDate");
                        DateTime endDate = Cntx.GetDateTimeValue(anInfo.Reference, "EndDate");
                        string iCalUid = Cntx.GetStrValue(anInfo.Reference, "ICALUID");

                        bool isBriritorMeeting = Cntx.GetBoolValue(anInfo.Reference, "IsBriritor");

                        // The sync confirms that the event still exists before any cancel is
                        // attempted.
                        object eventObject = tm.SynchronizeCalendarEventFromView(anInfo.Reference, false, isBriritorMeeting, startDate, endDate, iCalUid);
                        if (eventObject == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("We couldn't find the selected meeting in your calendar. It may have been moved, deleted or declined."));
                        }
                        // MeetingId is read from the stored row after the sync. When it is empty,
                        // nothing is cancelled, nothing is deleted and no message is shown.
                        string meetingId = Cntx.GetStrValue(anInfo.Reference, "MeetingId");
                        if (!string.IsNullOrEmpty(meetingId))
                        {
                            // An empty string and default DateTime values are passed with the
                            // cancel state. The stored meeting is deleted only when tm returns
                            // true, so a failed cancel leaves the stored row in place.
                            if (tm.ChangeStateCalendarEvent(meetingId, "cancel", "", new DateTime(), new DateTime(), false, false))
                            {
                                RemoveTeamsMeeting(anInfo.Reference);
                            }
                            else
                            {
                                throw new AlfaSolutionException(SolTr.Translate("The calendar event could not be canceled. See log for details."));
                            }
                        }
                    }
                    else
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Only the organizer can cancel the calendar event."));
                    }
                }
                else if (anInfo.Name == "Accept" || anInfo.Name == "Tentative" || anInfo.Name == "Decline")
                {
                    string organizer = Cntx.GetStrValue(anInfo.Reference, "Organizer");
                    if (organizer.ToLower() == Cntx.ModelSource.User.teamsInfo.TeamsUserId.ToLower())
                    {
                        return;
                    }
                    
                    DateTime startDate = Cntx.GetDateTimeValue(anInfo.Reference, "StartDate");
                    DateTime endDate = Cntx.GetDateTimeValue(anInfo.Reference, "EndDate");
                    string iCalUid = Cntx.GetStrValue(anInfo.Reference, "ICALUID");

                    bool isBriritorMeeting = Cntx.GetBoolValue(anInfo.Reference, "IsBriritor");

                    object eventObject = tm.SynchronizeCalendarEventFromView(anInfo.Reference, false, isBriritorMeeting, startDate, endDate, iCalUid);

                    if (eventObject == null)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("We couldn't find the selected meeting in your calendar. It may have been moved, deleted or declined."));
                    }

                    DateTime proposalStartDate = Cntx.GetDateTimeValue(anInfo.Reference, "StartDate");
                    DateTime proposalEndDate = Cntx.GetDateTimeValue(anInfo.Reference, "EndDate");

                    anInfo.Tag = "AllowNewTimeProposals";
                    AlfaInstance optionsInstance = Cntx.CreateTmpInstance("CntxTeamsMeetingOptions");
                    optionsInstance.PutValue("MeetingRef", anInfo.Reference);
                    if (startDate != proposalStartDate || endDate != proposalEndDate)
                    {
                        optionsInstance.PutValue("ShowWarning", true);
                    }
                    string statusMsg = (string)TeamsManager.ParseEventData("status-msg", eventObject, false);
                    optionsInstance.PutValue("StatusMsg", statusMsg);

                    optionsInstance.PutValue("StartDate", proposalStartDate);
                    optionsInstance.PutValue("EndDate", proposalEndDate);

                    string meetingId = (string)TeamsManager.ParseEventData("id", eventObject, false);
                    optionsInstance.PutValue("MeetingId", meetingId);
                    optionsInstance.PutValue("ICalUid", iCalUid);

                    optionsInstance.PutValue("Operation", anInfo.Name);

                    anInfo.Instance = optionsInstance;
                    anInfo.View = "TeamsMeeting_Options_Editor";
                    anInfo.NextOperation = ButtonOperation.Postback;

                }
            }
            catch (Exception exc)
            {
                // A non-empty message is re-raised as a new AlfaCoreException carrying only that
                // text, so the error state gets the message without the original exception type.
                // An exception with no message is passed through unchanged.
                if(!string.IsNullOrEmpty(exc.Message))
                {
                    anObject.ErrorState.Set(new AlfaCoreException(exc.Message), AppError.Error);
                }
                else
                {
                    anObject.ErrorState.Set(exc, AppError.Error);
                }
            }
        }

        /// <summary>
        /// Pairs with OnBeforeEdit by dropping the event object it stored in Globals. bRes is not
        /// examined, so the entry is cleared whether or not the edit succeeded.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            try
            {
                anObject.Globals["ms-event-data"] = null;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// For the Edit action only, refreshes the meeting from the calendar and keeps the returned
        /// event in Globals under ms-event-data until OnAfterEdit clears it.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "Edit")
                {
                    // The organizer test here does not stop the edit; its result is passed on to
                    // the sync as the second argument.
                    bool isCreator = (Cntx.GetStrValue(anInfo.Reference, "Organizer").ToLower() == Cntx.ModelSource.User.teamsInfo.TeamsUserId.ToLower());
                    bool isBriritorMeeting = Cntx.GetBoolValue(anInfo.Reference, "IsBriritor");

                    DateTime startDate = Cntx.GetDateTimeValue(anInfo.Reference, "StartDate");
                    DateTime endDate = Cntx.GetDateTimeValue(anInfo.Reference, "EndDate");
                    string iCalUid = Cntx.GetStrValue(anInfo.Reference, "ICALUID");

                    object eventObject = tm.SynchronizeCalendarEventFromView(anInfo.Reference, isCreator, isBriritorMeeting, startDate, endDate, iCalUid);

                    if (eventObject == null)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("We couldn't find the selected meeting in your calendar. It may have been moved, deleted or declined."));
                    }

                    // The entry is stored only after a successful sync; when the event is missing,
                    // the error state is set and nothing is stored.
                    anObject.Globals["ms-event-data"] = eventObject;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Deletion is limited to the user recorded in CreatorUser rather than the Teams organizer.
        /// Only the stored row is removed, and nothing is sent to the calendar.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (Cntx.GetRefValue(anInfo.Reference, "CreatorUser") != Cntx.ModelSource.User.Reference)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Only the creator user can delete the instance."));
                }


                RemoveTeamsMeeting(anInfo.Reference);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Deletes one stored meeting inside an in-memory transaction of the model source.
        /// EndInMemoryTransaction always runs from the finally block, and its first argument is
        /// true only when DeleteInstance returned true without throwing. Any exception is held
        /// until the transaction is closed and then thrown to the caller. A false result with no
        /// exception returns without an error.
        /// </summary>
        private void RemoveTeamsMeeting(AlfaReference aRef)
        {
            Exception exception = null;
            AlfaModelSource ms = Cntx.ModelSource;
            ms.StartInMemoryTransaction(true);
            bool successfulOperation = false;
            try
            {
                successfulOperation = ms.DeleteInstance(aRef);
            }
            catch (Exception exc)
            {
                exception = exc;
            }
            finally
            {
                // Ending the transaction has its own try, so its failure is captured as well. When
                // both steps fail, this later exception replaces the one from the delete.
                try
                {
                    ms.EndInMemoryTransaction(successfulOperation && exception == null, false);
                }
                catch (Exception exc)
                {
                    exception = exc;
                }
            }
            if (exception != null)
            {
                throw exception;
            }
        }


        /// <summary>
        /// Adjusts the view's buttons. In all-artifact mode CreateMeeting and ImportMeeting are
        /// hidden; otherwise Navigate is hidden. Edit, Delete and CreateMeeting are disabled unless
        /// collaboration is on, the user has Teams info and a token, and tm allows the TeamsMeeting
        /// type. Missing buttons are skipped, and this method never enables a button.
        /// </summary>
        private void CheckButtonVisibility(AlfaPresentationDataSet anObject)
        {
            bool teamsButtonsEnabled = true;
            if (bReadAllArtifactMeetings)
            {
                AlfaButton createMeetingButton = anObject.FindButtonByName("CreateMeeting");
                if (createMeetingButton != null)
                {
                    createMeetingButton.Visible = false;
                }

                AlfaButton importMeetingButton = anObject.FindButtonByName("ImportMeeting");
                if (importMeetingButton != null)
                {
                    importMeetingButton.Visible = false;
                }
            }
            else
            {
                AlfaButton navigateButton = anObject.FindButtonByName("Navigate");
                if (navigateButton != null)
                {
                    navigateButton.Visible = false;
                }
            }
            

            AlfaButton editBtn = anObject.FindButtonByName("Edit");
            AlfaButton deleteBtn = anObject.FindButtonByName("Delete");
            AlfaButton createMeetingBtn = anObject.FindButtonByName("CreateMeeting");
            AlfaButton changeStateBtn = anObject.FindButtonByName("ChangeMeetingState");
            // The Teams checks run only when at least one of the four buttons exists, so a view
            // without them makes no calls to tm here.
            if (editBtn != null || createMeetingBtn != null || changeStateBtn != null || deleteBtn != null)
            {
                try
                {
                    // The checks run in order and the chain stops at the first failure: the config
                    // flag, then Teams info, then the token. Teams info is tested before tm is
                    // touched.
                    if (!teamsConfig.TeamsCollaborationEnabled || Cntx.ModelSource.User.teamsInfo == null)
                    {
                        teamsButtonsEnabled = false;
                    }

                    if (teamsButtonsEnabled)
                    {
                        if (tm == null)
                        {
                            tm = new TeamsManager(Cntx.ModelSource);
                        }

                        if (!tm.UserHasTeamsToken)
                        {
                            teamsButtonsEnabled = false;
                        }
                    }

                    bool enableTeamsMeetingButtons = false;
                    if (teamsButtonsEnabled)
                    {
                        // The TeamsMeeting button type decides Edit, CreateMeeting and Delete
                        // together; ChangeMeetingState is decided separately below.
                        enableTeamsMeetingButtons = tm.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.TeamsMeeting);
                    }
                    
                    if (editBtn != null)
                    {
                        if (!enableTeamsMeetingButtons)
                        {
                            editBtn.Enabled = false;
                        }
                    }

                    if (createMeetingBtn != null)
                    {
                        if (!enableTeamsMeetingButtons)
                        {
                            createMeetingBtn.Enabled = false;
                        }
                    }

                    if (deleteBtn != null)
                    {
                        if (!enableTeamsMeetingButtons)
                        {
                            deleteBtn.Enabled = false;
                        }
                    }

                    if (changeStateBtn != null)
                    {
                        // The || short-circuits, so EnableMSTeamsButton is called only when the
                        // earlier checks passed and tm exists.
                        if (!teamsButtonsEnabled || !tm.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.TeamsMeetingState))
                        {
                            changeStateBtn.Enabled = false;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // A failure is logged and swallowed so that the data can still load. Buttons
                    // disabled before the failure stay disabled, and the rest keep their state.
                    LogHelper.WriteError(LogSubjects.Presentation, exc.Message, exc, false, "CheckButtonVisibility");
                    teamsButtonsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Builds the meeting list. It checks in order that Teams is enabled, sets the buttons,
        /// checks that calendar events are enabled and that the user has a refresh token, then
        /// reads filters from ContextReference and fixes the date range. It runs one query and puts
        /// up to 300 rows into a new dataset. Any failure sets the error state and leaves the
        /// previous DataSet in place.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {

                if (tm == null)
                {
                    tm = new TeamsManager(Cntx.ModelSource);
                    // This block runs only while tm is null, so the mode comes from BaseReference
                    // on the first call alone.
                    bReadAllArtifactMeetings = (AlfaReference.IsNullOrEmpty(anObject.BaseReference));
                    teamsConfig = tm.GetTeamsConfig();
                }

                if (!teamsConfig.TeamsEnabled)
                {
                    throw new AlfaSolutionException(SolTr.Translate("MS Teams functionality is not enabled."));
                }

                // Buttons are set before the calendar and token checks, so they are adjusted even
                // when those checks stop the load.
                CheckButtonVisibility(anObject);

                if (!tm.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.TeamsCalendarEvent))
                {
                    throw new AlfaSolutionException(SolTr.Translate("Access to MS Teams Calendar Events is not enabled."));
                }

                // The load stops both for a user with no Teams info and for one whose refresh
                // token is empty.
                if (Cntx.ModelSource.User.teamsInfo == null || string.IsNullOrEmpty(Cntx.ModelSource.User.teamsInfo.TeamsRefreshToken))
                {
                    throw new AlfaSolutionException(SolTr.Translate("Please request MS Teams authorization code to use this view."));
                }


                string subject = Cntx.GetStrValue(anObject.ContextReference, "Title", false);
                if (!string.IsNullOrEmpty(subject))
                {
                    // The subject becomes a LIKE pattern. After the wildcard step, single quotes
                    // are doubled so they stay inside the SQL string literal, and * turns into %.
                    // A value that has become It's* ends as It''s%.
                    subject = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(subject);
                    subject = subject.Replace("'", "''");
                    subject = subject.Replace("*", "%");
                }

                DateTime startDate = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
                DateTime endDate = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");

                AlfaReference artifactRef = null;
                string artifactClassName = "";
                string artifactTitle = "";
                if (bReadAllArtifactMeetings)
                {
                    // These filters exist only in all-artifact mode. ArtifactRef holds title text,
                    // which is turned into a LIKE pattern the same way as the subject.
                    artifactRef = Cntx.GetRefValue(anObject.ContextReference, "Artifact");
                    artifactClassName = Cntx.GetStrValue(anObject.ContextReference, "ClassName");
                    artifactTitle = Cntx.GetStrValue(anObject.ContextReference, "ArtifactRef");
                    if (!string.IsNullOrEmpty(artifactTitle))
                    {
                        artifactTitle = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(artifactTitle);
                        artifactTitle = artifactTitle.Replace("'", "''");
                        artifactTitle = artifactTitle.Replace("*", "%");
                    }
                }

                string info = "";

                // Missing dates are filled to give a seven-day window, with a note for the
                // caption. With neither date set, the range is today to today plus six days; with
                // only a start, the end is start plus six; with only an end, the start is end
                // minus six. When both are set, they are kept.
                if (startDate == new DateTime() && endDate == new DateTime())
                {
                    startDate = DateTime.Now.Date;
                    endDate = startDate.AddDays(6);
                    info = SolTr.Translate("Default date range filter (one week) has been applied.");
                }
                else if (startDate != new DateTime() && endDate == new DateTime())
                {
                    endDate = startDate.AddDays(6);
                    info = SolTr.Translate("Default date range filter (one week) for 'End Date' has been applied.");
                }
                else if(startDate == new DateTime() && endDate != new DateTime())
                {
                    startDate = endDate.AddDays(-6);
                    info = SolTr.Translate("Default date range filter (one week) for 'Start Date' has been applied.");
                }


                if (startDate == new DateTime())
                {
                    throw new AlfaSolutionException(SolTr.Translate("Select 'Start Date' to filter the search."));
                }
                if (endDate == new DateTime())
                {
                    throw new AlfaSolutionException(SolTr.Translate("Select 'End Date' to filter the search."));
                }
                // None of the defaults above produce a start after the end, so this fires only for
                // two dates that were both given.
                if (startDate > endDate)
                {
                    throw new AlfaSolutionException(SolTr.Translate("'Start Date' cannot be greater than 'End Date'."));
                }

                // Times are dropped and a day is added to the end, matched by >= and < in the
                // query. A range from day D to day D+6 becomes D inclusive to D+7 exclusive. A
                // meeting must also end before that bound to appear.
                startDate = startDate.Date;
                endDate = endDate.Date.AddDays(1);

                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.IsTree = false;

                // Captions are set through CreateColInfo below for every column but MeetingId;
                // Artifact gets one only in all-artifact mode, the only mode in which rows fill
                // it.
                ds.AddColumn("MeetingId", AlfaValueType.String, true);
                ds.AddColumn("MeetingTitle", AlfaValueType.String, true);
                ds.AddColumn("Creator", AlfaValueType.String, true);
                ds.AddColumn("StartDate", AlfaValueType.DateTime, true);
                ds.AddColumn("EndDate", AlfaValueType.DateTime, true);
                ds.AddColumn("IsAllDay", AlfaValueType.Boolean, true);
                ds.AddColumn("Artifact", AlfaValueType.String, true);
                ds.AddColumn("ResponseStatus", AlfaValueType.String, true);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Meeting Subject"), ds.GetColIndex("MeetingTitle"));
                ds.Info.CreateColInfo(SolTr.Translate("Organizer"), ds.GetColIndex("Creator"));                
                // Start and End are formatted with the full date and time pattern of the model
                // source culture.
                ds.Info.CreateColInfo(SolTr.Translate("Start"), ds.GetColIndex("StartDate")).ValueFormat = Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                ds.Info.CreateColInfo(SolTr.Translate("End"), ds.GetColIndex("EndDate")).ValueFormat = Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                ds.Info.CreateColInfo(SolTr.Translate("All Day"), ds.GetColIndex("IsAllDay"));
                ds.Info.CreateColInfo(SolTr.Translate("Response Status"), ds.GetColIndex("ResponseStatus"));
                if (bReadAllArtifactMeetings)
                {
                    ds.Info.CreateColInfo(SolTr.Translate("Artifact"), ds.GetColIndex("Artifact"));
                }

                bool mariaDb = false;
                // For the AlfaMySql driver, the whole statement, ORDER BY included, is wrapped as
                // the derived table TMP1.
                if(Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.AlfaMySql)
                {
                    mariaDb = true;
                }

                string query = "";
                // An empty SQL string leaves the value as an empty string. Lowering once here
                // gives the query and the row loop the same two values to compare.
                string teamsUserIdSql = AlfaSql.GetSqlString(Cntx.ModelSource.User.teamsInfo.TeamsUserId);
                string teamsUserId = "";
                if(!string.IsNullOrEmpty(teamsUserIdSql))
                {
                    teamsUserId = teamsUserIdSql.ToLower(); 
                }
                string userEmailSql = AlfaSql.GetSqlString(Cntx.ModelSource.User.EMail);
                string userEmailId = "";
                if(!string.IsNullOrEmpty(userEmailSql))
                {
                    userEmailId = userEmailSql.ToLower();
                }

                if (mariaDb)
                {   
                    query = "SELECT TMP1.* FROM ( \r\n";
                }

                query += "SELECT TM.* ";

                // RESPONSESTATUS is a scalar subquery that picks the user's response from the
                // attendee table, joined by A_REF to the meeting's REFSTR.
                query += ", (SELECT RESPONSESTATUS FROM " + TeamsManager.TEAMSMEETINGATTENDEES_TABLENAME + " A ";
                query += " WHERE A.A_REF = TM.REFSTR ";
                // The id goes through GetSqlString and is lowered. It is compared exactly with
                // the lowered attendee address.
                query += " AND ( LOWER(A.EMAIL) = '" + teamsUserId + "' ";
                // The e-mail alternative is added only when the user has an e-mail, in all three
                // places, so an empty address is never compared.
                if (!string.IsNullOrEmpty(Cntx.ModelSource.User.EMail))
                {
                    query += " OR LOWER(A.EMAIL) = '" + userEmailId + "' ";
                }
                query += " ) \r\n ";
                query += ") AS RESPONSESTATUS \r\n ";
                query += " FROM " + TeamsManager.TEAMSMEETING_TABLENAME + " TM \r\n ";
                query += " WHERE TM.STARTDATE >= " + AlfaSql.GetDateSql(startDate, Cntx.ModelSource.Alias.DatabaseDriver) + " ";
                query += " AND TM.ENDDATE < " + AlfaSql.GetDateSql(endDate, Cntx.ModelSource.Alias.DatabaseDriver) + " \r\n ";
                // A meeting is listed when the user organizes it, or attends it with no response
                // or any response other than declined. A declined attendee sees it only as its
                // organizer.
                query += " AND ( \r\n ";
                query += " ( LOWER(TM.ORGANIZER) = '" + teamsUserId + "' ";
                if (!string.IsNullOrEmpty(Cntx.ModelSource.User.EMail))
                {
                    query += " OR LOWER(TM.ORGANIZER) = '" + userEmailId + "' ";
                }
                query += " ) \r\n ";
                query += " OR EXISTS ( SELECT 1 FROM " + TeamsManager.TEAMSMEETINGATTENDEES_TABLENAME + " TMA WHERE TMA.A_REF = TM.REFSTR \r\n ";
                query += " AND ( LOWER(TMA.EMAIL) = '" + teamsUserId + "' ";
                if (!string.IsNullOrEmpty(Cntx.ModelSource.User.EMail))
                {
                    query += " OR LOWER(TMA.EMAIL) = '" + userEmailId + "' ";
                }
                query += " ) \r\n ";
                query += " AND ( TMA.RESPONSESTATUS IS NULL OR TMA.RESPONSESTATUS != 'declined' ) \r\n ";
                query += " ) \r\n ";
                query += " ) \r\n ";
                if (!string.IsNullOrEmpty(subject))
                {
                    query += " AND TM.MEETINGSUBJECT LIKE '" + subject + "' ";
                }

                // A bound view matches the base reference's string form exactly. The all-artifact
                // view applies the optional title pattern, then either an exact artifact reference
                // or a class prefix.
                if (!bReadAllArtifactMeetings)
                {
                    query += " AND TM.ARTIFACT = '" + anObject.BaseReference.ToString() + "' ";
                }
                else
                {

                    if (!string.IsNullOrEmpty(artifactTitle))
                    {
                        query += " AND TM.ARTIFACT LIKE '" + artifactTitle + "' ";
                    }

                    // An exact artifact reference takes precedence over the class name. The class
                    // filter appends -% to the class Id to match ARTIFACT values that start with
                    // that Id and a dash. When the class is not found, the pattern is a bare -,
                    // which has no wildcard and matches only an ARTIFACT equal to -.
                    if (!AlfaReference.IsNullOrEmpty(artifactRef))
                    {
                        query += " AND TM.ARTIFACT = '" + artifactRef.ToString() + "' ";
                    }
                    else if (!string.IsNullOrEmpty(artifactClassName))
                    {
                        AlfaClass artifactClass = Cntx.ModelSource.FindClassByName(artifactClassName);
                        string artifactClassReferenceToFind = "-";
                        if (artifactClass != null)
                        {
                            artifactClassReferenceToFind = artifactClass.Id.ToString() + "-%";
                        }
                        query += " AND TM.ARTIFACT LIKE '" + artifactClassReferenceToFind + "' ";
                    }
                }
                
                query += "ORDER BY TM.STARTDATE ASC ";

                if (mariaDb)
                {
                    query += " \r\n) TMP1  ";
                }

                // The loop keeps at most 300 rows. When r.Count comes back above 300, the caption
                // warns, and passing 301 here leaves room for that extra row.
                AlfaDataSet r = Cntx.ModelSource.GetDataSetSql(query, 300 + 1);

                int cnt = 0;
                // Caches each artifact's image so that rows sharing an artifact call GetRefImage
                // once. A null image is cached too, and those rows fall back to the reference
                // text.
                Dictionary<AlfaReference, AlfaRefImage> imageDict = new Dictionary<AlfaReference, AlfaRefImage>();
                for (int i = 0; i < r.Count; i++)
                {
                    if (i >= 300)
                    {
                        break;
                    }

                    ds.AddEmptyRow();
                    ds[ds.Count - 1].Reference = r.GetReference(i, "REFSTR");
                    ds.PutValue(ds.Count - 1, "MeetingTitle", r.GetString(i, "MEETINGSUBJECT"));
                    string organizer = r.GetString(i, "ORGANIZER");
                    ds.PutValue(ds.Count - 1, "Creator", organizer);
                    ds.PutValue(ds.Count - 1, "StartDate", r.GetDate(i, "STARTDATE"));
                    ds.PutValue(ds.Count - 1, "EndDate", r.GetDate(i, "ENDDATE"));

                    // Two stored status values get spaces before going to Tr.TranslateMM, and
                    // other values pass through as stored. With no stored response, the row shows
                    // Organizer when the organizer matches the user's Teams id or e-mail, and Not
                    // Responded otherwise.
                    string responseStatus = r.GetString(i, "RESPONSESTATUS");
                    if (!string.IsNullOrEmpty(responseStatus))
                    {
                        if (responseStatus == "NotResponded")
                        {
                            responseStatus = "Not Responded";
                        }
                        else if (responseStatus == "TentativelyAccepted")
                        {
                            responseStatus = "Tentatively Accepted";
                        }

                        ds.PutValue(ds.Count - 1, "ResponseStatus", Tr.TranslateMM(responseStatus));
                    }
                    else if (teamsUserId == organizer.ToLower() || userEmailId == organizer.ToLower())
                    {                        
                        ds.PutValue(ds.Count - 1, "ResponseStatus", Tr.TranslateMM("Organizer"));
                    }
                    else
                    {
                        ds.PutValue(ds.Count - 1, "ResponseStatus", Tr.TranslateMM("Not Responded"));
                    }

                    ds.PutValue(ds.Count - 1, "IsAllDay", r.GetBool(i, "ISALLDAY"));
                    // The creator category compares only the Teams id, not the e-mail.
                    // creator-or-organizer also accepts a CREATORUSER equal to the current user.
                    if (teamsUserId == organizer.ToLower())
                    {
                        ds[ds.Count - 1].AddCategory("creator");
                    }
                    else
                    {
                        ds[ds.Count - 1].AddCategory("not-creator");
                    }
                    AlfaReference creatorUserRef = r.GetReference(i, "CREATORUSER");
                    if (teamsUserId == organizer.ToLower() || (!AlfaReference.IsNullOrEmpty(creatorUserRef) && creatorUserRef == Cntx.ModelSource.User.Reference))
                    {
                        ds[ds.Count - 1].AddCategory("creator-or-organizer");
                    }
                    
                    if (bReadAllArtifactMeetings)
                    {
                        AlfaReference artifact = r.GetReference(i, "ARTIFACT");
                        if (!AlfaReference.IsNullOrEmpty(artifact))
                        {
                            AlfaRefImage refImage;
                            if (!imageDict.TryGetValue(artifact, out refImage))
                            {
                                refImage = Cntx.ModelSource.GetRefImage(artifact);
                                imageDict.Add(artifact, refImage);
                            }

                            if(refImage != null && !string.IsNullOrEmpty(refImage.Image))
                            {
                                ds.PutValue(ds.Count - 1, "Artifact", refImage.Image);
                            }
                            else
                            {
                                ds.PutValue(ds.Count - 1, "Artifact", artifact.ToString());
                            }
                        }
                    }
                    cnt++;
                }

                int count = ds.Count;
                string countStr = string.Format(SolTr.Translate("Records found: {0}."), count);
                // When more than 300 rows came back, the caption becomes a warning that names 300
                // and the count line is dropped. The date-default note is appended in either case.
                if (r.Count > 300)
                {

                    anObject.CaptionBarType = PrideRen.CaptionBarType.Warning;
                    anObject.CaptionBarString = string.Format(SolTr.Translate("The first {0} results are displayed."), 300);
                }
                else
                {
                    anObject.CaptionBarString = countStr;
                }
                
                if (!string.IsNullOrEmpty(info))
                {
                    anObject.CaptionBarString += " " + info;
                }

                anObject.DataSet = ds;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
    }
}
