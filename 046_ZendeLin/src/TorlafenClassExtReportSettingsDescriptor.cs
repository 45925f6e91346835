/*
 * Describes a class's extension report setting for data workbenches in the property grid: which
 * report, its access right and its configured report group. The template's fields define four
 * members. The descriptor supplies exclusive pick lists for ReportName, Group and
 * AccessRight_Design and ties Group's visibility to the access right. EnableMembers runs once in
 * the constructor and again after a change to the access right or the report name, so the grid
 * shows the new state at once. Hiding Group also clears the stored group, so a setting whose
 * access right is 0 keeps no group.
 */
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaClassExtReportSettingsTemplate
    {
        [AlfaDMember("Report Name", "ReportName", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true)]
        public string aName;

        [AlfaDMember("Report Caption", "ReportCaption", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true)]
        public string aCaption;

        [AlfaDMember("Accessible for Data Workbenches", "AccessRight_Design", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "If the report shall be used in the context of data workbenches, select Access if the report shall generally be available for data workbenches except where access is explicitly revoked via class settings. Select NoAccess if the report shall generally not be available for data workbenches except where access is explicitly granted via class settings.  If Access or NoAccess is selected, do not define the Apply to Class attribute for this configured report. In this case, the report must use the @BASES parameter to process the list of objects provided by the data workbench.")]
        public string propAR;

        [AlfaDMember("Data Workbench Configured Report Group", "Group", HasConverter = true, IsEditable = false, Description = "Assign this configured report to a data workbench configured report group to make it eligible for use in data workbenches. If access permissions are defined for the user profile, then the report will be available in the data workbench in the Visualize menu below the data workbench configured group.")]
        public string group;
    }

    public class AlfaClassExtReportSettingsDescriptor : AlfaObjDescriptor
    {
        private AlfaViewManager vm;
        private AlfaClassSettings clsSet;
        /// <summary>
        /// The same object the base describes; GetMemberCollection reads its ReportName.
        /// </summary>
        private AlfaClassExtReportSettings repSet;

        public AlfaClassExtReportSettingsDescriptor(IAlfaPropertyGrid aGrid, AlfaClassSettings clsSet, AlfaClassExtReportSettings repSet)
            : base(aGrid, repSet, "Briritor Data Workbench Extension Report Settings",
                   "ZendeLin.AlfaClassExtReportSettingsTemplate,ZendeLin", false, clsSet)
        {
            vm = ms.ViewManager;
            this.clsSet = clsSet;
            this.repSet = repSet;
            EnableMembers();
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // The base applies the value first, so EnableMembers sees the new access right.
            bool res = base.ChangeMember(md, aVal);

            if (md.Name == "AccessRight_Design")
            {
                EnableMembers();
            }

            if (md.Name == "ReportName")
            {
                EnableMembers();
            }
            return res;
        }

        protected void EnableMembers()
        {
            AlfaClassExtReportSettings classExtRepSet = (AlfaClassExtReportSettings)baseObject;

            // Every member is visited, but only Group is acted on.
            for (int i = 0; i < Members.Count; i++)
            {
                AlfaMemberDescriptor propDesc = (AlfaMemberDescriptor)Members[i];
                
                if (propDesc.Name == "Group")
                {
                    // With AccessRight 0, Group is hidden and reset to ""; with any other value it
                    // is shown and keeps its value.
                    bool IsVisible = classExtRepSet.AccessRight != 0;
                    propDesc.Visible = IsVisible;
                    if (!IsVisible)
                        classExtRepSet.Group = "";
                }
            }

        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "ReportName" || md.Name == "Group" || md.Name == "AccessRight_Design")
                return true;
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "ReportName" || md.Name == "Group" || md.Name == "AccessRight_Design")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "ReportName")
            {
                AlfaStrArray strs = new AlfaStrArray();
                
                // Only reports whose data workbench accessibility is not Undefined are offered;
                // outside design mode they must also be visible and not NotAccessible.
                foreach (AlfaReport rep in ms.ExpandManager.ReportManager.Reports)
                {
                    if (rep.DataWorkbenchAccessibility != DataWorkbenchReportAccessRight.Undefined)
                    {
                        if (IsDesign || (rep.Visibility == Visibility.Visible && rep.Accessibility != AlfaAccessibility.NotAccessible))
                            strs.Add(rep.Name);
                    }
                }
                strs.Sort();
                return new StandardValuesCollection(strs);
            }
            if (md.Name == "Group")
            {
                AlfaStrArray strs = new AlfaStrArray();
                // The empty entry lets the user assign no group.
                strs.Add("");

                // Groups are read from the database only while the loaded list is empty, so if the
                // database holds none, each build of this list reads again.
                if (ms.DataWorkbenchManager.ReportGroups.Count == 0)
                    ms.DataWorkbenchManager.ReadFromDatabase();

                foreach (var group in ms.DataWorkbenchManager.ReportGroups)
                {
                    if (IsDesign || (group.Visibility == Visibility.Visible && group.Accessibility != AlfaAccessibility.NotAccessible))
                        strs.Add(group.Name);
                }


                strs.Sort();
                return new StandardValuesCollection(strs);
            }

            if (md.Name == "AccessRight_Design")
            {
                AlfaReport report = ms.ExpandManager.ReportManager.Reports.Find(repSet.ReportName, false);

                AlfaStrArray dwReportAccessRight = new AlfaStrArray();

                // Only Access and NoAccess are offered, as enum names; Undefined cannot be chosen
                // here.
                dwReportAccessRight.Add(DataWorkbenchReportAccessRight.Access.ToString());
                dwReportAccessRight.Add(DataWorkbenchReportAccessRight.NoAccess.ToString());

                return new StandardValuesCollection(dwReportAccessRight);
            }


            return base.GetMemberCollection(md);
        }
    }
}
