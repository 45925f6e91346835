/*
 * Drives the property grid for the operation settings of a presentation-object button. The
 * template declares the members, and the descriptor makes six of them exclusive drop-down lists,
 * building five itself from the presentation definition, the view manager and the report manager.
 * The owner-name list depends on the chosen owner type, so changing the type clears the owner name
 * and refreshes the grid. A nested group descriptor passes a class's presentation-object settings
 * to a collection editor and copies edited operations back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ZendeLin;

/// <summary>
/// Member definitions for the button descriptor. The second AlfaDMember argument is the name the
/// descriptor's methods compare with md.Name, such as OwnerType, OwnerName, View and Selector.
/// </summary>
public class ClassPOButtonSettingsDescriptorTemplate
{
    [AlfaDMember("Owner Type", "OwnerType", Group = "Presentation Object Owner", HasConverter = true,
        EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.ReadOnly)]
    public string vType;

    [AlfaDMember("Owner Name", "OwnerName", Group = "Presentation Object Owner", HasConverter = true,
        EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.ReadOnly)]
    public string vName;

    [AlfaDMember("Operation Name", "OperName", IsReadOnly = true,
        EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.ReadOnly)]
    public string operName;

    [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.ReadOnly)]
    public string caption;

    [AlfaDMember("Access in User Interface", "AccessRight", ShowInExpand = true,
        EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.ReadOnly, Description = "")]
    public ViewAccessRight access;

    [AlfaDMember("Default Editor", "View", IsEditable = true, HasConverter = true, Group = "Views",
        EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.ReadOnly)]
    public string aView;

    [AlfaDMember("Selector Definition", "Selector", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.ReadOnly,
        IsEditable = true, HasConverter = true)]
    public string selector;

    [AlfaDMember("Visibility Conditions", "VisibilityConditions", Group = "Conditions",
        DesignEditorType = AlfaPropGridEditorTypes.ActionsUseEditor, Description = "")]
    public ExecutionObjectUseArray VisibilityConditions;

    [AlfaDMember("Read-Only Condition", "ReadOnlyCondition", Group = "Conditions",
        DesignEditorType = AlfaPropGridEditorTypes.ActionsUseEditor, Description = "")]
    public AlfaExecObjectUsage ReadOnlyCondition;

    [AlfaDMember("Icon", "Picture", Group = "User Interface",
        EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.ReadOnly, IsEditable = true, HasPicture = true,
        DesignEditorType = AlfaPropGridEditorTypes.IconSelector,
        Description = "Defines the name of the icon.")]
    public int icon;

    [AlfaDMember("Button Location", "Location", Description = "Select one of the predefined values.",
        EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.ReadOnly, Group = "User Interface")]
    public ButtonLocation btnLoc;
}

public class ClassButtonSettingsDescriptor : AlfaObjDescriptor
{
    private AlfaViewManager vm;
    private AlfaClassSettings clsSet;
    private ClassPOSettings poSet;
    private ClassButtonSettings btnSet;

    public ClassButtonSettingsDescriptor(IAlfaPropertyGrid aGrid, AlfaClassSettings clsSet, ClassPOSettings poSet,
        ClassButtonSettings btnSet)
        : base(aGrid, btnSet, "Briritor PO Button Operation Settings",
            "ZendeLin.ClassPOButtonSettingsDescriptorTemplate,ZendeLin"
            , false, clsSet)
    {
        vm = ms.ViewManager;
        this.clsSet = clsSet;
        this.poSet = poSet;
        this.btnSet = btnSet;

        // When there are no presentation-object settings and the button is owned by a content
        // area, both owner members are disabled so the owner cannot be changed. A null btnSet
        // skips this through the null-conditional access.
        if (poSet == null)
            if (btnSet?.OwnerType == "ContentArea")
            {
                AlfaMemberDescriptor owner = FindMember("OwnerName");
                AlfaMemberDescriptor ownerType = FindMember("OwnerType");
                owner.IsEnabled = false;
                ownerType.IsEnabled = false;
            }
    }

    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
        // The base change runs first, so the owner name is cleared only when the new owner type is
        // accepted. A name picked for the old type would come from a different list. The refresh
        // shows the cleared value.
        bool res = base.ChangeMember(md, aVal);
        if (res && md.Name == "OwnerType")
        {
            btnSet.OwnerName = "";
            grid.Refresh();
        }

        return res;
    }

    public override bool HasMemberCollection(AlfaMemberDescriptor md)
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

    /// <summary>
    /// Mirrors HasMemberCollection, so each of the six lists is exclusive. AccessRight_Design takes
    /// its values from the base implementation.
    /// </summary>
    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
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

    public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
        // Builds each entry as the button name and caption joined by a colon; a button named Print
        // with caption Print list gives "Print:Print list". Fixed entries are added for each
        // built-in button the definition enables. The list is sorted and has no blank entry. poSet
        // must be non-null here, because its Name is read directly.
        if (md.Name == "OperName")
        {
            AlfaStrArray opers = new();
            AlfaPresentationDef poDef = ms.ViewManager.GetPresentationDef(poSet.Name);
            if (poDef != null)
            {
                foreach (AlfaButton button in poDef.GetAllButtons())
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

            opers.Sort();
            return new TypeConverter.StandardValuesCollection(opers);
        }

        // Uses the same filter as the single operation descriptor: edit views of this class that
        // are not context dependent, with a blank first. An unknown class falls through to the
        // base list.
        if (md.Name == "View")
        {
            AlfaClass? cls = ms.FindClassByName(clsSet.ClassName);
            if (cls != null)
            {
                AlfaViewDefArray defs = ms.ViewManager.EditViews;
                AlfaStrArray views = new();
                for (int i = 0; i < defs.Count; i++)
                {
                    AlfaViewDef def = defs[i];
                    if ((def.ClassName == cls.Name || def.ClassName == cls.Name))
                        if (!def.ContextDependent)
                            views.Add(def.Name);
                }

                views.AddAt("", 0);

                return new TypeConverter.StandardValuesCollection(views);
            }
        }

        // Offers every selector in design mode and only visible ones otherwise. The list is sorted
        // before the blank is put in front.
        if (md.Name == "Selector")
        {
            AlfaStrArray vals = new();
            for (int i = 0; i < vm.Selectors.Count; i++)
            {
                AlfaSelectorDef sel = vm.Selectors[i];
                if (IsDesign || sel.Visibility == Visibility.Visible)
                    vals.Add(sel.Name);
            }

            vals.Sort();
            vals.AddAt("", 0);
            return new TypeConverter.StandardValuesCollection(vals);
        }

        // Owner types form a fixed, unsorted list in this order, with the blank as its first
        // choice.
        if (md.Name == "OwnerType")
        {
            AlfaStrArray vals = new();
            vals.Add("");
            vals.Add("ContentArea");
            vals.Add("View");
            vals.Add("Report");
            return new TypeConverter.StandardValuesCollection(vals);
        }

        // Each owner type draws owner names from its own source. Each list is sorted and then gets
        // a blank at the front. Any other owner type, including blank, falls through to the base
        // list.
        if (md.Name == "OwnerName" && btnSet.OwnerType == "ContentArea")
        {
            AlfaStrArray tmp = new();
            vm.ObjectViews.ForEach(aDef =>
            {
                // For global class settings, only object views with no class are listed, whatever
                // their version. For a named class, V100 views are skipped, and a view matches on
                // either the plain class name or the name with stereotype.
                if (clsSet.ClassName == "ALFA_GLOBAL_CLASS_SETTINGS")
                {
                    if (aDef.ClassName.IsEmptyOrNull())
                        tmp.Add(aDef.Name);
                }
                else if (aDef.Version != AlfaObjectViewDef.Versions.V100)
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
            AlfaStrArray tmp = new();
            vm.Views.ForEach(aDef =>
            {
                // Views with no class defined are offered for every class. Class-bound views must
                // match the class name with stereotype.
                if (!aDef.ClassName.IsDefined() || aDef.ClassName == clsSet.ClassNameAndStereotype)
                    tmp.Add(aDef.Name);
            });
            tmp.Sort();
            tmp.AddAt("", 0);
            return new TypeConverter.StandardValuesCollection(tmp);
        }

        if (md.Name == "OwnerName" && btnSet.OwnerType == "Report")
        {
            AlfaStrArray tmp = new();
            ms.ReportManager.Reports.ForEach(aDef =>
            {
                // Reports follow the same rule as views, using ApplyToClass as the bound class.
                if (!aDef.ApplyToClass.IsDefined() || aDef.ApplyToClass == clsSet.ClassNameAndStereotype)
                    tmp.Add(aDef.Name);
            });
            tmp.Sort();
            tmp.AddAt("", 0);
            return new TypeConverter.StandardValuesCollection(tmp);
        }

        return base.GetMemberCollection(md);
    }

    public override AlfaIcon? GetIconForValue(string anIconName, AlfaObjPropDescriptor pd)
    {
        return GetDefaultIcon(anIconName);
    }

    #region Operation Setting collection descriptor template

    /// <summary>
    /// Template for the nested group descriptor, exposing a single Operations member through a
    /// collection editor.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaClassPOButtonSettingsGroupTemplate
    {
        [AlfaDMember("Sort Class Operations", "Operations", IsEditable = false,
            DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "")]
        public string opers;
    }

    #endregion

    #region Operation Setting collection descriptor

    /// <summary>
    /// This nested type shares its simple name with the top-level group descriptor but is scoped
    /// inside ClassButtonSettingsDescriptor, so the two names do not collide.
    /// </summary>
    public class AlfaClassOperSettingsGroupDescriptor : AlfaObjDescriptor
    {
        private AlfaViewManager vm;
        private AlfaClassSettings clsSet;
        private AlfaClass? aClass;

        public AlfaClassOperSettingsGroupDescriptor(IAlfaPropertyGrid aGrid, AlfaClassSettings clsSet)
            : base(aGrid, clsSet, "Briritor PO Button Operation Settings",
                "ZendeLin.AlfaClassPOButtonSettingsGroupTemplate,ZendeLin")
        {
            vm = ms.ViewManager;
            this.clsSet = clsSet;
            aClass = ms.FindClassByName(clsSet.ClassName);
        }

        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            // Only the POSettings member, for a class with at least one operation, returns the
            // presentation-object settings objects themselves. Every other case gives an empty
            // list.
            if (aClass != null && aClass.Operations.Count > 0 && pd.Name == "POSettings")
            {
                ArrayList attrs = new();
                foreach (ClassPOSettings attr in clsSet.POSettings)
                    attrs.Add(attr);
                return attrs;
            }

            return new ArrayList();
        }

        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            // For Operations, the edited items are copied into a new list in the editor's order.
            // foreach casts each item, so every item must be a ClassOperation. Other members
            // return null.
            if (pd.Name == "Operations")
            {
                ArrayList attrints = new();
                foreach (ClassOperation attrint in resArray)
                    attrints.Add(attrint);
                return attrints;
            }

            return null;
        }
    }

    #endregion
}
