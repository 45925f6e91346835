/*
 * Drives the property grid for a database view, showing either the AQL or the native SQL members
 * depending on the view's Type and FilterShowProperties. The constructor sets the initial
 * visibility, and ChangeMember applies it again whenever either value changes. ChangeMember also
 * checks that a new name is unique, and when the type changes it clears BaseClass and the query
 * text that no longer applies. ValidateMember checks the SQL in both query members. Dropdowns are
 * provided for Group (existing group names) and BaseClass (classes recorded in the view's usage
 * info), each headed by an empty entry.
 */
using QuanoLix;
using PrideRen;
using System;
using System.ComponentModel;
using AlfaCore;

namespace ZendeLin
{
    /// <summary>
    /// Summary description for TorlafenDbViewDescriptor.
    /// </summary>
    public class AlfaDbViewDescriptor : AlfaObjDescriptor
    {
        #region Members

        /// <summary>
        /// Taken from ms in the constructor; its Views serve the duplicate-name check and the group
        /// list.
        /// </summary>
        protected AlfaDbExtManager manager;

        #endregion Members

        #region Constructors

        public AlfaDbViewDescriptor(IAlfaPropertyGrid aGrid, AlfaDbView view)
            : base(aGrid, view, "Briritor Database View", "ZendeLin.AlfaDbViewTemplate,ZendeLin")
        {
            // Sets only the starting visibility; ChangeMember calls EnableMembers again when Type
            // or FilterShowProperties change.
            manager = ms.DbExtensionManager;
            //show and hide members relevant for query type filter or property filter
            EnableMembers(view.Type, view.FilterShowProperties);
        }

        #endregion Constructors

        #region Methodes

        #region MD

        /// <summary>
        /// Base validation runs first, then text entered for AQLQuery or Query goes to
        /// AlfaSql.CheckSql; aVal is cast to string, so a non-string value throws
        /// InvalidCastException.
        /// </summary>
        public override void ValidateMember(AlfaMemberDescriptor md, object aVal)
        {
            base.ValidateMember(md, aVal);

            if (md.Name == "AQLQuery" || md.Name == "Query")
            {
                //check the sql before applying.
                AlfaSql.CheckSql(ms, (string)aVal, false);
            }
        }

        #endregion MD

        #region Helpers

        /// <summary>
        /// Sets Visible on each member by name. AQLQuery and FilterShowProperties show only for
        /// AQL; the five Exclude members show only for AQL with aFilter true; Query shows only for
        /// NativeSql. For example, NativeSql with aFilter true leaves Query as the only one shown.
        /// </summary>
        protected void EnableMembers(AlfaDbView.Types aType, bool aFilter)
        {
            AlfaDbView view = (AlfaDbView)baseObject;

            for (int i = 0; i < Members.Count; i++)
            {
                AlfaMemberDescriptor md;

                md = (AlfaMemberDescriptor)Members[i];

                if (md.Name == "AQLQuery")
                    ((AlfaObjPropDescriptor)md).Visible = (aType == AlfaDbView.Types.AQL);
                else if (md.Name == "FilterShowProperties")
                    ((AlfaObjPropDescriptor)md).Visible = (aType == AlfaDbView.Types.AQL);
                else if (md.Name == "ExcludeReferenceProperties")
                    ((AlfaObjPropDescriptor)md).Visible =
                        (aFilter && aType == AlfaDbView.Types.AQL);
                else if (md.Name == "ExcludeBooleanProperties")
                    ((AlfaObjPropDescriptor)md).Visible =
                        (aFilter && aType == AlfaDbView.Types.AQL);
                else if (md.Name == "ExcludeColorProperties")
                    ((AlfaObjPropDescriptor)md).Visible =
                        (aFilter && aType == AlfaDbView.Types.AQL);
                else if (md.Name == "ExcludeIcons")
                    ((AlfaObjPropDescriptor)md).Visible =
                        (aFilter && aType == AlfaDbView.Types.AQL);
                else if (md.Name == "ExcludeLastUpdate")
                    ((AlfaObjPropDescriptor)md).Visible =
                        (aFilter && aType == AlfaDbView.Types.AQL);
                else if (md.Name == "Query")
                    ((AlfaObjPropDescriptor)md).Visible = (aType == AlfaDbView.Types.NativeSql);
            }
            // Refresh runs once, after every flag is set, so the grid redraws with the complete
            // new visibility.
            grid.Refresh();
        }

        /// <summary>
        /// Performs checks and side effects for Name, FilterShowProperties and Type before handing
        /// the value to the base implementation.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            AlfaDbView view;

            view = (AlfaDbView)baseObject;

