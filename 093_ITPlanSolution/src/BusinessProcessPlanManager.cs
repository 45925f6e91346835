/*
 * Copies inventory business process models into solution models and tracks planned reassignments
 * of related items between processes. CreateSolutionModel clones each process into a
 * SolutionBusinessProcess, then rebuilds the BelongsTo hierarchy from a map of inventory to
 * solution references. CopyBusinessProcessIntoSolution and CopyBusinessProcessIntoInventory move
 * services, organizations, object data and domains between the two sides. The UseCases label table
 * feeds GetUseCase, whose value picks a query in CreateDataSet; GetReassignStatistic sums those
 * same queries and compares the total with the recorded SolutionPROCOperation instances.
 * CheckInSolution writes an XML snapshot of the process tree inside a transaction under a named
 * lock, then hands the model to a processor for check-in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution {

    /// <summary>
    /// Inherits the Cntx context used throughout from SolutionManager. GetFromGlobals stores one
    /// instance per global-variable set, so the custom-property cache held below is reused by every
    /// caller that goes through it.
    /// </summary>
    [AlfaClass("SolutionManagerHandler")]
    public class BusinessProcessPlanManager: SolutionManager {

        /// <summary>
        /// Props that are copied when an inventory process is copied in a solution.
        /// </summary>
        /// <remarks>Keep it short, long solutions might explode (4000 byte limit)</remarks>
        public const string CopyProcProps = "ShotName,LevelID,LevelIDNum,Version,ARIS_GUID";

        /// <summary>
        /// What parts of the business process will be changed in a PROC-Aktualisierung
        /// </summary>
        public enum UseCaseTypes {
            /// <summary>
            /// GetUseCase returns this for a label missing from the UseCases table; CreateDataSet
            /// returns null for it.
            /// </summary>
            UNKNOWN,
            APP,            // Applications
            BSP,            // Business Supports
            BSP_TACT,       // Tactical BSP
            BSP_STRG,       // Strategic BSP
            DOM,            // Associated Demains
            PRJ,            // Projects
            VLND,           // Value Nodes
            ORGA,           // Executing Organizations
            DEM,            // Demands
            BSRVREQ,        // Business Service Requests
            ROLE,           // Roles
            USERGROUP,      // Authorized User Groups
            ITPLC_AFFECT,   // Affecting Policies
            ITPLC_IMPL,     // Implemented Policies
            ITMASTERPLANMAP,// Master Plan Maps
            ITSTRATEGYMAP,  // IT Strategy Maps
            ITSOLUTIONMAP,  // Solution Maps
            BUSINESSAPPRAISAL, // Business Appraisals
            /// <summary>
            /// One value stands for every discovered custom property. The specific property travels
            /// separately as the string 'CustomReferences_' followed by the 'Class,Prop' cache key.
            /// </summary>
            CUSTOMREFERENCES // any custom property with reference to business process model or business process
        }

        /// <summary>
        /// Cache keyed 'ClassName,PropertyName', filled lazily by GetCustomBusinessProcessProps.
        /// Once it is non-null it is never rebuilt, so model changes made after first use are not
        /// seen by this instance.
        /// </summary>
        Dictionary<string, AlfaProperty> customBusinessProcessProps;

        /// <summary>
        /// Builds a new table on every access. It maps translated display labels to use-case codes,
        /// which are enum names for the built-in cases and 'CustomReferences_' plus the cache key
        /// for custom properties. Each read repeats the translations and class lookups.
        /// Hashtable.Add throws if two labels translate to the same text.
        /// </summary>
        public Hashtable UseCases {
            get {
                Hashtable ht = new Hashtable();
                ht.Add(SolTr.Translate("Business Supports"), UseCaseTypes.BSP.ToString());
                ht.Add(SolTr.Translate("Strategic Business Supports"), UseCaseTypes.BSP_STRG.ToString());
                ht.Add(SolTr.Translate("Tactical Business Supports"), UseCaseTypes.BSP_TACT.ToString());
                ht.Add(SolTr.Translate("Applications"), UseCaseTypes.APP.ToString());
                ht.Add(SolTr.Translate("Associated Domains"), UseCaseTypes.DOM.ToString());
                ht.Add(SolTr.Translate("Projects"), UseCaseTypes.PRJ.ToString());
                ht.Add(SolTr.Translate("Value Nodes"), UseCaseTypes.VLND.ToString());
                ht.Add(SolTr.Translate("Executing Organizations"), UseCaseTypes.ORGA.ToString());
                ht.Add(SolTr.Translate("Demands"), UseCaseTypes.DEM.ToString());
                ht.Add(SolTr.Translate("Business Service Requests"), UseCaseTypes.BSRVREQ.ToString());
                ht.Add(SolTr.Translate("Roles"), UseCaseTypes.ROLE.ToString());
                ht.Add(SolTr.Translate("Authorized User Groups"), UseCaseTypes.USERGROUP.ToString());
                ht.Add(SolTr.Translate("Affecting Policies"), UseCaseTypes.ITPLC_AFFECT.ToString());
                ht.Add(SolTr.Translate("Implemented Policies"), UseCaseTypes.ITPLC_IMPL.ToString());
                ht.Add(SolTr.Translate("Master Plan Maps"), UseCaseTypes.ITMASTERPLANMAP.ToString());
                ht.Add(SolTr.Translate("IT Strategy Maps"), UseCaseTypes.ITSTRATEGYMAP.ToString());
                ht.Add(SolTr.Translate("Solution Maps"), UseCaseTypes.ITSOLUTIONMAP.ToString());
                ht.Add(SolTr.Translate("Business Appraisals"), UseCaseTypes.BUSINESSAPPRAISAL.ToString());

                // For a key such as 'Risk,Process' whose class is found, the label becomes
                // 'translated class caption - translated property caption'. If the class is not
                // found, the raw key itself is used as the label.
                foreach (var lCustomProp in GetCustomBusinessProcessProps()) {
                    string lKey = lCustomProp.Key;
                    // Element 0 of the split key is the class name and element 1 is the property
                    // name.
                    AlfaStrArray lPArts = new AlfaStrArray(lKey, ",");
                    AlfaClass lClass = Cntx.FindClassByName(lPArts[0]);
                    if (lClass != null) {
                        string lClassCaption = "";
                        string lPropCaption = lCustomProp.Value.Caption;
                        // Falls back to the internal class name when the class has no caption.
                        if (!String.IsNullOrEmpty(lClass.Caption)) {
                            lClassCaption = lClass.Caption;
                        } else {
                            lClassCaption = lClass.Name;
                        }
                        lClassCaption = Tr.TranslateMM(lClassCaption);
                        lPropCaption = lClass.GetPropertyCaption(lPArts[1], true);
                        lPropCaption = Tr.TranslateMM(lPropCaption);
                        lKey = lClassCaption + " - " + lPropCaption;
                    }
                    // The value keeps the untranslated key, so GetCustomBusinessProcessProp and
                    // CreateCustomReferences can recover the class and property in any language.
                    ht.Add(lKey, "CustomReferences_" + lCustomProp.Key);
                }
                return ht;
            }
        }

        /// <summary>
        /// Resolves a custom property from either the bare 'Class,Prop' key or the prefixed
        /// use-case code. It fills the cache first when needed and returns null for an unknown key.
        /// </summary>
        public AlfaProperty GetCustomBusinessProcessProp(string aKey) {
            if (customBusinessProcessProps == null) {
                customBusinessProcessProps = GetCustomBusinessProcessProps();
            }

            // Stripping the prefix lets the code from UseCases and the bare key resolve to the
            // same cache entry.
            if (aKey.StartsWith("CustomReferences_")) aKey = aKey.Replace("CustomReferences_", "");

            AlfaProperty lProp = null;
            if (customBusinessProcessProps.TryGetValue(aKey, out lProp)) {
                return lProp;
            }

            return null;
        }

        /// <summary>
        /// Scans every non-hidden class in the model source for public, non-hidden reference
        /// properties whose type info mentions BusinessProcess, and caches them as
        /// 'ClassName,PropertyName'. Later calls return the same dictionary instance, so every
        /// caller shares it.
        /// </summary>
        public Dictionary<string, AlfaProperty> GetCustomBusinessProcessProps() {
            if (customBusinessProcessProps != null) return customBusinessProcessProps;

            // The empty dictionary is stored before the scan. If the scan throws, the partial
            // result stays cached and later calls return it without scanning again.
            customBusinessProcessProps = new Dictionary<string, AlfaProperty>();

            try {
                // Get all custom references
                AlfaModelSource lModelSource = Cntx.ModelSource;

                for (int c = 0; c < lModelSource.Classes.Count; c++) {
                    AlfaClass lClass = lModelSource.Classes[c];
                    // A hidden class contributes no properties, even public ones.
                    if (lClass.Visibility == Visibility.Hidden) continue;

                    for (int p = 0; p < lClass.GlobalProperties.Count; p++) {
                        AlfaProperty lProp = lClass.GlobalProperties[p];
                        if (lProp.Accessibility != AlfaAccessibility.Public || lProp.Visibility == Visibility.Hidden) continue;
                        if (lProp.Type != AlfaValueType.Reference && lProp.Type != AlfaValueType.Reference) continue;
                        // TypeInfo is matched as a substring, so any type info that contains that
                        // text qualifies.
                        if (lProp.TypeInfo == null || !lProp.TypeInfo.Contains("BusinessProcess")) continue;

                        // A repeated key makes Add throw; the catch below then ends the whole scan
                        // at that point.
                        customBusinessProcessProps.Add(lClass.Name + "," + lProp.Name, lProp);
                    }
                }
            } catch(Exception e) {
                // Errors are logged, not rethrown, and callers receive whatever was collected
                // before the failure.
                LogHelper.WriteError(LogSubjects.Application, e.Message, e);
            }

            return customBusinessProcessProps;
        }

        /// <summary>
        /// Maps a display label back to an enum value through a newly built UseCases table. Every
        /// custom-property label collapses to CUSTOMREFERENCES, so callers need GetUseCaseStr to
        /// learn which property was chosen.
        /// </summary>
        public UseCaseTypes GetUseCase(string aValue) {
            string lValue = (string) UseCases[aValue];
            if(lValue == null) {
                return UseCaseTypes.UNKNOWN;
            }
            if (lValue.StartsWith("CustomReferences_")) {
                return UseCaseTypes.CUSTOMREFERENCES;
            }
            else {
                // The remaining codes are enum names, so Enum.Parse succeeds for each built-in
                // label.
                return (UseCaseTypes) Enum.Parse(typeof(UseCaseTypes), lValue);
            }
        }

        /// <summary>
        /// Returns the raw code for a label, such as 'BSP' or 'CustomReferences_Class,Prop', or
        /// 'UNKNOWN' when the label is absent. CreateDataSet takes this string as useCaseStr for
        /// custom references.
        /// </summary>
        public string GetUseCaseStr(string aValue) {
            string lValue = (string) UseCases[aValue];
            if (lValue == null) {
                return UseCaseTypes.UNKNOWN.ToString();
            }
            else {
                return lValue;
            }
        }

        /// <summary>
        /// Returns the manager cached in the global variables under 'BusinessProcessPlanManager'
        /// and creates it through SolutionFactory on first use. The cast throws
        /// InvalidCastException if an object of another type is stored under that name.
        /// </summary>
        public static BusinessProcessPlanManager GetFromGlobals( IAlfaContext aCntx, AlfaGlobalVars aGlobalVars ) {
            BusinessProcessPlanManager lManager = (BusinessProcessPlanManager) aGlobalVars[ "BusinessProcessPlanManager" ];
            if ( lManager == null ) {
                lManager = SolutionFactory.CreateBusinessProcessPlanManager(aCntx);
                aGlobalVars["BusinessProcessPlanManager"] = lManager;
            }
            return lManager;
        }

        public BusinessProcessPlanManager(IAlfaContext aCntx) : base(aCntx) {
        }

        /// <summary>
        /// Finds every SolutionBusinessProcessModel whose Base relation contains the given
        /// inventory model, which is the link CreateSolutionModel writes.
        /// </summary>
        public AlfaRefArray GetSolutionModels(AlfaReference aModel) {
            AlfaSql lsql = new AlfaSql("SolutionBusinessProcessModel", "", "");
            lsql.Where = "Base CONTAINS " + aModel.ToSqlString();

            return Cntx.GetDataSet(lsql).GetRowsReferences();
        }

        /// <summary>
        /// Prefix of the names passed to Cntx.SetLock. The rest of each name is a model reference,
        /// so operations on different models use different locks.
        /// </summary>
        private String LockStringPrefix = "BusinessProcessModelSolution";

        /// <summary>
        /// Fills an existing solution model from inventory model aModel. It copies artifact
        /// properties, sets the default status, appends the instance id to the name and links Base.
        /// It then clones each process of the model and rebuilds their parent links.
        /// </summary>
        public void CreateSolutionModel(AlfaReference aModel, AlfaReference solModelRef) {
            // An import time other than DateTime.MinValue marks the solution model as imported. In
            // that case services, organizations and domains are not copied per process.
            bool lImported = Cntx.GetDateTimeValue(solModelRef, "ARIS_IMPORT_TIME") != DateTime.MinValue;

            // The lock is named after the inventory model, so concurrent calls for the same model
            // run one after another. The finally block releases it even when copying fails.
            String lLockString = LockStringPrefix + ":" + aModel.ToRefString();
            Cntx.SetLock(lLockString);
            try {
                ArtifactManager artifactManager = new ArtifactManager(Cntx);
                artifactManager.CopyArtifactProperties(aModel, solModelRef, true);
                string lStatus = Cntx.ReleaseStatusManager.GetDefaultStatus("SolutionBusinessProcessModel");
                Cntx.PutValue(solModelRef, "Status", lStatus);
                string lName = Cntx.GetStrValue(solModelRef, "Name");
                // For example, name 'Order Handling' with instance id 42 becomes 'Order Handling
                // 42'. The name is read after the artifact copy.
                Cntx.PutValue(solModelRef, "Name", lName + " " + solModelRef.InstanceId.ToString());

                Cntx.AddRelation(solModelRef, "Base", aModel);

                // Selects every process of the model together with its BelongsTo column, which the
                // second loop needs.
                AlfaSql lSql = new AlfaSql("BusinessProcess", "BelongsTo");
                lSql.Where = "Model CONTAINS '"+aModel+"'";
                AlfaDataSet lProIds = Cntx.GetDataSet(lSql);

                // Create solution processes
                Hashtable lParentMap = new Hashtable();
                // First pass: one solution process is created per inventory process, and the
                // inventory-to-solution reference pair is recorded in lParentMap. All copies must
                // exist before any parent link can be made. Hashtable.Add throws if the query
                // returns the same process twice.
                for (int ip = 0; ip < lProIds.Count; ip++) {
                    AlfaReference lProcess = lProIds[ip].Reference;
                    AlfaInstance lInvBsp = Cntx.GetInstance(lProcess);

                    AlfaInstance proc = Cntx.CreateInstance("SolutionBusinessProcess");
                    lParentMap.Add(lProcess, proc.Reference);

                    artifactManager.CopyArtifactProperties(lInvBsp, proc, true);

                    // Only the short property list in CopyProcProps is copied here, on top of the
                    // artifact properties.
                    Cntx.CopyInstance(lProcess, proc.Reference, CopyProcProps);
                    Cntx.AddRelation(proc.Reference, "Base", lProcess);
                    Cntx.AddRelation(proc.Reference, "Solution", solModelRef);

                    if (!lImported) {
                        CopyBusinessProcessIntoSolution(lInvBsp, proc);
                    }
                }

                // Second pass: each inventory process with a parent gets its copy linked to the
                // parent's copy. A parent outside this model has no map entry and is skipped, so
                // that copy becomes a root.
                for (int ip = 0; ip < lProIds.Count; ip++) {
                    AlfaReference lParent = lProIds.GetReference(ip, "BelongsTo");
                    if (!lParent.IsEmpty) {
                        AlfaReference lInvBsp1 = (AlfaReference)lParentMap[lProIds[ip].Reference];
                        AlfaReference lInvBsp2 = (AlfaReference)lParentMap[lParent];
                        if (lInvBsp1 != null && lInvBsp2 != null) {
                            Cntx.AddRelation(lInvBsp1, "BelongsTo", lInvBsp2);
                        }
                    }
                }

            } finally {
                Cntx.ReleaseLock(lLockString);
            }
        }

        /// <summary>
        /// Copies an inventory process's content into its solution copy. Each service becomes a
        /// SolutionBusinessService whose Base is the original and whose Object and Provider are
        /// toProc. Executing organizations, object data and Domain follow, and every Domain that
        /// lists fromProc in AssociatedObjects is added to toProc's AssociatedDomains. Nothing is
        /// removed first, so a second call adds a second set of services.
        /// </summary>
        public void CopyBusinessProcessIntoSolution(AlfaInstance fromProc, AlfaInstance toProc) {

            // Copy all services
            AlfaDataSet lServices = BusinessServiceManager.GetObjectServices(Cntx, fromProc.Reference);
            for (int i = 0; i < lServices.Count; i++) {
                AlfaInstance service = Cntx.GetInstance(lServices[i].Reference);
                // A service whose instance cannot be loaded is skipped.
                if (service != null) {
                    AlfaInstance serviceSol = Cntx.CreateInstance("SolutionBusinessService");
                    Cntx.PutValue(serviceSol, "Base", service.Reference);
                    Cntx.PutValue(serviceSol, "Object", toProc.Reference);
                    Cntx.PutValue(serviceSol, "Provider", toProc.Reference);
                    BusinessServiceManager.CopyBusinessService(Cntx, service, serviceSol, true, false);
                }
            }

            Cntx.ModelSource.CopyInstance(fromProc, toProc, "ExecutingOrganizations");
            BusinessObjectManager.CopyObjectData(Cntx, fromProc, toProc);

            Cntx.ModelSource.CopyInstance(fromProc, toProc, "Domain");
            AlfaSql lSql = new AlfaSql("Domain", "");
            // Domain membership is read from the domain side (AssociatedObjects) and written on
            // the process side as AssociatedDomains.
            lSql.Where = "AssociatedObjects ContainsOR '" + fromProc.Reference.ToString() + "'";
            // From here on lServices holds domains, not services.
            lServices = Cntx.GetDataSet(lSql);
            for (int i = 0; i < lServices.Count; i++) {
                Cntx.AddRelation(toProc.Reference, "AssociatedDomains", lServices[i].Reference);
            }
        }

        /// <summary>
        /// Writes a solution process back into inventory process toProc by replacement. toProc's
        /// services, executing organizations, Domain and domain associations are removed first and
        /// then taken from fromProc. Services are recreated as BusinessService instances whose Base
        /// is the solution service.
        /// </summary>
        public void CopyBusinessProcessIntoInventory(AlfaInstance fromProc, AlfaInstance toProc) {
            // Delete all services
            AlfaDataSet lServices = BusinessServiceManager.GetObjectServices(Cntx, toProc.Reference);
            // Old services are deleted outright before the copies from fromProc are made.
            for (int i = 0; i < lServices.Count; i++) {
                Cntx.DeleteInstance(lServices[i].Reference);
            } 

            // Copy all services
            lServices = BusinessServiceManager.GetObjectServices(Cntx, fromProc.Reference);
            for (int i = 0; i < lServices.Count; i++) {
                AlfaInstance service = Cntx.GetInstance(lServices[i].Reference);
                if (service != null) {
                    AlfaInstance serviceSol = Cntx.CreateInstance("BusinessService");
                    Cntx.PutValue(serviceSol, "Base", service.Reference);
                    Cntx.PutValue(serviceSol, "Object", toProc.Reference);
                    Cntx.PutValue(serviceSol, "Provider", toProc.Reference);
                    BusinessServiceManager.CopyBusinessService(Cntx, service, serviceSol, true, false);
                }
            }

            // ExecutingOrganizations is cleared first so the old and new organization lists are
            // not merged.
            AlfaRefArray lRefs = Cntx.GetRefArrayValue(toProc, "ExecutingOrganizations");
            for (int i = 0; i < lRefs.Count; i++) {
                Cntx.RemoveRelation(toProc.Reference, "ExecutingOrganizations", lRefs[i]);
            }
            Cntx.ModelSource.CopyInstance(fromProc, toProc, "ExecutingOrganizations");
            BusinessObjectManager.CopyObjectData(Cntx, fromProc, toProc);

            // Domain holds a single reference. The old one is removed and the solution's one, if
            // present, is added, so an empty Domain on fromProc leaves toProc without one.
            AlfaReference lRef = Cntx.GetRefValue(toProc, "Domain");
            if (!lRef.IsEmpty) {
                Cntx.RemoveRelation(toProc.Reference, "Domain", lRef);
            }
            lRef = Cntx.GetRefValue(fromProc, "Domain");
            if (!lRef.IsEmpty) {
                Cntx.AddRelation(toProc.Reference, "Domain", lRef);
            }
            
            // Drops toProc from the AssociatedObjects of each matching Domain before re-adding it
            // from fromProc's AssociatedDomains.
            AlfaSql lSql = new AlfaSql("Domain", "");
            lSql.Where = "AssociatedObjects ContainsOR '" + toProc.ToString() + "'";
            lServices = Cntx.GetDataSet(lSql);
            for (int i = 0; i < lServices.Count; i++) {
                Cntx.RemoveRelation(lServices[i].Reference, "AssociatedObjects" , toProc.Reference);
            }

            // The association is written on the domain side, which is the reverse of the direction
            // used by CopyBusinessProcessIntoSolution.
            lRefs = Cntx.GetRefArrayValue(fromProc, "AssociatedDomains");
            for (int i = 0; i < lRefs.Count; i++) {
                Cntx.AddRelation(lRefs[i], "AssociatedObjects", toProc.Reference);
            }
        }

        /// <summary>
        /// Sets a new status on the solution model, clears every Targets relation of its solution
        /// processes, and removes operations through DeleteOperations.
        /// </summary>
        public void UnfreezeSolutionModel(AlfaReference aSolModel, string aNewStatus) {
            String lLockString = LockStringPrefix + "" + aSolModel;
            Cntx.SetLock(lLockString);
            try {
                // Each instance is fetched for update before it is changed, the same pattern that
                // DeleteSolutionProcess and CreateBackup follow.
                Cntx.GetInstanceForUpdate(aSolModel);
                Cntx.PutValue(aSolModel, "Status", aNewStatus);

                AlfaSql lSql = new AlfaSql("SolutionBusinessProcess", "", "");
                lSql.Where = "Solution CONTAINS " + aSolModel.ToSqlString();
                AlfaDataSet set = Cntx.GetDataSet(lSql);
                for (int i = 0; i < set.Count; i++) {
                    Cntx.GetInstanceForUpdate(set[i].Reference);
                    AlfaRefArray lTargets = Cntx.GetRefArrayValue(set[i].Reference, "Targets");
                    for (int j = 0; j < lTargets.Count; j++) {
                        Cntx.RemoveRelation(set[i].Reference, "Targets", lTargets[j]);
                    }
                }
                // Both references are empty, so DeleteOperations adds neither a Source nor a
                // Target clause to its query.
                DeleteOperations(aSolModel, AlfaReference.Empty, AlfaReference.Empty);
            }
            finally {
                Cntx.ReleaseLock(lLockString);
            }
        }

        /// <summary>
        /// Attaches a new solution process to its parent's solution model. The parent is either the
        /// model itself or another solution process, whose Solution relation is then followed.
        /// </summary>
        public void CreateSolutionProcess(AlfaReference aParent, AlfaReference aSolProc)  {

            AlfaReference lSolModel = null;
            if (Cntx.IsA(aParent, "SolutionBusinessProcessModel")) {
                lSolModel = aParent;
            }
            else {
                lSolModel = Cntx.GetRefValue(aParent, "Solution");
            }
            Cntx.AddRelation(aSolProc, "Solution", lSolModel);
        }

        /// <summary>
        /// Removes a solution process, and with bWithSubTree all its ConsistsOf descendants. A
        /// process that has a Base is kept and flagged Deleted, which preserves its Base link. A
        /// process without one is deleted. Each removed process is also taken out of every Targets
        /// list in the model, and the operations targeting it are deleted.
        /// </summary>
        public void DeleteSolutionProcess(AlfaReference aSolProc, bool bWithSubTree) {
            AlfaReference lSolModel = Cntx.GetRefValue(aSolProc, "Solution");

            // Targets of every process in the model are loaded once, before any deletion, and
            // checked in memory for each removed process.
            AlfaSql lSql1 = new AlfaSql("SolutionBusinessProcess", "Targets", "");
            lSql1.Where = "Solution CONTAINS " + lSolModel.ToSqlString();
            AlfaDataSet lTargetSet = Cntx.GetDataSet(lSql1);

            AlfaRefArray lRemoveArray = null;
            // Without the subtree only aSolProc is removed. Its direct children are detached
            // through BelongsTo so they no longer point at it.
            if (bWithSubTree) {
                lRemoveArray = Cntx.GetAllObjectsRecursive(aSolProc, "ConsistsOf");
            }
            else {
                lRemoveArray = new AlfaRefArray(aSolProc);
                AlfaRefArray lConsistsOf = Cntx.GetRefArrayValue(aSolProc, "ConsistsOf");
                for (int i = 0; i < lConsistsOf.Count; i++) {
                    Cntx.RemoveRelation(lConsistsOf[i], "BelongsTo", aSolProc);
                }
            }

            for (int i = 0; i < lRemoveArray.Count; i++) {
                if (Cntx.GetRefValue(lRemoveArray[i], "Base").IsEmpty) {
                    Cntx.DeleteInstance(lRemoveArray[i]);
                }
                else {
                    Cntx.GetInstanceForUpdate(lRemoveArray[i]);
                    Cntx.PutValue(lRemoveArray[i], "Deleted", true);
                }

                for (int j = 0; j < lTargetSet.Count; j++) {
                    if (lTargetSet.GetRefArray(j, "Targets").Contains(lRemoveArray[i])) {
                        Cntx.RemoveRelation(lTargetSet[j].Reference , "Targets" , lRemoveArray[i]);
                    }
                }

                // An empty source means operations from any source that target this process are
                // deleted.
                DeleteOperations(lSolModel, AlfaReference.Empty, lRemoveArray[i]);
            }

        }

        /// <summary>
        /// This and the following Create*DataSet queries return an empty set with fixed columns
        /// when nothing is related, so callers can read Count without a null check. Applications
        /// come from the inventory process's Applications list and are ordered by Name.
        /// </summary>
        private AlfaDataSet CreateApplicationDataSet(AlfaReference invProc) {
            AlfaRefArray lRefs = Cntx.GetRefArrayValue(invProc, "Applications");
            // An empty reference list returns early instead of building a select over zero
            // references.
            if (lRefs.Count == 0) {
                return new AlfaDataSet("Name,Version");
            }
            AlfaSelectSql lSql = new AlfaSelectSql("Application", lRefs, "Name,Version", "Name");
            return Cntx.GetDataSet(lSql);
        }

        /// <summary>
        /// Finds business supports whose XObject is the inventory process and which have both
        /// YObject and Object set. The query joins the application name and version, plus the
        /// YObject's name as either an OrgaUnit or a MarketProduct. The left joins keep a row when
        /// YObject matches only one of those classes.
        /// </summary>
        private AlfaDataSet CreateBusinessSupportDataSet(AlfaReference invProc) {
            string lList = "BusinessSupport.StartDate,BusinessSupport.EndDate,Application.Name,Application.Version,OrgaUnit.Name,MarketProduct.Name";
            AlfaSql lSql = new AlfaSql("BusinessSupport", lList);
            lSql.Join = "LeftJoin Application ON BusinessSupport.Object = Application.RefStr"
              + " LeftJoin OrgaUnit ON BusinessSupport.YObject = OrgaUnit.RefStr"
              + " LeftJoin MarketProduct ON BusinessSupport.YObject = MarketProduct.RefStr";
            // The prefix form '(AND a b c)' requires all three conditions to hold; the same form
            // is used throughout this class.
            lSql.Where = "(AND BusinessSupport.XObject Contains " + invProc.ToSqlString() + " BusinessSupport.YObject IS NOT NULL BusinessSupport.Object IS NOT NULL)";
            return Cntx.GetDataSet(lSql);
        }

        /// <summary>
        /// Same query as CreateBusinessSupportDataSet, run over TacticalBusinessSupport.
        /// </summary>
        private AlfaDataSet CreateTacticalBusinessSupportDataSet(AlfaReference invProc) {
            string lList = "TacticalBusinessSupport.StartDate,TacticalBusinessSupport.EndDate,Application.Name,Application.Version,OrgaUnit.Name,MarketProduct.Name";
            AlfaSql lSql = new AlfaSql("TacticalBusinessSupport", lList);
            lSql.Join = "LeftJoin Application ON TacticalBusinessSupport.Object = Application.RefStr"
              + " LeftJoin OrgaUnit ON TacticalBusinessSupport.YObject = OrgaUnit.RefStr"
              + " LeftJoin MarketProduct ON TacticalBusinessSupport.YObject = MarketProduct.RefStr";
            lSql.Where = "(AND TacticalBusinessSupport.XObject Contains " + invProc.ToSqlString() + " TacticalBusinessSupport.YObject IS NOT NULL TacticalBusinessSupport.Object IS NOT NULL)";
            return Cntx.GetDataSet(lSql);
        }

        /// <summary>
        /// Same query as CreateBusinessSupportDataSet, run over StrategicBusinessSupport.
        /// </summary>
        private AlfaDataSet CreateStrategicBusinessSupportDataSet(AlfaReference invProc) {
            string lList = "StrategicBusinessSupport.StartDate,StrategicBusinessSupport.EndDate,Application.Name,Application.Version,OrgaUnit.Name,MarketProduct.Name";

            AlfaSql lSql = new AlfaSql("StrategicBusinessSupport", lList);

            lSql.Join = "LeftJoin Application ON StrategicBusinessSupport.Object = Application.RefStr"
                + " LeftJoin OrgaUnit ON StrategicBusinessSupport.YObject = OrgaUnit.RefStr"
                + " LeftJoin MarketProduct ON StrategicBusinessSupport.YObject = MarketProduct.RefStr";
       
            lSql.Where = "(AND StrategicBusinessSupport.XObject Contains " + invProc.ToSqlString() + " StrategicBusinessSupport.YObject IS NOT NULL StrategicBusinessSupport.Object IS NOT NULL)";

            return Cntx.GetDataSet(lSql);
        }

        /// <summary>
        /// Reads AssociatedDomains from the solution process, the relation that
        /// CopyBusinessProcessIntoSolution fills.
        /// </summary>
        private AlfaDataSet CreateDomainDataSet(AlfaReference solProc) {
            AlfaRefArray lRefs = Cntx.GetRefArrayValue(solProc, "AssociatedDomains");
            if (lRefs.Count == 0) {
                return new AlfaDataSet("ID,Name");
            }
            AlfaSelectSql lSql = new AlfaSelectSql("Domain", lRefs, "ID,Name", "Name");
            return Cntx.GetDataSet(lSql);
        }

        /// <summary>
        /// Two steps: Project references are taken from ProjectArch rows of Type 'Input' whose
        /// Object is the inventory process, then those projects' ID and Name are selected, ordered
        /// by Name. The value node, demand and policy queries below follow the same pattern.
        /// </summary>
        private AlfaDataSet CreateProjectDataSet(AlfaReference invProc) {
            AlfaSql lSql = new AlfaSql("ProjectArch", "Project");
            lSql.Where = "(AND Type = 'Input' Object CONTAINS " +  invProc.ToSqlString() + ")";
            AlfaRefArray lRefs = Cntx.GetDataSet(lSql).GetColumnRefArray("Project");
            if (lRefs.Count == 0) {
                return new AlfaDataSet("ID,Name");
            }
            lSql = new AlfaSelectSql("Project", lRefs, "ID,Name", "Name");
            return Cntx.GetDataSet(lSql);
        }

        /// <summary>
        /// Same two-step pattern through ValueNodeArch, without a Type filter.
        /// </summary>
        private AlfaDataSet CreateValueNodes(AlfaReference invProc) {
            AlfaSql lSql = new AlfaSql("ValueNodeArch", "ValueNode");
            lSql.Where = "Object CONTAINS " + invProc.ToSqlString();
            AlfaRefArray lRefs = Cntx.GetDataSet(lSql).GetColumnRefArray("ValueNode");
            if (lRefs.Count == 0) {
                return new AlfaDataSet("ID,Name");
            }
            lSql = new AlfaSelectSql("ValueNode", lRefs, "ID,Name", "Name");
            return Cntx.GetDataSet(lSql);
        }

        /// <summary>
        /// Reads ExecutingOrganizations from the solution process.
        /// </summary>
        private AlfaDataSet CreateOrgaDataSet(AlfaReference solProc) {
            AlfaRefArray lRefs = Cntx.GetRefArrayValue(solProc, "ExecutingOrganizations");
            if (lRefs.Count == 0) {
                return new AlfaDataSet("ID,Name");
            }
            AlfaSelectSql lSql = new AlfaSelectSql("OrgaUnit", lRefs, "ID,Name", "Name");
            return Cntx.GetDataSet(lSql);
        }

        /// <summary>
        /// Same two-step pattern through DemandArch.
        /// </summary>
        private AlfaDataSet CreateDemandDataSet(AlfaReference invProc) {
            AlfaSql lSql = new AlfaSql("DemandArch", "Demand");
            lSql.Where = "(AND Object CONTAINS " + invProc.ToSqlString() + ")";
            AlfaRefArray lRefs = Cntx.GetDataSet(lSql).GetColumnRefArray("Demand");
            if (lRefs.Count == 0) {
                return new AlfaDataSet("ID,Name");
            }
            lSql = new AlfaSelectSql("Demand", lRefs, "ID,Name", "Name");
            return Cntx.GetDataSet(lSql);
        }

        /// <summary>
        /// Returns the solution process's services unchanged. The columns are whatever
        /// GetObjectServices yields, and no empty-set substitute is made here.
        /// </summary>
        private AlfaDataSet CreateBusinessServiceDataSet(AlfaReference solProc) {
            return BusinessServiceManager.GetObjectServices(Cntx, solProc);
        }

        /// <summary>
        /// Roles are matched through their Object relation to the solution process. An empty result
        /// is replaced by a set with only a Name column.
        /// </summary>
        private AlfaDataSet CreateRoleDataSet(AlfaReference solProc) {
            AlfaSql lSql = new AlfaSql("Role", "Name", "Name");
            lSql.Where = "Object CONTAINS " + solProc.ToSqlString();
            AlfaDataSet ds = Cntx.GetDataSet(lSql);
            if (ds.Count == 0) {
                ds = new AlfaDataSet("Name");
            }
            return ds;
        }

        /// <summary>
        /// Reads ResponsibleUserGroups from the solution process.
        /// </summary>
        private AlfaDataSet CreateUserGroupDataSet(AlfaReference solProc) {
            AlfaRefArray lRefs = Cntx.GetRefArrayValue(solProc, "ResponsibleUserGroups");
            if (lRefs.Count == 0) {
                return new AlfaDataSet("ID,Name");
            }
            AlfaSelectSql lSql = new AlfaSelectSql("UserGroup", lRefs, "ID,Name", "Name");
            return Cntx.GetDataSet(lSql);
        }

        /// <summary>
        /// The ArchType value 'Is Affected' separates this use case from 'Implements' in the next
        /// query.
        /// </summary>
        private AlfaDataSet CreateAffectingPolicyDataSet(AlfaReference invProc) {
            AlfaSql lSql = new AlfaSql("ITPolicyArch", "Policy");
            lSql.Where = "(AND Type = 'Is Affected' Object = " + invProc.ToSqlString() + ")";
            AlfaRefArray lRefs = Cntx.GetDataSet(lSql).GetColumnRefArray("Policy");
            if (lRefs.Count == 0) {
                return new AlfaDataSet("ID,Name");
            }
            lSql = new AlfaSelectSql("ITPolicy", lRefs, "ID,Name", "Name");
            return Cntx.GetDataSet(lSql);
        }

        private AlfaDataSet CreateImplementedPolicyDataSet(AlfaReference invProc) {
            AlfaSql lSql = new AlfaSql("ITPolicyArch", "Policy");
            lSql.Where = "(AND Type = 'Implements' Object = " + invProc.ToSqlString() + ")";
            AlfaRefArray lRefs = Cntx.GetDataSet(lSql).GetColumnRefArray("Policy");
            if (lRefs.Count == 0) {
                return new AlfaDataSet("ID,Name");
            }
            lSql = new AlfaSelectSql("ITPolicy", lRefs, "ID,Name", "Name");
            return Cntx.GetDataSet(lSql);
        }

        /// <summary>
        /// Maps are found when their XObjects1Refs list contains the process. The strategy-map and
        /// solution-map queries below differ only in the class they query.
        /// </summary>
        private AlfaDataSet CreateITMasterPlanMapDataSet(AlfaReference invProc) {
            AlfaSql lSql = new AlfaSql("ITMasterPlanMap", "ID,Name", "Name");
            lSql.Where = "XObjects1Refs CONTAINS " + invProc.ToSqlString();
            AlfaDataSet lSet = Cntx.GetDataSet(lSql);
            if (lSet.Count == 0) {
                lSet = new AlfaDataSet("ID,Name");
                return lSet;
            }
            return lSet;
        }

        private AlfaDataSet CreateITStrategyMapDataSet(AlfaReference invProc) {
            AlfaSql lSql = new AlfaSql("ITStrategyMap", "ID,Name", "Name");
            lSql.Where = "XObjects1Refs CONTAINS " + invProc.ToSqlString();
            AlfaDataSet lSet = Cntx.GetDataSet(lSql);
            if (lSet.Count == 0) {
                lSet = new AlfaDataSet("ID,Name");
                return lSet;
            }
            return lSet;
        }

        private AlfaDataSet CreateITSolutionMapDataSet(AlfaReference invProc) {
            AlfaSql lSql = new AlfaSql("ITSolutionMap", "ID,Name", "Name");
            lSql.Where = "XObjects1Refs CONTAINS " + invProc.ToSqlString();
            AlfaDataSet lSet = Cntx.GetDataSet(lSql);
            if (lSet.Count == 0) {
                lSet = new AlfaDataSet("ID,Name");
                return lSet;
            }
            return lSet;
        }

        /// <summary>
        /// Appraisals are matched through their XObject relation.
        /// </summary>
        private AlfaDataSet CreateBusinessAppraisal(AlfaReference invProc) {
            AlfaSql lSql = new AlfaSql("BusinessAppraisal", "ID,Name", "Name");
            lSql.Where = "XObject CONTAINS " + invProc.ToSqlString();
            AlfaDataSet lSet = Cntx.GetDataSet(lSql);
            if (lSet.Count == 0) {
                lSet = new AlfaDataSet("ID,Name");
                return lSet;
            }
            return lSet;
        }

        /// <summary>
        /// Finds instances of the custom property's owning class whose property contains the
        /// inventory process. aKey is 'Class,Prop', with or without the 'CustomReferences_' prefix.
        /// An unknown property, an unknown class and an empty result all give an empty ID,Name set.
        /// </summary>
        private AlfaDataSet CreateCustomReferences(AlfaReference invProc, string aKey) {
            AlfaProperty lProp = GetCustomBusinessProcessProp(aKey.Replace("CustomReferences_", ""));
            if (lProp == null) {
                return new AlfaDataSet("ID,Name");
            }

            string lClassName = aKey.Replace("CustomReferences_", "").Split(',')[0];
            AlfaClass lClass = Cntx.ModelSource.FindClassByName(lClassName);
            if (lClass == null) {
                return new AlfaDataSet("ID,Name");
            }

            // Selects ID and Name only where the class declares them, ordering by Name when it
            // exists. For example, a class with only Name gives list and order 'Name', and a class
            // with neither gives an empty list.
            string lList = "";
            string lOrder = "";
            if (lClass.GlobalProperties.Contains("ID")) {
                lList += "ID";
            }
            if (lClass.GlobalProperties.Contains("Name")) {
                if (!String.IsNullOrEmpty(lList)) {
                    lList += ",";
                }
                lList += "Name";
                lOrder = "Name";
            }

            AlfaSql lSql = new AlfaSql(lClass.Name, lList, lOrder);
            // The OR group holds a single condition.
            lSql.Where = " ( OR ";
            lSql.Where += $" {lProp.Name} CONTAINS {invProc.ToSqlString()} ";
            lSql.Where += " ) ";

            AlfaDataSet lDs = Cntx.GetDataSet(lSql);
            if (lDs.Count == 0) {
                return new AlfaDataSet("ID,Name");
            }

            // Flags a result with neither an ID nor a Name column, so its rows can still be
            // labelled.
            bool noIdOrName = (!lDs.Columns.Contains("ID") && !lDs.Columns.Contains("Name"));

            // A result with fewer than two columns is reshaped to ID,Name. Each row keeps its
            // reference and copies whichever of ID or Name exists, and when neither exists the
            // reference string becomes Name. Results with two or more columns are returned as they
            // are.
            if (lDs.Columns.Count < 2) {
                AlfaDataSet lDS2 = new AlfaDataSet("ID,Name");
                for (int i = 0; i < lDs.Count; i++) {
                    lDS2.AddEmptyRow();
                    // The row just added is always the last one, hence Count - 1.
                    lDS2[lDS2.Count - 1].Reference = lDs[i].Reference;
                    if (lDs.Columns.Contains("ID"))
                    {
                        AlfaValue lAlfaValue = lDs.GetValue(i, "ID");
                        lDS2.PutValue(lDS2.Count - 1, "ID", lAlfaValue);
                    }
                    if (lDs.Columns.Contains("Name"))
                    {
                        AlfaValue lAlfaValue = lDs.GetValue(i, "Name");
                        lDS2.PutValue(lDS2.Count - 1, "Name", lAlfaValue);
                    }
                    else if (noIdOrName)
                    {
                        lDS2.PutValue(lDS2.Count - 1, "Name", lDs[i].Reference.ToString());
                    }
                }
                return lDS2;
            }

            return lDs;
        }

        /// <summary>
        /// Dispatches a use case to its query. DOM, ORGA, BSRVREQ, ROLE and USERGROUP read the
        /// solution process, and the other cases read the inventory process. useCaseStr matters
        /// only for CUSTOMREFERENCES, where it must carry the 'Class,Prop' key. UNKNOWN yields
        /// null.
        /// </summary>
        public AlfaDataSet CreateDataSet(UseCaseTypes useCase, AlfaReference solProc, AlfaReference invProc, string useCaseStr="") {
            switch (useCase) {
                case UseCaseTypes.APP:
                    return CreateApplicationDataSet(invProc);
                case UseCaseTypes.BSP:
                    return CreateBusinessSupportDataSet(invProc);
                case UseCaseTypes.BSP_STRG:
                    return CreateStrategicBusinessSupportDataSet(invProc);
                case UseCaseTypes.BSP_TACT:
                    return CreateTacticalBusinessSupportDataSet(invProc);
                case UseCaseTypes.DOM:
                    return CreateDomainDataSet(solProc);
                case UseCaseTypes.PRJ:
                    return CreateProjectDataSet(invProc);
                case UseCaseTypes.VLND:
                    return CreateValueNodes(invProc);
                case UseCaseTypes.ORGA:
                    return CreateOrgaDataSet(solProc);
                case UseCaseTypes.DEM:
                    return CreateDemandDataSet(invProc);
                case UseCaseTypes.BSRVREQ:
                    return CreateBusinessServiceDataSet(solProc);
                case UseCaseTypes.ROLE:
                    return CreateRoleDataSet(solProc);
                case UseCaseTypes.USERGROUP:
                    return CreateUserGroupDataSet(solProc);
                case UseCaseTypes.ITPLC_AFFECT:
                    return CreateAffectingPolicyDataSet(invProc);
                case UseCaseTypes.ITPLC_IMPL:
                    return CreateImplementedPolicyDataSet(invProc);
                case UseCaseTypes.ITMASTERPLANMAP:
                    return CreateITMasterPlanMapDataSet(invProc);
                case UseCaseTypes.ITSTRATEGYMAP:
                    return CreateITStrategyMapDataSet(invProc);
                case UseCaseTypes.ITSOLUTIONMAP:
                    return CreateITSolutionMapDataSet(invProc);
                case UseCaseTypes.BUSINESSAPPRAISAL:
                    return CreateBusinessAppraisal(invProc);
                case UseCaseTypes.CUSTOMREFERENCES:
                    return CreateCustomReferences(invProc, useCaseStr);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the operations recorded for solProc within solModel as a percentage of all
        /// related items, counted across every use case including each custom property.
        /// </summary>
        public int GetReassignStatistic(AlfaReference solModel, AlfaReference solProc, AlfaReference invProc) {
            AlfaSql lSql = new AlfaSql("SolutionPROCOperation", "", "");
            lSql.Where = "(AND Solution CONTAINS " + solModel.ToSqlString() + " Source CONTAINS " + solProc.ToSqlString() + ")";
            AlfaDataSet lOperations = Cntx.GetDataSet(lSql);
            // l accumulates the row counts of every query, which all run again here.
            int l = 0;
            AlfaDataSet lSet = CreateApplicationDataSet(invProc);
            l += lSet.Count;
            lSet = CreateBusinessSupportDataSet(invProc);
            l += lSet.Count;
            lSet = CreateStrategicBusinessSupportDataSet(invProc);
            l += lSet.Count;
            lSet = CreateTacticalBusinessSupportDataSet(invProc);
            l += lSet.Count;
            lSet = CreateDomainDataSet(solProc);
            l += lSet.Count;
            lSet = CreateProjectDataSet(invProc);
            l += lSet.Count;
            lSet = CreateValueNodes(invProc);
            l += lSet.Count;
            lSet = CreateOrgaDataSet(solProc);
            l += lSet.Count;
            lSet = CreateBusinessServiceDataSet(solProc);
            l += lSet.Count;
            lSet = CreateDemandDataSet(invProc);
            l += lSet.Count;
            lSet = CreateRoleDataSet(solProc);
            l += lSet.Count;
            lSet = CreateUserGroupDataSet(solProc);
            l += lSet.Count;
            lSet = CreateAffectingPolicyDataSet(invProc);
            l += lSet.Count;
            lSet = CreateImplementedPolicyDataSet(invProc);
            l += lSet.Count;
            lSet = CreateITMasterPlanMapDataSet(invProc);
            l += lSet.Count;
            lSet = CreateITStrategyMapDataSet(invProc);
            l += lSet.Count;
            lSet = CreateITSolutionMapDataSet(invProc);
            l += lSet.Count;
            lSet = CreateBusinessAppraisal(invProc);
            l += lSet.Count;
            // Custom references are counted per property, because CUSTOMREFERENCES covers all of
            // them.
            foreach (var item in GetCustomBusinessProcessProps()) {
                lSet = CreateCustomReferences(invProc, item.Key);
                if (lSet != null) {
                    l += lSet.Count;
                }
            }

            // For example, 3 operations over l = 12 give 3 / (12 / 100.0) = 25. No operations
            // gives 0, and operations with l = 0 keep 100. The result exceeds 100 when there are
            // more operations than items.
            int lPercent = 100;
            if (lOperations.Count != 0 && l != 0) {
                lPercent = (int) Math.Round(lOperations.Count / (l / 100.0));
            }
            else if (lOperations.Count == 0) {
                lPercent= 0;
            }

            return lPercent;
        }

        /// <summary>
        /// Records one SolutionPROCOperation per object in objs, moving it from aSource to aTarget
        /// for useCase. An existing operation for the same source, use case and object is kept when
        /// bReplaceTarget is false or when it already points at aTarget. Otherwise it is deleted
        /// and recreated with the new target.
        /// </summary>
        public void CreateOperations(AlfaReference aSolModel, AlfaReference aSource, AlfaReference aTarget, AlfaRefArray objs, bool bReplaceTarget, string useCase) {
            AlfaSql lSql = new AlfaSql("SolutionPROCOperation", "Object,Target", "");
            // Existing operations are loaded once, filtered by source and use case only, with the
            // Object and Target columns used in the per-object checks.
            lSql.Where = "(AND Source CONTAINS " + aSource.ToSqlString() + " UseCase LIKE '" + useCase + "')";
            AlfaDataSet lExistings = Cntx.GetDataSet(lSql);

            for (int i = 0; i < objs.Count; i++) {
                // A null row means no operation exists yet, and a new one is created without
                // further checks.
                AlfaDataSetRow lRow = lExistings.FindRowByValue("Object" , objs[i]);
                if (lRow != null) {
                    if (!bReplaceTarget || lRow.GetReference(lExistings.GetColIndex("Target")).Equals(aTarget)) {
                        continue;
                    }
                    else {
                        Cntx.DeleteInstance(lRow.Reference);
                    }
                }

                AlfaInstance lOp = Cntx.CreateInstance("SolutionPROCOperation");
                lOp.PutValue("UseCase", useCase);
                Cntx.AddRelation(lOp.Reference, "Solution", aSolModel);
                Cntx.AddRelation(lOp.Reference, "Source", aSource);
                Cntx.AddRelation(lOp.Reference, "Target", aTarget);
                Cntx.AddRelation(lOp.Reference, "Object", objs[i]);
            }
        }

        /// <summary>
        /// Deletes SolutionPROCOperation instances filtered by whichever of aSource and aTagret is
        /// non-empty. Both filters must match when both are given.
        /// </summary>
        public void DeleteOperations(AlfaReference aSolModel, AlfaReference aSource, AlfaReference aTagret) {
            AlfaSql lSql = new AlfaSql("SolutionPROCOperation", "", "");
            if (!aSource.IsEmpty) {
                lSql.Where = lSql.Where + " Source CONTAINS " + aSource.ToSqlString();
            }
            if (!aTagret.IsEmpty) {
                lSql.Where = lSql.Where + " Target CONTAINS " + aTagret.ToSqlString();
            }
            // For example, source S and target T give '(AND  Source CONTAINS S Target CONTAINS
            // T)'. When neither is set, the Where is left as the constructor made it.
            if (lSql.Where != "") {
                lSql.Where = "(AND " + lSql.Where + ")";
            }
            AlfaDataSet lOperations = Cntx.GetDataSet(lSql);

            for (int i = 0; i < lOperations.Count; i++) {
                Cntx.DeleteInstance(lOperations[i].Reference);
            }
        }

        /// <summary>
        /// Writes the Base model's process tree, nested by ConsistsOf, as XML into the solution
        /// model's XmlBackup property. Throws AlfaSolutionException if the solution model cannot be
        /// fetched for update.
        /// </summary>
        public void CreateBackup(AlfaReference solModel) {
            AlfaXmlWriter writer = null;
            StreamReader reader = null;

            try {
                /* The model must not have to exist. At least the documentation ARIS
                 * models have not been imported.
                 * 
                 * If the model does not exist, there is still
                 * a business process model instance that points to it.
                 */
                if (Cntx.GetInstanceForUpdate(solModel) == null) {
                    throw new AlfaSolutionException(SolTr.Translate("The solution business process model has not been found."));
                }

                AlfaReference lModel = Cntx.GetRefValue(solModel, "Base");
                // Without a Base model there is nothing to back up, and XmlBackup stays unchanged.
                if (lModel.IsEmpty) {
                    return;
                }

                AlfaSql lSql = new AlfaSql("BusinessProcess", "");
                // Roots are the model's processes without BelongsTo. GetDataTree then adds
                // children through ConsistsOf, with the columns in the listed order.
                lSql.Where = "(AND Model CONTAINS " + lModel.ToSqlString() + " BelongsTo IS NULL)";
                AlfaRefArray lRoots = Cntx.GetDataSet(lSql).GetRowsReferences();
                AlfaDataTree lTree = new AlfaDataTree();
                lTree.AddClassEntry("BusinessProcess", "ConsistsOf", "LevelIDNum,LevelID,Name");
                Cntx.GetDataTree(lRoots, lTree);

                // The XML is written to memory and then read back as a string for storage.
                MemoryStream lStream = new MemoryStream();
                writer = new AlfaXmlWriter(lStream, Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteStartElement("BusinessProcessModel");
                writer.WriteElementString("Name", Cntx.GetStrValue(lModel, "Name"));
                BackupProcesses(lTree.Roots, writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();

                // Rewinds the stream after Flush so the reader starts from the first byte.
                lStream.Position = 0;
                reader = new StreamReader(lStream);
                string lXmlStr = reader.ReadToEnd();

                Cntx.PutValue(solModel, "XmlBackup", lXmlStr);
            }
            finally {
                // Close errors are swallowed so they cannot replace an exception raised in the try
                // block.
                try {
                    if (writer != null) {
                        writer.Close();
                    }
                }
                catch { }
                try {
                    if (reader != null) {
                        reader.Close();
                    }
                }
                catch { }
            }
        }

        private void BackupProcesses(AlfaDataTreeNodeArray aNodes, AlfaXmlWriter writer) {
            // Sorts siblings by column 0, which is LevelIDNum given the column order set in
            // CreateBackup.
            aNodes.Sort(new AlfaIntArray { 0 });

            for (int i = 0; i < aNodes.Count; i++) {
                AlfaDataTreeNode lNode = aNodes[i];
                writer.WriteStartElement("BusinessProcess");
                writer.WriteAttributeString("LevelID", lNode.GetString("LevelID"));
                writer.WriteAttributeString("LevelIDNum", lNode.GetString("LevelIDNum"));
                writer.WriteAttributeString("Name", lNode.GetString("Name"));
                // Recursing while the element is still open nests child BusinessProcess elements
                // inside their parent.
                BackupProcesses(lNode.Nodes, writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Rebuilds a tree-shaped data set from the XmlBackup string. Only LevelID and Name are
        /// filled; LevelIDNum stays empty. An empty backup returns the set with its columns and no
        /// rows.
        /// </summary>
        public AlfaDataSet CreateBackupDataSet(AlfaReference solModel) {
            AlfaDataSet ds = Cntx.CreateDataSet("", "");
            ds.IsTree = true;
            ds.AddColumn("LevelID", AlfaValueType.Text, false);
            ds.AddColumn("LevelIDNum", AlfaValueType.Text, false);
            ds.AddColumn("Name", AlfaValueType.Text, false);
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo("LevelID", ds.GetColIndex("LevelID"));
            ds.Info.CreateColInfo("Name", ds.GetColIndex("Name"));

            string lXmlStr = Cntx.GetStrValue(solModel, "XmlBackup");
            if (lXmlStr == "") {
                return ds;
            }

            StreamWriter writer = null;
            XmlTextReader reader = null;
            try {
                // The stored string is written back into a stream for XmlTextReader, using
                // StreamWriter's default UTF-8 encoding.
                MemoryStream stream = new MemoryStream();
                writer = new StreamWriter(stream);
                writer.Write(lXmlStr);
                writer.Flush();

                stream.Position = 0;
                reader = new XmlTextReader(stream);
                // DTDs are refused and no resolver is set, so no external entities are fetched.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                while (reader.Read()) {
                    // Only top-level BusinessProcess elements reach this loop. ReadProcess
                    // consumes each element up to its end tag, so nested elements are handled
                    // inside it. Names are compared case-insensitively.
                    if (reader.NodeType == XmlNodeType.Element && (reader.Name.ToUpperInvariant() == "BUSINESSPROCESS")) {
                        ReadProcess(ds, null, reader);
                    }
                }
            }
            finally {
                if (writer != null) {
                    writer.Close();
                }
                if (reader != null) {
                    reader.Close();
                }
            }
            return ds;
        }

        /// <summary>
        /// Adds one row for the current element, either as a root or as a sub row of aParentRow. It
        /// then reads to the matching end tag and recurses for each child BusinessProcess. A
        /// missing attribute leaves an empty string.
        /// </summary>
        private void ReadProcess(AlfaDataSet ds, AlfaDataSetRow aParentRow, XmlTextReader aReader) {
            string name = "";
            string levelID = "";
            for(int i = 0; i < aReader.AttributeCount; i++) {
                aReader.MoveToAttribute(i);
                if (aReader.Name.ToUpperInvariant() == "NAME") {
                    name = aReader.Value;
                }
                else if (aReader.Name.ToUpperInvariant() == "LEVELID") {
                    levelID = aReader.Value;
                }
            }
            // Moves the reader from the last attribute back to the element, so IsEmptyElement and
            // the next Read apply to the element.
            aReader.MoveToElement();

            AlfaDataSetRow row = null;
            if (aParentRow != null) {
                row = aParentRow.CreateSubRow();
            }
            else {
                row = ds.AddEmptyRow();
            }
            row.Values[ds.GetColIndex("LevelID")].Set(levelID);
            row.Values[ds.GetColIndex("Name")].Set(name);

            // A self-closing element has no end tag. Reading on would consume its siblings as if
            // they were children.
            if (aReader.IsEmptyElement) {
                return;
            }
            
            while (aReader.Read()) {
                // Each nested child returns at its own end tag, so the first BusinessProcess end
                // tag seen here belongs to this element.
                if (aReader.Name.ToUpperInvariant() == "BUSINESSPROCESS") {
                    if (aReader.NodeType == XmlNodeType.Element) {
                        ReadProcess(ds, row, aReader);
                    }
                    else if (aReader.NodeType == XmlNodeType.EndElement) {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Under a named lock, writes the XML backup in its own transaction, then runs the check-in
        /// through SolutionBusinessProcessModelProcessor. The last finally releases the lock after
        /// check-in.
        /// </summary>
        public void CheckInSolution(AlfaReference solModel) {
            String lLockString = LockStringPrefix + ":" + solModel;
            Cntx.SetLock(lLockString);

            Cntx.StartTransaction();
            Exception lException = null;
            try {
                CreateBackup(solModel);
            }
            catch (Exception) {
            }
            finally {
                try {
                    // Commits with true while no exception has been captured. An exception thrown
                    // by EndTransaction itself is kept and rethrown below.
                    Cntx.EndTransaction(lException == null);
                }
                catch (Exception e) {
                    lException = e;
                }
            }

            if (lException != null) {
                throw lException;
            }

            try {
                // The processor receives this manager instance along with the solution model
                // reference.
                SolutionBusinessProcessModelProcessor proc = new SolutionBusinessProcessModelProcessor(Cntx, this, solModel);
                proc.CheckIn();
            }
            finally {
                Cntx.ReleaseLock(lLockString);
            }
        }
    }

}
