/*
 * Describes a single global filter parameter in the property grid, and keeps its control type
 * consistent with its value type and sub-type. The abstract template class supplies the grid rows.
 * The descriptor fills lists for the selector, sub-type and control-type members. When the value
 * type or sub-type is edited, `ChangeMember` derives a matching control type and writes it to the
 * parameter before the base class stores the edited value.
 */
using System;
using System.ComponentModel;

using QuanoLix;
using AlfaCore;
using AlfaCore.GlobalFilterParams;
using PrideRen;

namespace ZendeLin
{
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public abstract class GlobalFilterParameterDescriptors 
    {
        [AlfaDMember("(Name)", "Name", Description = "Unique name for the global filter.", EditInExpand = ExpandEditModes.ReadOnly)]
        public string name;

        [AlfaDMember("Parameter Name", "parameterName", Description = "Unique name for the global filter to be used in queries.", EditInExpand = ExpandEditModes.ReadOnly)]
        public string parametername;
        
        [AlfaDMember("Value Type", "valueType", ShowInExpand = false, EditInExpand = ExpandEditModes.ReadOnly)]
        public AlfaValueType valueType;

        [AlfaDMember("Control Type", "controlType", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = false, Description = "Displays the type of interface control that is currently selected.")]
        public string type;

        [AlfaDMember("Sub-Type", "valueSubType", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = false, Description = "Select the type of values associated with the custom property defined in the Property attribute to determine the values that should be listed in, for example, a multi-select list box.  If the Property attribute is an enumeration, select Enum or if the Property attribute is a reference array, select SqlEnum. You may be required to enter a query in the Range property to determine the values to display in the multi-select list box.")]
        public string subType;

        [AlfaDMember("Range", "range", ShowInExpand = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "If the property SubType of the interface control is set to SqlEnum and the interface control allows objects referenced by a property of the type Reference or Reference Array to be selected, define an Briritor query to refine the field content. If the property SubType of the interface control is set to StringEnum, enter a comma-separated list of selectable strings.")]
        public string range;

        [AlfaDMember("Object Selector", "selector", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = false, Description = "Enter the technical name of the object selector to implement for the EditSearch interface control. Please open a ticket in the Empower eService for the specification of the relevant selector.")]
        public string objectSelector;

        [AlfaDMember("Query", "query", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, ShowInExpand = false, Description = "Enter AQL or Native SQL that returns data set.")]
        public string sql;

        [AlfaDMember("Accessibility", "Accessibility", Group = "Protection Info", Accessibilities = Accessibilities.All, Description = "Select one of the predefined types")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Group = "Protection Info", Description = "Specifies whether the configuration object is visible in Briritor Expand.")]
        public Visibility visibility;

