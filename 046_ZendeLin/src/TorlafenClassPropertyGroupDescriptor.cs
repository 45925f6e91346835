using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using QuanoLix;
using QuanoLix.Utilities;
using TorlafenCore;
using PrideRen;

namespace ZendeLin;

public class ClassPropertyGroupDescriptorTemplate
{
    [TorlafenDMember("Caption", "Caption", EditInExpand = ExpandEditModes.Text | ExpandEditModes.List)]
    public string caption;

    [TorlafenDMember("Sort Grouped Properties", "AddedGrpProperties", IsEditable = false,
        EditInExpand = ExpandEditModes.List,
        DesignEditorType = TorlafenPropGridEditorTypes.ArrayList,
        Description = "Specifies the sequence of properties.")]
    public TorlafenStrArray GroupProperties;

    [TorlafenDMember("Name", "Name", IsReadOnly = true,
        Description = "Displays the object class that the guided data view is configured for.")]
    public string Name;
}

/// <summary>
/// Descriptor for one property group; its list editor sets the order of the properties in the
/// group.
/// </summary>
public class ClassPropertyGroupDescriptor : TorlafenObjDescriptor
{
    private TorlafenViewManager vm;
    private TorlafenClassSettings clsSet;
    private TorlafenClassPropGroups caSet;

    public ClassPropertyGroupDescriptor(ITorlafenPropertyGrid aGrid, TorlafenClassSettings clsSet, TorlafenClassPropGroups caSet)
        : base(aGrid, caSet, "Property Group Configuration", "ZendeLin.ClassPropertyGroupDescriptorTemplate,ZendeLin",
            false, clsSet)
    {
        vm = ms.ViewManager;
        this.clsSet = clsSet;
        this.caSet = caSet;
    }

    public override TypeConverter.StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
    {
        return base.GetMemberCollection(md);
    }

    public override IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, IList attrArray)
    {
        if (string.Equals(pd.Name, "AddedGrpProperties", StringComparison.OrdinalIgnoreCase))
        {
            // Create A List that has all members from clsSet AND any defined via properties grouped
            // determine if a grouped is selected (true or false), then either add or remove from List
            ArrayList attrs = new();
            // Properties the class model assigns to the group come first, then the class settings
            // add or remove names.
            TorlafenClass? cls = ms.FindClassByName(clsSet.ClassName);
            if (cls != null) attrs.AddRange(cls.GetPropertiesByGroup(caSet.Name));
            foreach (TorlafenClassPropSettings s in clsSet.Properties)
                if (s != null)
                {
                    // Contains is called on s.Group; whether that matches the whole name or a part
                    // depends on the type of Group.
                    bool contains = s.Group.Contains(caSet.Name);
                    bool isInList = attrs.Contains(s.PropName);
                    if (contains)
                    {
                        if (!isInList)
                            attrs.Add(s.PropName);
                    }
                    else
                    {
                        // A settings entry not in this group removes the property even when the
                        // class model placed it there, so the settings override the model.
                        if (isInList)
                            attrs.Remove(s.PropName);
                    }
                }

            // Returns a copy, so editor changes do not affect the list built here.
            return new ArrayList(attrs);
        }

        return new ArrayList();
    }

    public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, IList resArray)
    {
        if (string.Equals(pd.Name, "AddedGrpProperties", StringComparison.OrdinalIgnoreCase))
        {
            // because it's TorlafenArrayList will have to convert it to string.
            TorlafenStrArray res = new();

            // Each item must be a string, or the cast in this loop throws; the editor's order is
            // kept.
            foreach (string item in resArray) res.Add(item);

            return res;
        }

        return null;
    }
}
