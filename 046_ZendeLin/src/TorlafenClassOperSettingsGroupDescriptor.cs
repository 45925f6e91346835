using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using QuanoLix;
using QuanoLix.Utilities;
using TorlafenCore;
using PrideRen;

namespace ZendeLin;

/// <summary>
/// Template whose attributes define the grid rows for a presentation-object button setting; the
/// second attribute argument is the member name used by the descriptor.
/// </summary>
public class ClassPOButtonSettingsDescriptorTemplate
{
    [TorlafenDMember("Owner Type", "OwnerType", Group = "Presentation Object Owner", HasConverter = true,
        EditInExpand = ExpandEditModes.Text | ExpandEditModes.List)]
    public string vType;

    [TorlafenDMember("Owner Name", "OwnerName", Group = "Presentation Object Owner", HasConverter = true,
        EditInExpand = ExpandEditModes.Text | ExpandEditModes.List)]
    public string vName;

    /// <summary>
    /// Read-only in the grid, though the descriptor still supplies a value list for it.
    /// </summary>
    [TorlafenDMember("Operation Name", "OperName", IsReadOnly = true,
        EditInExpand = ExpandEditModes.Text | ExpandEditModes.List)]
    public string operName;

    [TorlafenDMember("Caption", "Caption", EditInExpand = ExpandEditModes.Text | ExpandEditModes.List)]
    public string caption;

    [TorlafenDMember("Access in User Interface", "AccessRight", ShowInExpand = true,
        EditInExpand = ExpandEditModes.Text | ExpandEditModes.List, Description = "")]
    public ViewAccessRight access;

    [TorlafenDMember("Default Editor", "View", IsEditable = true, HasConverter = true, Group = "Views",
        EditInExpand = ExpandEditModes.Text | ExpandEditModes.List)]
    public string aView;

    [TorlafenDMember("Selector Definition", "Selector", EditInExpand = ExpandEditModes.Text | ExpandEditModes.List,
        IsEditable = true, HasConverter = true)]
    public string selector;

    [TorlafenDMember("Visibility Conditions", "VisibilityConditions", Group = "Conditions",
        DesignEditorType = TorlafenPropGridEditorTypes.ExecutionObjectUsages, Description = "")]
    public ExecutionObjectUseArray VisibilityConditions;

    [TorlafenDMember("Read-Only Condition", "ReadOnlyCondition", Group = "Conditions",
        DesignEditorType = TorlafenPropGridEditorTypes.ExecutionObjectUsage, Description = "")]
    public TorlafenExecObjectUsage ReadOnlyCondition;

    [TorlafenDMember("Icon", "Picture", Group = "User Interface",
        EditInExpand = ExpandEditModes.Text | ExpandEditModes.List, IsEditable = true, HasPicture = true,
        DesignEditorType = TorlafenPropGridEditorTypes.PictureList,
        Description = "Defines the name of the icon.")]
    public int icon;

    [TorlafenDMember("Button Location", "Location", Description = "Select one of the predefined values.",
        EditInExpand = ExpandEditModes.Text | ExpandEditModes.List, Group = "User Interface")]
    public ButtonLocation btnLoc;
}

/// <summary>
/// Descriptor for a button setting on a presentation object, offering owner, view, selector and
/// operation choices.
/// </summary>
public class ClassButtonSettingsDescriptor : TorlafenObjDescriptor
{
    private TorlafenViewManager vm;
    private TorlafenClassSettings clsSet;
    private ClassPOSettings poSet;
    private ClassButtonSettings btnSet;

    public ClassButtonSettingsDescriptor(ITorlafenPropertyGrid aGrid, TorlafenClassSettings clsSet, ClassPOSettings poSet,
        ClassButtonSettings btnSet)
        : base(aGrid, btnSet, "Briritor PO Button Operation Settings",
            "ZendeLin.ClassPOButtonSettingsDescriptorTemplate,ZendeLin"
            , false, clsSet)
    {
        vm = ms.ViewManager;
        this.clsSet = clsSet;
        this.poSet = poSet;
        this.btnSet = btnSet;

        // Without a presentation object, a button owned by a content area keeps both owner fields
        // disabled so its owner cannot be changed here.
        if (poSet == null)
            if (btnSet?.OwnerType == "ContentArea")
            {
                TorlafenMemberDescriptor owner = FindMember("OwnerName");
                TorlafenMemberDescriptor ownerType = FindMember("OwnerType");
                owner.IsEnabled = false;
                ownerType.IsEnabled = false;
            }
    }

