using System.ComponentModel;
using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Member template for data workbench report settings. The grid's access member is
    /// AccessRight_Design, which is a string.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenClassExtReportSettingsTemplate
    {
        [TorlafenDMember("Report Name", "ReportName", EditInExpand = ExpandEditModes.DesignOnly, HasConverter = true)]
        public string aName;

        [TorlafenDMember("Report Caption", "ReportCaption", EditInExpand = ExpandEditModes.DesignOnly, HasConverter = true)]
        public string aCaption;

        [TorlafenDMember("Accessible for Data Workbenches", "AccessRight_Design", HasConverter = true, EditInExpand = ExpandEditModes.DesignOnly, Description = "If the report shall be used in the context of data workbenches, select Access if the report shall generally be available for data workbenches except where access is explicitly revoked via class settings. Select NoAccess if the report shall generally not be available for data workbenches except where access is explicitly granted via class settings.  If Access or NoAccess is selected, do not define the Apply to Class attribute for this configured report. In this case, the report must use the @BASES parameter to process the list of objects provided by the data workbench.")]
        public string propAR;

        [TorlafenDMember("Data Workbench Configured Report Group", "Group", HasConverter = true, IsEditable = false, Description = "Assign this configured report to a data workbench configured report group to make it eligible for use in data workbenches. If access permissions are defined for the user profile, then the report will be available in the data workbench in the Visualize menu below the data workbench configured group.")]
        public string group;
    }

    /// <summary>
    /// Descriptor for a report attached to data workbenches. The Group member is shown only when an
    /// access right is set.
    /// </summary>
    public class TorlafenClassExtReportSettingsDescriptor : TorlafenObjDescriptor
    {
        private TorlafenViewManager vm;
        private TorlafenClassSettings clsSet;
        private TorlafenClassExtReportSettings repSet;

        public TorlafenClassExtReportSettingsDescriptor(ITorlafenPropertyGrid aGrid, TorlafenClassSettings clsSet, TorlafenClassExtReportSettings repSet)
            : base(aGrid, repSet, "Briritor Data Workbench Extension Report Settings",
                   "ZendeLin.TorlafenClassExtReportSettingsTemplate,ZendeLin", false, clsSet)
        {
            vm = ms.ViewManager;
            this.clsSet = clsSet;
            this.repSet = repSet;
            EnableMembers();
        }

        /// <summary>
        /// Members are re-enabled after the base change is applied, so visibility reflects the new
        /// value.
        /// </summary>
        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            bool res = base.ChangeMember(md, aVal);

            if (md.Name == "AccessRight")
            {
                EnableMembers();
            }

            if (md.Name == "ReportName")
            {
                EnableMembers();
            }
            return res;
        }

        /// <summary>
        /// When AccessRight is 0, Group is hidden and its value is cleared, so no stale group stays
        /// on the settings.
        /// </summary>
        protected void EnableMembers()
        {
            TorlafenClassExtReportSettings classExtRepSet = (TorlafenClassExtReportSettings)baseObject;

            for (int i = 0; i < Members.Count; i++)
            {
                TorlafenMemberDescriptor propDesc = (TorlafenMemberDescriptor)Members[i];
                
                if (propDesc.Name == "Group")
                {
                    bool IsVisible = classExtRepSet.AccessRight != 0;
                    propDesc.Visible = IsVisible;
                    if (!IsVisible)
                        classExtRepSet.Group = "";
                }
            }

        }

        public override bool HasMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == "ReportName" || md.Name == "Group" || md.Name == "AccessRight_Design")
                return true;
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
        {
            if (md.Name == "ReportName" || md.Name == "Group" || md.Name == "AccessRight_Design")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
        {
            // Offers reports whose data workbench access is not Inherit. Outside design mode, only
            // visible reports with some access are listed.
            if (md.Name == "ReportName")
            {
                TorlafenStrArray strs = new TorlafenStrArray();
                
                foreach (TorlafenReport rep in ms.ExpandManager.ReportManager.Reports)
                {
                    if (rep.DataWorkbenchAccessibility != DataWorkbenchReportAccessRight.Inherit)
                    {
                        if (IsDesign || (rep.Visibility == Visibility.Visible && rep.Accessibility != TorlafenAccessibility.NoAccess))
                            strs.Add(rep.Name);
                    }
                }
                strs.Sort();
                return new StandardValuesCollection(strs);
            }
            if (md.Name == "Group")
            {
                TorlafenStrArray strs = new TorlafenStrArray();
                // The empty entry lets the group be left unassigned.
                strs.Add("");

                // Report groups are read from the database only when none are loaded yet.
                if (ms.DataWorkbenchManager.ReportGroups.Count == 0)
                    ms.DataWorkbenchManager.ReadFromDatabase();

                foreach (var group in ms.DataWorkbenchManager.ReportGroups)
                {
                    if (IsDesign || (group.Visibility == Visibility.Visible && group.Accessibility != TorlafenAccessibility.NoAccess))
                        strs.Add(group.Name);
                }


                strs.Sort();
                return new StandardValuesCollection(strs);
            }

            if (md.Name == "AccessRight_Design")
            {
                TorlafenReport report = ms.ExpandManager.ReportManager.Reports.Find(repSet.ReportName, false);

                TorlafenStrArray dwReportAccessRight = new TorlafenStrArray();

                // Only Access and NoAccess are offered, never Inherit.
                dwReportAccessRight.Add(DataWorkbenchReportAccessRight.Access.ToString());
                dwReportAccessRight.Add(DataWorkbenchReportAccessRight.NoAccess.ToString());

                return new StandardValuesCollection(dwReportAccessRight);
            }


            return base.GetMemberCollection(md);
        }
    }
}
