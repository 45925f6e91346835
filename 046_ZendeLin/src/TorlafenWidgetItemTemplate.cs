using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using QuanoLix.Widgets;
using TorlafenCore;
using TorlafenCore.UIThemes;
using TorlafenCore.UIThemes.Models;
using TorlafenCore.Widget;
using PrideRen;

namespace ZendeLin
{
    [TorlafenClass(TorlafenClassAttribute.TorlafenDesignTemplate)]
    public class TorlafenWidgetItemMappedPropertyTemplate
    {
        [TorlafenDMember("Name", "Name", Group = "", IsEditable = false, IsReadOnly = true, EditInExpand = ExpandEditModes.SaveAndCollapse)]  // LOC:PROPGRID
        public string name;         // LOC:PROPGRID

        [TorlafenDMember("User Interface Item", "UIItem_DesignTime", Group = "", IsEditable = true, EditInExpand = ExpandEditModes.SaveAndCollapse, HasConverter = true)]  // LOC:PROPGRID, LOC:PROPGRID_VALUE_ENUM
        public string uiItem;       // LOC:PROPGRID

        [TorlafenDMember("Value", "Value", Group = "", IsEditable = true, EditInExpand = ExpandEditModes.SaveAndCollapse)]  // LOC:PROPGRID
        public string value;      // LOC:PROPGRID

        /// <summary>
        /// Shares the "Value" label with the value row; EnableMembers shows only one of the two at
        /// a time, depending on whether the mapping type is Color.
        /// </summary>
        [TorlafenDMember("Value", "Color_DesignTime", Group = "", IsEditable = true, EditInExpand = ExpandEditModes.SaveAndCollapse)]
        public Color colorValue;

        [TorlafenDMember("Type", "Type", IsEditable = true, EditInExpand = ExpandEditModes.SaveAndCollapse)]  // LOC:PROPGRID
        public TorlafenWidgetItemType type;   // LOC:PROPGRID

        [TorlafenDMember("Mapping Type", "MappingType", IsEditable = true, EditInExpand = ExpandEditModes.SaveAndCollapse)]  // LOC:PROPGRID
        public string mappingType; // LOC:PROPGRID

        [TorlafenDMember("Briritor Query", "AqlValue_Design", IsEditable = true, EditInExpand = ExpandEditModes.SaveAndCollapse, DesignEditorType = TorlafenPropGridEditorTypes.PropertyGridEditorViewQuery)]  // LOC:PROPGRID, LOC:PROPGRID_WIN_VIEWQUERY
        public string aql;  // LOC:PROPGRID

        [TorlafenDMember("Native Query", "SqlValue_Design", IsEditable = true, EditInExpand = ExpandEditModes.SaveAndCollapse, DesignEditorType = TorlafenPropGridEditorTypes.PropertyGridEditorNativeQuery)]  // LOC:PROPGRID, LOC:PROPGRID_WIN_NATIVE_SQL
        public string sql;  // LOC:PROPGRID

        [TorlafenDMember("Class Property", "PropertyName", Group = "", IsEditable = true, HasConverter = true, EditInExpand = ExpandEditModes.SaveAndCollapse)]  // LOC:PROPGRID, LOC:PROPGRID_VALUE_ENUM
        public string propName;

        [TorlafenDMember("Icon", "Icon_Design", Group = "", ShowInExpand = true, EditInExpand = ExpandEditModes.SaveAndCollapse, IsEditable = false, HasPicture = true, DesignEditorType = TorlafenPropGridEditorTypes.PropertyGridEditorPictureSelector,
            EditorWin = "BellaTra.TorlafenPropGridArbitraryIconSelector,BellaTra", Description = "Defines the icon.")]
        public string icon;       // LOC:PROPGRID
    }
    /// <summary>
    /// Widget Item Template
    /// </summary>
    [TorlafenClass(TorlafenClassAttribute.TorlafenDesignTemplate)]
    public class TorlafenWidgetItemTemplate : TorlafenWidgetItemMappedPropertyTemplate
    {
        [TorlafenDMember("Class", "ClassName", Group = "", IsEditable = true, HasConverter = true, EditInExpand = ExpandEditModes.SaveAndCollapse)]  // LOC:PROPGRID, LOC:PROPGRID_VALUE_ENUM
        public string className;
    }

    /// <summary>
    /// Widget Item Descritpro
    /// </summary>
    public class TorlafenWidgetItemMappedPropertyDescriptor : TorlafenObjDescriptor
    {
        /// <summary>
        /// IconType is listed here but has no member in the template.
        /// </summary>
        private static readonly string[] _membersThatAreCollections = new string[] {
            "PropertyName",
            "UIItem_DesignTime",
            "MappingType",
            "IconType"};
        /// <summary>
        /// Entries in this list accept only listed values, not free text.
        /// </summary>
        private static readonly string[] _membersThatAreExclusiveCollections = new string[] {
            "PropertyName",
            "UIItem_DesignTime",
            "MappingType"};
        private readonly TorlafenWidgetItem _parentItem;
        private readonly TorlafenWidgetItemMappedProperty _item;
        private readonly string _parentClassName;

        /// <summary>
        /// Mapping types whose UI item can come from the UI theme; at present only Color.
        /// </summary>
        private readonly TorlafenWidgetItemMappingType[] _uiThemeRelatedMappingTypes = new[]
        {
            TorlafenWidgetItemMappingType.Color
        };

