/*
 * Drives the property-grid editing of a single field definition of an EditableClassViewReportDef.
 * The template's attributes declare the editable members, and the descriptor maps the three
 * "Design" members it lists to value lists drawn from the parent report definition. The master
 * field is shown as text and converted back to the matching field object. Changing the provider
 * type or provider name reruns the visibility rules and refreshes the grid, so the members shown
 * always fit the current provider type.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;

namespace ITPlanSolution
{
    //Design template
    [AlfaClass("AlfaDesignTemplate")]
    public class EditableClassViewFieldOptionsDesignTemplate
    {
        /// <summary>
        /// The second attribute strings are the exact names that the descriptor's switches, lists
        /// and FindMember calls compare against. Renaming one means updating those literals too.
        /// </summary>
        [AlfaDMember("Property Enumeration Type", "EnumerationProviderTypeDesign", IsEditable = false, Group = "Common", Description = "Type of the enumeration")]
        public int EnumerationProviderType;

        [AlfaDMember("Enumeration Provider Name", "EnumerationProviderNameDesign", IsEditable = false, HasConverter = true, Group = "Common", Description = "Name of the custom report that would provide the enumeration")]
        public int EnumerationProviderName;

        [AlfaDMember("Selector Name", "SelectorNameDesign", IsEditable = false, HasConverter = true, Group = "Common", Description = "Selector name for auto-fill query.")]
        public int SelectorName;

        [AlfaDMember("Master Field", "MasterFieldDefDesign", IsEditable = false, HasConverter = true, Group = "Common", Description = "Name of the master field")]
        public int MasterFieldDef;

        /// <summary>
        /// Both editors are named as strings. This member is only shown for the Simple and
        /// Dependent types, and only once a provider name is set.
        /// </summary>
        [AlfaDMember("Parameters Mapping", "EnumProviderParametersMapDesign", DesignEditorType = AlfaPropGridEditorTypes.Custom, EditorWeb = "EditableClassViewEnumProviderParameterMappingsEditorWeb",
            EditorWin = "ITPlanDesign.EditableClassViewEnumProviderParameterMappingsEditor,ITPlanDesign", Group = "Common", Description = "Map report parameters to enumeration provider parameters")]
        public int EnumProviderParametersMap;

        /// <summary>
        /// Shown only for the Simple type when the field reports CanBeColorDesignTime.
        /// </summary>
        [AlfaDMember("Is Color", "IsColor", Group = "Common", Description = "This string value represents color.")]
        public int IsColor;
    }

    //General descriptor
    public class EditableClassViewFieldOptionsDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Captured once in the constructor from the field's parent. All three value lists are read
        /// from it.
        /// </summary>
        private EditableClassViewReportDef reportDef;

        /// <summary>
        /// A name listed here makes HasMemberCollection true, so GetMemberCollection needs a
        /// matching case or it falls through to the base.
        /// </summary>
        private static readonly string[] _membersWitchCollections = new string[]
        {
            "EnumerationProviderNameDesign",
            "SelectorNameDesign",
            "MasterFieldDefDesign"
        };

        public EditableClassViewFieldOptionsDescriptor(IAlfaPropertyGrid aGrid, EditableClassViewReportDef.EditableClassViewFieldDef aFieldDef)
            :base(aGrid, aFieldDef, "Editable class field view options description", "ITPlanSolution.EditableClassViewFieldOptionsDesignTemplate,ITPlan")
        {
            this.reportDef = aFieldDef.ParentReportDefDesignTime;
            // Runs after the base constructor, so the members FindMember needs already exist and
            // the grid opens with the right ones visible.
            SetFieldsVisibility();
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            return _membersWitchCollections.Contains(md.Name) || base.HasMemberCollection(md);
        }

        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            switch (md.Name)
            {
                case "EnumerationProviderNameDesign":
                    return new TypeConverter.StandardValuesCollection(reportDef.GetEnumProviderNamesDesignTime());

                case "SelectorNameDesign":
                    return new TypeConverter.StandardValuesCollection(reportDef.GetSelectorsDesignTime());

                case "MasterFieldDefDesign":
                    return new TypeConverter.StandardValuesCollection(reportDef.GetMasterFieldNamesDesignTime());

                default:
                    return base.GetMemberCollection(md);
            }
        }

        /// <summary>
        /// For the master field, null shows as an empty string and anything else as its ToString.
        /// All other members go to the base.
        /// </summary>
        public override object ConvertMemberTo(AlfaMemberDescriptor md, CultureInfo ci, object val, Type aType)
        {
            if (md.Name != "MasterFieldDefDesign")
                return base.ConvertMemberTo(md, ci, val, aType);

            return val == null ? string.Empty : val.ToString();
        }

        /// <summary>
        /// Maps displayed text back to a master field object by comparing ToString values. For
        /// example, "Owner" returns the field whose ToString is "Owner", while unmatched text such
        /// as "Ownr" comes back unchanged as the raw value.
        /// </summary>
        public override object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val)
        {
            if (md.Name != "MasterFieldDefDesign")
                return base.ConvertMemberFrom(md, ci, val);

            var fieldName = val.ToString();
            return reportDef.GetMasterFieldNamesDesignTime().FirstOrDefault(fd => fieldName == fd.ToString()) ?? val;
        }

        /// <summary>
        /// The base applies the change first, so SetFieldsVisibility reads the new type or name.
        /// The result is the base's result, whether or not a refresh ran.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            bool anyChange = base.ChangeMember(md, aVal);

            if (md.Name == "EnumerationProviderTypeDesign" || md.Name == "EnumerationProviderNameDesign")
            {
                SetFieldsVisibility();
                grid.Refresh();
            }

            return anyChange;
        }

        #region private

        /// <summary>
        /// Casts BaseObject, which is the field definition passed to the constructor.
        /// </summary>
        private EditableClassViewReportDef.EditableClassViewFieldDef fieldDef
        {
            get
            {
                return (EditableClassViewReportDef.EditableClassViewFieldDef)BaseObject;
            }
        }

        /// <summary>
        /// For Simple, the provider name is shown and the mapping appears only once a name is set.
        /// LookAhead shows only the selector, and Dependent shows the name, the master field and
        /// the name-dependent mapping. For example, switching from Simple to LookAhead hides the
        /// name, mapping and IsColor and shows the selector.
        /// </summary>
        private void SetFieldsVisibility()
        {
            switch (fieldDef.EnumerationProviderTypeDesign)
            {
                case EditableClassViewReportDef.EditableClassViewEnumProviderType.Simple:
                    ((AlfaObjPropDescriptor)FindMember("EnumerationProviderNameDesign")).Visible = true;
                    ((AlfaObjPropDescriptor)FindMember("SelectorNameDesign")).Visible = false;
                    ((AlfaObjPropDescriptor)FindMember("MasterFieldDefDesign")).Visible = false;
                    ((AlfaObjPropDescriptor)FindMember("EnumProviderParametersMapDesign")).Visible = fieldDef.EnumerationProviderNameDesign.HasContent();
                    SetMemberVisible("IsColor", fieldDef.CanBeColorDesignTime);
                    break;

                case EditableClassViewReportDef.EditableClassViewEnumProviderType.LookAhead:
                    ((AlfaObjPropDescriptor)FindMember("EnumerationProviderNameDesign")).Visible = false;
                    ((AlfaObjPropDescriptor)FindMember("SelectorNameDesign")).Visible = true;
                    ((AlfaObjPropDescriptor)FindMember("MasterFieldDefDesign")).Visible = false;
                    ((AlfaObjPropDescriptor)FindMember("EnumProviderParametersMapDesign")).Visible = false;
                    SetMemberVisible("IsColor", false);
                    break;

                case EditableClassViewReportDef.EditableClassViewEnumProviderType.Dependent:
                    ((AlfaObjPropDescriptor)FindMember("EnumerationProviderNameDesign")).Visible = true;
                    ((AlfaObjPropDescriptor)FindMember("SelectorNameDesign")).Visible = false;
                    ((AlfaObjPropDescriptor)FindMember("MasterFieldDefDesign")).Visible = true;
                    ((AlfaObjPropDescriptor)FindMember("EnumProviderParametersMapDesign")).Visible = fieldDef.EnumerationProviderNameDesign.HasContent();
                    SetMemberVisible("IsColor", false);
                    break;

                // Any other type changes nothing, so whatever visibility was last set stays in
                // place.
                default:
                    break;
            }
        }

        #endregion
    }
}
