/*
 * Drives an editor view that links a record to an MS Teams team and channel and manages the
 * record's Users list, answering the view events named in the AlfaMethod attributes. OnEnterView
 * must run first, because it sets the record instance, the baseline user list, the TeamsManager
 * and the new-record flag that every later handler reads. For an existing record it also loads and
 * locks the stored team and channel details. The control-data handlers fill the team and channel
 * pick lists and fields, and they cache names, descriptions, membership types, channel-creation
 * permissions and channel ownership in hashtables keyed by team or channel id. Those caches then
 * decide which fields are editable and whether users may be changed. OnExitView compares Users
 * with the baseline, adds the new users as relations and as team or channel members, or asks
 * TeamsManager to create a collaboration team.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Registered under the name EditorHandler. Its handlers share state through the fields below,
    /// so they depend on being called on the same object after OnEnterView.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class TCLBR_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// The record being edited, resolved from the view's base reference in OnEnterView. The
        /// Users list is read from it and written back to it directly.
        /// </summary>
        private AlfaInstance instance;
        /// <summary>
        /// Users as they were when the view was entered. The presentation marks users missing from
        /// it as new, OnExitView adds only the users missing from it, and it is written back
        /// whenever user editing is not allowed.
        /// </summary>
        private AlfaRefArray oldUsers = new AlfaRefArray();
        /// <summary>
        /// Set in OnEnterView from Cntx.IsInstanceNew. It switches the field handlers between
        /// choosing a team or channel and showing the stored one read-only.
        /// </summary>
        private bool bIsNewInstance;
        /// <summary>
        /// Team and channel names and descriptions read from Teams in OnEnterView for an existing
        /// record. They stay empty for a new record and are shown in the locked fields.
        /// </summary>
        private string oldTeamDescription = "";
        private string oldChannelDescription = "";
        private string oldChannelName = "";
        private string oldTeamName = "";
        /// <summary>
        /// Created in OnEnterView only after the Teams-enabled check passes. Until then it is null,
        /// and any handler that uses it fails inside its own try block.
        /// </summary>
        private TeamsManager tm;
        /// <summary>
        /// Non-null only when the view's activator is an AlfaTeamsCollaborationDesktop. OnEnterView
        /// then asks it for channel ownership instead of querying Teams.
        /// </summary>
        private AlfaTeamsCollaborationDesktop tcd;
        /// <summary>
        /// Per-team caches keyed by team id, filled only by GetTeamNameDescr. The two permission
        /// tables are set to false for each fetched team and then overwritten from its
        /// memberSettings.
        /// </summary>
        Hashtable teamNames = new Hashtable();
        Hashtable teamDescriptions = new Hashtable();
        Hashtable teamCreateChannel = new Hashtable();
        Hashtable teamCreatePrivateChannel = new Hashtable();

        /// <summary>
        /// Per-channel caches keyed by channel id. OnGetChannel fills names, descriptions and
        /// membership types for every listed channel, and OnEnterView also records the type of the
        /// stored channel. channelOwner is filled by OnEnterView and OnGetChannelDescription and
        /// read by IsChannelOwner.
        /// </summary>
        Hashtable channelNames = new Hashtable();
        Hashtable channelDescriptions = new Hashtable();
        Hashtable channelMembershipType = new Hashtable();
        Hashtable channelOwner = new Hashtable();
        /// <summary>
        /// An empty or "none" team id means a team still to be created, which counts as allowed.
        /// For an existing team the cached allowCreatePrivateChannels setting is used, and a team
        /// not yet fetched by GetTeamNameDescr counts as not allowed.
        /// </summary>
        private bool CanCreatePrivateChannel(string teamId)
        {
            if (IsTeamsIdEmpty(teamId))
                return true;
            if (teamCreatePrivateChannel.ContainsKey(teamId))
                return (bool)teamCreatePrivateChannel[teamId];
            return false;
        }

        /// <summary>
        /// Same rule as CanCreatePrivateChannel, applied to the allowCreateUpdateChannels setting.
        /// Only GetTeamNameDescr fills this cache, so this returns false for a team whose details
        /// were never resolved, for instance one that OnGetTeams has not listed.
        /// </summary>
        private bool CanCreateUpdateChannel(string teamId)
        {
            if (IsTeamsIdEmpty(teamId))
                return true;
            if (teamCreateChannel.ContainsKey(teamId))
                return (bool)teamCreateChannel[teamId];
            return false;
        }

        /// <summary>
        /// "none" is the value the pick lists store for their Create new entries. Both it and an
        /// empty value therefore mean that no existing team or channel is selected.
        /// </summary>
        private bool IsTeamsIdEmpty(string id)
        {
            return string.IsNullOrEmpty(id) || id == "none";
        }

        /// <summary>
        /// Resolves a team's display name and description, fetching them once and caching them
        /// together with the team's channel-creation permissions. A cached non-empty name is
        /// returned with the cached description and no call is made. For an empty or "none" id both
        /// outputs are empty strings.
        /// </summary>
        private void GetTeamNameDescr(string teamId, out string name, out string description)
        {
            name = "";
            description = "";
            if (IsTeamsIdEmpty(teamId))
                return;

            // Any failure is swallowed. Outputs and caches keep whatever was set before the
            // failure, so a team can end up with a cached name but without cached permissions.
            try
            {
                // On a cache miss, the "as string" cast leaves the outputs null rather than empty.
                // They stay null if the fetch below returns nothing.
                name = teamNames[teamId] as string;
                description = teamDescriptions[teamId] as string;
                // An empty name, including one cached as empty, causes the team to be fetched
                // again.
                if (string.IsNullOrEmpty(name))
                {
                    // The returned string is read field by field with GetDictionaryValue. An empty
                    // result leaves the outputs and caches untouched.
                    string value = tm.GetTeamDisplayName(teamId, true);
                    if (!string.IsNullOrEmpty(value))
                    {
                        name = tm.GetDictionaryValue(value, "displayName");
                        teamNames[teamId] = name;
                        description = tm.GetDictionaryValue(value, "description");
                        teamDescriptions[teamId] = description;
                        Dictionary<string, object> dicValue = tm.GetDictionaryValueAsDictionary(value, "memberSettings");
                        // Both permissions are stored as false before memberSettings is read, so
                        // an absent or null setting leaves the team unable to create channels. For
                        // example, memberSettings holding only allowCreateUpdateChannels=true
                        // caches true and false.
                        teamCreateChannel[teamId] = false;
                        teamCreatePrivateChannel[teamId] = false;
                        if (dicValue.TryGetValue("allowCreateUpdateChannels", out object allowCreateUpdateChannels) && allowCreateUpdateChannels != null)
                        {
                            teamCreateChannel[teamId] = (bool)allowCreateUpdateChannels;
                        }
                        if (dicValue.TryGetValue("allowCreatePrivateChannels", out object allowCreatePrivateChannels) && allowCreatePrivateChannels != null)
                        {
                            teamCreatePrivateChannel[teamId] = (bool)allowCreatePrivateChannels;
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Initializes the shared state that every other handler depends on. For an existing record
        /// it also loads the stored team and channel from Teams into the record and locks the
        /// identifying fields. Any exception, including the Teams-disabled one, ends up in the
        /// view's error state, and the steps after it are skipped.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                tcd = aView.Activator as AlfaTeamsCollaborationDesktop;
                // The message control is cleared first. It gets a caption again below only when
                // the team or channel cannot be loaded.
                IAlfaControl iaControl = aView.FindControl("StaticTextMessage");
                if (iaControl != null)
                {
                    iaControl.Data = "";
                    iaControl.Caption = "";
                }
                instance = Cntx.GetInstance(aView.BaseReference);
                // Baseline for detecting added users, taken before anything in this view can
                // change the Users list.
                oldUsers = new AlfaRefArray(Cntx.GetRefArrayValue(instance, "Users"));
                string teamId = Cntx.GetStrValue(aView.BaseReference, "TeamsTeamID");
                string channelId = Cntx.GetStrValue(aView.BaseReference, "TeamsChannelID");

                // This check runs before TeamsManager is created, so with Teams disabled tm is not
                // assigned and the exception goes to the catch at the end.
                var config = AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(Cntx.ModelSource);
                if (!config.TeamsCollaborationEnabled)
                {
                    throw new Exception(SolTr.Translate("Teams functionality is not enabled."));
                }

                tm = new TeamsManager(Cntx.ModelSource);
                bIsNewInstance = Cntx.IsInstanceNew(aView.BaseReference);
                // For a new record nothing is loaded. The fields stay editable and are filled by
                // the control-data handlers.
                if (!bIsNewInstance)
                {
                    // Stays false unless both ids are set and the channel lookup finishes without
                    // an exception. A false value disables every control in the view below.
                    bool bChannelFound = false;
                    bool isPrivateChannel = false;
                    try
                    {
                        if (!IsTeamsIdEmpty(teamId))
                        {
                            // As a side effect this caches the team's channel permissions, which
                            // CanCreateUpdateChannel and CanCreatePrivateChannel read later.
                            GetTeamNameDescr(teamId, out oldTeamName, out oldTeamDescription);
                            if (!string.IsNullOrEmpty(oldTeamDescription))
                            {
                                Cntx.PutValue(aView.BaseReference, "TeamDescription", oldTeamDescription);
                            }
                            else
                            {
                                Cntx.ClearValue(aView.BaseReference, "TeamDescription");
                            }

                            if (!string.IsNullOrEmpty(oldTeamName))
                            {
                                Cntx.PutValue(aView.BaseReference, "TeamDisplayName", oldTeamName);
                            }
                            else
                            {
                                Cntx.ClearValue(aView.BaseReference, "TeamDisplayName");
                            }

                            if (!IsTeamsIdEmpty(channelId))
                            {
                                // A membershipType of "private" sets IsPrivateChannel and any
                                // other value clears it. The type is cached so that
                                // CanEditChannelMembers can recognize a private channel.
                                string channel = tm.GetChannel(teamId, channelId, true);
                                string membershipType = tm.GetDictionaryValue(channel, "membershipType");
                                isPrivateChannel = membershipType == "private";
                                channelMembershipType[channelId] = membershipType;
                                Cntx.PutValue(aView.BaseReference, "IsPrivateChannel", isPrivateChannel);
                                oldChannelName = tm.GetDictionaryValue(channel, "displayName");
                                if (!string.IsNullOrEmpty(oldChannelName))
                                {
                                    Cntx.PutValue(aView.BaseReference, "ChannelDisplayName", oldChannelName);
                                }
                                else
                                {
                                    Cntx.ClearValue(aView.BaseReference, "ChannelDisplayName");
                                }

                                oldChannelDescription = tm.GetDictionaryValue(channel, "description");
                                if (!string.IsNullOrEmpty(oldChannelDescription))
                                {
                                    Cntx.PutValue(aView.BaseReference, "ChannelDescription", oldChannelDescription);
                                }
                                else
                                {
                                    Cntx.ClearValue(aView.BaseReference, "ChannelDescription");
                                }


                                bChannelFound = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Lookup failures are only logged. The user sees the access message below
                        // instead of an error.
                        LogHelper.WriteDebug(LogSubjects.Error, ex.Message);
                    }
                    if (!bChannelFound)
                    {
                        if (iaControl != null)
                        {
                            iaControl.Caption = SolTr.Translate("The current user is not allowed to access the current MS Team/Channel.");
                        }
                        aView.EnableAllControls(false);
                    }
                    // The name field is locked for every existing record, whether or not the
                    // channel was found.
                    IAlfaControl ctrl1 = aView.FindControl("edtName");
                    if (ctrl1 != null)
                    {
                        ctrl1.Enabled = false;
                    }

                    // Owner status matters only for a private channel, and a standard channel is
                    // cached as false. IsChannelOwner reads this result, and it gates both user
                    // editing and adding channel members on exit.
                    if (isPrivateChannel)
                    {
                        bool isChanOwner = false;
                        // The collaboration desktop answers directly when present. Otherwise a
                        // non-empty result from an owner-role membership query means the current
                        // user owns the channel.
                        if (tcd != null)
                        {
                            isChanOwner = tcd.IsUserChannelOwner();
                        }
                        else
                        {
                            string owner = tm.IsUserInChannel((string)teamId, channelId, Cntx.ModelSource.User.Reference, "owner");
                            isChanOwner = !String.IsNullOrEmpty(owner);
                        }
                        channelOwner[channelId] = isChanOwner;
                    }
                    else
                    {
                        channelOwner[channelId] = false;
                    }
                    // The team and channel fields, the ids and the privacy flag are locked and
                    // show the values loaded above. An existing record therefore cannot be moved
                    // to another team or channel here.
                    ctrl1 = aView.FindControlByProperty("ChannelDescription");
                    if (ctrl1 != null)
                    {
                        ctrl1.Enabled = false;
                        ctrl1.Data = oldChannelDescription;
                    }

                    ctrl1 = aView.FindControlByProperty("ChannelDisplayName");
                    if (ctrl1 != null)
                    {
                        ctrl1.Enabled = false;
                        ctrl1.Data = oldChannelName;
                    }

                    ctrl1 = aView.FindControlByProperty("TeamDescription");
                    if (ctrl1 != null)
                    {
                        ctrl1.Enabled = false;
                        ctrl1.Data = oldTeamDescription;
                    }

                    ctrl1 = aView.FindControlByProperty("TeamDisplayName");
                    if (ctrl1 != null)
                    {
                        ctrl1.Enabled = false;
                        ctrl1.Data = oldTeamName;
                    }

                    ctrl1 = aView.FindControl("TeamID");
                    if (ctrl1 != null)
                    {
                        ctrl1.Enabled = false;
                    }
                    ctrl1 = aView.FindControl("ChannelID");
                    if (ctrl1 != null)
                    {
                        ctrl1.Enabled = false;
                    }
                    ctrl1 = aView.FindControl("IsPrivateChannel");
                    if (ctrl1 != null)
                    {
                        ctrl1.Enabled = false;
                    }

                    // The user list is hidden as well as disabled when editing is not allowed, for
                    // example in a private channel the current user does not own.
                    if (!CanEditUsers(aView))
                    {
                        IAlfaControl iaControl1 = aView.FindControl("poUsers");
                        if (iaControl1 != null)
                        {
                            iaControl1.Enabled = false;
                            iaControl1.Visible = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Users may be changed unless the channel is private and the current user is not its
        /// owner. A stored id is checked against the cached membership type, and a type that was
        /// never cached counts as not private. For example, a channel cached as "private" with
        /// channelOwner false gives false.
        /// </summary>
        private bool CanEditChannelMembers(IAlfaView aView)
        {
            string channelId = Cntx.GetStrValue(aView.BaseReference, "TeamsChannelID");
            // The "none" id also takes this branch, and because it has no cached type it yields
            // true.
            if (!string.IsNullOrEmpty(channelId))
                return (channelMembershipType[channelId] == null || (string)channelMembershipType[channelId] != "private") || IsChannelOwner(channelId, aView.BaseReference);
            // Reached only for an empty id. IsChannelOwner then returns the IsPrivateChannel flag
            // itself, so this expression is true whether the flag is set or not.
            return !Cntx.GetBoolValue(aView.BaseReference, "IsPrivateChannel") || IsChannelOwner(channelId, aView.BaseReference);
        }

        /// <summary>
        /// Combines the configured availability of the Teams members button with the channel-owner
        /// rule. Both must allow editing.
        /// </summary>
        private bool CanEditUsers(IAlfaView aView)
        {
            return tm.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.TeamsMembers)
                && CanEditChannelMembers(aView);
        }

        /// <summary>
        /// Builds the user list shown in the editor and sets which user buttons are enabled. Both
        /// add buttons are hidden first, then one is shown: AddUsers when the configuration lets
        /// all users be read, AddUsersWithId otherwise.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetSqlDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaButton button = anObject.Buttons.FindByName("AddUsers");
                AlfaButton buttonWithId = anObject.Buttons.FindByName("AddUsersWithId");

                if (buttonWithId != null)
                {
                    buttonWithId.Visible = false;
                }
                if (button != null)
                {
                    button.Visible = false;
                }

                if (tm.ActiveConfigInfo.UserReadAllEnabled)
                {
                    if (buttonWithId != null)
                    {
                        buttonWithId.Visible = false;
                    }
                    if (button != null)
                    {
                        button.Visible = true;
                    }
                }
                else
                {
                    if (button != null)
                    {
                        button.Visible = false;
                    }
                    if (buttonWithId != null)
                    {
                        buttonWithId.Visible = true;
                    }
                }
                // When editing is not allowed, any pending change to Users is undone by restoring
                // the baseline. All three user buttons are disabled and no data set is assigned.
                if (!CanEditUsers(anObject.View))
                {
                    Cntx.PutValue(instance, "Users", oldUsers);
                    anObject.EnableButton("AddUsers", false);
                    anObject.EnableButton("RemoveUsers", false);
                    anObject.EnableButton("AddUsersWithId", false);
                    return;
                }
                // Only the add button shown above is enabled, so the hidden one stays disabled.
                if (tm.ActiveConfigInfo.UserReadAllEnabled)
                {
                    anObject.EnableButton("AddUsers", true);
                }
                else
                {
                    anObject.EnableButton("AddUsersWithId", true);
                }

                anObject.EnableButton("RemoveUsers", true);
                AlfaRefArray aArray = Cntx.GetRefArrayValue(instance, "Users");

                // An empty Users list leaves the presentation's data set untouched.
                if (aArray.Count > 0)
                {
                    AlfaClass aClass = Cntx.ModelSource.FindClassByName("Person");
                    // Reads only the Person rows whose reference string is in Users. The column
                    // captions are the translated property captions of the Person class.
                    AlfaSql asql = new AlfaSql("Person", "FirstName,Name,EMail,Phone", "FirstName,Name,EMail");
                    asql.Where = AlfaSql.GetAQLStatement_IN("REFSTR", aArray);
                    AlfaCore.AlfaDataSet aSet = Cntx.GetDataSet(asql);
                    aSet.Info = new AlfaDataSetInfo();
                    aSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("FirstName", true)), aSet.GetColIndex("FirstName"));
                    aSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("Name", true)), aSet.GetColIndex("Name"));
                    aSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("EMail", true)), aSet.GetColIndex("EMail"));
                    aSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("Phone", true)), aSet.GetColIndex("Phone"));
                    // Rows missing from the baseline get the category "new", which covers every
                    // user added through OnAddUser since the view was entered.
                    for (int i = 0; i < aSet.Count; i++)
                    {
                        if (oldUsers == null || !oldUsers.Contains(aSet[i].Reference))
                        {
                            aSet[i].Category = "new";
                        }

                    }
                    anObject.DataSet = aSet;
                }
            }
            catch (Exception ex)
            {
                // Errors here go to the caption bar rather than to the view error state.
                anObject.CaptionBarException = ex;
            }
        }

        /// <summary>
        /// Adds the selected users to Users, keeping only those whose user record has a Teams user
        /// id. Users without one are skipped with no message. The list is written straight to the
        /// record, and OnExitView later compares it with the baseline.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnAddInstance")]
        public void OnAddUser(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaRefArray aArray = Cntx.GetRefArrayValue(instance, "Users");

                for (int i = 0; i < anInfo.RefBlock.Count; i++)
                {
                    if (!string.IsNullOrEmpty(Cntx.ModelSource.UserManager.ReadUser(anInfo.RefBlock[i]).teamsInfo.TeamsUserId))//Teams => the selected user has teams account
                    {
                        aArray.Adjoin(anInfo.RefBlock[i]);
                    }
                }
                instance.PutValue("Users", new AlfaRefCValue(aArray));
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Removes the single selected reference from Users. OnExitView makes Teams calls only for
        /// added users, so a removal changes only the record's list.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnDetachInstance")]
        public void OnRemoveUser(AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                AlfaRefArray aArray = Cntx.GetRefArrayValue(instance, "Users");
                aArray.Remove(anInfo.Reference);
                instance.PutValue("Users", new AlfaRefCValue(aArray));
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Fills the team pick list. An editable control gets an optional Create new entry followed
        /// by the configured teams sorted by display name. A locked control shows only the stored
        /// id.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTeams(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Any failure is swallowed, and the control's data set is then not assigned by this
            // call.
            try
            {
                string teamId = Cntx.GetStrValue(aView.BaseReference, "TeamsTeamID");

                AlfaCore.AlfaDataSet dataSet = new AlfaCore.AlfaDataSet("Name");
                if (aCtrl.Enabled)
                {
                    // The Create new entry carries "none" as both value and tag. When no team is
                    // stored yet it is selected and "none" is written, so a new record defaults to
                    // creating a team.
                    if (tm.ActiveConfigInfo.TeamsGroupSettingsConfig.CanCreateGroup)
                    {
                        AlfaCore.AlfaDataSetRow newRow = dataSet.AddEmptyRow();
                        AlfaStrValue aValue = new AlfaStrValue("none", SolTr.Translate("Create new Group/Team"));
                        newRow.Values[0].Set(aValue);
                        newRow.Tag = "none";
                        if (IsTeamsIdEmpty(teamId))
                        {
                            newRow.IsSelected = true;
                            Cntx.PutValue(aView.BaseReference, "TeamsTeamID", "none");
                        }
                    }
                    // Teams are collected in a separate set so that sorting cannot move the Create
                    // new row, which must stay first.
                    AlfaCore.AlfaDataSet sortedSet = new AlfaCore.AlfaDataSet("Name", "Name");
                    for (int i = 0; i < tm.ActiveConfigInfo.availableTeams.Count; i++)
                    {
                        string teamIdA = tm.ActiveConfigInfo.availableTeams[i].ID;
                        if (!string.IsNullOrEmpty(teamIdA))
                        {
                            try
                            {
                                string teamName = "";
                                string teamDescription = "";
                                // Resolving each team here also fills the permission caches that
                                // OnGetChannel uses. A team whose name cannot be resolved is left
                                // out of the list.
                                GetTeamNameDescr(teamIdA, out teamName, out teamDescription);
                                if (!string.IsNullOrEmpty(teamName))
                                {
                                    AlfaCore.AlfaDataSetRow newRow = sortedSet.AddEmptyRow();
                                    newRow.Tag = teamIdA;
                                    AlfaStrValue aValue = new AlfaStrValue(teamIdA, teamName);
                                    newRow.Values[0].Set(aValue);
                                    if (teamId == teamIdA)
                                    {
                                        newRow.IsSelected = true;
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                    sortedSet.SortByColumn("Name");
                    for (int i = 0; i < sortedSet.Count; i++)
                    {
                        AlfaCore.AlfaDataSetRow r = dataSet.AddEmptyRow();
                        r.Values[0].Set(sortedSet[i].Values[0]);
                        r.Tag = sortedSet[i].Tag;
                        r.IsSelected = sortedSet[i].IsSelected;
                    }
                }
                else
                {
                    // A locked control shows the raw team id as both value and caption.
                    AlfaCore.AlfaDataSetRow r = dataSet.AddEmptyRow();
                    r.Tag = teamId;
                    AlfaStrValue aValue = new AlfaStrValue(teamId, teamId);
                    r.Values[0].Set(aValue);
                    r.IsSelected = true;
                }
                aCtrl.DataSet = dataSet;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Fills the channel pick list for the selected team. It caches each listed channel's name,
        /// description and membership type for the channel field handlers and
        /// CanEditChannelMembers. A locked control shows only the stored channel id.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetChannel(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string channelId = Cntx.GetStrValue(aView.BaseReference, "TeamsChannelID");

                AlfaCore.AlfaDataSet dataSet = new AlfaCore.AlfaDataSet("Name");
                if (aCtrl.Enabled)
                {
                    string teamId = Cntx.GetStrValue(aView.BaseReference, "TeamsTeamID");
                    // A new or missing team can only get a new channel. The Create new entry is
                    // then the only row, and "none" is stored as the channel id.
                    if (IsTeamsIdEmpty(teamId))
                    {
                        AlfaCore.AlfaDataSetRow newRow = dataSet.AddEmptyRow();
                        AlfaStrValue aValue = new AlfaStrValue("none", SolTr.Translate("Create new MS Teams channel"));
                        newRow.Values[0].Set(aValue);
                        newRow.Tag = "none";
                        newRow.IsSelected = true;
                        Cntx.PutValue(aView.BaseReference, "TeamsChannelID", "none");
                    }
                    else
                    {
                        // "Create new" is listed first. It is selected and written back only when
                        // the stored id matches none of the team's channels further down.
                        if (CanCreateUpdateChannel(teamId))
                        {
                            AlfaCore.AlfaDataSetRow newRow = dataSet.AddEmptyRow();
                            AlfaStrValue aValue = new AlfaStrValue("none", SolTr.Translate("Create new MS Teams channel"));
                            newRow.Values[0].Set(aValue);
                            newRow.Tag = "none";
                        }

                        bool bChannelListed = false;
                        AlfaCore.AlfaDataSet sortedSet = new AlfaCore.AlfaDataSet("Name", "Name");
                        // A null result leaves only the Create new row, if that row was added.
                        var chansRetVal = tm.GetTeamChannels(teamId);
                        if (chansRetVal != null)
                        {
                            for (int i = 0; i < chansRetVal.Count; i++)
                            {
                                Dictionary<string, object> channel = (Dictionary<string, object>)chansRetVal[i];
                                // Entries without an id are skipped. Entries without a display
                                // name are skipped inside the try and are not cached.
                                if (channel.TryGetValue("id", out object id) && id != null)
                                {
                                    string channelIdA = (string)id;
                                    try
                                    {

                                        if (!channel.TryGetValue("displayName", out object displayName) || displayName == null)
                                            continue;
                                        string channelName = (string)displayName;

                                        string channelDescr = "";
                                        if (channel.TryGetValue("description", out object description) && description != null)
                                        {
                                            channelDescr = (string)description;
                                        }
                                        AlfaCore.AlfaDataSetRow newRow = sortedSet.AddEmptyRow();
                                        newRow.Tag = channelIdA;
                                        AlfaStrValue aValue = new AlfaStrValue(channelIdA, channelName);
                                        newRow.Values[0].Set(aValue);
                                        if (channelId == channelIdA)
                                        {
                                            newRow.IsSelected = true;
                                            bChannelListed = true;
                                        }

                                        string membershipType = "";
                                        if (channel.TryGetValue("membershipType", out object mbershipType) && mbershipType != null)
                                        {
                                            membershipType = (string)mbershipType;
                                        }
                                        // Cached for every listed channel, not just the selected
                                        // one, so the field handlers can read the details of
                                        // whichever channel is chosen later.
                                        channelNames[channelIdA] = channelName;
                                        channelDescriptions[channelIdA] = channelDescr;
                                        channelMembershipType[channelIdA] = membershipType;
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                        }
                        sortedSet.SortByColumn("Name");
                        for (int i = 0; i < sortedSet.Count; i++)
                        {
                            AlfaCore.AlfaDataSetRow r = dataSet.AddEmptyRow();
                            r.Values[0].Set(sortedSet[i].Values[0]);
                            r.Tag = sortedSet[i].Tag;
                            r.IsSelected = sortedSet[i].IsSelected;
                        }
                        // Row 0 is the Create new row here, because the same
                        // CanCreateUpdateChannel test added it above. For example, a stored id "x"
                        // that is missing from the team's channels switches to Create new and
                        // stores "none". If the team forbids creating channels, nothing is
                        // selected and "x" is kept.
                        if (!bChannelListed && CanCreateUpdateChannel(teamId))
                        {
                            dataSet[0].IsSelected = true;
                            Cntx.PutValue(aView.BaseReference, "TeamsChannelID", "none");
                        }
                    }
                }
                else
                {
                    AlfaCore.AlfaDataSetRow r = dataSet.AddEmptyRow();
                    r.Tag = channelId;
                    AlfaStrValue aValue = new AlfaStrValue(channelId, channelId);
                    r.Values[0].Set(aValue);
                    r.IsSelected = true;
                }

                aCtrl.DataSet = dataSet;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Shows and keeps the IsPrivateChannel flag. For a new record the flag follows the cached
        /// membership type of a chosen existing channel. The control is editable only when a new
        /// channel is to be created in a team that allows private channels, or in a new team.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetChannelMembership(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                bool isPrivate = Cntx.GetBoolValue(aView.BaseReference, "IsPrivateChannel");

                if (bIsNewInstance)
                {
                    string channelId = Cntx.GetStrValue(aView.BaseReference, "TeamsChannelID");
                    string teamId = Cntx.GetStrValue(aView.BaseReference, "TeamsTeamID");
                    // A channel whose type was never cached keeps the flag already on the record.
                    if (!IsTeamsIdEmpty(channelId) && channelMembershipType.Contains(channelId))
                        isPrivate = (string)channelMembershipType[channelId] == "private";
                    aCtrl.Enabled = IsTeamsIdEmpty(channelId) && CanCreatePrivateChannel(teamId);
                    Cntx.PutValue(aView.BaseReference, "IsPrivateChannel", isPrivate);
                }
                if (isPrivate)
                {
                    aCtrl.Data = "true";
                }
                else
                {
                    aCtrl.Data = "false";
                }
                // For an existing record this writes back, unchanged, the flag that OnEnterView
                // loaded.
                Cntx.PutValue(aView.BaseReference, "IsPrivateChannel", isPrivate);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Shows the channel description. An existing record gets the one loaded on entry; a new
        /// record gets the cached description of the chosen channel read-only, or an editable field
        /// when a new channel is to be created. It also records, once per channel, whether the
        /// current user owns it, which IsChannelOwner relies on for a new record.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetChannelDescription(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (!bIsNewInstance)
                {
                    aCtrl.Data = oldChannelDescription;
                }
                else
                {
                    aCtrl.Enabled = true;
                    string channelId = Cntx.GetStrValue(aView.BaseReference, "TeamsChannelID");
                    if (!IsTeamsIdEmpty(channelId))
                    {
                        aCtrl.Enabled = false;
                        if (channelDescriptions.Contains(channelId))
                            aCtrl.Data = (string)channelDescriptions[channelId];
                        string teamId = Cntx.GetStrValue(aView.BaseReference, "TeamsTeamID");
                        // The ContainsKey check limits the ownership query to one Teams call per
                        // channel for this handler object.
                        if (!IsTeamsIdEmpty(teamId) && !channelOwner.ContainsKey(channelId))
                        {
                            bool isPrivateChannel = false;
                            // A cached "private" type decides. Otherwise the record's
                            // IsPrivateChannel flag is used, for example for a channel that
                            // OnGetChannel did not cache.
                            if (channelMembershipType[channelId] != null && (string)channelMembershipType[channelId] == "private")
                            {
                                isPrivateChannel = true;
                            }
                            else
                            {
                                isPrivateChannel = Cntx.GetBoolValue(aView.BaseReference, "IsPrivateChannel");
                            }
                            if (isPrivateChannel)
                            {
                                bool isChanOwner = false;
                                string owner = tm.IsUserInChannel((string)teamId, channelId, Cntx.ModelSource.User.Reference, "owner");
                                isChanOwner = !String.IsNullOrEmpty(owner);
                                channelOwner[channelId] = isChanOwner;
                            }
                            else
                            {
                                channelOwner[channelId] = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Follows the same pattern as the description field. An existing record gets the name
        /// loaded on entry. A new record gets an editable field only for a new channel, and the
        /// cached name when the stored id has one.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetChannelDisplayName(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (!bIsNewInstance)
                {
                    aCtrl.Data = oldChannelName;
                }
                else
                {
                    aCtrl.Enabled = true;
                    string channelId = Cntx.GetStrValue(aView.BaseReference, "TeamsChannelID");
                    if (!IsTeamsIdEmpty(channelId))
                    {
                        aCtrl.Enabled = false;
                    }
                    if (channelNames.Contains(channelId))
                        aCtrl.Data = (string)channelNames[channelId];
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The field starts editable for a new record and shows the loaded description for an
        /// existing one. In both cases a selected existing team overrides it with that team's
        /// description and locks it, so only a new team's description can be typed.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTeamDescription(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {

                if (bIsNewInstance)
                {
                    aCtrl.Enabled = true;
                }
                else
                {
                    aCtrl.Data = oldTeamDescription;
                }

                string teamId = Cntx.GetStrValue(aView.BaseReference, "TeamsTeamID");

                if (!IsTeamsIdEmpty(teamId))
                {
                    string teamName, teamDescription;
                    GetTeamNameDescr(teamId, out teamName, out teamDescription);
                    aCtrl.Data = teamDescription;
                    aCtrl.Enabled = false;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Same rule as OnGetTeamDescription, applied to the team's display name.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTeamDisplayName(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {

                if (bIsNewInstance)
                {
                    aCtrl.Enabled = true;
                }
                else
                {
                    aCtrl.Data = oldTeamName;
                }

                string teamId = Cntx.GetStrValue(aView.BaseReference, "TeamsTeamID");

                if (!IsTeamsIdEmpty(teamId))
                {
                    string teamName, teamDescription;
                    GetTeamNameDescr(teamId, out teamName, out teamDescription);
                    aCtrl.Data = teamName;
                    aCtrl.Enabled = false;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Applies the edit when bRes is true; when it is false nothing is written. It fills a
        /// missing group id from the team id and turns users added since entry into relations and
        /// Teams memberships. For a new record it either joins the chosen existing team and channel
        /// or creates a collaboration team.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                if (bRes == false)
                {
                    return;
                }
                string teamId = Cntx.GetStrValue(aView.BaseReference, "TeamsTeamID");
                string channelId = Cntx.GetStrValue(aView.BaseReference, "TeamsChannelID");
                string groupId = Cntx.GetStrValue(aView.BaseReference, "TeamsGroupID");
                // Example: an empty TeamsGroupID with TeamsTeamID "t1" stores "t1" as the group
                // id. A "none" team leaves the group id as it is.
                if (IsTeamsIdEmpty(groupId) && !IsTeamsIdEmpty(teamId))
                {
                    groupId = teamId;
                    Cntx.PutValue(aView.BaseReference, "TeamsGroupID", groupId);

                }
                bool bCanEditMembers = CanEditUsers(aView);
                bool bCanCreateTeam = tm.ActiveConfigInfo.TeamsGroupSettingsConfig.CanCreateGroup;

                AlfaRefArray addedUsers = new AlfaRefArray();
                // Only users missing from the baseline are related and collected for Teams. When
                // editing is not allowed the list is reset and addedUsers stays empty, so no Teams
                // members are added below.
                if (bCanEditMembers)
                {
                    AlfaRefArray aArray = Cntx.GetRefArrayValue(instance, "Users");
                    for (int i = 0; i < aArray.Count; i++)
                    {
                        QuanoLix.AlfaReference inst = aArray[i];
                        if (!oldUsers.Contains(inst))
                        {
                            Cntx.AddRelation(aView.BaseReference, "Users", inst);
                            addedUsers.Add(inst);
                        }
                    }
                }
                else
                {
                    Cntx.PutValue(instance, "Users", oldUsers);
                }
                bool isPrivateChannel = Cntx.GetBoolValue(aView.BaseReference, "IsPrivateChannel");
                //New instance
                if (bIsNewInstance)
                {
                    // Creation is skipped only when both an existing team and an existing channel
                    // are chosen. With an existing team but a "none" channel, users are added to
                    // the team first and the create call follows.
                    bool bCreateTeam = true;
                    if (!IsTeamsIdEmpty(teamId))
                    {
                        AddUsersToTeam(addedUsers, teamId);
                        if (!IsTeamsIdEmpty(channelId))
                        {
                            AddUsersToChannel(addedUsers, teamId, channelId, aView.BaseReference);
                            bCreateTeam = false;
                        }
                    }
                    if (bCreateTeam)
                    {
                        tm.CreateCollaborationTeam(aView.BaseReference);
                    }
                }
                else
                {
                    // An existing record always targets its stored team and channel. Both helpers
                    // do nothing when there are no added users.
                    AddUsersToTeam(addedUsers, teamId);
                    AddUsersToChannel(addedUsers, teamId, channelId, aView.BaseReference);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Adds members to the channel only when there are new users, the record is flagged private
        /// and IsChannelOwner confirms the current user owns the channel. In every other case
        /// nothing is sent. Failures reach the caller's error handling.
        /// </summary>
        private void AddUsersToChannel(AlfaRefArray addedUsers, string teamId, string channelId, AlfaReference aRef)
        {
            if (addedUsers.Count > 0 && Cntx.GetBoolValue(aRef, "IsPrivateChannel"))
            {
                if (IsChannelOwner(channelId, aRef))
                {
                    try
                    {
                        tm.AddChannelMembers(teamId, channelId, addedUsers);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the new users to the team with the member role. An empty list makes no call.
        /// </summary>
        private void AddUsersToTeam(AlfaRefArray addedUsers, string teamId)
        {
            if (addedUsers.Count > 0)
            {
                tm.AddTeamMembers(teamId, addedUsers, "member");
            }
        }

        /// <summary>
        /// For an empty or "none" channel id the answer is the record's IsPrivateChannel flag. For
        /// a real id it is the cached ownership, and false when neither OnEnterView nor
        /// OnGetChannelDescription has cached it, for example for a private channel chosen while
        /// the description field was never populated.
        /// </summary>
        public bool IsChannelOwner(string channelId, AlfaReference aRef)
        {
            if (IsTeamsIdEmpty(channelId))
                return Cntx.GetBoolValue(aRef, "IsPrivateChannel");
            else
            {
                if (channelOwner.ContainsKey(channelId))
                    return (bool)channelOwner[channelId];
            }
            return false;
        }
    }
}