        /// <summary>
        /// Shown through a nested design template named by a string, instead of as a plain number.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "PrideRen.IxviDexInfoTemplate,PrideRen", EditInExpand = ExpandEditModes.ReadOnly, Description = "Contains technical information about the implementation.")]
        public int techInfo;
    }

    public class GlobalFilterParameter_Descriptor : AlfaObjDescriptor
    {
        public GlobalFilterParameter_Descriptor(IAlfaPropertyGrid aGrid, GlobalFilterParameter aTempLevel2) :
            base(aGrid, aTempLevel2, "Global Filter Parameter", typeof(GlobalFilterParameterDescriptors).FullName + ',' + typeof(GlobalFilterParameterDescriptors).Namespace) { }

        /// <summary>
        /// Three members get lists here; only `valueSubType` and `controlType` are marked
        /// non-exclusive below, and `selector` is left to the base class's exclusivity rule.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "selector") return true;
            if (md.Name == "valueSubType") return true;
            if (md.Name == "controlType") return true;
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "valueSubType") return false;
            if (md.Name == "controlType") return false;
            return base.IsMemberCollectionExclusive(md);
        }

        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "selector")
            {
                // Collects the names of views whose SubType is exactly "Selector"; the capacity is
                // preset to the total view count, which caps the size of the result.
                AlfaViewManager viewManager = (grid.ModelSource.ViewManager as AlfaViewManager);
                AlfaStrArray selectors = new AlfaStrArray(viewManager.Views.Count);

                for (int i = 0; i < viewManager.Views.Count; i++)
                {
                    AlfaViewDef item = (AlfaViewDef)viewManager.Views[i];
                    if (item.SubType == "Selector") selectors.Add(item.Name);
                }
                return new System.ComponentModel.TypeConverter.StandardValuesCollection(selectors);
            }

            if (md.Name == "valueSubType")
            {
                // The sub-type list comes from a freshly constructed `AlfaControlDef`, so it does
                // not depend on this parameter's current values.
                AlfaControlDef controlDef = new AlfaControlDef();
                return new System.ComponentModel.TypeConverter.StandardValuesCollection(AlfaViewDef.ControlSubTypes(controlDef));
            }

            if (md.Name == "controlType")
            {
                return new System.ComponentModel.TypeConverter.StandardValuesCollection(AlfaViewDef.ControlTypes());
            }

            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// Works out a control type from the value type and sub-type, writing it only when one of
        /// those two members is being edited; edits to other members run the same calculation but
        /// discard the result.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            GlobalFilterParameter paramL1 = baseObject as GlobalFilterParameter;
            bool hasInputValueTypeChanged = false;
            AlfaValueType inputValueType = AlfaValueType.Unknown;
            // The member being edited takes its incoming value, while the other one is read from
            // the parameter, so the pair reflects the state after the edit.
            if (string.Equals(md.Name, "valueType", StringComparison.OrdinalIgnoreCase))
            {
                inputValueType = (AlfaValueType)aVal;
                hasInputValueTypeChanged = true;
            }
            else
            {
                inputValueType = paramL1.valueType;
            }

            string inputValueSubType = string.Empty;
            if (string.Equals(md.Name, "valueSubType", StringComparison.OrdinalIgnoreCase))
            {
                inputValueSubType = (string)aVal;
                hasInputValueTypeChanged = true;
            }
            else
            {
                inputValueSubType = paramL1.valueSubType;
            }

            // Remains empty for any combination not matched below, and in that case an empty
            // control type is written.
            string inputControlType = string.Empty;
            switch (inputValueType)
            {
                // For String and Text: "SqlEnum" gives ComboBox and "InputSearch" gives Edit; for
                // example, String with sub-type "None" leaves the result empty.
                case AlfaValueType.String:
                    if (string.Equals(inputValueSubType, "SqlEnum", StringComparison.OrdinalIgnoreCase))
                        inputControlType = "ComboBox";

                    if (string.Equals(inputValueSubType, "InputSearch", StringComparison.OrdinalIgnoreCase))
                        inputControlType = "Edit";
                    break;

                case AlfaValueType.Text:
                    if (string.Equals(inputValueSubType, "SqlEnum", StringComparison.OrdinalIgnoreCase))
                        inputControlType = "ComboBox";

                    if (string.Equals(inputValueSubType, "InputSearch", StringComparison.OrdinalIgnoreCase))
                        inputControlType = "Edit";
                    break;
                // Numeric, Boolean and Reference value types always map to Edit, whatever the
                // sub-type is.
                case AlfaValueType.Real:
                case AlfaValueType.Integer:
                    inputControlType = "Edit";
                    break;
                // The Date value type maps to CheckBox regardless of sub-type.
                case AlfaValueType.Date:
                    inputControlType = "CheckBox";
                    break;
                case AlfaValueType.Boolean:
                case AlfaValueType.Reference:
                    inputControlType = "Edit";
                    break;
                // The Enum value type defaults to Edit, and the sub-type "StringEnum" switches it
                // to CheckBox.
                case AlfaValueType.Enum:
                    inputControlType = "Edit"; 
                    if (string.Equals(inputValueSubType, "StringEnum", StringComparison.OrdinalIgnoreCase))
                    {
                        inputControlType = "CheckBox";
                    }
                    break;
                // StringArray and EnumSet do not set a control type, so changing to either one
                // clears it.
                case AlfaValueType.StringArray:
                    break;
                case AlfaValueType.EnumSet:
                    break;
            }

            // The derived control type is written to the parameter before `base.ChangeMember`
            // stores the edited member, and the refresh then shows both values.
            if (hasInputValueTypeChanged) paramL1.controlType = inputControlType;
            grid.Refresh();

            return base.ChangeMember(md, aVal);
        }

    }

}
