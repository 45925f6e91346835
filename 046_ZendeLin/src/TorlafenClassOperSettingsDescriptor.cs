/*
 * Supplies property-grid behaviour for class operation settings. One descriptor edits a single
 * operation entry of a class's settings. It rejects a name already held by another entry and makes
 * four members exclusive drop-down lists, three of which it builds itself from the class model and
 * the view manager. The group descriptor gives a collection editor the configured operation names
 * and rebuilds the settings array in the order the editor returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ZendeLin;

public class AlfaClassOperSettingsDescriptor : AlfaObjDescriptor
{
    private AlfaViewManager vm;
    private AlfaClassSettings clsSet;
    private ClassOperSettings set;

    public AlfaClassOperSettingsDescriptor(IAlfaPropertyGrid aGrid, AlfaClassSettings clsSet,
        ClassOperSettings operSet)
        : base(aGrid, operSet, "Briritor Class Operation Settings",
            "ZendeLin.AlfaClassOperSettingsTemplate,ZendeLin",
            false, clsSet)
    {
        ms = MS;
        vm = ms.ViewManager;
        this.clsSet = clsSet;
        set = operSet;
    }

    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
        // Only a rename is checked. A match that is this very entry is allowed, so re-entering the
        // current name passes. A name held by another entry throws before the base class applies
        // the value.
        if (md.Name == "OperName")
        {
            var cls = clsSet.Operations.Find(s => s.OperName == (string) aVal);
            if (cls != null && cls != set)
                throw new AlfaException(string.Format(Tr.Translate("Operation already {0} exists"), (string) aVal));
        }

        return base.ChangeMember(md, aVal);
    }

    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
        if (md.Name == "OperName")
            return true;
        if (md.Name == "AccessRight_Design")
            return true;
        if (md.Name == "View")
            return true;
        if (md.Name == "Selector")
            return true;
        return base.HasMemberCollection(md);
    }

    /// <summary>
    /// Returns true for the same four members as HasMemberCollection, so each is limited to its
    /// listed values. AccessRight_Design gets its list from the base implementation, because
    /// GetMemberCollection does not build one for it.
    /// </summary>
    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
        if (md.Name == "OperName")
            return true;
        if (md.Name == "AccessRight_Design")
            return true;
        if (md.Name == "View")
            return true;
        if (md.Name == "Selector")
            return true;
        return base.IsMemberCollectionExclusive(md);
    }

    public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
        // Offers the class's operations that have no settings entry yet, in the class's own order,
        // with a blank first. Operations that are not visible are hidden outside design mode. For
        // example, operations A, B and C with A already configured give "", B, C. An unknown class
        // yields only the blank.
        if (md.Name == "OperName")
        {
            AlfaStrArray opers = new();
            AlfaClass? cls = ms.FindClassByName(clsSet.ClassName);
            if (cls != null)
                foreach (ClassOperation op in cls.Operations)
                    if (!clsSet.Operations.HasOperation(op.Name)
                        && (IsDesign || op.Visibility == Visibility.Visible))
                        opers.Add(op.Name);

            opers.AddAt("", 0);
            return new TypeConverter.StandardValuesCollection(opers);
        }

        // Lists this class's edit views that are not context dependent, with a blank first. If the
        // class is not found, no branch matches and the base list is returned.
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

        if (md.Name == "Selector")
        {
            AlfaStrArray vals = new();
            for (int i = 0; i < vm.Selectors.Count; i++)
            {
                AlfaSelectorDef sel = vm.Selectors[i];
                if (IsDesign || sel.Visibility == Visibility.Visible)
                    vals.Add(sel.Name);
            }

            // Sorting happens before the blank is inserted, so the blank stays at index 0.
            vals.Sort();
            vals.AddAt("", 0);
            return new TypeConverter.StandardValuesCollection(vals);
        }

        return base.GetMemberCollection(md);
    }

    public override AlfaIcon? GetIconForValue(string anIconName, AlfaObjPropDescriptor pd)
    {
        return GetDefaultIcon(anIconName);
    }
}

/// <summary>
/// Template with one member that exposes the operation order through a collection editor; the group
/// descriptor below serves its SortedOperations member.
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class AlfaClassOperSettingsGroupTemplate
{
    [AlfaDMember("Sort Class Operations", "SortedOperations", IsEditable = false,
        DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "To sort the class operations.")]
    public string opers;
}

public class AlfaClassOperSettingsGroupDescriptor : AlfaObjDescriptor
{
    private AlfaViewManager vm;
    private AlfaClassSettings clsSet;
    private AlfaClass aClass;

    public AlfaClassOperSettingsGroupDescriptor(IAlfaPropertyGrid aGrid, AlfaClassSettings clsSet)
        : base(aGrid, clsSet, "Briritor Class Operation Settings",
            "ZendeLin.AlfaClassOperSettingsGroupTemplate, ZendeLin")
    {
        vm = ms.ViewManager;
        this.clsSet = clsSet;
        aClass = ms.FindClassByName(clsSet.ClassName);
    }

    public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
    {
        // Gives an empty list for any other member, or when the class is unknown or has no
        // operations. Otherwise it gives the configured operation names in their current order.
        if (!string.Equals(pd.Name, "SortedOperations") || aClass == null || !aClass.Operations.Any())
            return new ArrayList();

        ArrayList attrs = new();
        foreach (ClassOperSettings attr in clsSet.Operations) attrs.Add(attr.OperName);
        return attrs;
    }

    public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
    {
        if (!string.Equals(pd.Name, "SortedOperations")) return null;

        // Each edited name is looked up among the existing entries. The result therefore holds the
        // same settings objects, with all their other values, in the new sequence.
        ClassOperSettingsArray res = new();
        foreach (string item in resArray)
        {
            ClassOperSettings? op = clsSet.Operations.Find(op => string.Equals(op.OperName, item));
            res.Add(op);
        }

        return res;
    }
}