            //test the name
            if (md.Name == "Name")
            {
                string name = (string)aVal;
                MMDesignUtils.CheckName((string)aVal, false, 64);

                //see if another item has the same name
                AlfaDbView exists = manager.Views.Find(v => v.Name == (string)aVal);
                // The view itself is excluded, so keeping its current name passes. Comparison uses
                // ==, so names that differ only in case count as distinct.
                if (exists != null && exists != view)
                {
                    // Throwing here stops the change before base.ChangeMember stores the value.
                    throw new Exception(Tr.Translate("Name already exists."));
                }
            }
            //Property FilterShowProperties or Type has changed. Either way, we need to check both values.
            if (md.Name == "FilterShowProperties")
            {
                bool bShowFilter = (bool)aVal;
                // The base has not yet stored the new value, so view.FilterShowProperties is still
                // old and the new flag is passed explicitly.
                EnableMembers(view.Type, bShowFilter);
            }

            if (md.Name == "Type")
            {
                AlfaDbView.Types eType;

                eType = (AlfaDbView.Types)aVal;
                // For the same reason, the new type comes from aVal while the filter flag is read
                // from the view.
                EnableMembers(eType, view.FilterShowProperties);

                // BaseClass is cleared only when the type really differs, because the class list
                // comes from the query's usage info.
                if (eType != view.Type)
                {
                    view.BaseClass = "";
                }

                // Runs even when the type is unchanged. For example, choosing AQL blanks Query and
                // keeps AQLQuery, and any type other than NativeSql also blanks Query.
                if (eType != AlfaDbView.Types.NativeSql)
                    view.Query = "";
                else
                    view.AQLQuery = "";
            }

            // The base stores the value only after the checks above; its false result is passed on
            // to the caller.
            if (!base.ChangeMember(md, aVal))
                return false;

            return true;
        }

        /// <summary>
        /// Group and BaseClass get value lists from GetMemberCollection; other members defer to the
        /// base.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Group")
                return true;
            if (md.Name == "BaseClass")
                return true;
            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Group's list is non-exclusive and BaseClass's is exclusive; other members defer to the
        /// base.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "Group")
                return false;
            if (md.Name == "BaseClass")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }

        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Group")
            {
                // Groups are sorted before the empty entry is inserted, so the empty choice stays
                // first: {"B","A"} becomes {"","A","B"}.
                AlfaStrArray groups = manager.Views.GetAllGroups();
                groups.Sort();
                groups.Insert(0, "");
                return new System.ComponentModel.TypeConverter.StandardValuesCollection(groups);
            }

            if (md.Name == "BaseClass")
            {
                AlfaDbView view = (AlfaDbView)baseObject;

                AlfaStrArray names = new AlfaStrArray();
                // With no query text for the current type, the list holds only the empty entry.
                if (!IsQueryEmpty())
                {
                    // Candidate base classes are the keys of the view's usage data, meaning the
                    // classes recorded for its query.
                    names = GetClassesFromClassPropertiesUsageInfo();
                    names.Sort();
                }
                names.Insert(0, "");
                return new System.ComponentModel.TypeConverter.StandardValuesCollection(names);
            }
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// Determine if the query of the view is empty
        /// </summary>
        private bool IsQueryEmpty()
        {
            // Only AQL and NativeSql are checked, each against its own query member;
            // whitespace-only text counts as empty, and any other type returns false.
            AlfaDbView dbView = (AlfaDbView)baseObject;
            if (dbView.Type == AlfaDbView.Types.AQL && string.IsNullOrWhiteSpace(dbView.AQLQuery))
            {
                return true;
            }
            if (dbView.Type == AlfaDbView.Types.NativeSql && string.IsNullOrWhiteSpace(dbView.Query))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns whether aClassName is a key in the usage data. It returns false when there is no
        /// content or UsageData is null, but returns true after logging if reading the info throws.
        /// </summary>
        private bool IsClassUsedInQuery(string aClassName)
        {
            try
            {
                AlfaDbView dbView = (AlfaDbView)baseObject;

                var classInfo = dbView.ClassPropertiesUsageInfo;
                if (classInfo.HasContent() && classInfo.UsageData != null)
                {
                    return (classInfo.UsageData.ContainsKey(aClassName));
                }
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Collects every usage-data key under the same guards as IsClassUsedInQuery; on an
        /// exception it logs the message and returns whatever keys were added so far.
        /// </summary>
        private AlfaStrArray GetClassesFromClassPropertiesUsageInfo()
        {
            AlfaStrArray classes = new AlfaStrArray();

            try
            {
                AlfaDbView dbView = (AlfaDbView)baseObject;

                var classInfo = dbView.ClassPropertiesUsageInfo;
                if (classInfo.HasContent() && classInfo.UsageData != null)
                {
                    foreach (var item in classInfo.UsageData)
                    {
                        classes.Add(item.Key);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message);
            }

            return classes;
        }
        #endregion Helpers
        #endregion Methodes
    }

}
