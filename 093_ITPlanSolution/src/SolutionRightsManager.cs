/*
 * Decides what access a person has to model instances, for one instance or for a batch, and maps a
 * user name to a Person reference. Both rights methods follow the same chain. A Project whose
 * stereotype names a RightsPath takes the rights of the object that path points to. Otherwise
 * Master is granted by an open Assignment, a Deputy record, discussion-group edit rights, or an
 * open Assignment held by anyone in a proxy group for the class and stereotype. The batch method
 * runs these checks as set queries against temporary tables and drops each granted reference
 * before the next check, so each later check only sees references that still have no access.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

using QuanoLix;
using QuanoLix.Cryptography;
using MibeNor;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass ("SolutionRoleManagerHandler")]
    public class SolutionRightsManager : AlfaExecutable
    {
        public SolutionRightsManager() { }

        /// <summary>
        /// Returns None unless a rule grants Master, or the delegated rights of the referenced
        /// object for a Project with a RightsPath; no rule here grants a level between None and
        /// Master.
        /// </summary>
        [AlfaMethod("SolutionRightsManager", "OnGetObjectRights")]
        public AccessRights OnGetObjectRights(AlfaInstance anInst, AlfaReference aPersonRef)
        {
            AccessRights aRights = AccessRights.None;

            // The Project stereotype's RightsPath names a reference property; when it is set, the
            // rights manager's rights on the referenced object are returned at once, skipping
            // every check below. An unknown stereotype, an empty path or an empty reference falls
            // through to the normal checks.
            if (anInst.Class.Name == "Project")
            {
                // A new ProjectManager is created and initialised on every call, whereas the batch
                // method creates one and reuses it.
                ProjectManager lProjectManager = new ProjectManager(Cntx);
                lProjectManager.Init();
                ProjectStereotype lProjectStereotype = lProjectManager.GetStereotype(Cntx.GetStrValue(anInst, "Stereotype"));
                if (lProjectStereotype != null && lProjectStereotype.RightsPath != "")
                {
                    AlfaReference lObjectRef = Cntx.GetRefValue(anInst, lProjectStereotype.RightsPath);
                    if (!lObjectRef.IsEmpty)
                    {
                        return Cntx.RightsManager.GetInstanceRights(lObjectRef);
                    }
                }
            }

            if (aRights == AccessRights.None)
            {
                AlfaSql lAssignmentSQL = new AlfaSql("Assignment", "ID");
                // Matches an Assignment whose AssignedTo contains the person and whose BelongsTo
                // contains the instance, excluding Closed ones; both values pass through
                // GetSqlString before being quoted.
                lAssignmentSQL.Where = "(AND  AssignedTo CONTAINS '" + AlfaSql.GetSqlString(aPersonRef.ToString()) + "' BelongsTo CONTAINS '" + AlfaSql.GetSqlString(anInst.Reference.ToString()) + "' Status NOT LIKE 'Closed')";
                if (Cntx.GetDataSet(lAssignmentSQL).Count > 0)
                    aRights = AccessRights.Master;
            }

            if (aRights == AccessRights.None)
            {
                AlfaSql lDeputySQL = new AlfaSql("Deputy");
                // Same test against Deputy records naming the person as deputy on this object;
                // Convert.ToString turns a null reference into an empty string.
                lDeputySQL.Where = "(AND Deputy Contains '" + AlfaSql.GetSqlString(Convert.ToString(aPersonRef)) + "' Object Contains '" + AlfaSql.GetSqlString(Convert.ToString(anInst.Reference)) + "')";
                if (Cntx.GetDataSet(lDeputySQL).Count > 0)
                    aRights = AccessRights.Master;
            }

            // Edit rights through a discussion group also count as Master.
            if (aRights == AccessRights.None && new DiscussionGroupManager(Cntx).HasObjectEditRights(anInst.Reference, aPersonRef))
                aRights = AccessRights.Master;

            // Aðgangur er veittur ef inneignarhaldari er eftir nýtt reglukerfi
            AlfaRightsManager aRightsManager = Cntx.ModelSource.RightsManager;
            // Proxy groups are looked up by the combined class and stereotype name, so they are
            // configured per stereotype, not per plain class.
            string aAssignmentUserGroupName = anInst.ClassAndStereotypeName;
            AlfaPersonProxyArray aAssignmentTypeGroups = aRightsManager.Proxies.Get(AlfaPersonProxy.Categories.Assignments, aAssignmentUserGroupName, true);
            // Runs even when access is already Master. An open Assignment on this instance held by
            // any person in these groups grants Master to the asking person as well, whoever holds
            // it.
            if (aAssignmentTypeGroups.Count > 0)
            {
                AlfaRefArray aAssignmentTypePersons = aAssignmentTypeGroups.GetAllPersons();
                AlfaSql lAssignmentSQL = new AlfaSql("Assignment", "ID");
                // ToSqlString puts the whole person list into one AssignedTo condition, so a
                // single query covers every group member.
                lAssignmentSQL.Where = "(AND  AssignedTo CONTAINSOR " + aAssignmentTypePersons.ToSqlString() + " BelongsTo CONTAINS '" + AlfaSql.GetSqlString(anInst.Reference.ToString()) + "' Status NOT LIKE 'Closed')";
                if (Cntx.GetDataSet(lAssignmentSQL).Count > 0)
                    aRights = AccessRights.Master;
            }

            return aRights;
        }

        /// <summary>
        /// Batch form of OnGetObjectRights returning a Hashtable keyed by instance reference with
        /// AccessRights values. Each instance with a non-empty reference ends with an entry:
        /// delegated Project rights, Master, or None. Instances with an empty reference get no
        /// entry.
        /// </summary>
        [AlfaMethod("SolutionRightsManager", "OnGetMultipleObjectsRights")]
        public System.Collections.Hashtable OnGetMultipleObjectsRights(AlfaInstArray insts, AlfaReference aPersonRef)
        {
            System.Collections.Hashtable lAccesses = new System.Collections.Hashtable();
            AlfaRefArray lInstRefs = new AlfaRefArray();

            int maxNumberOfElementsInClause = Cntx.ModelSource.DB.MaxNumberElementsInInExpression;

            ProjectManager lProjectManager = null;
            foreach (AlfaInstance inst in insts)
            {
                if (inst.Class.Name == "Project")
                {
                    // Created lazily, so a batch with no Project skips it and a batch of many
                    // Projects initialises it only once.
                    if (lProjectManager == null)
                    {
                        lProjectManager = new ProjectManager(Cntx);
                        lProjectManager.Init();
                    }
                    ProjectStereotype lProjectStereotype = lProjectManager.GetStereotype(Cntx.GetStrValue(inst, "Stereotype"));
                    if (lProjectStereotype != null && lProjectStereotype.RightsPath != "")
                    {
                        AlfaReference lObjectRef = Cntx.GetRefValue(inst, lProjectStereotype.RightsPath);
                        if (!lObjectRef.IsEmpty)
                        {
                            AccessRights rights = Cntx.RightsManager.GetInstanceRights(lObjectRef);
                            lAccesses[inst.Reference] = rights;
                            // Delegated Projects are settled here and never enter lInstRefs, so
                            // none of the queries below see them.
                            continue;
                        }
                    }
                }

                if (inst != null && !AlfaReference.IsNullOrEmpty(inst.Reference))
                    lInstRefs.Add(inst.Reference);
            }

            if (lInstRefs.Count > 0)
            {
                var noMatchRefs = new AlfaRefArray();
                AlfaDataSet lAssignments = null;
                string sql = string.Empty;

                //Create a temporary table with all references
                var (TempTableName, sb) = Cntx.ModelSource.DB.GetTemporaryTableQuery(lInstRefs);

                // Unlike the single-instance check, this joins BELONGSTO and compares ASSIGNEDTO
                // by exact equality rather than CONTAINS.
                sb.AppendLine($"SELECT ASSIGNMENT.REFSTR, ASSIGNMENT.BELONGSTO " +
                    $" FROM ASSIGNMENT INNER JOIN {TempTableName} t ON ASSIGNMENT.BELONGSTO = t.VALUE " +
                    $" WHERE ASSIGNMENT.ASSIGNEDTO = '{AlfaSql.GetSqlString(aPersonRef.ToString())}' AND ASSIGNMENT.STATUS NOT LIKE N'Closed' " +
                    $" ORDER BY ASSIGNMENT.REFSTR;");
                sql = sb.ToString();

                lAssignments = Cntx.ModelSource.GetDataSetSql(sql);
                sb.Clear();

                // Each returned BELONGSTO gets Master and is collected for the Except below; a
                // reference with several assignments is collected more than once, which is
                // harmless because Except yields distinct values.
                for (int i = 0; i < lAssignments.Count; i++)
                {
                    AlfaReference lRef = lAssignments.GetReference(i, "BELONGSTO");
                    if (!AlfaReference.IsNullOrEmpty(lRef))
                    {
                        noMatchRefs.Add(lRef);
                        lAccesses[lRef] = AccessRights.Master;
                    }
                }
                // Example: with references A, B and C and an assignment found on B, lInstRefs
                // becomes A and C, and only those two go into the deputy temp table.
                lInstRefs = new AlfaRefArray(lInstRefs.ToList().Except(noMatchRefs.ToList()));
                noMatchRefs.Clear();

                //Deputy
                (TempTableName, sb) = Cntx.ModelSource.DB.GetTemporaryTableQuery(lInstRefs);
                // Same pattern for Deputy: the person must equal DEPUTY.DEPUTY exactly, and OBJECT
                // is joined against the remaining references.
                sb.AppendLine($"SELECT DEPUTY.REFSTR, DEPUTY.OBJECT " +
                    $" FROM DEPUTY INNER JOIN {TempTableName} t ON DEPUTY.OBJECT = t.VALUE " +
                    $" WHERE DEPUTY.DEPUTY = '{AlfaSql.GetSqlString(aPersonRef.ToString())}'" +
                    $" ORDER BY DEPUTY.REFSTR;");
                sql = sb.ToString();

                lAssignments = Cntx.ModelSource.GetDataSetSql(sql);
                sb.Clear();
                noMatchRefs = new AlfaRefArray();
                for (int i = 0; i < lAssignments.Count; i++)
                {
                    AlfaReference lRef = lAssignments.GetReference(i, "OBJECT");
                    if (!AlfaReference.IsNullOrEmpty(lRef))
                    {
                        noMatchRefs.Add(lRef);
                        lAccesses[lRef] = AccessRights.Master;
                    }
                }
                lInstRefs = new AlfaRefArray(lInstRefs.ToList().Except(noMatchRefs.ToList()));
                noMatchRefs.Clear();

                //Discussion groups

                var manager = new DiscussionGroupManager(Cntx);
                // Remaining references are grouped by class and stereotype name because
                // HasObjectEditRights and the proxy lookup take one class name per call;
                // concurrent collections are needed since Parallel.ForEach fills them from several
                // threads.
                var groupByStereotype = new ConcurrentDictionary<string, ConcurrentBag<AlfaReference>>();

                Parallel.ForEach(lInstRefs, (aRef) => {
                    // insts.Find maps each reference back to its instance; the order of references
                    // inside a bag is not defined.
                    string key = insts.Find(aRef).ClassAndStereotypeName;

                    groupByStereotype.GetOrAdd(key, _ => new ConcurrentBag<AlfaReference>()).Add(aRef);
                });

                foreach (var kvp in groupByStereotype) {
                    string aObjectClass = kvp.Key;
                    AlfaRefArray aRefs =    new AlfaRefArray(kvp.Value);
                    // The result is read as DictionaryEntry pairs of reference and bool, and only
                    // true entries grant Master.
                    var has = manager.HasObjectEditRights(aRefs, aObjectClass, aPersonRef);

                    foreach (System.Collections.DictionaryEntry kvpair in has)
                    {
                        var objectRef = (AlfaReference)kvpair.Key;
                        var hasRights = (bool)kvpair.Value;

                        if (hasRights)
                        {
                            lAccesses[objectRef] = AccessRights.Master;
                            noMatchRefs.Add(objectRef);
                        }
                    }

                }

                lInstRefs = new AlfaRefArray(lInstRefs.ToList().Except(noMatchRefs.ToList()));
                noMatchRefs.Clear();


                //Rights management
                var aRightsManager = Cntx.ModelSource.RightsManager;
                // The groups are rebuilt from the now smaller lInstRefs, so instances that gained
                // rights through discussion groups are not checked again.
                groupByStereotype.Clear();


                Parallel.ForEach(lInstRefs, (aRef) => {
                    string key = insts.Find(aRef).ClassAndStereotypeName;

                    groupByStereotype.GetOrAdd(key, _ => new ConcurrentBag<AlfaReference>()).Add(aRef);
                });

                foreach (var kvpair in groupByStereotype) {
                    string aObjectClass = kvpair.Key;
                    AlfaRefArray aRefs = new AlfaRefArray(kvpair.Value);

                    // Use multiple temporary tables
                    sb = Cntx.ModelSource.DB.GetTemporaryTableQuery(aRefs).Item2;

                    AlfaPersonProxyArray aAssignmentTypeGroups = aRightsManager.Proxies.Get(AlfaPersonProxy.Categories.Assignments, aObjectClass, true);
                    // A class with no assignment proxy groups runs no query, and its references
                    // stay in lInstRefs for the None pass at the end.
                    if (aAssignmentTypeGroups.Count > 0) {
                        AlfaRefArray aAssignmentTypePersons = aAssignmentTypeGroups.GetAllPersons();
                        
                        var refsTempTable = TempTableName + "_" + aObjectClass;
                        //create another temporary table for users

                        sb.AppendLine($"{Cntx.ModelSource.DB.GetTemporaryTableQuery(aAssignmentTypePersons, refsTempTable.Substring(1)).Item2}");
                        sb.AppendLine(
                            " SELECT ASSIGNMENT.REFSTR, ASSIGNMENT.BELONGSTO" +
                           " FROM ASSIGNMENT " +
                           $" WHERE ((ASSIGNMENT.ASSIGNEDTO IN (SELECT VALUE FROM {refsTempTable})" +
                           $" AND  BELONGSTO IN (SELECT VALUE FROM {TempTableName}) " +
                           " AND (STATUS) NOT LIKE (N'Closed'))) ORDER BY REFSTR;");

                        sql = sb.ToString();
                        // One batch per class, selecting open assignments where the assignee is in
                        // the person table and BELONGSTO is in the TempTableName table.
                        lAssignments = Cntx.ModelSource.GetDataSetSql(sql);

                        for (int i = 0; i < lAssignments.Count; i++)
                        {
                            AlfaReference lRef = lAssignments.GetReference(i, "BELONGSTO");
                            if (!AlfaReference.IsNullOrEmpty(lRef))
                            {
                                noMatchRefs.Add(lRef);
                                lAccesses[lRef] = AccessRights.Master;
                            }
                        }
                        // noMatchRefs is not cleared between classes, so each Except also removes
                        // references granted for earlier classes, which are already gone from
                        // lInstRefs.
                        lInstRefs = new AlfaRefArray(lInstRefs.ToList().Except(noMatchRefs.ToList()));
                    }

                }

                // Everything that passed every check without a grant is stored as None, so callers
                // find an explicit entry rather than a missing key.
                foreach (AlfaReference aRef in lInstRefs)
                    lAccesses[aRef] = AccessRights.None;

            }

            return lAccesses;
        }

        /// <summary>
        /// Returns the reference of the first Person row whose USER_NAME equals the given name. An
        /// empty name skips the query, and no match gives AlfaReference.Empty; if several Persons
        /// share the name, the first row the data set returns is used.
        /// </summary>
        [AlfaMethod("SolutionRightsManager", "OnGetPerson")]
        public AlfaReference OnGetPerson(string aUserName)
        {
            if (aUserName == "")
                return AlfaReference.Empty;

            AlfaSql lPersonSQL = new AlfaSql("Person", "");
            lPersonSQL.Where = "USER_NAME = '" + AlfaSql.GetSqlString(aUserName) + "'";
            AlfaDataSet lDS = Cntx.ModelSource.GetDataSet(lPersonSQL);
            if (lDS.Count > 0)
            {
                return lDS[0].Reference;
            }

            return AlfaReference.Empty;
        }

        /// <summary>
        /// Makes the current person responsible for an instance and, when the class has
        /// ResponsibleUserGroups, adds each of the person's user groups as well. Nothing is added
        /// when the rights manager has no person reference or the class lacks ResponsibleUser, and
        /// groups are only added after the user relation.
        /// </summary>
        static public void CreateDefaultResponsibility(IAlfaContext aCntx, AlfaInstance aSemInst)
        {
            if (aCntx.RightsManager.PersonRef.IsEmpty)
                return;
            if (aSemInst.Class.GetProperty("ResponsibleUser") == null)
                return;
            aCntx.AddRelation(aSemInst.Reference, "ResponsibleUser", aCntx.RightsManager.PersonRef);
            if (aSemInst.Class.GetProperty("ResponsibleUserGroups") == null)
                return;
            for (int i = 0; i < aCntx.RightsManager.UserGroups.Count; i++)
            {
                aCntx.AddRelation(aSemInst.Reference, "ResponsibleUserGroups", aCntx.RightsManager.UserGroups[i]);
            }
        }
    }
}