        //-----------------------------
        /// <summary>
        /// Widget Descriptor
        /// </summary>
        public TorlafenWidgetItemMappedPropertyDescriptor(ITorlafenPropertyGrid aGrid, TorlafenWidgetItem parentItem, TorlafenWidgetItemMappedProperty item, ITorlafenDesignLightInfo designInfo)
            : base(aGrid, item, "Torlafen Widget Item Mapped Property", "ZendeLin.TorlafenWidgetItemMappedPropertyTemplate,ZendeLin", false, designInfo)
        {
            _parentItem = parentItem;
            _item = item;

            // Every ordered theme UI item name is passed in, since the filter accepts all of them.
            var uiItems = UIThemeUtility.GetOrderedUIItemsQualifiedNames(this.ms.ThemeManager, gr => true);

            // Must run before EnableMembers and GetMemberCollection, which read the item's
            // design-time UI item strings.
            _item.InitializeDesignTime(uiItems);

            // First type of the parent's referenced property; null when the property is not found
            // or has no type, which hides PropertyName.
            _parentClassName = this.ms.FindPropertyByName(_parentItem.ClassName, _parentItem.PropertyName)?.TypeInfo.FirstOrDefault();
            EnableMembers();
        }

        /// <summary>
        /// Enable memebers
        /// </summary>
        private void EnableMembers()
        {
            // Each query editor is shown only for its own item Type.
            this.SetMemberVisible("SqlValue_Design", _item.Type == TorlafenWidgetItemType.NativeQuery);
            this.SetMemberVisible("AqlValue_Design", _item.Type == TorlafenWidgetItemType.BriritorQuery);
            bool enabled = _item.Type == TorlafenWidgetItemType.ClassProperty && !string.IsNullOrWhiteSpace(_parentClassName);
            SetMemberVisible("PropertyName", enabled);
            bool isIcon = _item.MappingType == TorlafenWidgetItemMappingType.Icon;
            // This setting is overridden at the end, where Value ends up shown exactly when the
            // mapping is not Color.
            this.SetMemberVisible("Value", !isIcon && _item.Type == TorlafenWidgetItemType.StaticValue);
            bool uiThemeItemsEnabled = _item.Type == TorlafenWidgetItemType.ClassProperty
                && "Indicator".Equals(_parentClassName) && "SemanticValue".Equals(_item.PropertyName)
                && _uiThemeRelatedMappingTypes.Contains(_item.MappingType);
            // && binds tighter than ||, so the row shows for a non-icon static value or for a
            // Color mapping of Indicator SemanticValue.
            this.SetMemberVisible("UIItem_DesignTime", !isIcon && _item.Type == TorlafenWidgetItemType.StaticValue || uiThemeItemsEnabled);
            var iconEnabled = isIcon && _item.Type == TorlafenWidgetItemType.StaticValue;
            this.SetMemberVisible("Icon_Design", iconEnabled);
            var colorEnabled = _item.MappingType == TorlafenWidgetItemMappingType.Color;
            this.SetMemberVisible("Color_DesignTime", colorEnabled);
            this.SetMemberVisible("Value", !colorEnabled);
        }

        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            bool retOk = base.ChangeMember(md, aVal);
            if (retOk)
            {
                if (md.Name == "Type")
                {
                    // Changing Type clears the old Value, since a value for one type is not
                    // meaningful for another.
                    _item.Value = string.Empty;
                    EnableMembers();
                    // Refresh is needed so rows shown or hidden by EnableMembers appear.
                    grid.Refresh();
                    return retOk;
                }
                else if (md.Name == "PropertyName")
                {
                    EnableMembers();
                    grid.Refresh();
                    return retOk;
                }
                else if (md.Name == "MappingType")
                {
                    EnableMembers();
                    grid.Refresh();
                    return retOk;
                }
            }
            return retOk;
        }

        public override bool HasMemberCollection(TorlafenMemberDescriptor md)
            => _membersThatAreCollections.Contains(md.Name) || base.HasMemberCollection(md);

        public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
            => _membersThatAreExclusiveCollections.Contains(md.Name) || base.IsMemberCollectionExclusive(md);

        public override TypeConverter.StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == "PropertyName")
            {
                var prop = ms.FindPropertyByName(_parentItem.ClassName, _parentItem.PropertyName);
                // Only a reference property with at least one type can list target properties;
                // otherwise the list is empty.
                if (prop == null || !prop.IsReference() || prop.TypeInfo.Count == 0)
                {
                    return new TypeConverter.StandardValuesCollection(Array.Empty<string>());
                }

                IEnumerable<string> GetPropNames(string mappedClassName)
                {
                    // IndicatorType gets two indicator entries and MeasurementUnit ahead of its
                    // own properties; a class property named MeasurementUnit would then show
                    // twice.
                    if (mappedClassName == "IndicatorType")
                    {
                        yield return TorlafenWidgetItem.IndicatorValueWithClassName;
                        yield return TorlafenWidgetItem.IndicatorSemanticValueWithClassName;
                        yield return "MeasurementUnit";
                    }

                    foreach (var property in ms.GetClassProperties(mappedClassName))
                    {
                        // Reference properties are left out, so only direct values can be mapped.
                        if (!property.IsReference())
                        {
                            yield return property.Name;
                        }
                    }
                }

                // A leading empty entry lets the mapping be cleared; for example, the choices are
                // "", then the target's non-reference property names.
                return new TypeConverter.StandardValuesCollection(string.Empty.ToEnumerable()
                    .Concat(GetPropNames(prop.TypeInfo[0])).ToArray());
            }
            else if (md.Name == "UIItem_DesignTime")
            {
                return new TypeConverter.StandardValuesCollection(string.Empty.ToEnumerable()
                    .Concat(_item.UIItemsDesignTimeCollectionStrings).ToArray());
            }
            return base.GetMemberCollection(md);
        }
        
    }
}
