/*
 * Edits a message's three recipient lists, TO_USERS, TO_PROFILES and TO_USER_GROUPS, on the
 * instance loaded at view entry. OnEnterView must run first: it loads the shared instance,
 * snapshots each list and shows ACTIVE or the START_DATE/END_DATE pair depending on
 * IS_TIMED_MESSAGE. The add and detach handlers change only the instance's in-memory values, and
 * the three grid handlers read those values back, so unsaved edits are visible. On a confirmed
 * exit, OnExitView compares each final list with its snapshot and writes the differences as
 * relations on the view's base reference.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class BCMSG_EditorHandler : AlfaExecutable
  {
    /// <summary>
    /// Loaded in OnEnterView. Every grid, add, detach and exit handler reads or writes the
    /// recipient lists through this instance rather than through the stored relations.
    /// </summary>
    AlfaInstance instance;
    /// <summary>
    /// The three lists as they were at view entry. OnExitView compares the final lists against them
    /// to decide which relations to add and which to remove.
    /// </summary>
    AlfaRefArray oldUsers = new AlfaRefArray();
    AlfaRefArray oldUserProfiles = new AlfaRefArray();
    AlfaRefArray oldUserGroups = new AlfaRefArray();
    bool bIsTimedMessage;

    public BCMSG_EditorHandler() { }
    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        instance = (AlfaInstance)Cntx.GetInstance(aView.BaseReference);
        oldUsers = new AlfaRefArray(Cntx.GetRefArrayValue(instance, "TO_USERS"));
        oldUserProfiles = new AlfaRefArray(Cntx.GetRefArrayValue(instance, "TO_PROFILES"));
        oldUserGroups = new AlfaRefArray(Cntx.GetRefArrayValue(instance, "TO_USER_GROUPS"));
        // A timed message hides ACTIVE and shows the start and end dates; a non-timed one does the
        // reverse. Controls not found on the view are skipped.
        bIsTimedMessage = (bool)Cntx.GetBoolValue(instance.Reference, "IS_TIMED_MESSAGE");
        AlfaControl ctrl = (AlfaControl)aView.FindControlByProperty("ACTIVE");
        if (ctrl != null)
          ctrl.Visible = !bIsTimedMessage;
        ctrl = (AlfaControl)aView.FindControlByProperty("START_DATE");
        if (ctrl != null)
          ctrl.Visible = bIsTimedMessage;
        ctrl = (AlfaControl)aView.FindControlByProperty("END_DATE");
        if (ctrl != null)
          ctrl.Visible = bIsTimedMessage;
      }
      catch (Exception e) { aView.ErrorState.Set(e); }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetUsersSqlDataSet(AlfaPresentationDataSet anObject)
    {
      try
      {
        // The list comes from the in-memory instance. When it is empty, no data set is assigned
        // and the grid keeps whatever it had.
        AlfaRefArray refServers = Cntx.GetRefArrayValue(instance, "TO_USERS");
        if (refServers.Count > 0)
        {
          AlfaClass userClass = (AlfaClass)Cntx.ModelSource.FindClassByName("Person");
          AlfaSql sql1 = new AlfaSql("Person", "FirstName,Name,EMail,Phone",
            "FirstName,Name,EMail");
          // The query is limited to the listed references through an IN condition on REFSTR.
          sql1.Where = AlfaSql.GetAQLStatement_IN("REFSTR", refServers);
          AlfaDataSet ds1 = Cntx.GetDataSet(sql1);
          ds1.Info = new AlfaDataSetInfo();
          // Column headers are the Person class's translated property captions.
          ds1.Info.CreateColInfo(Tr.TranslateMM(userClass.GetPropertyCaption("FirstName", true)), ds1.GetColIndex("FirstName"));
          ds1.Info.CreateColInfo(Tr.TranslateMM(userClass.GetPropertyCaption("Name", true)), ds1.GetColIndex("Name"));
          ds1.Info.CreateColInfo(Tr.TranslateMM(userClass.GetPropertyCaption("EMail", true)), ds1.GetColIndex("EMail"));
          ds1.Info.CreateColInfo(Tr.TranslateMM(userClass.GetPropertyCaption("Phone", true)), ds1.GetColIndex("Phone"));
          ((PageableDataSetBasedPO)anObject).DataSet = ds1;
        }
      }
      catch (Exception e) { anObject.CaptionBarException = e; }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetUserProfilesSqlDataSet(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Same pattern as the users grid, over ALFA_USERPROFILE with name and description columns.
        AlfaRefArray refServers = Cntx.GetRefArrayValue(instance, "TO_PROFILES");
        if (refServers.Count > 0)
        {
          AlfaClass userClass = (AlfaClass)Cntx.ModelSource.FindClassByName("ALFA_USERPROFILE");
          AlfaSql sql1 = new AlfaSql("ALFA_USERPROFILE", "NAME,DESCRIPTION", "NAME");
          sql1.Where = AlfaSql.GetAQLStatement_IN("REFSTR", refServers);
          AlfaDataSet ds1 = Cntx.GetDataSet(sql1);
          ds1.Info = new AlfaDataSetInfo();
          ds1.Info.CreateColInfo(Tr.TranslateMM(userClass.GetPropertyCaption("NAME", true)), ds1.GetColIndex("NAME"));
          ds1.Info.CreateColInfo(Tr.TranslateMM(userClass.GetPropertyCaption("DESCRIPTION", true)), ds1.GetColIndex("DESCRIPTION"));
          ((PageableDataSetBasedPO)anObject).DataSet = ds1;
        }
      }
      catch (Exception e) { anObject.CaptionBarException = e; }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetUserGroupsSqlDataSet(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Same pattern again, over UserGroup.
        AlfaRefArray refServers = Cntx.GetRefArrayValue(instance, "TO_USER_GROUPS");
        if (refServers.Count > 0)
        {
          AlfaClass userClass = (AlfaClass)Cntx.ModelSource.FindClassByName("UserGroup");
          AlfaSql sql1 = new AlfaSql("UserGroup", "Name,Description", "Name");
          sql1.Where = AlfaSql.GetAQLStatement_IN("REFSTR", refServers);
          AlfaDataSet ds1 = Cntx.GetDataSet(sql1);
          ds1.Info = new AlfaDataSetInfo();
          ds1.Info.CreateColInfo(Tr.TranslateMM(userClass.GetPropertyCaption("Name", true)), ds1.GetColIndex("Name"));
          ds1.Info.CreateColInfo(Tr.TranslateMM(userClass.GetPropertyCaption("Description", true)), ds1.GetColIndex("Description"));
          ((PageableDataSetBasedPO)anObject).DataSet = ds1;
        }
      }
      catch (Exception e) { anObject.CaptionBarException = e; }
    }

    [AlfaMethod("EditorHandler", "OnAddInstance")]
    public void OnAddUser(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Every reference in the action's block is adjoined to the current list, and the result is
        // written back as the instance's TO_USERS value. No relation is stored until OnExitView.
        AlfaRefArray refUsersRole = Cntx.GetRefArrayValue(instance, "TO_USERS");
        for (int r = 0; r < anInfo.RefBlock.Count; r++)
          refUsersRole.Adjoin(anInfo.RefBlock[r]);
        instance.PutValue("TO_USERS", new AlfaRefCValue(refUsersRole));
      }
      catch (Exception e) { anObject.ErrorState.Set(e); }
    }

    [AlfaMethod("EditorHandler", "OnAddInstance")]
    public void OnAddUserProfile(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Same as adding users, for TO_PROFILES.
        AlfaRefArray refUsersRole = Cntx.GetRefArrayValue(instance, "TO_PROFILES");
        for (int r = 0; r < anInfo.RefBlock.Count; r++)
          refUsersRole.Adjoin(anInfo.RefBlock[r]);
        instance.PutValue("TO_PROFILES", new AlfaRefCValue(refUsersRole));
      }
      catch (Exception e) { anObject.ErrorState.Set(e); }
    }

    [AlfaMethod("EditorHandler", "OnAddInstance")]
    public void OnAddUserGroup(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Same as adding users, for TO_USER_GROUPS.
        AlfaRefArray refUsersRole = Cntx.GetRefArrayValue(instance, "TO_USER_GROUPS");
        for (int r = 0; r < anInfo.RefBlock.Count; r++)
          refUsersRole.Adjoin(anInfo.RefBlock[r]);
        instance.PutValue("TO_USER_GROUPS", new AlfaRefCValue(refUsersRole));
      }
      catch (Exception e) { anObject.ErrorState.Set(e); }
    }

    [AlfaMethod("EditorHandler", "OnDetachInstance")]
    public void OnRemoveUser(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Only the in-memory value changes; the stored relation is removed at exit if the
        // reference was in the entry snapshot.
        AlfaRefArray refUsersRole = (AlfaRefArray)Cntx.GetRefArrayValue(instance, "TO_USERS");
        refUsersRole.Remove(anInfo.Reference);
        instance.PutValue("TO_USERS", new AlfaRefCValue(refUsersRole));
      }
      catch (Exception e) { anObject.ErrorState.Set(e); }
    }

    [AlfaMethod("EditorHandler", "OnDetachInstance")]
    public void OnRemoveUserProfile(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaRefArray refUsersRole = (AlfaRefArray)Cntx.GetRefArrayValue(instance, "TO_PROFILES");
        // Same as removing users, for TO_PROFILES.
        refUsersRole.Remove(anInfo.Reference);
        instance.PutValue("TO_PROFILES", new AlfaRefCValue(refUsersRole));
      }
      catch (Exception e) { anObject.ErrorState.Set(e); }
    }

    [AlfaMethod("EditorHandler", "OnDetachInstance")]
    public void OnRemoveUserGroup(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaRefArray refUsersRole = (AlfaRefArray)Cntx.GetRefArrayValue(instance, "TO_USER_GROUPS");
        // Same as removing users, for TO_USER_GROUPS.
        refUsersRole.Remove(anInfo.Reference);
        instance.PutValue("TO_USER_GROUPS", new AlfaRefCValue(refUsersRole));
      }
      catch (Exception e) { anObject.ErrorState.Set(e); }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      try
      {
        // On a cancelled exit no relations are written, so the in-memory edits go no further.
        if (!bRes)
          return;
        // References present now but missing from the snapshot become relations, and snapshot
        // references no longer present are removed. For example, a snapshot {A,B} and a final list
        // {B,C} add C, remove A and leave B untouched.
        AlfaRefArray users = Cntx.GetRefArrayValue(instance, "TO_USERS");
        for (int r = 0; r < users.Count; r++)
        {
          AlfaReference refUsers = users[r];
          if (!oldUsers.Contains(refUsers))
            Cntx.AddRelation(aView.BaseReference, "TO_USERS", refUsers);
        }
        for (int r = 0; r < oldUsers.Count; r++)
        {
          AlfaReference refUsers = oldUsers[r];
          if (!users.Contains(refUsers))
            Cntx.RemoveRelation(aView.BaseReference, "TO_USERS", refUsers);
        }
        // Same add-then-remove comparison for user profiles.
        AlfaRefArray userProfiles = Cntx.GetRefArrayValue(instance, "TO_PROFILES");
        for (int r = 0; r < userProfiles.Count; r++)
        {
          AlfaReference refUserProfiles = userProfiles[r];
          if (!oldUserProfiles.Contains(refUserProfiles))
            Cntx.AddRelation(aView.BaseReference, "TO_PROFILES", refUserProfiles);
        }
        for (int r = 0; r < oldUserProfiles.Count; r++)
        {
          AlfaReference refUserProfiles = oldUserProfiles[r];
          if (!userProfiles.Contains(refUserProfiles))
            Cntx.RemoveRelation(aView.BaseReference, "TO_PROFILES", refUserProfiles);
        }
        // Same add-then-remove comparison for user groups.
        AlfaRefArray userGroups = Cntx.GetRefArrayValue(instance, "TO_USER_GROUPS");
        for (int r = 0; r < userGroups.Count; r++)
        {
          AlfaReference refUserGroups = userGroups[r];
          if (!oldUserGroups.Contains(refUserGroups))
            Cntx.AddRelation(aView.BaseReference, "TO_USER_GROUPS", refUserGroups);
        }
        for (int r = 0; r < oldUserGroups.Count; r++)
        {
          AlfaReference refUserGroups = oldUserGroups[r];
          if (!userGroups.Contains(refUserGroups))
            Cntx.RemoveRelation(aView.BaseReference, "TO_USER_GROUPS", refUserGroups);
        }
      }
      catch (Exception e) { aView.ErrorState.Set(e); }
    }
  }
}
