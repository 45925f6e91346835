/*
 * Builds query filter strings that pick which dashboards the current person sees in a given
 * context, and caches the user groups that person belongs to as a parent/child tree.
 * ComposeWhereClause reads UserGroupNodes. On first read, that property queries the person's
 * groups through GetAllUserGroupsUserBelongsTo, loads each group's Name and BelongsTo, and links
 * groups whose parent is also one of the person's groups. The cache is filled once per instance
 * under a lock and is not rebuilt afterwards, so an instance keeps the group membership it saw on
 * first access. A nested comparer orders reference images by their image text.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace ITPlanSolution
{
    internal class DEVEXDBD_DataManager
    {
        /// <summary>
        /// Prefixed to property names, with a dot, when ComposeWhereClause is asked for
        /// class-qualified names, as joined queries need.
        /// </summary>
        internal const string DashboardClassName = "DevExpressDashboard";
        /// <summary>
        /// These context class names are matched against the name passed to ComposeWhereClause; a
        /// name with no switch arm falls back to the own-dashboards filter.
        /// </summary>
        internal const string JointlyManagedDashboardsCtxClassName = "CntxDEVEXDBDManagedDashboards";
        internal const string OwnDashboardsCtxClassName = "CntxDEVEXDBDMyDashboads";
        internal const string SharedDashboardsCtxClassName = "CntxDEVEXDBDSharedDashboards";
        internal const string SharedDashboardsByUserCtxClassName = "CntxDEVEXDBDSharedByUser";
        internal const string SharedDashboardsByUserGroupCtxClassName = "CntxDEVEXDBDSharedByUserGroup";
        internal const string SharedDashboardsByProfileCtxClassName = "CntxDEVEXDBDSharedByProfile";
        internal const string UserGroupClassName = "UserGroup";

        /// <summary>
        /// Orders by the Image text through string.Compare, which is culture-sensitive and sorts a
        /// null image before any string.
        /// </summary>
        public static readonly IComparer<AlfaRefImage> ImageComparerByImage = new AlfaImageComparerByImage();

        private readonly AlfaCore.IAlfaContext _cntx;
        /// <summary>
        /// Guards the one-time build of _userGroupNodes.
        /// </summary>
        private readonly object lockObj = new object();

        /// <summary>
        /// Null until UserGroupNodes is first read; keys are the person's group references and
        /// values their tree nodes.
        /// </summary>
        private IDictionary<AlfaReference, UserGroupNode>? _userGroupNodes = null;

        public IDictionary<AlfaReference, UserGroupNode> UserGroupNodes
        {
            get
            {
                // The outer check skips the lock once the tree exists; the inner check stops a
                // thread that waited on the lock from building it a second time.
                if (_userGroupNodes == null)
                {
                    lock (lockObj)
                    {
                        if (_userGroupNodes == null)
                        {
                            InitUserGroupNodes();
                        }
                    }
                }
                // Every normal return of InitUserGroupNodes assigns the field, so it is non-null
                // here; if the build throws, the field stays null and the next read retries.
                return _userGroupNodes!;
            }
        }

        internal DEVEXDBD_DataManager(AlfaCore.IAlfaContext aCntx)
        {
            _cntx = aCntx;
        }

        /// <summary>
        /// anInstRef is read only for the UserGroup context and must be non-null there.
        /// </summary>
        public string ComposeWhereClause(string aContextClassName, bool bAddClassPrefix = false, AlfaReference? anInstRef = null)
        {
            string classPrefix = bAddClassPrefix ? DashboardClassName + "." : string.Empty;

            QuanoLix.AlfaReference personRef = PersonManager.GetCurrentPerson(_cntx);

            // Matches dashboards whose responsible user is empty or is not the current person, so
            // shared views leave out dashboards the person manages.
            string excludeResponsibleUserClause()
            {
                return $" (OR {classPrefix}ResponsibleUser IS NULL "
                    + $"{classPrefix}ResponsibleUser NOT CONTAINS {personRef.ToSqlString()}) ";
            }

            // Adds the group-overlap exclusion only when the person has groups. For example, a
            // person in groups G1 and G2 sees a dashboard shared with aRef only if it lists aRef
            // as a listener and is managed by neither the person nor G1 or G2.
            string composeSharedDashboard(AlfaReference aRef)
            {
                return $"(AND {excludeResponsibleUserClause()}"
                    + (UserGroupNodes.Keys.Any() 
                        ? $"{classPrefix}ResponsibleUserGroups NOT CONTAINSOR { new AlfaRefArray(UserGroupNodes.Keys).ToSqlString() } " 
                        : " ") + 
                    $"{classPrefix}Listeners CONTAINS {aRef.ToSqlString()})";
            }

            // Unmatched names, including null, take the discard arm and get the same filter as the
            // own-dashboards context.
            return aContextClassName switch
            {
                OwnDashboardsCtxClassName => $"{classPrefix}ResponsibleUser = {personRef.ToSqlString()}",
                JointlyManagedDashboardsCtxClassName => 
                    UserGroupNodes.Keys.Any() 
                        ? $"(AND {excludeResponsibleUserClause()}{classPrefix}ResponsibleUserGroups CONTAINSOR { new AlfaRefArray(UserGroupNodes.Keys).ToSqlString() })" 
                        : $"{classPrefix}REFSTR = 'impossible reference value'",
                SharedDashboardsByUserCtxClassName => composeSharedDashboard(personRef),
                SharedDashboardsByProfileCtxClassName => composeSharedDashboard(_cntx.GetCurrentUserProfile()),
                UserGroupClassName => composeSharedDashboard(anInstRef!),
                _ => $"{classPrefix}ResponsibleUser = {personRef.ToSqlString()}",
            };
        }

        /// <summary>
        /// Runs only under lockObj from the UserGroupNodes getter.
        /// </summary>
        private void InitUserGroupNodes()
        {
            AlfaRefArray userGroups = GetAllUserGroupsUserBelongsTo(_cntx);
            // no group -> no further calculation needed
            if (userGroups.Count == 0)
            {
                // An empty dictionary instead of null keeps the getter from querying again.
                _userGroupNodes = new Dictionary<AlfaReference, UserGroupNode>();
                return;
            }

            AlfaDataSet set = _cntx.GetDataSet(userGroups, "Name,BelongsTo", "Name");

            // Index colum IDs
            AlfaIntArray nameColIndices = new() { set.GetColIndex("Name") };

            // create a user group node for each unique reference (i.e. when user is listed multiple times don't let replicate the same node twice)
            Dictionary<AlfaReference, UserGroupNode> nodes = set.Rows.Enumerate()
                .GroupBy(r => r.Reference)
                .Select(g => g.First())
                .ToDictionary(r => r.Reference, r => new UserGroupNode(r.GetRefImage(nameColIndices, " ", false)));

            // Example: with the person in groups A and B, and B's BelongsTo set to A, B becomes
            // A's child; a group whose parent is not one of the person's groups stays a root.
            int belongsToColumnIndex = set.GetColIndex("BelongsTo");
            // create parent-child relationship for each relevant user group user belongs to
            foreach (AlfaDataSetRow row in set.Rows)
            {
                AlfaReference reference = row.GetReference(belongsToColumnIndex);
                // The parent must be non-empty, one of the person's groups, and already have a
                // node, so links never reach outside the loaded set.
                if (!AlfaReference.IsNullOrEmpty(reference) && userGroups.Contains(reference) && nodes.TryGetValue(reference, out UserGroupNode? parent))
                {
                    // Every row reference was keyed above, so this lookup finds a node.
                    UserGroupNode child = nodes[row.Reference];
                    child.parent = parent;
                    parent.children.Add(child);
                }
            }

            _userGroupNodes = nodes;
        }

        /// <summary>
        /// Returns the references of UserGroup rows whose Persons contain the current person; the
        /// array is empty when there are none.
        /// </summary>
        public static AlfaRefArray GetAllUserGroupsUserBelongsTo(AlfaCore.IAlfaContext aCntx)
        {
            QuanoLix.AlfaReference personRef = PersonManager.GetCurrentPerson(aCntx);
            AlfaSql sql = new(UserGroupClassName, "Name", "Name")
            {
                Where = $"Persons CONTAINS {personRef.ToSqlString()}"
            };

            return aCntx.GetDataSet(sql).GetRowsReferences();
        }

        private class AlfaImageComparerByImage : IComparer<AlfaRefImage>
        {
            public int Compare(AlfaRefImage x, AlfaRefImage y)
            {
                return string.Compare(x.Image, y.Image);
            }
        }

    }

}