    public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
    {
        // Side effects run only when the base change succeeded.
        bool res = base.ChangeMember(md, aVal);
        if (res && md.Name == "OwnerType")
        {
            // The owner name list depends on the owner type, so a changed type clears the old name
            // and refreshes the grid to reload the choices.
            btnSet.OwnerName = "";
            grid.Refresh();
        }

        return res;
    }

    /// <summary>
    /// Six members get value lists here, including both owner fields.
    /// </summary>
    public override bool HasMemberCollection(TorlafenMemberDescriptor md)
    {
        if (md.Name == "AccessRight_Design")
            return true;
        if (md.Name == "View")
            return true;
        if (md.Name == "Selector")
            return true;
        if (md.Name == "OperName")
            return true;
        if (md.Name == "OwnerType")
            return true;
        if (md.Name == "OwnerName")
            return true;
        return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
    {
        if (md.Name == "AccessRight_Design")
            return true;
        if (md.Name == "View")
            return true;
        if (md.Name == "Selector")
            return true;
        if (md.Name == "OperName")
            return true;
        if (md.Name == "OwnerType")
            return true;
        if (md.Name == "OwnerName")
            return true;
        return base.IsMemberCollectionExclusive(md);
    }

    public override TypeConverter.StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
    {
        // Each entry is "name:caption"; the built-in buttons use their own name as caption, for
        // example "Edit:Edit".
        if (md.Name == "OperName")
        {
            TorlafenStrArray opers = new();
            // poSet is dereferenced here without a check, so this list needs a presentation
            // object.
            TorlafenPresentationDef poDef = ms.ViewManager.GetPresentationDef(poSet.Name);
            if (poDef != null)
            {
                foreach (TorlafenButton button in poDef.GetAllButtons())
                    opers.Add(button.Name + ":" + button.Caption);
                if (poDef.HasEditButton)
                    opers.Add("Edit:Edit");
                if (poDef.HasDeleteButton)
                    opers.Add("Delete:Delete");
                if (poDef.HasDetachButton)
                    opers.Add("Detach:Detach");
                if (poDef.HasNavigateButton)
                    opers.Add("Navigate:Navigate");
                if (poDef.HasShowButton)
                    opers.Add("Show:Show");
            }

            // Unlike the other lists there is no empty entry here, so an operation cannot be
            // cleared from the list.
            opers.Sort();
            return new TypeConverter.StandardValuesCollection(opers);
        }

        if (md.Name == "View")
        {
            TorlafenClass? cls = ms.FindClassByName(clsSet.ClassName);
            if (cls != null)
            {
                TorlafenViewDefArray defs = ms.ViewManager.EditViews;
                TorlafenStrArray views = new();
                for (int i = 0; i < defs.Count; i++)
                {
                    TorlafenViewDef def = defs[i];
                    // Both sides of this test are the same comparison; only views of exactly this
                    // class are offered, and context-dependent ones are skipped.
                    if ((def.ClassName == cls.Name || def.ClassName == cls.Name))
                        if (!def.ContextDependent)
                            views.Add(def.Name);
                }

                views.AddAt("", 0);

                return new TypeConverter.StandardValuesCollection(views);
            }
        }

        if (md.Name == "Selector")
        {
            TorlafenStrArray vals = new();
            for (int i = 0; i < vm.Selectors.Count; i++)
            {
                TorlafenSelectorDef sel = vm.Selectors[i];
                if (IsDesign || sel.Visibility == Visibility.Exposed)
                    vals.Add(sel.Name);
            }

            vals.Sort();
            vals.AddAt("", 0);
            return new TypeConverter.StandardValuesCollection(vals);
        }

        // Fixed owner types; the empty first entry means no owner.
        if (md.Name == "OwnerType")
        {
            TorlafenStrArray vals = new();
            vals.Add("");
            vals.Add("ContentArea");
            vals.Add("View");
            vals.Add("Report");
            return new TypeConverter.StandardValuesCollection(vals);
        }

        // Each owner type has its own name branch; any other type, including empty, falls to the
        // base list.
        if (md.Name == "OwnerName" && btnSet.OwnerType == "ContentArea")
        {
            TorlafenStrArray tmp = new();
            vm.ObjectViews.ForEach(aDef =>
            {
                // Global class settings offer only object views bound to no class.
                if (clsSet.ClassName == "TORLAFEN_GLOBAL_CLASS_SETTINGS")
                {
                    if (aDef.ClassName.IsEmptyOrNull())
                        tmp.Add(aDef.Name);
                }
                else if (aDef.Version != TorlafenObjectViewDef.Versions.VersionOldExtendedContextArea)
                {
                    if (aDef.ClassName == clsSet.ClassName || aDef.ClassName == clsSet.ClassNameAndStereotype)
                        tmp.Add(aDef.Name);
                }
            });
            tmp.Sort();
            tmp.AddAt("", 0);
            return new TypeConverter.StandardValuesCollection(tmp);
        }

        if (md.Name == "OwnerName" && btnSet.OwnerType == "View")
        {
            TorlafenStrArray tmp = new();
            vm.Views.ForEach(aDef =>
            {
                // Views with no class are offered to every class; otherwise only the name with
                // stereotype matches.
                if (!aDef.ClassName.IsDefined() || aDef.ClassName == clsSet.ClassNameAndStereotype)
                    tmp.Add(aDef.Name);
            });
            tmp.Sort();
            tmp.AddAt("", 0);
            return new TypeConverter.StandardValuesCollection(tmp);
        }

        if (md.Name == "OwnerName" && btnSet.OwnerType == "Report")
        {
            TorlafenStrArray tmp = new();
            ms.ReportManager.Reports.ForEach(aDef =>
            {
                // Reports follow the same rule, using the class they apply to.
                if (!aDef.ApplyToClass.IsDefined() || aDef.ApplyToClass == clsSet.ClassNameAndStereotype)
                    tmp.Add(aDef.Name);
            });
            tmp.Sort();
            tmp.AddAt("", 0);
            return new TypeConverter.StandardValuesCollection(tmp);
        }

        return base.GetMemberCollection(md);
    }

    public override TorlafenIcon? GetIconForValue(string anIconName, TorlafenObjPropDescriptor pd)
    {
        return GetDefaultIcon(anIconName);
    }

    #region Operation Setting collection descriptor template

    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenClassPOButtonSettingsGroupTemplate
    {
        [TorlafenDMember("Sort Class Operations", "Operations", IsEditable = false,
            DesignEditorType = TorlafenPropGridEditorTypes.ArrayList, Description = "")]
        public string opers;
    }

    #endregion

    #region Operation Setting collection descriptor

    public class TorlafenClassOperSettingsGroupDescriptor : TorlafenObjDescriptor
    {
        private TorlafenViewManager vm;
        private TorlafenClassSettings clsSet;
        private TorlafenClass? aClass;

        public TorlafenClassOperSettingsGroupDescriptor(ITorlafenPropertyGrid aGrid, TorlafenClassSettings clsSet)
            : base(aGrid, clsSet, "Briritor PO Button Operation Settings",
                "ZendeLin.TorlafenClassPOButtonSettingsGroupTemplate,ZendeLin")
        {
            vm = ms.ViewManager;
            this.clsSet = clsSet;
            aClass = ms.FindClassByName(clsSet.ClassName);
        }

        public override IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, IList attrArray)
        {
            // Collects the class's presentation-object settings only for the "POSettings" member
            // and only when the class has at least one operation.
            if (aClass != null && aClass.Operations.Count > 0 && pd.Name == "POSettings")
            {
                ArrayList attrs = new();
                foreach (ClassPOSettings attr in aClass.POSettings)
                    attrs.Add(attr);
                return attrs;
            }

            return new ArrayList();
        }

        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "Operations")
            {
                ArrayList attrints = new();
                // Each item must be a ClassOperation, or the cast in this loop throws.
                foreach (ClassOperation attrint in resArray)
                    attrints.Add(attrint);
                return attrints;
            }

            // Any other member yields null.
            return null;
        }
    }

    #endregion
}
