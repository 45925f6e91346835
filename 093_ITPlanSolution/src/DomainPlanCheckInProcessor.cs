/*
 * Checks in an approved solution-domain project by copying its solution domains onto master Domain
 * objects. CheckIn refuses to run inside an open transaction, takes a lock and checks the project
 * status, then calls Init to load the solution domains, their audit data and their operations, and
 * to map each solution domain to its BaseDomain. In one transaction it creates or updates masters,
 * mirrors the hierarchy, moves objects out of deleted domains and retires the project; a second
 * transaction deletes the masters of deleted domains. The ReAssign helpers move one relation each,
 * choosing the property from the object's current Category and the operation's target Category.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
namespace ITPlanSolution
{
  /// <summary>
  /// All state is filled by Init inside CheckIn, so the private helpers depend on CheckIn having
  /// run Init first.
  /// </summary>
  class DomainPlanCheckInProcessor
  {
    private IAlfaContext Cntx;
    private ArtifactManager artifactMngr;
    private DomainManager domManager;
    private DomainPlanManager domainPlanManager;
    /// <summary>
    /// Project whose SolutionDomain and SolutionDomainOperation rows are processed; it stays Empty
    /// until the constructor sets it.
    /// </summary>
    private AlfaReference prjRef = AlfaReference.Empty;
    private AlfaDataSet solDS;
    private AlfaDataSet invDS;
    private AlfaDataSet operDS;
    /// <summary>
    /// Maps each solution domain reference to its master Domain (BaseDomain); the value is an empty
    /// reference while no master exists yet. CreateNewDomain updates it, so the later passes in
    /// CheckIn see masters that were just created.
    /// </summary>
    private Hashtable invBySol = new Hashtable();
    /// <summary>
    /// Last-update audit rows for the loaded solution domains, which UpdateExistDomain uses to skip
    /// domains never edited after creation.
    /// </summary>
    private AlfaDataSet auditDS;
    /// <summary>
    /// Cache for ValidatePropertyForRelation, keyed by source class id, property name and target
    /// class id.
    /// </summary>
    private Dictionary<string, bool> typeInfoDic = new Dictionary<string, bool>();
    /// <summary>
    /// Only stores the context and project; nothing is loaded until CheckIn calls Init.
    /// </summary>
    public DomainPlanCheckInProcessor(IAlfaContext aCntx, AlfaReference aPrjRef)
    {
      Cntx = aCntx;
      prjRef = aPrjRef;
    }
    private void Init()
    {
      // Cleared first because invBySol.Add below throws on a key already present, which would
      // happen if CheckIn ran twice on the same instance.
      invBySol.Clear();
      domManager = new DomainManager(Cntx);
      domainPlanManager = new DomainPlanManager(Cntx);
      AlfaSql dsSql = new AlfaSql("Domain", "LevelIDNum,LevelID,Name,BelongsTo", "");
      invDS = Cntx.GetDataSet(dsSql);
      dsSql = new AlfaSql("SolutionDomain", "BaseDomain,LevelIDNum,LevelID,Name,BelongsTo,Targets,Deleted", "");
      // Restricts the solution domains to those whose Project relation contains this project.
      dsSql.Where = "Project CONTAINS " + prjRef.ToSqlString();
      solDS = Cntx.GetDataSet(dsSql);
      AlfaRefArray loadedObjRefs = solDS.GetRowsReferences();
      // Audit data is fetched for exactly the references just loaded, so each row in solDS can
      // have a matching audit row.
      auditDS = DBAuditManager.GetObjectsLastUpdate(Cntx.ModelSource, loadedObjRefs);
      for (int i = 0; i < solDS.Count; i++)
      {
        AlfaReference solDomain = solDS[i].Reference;
        AlfaReference invDomain = solDS.GetReference(i, "BaseDomain");
        // An empty BaseDomain is stored as is; the first pass of CheckIn reads that emptiness to
        // decide between creating and updating a master.
        invBySol.Add(solDomain, invDomain);
      }
      // Each operation row says that Object moves from the Source solution domain to Target, with
      // a UseCase and a target Category; CopyDomainToSuccessor reads these columns.
      dsSql = new AlfaSql("SolutionDomainOperation", "Object,Source,Target,UseCase,Category", "");
      dsSql.Where = "Project CONTAINS " + prjRef.ToSqlString();
      operDS = Cntx.GetDataSet(dsSql);
      artifactMngr = new ArtifactManager(Cntx);
    }
    public void CheckIn()
    {
      // The check-in opens and ends its own transactions, so it rejects a caller's transaction
      // that is already active.
      if (Cntx.ModelSource.GetActiveTransaction() != null)
        throw new AlfaSolutionException(SolTr.Translate("The check-in cannot be executed during the transaction."));
      bool trSucceeded = false;
      Cntx.StartTransaction();
      try
      {
        // The lock is taken inside the new transaction, before the status check and before any
        // data is read.
        Cntx.SetTrLock("CheckInSolutionDomainProject");
        string apprStatus = Cntx.ReleaseStatusManager.GetApprovedStatus("SolutionDomainProject");
        // Only a project whose Status equals the approved status of SolutionDomainProject can be
        // checked in; any other value throws and the transaction ends unsuccessful.
        if (Cntx.GetStrValue(prjRef, "Status", false) != apprStatus)
          throw new AlfaSolutionException(string.Format(SolTr.Translate("The solution domain project cannot be checked in because it does not have the status '{0}'."), apprStatus));
        // The root solution domain is read here so the hierarchy pass can leave the root master's
        // parent alone.
        AlfaReference rootSolDomain = Cntx.GetRefValue(prjRef, "SolutionDomain");
        Init();
        // create new master documents
        for (int i = 0; i < solDS.Count; i++)
          if (!solDS.GetBool(i, "Deleted"))
          {
            // A solution domain with no master gets a new Domain; otherwise its existing master is
            // refreshed. Deleted domains are skipped because their masters are removed at the end.
            if (((AlfaReference)invBySol[solDS[i].Reference]).IsEmpty)
              CreateNewDomain(solDS[i].Reference);
            else
              UpdateExistDomain(solDS[i].Reference);
          }
        // Runs after every non-deleted domain has a master, so a parent created in the first pass
        // is already in invBySol when its children are re-linked.
        for (int i = 0; i < solDS.Count; i++)
          if (!solDS[i].Reference.Equals(rootSolDomain) && !solDS.GetBool(i, "Deleted"))
            UpdateHierarchy(solDS[i].Reference);
        // Deleted domains are handled last so that every target domain they hand objects to
        // already has its master.
        for (int i = 0; i < solDS.Count; i++)
          if (solDS.GetBool(i, "Deleted"))
            CopyDomainToSuccessor(solDS[i].Reference);

        // The project is opened for update before its Status is written.
        Cntx.GetInstanceForUpdate(prjRef);
        // The retired status set is a comma-separated list and the project takes its first entry;
        // with an empty set the status stays approved.
        AlfaStrArray strArray = new AlfaStrArray(Cntx.ReleaseStatusManager.GetRetiredStatusSet("SolutionDomainProject"), ',');
        if (strArray.Count > 0)
          Cntx.PutValue(prjRef, "Status", strArray[0]);
        // Set only after every step succeeded, so the finally block ends the transaction as failed
        // when any step threw.
        trSucceeded = true;
      }
      finally
      {
        Cntx.EndTransaction(trSucceeded);
      }
      // Master deletion runs in its own transaction after the relation moves above have been
      // committed; a failure here leaves that first commit in place.
      Cntx.StartTransaction();
      trSucceeded = false;
      try
      {
        for (int i = 0; i < solDS.Count; i++)
          if (solDS.GetBool(i, "Deleted"))
          {
            // Reads BaseDomain as loaded in Init; deleted rows never went through CreateNewDomain,
            // so this is the master they had before the check-in.
            AlfaReference invDomain = solDS.GetReference(i, "BaseDomain");
            if (!invDomain.IsEmpty)
              Cntx.DeleteInstance(invDomain);
          }
        trSucceeded = true;
      }
      finally
      {
        Cntx.EndTransaction(trSucceeded);
      }

    }
    /// <summary>
    /// Creates a master Domain, writes it back into the solution domain's BaseDomain, copies the
    /// artifact properties and the ShotName, LevelID and LevelIDNum fields, and records the pair in
    /// invBySol.
    /// </summary>
    private AlfaReference CreateNewDomain(AlfaReference solDomain)
    {
      AlfaReference invRef = Cntx.CreateInstance("Domain").Reference;
      Cntx.PutValue(solDomain, "BaseDomain", invRef);
      artifactMngr.CopyArtifactProperties(solDomain, invRef, true);
      Cntx.CopyInstance(solDomain, invRef, "ShotName,LevelID,LevelIDNum");
      invBySol[solDomain] = invRef;
      return invRef;
    }
    /// <summary>
    /// Copies the solution domain onto its existing master, but skips it when the audit shows it
    /// was never changed after creation.
    /// </summary>
    private void UpdateExistDomain(AlfaReference solDomain)
    {
      AlfaReference invRef = (AlfaReference)invBySol[solDomain];
      // Returns when the map holds no entry or only an empty master reference, since there is
      // nothing to update.
      if (invRef == null || invRef.IsEmpty)
        return;
      AlfaDataSetRow auditRow = auditDS.Rows.FindRowByReference(solDomain);
      if (auditRow != null)
      {
        DateTime createDate = Cntx.GetDateTimeValue(solDomain, "CREATION_DATE");
        DateTime lastUpdate = auditRow.GetDate(auditDS.GetColIndex("LastUpdate"));
        // Equal creation and last-update times mean the solution domain was not edited since it
        // was created, so the master is left as is. Without an audit row the copy always runs.
        if (createDate == lastUpdate)
          return;
      }
      Cntx.GetInstanceForUpdate(invRef);
      artifactMngr.CopyArtifactProperties(solDomain, invRef, true);
      Cntx.CopyInstance(solDomain, invRef, "ShotName,LevelID,LevelIDNum");
    }
    /// <summary>
    /// Makes the master's BelongsTo match the solution domain's parent, translated through
    /// invBySol. For example, with solution S under P, invBySol[P] = MP and S's master under X, the
    /// relation to X is removed and one to MP is added.
    /// </summary>
    private void UpdateHierarchy(AlfaReference solRef)
    {
      AlfaReference invRef = (AlfaReference)invBySol[solRef];
      AlfaReference invParent = Cntx.GetRefValue(invRef, "BelongsTo");
      AlfaReference solParent = Cntx.GetRefValue(solRef, "BelongsTo");
      // A solution domain without a parent leaves its master without a parent too, removing any
      // existing one.
      if (solParent.IsEmpty)
      {
        if (!invParent.IsEmpty)
          Cntx.RemoveRelation(invRef, "BelongsTo", invParent);
        return;
      }
      AlfaReference trgInvParentRef = (AlfaReference)invBySol[solParent];
      // When the master already hangs under the translated parent, nothing changes.
      if (!trgInvParentRef.Equals(invParent))
      {
        if (!invParent.IsEmpty)
          Cntx.RemoveRelation(invRef, "BelongsTo", invParent);
        Cntx.AddRelation(invRef, "BelongsTo", trgInvParentRef);
      }
    }
    /// <summary>
    /// Moves every object that an operation row assigns from the deleted solution domain to its
    /// target domain, dispatching on the row's UseCase.
    /// </summary>
    private void CopyDomainToSuccessor(AlfaReference srcSolDomain)
    {
      if (operDS == null)
        return;
      AlfaReference srcInvDomain = (AlfaReference)invBySol[srcSolDomain];
      // Operations are matched by Source equal to the deleted solution domain; with none found the
      // method returns.
      AlfaDataSetRowArray rows = operDS.FindRowsByValue("Source", srcSolDomain);
      if (rows == null)
        return;
      for (int i = 0; i < rows.Count; i++)
      {
        AlfaReference aObjRef = rows[i].GetReference(operDS.GetColIndex("Object"));
        AlfaReference trgSolDomain = rows[i].GetReference(operDS.GetColIndex("Target"));
        string trgCategory = rows[i].GetString(operDS.GetColIndex("Category"), true);
        string strUsaCase = rows[i].GetString(operDS.GetColIndex("UseCase"), true);
        DomainPlanManager.UseCaseTypes usaCase = DomainPlanManager.UseCaseTypes.Unknown;
        // Use cases starting with "CustomReferences_" name a custom property and keep the full
        // string for GetCustomDomainProp; any other string must parse as a UseCaseTypes name, or
        // the row is skipped.
        if (strUsaCase.StartsWith("CustomReferences_"))
          usaCase = DomainPlanManager.UseCaseTypes.CustomReferences;
        else if (!Enum.TryParse<DomainPlanManager.UseCaseTypes>(strUsaCase, out usaCase))
          continue;

        AlfaReference trgInvDomain = (AlfaReference)invBySol[trgSolDomain];

        // The move needs a target master plus a non-empty object and target; otherwise the row is
        // ignored.
        if (trgInvDomain != null && !trgInvDomain.IsEmpty && !aObjRef.IsEmpty && !trgSolDomain.IsEmpty)
        {
          AlfaDataSet objDS = null;
          AlfaProperty customProp = null;
          if (usaCase == DomainPlanManager.UseCaseTypes.CustomReferences)
            customProp = domainPlanManager.GetCustomDomainProp(strUsaCase);
          if (usaCase != DomainPlanManager.UseCaseTypes.Unknown)
            objDS = domManager.GetDomainObjectsDataSet(srcInvDomain, strUsaCase, srcSolDomain, customProp);

          switch (usaCase)
          {
            case DomainPlanManager.UseCaseTypes.Unknown:
              break;
            // Functional modules are moved directly on their Domain relation, without looking at
            // the current or target category.
            case DomainPlanManager.UseCaseTypes.FunctionalModule:

              Cntx.RemoveRelation(aObjRef, "Domain", srcInvDomain);
              Cntx.AddRelation(aObjRef, "Domain", trgInvDomain);
              break;
            case DomainPlanManager.UseCaseTypes.Demand:
              ReAssignDemand(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain);
              break;
            case DomainPlanManager.UseCaseTypes.BusinessSupport:
              ReAssignBusinessSupport(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain);
              break;
            case DomainPlanManager.UseCaseTypes.Project:
              ReAssignProject(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain);
              break;

            // Roles and user groups are re-linked between the solution domains themselves, not
            // their masters.
            case DomainPlanManager.UseCaseTypes.Role:
              ReAssignRole(objDS, trgCategory, srcSolDomain, aObjRef, trgSolDomain);
              break;
            case DomainPlanManager.UseCaseTypes.ITStrategyMap:
              ReAssignITMasterPlanMap_ITStrategyMap(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain);
              break;
            case DomainPlanManager.UseCaseTypes.ITSolutionMap:
              ReAssignProp(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain, "XObjects2Refs");
              ReAssignProp(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain, "XObjects2");
              break;
            case DomainPlanManager.UseCaseTypes.ITMasterPlanMap:
              ReAssignITMasterPlanMap_ITStrategyMap(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain);
              break;
            case DomainPlanManager.UseCaseTypes.StrategicBusinessSupport:
              ReAssignBusinessSupport(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain);
              break;
            case DomainPlanManager.UseCaseTypes.TacticalBusinessSupport:
              ReAssignBusinessSupport(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain);
              break;
            case DomainPlanManager.UseCaseTypes.ValueNode:
              ReAssignValueNode(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain);
              break;
            case DomainPlanManager.UseCaseTypes.AffectingPolicies:
              ReAssignPolicies(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain, " Type = 'Is Affected' ");
              break;
            case DomainPlanManager.UseCaseTypes.ImplementedPolicies:
              ReAssignPolicies(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain, " Type = 'Implements' ");
              break;
            case DomainPlanManager.UseCaseTypes.BusinessAppraisal:
              ReAssignProp(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain, "XObject");
              break;
            case DomainPlanManager.UseCaseTypes.UserGroup:
              ReAssignUserGroup(objDS, trgCategory, srcSolDomain, aObjRef, trgSolDomain);
              break;
            case DomainPlanManager.UseCaseTypes.CustomReferences:
              ReAssignCustomReference(objDS, trgCategory, srcInvDomain, aObjRef, trgInvDomain, customProp);
              break;
            // Generic move: a Primary object is detached through its own Domain relation,
            // otherwise through the source's AssociatedObjects. It is then attached as Primary or
            // associated according to the operation's target Category; continue moves on to the
            // next operation row.
            default:
              {
                string assocProperty = "AssociatedObjects";
                if (aObjRef == null)
                  continue;
                AlfaDataSetRow objRow = objDS.Rows.FindRowByReference(aObjRef);
                if (objRow == null)
                  continue;
                if (objRow.Category == "Primary")
                  Cntx.RemoveRelation(aObjRef, "Domain", srcInvDomain);
                else
                  Cntx.RemoveRelation(srcInvDomain, assocProperty, aObjRef);
                if (trgCategory == "Primary")
                  Cntx.AddRelation(aObjRef, "Domain", trgInvDomain);
                else
                  Cntx.AddRelation(trgInvDomain, assocProperty, aObjRef);
              }
              break;
          }
        }
      }
    }
    /// <summary>
    /// Same pattern as the generic case, but the Primary link uses the custom property's name;
    /// nothing happens when no custom property was resolved.
    /// </summary>
    private void ReAssignCustomReference(AlfaDataSet objDS, string trgCategory, AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc, AlfaProperty customProp)
    {
      if (customProp != null)
        try
        {
          string assocProperty = "AssociatedObjects";
          if (objRef == null)
            return;
          AlfaDataSetRow objRow = objDS.Rows.FindRowByReference(objRef);
          if (objRow == null)
            return;
          if (objRow.Category == "Primary")
            Cntx.RemoveRelation(objRef, customProp.Name, fromProc);
          else
            Cntx.RemoveRelation(fromProc, assocProperty, objRef);
          if (trgCategory == "Primary")
            Cntx.AddRelation(objRef, customProp.Name, toProc);
          else
            Cntx.AddRelation(toProc, assocProperty, objRef);
        }
        catch (Exception)
        {
          throw;
        }
    }
    /// <summary>
    /// A Primary object stays Primary, with its XObject moved to the target master. An associated
    /// object is moved between the masters' AssociatedObjects only where
    /// ValidatePropertyForRelation allows each step.
    /// </summary>
    private void ReAssignBusinessSupport(AlfaDataSet objDS, string trgCategory, AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
    {
      if (objRef == null)
        return;
      AlfaDataSetRow objRow = objDS.Rows.FindRowByReference(objRef);
      if (objRow == null)
        return;
      if (objRow.Category == "Primary")
      {
        Cntx.RemoveRelation(objRef, "XObject", fromProc);
        Cntx.AddRelation(objRef, "XObject", toProc);
        return;
      }
      else
      {
        string assocProperty = "AssociatedObjects";
        if (ValidatePropertyForRelation(fromProc, assocProperty, objRef))
          Cntx.RemoveRelation(fromProc, assocProperty, objRef);
        if (ValidatePropertyForRelation(toProc, assocProperty, objRef))
          Cntx.AddRelation(toProc, assocProperty, objRef);
      }
    }
    /// <summary>
    /// Same as the business support move, but with the Primary link held in the given property;
    /// ITSolutionMap calls it once for XObjects2Refs and once for XObjects2.
    /// </summary>
    private void ReAssignProp(AlfaDataSet objDS, string trgCategory, AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc, string propertyName)
    {
      string assocProperty = "AssociatedObjects";
      if (objRef == null)
        return;
      AlfaDataSetRow objRow = objDS.Rows.FindRowByReference(objRef);
      if (objRow == null)
        return;
      if (objRow.Category == "Primary")
      {
        Cntx.RemoveRelation(objRef, propertyName, fromProc);
        Cntx.AddRelation(objRef, propertyName, toProc);
        return;
      }
      else
      {
        if (ValidatePropertyForRelation(fromProc, assocProperty, objRef))
          Cntx.RemoveRelation(fromProc, assocProperty, objRef);
        if (ValidatePropertyForRelation(toProc, assocProperty, objRef))
          Cntx.AddRelation(toProc, assocProperty, objRef);
      }
    }
    /// <summary>
    /// Moves a role's Object relation from the source solution domain to the target; a non-Primary
    /// role is moved through AssociatedObjects instead.
    /// </summary>
    private void ReAssignRole(AlfaDataSet objDS, string trgCategory, AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
    {
      string assocProperty = "AssociatedObjects";
      if (objRef == null)
        return;
      AlfaDataSetRow objRow = objDS.Rows.FindRowByReference(objRef);
      if (objRow == null)
        return;
      if (objRow.Category == "Primary")
      {
        Cntx.RemoveRelation(objRef, "Object", fromProc);
        Cntx.AddRelation(objRef, "Object", toProc);
        return;
      }
      else
      {
        if (ValidatePropertyForRelation(fromProc, assocProperty, objRef))
          Cntx.RemoveRelation(fromProc, assocProperty, objRef);
        if (ValidatePropertyForRelation(toProc, assocProperty, objRef))
          Cntx.AddRelation(toProc, assocProperty, objRef);
      }
    }
    /// <summary>
    /// Here the domain side owns ResponsibleUserGroups, so the relation is removed from the source
    /// and added on the target rather than changed on the object.
    /// </summary>
    private void ReAssignUserGroup(AlfaDataSet objDS, string trgCategory, AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
    {
      if (objRef == null)
        return;
      AlfaDataSetRow objRow = objDS.Rows.FindRowByReference(objRef);
      if (objRow == null)
        return;
      if (objRow.Category == "Primary")
      {
        Cntx.RemoveRelation(fromProc, "ResponsibleUserGroups", objRef);
        Cntx.AddRelation(toProc, "ResponsibleUserGroups", objRef);
        return;
      }
      string assocProperty = "AssociatedObjects";
      if (ValidatePropertyForRelation(fromProc, assocProperty, objRef))
        Cntx.RemoveRelation(fromProc, assocProperty, objRef);
      if (ValidatePropertyForRelation(toProc, assocProperty, objRef))
        Cntx.AddRelation(toProc, assocProperty, objRef);
    }
    /// <summary>
    /// The Primary link of a demand lives on a DemandArch row joining domain and demand. When no
    /// such row exists for the source, the method returns without any change, even for an
    /// associated demand.
    /// </summary>
    private void ReAssignDemand(AlfaDataSet objDS, string trgCategory, AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
    {
      string assocProperty = "AssociatedObjects";
      if (objRef == null)
        return;
      AlfaDataSetRow objRow = objDS.Rows.FindRowByReference(objRef);
      if (objRow == null)
        return;
      AlfaSql dsSql = new AlfaSql("DemandArch", "", "");
      dsSql.Where = "(AND Object CONTAINS " + fromProc.ToSqlString() + " Demand CONTAINS " + objRef.ToSqlString() + ")";
      AlfaDataSet archDS = Cntx.GetDataSet(dsSql);
      if (archDS.Count == 0)
        return;
      // Only the first matching DemandArch row is re-pointed.
      AlfaReference modelRef = archDS[0].Reference;
      string realeship = "Object";
      if (objRow.Category == "Primary")
      {
        Cntx.RemoveRelation(modelRef, realeship, fromProc);
      }
      else
      {
        if (ValidatePropertyForRelation(fromProc, assocProperty, objRef))
          Cntx.RemoveRelation(fromProc, assocProperty, objRef);
      }
      // The target side follows the operation's category. For example, a demand that is Primary
      // now but has a non-Primary target category loses the source from the arch row's Object and
      // is added to the target's AssociatedObjects.
      if (trgCategory == "Primary")
        Cntx.AddRelation(modelRef, realeship, toProc);
      else
      {
        if (ValidatePropertyForRelation(toProc, assocProperty, objRef))
          Cntx.AddRelation(toProc, assocProperty, objRef);
      }
    }
    /// <summary>
    /// The extra filter narrows ITPolicyArch by Type. For example, AffectingPolicies yields "(AND
    /// Object CONTAINS &lt;src&gt; Policy CONTAINS &lt;obj&gt;  Type = 'Is Affected'  )".
    /// </summary>
    private void ReAssignPolicies(AlfaDataSet objDS, string trgCategory, AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc, string filter)
    {

      if (objRef == null)
        return;
      AlfaDataSetRow objRow = objDS.Rows.FindRowByReference(objRef);
      if (objRow == null)
        return;
      if (objRow.Category == "Primary")
      {
        AlfaSql sql = new AlfaSql("ITPolicyArch", "", "");
        sql.Where = "(AND Object CONTAINS " + fromProc.ToSqlString() + " Policy CONTAINS " + objRef.ToSqlString() + " " + filter + " )";
        AlfaDataSet archDS = Cntx.GetDataSet(sql);
        if (archDS.Count == 0)
          return;
        AlfaReference policyArchModelRef = archDS[0].Reference;
        string assocModelProperty = "Object";
        Cntx.RemoveRelation(policyArchModelRef, assocModelProperty, fromProc);
        Cntx.AddRelation(policyArchModelRef, assocModelProperty, toProc);

      }
      else
      {
        string assocProperty = "AssociatedObjects";
        if (ValidatePropertyForRelation(fromProc, assocProperty, objRef))
          Cntx.RemoveRelation(fromProc, assocProperty, objRef);
        if (ValidatePropertyForRelation(toProc, assocProperty, objRef))
          Cntx.AddRelation(toProc, assocProperty, objRef);
      }
    }
    /// <summary>
    /// Used for both IT map kinds: both XObjects2 and XObjects2Refs are moved, and then map views
    /// listing the old reference in HiddenXObjects2 or TmpXObjects2 are updated too.
    /// </summary>
    private void ReAssignITMasterPlanMap_ITStrategyMap(AlfaDataSet objDS, string trgCategory, AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
    {
      string assocProperty = "AssociatedObjects";
      if (objRef == null)
        return;
      AlfaDataSetRow objRow = objDS.Rows.FindRowByReference(objRef);
      if (objRow == null)
        return;
      bool removed = false;
      bool added = false;
      if (objRow.Category == "Primary")
      {
        Cntx.RemoveRelation(objRef, "XObjects2", fromProc);
        Cntx.RemoveRelation(objRef, "XObjects2Refs", fromProc);
      }
      else
      {
        // removed and added record whether the association steps actually ran; the view update
        // below only happens when one of them did.
        removed = ValidatePropertyForRelation(fromProc, assocProperty, objRef);
        if (removed)
          Cntx.RemoveRelation(fromProc, assocProperty, objRef);
      }
      if (trgCategory == "Primary")
      {
        Cntx.AddRelation(objRef, "XObjects2", toProc);
        Cntx.AddRelation(objRef, "XObjects2Refs", toProc);
      }
      else
      {
        added = ValidatePropertyForRelation(toProc, assocProperty, objRef);
        if (added)
          Cntx.AddRelation(toProc, assocProperty, objRef);
      }

      // For a Primary object, each map view holding the source master in its hidden or temporary
      // list gets the target master in its place.
      if (objRow.Category == "Primary")
      {
        // need to report the operation if it is included in an existing ITStrategyMap or ITMasterPlan
        AlfaSql sql = new AlfaSql("ITMapView", "HiddenXObjects2,TmpXObjects2");
        sql.Where = "(OR HiddenXObjects2 CONTAINS " + fromProc.ToSqlString() + " TmpXObjects2 CONTAINS " + fromProc.ToSqlString() + ")";
        AlfaDataSet ds = Cntx.GetDataSet(sql);
        for (int i = 0; i < ds.Count; i++)
        {
          if (ds.GetRefArray(i, "HiddenXObjects2").Contains(fromProc))
          {
            Cntx.RemoveRelation(ds[i].Reference, "HiddenXObjects2", fromProc);
            Cntx.AddRelation(ds[i].Reference, "HiddenXObjects2", toProc);
          }
          if (ds.GetRefArray(i, "TmpXObjects2").Contains(fromProc))
          {
            Cntx.RemoveRelation(ds[i].Reference, "TmpXObjects2", fromProc);
            Cntx.AddRelation(ds[i].Reference, "TmpXObjects2", toProc);
          }
        }

      }
      else
      {
        // For an associated object, each view listing the object in either list issues the same
        // AssociatedObjects remove and add again, once per list that matches.
        if (added || removed)
        {
          // need to report the operation if it is included in an existing ITStrategyMap or ITMasterPlan
          AlfaSql sql = new AlfaSql("ITMapView", "HiddenXObjects2,TmpXObjects2");
          sql.Where = "(OR HiddenXObjects2 CONTAINS " + objRef.ToSqlString() + " TmpXObjects2 CONTAINS " + objRef.ToSqlString() + ")";
          AlfaDataSet ds = Cntx.GetDataSet(sql);
          for (int i = 0; i < ds.Count; i++)
          {
            if (ds.GetRefArray(i, "HiddenXObjects2").Contains(objRef))
            {
              if (removed)
                Cntx.RemoveRelation(fromProc, assocProperty, objRef);
              if (added)
                Cntx.AddRelation(toProc, assocProperty, objRef);
            }
            if (ds.GetRefArray(i, "TmpXObjects2").Contains(objRef))
            {
              if (removed)
                Cntx.RemoveRelation(fromProc, assocProperty, objRef);
              if (added)
                Cntx.AddRelation(toProc, assocProperty, objRef);
            }

          }
        }
      }
    }
    /// <summary>
    /// Returns true only when both references are non-empty, the source class has a global property
    /// of that name and the target class is known. Results are cached per key such as
    /// "12_AssociatedObjects_40" for class ids 12 and 40. Empty references return false without
    /// being cached.
    /// </summary>
    private bool ValidatePropertyForRelation(AlfaReference fromRef, string aProperty, AlfaReference toRef)
    {
      bool result = false;
      if (AlfaReference.IsNullOrEmpty(fromRef) || AlfaReference.IsNullOrEmpty(toRef))
        return result;
      string key = fromRef.ClassId.ToString() + "_" + aProperty + "_" + toRef.ClassId.ToString();
      if (typeInfoDic.TryGetValue(key, out result))
        return result;

      AlfaClass aClass = Cntx.ModelSource.FindClassById(fromRef.ClassId);
      if (aClass != null && aClass.GlobalProperties.Find(aProperty) != null)
      {
        AlfaClass toClass = Cntx.ModelSource.FindClassById(toRef.ClassId);
        if (toClass != null)
          result = true;
      }
      typeInfoDic.Add(key, result);
      return result;
    }
    /// <summary>
    /// A Primary value node is moved by re-pointing the Object of its first ValueNodeArch row, and
    /// nothing changes when there is no row. An associated one is moved between the masters'
    /// AssociatedObjects.
    /// </summary>
    private void ReAssignValueNode(AlfaDataSet objDS, string trgCategory, AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
    {
      if (objRef == null)
        return;
      AlfaDataSetRow objRow = objDS.Rows.FindRowByReference(objRef);
      if (objRow == null)
        return;
      if (objRow.Category == "Primary")
      {
        AlfaSql sql = new AlfaSql("ValueNodeArch", "", "");
        sql.Where = "(AND Object CONTAINS " + fromProc.ToSqlString() + " ValueNode CONTAINS " + objRef.ToSqlString() + ")";
        AlfaDataSet archDS = Cntx.GetDataSet(sql);
        if (archDS.Count == 0)
          return;
        AlfaReference valueNodeArchModelRef = archDS[0].Reference;
        string assocModelProperty = "Object";
        Cntx.RemoveRelation(valueNodeArchModelRef, assocModelProperty, fromProc);
        Cntx.AddRelation(valueNodeArchModelRef, assocModelProperty, toProc);

      }
      else
      {
        string assocProperty = "AssociatedObjects";
        if (ValidatePropertyForRelation(fromProc, assocProperty, objRef))
          Cntx.RemoveRelation(fromProc, assocProperty, objRef);
        if (ValidatePropertyForRelation(toProc, assocProperty, objRef))
          Cntx.AddRelation(toProc, assocProperty, objRef);
      }
    }
    /// <summary>
    /// A Primary project is moved through its first ProjectArch row's Object, and nothing changes
    /// when there is no row. An associated project is moved through AssociatedObjects, with each
    /// step checked by ValidatePropertyForRelation.
    /// </summary>
    private void ReAssignProject(AlfaDataSet objDS, string trgCategory, AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
    {
      if (objRef == null)
        return;
      AlfaDataSetRow objRow = objDS.Rows.FindRowByReference(objRef);
      if (objRow == null)
        return;
      if (objRow.Category == "Primary")
      {
        AlfaSql sql = new AlfaSql("ProjectArch", "", "");
        sql.Where = "(AND Object CONTAINS " + fromProc.ToSqlString() + " Project CONTAINS " + objRef.ToSqlString() + ")";
        AlfaDataSet archDS = Cntx.GetDataSet(sql);
        if (archDS.Count == 0)
          return;
        AlfaReference projectArchModelRef = archDS[0].Reference;
        string assocModelProperty = "Object";
        Cntx.RemoveRelation(projectArchModelRef, assocModelProperty, fromProc);
        Cntx.AddRelation(projectArchModelRef, assocModelProperty, toProc);

      }
      else
      {
        string assocProperty = "AssociatedObjects";
        if (ValidatePropertyForRelation(fromProc, assocProperty, objRef))
          Cntx.RemoveRelation(fromProc, assocProperty, objRef);
        if (ValidatePropertyForRelation(toProc, assocProperty, objRef))
          Cntx.AddRelation(toProc, assocProperty, objRef);
      }
    }

  }
}
