/*
 * Manages discussion items, each of which ties an artifact (its "Object" relation) to a top-level
 * discussion group, and the grids used to view and edit them. Per-class group settings are stored
 * in child DiscussionGroup rows (aliased DGClass) whose Root points at the top-level group. Those
 * rows are matched on ClassName, in the "Class" or "Class:Stereotype" form.
 * CreateDiscussionDataSet and CreatePersonActiveDiscussionsDataSet build flat rows, decide which
 * cells are editable, and then hand the rows to RestructureDiscussionDataSet, which regroups them
 * under GroupType title rows. UpdateDiscussionItems reads that tree back and saves it, sending
 * activation mail and writing history entries as it goes. The rights checks query group membership
 * and item activity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
  /// <summary>
  /// Instance state is limited to the context passed in and one row style object that every
  /// disabled row shares.
  /// </summary>
  public class DiscussionGroupManager {
    /// <summary>
    /// "Active" doubles as the name of the boolean Active column in the item data sets, so renaming
    /// this constant also renames that column.
    /// </summary>
    private const string ActiveState = "Active";
    private const string InactiveState = "Inactive";
    private IAlfaContext cntx;
    /// <summary>
    /// A single instance is assigned to every row whose management and contribution are both
    /// disallowed; changing its colours changes all of those rows.
    /// </summary>
    private AlfaDataSetRowInfo disabledRowInfo = new AlfaDataSetRowInfo(Color.Silver, Color.Transparent);
    public DiscussionGroupManager(IAlfaContext aCntx) {
      cntx = aCntx;
    }

    #region Basic Properties
    public IAlfaContext Cntx {
      get { return cntx; }
    }
    #endregion

    #region DiscussionHistory Methods
    /// <summary>
    /// Builds a history snapshot of an item's current Status, ActivityState and Comments, stamped
    /// with the current time and the person's full name. The name is "" when aPersonInfo is null.
    /// The snapshot is linked to the item's Object and Group and to the item itself, but only for
    /// references that are not empty. The instance is returned to the caller.
    /// </summary>
    public AlfaInstance CreateDiscussionHistoryItem(AlfaInstance anItemInst, PersonInfo aPersonInfo) {
      AlfaReference baseRef = Cntx.GetRefValue(anItemInst, "Object");
      AlfaReference groupRef = Cntx.GetRefValue(anItemInst, "Group");
      AlfaReference itemRef = anItemInst.Reference;
      string status = Cntx.GetStrValue(anItemInst, "Status", false);
      string activityState = Cntx.GetStrValue(anItemInst, "ActivityState");
      string comments = Cntx.GetStrValue(anItemInst, "Comments");
      string personName = "";
      if (aPersonInfo != null) personName = aPersonInfo.FullName;
      AlfaInstance histInst = cntx.CreateInstance("DiscussionHistoryItem");
      Cntx.PutValue(histInst, "Status", status);
      Cntx.PutValue(histInst, "ActivityState", activityState);
      Cntx.PutValue(histInst, "Comments", comments);
      Cntx.PutValue(histInst, "ChangeDate", DateTime.Now);
      Cntx.PutValue(histInst, "Person", personName);
      if (!baseRef.IsEmpty) {
        Cntx.AddRelation(histInst.Reference, "Object", baseRef);
      }
      if (!groupRef.IsEmpty){
        Cntx.AddRelation(histInst.Reference, "Group", groupRef);
      }
      if (!itemRef.IsEmpty) {
        Cntx.AddRelation(histInst.Reference, "Item", itemRef);
      }
      return histInst;
    }
    /// <summary>
    /// Returns the history entries of one artifact within one group, newest first, because the sort
    /// is on ChangeDate in descending order.
    /// </summary>
    public AlfaDataSet GetDiscussionHistory(AlfaReference aBaseRef, AlfaReference aGroupRef) {
      AlfaSql sql = new AlfaSql("DiscussionHistoryItem", "Person,ChangeDate,Status,Comments,ActivityState", "ChangeDate");
      // Both Contains conditions sit inside one AND, so an entry must be linked to the artifact
      // and to the group.
      sql.Where = "(AND Object Contains " + aBaseRef.ToSqlString() + " Group Contains " + aGroupRef.ToSqlString() + ")";
      sql.SortOrder = SqlSortOrder.Descending;
      return Cntx.GetDataSet(sql);
    }
    #endregion
    #region Discussion Notification Message Methods
    /// <summary>
    /// Mails the other members of the item's group about a contribution by aPersonInfo. The first
    /// member who has an address goes in the To field and the remaining members with addresses are
    /// copied. The method returns without sending when the option is off, when the sender or the
    /// sender's mail address is missing, when the group has no other members, or when no member has
    /// an address.
    /// </summary>
    public void SendContributionNotificationMail(AlfaInstance anItemInst, PersonInfo aPersonInfo) {
      if(!SolutionOptionsManager.GetOptions(Cntx).SendAssignmentMails) return;
      PersonInfo recInfo;
      recInfo = aPersonInfo;
      if (recInfo == null) return;
      string subjectMail = recInfo.GetSenderMail();
      if(subjectMail == "") return;
      AlfaReference baseRef = Cntx.GetRefValue(anItemInst, "Object");
      AlfaReference groupRef = Cntx.GetRefValue(anItemInst, "Group");
      AlfaRefArray personRefs = Cntx.GetRefArrayValue(groupRef, "Members");
      // The sender is removed from the recipients so that they are not mailed about their own
      // contribution.
      personRefs.Remove(recInfo.Reference);
      if(personRefs.Count == 0) return;
      PersonInfoArray personInfos = PersonManager.GetPersonInfo(Cntx, personRefs);
      if(personInfos.Count == 0) return;
      PersonInfo firstRecipient = GetFirstValidRecipient(personInfos);
      if (firstRecipient == null) return;
      string recMail = firstRecipient.EMail;
      // The main recipient is removed from the list so that the copy list built below does not
      // repeat them.
      personInfos.Remove(firstRecipient);
      string discussionsMessage = CreateDiscussionFunctionLink(baseRef, groupRef);
      string artifactImage = Cntx.ModelSource.GetRefImage(baseRef).Image;
      string groupImage = Cntx.ModelSource.GetRefImage(groupRef).Image;
      TextTemplateConverter converter = new TextTemplateConverter(Cntx.ModelSource, "DSC_ContributionNotification");
      converter["Artifact:Image"] = Cntx.GetClassCaption(baseRef)+" : " + artifactImage; 
      converter["Group:Image"] = groupImage;
      converter["Link:PersonDiscussions"] = discussionsMessage;
      converter.AddObjectPrefix(baseRef, "Artifact");
      converter.AddObjectPrefix(recInfo.Reference, "Sender");
      converter.AddObjectPrefix(anItemInst.Reference, "Contribution");
      converter.AddObjectPrefix(groupRef, "DiscussionGroup");
      // The text is rendered in the main recipient's locale only, and every copied member receives
      // that same text.
      converter.SetLocale(firstRecipient.Locale);
      string mailSubject = converter.Caption;
      string mailBody = converter.Convert();
      // Only the sending step is guarded. An exception thrown while rendering the template above
      // propagates to the caller.
      try {
        string mailccs = "";
        AlfaRefArray validNoMails = new AlfaRefArray();
        // Addresses are joined with ";" and no leading separator. For example, members with
        // addresses a and b give "a;b", and members without an address are skipped.
        for (int i = 0; i < personInfos.Count; i++) {
          PersonInfo person = personInfos[i];
          if (person.EMail != "") {
            if (mailccs != "") mailccs = mailccs + ";";
            mailccs = mailccs + person.EMail;
          }
          else
            validNoMails.Add(person.Reference);
        }
        Cntx.SendMail("", subjectMail, recMail, mailSubject, mailBody, mailccs, "", converter.IsHtml);
      } catch (Exception e) {
        // A failed send is logged when a log writer exists and is otherwise swallowed, so the
        // caller never sees the error.
        if (Cntx.LogWriter != null)
          Cntx.LogWriter.WriteError(SolTr.Translate("An error has occurred registering the email: ") + e.Message);
      }
    }
    /// <summary>
    /// Uses the same recipient selection and sending flow as SendContributionNotificationMail, with
    /// two differences. The template comes from the caller and falls back to DSC_ActivationStandard
    /// when it is empty. No "Contribution" prefix is added, so the template cannot refer to the
    /// item's own fields.
    /// </summary>
    public void SendActivationMail(AlfaInstance anItemInst, string aTemplate, PersonInfo aPersonInfo) {
      if (!SolutionOptionsManager.GetOptions(Cntx).SendAssignmentMails) return;
      PersonInfo recInfo;
      recInfo = aPersonInfo;
      if (recInfo == null) return;
      string subjectMail = recInfo.GetSenderMail();
      if (subjectMail == "") return;
      AlfaReference baseRef = Cntx.GetRefValue(anItemInst, "Object");
      AlfaReference groupRef = Cntx.GetRefValue(anItemInst, "Group");
      AlfaRefArray personRefs = Cntx.GetRefArrayValue(groupRef, "Members");
      personRefs.Remove(recInfo.Reference);
      if (personRefs.Count == 0) return;
      PersonInfoArray personInfos = PersonManager.GetPersonInfo(Cntx, personRefs);
      if (personInfos.Count == 0) return;
      PersonInfo firstRecipient = GetFirstValidRecipient(personInfos);
      if (firstRecipient == null) return;
      string recMail = firstRecipient.EMail;
      personInfos.Remove(firstRecipient);
      string discussionsMessage = CreateDiscussionFunctionLink(baseRef, groupRef);
      string artifactImage = Cntx.ModelSource.GetRefImage(baseRef).Image;
      string groupImage = Cntx.ModelSource.GetRefImage(groupRef).Image;
      if(aTemplate == "") aTemplate = "DSC_ActivationStandard";
      TextTemplateConverter converter = new TextTemplateConverter(Cntx.ModelSource, aTemplate);
      converter["Artifact:Image"] = Cntx.GetClassCaption(baseRef) + " : " + artifactImage;
      converter["Group:Image"] = groupImage;
      converter["Link:PersonDiscussions"] = discussionsMessage;
      converter.AddObjectPrefix(baseRef, "Artifact");
      converter.AddObjectPrefix(recInfo.Reference, "Sender");
      converter.AddObjectPrefix(groupRef, "DiscussionGroup");
      converter.SetLocale(firstRecipient.Locale);
      string mailSubject = converter.Caption;
      string mailBody = converter.Convert();
      try {
        string mailccs = "";
        AlfaRefArray validNoMails = new AlfaRefArray();
        for (int i = 0; i < personInfos.Count; i++) {
          PersonInfo person = personInfos[i];
          if (person.EMail != "") {
            if (mailccs != "") mailccs = mailccs + ";";
            mailccs = mailccs + person.EMail;
          }
          else
            validNoMails.Add(person.Reference);
        }
        Cntx.SendMail("", subjectMail, recMail, mailSubject, mailBody, mailccs, "", converter.IsHtml);
      }
      catch (Exception e) {
        if (Cntx.LogWriter != null)
          Cntx.LogWriter.WriteError(SolTr.Translate("An error has occurred registering the email:: ") + e.Message);
      }
    }
    /// <summary>
    /// Returns the first entry, in array order, whose EMail is not empty. It returns null when
    /// there is no such entry, and both mail methods treat null as a reason to stop.
    /// </summary>
    private PersonInfo GetFirstValidRecipient(PersonInfoArray infos) {
      PersonInfo foundInfo = null;
      for (int j = 0; j < infos.Count; j++) {
        PersonInfo info = infos[j];
        if (info.EMail != "") {
          foundInfo = info;
          break;
        }
      }
      return foundInfo;
    }
    /// <summary>
    /// Builds an express-view link that opens the DSC_PersonDiscussions business function. The link
    /// uses the profile configured in the group's class settings, or "" when none is configured.
    /// aBaseRef is used only for that profile lookup, because the bookmark's BaseReference is left
    /// empty.
    /// </summary>
    public string CreateDiscussionFunctionLink(AlfaReference aBaseRef, AlfaReference aGroupRef) {
      string profileName = GetProfileName(aBaseRef, aGroupRef);

      AppBookMark bMark = new AppBookMark();
      bMark.Version = 5;
      bMark.Function = "DSC_PersonDiscussions";
      bMark.BookmarkType = BookmarkType.BusinessFunction;
      bMark.View = "DSC_PersonDiscussions";
      bMark.BaseReference = "";
      bMark.Caption = "Discussions";
      bMark.Profile = profileName;
      string webMessage = AppBookMarkManager.CreateWebMessage(Cntx.ModelSource, "DiscussionMessage", bMark.WriteXml());
      string discussionsMessage = Cntx.ModelSource.CreateExpressViewLink("WorkMessage", webMessage);
      return discussionsMessage;
    }
    #endregion
    #region Discussion Group Methods
    /// <summary>
    /// Returns true when the person belongs to at least one group that has an active item on the
    /// artifact. Unlike HasObjectEditRights, it ignores the group's ArtifactRights setting and its
    /// class settings.
    /// </summary>
    public bool HasDiscussionEditRights(AlfaReference aBaseRef, AlfaReference aPersonRef) {
      AlfaSql sql = new AlfaSql("DiscussionItem", "", "");
      // The joins go from the item to its group and from the group's Members to Person, so the
      // Person.RefStr condition means "is a member of the item's group".
      sql.Join = " INNERJOIN DiscussionGroup ON DiscussionItem.Group = DiscussionGroup.RefStr INNERJOIN Person ON DiscussionGroup.Members = Person.RefStr";
      sql.Where = "(AND DiscussionItem.Active = 1 " +
        " Person.RefStr = " + aPersonRef.ToSqlString() +
        " DiscussionItem.Object Contains " + aBaseRef.ToSqlString() + ")";
      return Cntx.GetDataSet(sql).Count > 0;
    }
    /// <summary>
    /// Like HasDiscussionEditRights, but the group must also have a class-settings child for the
    /// artifact's class that has ArtifactRights = 1. The class name comes from the loaded instance
    /// when there is one, which includes any stereotype, and otherwise from GetClassName.
    /// </summary>
    public bool HasObjectEditRights(AlfaReference aBaseRef, AlfaReference aPersonRef) {
      string className = Cntx.GetClassName(aBaseRef);
      AlfaInstance inst = Cntx.GetInstance(aBaseRef);
      if (inst != null) {
        className = inst.ClassAndStereotypeName;
      }
      // The name is placed inside a single-quoted literal, so each quote is doubled. For example,
      // a name containing O'x becomes O''x.
      className = className.Replace("'", "''");
      AlfaSql sql = new AlfaSql("DiscussionItem", 
        "DiscussionGroup.Name,DiscussionGroup.GroupType" +
        ",DiscussionItem.RefStr,DiscussionGroup.RefStr,DGClass.RefStr", "");
      sql.Join =
        " INNERJOIN DiscussionGroup ON DiscussionItem.Group = DiscussionGroup.RefStr" +
        " INNERJOIN DiscussionGroup AS DGClass ON DGClass.Root = DiscussionGroup.RefStr" +
        " INNERJOIN Person ON DiscussionGroup.Members = Person.RefStr";
      sql.Where = 
        "(AND DiscussionItem.Active = 1 " +
        " DGClass.ArtifactRights = 1 " +
        " DGClass.ClassName = '" + className + "'" +
        " Person.RefStr = " + aPersonRef.ToSqlString() +
        " DiscussionItem.Object Contains " + aBaseRef.ToSqlString() + ")";
      return Cntx.GetDataSet(sql).Count > 0;
    }
    /// <summary>
    /// Batch form of HasObjectEditRights for artifacts that share one class and stereotype. The
    /// result maps each reference in aBaseRefs to a bool. Every entry is first set to false, then
    /// set to true for each artifact returned by the query. A null class name is treated as "".
    /// </summary>
    public Hashtable HasObjectEditRights(AlfaRefArray aBaseRefs, string classAndStereotypeName, AlfaReference aPersonRef) {
      Hashtable hasRights = new Hashtable();
      for (int i = 0; i < aBaseRefs.Count; i++) {
        hasRights[aBaseRefs[i]] = false;
      }
      AlfaClass disClass = Cntx.FindClassByName("DiscussionGroup");
      string query = string.Empty;
      // Returns the temporary table's name and a builder that already holds the statements for
      // that table. The SELECT is appended to the same builder so that everything runs as one
      // batch through GetDataSetSql.
      var (tempTable, sbDrop) = Cntx.ModelSource.DB.GetTemporaryTableQuery(aBaseRefs, false);
      string className = (classAndStereotypeName ?? "").Replace("'", "''");
      // Plain SQL against the physical tables. Group membership is read from the RELATIONS rows
      // with property Members whose FROMREF starts with the DiscussionGroup class id followed by
      // "-". The inner join to PERSON drops group rows that have no matching member, so the left
      // join behaves as an inner join. N'' marks the class name as a Unicode literal.
      sbDrop.AppendLine("SELECT DISCUSSIONITEM.REFSTR, DISCUSSIONITEM.OBJECT " +
        " FROM ((((DISCUSSIONITEM" +
          " INNER JOIN  DISCUSSIONGROUP ON (DISCUSSIONITEM.A_GROUP=DISCUSSIONGROUP.REFSTR) ) " +
          " INNER JOIN  DISCUSSIONGROUP DGClass ON (DGClass.ROOT=DISCUSSIONGROUP.REFSTR) ) " +
          $" LEFT JOIN (SELECT * FROM RELATIONS WHERE (PROPERTY = 'Members' AND FROMREF LIKE '{disClass.Id}-%')) AAR_0 ON (AAR_0.FROMREF = DISCUSSIONGROUP.REFSTR) )" +
          " INNER JOIN  PERSON ON (AAR_0.TOREF = PERSON.REFSTR) ) WHERE (( DISCUSSIONITEM.ACTIVE = 1 " +
          " AND  DGClass.ARTIFACTRIGHTS = 1  " +
          $" AND (DGClass.CLASSNAME) = (N'{className}') AND (PERSON.REFSTR) = {aPersonRef.ToSqlString()}" +
          $" AND   DISCUSSIONITEM.OBJECT IN (SELECT VALUE FROM {tempTable})))" +
          "  ORDER BY DISCUSSIONITEM.REFSTR;");
      query = sbDrop.ToString();
      AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(query);
      // An artifact with several qualifying items or groups appears in several rows; each of those
      // rows just sets its entry to true again.
      for (int i = 0; i < ds.Count; i++) {
        AlfaReference baseRef = ds.GetReference(i, "OBJECT");
        if (!AlfaReference.IsNullOrEmpty(baseRef)) hasRights[baseRef] = true;
      }
      return hasRights;
    }
    /// <summary>
    /// Lists the top-level groups the person belongs to that have class settings for the artifact's
    /// class. The result is sorted by group type and then by name.
    /// </summary>
    public AlfaDataSet GetPersonGroups(AlfaReference aBaseRef, AlfaReference aPersonRef) {
      string className = Cntx.GetClassName(aBaseRef);
      AlfaInstance inst = Cntx.GetInstance(aBaseRef);
      if (inst != null) {
        className = inst.ClassAndStereotypeName;
        if (inst.Class.GetProperty("Status") != null) this.Cntx.GetStrValue(inst, "Status", false);
      }
      className = className.Replace("'", "''");
      AlfaSql sql = new AlfaSql("DiscussionGroup",
        "DiscussionGroup.Name,DiscussionGroup.GroupType" +
        ",DGClass.Statuses,DGClass.ArtifactStatuses" +
        ",DGClass.ArtifactRights,DGClass.ActivityStates" +
        ",DGClass.InactiveStates",
        "DiscussionGroup.GroupType,DiscussionGroup.Name");
      sql.Join =
        "INNERJOIN DiscussionGroup AS DGClass ON DGClass.Root = DiscussionGroup.RefStr "+
        "INNERJOIN Person ON DiscussionGroup.Members = Person.RefStr";
      sql.Where =
        "(AND DiscussionGroup.Root IS NULL " +
        " DGClass.ClassName = '" + className + "'" +
        " Person.RefStr = " + aPersonRef.ToSqlString() + ")";
      return Cntx.GetDataSet(sql);
    }
    /// <summary>
    /// Returns the settings row for one top-level group and the artifact's class. It is empty when
    /// the group has no settings child for that class. The columns are renamed to short names
    /// because GetGroupStatusesDataSet, GetActivityStatesDataSet, GetProfileName and
    /// UpdateDiscussionItems read them by those names.
    /// </summary>
    public AlfaDataSet GetGroupInfo(AlfaReference aBaseRef, AlfaReference aGroupRef) {
      string className = Cntx.GetClassName(aBaseRef);
      AlfaInstance inst = Cntx.GetInstance(aBaseRef);
      if (inst != null) {
        className = inst.ClassAndStereotypeName;
      }
      className = className.Replace("'", "''");
      AlfaSql sql = new AlfaSql("DiscussionGroup",
        "DiscussionGroup.Name,DiscussionGroup.GroupType" +
        ",DGClass.Statuses,DGClass.ArtifactStatuses" +
        ",DGClass.ArtifactRights,DGClass.SendActivationMail" + 
        ",DGClass.ActivationTemplate,DGClass.ActivityStates" +
        ",DGClass.InactiveStates,DGClass.Profile",
        "DiscussionGroup.GroupType,DiscussionGroup.Name");
      sql.Join =
        "INNERJOIN DiscussionGroup AS DGClass ON DGClass.Root = DiscussionGroup.RefStr";
      sql.Where =
        "(AND DiscussionGroup.Root IS NULL " +
        " DiscussionGroup.RefStr = " + aGroupRef.ToSqlString() +
        " DGClass.ClassName = '" + className + "')";
      AlfaDataSet ds = Cntx.GetDataSet(sql);
      ds.RenameColumn("DiscussionGroup.Name", "Name");
      ds.RenameColumn("DiscussionGroup.GroupType", "GroupType");
      ds.RenameColumn("DGClass.Statuses", "Statuses");
      ds.RenameColumn("DGClass.ArtifactStatuses", "ArtifactStatuses");
      ds.RenameColumn("DGClass.ArtifactRights", "ArtifactRights");
      ds.RenameColumn("DGClass.SendActivationMail", "SendActivationMail");
      ds.RenameColumn("DGClass.ActivationTemplate", "ActivationTemplate");
      ds.RenameColumn("DGClass.ActivityStates", "ActivityStates");
      ds.RenameColumn("DGClass.InactiveStates", "InactiveStates");
      ds.RenameColumn("DGClass.Profile", "Profile");
      return ds;
    }
    /// <summary>
    /// Returns the group's Statuses setting as a one-column string data set. The set is empty when
    /// the group has no settings for the artifact's class.
    /// </summary>
    public AlfaDataSet GetGroupStatusesDataSet(AlfaReference aBaseRef, AlfaReference aGroupRef) {
      AlfaDataSet ds = GetGroupInfo(aBaseRef, aGroupRef);
      AlfaStrArray strArray = new AlfaStrArray();
      if (ds.Count > 0) {
        string groupStates = ds.GetString(0, "Statuses");
        strArray.SetFromText(groupStates);
      }
      return cntx.CreateStringDataSet(strArray, false, false, false);
    }
    /// <summary>
    /// Returns the group's configured activity states. It falls back to "Active" and "Inactive"
    /// when the group has no settings for the class or its ActivityStates value is empty.
    /// </summary>
    public AlfaDataSet GetActivityStatesDataSet(AlfaReference aBaseRef, AlfaReference aGroupRef) {
      AlfaDataSet ds = GetGroupInfo(aBaseRef, aGroupRef);
      AlfaStrArray strArray = new AlfaStrArray();
      if (ds.Count > 0) {
        string activityStates = ds.GetString(0, "ActivityStates");
        if (activityStates != "") {
          strArray.SetFromText(activityStates);
        }
      }
      if (strArray.Count == 0) {
        return GetDefaultActivityStatesDataSet();
      }
      return cntx.CreateStringDataSet(strArray, false, false, false);
    }
    /// <summary>
    /// Returns the NAME of the profile referenced by the group's class settings, or "" when there
    /// is no settings row or no profile reference.
    /// </summary>
    public string GetProfileName(AlfaReference aBaseRef, AlfaReference aGroupRef) {
      string profileName = "";
      AlfaDataSet ds = GetGroupInfo(aBaseRef, aGroupRef);
      if (ds.Count > 0) {
        AlfaReference profileRef = ds.GetReference(0, "Profile");
        if (!profileRef.IsEmpty) {
          profileName = Cntx.GetStrValue(profileRef, "NAME");
        }
      }
      return profileName;
    }
    private string GetDefaultActivityState(bool bActive) {
      string state = "";
      if (bActive) {
        state = ActiveState;
      } else {
        state = InactiveState;
      }
      return state;
    }
    /// <summary>
    /// The default list has the order Active, Inactive. The order matters because
    /// GetValidActivityState falls back to the first state of a set.
    /// </summary>
    private AlfaDataSet GetDefaultActivityStatesDataSet() {
      AlfaStrArray strArray = new AlfaStrArray();
      strArray.Add(ActiveState);
      strArray.Add(InactiveState);
      return cntx.CreateStringDataSet(strArray, false, false, false);
    }
    /// <summary>
    /// Copies the listed settings into aNewInst and sets its Root to aBaseInst. That makes the copy
    /// a class-settings child, which is what every DGClass join in this class looks for through
    /// DGClass.Root.
    /// </summary>
    public void CopyGroup(AlfaInstance aBaseInst, AlfaInstance aNewInst) {
      Cntx.ModelSource.CopyInstance(aBaseInst, aNewInst, 
        "Name,GroupType,Statuses,SendActivationMail" 
        + ",ActivationTemplate,ArtifactRights"
        + ",ActivityStates,InactiveStates"
        + ",Profile");
      aNewInst.PutValue("Root", aBaseInst.Reference);
    }
    #endregion
    #region Discussion AlfaDataSet Methods
    /// <summary>
    /// Builds the editing grid for one artifact, with one row per top-level group that has settings
    /// for the artifact's class, keyed by the group reference. Each row carries the values of that
    /// group's item, if one exists, and the cells are then made editable according to the person's
    /// rights and the artifact's status. The flat rows are finally regrouped into a tree by group
    /// type. With bReadOnly set, no rights are computed; only the ActivityState cell can still get
    /// an editor, and only when manageableRefs is non-empty.
    /// </summary>
    public AlfaDataSet CreateDiscussionDataSet(AlfaReference aBaseRef, AlfaReference aPersonRef, bool bReadOnly) {
      string status = "";
      bool hasStatus = false;
      string className = Cntx.GetClassName(aBaseRef);
      AlfaInstance inst = Cntx.GetInstance(aBaseRef);
      if (inst != null) {
        className = inst.ClassAndStereotypeName;
        // The artifact status is considered only when the class has a release-status definition
        // and a Status property. Otherwise hasStatus stays false and no group is restricted by
        // status.
        if (cntx.ReleaseStatusManager.GetReleaseStatusDef(className) != null) {
          if (inst.Class.GetProperty("Status") != null) {
            status = Cntx.GetStrValue(inst, "Status", false);
            hasStatus = true;
          }
        }
      }
      className = className.Replace("'", "''");

      AlfaSql sql = new AlfaSql("DiscussionGroup",
        "DiscussionGroup.Name,DiscussionGroup.GroupType" +
        ",DGClass.Statuses,DGClass.ArtifactStatuses" +
        ",DGClass.ContributionStatuses,DGClass.ArtifactRights" + 
        ",DGClass.ActivityStates,DGClass.InactiveStates",
        "DiscussionGroup.GroupType,DiscussionGroup.Name");
      sql.Join =
        "INNERJOIN DiscussionGroup AS DGClass ON DGClass.Root = DiscussionGroup.RefStr";
      sql.Where =
        "(AND DiscussionGroup.Root IS NULL " +
        " DGClass.ClassName = '" + className + "')";
      AlfaDataSet groupsDs = Cntx.GetDataSet(sql);
      groupsDs.RenameColumn("DiscussionGroup.Name", "Name");
      groupsDs.RenameColumn("DiscussionGroup.GroupType", "GroupType");
      groupsDs.RenameColumn("DGClass.Statuses", "Statuses");
      groupsDs.RenameColumn("DGClass.ArtifactStatuses", "ArtifactStatuses");
      groupsDs.RenameColumn("DGClass.ContributionStatuses", "ContributionStatuses");
      groupsDs.RenameColumn("DGClass.ActivityStates", "ActivityStates");
      groupsDs.RenameColumn("DGClass.InactiveStates", "InactiveStates");
      // These appended columns must stay in this order, from Active to ActivityState. The item
      // query selects Active, Status, ChangeDate, Comments, Group and ActivityState, and the copy
      // below writes item column j into column activeColIndex + j. For example, item column 4
      // (Group) lands in GroupRef and item column 5 lands in ActivityState.
      groupsDs.AddColumn("ItemRef", AlfaValueType.Reference, false);
      groupsDs.AddColumn(ActiveState, AlfaValueType.Boolean, false);
      groupsDs.AddColumn("Status", AlfaValueType.String, false);
      groupsDs.AddColumn("ChangeDate", AlfaValueType.DateTime, false);
      groupsDs.AddColumn("Comments", AlfaValueType.String, false);
      groupsDs.AddColumn("GroupRef", AlfaValueType.Reference, false);
      groupsDs.AddColumn("ActivityState", AlfaValueType.String, false);
      // GroupRef is filled in for every group, including groups that have no item yet.
      // UpdateDiscussionItems needs it to create the missing item.
      for (int i = 0; i < groupsDs.Count; i++) {
        AlfaReference groupRef = groupsDs[i].Reference;
        groupsDs.SetValue(i, "GroupRef", groupRef);
      }
      AlfaSql itemsSql = new AlfaSql("DiscussionItem",
        "Active,Status,ChangeDate,Comments,Group,ActivityState","");
      // Loads every item on the artifact, whichever group it belongs to. Items whose group is not
      // in the list are ignored. If one group has several items, the last one read overwrites the
      // others' values.
      itemsSql.Where = "Object Contains " + aBaseRef.ToSqlString();
      AlfaDataSet itemsDs = Cntx.GetDataSet(itemsSql);
      int activeColIndex = groupsDs.GetColIndex(ActiveState);
      for (int i = 0; i < itemsDs.Count; i++) {
        AlfaReference groupRef = itemsDs.GetReference(i, "Group");
        if (!groupRef.IsEmpty) {
          int groupIndex = groupsDs.Rows.IndexOf(groupRef);
          if (groupIndex != -1) {
            groupsDs.SetValue(groupIndex, "ItemRef", itemsDs[i].Reference);
            for (int j = 0; j < itemsDs.Columns.Count; j++) {
              groupsDs[groupIndex][activeColIndex + j].Set(itemsDs[i][j]);
            }
          }
        }
      }
      // forbidden holds the groups whose ArtifactStatuses does not contain the artifact's status;
      // those groups cannot be managed. forbiddenContribution does the same using
      // ContributionStatuses. With no status, or an empty status, both lists stay empty and every
      // group is allowed.
      AlfaRefArray forbidden = new AlfaRefArray();
      AlfaRefArray forbiddenContribution = new AlfaRefArray();
      if (hasStatus) {
        AlfaStrArray strArray = new AlfaStrArray();
        for (int i = 0; i < groupsDs.Count; i++) {
          if (status != "") {
            string states = groupsDs.GetString(i, "ArtifactStatuses");
            strArray.SetFromText(states);
            if (!strArray.Contains(status)) {
              forbidden.Add(groupsDs[i].Reference);
            }
            states = groupsDs.GetString(i, "ContributionStatuses");
            strArray.SetFromText(states);
            if (!strArray.Contains(status)) {
              forbiddenContribution.Add(groupsDs[i].Reference);
            }
          }
        }
      }
      AlfaRefArray manageableGroupsRefs = new AlfaRefArray();
      AlfaRefArray manageableRefs = new AlfaRefArray();
      bool hasManageRights = false;
      // manageableGroupsRefs holds the top-level groups the person belongs to. The person gains
      // manage rights when one of those groups has an active item on this artifact. The groups
      // they may then manage come from those groups' ManageableGroups references. Edit rights on
      // the artifact itself override this and make every listed group manageable, but they leave
      // manageableGroupsRefs unchanged.
      if (!bReadOnly) {
        sql = new AlfaSql("DiscussionGroup", "DiscussionGroup.ManageableGroups", "");
        sql.Where = "(AND DiscussionGroup.Root IS NULL " + "Person.RefStr = " + aPersonRef.ToSqlString() + ")";
        sql.Join = "INNERJOIN Person ON DiscussionGroup.Members = Person.RefStr";
        AlfaDataSet personGroupDS = Cntx.GetDataSet(sql);
        manageableGroupsRefs = personGroupDS.GetRowsReferences();
        AlfaDataSetRowArray rows = groupsDs.FindRowsByValue(ActiveState, new AlfaBoolValue(true));
        AlfaRefArray groupRefs = new AlfaRefArray();
        for (int i = 0; i < rows.Count; i++) {
          groupRefs.Adjoin(rows[i].Reference);
        }
        hasManageRights = manageableGroupsRefs.Intersection(groupRefs).Count > 0;
        if (hasManageRights) {
          manageableRefs = personGroupDS.GetColumnRefArray("DiscussionGroup.ManageableGroups");
          manageableRefs.RemoveEmpty();
          manageableRefs.RemoveDuplications();
        }
        if (Cntx.RightsManager.HasEditRights(aBaseRef)) {
          hasManageRights = true;
          manageableRefs  = groupsDs.GetRowsReferences();
        }
      }
      // Only the columns given column info here are described for display; the other columns still
      // exist in the data set.
      AlfaDataSetInfo info = new AlfaDataSetInfo();
      groupsDs.Info = info;
      info.CreateColInfo(SolTr.Translate("Group Type") + " / " + SolTr.Translate("Name"), groupsDs.GetColIndex("Name"), 40);
      info.CreateColInfo(SolTr.Translate("Activity State"), groupsDs.GetColIndex("ActivityState"), 20);
      info.CreateColInfo(SolTr.Translate("Discussion Status"), groupsDs.GetColIndex("Status"), 20);
      info.CreateColInfo(SolTr.Translate("Date of Change"), groupsDs.GetColIndex("ChangeDate"), 20);
      info.CreateColInfo(SolTr.Translate("Comments"), groupsDs.GetColIndex("Comments"), 30);

      for (int i = 0; i < groupsDs.Count; i++) {
        AlfaDataSetRow row = groupsDs[i];
        AlfaReference groupRef = row.Reference;
        AlfaDataSet statesDs = null;
        string groupActivityStates = groupsDs.GetString(i, "ActivityStates");
        string groupInactiveStates = groupsDs.GetString(i, "InactiveStates");
        // A group with no InactiveStates is treated as having "Inactive" as its only inactive
        // state. The default is also written back to the row, because UpdateDiscussionItems
        // decides Active from this column.
        if (groupInactiveStates == "") {
          groupInactiveStates = InactiveState;
          groupsDs.SetValue(i, "InactiveStates", groupInactiveStates);
        }
        string activityState = groupsDs.GetString(i, "ActivityState");
        bool bActive = groupsDs.GetBool(i, ActiveState);
        if (groupActivityStates != "") {
          AlfaStrArray strArray = new AlfaStrArray();
          strArray.SetFromText(groupActivityStates);
          statesDs = cntx.CreateStringDataSet(strArray, false, false, false);
        } else {
          statesDs = GetDefaultActivityStatesDataSet();
        }
        // When the stored state does not fit the group's states, the corrected state is written
        // and the row is marked as changed, so that UpdateDiscussionItems saves the correction.
        string validActivityState = GetValidActivityState(statesDs, activityState, bActive, groupInactiveStates);
        if (validActivityState != activityState) {
          groupsDs.SetValue(i, "ActivityState", validActivityState);
          row.Changed = true;
        }
        bool manageEnabled = !forbidden.Contains(groupRef);
        bool contributionEnabled = !forbiddenContribution.Contains(groupRef);
        row.Category = GetRowCategory(manageEnabled, contributionEnabled);

        // A row where both management and contribution are disallowed gets the shared gray style
        // and no editable cells.
        if (!manageEnabled && !contributionEnabled) {
          row.RowInfo = disabledRowInfo;
          continue;
        }
        // Status and Comments can be edited only for an active item in a group the person belongs
        // to, when the person has manage rights and contributions are allowed. Status gets a list
        // of choices only when the group defines Statuses.
        if (bActive) {
          if (hasManageRights && manageableGroupsRefs.Contains(groupRef) && contributionEnabled) {
            string statuses = groupsDs.GetString(i, "Statuses");
            if (statuses != "") {
              AlfaStrArray strArray = new AlfaStrArray();
              strArray.SetFromText(statuses);
              AlfaDataSet ds = Cntx.CreateStringDataSet(strArray, false, false, false);
              AlfaDataSetCellInfo cellInfo = groupsDs.CreateCellInfo(i, groupsDs.GetColIndex("Status"), false);
              cellInfo.Range = ds;
              cellInfo.BgColor = Color.Honeydew;
            }
            AlfaDataSetCellInfo commentsCellInfo = groupsDs.CreateCellInfo(i, groupsDs.GetColIndex("Comments"), false);
            commentsCellInfo.BgColor = Color.Honeydew;
          }
        }
        // ActivityState can be edited for any group the person may manage while management is
        // allowed, whether or not the item is active. Its choices are the group's activity states.
        if (manageableRefs.Contains(groupRef) && manageEnabled) {
          AlfaDataSetCellInfo cellInfo = groupsDs.CreateCellInfo(i, groupsDs.GetColIndex("ActivityState"), false);
          cellInfo.BgColor = Color.Honeydew;
          cellInfo.Range = statesDs;
        }
      }
      RestructureDiscussionDataSet(groupsDs);
      return groupsDs;
    }
    /// <summary>
    /// Maps the two permission flags to one of the four row categories. Because the first test
    /// needs both flags, "ItemEnabled" is returned only when both are true.
    /// </summary>
    private string GetRowCategory(bool bManageEnabled, bool bContributionEnabled) {
      string category = "";
      if (bManageEnabled & bContributionEnabled) {
        category = "ItemEnabled";
      } else if (bManageEnabled) {
        category = "ManageEnabled";
      } else if (bContributionEnabled) {
        category = "ContributionEnabled";
      } else {
        category = "Disabled";
      }
      return category;
    }
    /// <summary>
    /// Returns aState when it fits the item's activity, and otherwise returns a substitute. The
    /// active states are the listed states minus inactiveSet. For example, with the states Open,
    /// Review, Closed and inactiveSet Closed, an active item whose state is "" becomes Open and an
    /// inactive one becomes Closed. If no active state remains, "Active" is used; if inactiveSet is
    /// empty, "Inactive" is used.
    /// </summary>
    private string GetValidActivityState(AlfaDataSet dsStates, string aState, bool bActive, string inactiveSet) {
      AlfaStrArray validSet = new AlfaStrArray();
      for (int i = 0; i < dsStates.Rows.Count; i++) {
        AlfaValue state = dsStates.Rows[i].Values[0];
        // Only defined string values in the first column count as states; other values are
        // skipped.
        if ((state.Type == AlfaValueType.String) && state.Defined()) {
          string sState = ((AlfaStrValue)state).Datum;
          validSet.Add(sState);
        }
      }
      AlfaStrArray inactiveStatesSet = new AlfaStrArray();
      inactiveStatesSet.SetFromText(inactiveSet);
      AlfaStrArray activeStatesSet = validSet.Difference(inactiveStatesSet);

      if (bActive) {
        if (!activeStatesSet.Contains(aState)) {
          if (activeStatesSet.Count > 0) {
            aState = activeStatesSet[0];
          } else {
            aState = ActiveState;
          }
        }
      } else {
        if (!inactiveStatesSet.Contains(aState)) {
          if (inactiveStatesSet.Count > 0) {
            aState = inactiveStatesSet[0];
          } else {
            aState = InactiveState;
          }
        }
      }
      return aState;
    }
    /// <summary>
    /// Replaces each row's group reference with its item reference when an item exists. With
    /// bOnlyActive set, this is done only for active items. Rows without a reference, such as
    /// group-type title rows, are skipped. The GroupRef column still holds the group after the
    /// swap.
    /// </summary>
    public void SetItemRowReferences(AlfaDataSet ds, bool bOnlyActive) {
      for (int i = 0; i < ds.Count; i++) {
        if (!ds[i].Reference.IsEmpty) {
          AlfaReference itemRef = ds.GetReference(i, "ItemRef");
          if (!itemRef.IsEmpty) {
            bool bActive = ds.GetBool(i, ActiveState);
            if (!bOnlyActive || bActive) {
              ds[i].Reference = itemRef;
            }
          }
        }
      }
    }
    /// <summary>
    /// Turns the flat rows into a two-level tree: one bold title row per GroupType, holding that
    /// type's rows as children. The grouping only works because the rows arrive sorted by
    /// GroupType. Unsorted input would create a separate title for each run of the same type.
    /// </summary>
    public void RestructureDiscussionDataSet(AlfaDataSet ds) {
      AlfaDataSetRowInfo typeGroupTitleRowInfo = new AlfaDataSetRowInfo(
              ds.GetFont("Arial", 8, FontStyle.Bold));
      AlfaDataSetRowArray typeRows = new AlfaDataSetRowArray();
      AlfaDataSetRow typeGroupTitle = null;
      string currGroupType = "";
      for (int i = 0; i < ds.Count; i++) {
        // Title rows appended by AddEmptyRow during this loop are expected to have no reference,
        // so this break keeps them from being treated as data rows.
        if (ds[i].Reference.IsEmpty) {
          break;
        }
        string groupType = ds.GetString(i, "GroupType");
        if (groupType != currGroupType) {
          currGroupType = groupType;
          typeGroupTitle = ds.AddEmptyRow();
          typeGroupTitle.RowInfo = typeGroupTitleRowInfo;
          typeRows.Add(typeGroupTitle);
          ds.SetValue(typeGroupTitle, "Name", currGroupType);
        }
        typeGroupTitle.AddRow(ds[i]);
      }
      // After this step the data rows are reachable only as children of the title rows. Code that
      // reads the rows later has to expand the tree first.
      ds.Rows.Clear();
      ds.Rows.Add(typeRows);
      ds.IsTree = true;
      ds.ExpandAllRows();
      if (ds.Info != null) {
        ds.Info.TreeLevel = 2;
      }
    }
    /// <summary>
    /// Lists the person's active items on every artifact, for every group the person belongs to.
    /// Here the rows are keyed by item reference, not by group reference as in
    /// CreateDiscussionDataSet. Permissions come from each artifact's status through
    /// AddObjectSpecificInfo. No cells are made editable, and an empty ActivityState is shown as
    /// "Active" without marking the row as changed.
    /// </summary>
    public AlfaDataSet CreatePersonActiveDiscussionsDataSet(AlfaReference aPersonRef) {
      AlfaSql sql = new AlfaSql("DiscussionItem",
        "DiscussionGroup.Name,DiscussionGroup.GroupType" +
        ",DiscussionItem.RefStr,DiscussionItem.Active,DiscussionItem.Status" +
        ",DiscussionItem.ChangeDate,DiscussionItem.Comments,DiscussionItem.Object" +
        ",DiscussionItem.Group,DiscussionItem.ActivityState",
        "DiscussionGroup.GroupType,DiscussionGroup.Name");
      sql.Join = " INNERJOIN DiscussionGroup ON DiscussionItem.Group = DiscussionGroup.RefStr" +
        " INNERJOIN Person ON DiscussionGroup.Members = Person.RefStr";
      sql.Where = "(AND DiscussionItem.Active = 1 " +
        " Person.RefStr = " + aPersonRef.ToSqlString() + ")";
      AlfaDataSet ds = Cntx.GetDataSet(sql);
      ds.RenameColumn("DiscussionGroup.Name", "Name");
      ds.RenameColumn("DiscussionGroup.GroupType", "GroupType");
      ds.RenameColumn("DiscussionItem.RefStr", "ItemRef");
      ds.RenameColumn("DiscussionItem.Active", ActiveState);
      ds.RenameColumn("DiscussionItem.Status", "Status");
      ds.RenameColumn("DiscussionItem.ChangeDate", "ChangeDate");
      ds.RenameColumn("DiscussionItem.Comments", "Comments");
      ds.RenameColumn("DiscussionItem.Group", "GroupRef");
      ds.RenameColumn("DiscussionItem.Object", "Object");
      ds.RenameColumn("DiscussionItem.ActivityState", "ActivityState");
      AddObjectSpecificInfo(ds);
      for (int i = 0; i < ds.Count; i++) {
        AlfaDataSetRow row = ds[i];
        if (ds.GetString(i, "ActivityState") == "") {
          ds.SetValue(row, "ActivityState", ActiveState);
        }
        bool manageEnabled = ds.GetBool(i, "ObjectManageEnabled");
        bool contributionEnabled = ds.GetBool(i, "ObjectContributionEnabled");
        row.Category = GetRowCategory(manageEnabled, contributionEnabled);
        if (!manageEnabled && !contributionEnabled) {
          row.RowInfo = disabledRowInfo;
        }
      }

      AlfaDataSetInfo info = new AlfaDataSetInfo();
      ds.Info = info;
      info.CreateColInfo(SolTr.Translate("Group Type") + " / " + SolTr.Translate("Name"), ds.GetColIndex("Name"), 40);
      info.CreateColInfo(SolTr.Translate("Object"), ds.GetColIndex("ObjectImage"), 30);
      info.CreateColInfo(SolTr.Translate("Activity State"), ds.GetColIndex("ActivityState"), 20);
      info.CreateColInfo(SolTr.Translate("Discussion Status"), ds.GetColIndex("Status"), 20);
      info.CreateColInfo(SolTr.Translate("Date of Change"), ds.GetColIndex("ChangeDate"), 20);
      info.CreateColInfo(SolTr.Translate("Comments"), ds.GetColIndex("Comments"), 30);

      RestructureDiscussionDataSet(ds);
      return ds;
    }
    /// <summary>
    /// Adds display and permission columns for the artifact of each row. Artifacts are loaded in
    /// batches per class, reading the image properties, Status and Stereotype where the class has
    /// them. Each artifact status is then checked against the ArtifactStatuses and
    /// ContributionStatuses of its group's settings for that class.
    /// </summary>
    private void AddObjectSpecificInfo(AlfaDataSet ds) {
      ds.AddColumn("ObjectImage", AlfaValueType.String, false);
      ds.AddColumn("ObjectManageEnabled", AlfaValueType.Boolean, false);
      ds.AddColumn("ObjectContributionEnabled", AlfaValueType.Boolean, false);
      ds.AddColumn("ObjectStatus", AlfaValueType.String, false);
      ds.AddColumn("ObjectClassName", AlfaValueType.String, false);
      AlfaRefArray artifactRefs = ds.GetColumnRefArray("Object");
      artifactRefs.RemoveEmpty();
      artifactRefs.RemoveDuplications();
      // Maps each artifact reference to the indexes of the rows that show it, so that one load per
      // artifact can fill in every one of its rows.
      Hashtable refHashTable = ds.CreateHashTableForColumn("Object");
      AlfaStrArray objectClasses = new AlfaStrArray();

      AlfaRefArray remainingRefs = new AlfaRefArray(artifactRefs);
      // The loop ends because each SortReferencesByClass call moves one class's references out of
      // remainingRefs into sameClassGroup and returns that class's id. The continue for an unknown
      // class also depends on that.
      while (remainingRefs.Count > 0) {
        AlfaRefArray sameClassGroup = new AlfaRefArray();
        int classId = Cntx.ModelSource.SortReferencesByClass(remainingRefs, sameClassGroup);
        AlfaClass cls = Cntx.ModelSource.FindClassById(classId);
        if (cls == null) {
          continue;
        }
        string imageProperty = "";
        AlfaClassSettings clSetts = Cntx.ModelSource.ViewManager.GetDefaultClassSettings(cls.Name);
        if (clSetts != null) {
          if (clSetts.ImageProperties != "") imageProperty = clSetts.ImageProperties;
        }
        if (imageProperty == "") {
          imageProperty = cls.GetDefaultImageProperty();
        }
        string props = imageProperty;
        if (cls.HasProperty("Status")) {
          if (props != "") props += ",";
          props += "Status";
        }
        if (cls.HasStereotypes) {
          if (props != "") props += ",";
          props += "Stereotype";
        }
        AlfaDataSet artifactDs = Cntx.GetDataSet(sameClassGroup, props, "");
        int statusColIndex = artifactDs.GetColIndex("Status");
        int stereotypeColIndex = artifactDs.GetColIndex("Stereotype");
        for (int i = 0; i < artifactDs.Count; i++) {
          AlfaReference artifactRef = artifactDs[i].Reference;
          string image = artifactDs.GetCombinedString(i, imageProperty, " ", true);
          string className = cls.Name;
          string artifactStatus = "";
          if (statusColIndex != -1) {
            artifactStatus = artifactDs.GetString(i, "Status", false);
          }
          if (stereotypeColIndex != -1) {
            // Stereotyped artifacts get the "Class:Stereotype" form, which is the same form stored
            // in DGClass.ClassName, so the lookup key below can match.
            className += ":" + artifactDs.GetString(i, "Stereotype");
          }
          objectClasses.Adjoin(className);
          AlfaIntArray ar = (AlfaIntArray)refHashTable[artifactRef];
          if (ar != null) {
            for (int j = 0; j < ar.Count; j++) {
              int rowIndex = ar[j];
              ds.SetValue(rowIndex, "ObjectImage", image);
              ds.SetValue(rowIndex, "ObjectStatus", artifactStatus);
              ds.SetValue(rowIndex, "ObjectClassName", className);
            }
          }
        }
      }
      AlfaRefArray groupRefs = ds.GetColumnRefArray("GroupRef");
      groupRefs.RemoveEmpty();
      groupRefs.RemoveDuplications();
      if (groupRefs.Count > 0) {
        AlfaSql groupsSql = new AlfaSql("DiscussionGroup",
          "DGClass.ArtifactStatuses,DGClass.ContributionStatuses" +
          ",DGClass.ClassName" +
          ",DiscussionGroup.RefStr", "");
        groupsSql.Join = "INNERJOIN DiscussionGroup AS DGClass ON DGClass.Root = DiscussionGroup.RefStr";
        groupsSql.Where =
          "(AND DiscussionGroup.Root IS NULL " +
          " DiscussionGroup.RefStr ContainsOR " + groupRefs.ToSqlString() + ")";
        AlfaDataSet groupsDs = Cntx.GetDataSet(groupsSql);
        groupsDs.RenameColumn("DGClass.ClassName", "ClassName");
        groupsDs.RenameColumn("DGClass.ArtifactStatuses", "ArtifactStatuses");
        groupsDs.RenameColumn("DGClass.ContributionStatuses", "ContributionStatuses");
        Hashtable statusHashTable = new Hashtable();
        Hashtable contributionStatusHashTable = new Hashtable();
        for (int i = 0; i < groupsDs.Count; i++) {
          AlfaReference groupRef = groupsDs[i].Reference;
          string className = groupsDs.GetString(i, "ClassName");
          // Key format is group reference, "_", class name. For example, group G with class
          // "Requirement:Feature" gives "G_Requirement:Feature".
          string key = groupRef.ToString()+"_"+className;
          string states = groupsDs.GetString(i, "ArtifactStatuses");
          AlfaStrArray strArray = new AlfaStrArray();
          strArray.SetFromText(states);
          statusHashTable.Add(key, strArray);
          states = groupsDs.GetString(i, "ContributionStatuses");
          strArray = new AlfaStrArray();
          strArray.SetFromText(states);
          contributionStatusHashTable.Add(key, strArray);
        }
        for (int i = 0; i < ds.Count; i++) {
          // Permissions default to allowed. They are restricted only when the artifact has a
          // status and its group has settings for its class.
          bool manageEnabled = true;
          bool contributionEnabled = true;
          AlfaReference groupRef = ds.GetReference(i, "GroupRef");
          string className = ds.GetString(i, "ObjectClassName");
          string objectStatus = ds.GetString(i, "ObjectStatus");
          if (objectStatus != "") {
            string key = groupRef.ToString() + "_" + className;
            AlfaStrArray strArray = (AlfaStrArray)statusHashTable[key];
            if (strArray != null) {
              manageEnabled = strArray.Contains(objectStatus);
            }
            strArray = (AlfaStrArray)contributionStatusHashTable[key];
            if (strArray != null) {
              contributionEnabled = strArray.Contains(objectStatus);
            }
          }
          ds.SetValue(i, "ObjectManageEnabled", manageEnabled);
          ds.SetValue(i, "ObjectContributionEnabled", contributionEnabled);
        }
      }
    }
    /// <summary>
    /// Creates an item linked to the artifact and the group through relations only. No values are
    /// set on it.
    /// </summary>
    public AlfaInstance CreateDiscussionItem(AlfaReference aBaseRef, AlfaReference aGroupRef) {
      AlfaInstance ddInst = Cntx.CreateInstance("DiscussionItem");
      AlfaReference ddRef = ddInst.Reference;
      Cntx.AddRelation(ddRef, "Object", aBaseRef);
      Cntx.AddRelation(ddRef, "Group", aGroupRef);
      return ddInst;
    }
    #endregion
    #region Class Methods
    /// <summary>
    /// Converts "Class" or "Class:Stereotype" into a translated caption. For example,
    /// "Requirement:Feature" becomes the Requirement class caption, " : ", and the Feature
    /// stereotype caption. Raw names are translated instead when the class or stereotype is not
    /// found, and an empty stereotype caption adds nothing.
    /// </summary>
    public string GetClassCaption(string aClassName) {
      string clsCaption = Tr.TranslateMM(aClassName);
      AlfaClass cls = null;
      AlfaStrArray arr = new AlfaStrArray(aClassName, ":");
      if (arr.Count > 0) {
        cls = Cntx.ModelSource.FindClassByName(arr[0]);
        if (cls != null) {
          clsCaption = Tr.TranslateMM(cls.Caption);
        }
        else {
          clsCaption = Tr.TranslateMM(arr[0]);
        }
      }
      if (arr.Count > 1) {
        string stereoCaption = Tr.TranslateMM(arr[1]);
        if (cls != null) {
          AlfaStereotype aStereotype = cls.Stereotypes.Find(arr[1]);
          if (aStereotype != null) {
            stereoCaption = Tr.TranslateMM(aStereotype.Caption);
          }
        }
        if (stereoCaption != "") {
          clsCaption += " : " + stereoCaption;
        }
      }
      return clsCaption;
    }
    /// <summary>
    /// Returns one row per class name, sorted by translated caption. Each Name value keeps the raw
    /// class name and carries the caption as TranslatedDatum. The helper caption column is removed
    /// before the set is returned.
    /// </summary>
    public AlfaDataSet CreateClassCaptionsDataSet(AlfaStrArray classes) {
      AlfaDataSet dataSet = Cntx.CreateDataSet("", "");
      dataSet.AddColumn("Name", AlfaValueType.String, false);
      dataSet.AddColumn("TrCaption", AlfaValueType.String, false);
      for (int i = 0; i < classes.Count; i++) {
        string className = classes[i];
        string tranclaName = GetClassCaption(className);
        AlfaDataSetRow row = dataSet.AddEmptyRow();
        row[0].Set(className);
        row[1].Set(tranclaName);
      }
      dataSet.SortByColumn("TrCaption");
      for (int i = 0; i < dataSet.Count; i++) {
        AlfaStrValue value = (AlfaStrValue)dataSet[i][0];
        if (value.Defined()) {
          value.TranslatedDatum = dataSet.GetString(i, "TrCaption");
        }
      }
      dataSet.RemoveColumn("TrCaption");
      return dataSet;
    }
    #endregion
    #region Save DiscussionItems
    /// <summary>
    /// Saves the rows of a tree built by CreateDiscussionDataSet that are marked as changed. A row
    /// without an item gets a new DiscussionItem. Active is derived from whether the row's
    /// ActivityState is one of the group's InactiveStates; the grid's Active column is not read.
    /// Activation mail goes out on an inactive-to-active change when the group enables it, and a
    /// history entry is written when the status or comments change.
    /// </summary>
    public void UpdateDiscussionItems(AlfaReference aBaseRef, AlfaDataSet dsItems, PersonInfo aPersonInfo) {
      AlfaDataSet ds = dsItems;
      // The tree is expanded first so that the indexed loop reaches the group rows nested under
      // the title rows. Rows without a parent are the title rows and are skipped.
      ds.ExpandAllRows();
      // Only the date is kept, with no time part, unlike the history entries, which are stamped
      // with DateTime.Now.
      DateTime now = DateTime.Today;
      for (int i = 0; i < ds.Count; i++) {
        AlfaDataSetRow row = ds[i];
        if (row.Parent == null) continue;
        if (!row.Changed) continue;
        AlfaReference groupRef = ds.GetReference(i, "GroupRef");
        if (!groupRef.IsEmpty) {
          AlfaReference itemRef = ds.GetReference(i, "ItemRef");
          AlfaInstance inst = null;
          if (itemRef.IsEmpty) {
            inst = Cntx.CreateInstance("DiscussionItem");
            itemRef = inst.Reference;
            Cntx.AddRelation(itemRef, "Object", aBaseRef);
            Cntx.AddRelation(itemRef, "Group", groupRef);
            // The new instance receives Object and Group both as relations and as values.
            // SendActivationMail and CreateDiscussionHistoryItem read both of them from the
            // instance.
            inst.PutValue("Object", aBaseRef);
            inst.PutValue("Group", groupRef);
          } else {
            inst = Cntx.GetInstanceForUpdate(itemRef);
          }
          bool bActive = true;
          string activityState = ds.GetString(i, "ActivityState");
          string groupInactiveStates = ds.GetString(i, "InactiveStates");
          AlfaStrArray inactiveStates = new AlfaStrArray();
          inactiveStates.SetFromText(groupInactiveStates);
          if(inactiveStates.Contains(activityState)){
            bActive = false;
          }
          string status = ds.GetString(i, "Status", false);
          string comments = ds.GetString(i, "Comments");

          // The previous values must be read before the PutValue calls below, because the
          // comparisons that follow depend on them.
          bool prevActive = Cntx.GetBoolValue(inst, ActiveState);
          string prevStatus = Cntx.GetStrValue(inst, "Status", false);
          string prevComments = Cntx.GetStrValue(inst, "Comments");
          // The lookup runs only on a transition from inactive to active. The mail is sent before
          // the new values are written, and only when the group's settings enable activation mail.
          if (bActive && !prevActive) {
            AlfaDataSet groupInfo = GetGroupInfo(aBaseRef, groupRef);
            if (!AlfaDataSet.IsNullOrEmpty(groupInfo)) {
              string groupActivationTemplate = groupInfo.GetString(0, "ActivationTemplate");
              if (groupInfo.GetBool(0, "SendActivationMail")) {
                SendActivationMail(inst, groupActivationTemplate, aPersonInfo);
              }
            }
          }
          if (status != prevStatus) {
            Cntx.PutValue(inst, "ChangeDate", now);
          }
          Cntx.PutValue(inst,ActiveState, bActive);
          Cntx.PutValue(inst, "Status", status);
          Cntx.PutValue(inst, "ActivityState", activityState);
          Cntx.PutValue(inst,"Comments", comments);
          // This must run after the PutValue calls, because CreateDiscussionHistoryItem copies its
          // Status, ActivityState and Comments from the instance. A change to ActivityState alone
          // writes no history.
          if ((status != prevStatus) || (comments != prevComments)) {
            CreateDiscussionHistoryItem(inst, aPersonInfo);
          }
        }
      }
    }
    #endregion
  }
}
