/*
 * Describes and edits the settings of one class property in a property grid.
 * AlfaClassPropSettingsTemplate declares the editable members; each attribute's second argument is
 * the key that AlfaClassPropSettingsDescriptor matches against md.Name. The descriptor finds the
 * owning class and the property when it is built, then hides or disables members according to
 * whether the property is calculated and whether its type is reference-kind. It also supplies the
 * dropdown lists, and it validates and rewrites typed values before passing them to the base
 * change. The resolved property is shared state: a PropName change looks it up again and
 * recomputes which members are shown.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZendeLin
{
    /// <summary>
    /// Field types determine how each member is stored: AlfaStrArray for multi-valued lists, and
    /// plain strings for converter-backed choices such as access rights and True/False/blank flags.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaClassPropSettingsTemplate
    {
        /// <summary>
        /// The dropdown lists only properties of the same kind as the current one (calculated or
        /// material) that are not yet in the class settings.
        /// </summary>
        [AlfaDMember("Property Name", "PropName", EditInExpand = ExpandEditModes.All, HasConverter = true)]
        public string aPropName;

        /// <summary>
        /// GetMemberCollection builds the allowed values from the property's privacy, whether it is
        /// calculated, and its current access right.
        /// </summary>
        [AlfaDMember("Access in User Interface", "AccessRight_Design", HasConverter = true, EditInExpand = ExpandEditModes.All, Description = "Specify whether the property should be hidden in data workbenches (No Access), be visible but not editable (Read Access), or be editable (Write Access)")]
        public string propAR;

        [AlfaDMember("Property Group", "Group", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "Specify the property group which is intended to be shown on the property section of class-based content area.")]
        public AlfaStrArray group;

        [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.All, Description = "Specify the property group which is intended to be shown on the property section of class-based content area.")]
        public string caption;

        [AlfaDMember("Hint", "Hint", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Specifies the tooltip displayed for the property in the Attributes section of object views. A maximum of 600 characters is allowed.")]
        public string hint;

        /// <summary>
        /// Enabled only for non-calculated, non-private properties whose local settings allow data
        /// capture templates; the values come from _nullableBoolValues.
        /// </summary>
        [AlfaDMember("Enable for Data Capture Templates", "EnableForDataCaptureTemplates_DesignTime", EditInExpand = ExpandEditModes.All, HasConverter = true, Description = "")]
        public string bEnableForDataCaptureTemplates;

        /// <summary>
        /// Shown only for non-calculated properties whose type is reference-kind, and always
        /// together with HideSelector_DesignTime.
        /// </summary>
        [AlfaDMember("Selector Definition", "Selector", EditInExpand = ExpandEditModes.All, Group = "Selector Configuration", IsEditable = true, HasConverter = true, Description = "Define the selector for users to specify the target object. This definition overrides the Selector Definition attribute of the object class property. If no selector is defined for the property, the selector specified for the target object class is used.")]
        public string selector;

        [AlfaDMember("Hide Selector", "HideSelector_DesignTime", EditInExpand = ExpandEditModes.All, Group = "Selector Configuration", IsEditable = true, HasConverter = true, Description = " If set to True, the selector will be hidden and the Advanced Search functionality will be " +
            " deactivated. This definition overrides the Hide Selector attribute of the object class property.")]
        public string hideSelector;

        /// <summary>
        /// Edited through the collection editor. Candidates are the property's TypeInfo classes
        /// plus their subclasses, from GetAllSelectableClasses.
        /// </summary>
        [AlfaDMember("Limit to Classes or Stereotypes", "SelectableClasses", EditInExpand = ExpandEditModes.All, Group = "Value Range Definition", Description = "Limit permitted values to the given classes or stereotypes.", DesignEditorType = AlfaPropGridEditorTypes.AlfaObjRefEdit)]
        public AlfaStrArray SelectableClasses;

        /// <summary>
        /// Changing this query clears RangeAsBriritorQuery, so at most one range query is kept
        /// through the grid.
        /// </summary>
        [AlfaDMember("Range as Native SQL Query", "RangeAsNativeQuery", Group = "Value Range Definition",
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor, IsEditable = true, ShowInExpand = true,
            EditInExpand = ExpandEditModes.All, Description = "Defines property values range as a native SQL query.")]
        public string rangeAsNativeQuery;

        /// <summary>
        /// Changing this query clears RangeAsNativeQuery. It is visible only for reference-kind,
        /// non-calculated properties.
        /// </summary>
        [AlfaDMember("Range as Briritor Query", "RangeAsBriritorQuery", Group = "Value Range Definition",
            DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, IsEditable = true, IsReadOnly = false,
            ShowInExpand = true, EditInExpand = ExpandEditModes.All, Description = "Defines property values range as an AQL query.")]
        public string rangeAsAQLQuery;

        /// <summary>
        /// One of the six keys in _hiddenSettingsForCalculatedProperties.
        /// </summary>
        [AlfaDMember("Enable Depending Range Query", "EnableDependingRangeQuery", Group = "Value Range Definition",
            EditInExpand = ExpandEditModes.All, Description = "Enable Depending Range Query")]

        public string enableDependingRangeQuery;

        [AlfaDMember("Visibility Conditions", "VisibilityConditions", Group = "Conditions",
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "")]
        public ExecutionObjectUseArray VisibilityConditions;
    }

    /// <summary>
    /// Grid descriptor for an AlfaClassPropSettings object. It binds the template's members to the
    /// edited settings and keeps their visibility in step with the selected property.
    /// </summary>
    public class AlfaClassPropSettingsDescriptor : AlfaObjDescriptor
    {
        AlfaViewManager vm;
        AlfaClassSettings clsSet;
        AlfaClassPropSettings propSet;

        /// <summary>
        /// Fixed for the descriptor's lifetime. alfaProperty, by contrast, is looked up again
        /// whenever PropName changes.
        /// </summary>
        private readonly AlfaClass alfaClass;
        private AlfaProperty alfaProperty;

        /// <summary>
        /// Member keys hidden for calculated properties, which have no selector or value range
        /// configuration.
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
        /// The empty string comes first, so the list offers a blank choice before True and False.
        /// </summary>
        private readonly string[] _nullableBoolValues = {
            string.Empty,
            "True",
            "False"
        };

        /// <summary>
        /// The template is named as "type, assembly", matching AlfaClassPropSettingsTemplate in
        /// this namespace.
        /// </summary>
        public AlfaClassPropSettingsDescriptor(IAlfaPropertyGrid aGrid, AlfaClass aClass, AlfaClassSettings clsSet, AlfaClassPropSettings propSet)
            : base(aGrid, propSet, "Briritor Class Property Settings", "ZendeLin.AlfaClassPropSettingsTemplate,ZendeLin", false, clsSet)
        {
            vm = ms.ViewManager;
            this.clsSet = clsSet;
            this.propSet = propSet;

            // Only the first item of the parsed class name is used for the lookup.
            var classNameObject = AlfaClass.ParseClassName(clsSet.ClassName);
            this.alfaClass = this.ms.FindClassByName(classNameObject.Item1);
            // Must be set before SetVisibleMembers, which reads IsCalculated and Type from it.
            this.alfaProperty = alfaClass.GlobalProperties.Find(propSet.PropName);

            this.SetVisibleMembers();
        }

        /// <summary>
        /// Applies visibility and enabled state from alfaProperty. It runs from the constructor and
        /// after each PropName change.
        /// </summary>
        private void SetVisibleMembers()
        {
            if (!alfaProperty.IsCalculated)
            {
                // May return null, which the next check handles by leaving the data capture flag
                // disabled.
                var settings = alfaClass.GetCreatePropertyLocalSettings(propSet.PropName);

                SetMemberEnabled("EnableForDataCaptureTemplates_DesignTime", settings != null && settings.CanEnableDataCaptureTemplates && !alfaProperty.IsPrivate);

                EnableRangeAsAQL(alfaProperty.Type);
                SetSelectorDefinitionVisible(alfaProperty.Type);

                // Returning here skips the hiding that applies only to calculated properties.
                return;
            }

            // Calculated properties get the flag disabled and all six range and selector members
            // hidden.
            SetMemberEnabled("EnableForDataCaptureTemplates_DesignTime", false);
            SetMemberVisible(_hiddenSettingsForCalculatedProperties, false);
        }

        /// <summary>
        /// Tells the grid which members offer a dropdown. The six keys listed here are answered by
        /// GetMemberCollection.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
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
        /// Exclusive members accept only listed values. Group, Selector and HideSelector_DesignTime
        /// also accept typed text, and Group text is split on commas in ChangeMember.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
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

        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "EnableForDataCaptureTemplates_DesignTime")
            {
                return new StandardValuesCollection(_nullableBoolValues);
            }
            else if (md.Name == "PropName")
            {
                AlfaStrArray aStr = new AlfaStrArray();
                // Candidates are drawn from the same kind as the current property, calculated or
                // material.
                AlfaPropertyArray propArray = (alfaProperty.IsCalculated) ? alfaClass.CalculatedProperties : alfaClass.MaterialProperties;
                foreach (AlfaProperty p in propArray)
                {
                    if (!clsSet.Properties.HasProperty(p.Name))
                    {
                        // Outside design mode, only properties whose Visibility is Visible are
                        // offered.
                        if (IsDesign || (p.Visibility == Visibility.Visible))
                            aStr.Add(p.Name);
                    }
                }
                aStr.Sort();
                return new StandardValuesCollection(aStr);
            }
            else if (md.Name == "Group")
            {
                // Uses the full settings class name here, unlike the constructor, which parses it
                // first.
                AlfaClass aClass = ms.FindClassByName(clsSet.ClassName);
                if (aClass != null)
                {
                    AlfaStrArray aStr = aClass.GetPropertyGroups();
                    aStr.RemoveDuplications();
                    aStr.Sort();
                    // The blank entry is inserted after sorting so it stays first, giving a way to
                    // clear the group.
                    aStr.Insert(0, "");

                    return new StandardValuesCollection(aStr);
                }
            }
            else if (md.Name == "AccessRight_Design")
            {
                AlfaClass aClass = ms.FindClassByName(clsSet.ClassName);
                AlfaProperty aProp = aClass.GlobalProperties.Find(propSet.PropName);
                if (aClass != null && aProp != null)
                {
                    AlfaStrArray aStr = new AlfaStrArray();

                    // The current access right limits the choices for private properties. For
                    // example, a private property at ReadAccess gets NoAccess and ReadAccess, and
                    // one at NoAccess gets only NoAccess.
                    PropAccessRight currentPr = aClass.GetPropAccessRight(propSet.PropName);

                    aStr.Add(PropAccessRight.NoAccess.ToString());
                    if (aProp.IsPrivate)
                    {
                        if (currentPr ==  PropAccessRight.ReadAccess)
                        {
                            aStr.Add(PropAccessRight.ReadAccess.ToString());
                        }
                        else if (currentPr == PropAccessRight.WriteAccess)
                        {
                            aStr.Add(PropAccessRight.ReadAccess.ToString());
                            aStr.Add(PropAccessRight.WriteAccess.ToString());
                        }
                    } 
                    else
                    {
                        // Public calculated properties stop at ReadAccess, while public material
                        // properties also get WriteAccess.
                        aStr.Add(PropAccessRight.ReadAccess.ToString());

                        if (!aProp.IsCalculated)
                        {
                            aStr.Add(PropAccessRight.WriteAccess.ToString());
                        }
                    }

                    return new StandardValuesCollection(aStr);
                }
            }
            else if (md.Name == "Selector")
            {
                AlfaClass aClass = ms.FindClassByName(clsSet.ClassName);
                AlfaProperty aProp = aClass.GetProperty(propSet.PropName);

                // Selector names are filtered for this class and property from the view manager's
                // selectors, with design mode passed through.
                return AlfaPropDescriptor.GetAvailableSelectorNames(aClass, aProp, vm.Selectors, IsDesign);
            }
            else if (md.Name == "HideSelector_DesignTime")
            {
                return new StandardValuesCollection(_nullableBoolValues);
            }
            else
            {
                return base.GetMemberCollection(md);
            }

            // Reached when the Group or AccessRight_Design branch finds no class or property.
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// Validates and normalizes the value for some members before the base change applies it,
        /// then reacts to a PropName change afterwards.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            switch (md.Name)
            {
                case "Group":
                    string selectedString = aVal as string;

                    if (selectedString != null)
                    {
                        var propGrpArray = ms.ClassModelManager.PropertyGroups;
                        // A typed group string is split on commas. Every part must name an
                        // existing property group, or an AlfaException with the translated message
                        // is thrown.
                        AlfaStrArray parts = new AlfaStrArray(selectedString, ",");

                        for (int i = 0; i < parts.Count; ++i)
                        {
                            if (propGrpArray.Find(p => p.Name == parts[i]) == null)
                            {
                                throw new AlfaException(
                                    string.Format(Tr.Translate(AlfaError.MM_INVALID_PROPERTY_GROUP),
                                    parts[i]));
                            }
                        }

                        // Duplicates are checked and then dropped. For example, "A,B,A" with both
                        // groups known becomes [A,B], and the array replaces the string.
                        parts.RemoveDuplications();
                        aVal = parts;
                    }

                    break;

                case "RangeAsBriritorQuery":
                    // Validation runs before the native query is cleared.
                    AlfaPropDescriptor.ValidateAQLQuery((string)aVal, ms);
                    ((AlfaClassPropSettings)BaseObject).RangeAsNativeQuery = string.Empty;
                    break;
                case "RangeAsNativeQuery":
                    // Validation runs before the Briritor query is cleared.
                    AlfaPropDescriptor.ValidateNativeQuery((string)aVal, ms);
                    ((AlfaClassPropSettings)BaseObject).RangeAsBriritorQuery = string.Empty;
                    break;
                case "SelectableClasses":

                    var stsensptiresentativeString = aVal as string;
                    if (stsensptiresentativeString != null)
                    {
                        AlfaStrArray aStr = new AlfaStrArray();

                        if (stsensptiresentativeString != string.Empty)
                        {
                            // Intersect keeps the typed order, drops repeats, and drops names that
                            // are not selectable. Parts are compared as written, without trimming.
                            // For example, "A,X,A" where only A is selectable gives [A].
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

            // The base change runs first so that propSet.PropName already holds the new name when
            // it is read below.
            bool res = base.ChangeMember(md, aVal);

            if (md.Name == "PropName")
            {
                // Looking up the property again lets visibility follow the newly chosen property.
                // The grid is refreshed because members may have been shown or hidden.
                alfaProperty = alfaClass.GlobalProperties.Find(propSet.PropName);
                SetVisibleMembers();

                grid.Refresh();
            }

            return res;
        }

        /// <summary>
        /// Expands each class in the property's TypeInfo into the names of its subclasses. The
        /// combined names are de-duplicated and sorted, giving both the candidates for the
        /// collection editor and the filter for typed input.
        /// </summary>
        private IEnumerable<string> GetAllSelectableClasses()
        {
            //get the whole tree of class names
            return ms.FindPropertyByName(this.propSet.ClassName, this.propSet.PropName).TypeInfo
                .SelectMany(clsName => ms.GetAllSubClassesNames(clsName, true))
                .Distinct()
                .Order();
        }

        /// <summary>
        /// For SelectableClasses, returns all candidate classes and appends the current selection
        /// to attrArray. Other members get an empty array.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            switch (pd.Name)
            {
                case "SelectableClasses":
                    QuanoLix.AlfaStrArray aStr;
                    AlfaProperty p = ms.FindPropertyByName(this.propSet.ClassName, this.propSet.PropName);

                    aStr = new AlfaStrArray();
                    aStr.AddRange(GetAllSelectableClasses());

                    ArrayExtensions.AddRange(attrArray, propSet.SelectableClasses);

                    return aStr;
            }

            return new string[] { };
        }

        /// <summary>
        /// Copies the editor's result into a new AlfaStrArray for SelectableClasses. Other members
        /// return null.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            switch (pd.Name)
            {
                case "SelectableClasses":
                    AlfaStrArray aStr = new AlfaStrArray();

                    aStr.Set(resArray);

                    return aStr;
            }

            return null;
        }

        /// <summary>
        /// Shows RangeAsBriritorQuery only for reference-kind property types. In design-light mode,
        /// a member that becomes visible is rescanned.
        /// </summary>
        private void EnableRangeAsAQL(AlfaValueType aType)
        {
            AlfaMemberDescriptor md = FindMember("RangeAsBriritorQuery");

            if (md != null)
            {
                bool v = AlfaProperty.IsRerefenceKindPropertyType(aType);

                md.Visible = v;

                if (IsDesignLight && v)
                {
                    RescanMemberForDesignLight(md);
                }
            }
        }

        /// <summary>
        /// Shows or hides Selector and HideSelector_DesignTime as a pair according to the type. The
        /// whole step depends on Selector existing, and in design-light mode both members are
        /// rescanned when shown.
        /// </summary>
        void SetSelectorDefinitionVisible(AlfaValueType aType)
        {
            AlfaMemberDescriptor md = FindMember("Selector");

            if (md != null)
            {
                bool v = AlfaProperty.IsRerefenceKindPropertyType(aType);

                SetMemberVisible("Selector", v);
                SetMemberVisible("HideSelector_DesignTime", v);

                if (IsDesignLight && v)
                {
                    RescanMemberForDesignLight(md);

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
