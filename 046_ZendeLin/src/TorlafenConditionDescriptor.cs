/*
 * Defines the design template and grid descriptor for an AlfaConditionDef. The constructor runs
 * three passes in order. The state pass makes members editable only while State is Plan. The
 * accessibility pass removes edit rights for non-developers. The type pass shows only the members
 * that fit the condition Type. ChangeMember checks that names are unique before delegating, then
 * reruns the accessibility or type pass for those members and refreshes the grid. Group and Report
 * get value lists, and the report categories are fetched once and cached in cats.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using QuanoLix;
using AlfaCore;
using PrideRen;
namespace ZendeLin
{
    //Torlafen Design Template
    #region Template
	//The template for design conditions; 
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaConditionDesignTemplate
    {
        [AlfaDMember("Technical Name", "Name", Description = "")]
        public string name;

        [AlfaDMember("Technical Comment", "TechComment",
                    Description="Enter technical information regarding the configuration of the condition.",
                    DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string comment;

        /// <summary>
        /// Visible only for the Report type, and its choices come from the descriptor's report
        /// list.
        /// </summary>
        [AlfaDMember("Report", "Report",
            EditInExpand=ExpandEditModes.ReadOnly, HasConverter = true, 
            Description="Enter an Briritor query or SQL query that determines the check that is executed to ascertain whether the condition has been fulfilled using a text editor. An SQL query must be of the type SELECT.")]
        public string report;

        [AlfaDMember("Expression", "Content", 
            Description = "", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string content;

        /// <summary>
        /// Visible for the Report, Expression and Method types, and hidden for any other type.
        /// </summary>
        [AlfaDMember("Check Result Type", "ResultType",
                        EditInExpand = ExpandEditModes.ReadOnly,
                    Description = "Select either Positive or Negative to define what constitutes a fulfilled condition. Positive means that the condition is fulfilled if the selected property has a value or the query has delivered a result (at least one row). Negative means that the condition is fulfilled if the selected property has no value or the query doesn't deliver any results.")]
        public AlfaRuleResultType resultType;

        [AlfaDMember("Group", "Group", HasConverter = true)]
        public string group;

        [AlfaDMember("Type", "Type")]
        public AlfaConditionDef.Types type;

        [AlfaDMember("Condition State", "State", IsEditable=false, IsReadOnly=true,
                    Description="The object state of the condition.")]
        public DefStates state;

        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types")]
        public Visibility visibility;

        [AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description = "Contains information about the implementation.")]
        public int techInfo;

        /// <summary>
        /// Assembly name and class are shown only for the Method type, and are marked not editable.
        /// </summary>
        [AlfaDMember("Assembly", "AssemblyName", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly, Description = "For Briritor only. This attribute should not be edited.")]
        public string assembly;

        [AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = false, CodeClassType = "ConditionTemplate", EditInExpand = ExpandEditModes.ReadOnly, Description = "For Briritor only. This attribute should not be edited.")]
        public string assemblyClass;

        /// <summary>
        /// Described as a grid method, and its enablement is set by the state and type passes of
        /// the descriptor.
        /// </summary>
        [AlfaDMethodAttribute("ConditionTemplate", "OnExecute", "Methods", Description = ".")]
        public void OnExecute() { }
    }
    #endregion

    //Descriptor for condition design information
    public class AlfaConditionDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Filled on the first Report list request and reused afterwards, so the category lookup
        /// runs at most once per descriptor.
        /// </summary>
        private AlfaStrArray cats = null;

        /// <summary>
        /// The state pass gets true only when State is Plan. The type pass uses the definition's
        /// current Type.
        /// </summary>
        public AlfaConditionDescriptor(IAlfaPropertyGrid aGrid, AlfaConditionDef anObj)
            : base(aGrid, anObj, "Adif Import Event Template", typeof(AlfaConditionDesignTemplate).FullName + "," + MethodInfo.GetCurrentMethod().ReflectedType.Assembly.GetName().Name, true, null)
        {
            EnableByState(anObj.State == DefStates.Plan);
            EnableByAccesibility();
            EnableByType(anObj.Type);
        }

        /// <summary>
        /// Both overrides cast baseObject, so they expect the wrapped object to be an
        /// AlfaConditionDef.
        /// </summary>
        protected override string GetAssemblyName()
        {
            return ((AlfaConditionDef)this.baseObject).AssemblyName;
        }
        protected override string GetAssemblyClass()
        {
            return ((AlfaConditionDef)this.baseObject).AssemblyClass;
        }

        #region TorlafenConfigurationDescriptor functions
        /// <summary>
        /// Enable disable fileds by State.
        /// </summary>        
        protected void EnableByState(bool bFlag)
        {
            AlfaConditionDef lDef = (AlfaConditionDef)baseObject;
            ///Disable everything if not prelease
            for (int i = 0; i < this.Members.Count; i++)
            {
                AlfaMemberDescriptor member = this.Members[i] as AlfaMemberDescriptor;

                // State keeps its own enablement. Every other member is enabled only when bFlag is
                // true and the member itself allows change. For example, a Plan condition with a
                // changeable member is enabled, and any other state disables it.
                if (member.Name != "State")
                {
                    member.IsEnabled = bFlag && member.IsEditable_CanChange;
                }
                // Nested descriptors such as TechInfo have all their members set to bFlag. For
                // TechInfo, the Workspaces member then follows the license setting when a license
                // manager exists, which replaces bFlag for that one member.
                if (member.Data is AlfaObjDescriptor)
                {
                    ((AlfaObjDescriptor)member.Data).SetMemberEnabled("", bFlag, true);

                    if (string.Equals(member.Name, "TechInfo", StringComparison.OrdinalIgnoreCase) &&
                        ms.LicenseManager != null)
                    {
                        ((AlfaObjDescriptor)member.Data).SetMemberEnabled("Workspaces",
                            ms.LicenseManager.SupportWorkspace_Design);
                    }
                }
            }

            // Methods follow the state flag alone, with no per-method editability check.
            for (int j = 0; j < this.Methods.Count; j++)
            {
                AlfaMethodDescriptor method = this.Methods[j] as AlfaMethodDescriptor;

                method.IsEnabled = bFlag;
            }
        }

        /// <summary>
        /// Enable disable fileds by Accesibility.
        /// </summary>        
        protected void EnableByAccesibility()
        {
            try
            {
                // Developers keep full edit rights, so nothing below runs for them.
                if (ms.ExpandManager.IsDeveloper)
                {
                    return;
                }

                AlfaConditionDef aDef = (AlfaConditionDef)this.baseObject;
                if (FindMember("Accessibility") == null)
                {
                    return;
                }

                // For non-developers, every member loses its ability to change whatever the
                // Accessibility value is, and the grid is then rescanned.
                for (int i = 0; i < this.Members.Count; i++)
                {
                    ((AlfaMemberDescriptor)this.Members[i]).IsEditable_CanChange = false;
                }

                this.RescanForDesignLight();

            }
            catch (Exception ex)
            {
                // Failures are only logged at debug level, so construction and ChangeMember
                // continue.
                LogHelper.WriteDebug(LogSubjects.DesignTime, ex.Message, ex);
            }
        }

        void EnableByType(AlfaConditionDef.Types aType)
        {
            // Everything type-dependent is hidden and methods are disabled first, so a type with
            // no case below, or a change of type, leaves no stale member showing. For example,
            // Expression ends with ResultType and Content visible.
            SetMemberVisible("Report", false);
            SetMemberVisible("ResultType", false);
            SetMemberVisible("Content", false);
            SetMemberVisible("AssemblyName", false);
            SetMemberVisible("AssemblyClass", false);
            SetMethodEnabled("", false);
            switch (aType)
            {
                case AlfaConditionDef.Types.Report:
                    SetMemberVisible("Report", true);
                    SetMemberVisible("ResultType", true);
                    break;
                case AlfaConditionDef.Types.Expression:
                    SetMemberVisible("ResultType", true);
                    SetMemberVisible("Content", true);
                    break;
                case AlfaConditionDef.Types.Method:
                    SetMemberVisible("ResultType", true);
                    SetMemberVisible("AssemblyName", true);
                    SetMemberVisible("AssemblyClass", true);
                    SetMethodEnabled("", true);
                    break;

            }

        }

        #endregion

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "Name")
            {
                string s = (string)aVal;

                // CheckName validates the text with a limit of 128 before the uniqueness lookup.
                MMDesignUtils.CheckName(s, false, 128);
                object lFound = this.MS.ViewManager.Conditions.FindByName(s);
                // Finding the condition itself is allowed, so re-entering the current name passes.
                // Only a different condition with that name throws.
                if (lFound != null && !object.ReferenceEquals(lFound, this.baseObject))
                {
                    throw new ArgumentException(Tr.Translate("A condition with the same name already exists. Please define a unique name for the selected event template."), s);
                }
            }

            this.grid.Refresh();
            bool ret = base.ChangeMember(md, aVal);

            // Only Accessibility and Type rerun a pass. EnableByType takes the new value from aVal
            // rather than re-reading the object.
            if (md.Name == "Accessibility")
            {
                EnableByAccesibility();
            }
            else if(md.Name == "Type")
            {
                EnableByType((AlfaConditionDef.Types)aVal);
            }

            //Refresh UI
            this.grid.Refresh();

            return ret;
        }

        #region Member collections

        /// <summary>
        /// Group and Report both have lists. Neither is exclusive, unlike the template lists of the
        /// action descriptor.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Group"
                || md.Name == "Report")
            {
                return true;
            }
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "Group")
            {
                return false;
            }
            if (md.Name == "Report")
            {
                return false;
            }

            return base.IsMemberCollectionExclusive(md);
        }

        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Group")
            {
                // Groups are taken from the conditions, with IsDesign passed to the lookup. They
                // are not sorted here, but a blank entry goes first.
                AlfaStrArray lStrings = this.MS.ViewManager.Conditions.GetAllGroups(IsDesign);
                lStrings.Insert(0, "");
                return new TypeConverter.StandardValuesCollection(lStrings);
            }
            if (md.Name == "Report")
            {
                if (this.cats == null)
                {
                    this.cats = MMUseCaseManager.GetCategories(ms, MMUseCaseManager.UseCases.Conditions, MMUseCaseManager.Scopes.Condition);
                }
                // Report names limited to the cached categories are sorted, with a blank entry
                // placed at the top after sorting.
                AlfaStrArray lStrings = ms.ReportManager.Reports.GetReportNamesByCategories(this.cats);
                lStrings.Sort();
                lStrings.Insert(0, "");
                return new TypeConverter.StandardValuesCollection(lStrings);
            }

            return base.GetMemberCollection(md);
        }

        #endregion
    }
}
