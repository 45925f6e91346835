/*
 * Lets the property grid edit one mapped property of a widget item, showing only the rows that fit
 * the item's Type and MappingType. AlfaWidgetItemMappedPropertyDescriptor loads the UI-theme item
 * names and the class of the parent item's reference property once, in its constructor.
 * EnableMembers then sets row visibility from those values and the item's state. Each change of
 * Type, PropertyName or MappingType reruns EnableMembers and refreshes the grid.
 * GetMemberCollection builds the drop-down lists for PropertyName and UIItem_DesignTime, each led
 * by an empty entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using QuanoLix.Widgets;
using AlfaCore;
using AlfaCore.UIThemes;
using AlfaCore.UIThemes.Models;
using AlfaCore.Widget;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass(AlfaClassAttribute.DesignTemplate)]
    public class AlfaWidgetItemMappedPropertyTemplate
    {
        [AlfaDMember("Name", "Name", Group = "", IsEditable = false, IsReadOnly = true, EditInExpand = ExpandEditModes.ReadOnly)]  // LOC:PROPGRID
        public string name;         // LOC:PROPGRID

        [AlfaDMember("User Interface Item", "UIItem_DesignTime", Group = "", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true)]  // LOC:PROPGRID, LOC:PROPGRID_VALUE_ENUM
        public string uiItem;       // LOC:PROPGRID

        [AlfaDMember("Value", "Value", Group = "", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly)]  // LOC:PROPGRID
        public string value;      // LOC:PROPGRID

        /// <summary>
        /// Shares the label Value with the row above, but EnableMembers never shows both:
        /// Color_DesignTime appears for Color mappings, and Value appears only for other non-icon
        /// Common items.
        /// </summary>
        [AlfaDMember("Value", "Color_DesignTime", Group = "", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly)]
        public Color colorValue;

        [AlfaDMember("Type", "Type", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly)]  // LOC:PROPGRID
        public AlfaWidgetItemType type;   // LOC:PROPGRID

        [AlfaDMember("Mapping Type", "MappingType", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly)]  // LOC:PROPGRID
        public string mappingType; // LOC:PROPGRID

        [AlfaDMember("Briritor Query", "AqlValue_Design", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.AQLEditor)]  // LOC:PROPGRID, LOC:PROPGRID_WIN_VIEWQUERY
        public string aql;  // LOC:PROPGRID

        [AlfaDMember("Native Query", "SqlValue_Design", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.SQLEditor)]  // LOC:PROPGRID, LOC:PROPGRID_WIN_NATIVE_SQL
        public string sql;  // LOC:PROPGRID

        [AlfaDMember("Class Property", "PropertyName", Group = "", IsEditable = true, HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]  // LOC:PROPGRID, LOC:PROPGRID_VALUE_ENUM
        public string propName;

        [AlfaDMember("Icon", "Icon_Design", Group = "", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, IsEditable = false, HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector,
            EditorWin = "BellaTra.AlfaPropGridArbitraryIconSelector,BellaTra", Description = "Defines the icon.")]
        public string icon;       // LOC:PROPGRID
    }
    /// <summary>
    /// Widget Item Template
    /// </summary>
    [AlfaClass(AlfaClassAttribute.DesignTemplate)]
    public class AlfaWidgetItemTemplate : AlfaWidgetItemMappedPropertyTemplate
    {
        [AlfaDMember("Class", "ClassName", Group = "", IsEditable = true, HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]  // LOC:PROPGRID, LOC:PROPGRID_VALUE_ENUM
        public string className;
    }

    /// <summary>
    /// Widget Item Descritpro
    /// </summary>
    public class AlfaWidgetItemMappedPropertyDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Members that get a drop-down list; IconType is listed here but not in the exclusive list
        /// below.
        /// </summary>
        private static readonly string[] _membersThatAreCollections = new string[] {
            "PropertyName",
            "UIItem_DesignTime",
            "MappingType",
            "IconType"};
        private static readonly string[] _membersThatAreExclusiveCollections = new string[] {
            "PropertyName",
            "UIItem_DesignTime",
            "MappingType"};
        private readonly AlfaWidgetItem _parentItem;
        private readonly AlfaWidgetItemMappedProperty _item;
        /// <summary>
        /// Class named first in the parent property's TypeInfo, resolved once in the constructor.
        /// It is null when the property is not found or has no type info, and in that case the
        /// PropertyName row stays hidden.
        /// </summary>
        private readonly string _parentClassName;

        /// <summary>
        /// Mapping types for which an Indicator SemanticValue class-property mapping also shows the
        /// UI item row; the array holds only Color.
        /// </summary>
        private readonly AlfaWidgetItemMappingType[] _uiThemeRelatedMappingTypes = new[]
        {
            AlfaWidgetItemMappingType.Color
        };

        //-----------------------------
        /// <summary>
        /// Widget Descriptor
        /// </summary>
        public AlfaWidgetItemMappedPropertyDescriptor(IAlfaPropertyGrid aGrid, AlfaWidgetItem parentItem, AlfaWidgetItemMappedProperty item, IAlfaDesignLightInfo designInfo)
            : base(aGrid, item, "Torlafen Widget Item Mapped Property", "ZendeLin.AlfaWidgetItemMappedPropertyTemplate,ZendeLin", false, designInfo)
        {
            _parentItem = parentItem;
            _item = item;

            // The predicate accepts every group, so all UI item names are fetched and handed to
            // the item for its design-time list.
            var uiItems = UIThemeUtility.GetOrderedUIItemsQualifiedNames(this.ms.ThemeManager, gr => true);

            _item.InitializeDesignTime(uiItems);

            // Computed before EnableMembers because the PropertyName and UI item visibility rules
            // read it.
            _parentClassName = this.ms.FindPropertyByName(_parentItem.ClassName, _parentItem.PropertyName)?.TypeInfo.FirstOrDefault();
            EnableMembers();
        }

        /// <summary>
        /// Enable memebers
        /// </summary>
        private void EnableMembers()
        {
            this.SetMemberVisible("SqlValue_Design", _item.Type == AlfaWidgetItemType.SQL);
            this.SetMemberVisible("AqlValue_Design", _item.Type == AlfaWidgetItemType.AQL);
            bool enabled = _item.Type == AlfaWidgetItemType.ClassProperty && !string.IsNullOrWhiteSpace(_parentClassName);
            SetMemberVisible("PropertyName", enabled);
            bool isIcon = _item.MappingType == AlfaWidgetItemMappingType.IconURL;
            // UI item rows also show for a class-property mapping when the parent class is
            // Indicator, the mapped property is SemanticValue and the mapping type is in
            // _uiThemeRelatedMappingTypes.
            bool uiThemeItemsEnabled = _item.Type == AlfaWidgetItemType.ClassProperty
                && "Indicator".Equals(_parentClassName) && "SemanticValue".Equals(_item.PropertyName)
                && _uiThemeRelatedMappingTypes.Contains(_item.MappingType);
            // && binds tighter than ||, so this reads (not icon and Common) or
            // uiThemeItemsEnabled. For example, a ClassProperty item with a Color mapping on
            // Indicator.SemanticValue shows both this row and Color_DesignTime.
            this.SetMemberVisible("UIItem_DesignTime", !isIcon && _item.Type == AlfaWidgetItemType.Common || uiThemeItemsEnabled);
            var iconEnabled = isIcon && _item.Type == AlfaWidgetItemType.Common;
            this.SetMemberVisible("Icon_Design", iconEnabled);
            var colorEnabled = _item.MappingType == AlfaWidgetItemMappingType.Color;
            this.SetMemberVisible("Color_DesignTime", colorEnabled);
            this.SetMemberVisible("Value", !colorEnabled && !isIcon && _item.Type == AlfaWidgetItemType.Common);
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // Visibility is re-evaluated only after the base has accepted the change, so the rules
            // read the new value.
            bool retOk = base.ChangeMember(md, aVal);
            if (retOk)
            {
                if (md.Name == "Type")
                {
                    // Switching Type clears Value so that a value entered for the old type is not
                    // kept.
                    _item.Value = string.Empty;
                    EnableMembers();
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

        /// <summary>
        /// Returning true for the listed names gives them a value list from GetMemberCollection;
        /// other names fall back to the base answer.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
            => _membersThatAreCollections.Contains(md.Name) || base.HasMemberCollection(md);

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
            => _membersThatAreExclusiveCollections.Contains(md.Name) || base.IsMemberCollectionExclusive(md);

        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            // Builds the PropertyName list from the class that the parent item's property refers
            // to; a missing, non-reference or untyped property gives an empty list.
            if (md.Name == "PropertyName")
            {
                var prop = ms.FindPropertyByName(_parentItem.ClassName, _parentItem.PropertyName);
                if (prop == null || !prop.IsReference() || prop.TypeInfo.Count == 0)
                {
                    return new TypeConverter.StandardValuesCollection(Array.Empty<string>());
                }

                // Lazy iterator. For IndicatorType it first yields three special entries; then,
                // for any class, it yields only the non-reference properties, so reference
                // properties are never offered.
                IEnumerable<string> GetPropNames(string mappedClassName)
                {
                    if (mappedClassName == "IndicatorType")
                    {
                        yield return AlfaWidgetItem.IndicatorValueWithClassName;
                        yield return AlfaWidgetItem.IndicatorSemanticValueWithClassName;
                        yield return "MeasurementUnit";
                    }

                    foreach (var property in ms.GetClassProperties(mappedClassName))
                    {
                        if (!property.IsReference())
                        {
                            yield return property.Name;
                        }
                    }
                }

                // Example: for IndicatorType with non-reference properties P and Q, the list is an
                // empty string, the two Indicator constants, MeasurementUnit, then P and Q in the
                // order GetClassProperties returns them.
                return new TypeConverter.StandardValuesCollection(string.Empty.ToEnumerable()
                    .Concat(GetPropNames(prop.TypeInfo[0])).ToArray());
            }
            else if (md.Name == "UIItem_DesignTime")
            {
                // The list starts with an empty entry ahead of the item's design-time UI item
                // strings.
                return new TypeConverter.StandardValuesCollection(string.Empty.ToEnumerable()
                    .Concat(_item.UIItemsDesignTimeCollectionStrings).ToArray());
            }
            return base.GetMemberCollection(md);
        }
        
    }
}
