using QuanoLix;
using TorlafenCore;
using PrideRen;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZendeLin
{
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenClassPropSettingsTemplate
    {
        [TorlafenDMember("Property Name", "PropName", EditInExpand = ExpandEditModes.EditOnlyInCellEditor, HasConverter = true)]
        public string aPropName;

        [TorlafenDMember("Access in User Interface", "AccessRight_Design", HasConverter = true, EditInExpand = ExpandEditModes.EditOnlyInCellEditor, Description = "Specify whether the property should be hidden in data workbenches (No Access), be visible but not editable (Read Access), or be editable (Write Access)")]
        public string propAR;

        [TorlafenDMember("Property Group", "Group", EditInExpand = ExpandEditModes.EditOnlyInCellEditor, DesignEditorType = TorlafenPropGridEditorTypes.StringArrayEditor, Description = "Specify the property group which is intended to be shown on the property section of class-based content area.")]
        public TorlafenStrArray group;

        [TorlafenDMember("Caption", "Caption", EditInExpand = ExpandEditModes.EditOnlyInCellEditor, Description = "Specify the property group which is intended to be shown on the property section of class-based content area.")]
        public string caption;

        [TorlafenDMember("Hint", "Hint", EditInExpand = ExpandEditModes.EditOnlyInCellEditor, DesignEditorType = TorlafenPropGridEditorTypes.Memo, Description = "Specifies the tooltip displayed for the property in the Attributes section of object views. A maximum of 600 characters is allowed.")]
        public string hint;

        [TorlafenDMember("Enable for Data Capture Templates", "EnableForDataCaptureTemplates_DesignTime", EditInExpand = ExpandEditModes.EditInTextualEditor, HasConverter = true, Description = "")]
        public string bEnableForDataCaptureTemplates;

        [TorlafenDMember("Selector Definition", "Selector", EditInExpand = ExpandEditModes.EditOnlyInCellEditor, Group = "Selector Configuration", IsEditable = true, HasConverter = true, Description = "Define the selector for users to specify the target object. This definition overrides the Selector Definition attribute of the object class property. If no selector is defined for the property, the selector specified for the target object class is used.")]
        public string selector;

        [TorlafenDMember("Hide Selector", "HideSelector_DesignTime", EditInExpand = ExpandEditModes.EditOnlyInCellEditor, Group = "Selector Configuration", IsEditable = true, HasConverter = true, Description = " If set to True, the selector will be hidden and the Advanced Search functionality will be " +
            " deactivated. This definition overrides the Hide Selector attribute of the object class property.")]
        public string hideSelector;

        [TorlafenDMember("Limit to Classes or Stereotypes", "SelectableClasses", EditInExpand = ExpandEditModes.EditInGrid, Group = "Value Range Definition", Description = "Limit permitted values to the given classes or stereotypes.", DesignEditorType = TorlafenPropGridEditorTypes.ClassSelector)]
        public TorlafenStrArray SelectableClasses;

        [TorlafenDMember("Range as Native SQL Query", "RangeAsNativeQuery", Group = "Value Range Definition",
            DesignEditorType = TorlafenPropGridEditorTypes.Memo, IsEditable = true, ShowInExpand = true,
            EditInExpand = ExpandEditModes.EditOnlyInCellEditor, Description = "Defines property values range as a native SQL query.")]
        public string rangeAsNativeQuery;

        [TorlafenDMember("Range as Briritor Query", "RangeAsBriritorQuery", Group = "Value Range Definition",
            DesignEditorType = TorlafenPropGridEditorTypes.AQLEditor, IsEditable = true, IsReadOnly = false,
            ShowInExpand = true, EditInExpand = ExpandEditModes.EditOnlyInCellEditor, Description = "Defines property values range as an AQL query.")]
        public string rangeAsAQLQuery;

        [TorlafenDMember("Enable Depending Range Query", "EnableDependingRangeQuery", Group = "Value Range Definition",
            EditInExpand = ExpandEditModes.EditOnlyInCellEditor, Description = "Enable Depending Range Query")]

        public string enableDependingRangeQuery;

        [TorlafenDMember("Visibility Conditions", "VisibilityConditions", Group = "Conditions",
            DesignEditorType = TorlafenPropGridEditorTypes.CondExpressionEditor, Description = "")]
        public ExecutionObjectUseArray VisibilityConditions;
    }

    public class TorlafenClassPropSettingsDescriptor : TorlafenObjDescriptor
    {
        TorlafenViewManager vm;
        TorlafenClassSettings clsSet;
        TorlafenClassPropSettings propSet;

        private readonly TorlafenClass torlafenClass;
        private TorlafenProperty torlafenProperty;

        /// <summary>
        /// These member names are hidden for calculated properties because selectors and value
        /// ranges only apply to stored reference values.
        /// </summary>
        private readonly string[] _hiddenSettingsForCalculatedProperties = {
            "SelectableClasses",
            "Selector",
            "HideSelector_DesignTime",
            "RangeAsNativeQuery",
            "RangeAsBriritorQuery",
            "EnableDependingRangeQuery"
        };

        /// <summary>
        /// The empty string leaves the flag unset, distinct from an explicit True or False.
        /// </summary>
        private readonly string[] _nullableBoolValues = {
            string.Empty,
            "True",
            "False"
        };

        public TorlafenClassPropSettingsDescriptor(ITorlafenPropertyGrid aGrid, TorlafenClass aClass, TorlafenClassSettings clsSet, TorlafenClassPropSettings propSet)
            : base(aGrid, propSet, "Briritor Class Property Settings", "ZendeLin.TorlafenClassPropSettingsTemplate,ZendeLin", false, clsSet)
        {
            vm = ms.ViewManager;
            this.clsSet = clsSet;
            this.propSet = propSet;

            // Only the class part of the parsed name (Item1) is used to find the class.
            var classNameObject = TorlafenClass.ParseClassName(clsSet.ClassName);
            this.torlafenClass = this.ms.FindClassByName(classNameObject.Item1);
            this.torlafenProperty = torlafenClass.GlobalProperties.Find(propSet.PropName);

            this.SetVisibleMembers();
        }

        private void SetVisibleMembers()
        {
            // For stored properties, visibility depends on the local settings and on the value
            // type.
            if (!torlafenProperty.IsCalculated)
            {
                var settings = torlafenClass.GetCreatePropertyLocalSettings(propSet.PropName);

                // Data capture templates can be enabled only when local settings exist, allow it,
                // and the property is not private.
                SetMemberEnabled("EnableForDataCaptureTemplates_DesignTime", settings != null && settings.CanEnableDataCaptureTemplates && !torlafenProperty.IsPrivate);

                EnableRangeAsAQL(torlafenProperty.Type);
                SetSelectorDefinitionVisible(torlafenProperty.Type);

                return;
            }

            // Calculated properties never take part in data capture templates.
            SetMemberEnabled("EnableForDataCaptureTemplates_DesignTime", false);
            SetMemberVisible(_hiddenSettingsForCalculatedProperties, false);
        }

        /// <summary>
        /// These members offer a drop-down list; the lists are built in GetMemberCollection.
        /// </summary>
        public override bool HasMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == "EnableForDataCaptureTemplates_DesignTime")
            {
                return true;
            }
            else if (md.Name == "PropName")
            {
                return true;
            }
            else if (md.Name == "Group")
            {
                return true;
            }
            else if (md.Name == "AccessRight_Design")
            {
                return true;
            }
            else if (md.Name == "Selector")
            {
                return true;
            }
            else if (md.Name == "HideSelector_DesignTime")
            {
                return true;
            }
            else
            {
                return base.HasMemberCollection(md);
            }
        }

        /// <summary>
        /// Exclusive members accept only listed values. Group, Selector, SelectableClasses and
        /// HideSelector_DesignTime also accept typed text.
        /// </summary>
        public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
        {
            if (md.Name == "EnableForDataCaptureTemplates_DesignTime")
            {
                return true;
            }
            else if (md.Name == "PropName")
            {
                return true;
            }
            else if (md.Name == "Group")
            {
                return false;
            }
            else if (md.Name == "AccessRight_Design")
            {
                return true;
            }
            else if (md.Name == "Selector")
            {
                return false;
            }
            else if (md.Name == "SelectableClasses")
            {
                return false;
            }
            else if (md.Name == "HideSelector_DesignTime")
            {
                return false;
            }
            else
            {
                return base.IsMemberCollectionExclusive(md);
            }
        }

        public override StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == "EnableForDataCaptureTemplates_DesignTime")
            {
                return new StandardValuesCollection(_nullableBoolValues);
            }
            else if (md.Name == "PropName")
            {
                TorlafenStrArray aStr = new TorlafenStrArray();
                // Only properties of the same kind as the current one are offered, calculated or
                // material. This keeps the calculated-only visibility rules valid after a switch.
                TorlafenPropertyArray propArray = (torlafenProperty.IsCalculated) ? torlafenClass.CalculatedProperties : torlafenClass.MaterialProperties;
                foreach (TorlafenProperty p in propArray)
                {
                    // Properties that already have settings in this class are skipped, so one
                    // property cannot get two settings entries.
                    if (!clsSet.Properties.HasProperty(p.Name))
                    {
                        // Outside design mode, only properties with normal visibility are offered.
                        if (IsDesign || (p.Visibility == Visibility.visNormal))
                            aStr.Add(p.Name);
                    }
                }
                aStr.Sort();
                return new StandardValuesCollection(aStr);
            }
            else if (md.Name == "Group")
            {
                TorlafenClass aClass = ms.FindClassByName(clsSet.ClassName);
                if (aClass != null)
                {
                    TorlafenStrArray aStr = aClass.GetPropertyGroups();
                    aStr.RemoveDuplications();
                    aStr.Sort();
                    // The leading empty entry lets the user clear the group. Because Group is not
                    // exclusive, free text is also accepted and then checked in ChangeMember.
                    aStr.Insert(0, "");

                    return new StandardValuesCollection(aStr);
                }
            }
            else if (md.Name == "AccessRight_Design")
            {
                TorlafenClass aClass = ms.FindClassByName(clsSet.ClassName);
                TorlafenProperty aProp = aClass.GlobalProperties.Find(propSet.PropName);
                if (aClass != null && aProp != null)
                {
                    TorlafenStrArray aStr = new TorlafenStrArray();

                    // The offered rights depend on whether the property is private. A private
                    // property may only keep what it currently has or less. For example, a current
                    // read access offers No Access and Read Access.
                    PropAccessRight currentPr = aClass.GetPropAccessRight(propSet.PropName);

                    // No Access is always offered, so the list is never empty.
                    aStr.Add(PropAccessRight.visNoAccess.ToString());
                    if (aProp.IsPrivate)
                    {
                        if (currentPr ==  PropAccessRight.visReadAccess)
                        {
                            aStr.Add(PropAccessRight.visReadAccess.ToString());
                        }
                        else if (currentPr == PropAccessRight.visWriteAccess)
                        {
                            aStr.Add(PropAccessRight.visReadAccess.ToString());
                            aStr.Add(PropAccessRight.visWriteAccess.ToString());
                        }
                    } 
                    else
                    {
                        aStr.Add(PropAccessRight.visReadAccess.ToString());

                        // Calculated properties cannot be written, so Write Access is never
                        // offered for them.
                        if (!aProp.IsCalculated)
                        {
                            aStr.Add(PropAccessRight.visWriteAccess.ToString());
                        }
                    }

                    return new StandardValuesCollection(aStr);
                }
            }
            else if (md.Name == "Selector")
            {
                TorlafenClass aClass = ms.FindClassByName(clsSet.ClassName);
                TorlafenProperty aProp = aClass.GetProperty(propSet.PropName);

                return TorlafenPropDescriptor.GetAvailableSelectorNames(aClass, aProp, vm.Selectors, IsDesign);
            }
            else if (md.Name == "HideSelector_DesignTime")
            {
                return new StandardValuesCollection(_nullableBoolValues);
            }
            else
            {
                return base.GetMemberCollection(md);
            }

            return base.GetMemberCollection(md);
        }

        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            switch (md.Name)
            {
                case "Group":
                    string selectedString = aVal as string;

                    if (selectedString != null)
                    {
                        var propGrpArray = ms.ClassModelManager.PropertyGroups;
                        // The group value arrives as one comma-separated string. Every part must
                        // name an existing property group, otherwise the whole change is rejected
                        // with the translated error and nothing is stored.
                        TorlafenStrArray parts = new TorlafenStrArray(selectedString, ",");

                        for (int i = 0; i < parts.Count; ++i)
                        {
                            if (propGrpArray.Find(p => p.Name == parts[i]) == null)
                            {
                                throw new TorlafenException(
                                    string.Format(Tr.Translate(TorlafenError.Design_PropertyGroupNotFound),
                                    parts[i]));
                            }
                        }

                        // Duplicates are removed only after all parts are checked, so a repeated
                        // unknown name still raises the error. For example, "A,B,A" is stored as
                        // the array A, B.
                        parts.RemoveDuplications();
                        aVal = parts;
                    }

                    break;

                case "RangeAsBriritorQuery":
                    TorlafenPropDescriptor.ValidateAQLQuery((string)aVal, ms);
                    ((TorlafenClassPropSettings)BaseObject).RangeAsNativeQuery = string.Empty;
                    break;
                case "RangeAsNativeQuery":
                    TorlafenPropDescriptor.ValidateNativeQuery((string)aVal, ms);
                    ((TorlafenClassPropSettings)BaseObject).RangeAsBriritorQuery = string.Empty;
                    break;
                case "SelectableClasses":

                    var stsensptiresentativeString = aVal as string;
                    if (stsensptiresentativeString != null)
                    {
                        TorlafenStrArray aStr = new TorlafenStrArray();

                        // An empty string stores an empty array, which clears the limit.
                        if (stsensptiresentativeString != string.Empty)
                        {
                            // Intersect keeps only names that appear in the selectable class tree
                            // and drops repeats. For example, "X,Unknown,X" becomes just X when
                            // only X is selectable.
                            foreach (string selected in stsensptiresentativeString
                                .Split(",")
                                .Intersect(GetAllSelectableClasses()))
                            {
                                aStr.Add(selected);
                            }
                        }

                        // The typed string is replaced by an array before the base change, so the
                        // member always receives a TorlafenStrArray.
                        aVal = aStr;
                    }

                    break;
            }

            bool res = base.ChangeMember(md, aVal);

            // Switching the property changes which settings apply. The property is looked up again
            // after the base change has stored the new name, then visibility is recomputed and the
            // grid redrawn.
            if (md.Name == "PropName")
            {
                torlafenProperty = torlafenClass.GlobalProperties.Find(propSet.PropName);
                SetVisibleMembers();

                grid.Refresh();
            }

            return res;
        }

        /// <summary>
        /// Includes every explicit subclass of each type the property can reference, without
        /// repeats and in sorted order. This forms the candidate set for SelectableClasses.
        /// </summary>
        private IEnumerable<string> GetAllSelectableClasses()
        {
            //get the whole tree of class names
            return ms.FindPropertyByName(this.propSet.ClassName, this.propSet.PropName).TypeInfo
                .SelectMany(clsName => ms.GetAllSubClassesNames(clsName, explicitly: true))
                .Distinct()
                .Order();
        }

        public override IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, IList attrArray)
        {
            switch (pd.Name)
            {
                case "SelectableClasses":
                    QuanoLix.TorlafenStrArray aStr;
                    TorlafenProperty p = ms.FindPropertyByName(this.propSet.ClassName, this.propSet.PropName);

                    aStr = new TorlafenStrArray();
                    aStr.AddRange(GetAllSelectableClasses());

                    // The current selection is copied into attrArray so the editor opens with it
                    // preselected. The returned array holds all candidates.
                    ArrayExtensions.AddRange(attrArray, propSet.SelectableClasses);

                    return aStr;
            }

            // Other members offer no candidates in the collection editor.
            return new string[] { };
        }

        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, IList resArray)
        {
            switch (pd.Name)
            {
                case "SelectableClasses":
                    TorlafenStrArray aStr = new TorlafenStrArray();

                    // The editor result replaces the stored selection as a whole.
                    aStr.Set(resArray);

                    return aStr;
            }

            // Null signals that this descriptor does not handle the member.
            return null;
        }

        private void EnableRangeAsAQL(TorlafenValueType aType)
        {
            TorlafenMemberDescriptor md = FindMember("RangeAsBriritorQuery");

            if (md != null)
            {
                // The AQL range is shown only for reference-kind value types.
                bool v = TorlafenProperty.IsRerefenceKindPropertyType(aType);

                md.Visible = v;

                // In light design mode, a member that becomes visible must be rescanned before it
                // appears. Hidden members are not rescanned.
                if (IsDesignLight && v)
                {
                    RescanMemberForDesignLight(md);
                }
            }
        }

        void SetSelectorDefinitionVisible(TorlafenValueType aType)
        {
            TorlafenMemberDescriptor md = FindMember("Selector");

            if (md != null)
            {
                bool v = TorlafenProperty.IsRerefenceKindPropertyType(aType);

                // The selector and its hide flag are shown or hidden together.
                SetMemberVisible("Selector", v);
                SetMemberVisible("HideSelector_DesignTime", v);

                if (IsDesignLight && v)
                {
                    RescanMemberForDesignLight(md);

                    // The hide flag is rescanned separately because it has its own descriptor.
                    var secondMd = FindMember("HideSelector_DesignTime");

                    if (secondMd != null)
                    {
                        RescanMemberForDesignLight(secondMd);
                    }
                }
            }
        }
    }
}
