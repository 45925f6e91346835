/*
 * Backs the property grid for one property group of a class's settings. The editable order of the
 * group's properties comes from two sources, the class model's grouping and each property's own
 * settings. The collection editor's result is written back as a string array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ZendeLin;

/// <summary>
/// Member definitions for the property group descriptor. AddedGrpProperties is the member the
/// descriptor's collection-editor methods handle.
/// </summary>
public class ClassPropertyGroupDescriptorTemplate
{
    [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.ReadOnly)]
    public string caption;

    [AlfaDMember("Sort Grouped Properties", "AddedGrpProperties", IsEditable = false,
        EditInExpand = ExpandEditModes.ReadOnly,
        DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor,
        Description = "Specifies the sequence of properties.")]
    public AlfaStrArray GroupProperties;

    [AlfaDMember("Name", "Name", IsReadOnly = true,
        Description = "Displays the object class that the guided data view is configured for.")]
    public string Name;
}

public class ClassPropertyGroupDescriptor : AlfaObjDescriptor
{
    private AlfaViewManager vm;
    private AlfaClassSettings clsSet;
    private AlfaClassPropGroups caSet;

    public ClassPropertyGroupDescriptor(IAlfaPropertyGrid aGrid, AlfaClassSettings clsSet, AlfaClassPropGroups caSet)
        : base(aGrid, caSet, "Property Group Configuration", "ZendeLin.ClassPropertyGroupDescriptorTemplate,ZendeLin",
            false, clsSet)
    {
        vm = ms.ViewManager;
        this.clsSet = clsSet;
        this.caSet = caSet;
    }

    /// <summary>
    /// No member gets its own list here; every request goes to the base implementation.
    /// </summary>
    public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
        return base.GetMemberCollection(md);
    }

    public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
    {
        if (string.Equals(pd.Name, "AddedGrpProperties", StringComparison.OrdinalIgnoreCase))
        {
            // Create A List that has all members from clsSet AND any defined via properties grouped
            // determine if a grouped is selected (true or false), then either add or remove from List
            ArrayList attrs = new();
            AlfaClass? cls = ms.FindClassByName(clsSet.ClassName);
            // The class model's grouping is the starting point, and the settings loop below can
            // add to it or remove from it. An unknown class starts from an empty list.
            if (cls != null) attrs.AddRange(cls.GetPropertiesByGroup(caSet.Name));
            foreach (AlfaClassPropSettings s in clsSet.Properties)
                if (s != null)
                {
                    bool contains = s.Group.Contains(caSet.Name);
                    bool isInList = attrs.Contains(s.PropName);
                    // A property's settings take precedence over the model. If its Group contains
                    // this group's name, the property is added; if not, it is removed. Properties
                    // without settings keep their model membership. For example, a model list of A
                    // and B, with B's settings outside the group and C's inside, gives A and C.
                    if (contains)
                    {
                        if (!isInList)
                            attrs.Add(s.PropName);
                    }
                    else
                    {
                        if (isInList)
                            attrs.Remove(s.PropName);
                    }
                }

            return new ArrayList(attrs);
        }

        // Members other than AddedGrpProperties (compared ignoring case) give the editor an empty
        // list.
        return new ArrayList();
    }

    public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
    {
        if (string.Equals(pd.Name, "AddedGrpProperties", StringComparison.OrdinalIgnoreCase))
        {
            // because it's TorlafenArrayList will have to convert it to string.
            AlfaStrArray res = new();

            // Items are taken in the editor's order. Each one is cast to string, so a non-string
            // item throws.
            foreach (string item in resArray) res.Add(item);

            return res;
        }

        return null;
    }
}
