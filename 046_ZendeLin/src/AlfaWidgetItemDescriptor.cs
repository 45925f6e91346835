/*
 * Drives the property-grid editing of one widget item, choosing which members show from the item's
 * Type, MappingType, ClassName and PropertyName, and whether it has mapped properties. The
 * constructor fixes the group flag once, prepares the item's design-time UI item names, then runs
 * EnableMembers. ChangeMember checks new names, lets the base apply the edit, and after edits to
 * Type, ClassName, PropertyName or MappingType reruns EnableMembers and refreshes the grid.
 * Dropdowns are built for ClassName, PropertyName and UIItem_DesignTime, and the two converters
 * swap a translated class label and "CntxDataworkBenchCard" in both directions.
 */
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using System.Globalization;
using System.Linq;
using PrideRen;
using AlfaCore.Extensions;
using AlfaCore.UIThemes;
using AlfaCore.UIThemes.Models;
using QuanoLix.Utilities;

namespace ZendeLin
{
	public class AlfaWidgetItemDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// Mapping types for which an Indicator SemanticValue item shows the UI item picker; only
		/// UIItem qualifies.
		/// </summary>
		private readonly AlfaWidgetItemMappingType[] _uiThemeRelatedMappingTypes = new[]
		{
			AlfaWidgetItemMappingType.UIItem
		};

		private AlfaWidget widget;
		private AlfaWidgetItem item;

		// Indicates whether we consider this items as a group instead of an item in real meaning of the word
		private bool isGroupItem = false;
		/// <summary>
		/// Translated label offered in the ClassName dropdown in place of "CntxDataworkBenchCard";
		/// both converters compare against this exact string.
		/// </summary>
		private string DataWorkbenchConfigurationPseudoClassName = "<" + Tr.Translate("Data workbench card") + ">";
		public AlfaWidgetItemDescriptor (IAlfaPropertyGrid aGrid, AlfaWidget aWidget, AlfaWidgetItem anItem)
			: base(aGrid, anItem, "Briritor Widget Item", "ZendeLin.AlfaWidgetItemTemplate,ZendeLin", false, aWidget)
		{
			this.widget = aWidget;
			this.item = anItem;
			// Any mapped property makes this a group item, and the flag is not recomputed when
			// members change later.
			this.isGroupItem = item.MappedProperties.Any();

			this.bHasCollapseButton = true;
			// The predicate accepts every style group, so names from all of them are ordered and
			// passed in.
			item.InitializeDesignTime(UIThemeUtility.GetOrderedUIItemsQualifiedNames(ms.ThemeManager, (UIStyleGroup gr) => true));
			EnableMembers();
		}

		private static readonly string[] _propertiesHiddenForGroupItem = new[]
		{
			"AqlValue_Design",
			"SqlValue_Design",
			"UIItem_DesignTime",
			"Value",
			"Type",
			"MappingType",
			"Icon_Design"
		};

		/// <summary>
		/// IconType has a dropdown but is not in the exclusive list, so its exclusivity is left to
		/// the base.
		/// </summary>
		private static readonly string[] _membersThatAreCollections = new[]
		{
			"ClassName",
			"PropertyName",
			"UIItem_DesignTime",
			"MappingType",
			"IconType"
		};

		public override AlfaIcon GetIcon(string aName)
		{
			AlfaIconType type = item.IconType;
			// An Unknown icon type yields no icon rather than a lookup.
			if (type == AlfaIconType.Unknown)
			{
				return null;
			}
			else
			{
				return ms.IconManager.GetIcon(aName, type);
			}
		}

		private static readonly string[] _membersThatAreExclusiveCollections = new[]
		{
			"ClassName",
			"PropertyName",
			"UIItem_DesignTime",
			"MappingType"
		};

		private void EnableMembers()
		{
			if (isGroupItem)
			{
				SetMemberVisible("ClassName", true);
				// Color_DesignTime is not in the hidden list, so its visibility is not changed for
				// group items.
				SetMemberVisible(_propertiesHiddenForGroupItem, false);
			}
			else
			{
				// All group-hidden members are shown first, then the calls below narrow them; Type
				// and MappingType stay visible.
				SetMemberVisible(_propertiesHiddenForGroupItem, true);
				SetMemberVisible("AqlValue_Design", item.Type == AlfaWidgetItemType.AQL);
				SetMemberVisible("SqlValue_Design", item.Type == AlfaWidgetItemType.SQL);
				SetMemberVisible("ClassName", item.Type == AlfaWidgetItemType.ClassProperty);
				var isPropertyName = item.Type == AlfaWidgetItemType.ClassProperty && !string.IsNullOrWhiteSpace(item.ClassName);
				SetMemberVisible("PropertyName", isPropertyName);

				var isBinaryMapping = item.MappingType == AlfaWidgetItemMappingType.Diagram;

				// E.g. Type ClassProperty, ClassName "Indicator", PropertyName "SemanticValue",
				// MappingType UIItem makes this true, so the UI item picker shows despite the type
				// not being Common.
				var isIndicatorSemanticValue = item.Type == AlfaWidgetItemType.ClassProperty &&
											   "Indicator".Equals(item.ClassName) &&
											   "SemanticValue".Equals(item.PropertyName) &&
											   _uiThemeRelatedMappingTypes.Contains(item.MappingType);
				SetMemberVisible("UIItem_DesignTime",
								 (!isBinaryMapping && item.Type == AlfaWidgetItemType.Common) ||
								 isIndicatorSemanticValue);

				// A Common item with a Diagram mapping shows the icon picker instead of the UI
				// item picker.
				bool iconMapping = isBinaryMapping && (item.Type == AlfaWidgetItemType.Common);
				this.SetMemberVisible("Icon_Design", iconMapping);

				bool colorMapping = item.MappingType == AlfaWidgetItemMappingType.Color;
				this.SetMemberVisible("Color_DesignTime", colorMapping);
				// Value is shown only for a Common item that has neither a Diagram nor a Color
				// mapping.
				this.SetMemberVisible("Value", !colorMapping && !isBinaryMapping && item.Type == AlfaWidgetItemType.Common);

			}
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if (md.Name == "Name")
			{
				// Rejects a name already found among the widgets before the base applies anything.
				MMDesignUtils.CheckName((string)aVal, false, 128);
				if (ms.ViewManager.Widgets.FindByName((string)aVal) != null)
				{
					throw new System.Exception(Tr.Translate("Name already used or reserved."));
				}
			}

			var retVal = base.ChangeMember(md, aVal);

			if (retVal)
			{
				if (md.Name == "Type")
				{
					// A type change clears Value before visibility is recomputed.
					item.Value = "";
					EnableMembers();
					grid.Refresh();
					return retVal;
				}
				else if (md.Name == "ClassName")
				{
					// The property list depends on the class, so both Value and PropertyName are
					// reset.
					item.Value = "";
					item.PropertyName = string.Empty;
					EnableMembers();
					grid.Refresh();
					return retVal;
				}
				else if (md.Name == "PropertyName")
				{
					EnableMembers();
					grid.Refresh();
					return retVal;
				}
				else if (md.Name == "MappingType")
				{
					// Unlike the other branches this one reaches the final return.
					EnableMembers();
					grid.Refresh();
				}
			}
			return retVal;
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			return _membersThatAreCollections.Contains(md.Name) || base.HasMemberCollection(md);
		}

		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			return _membersThatAreExclusiveCollections.Contains(md.Name) || base.IsMemberCollectionExclusive(md);
		}

		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			switch (md.Name)
			{
				case "ClassName":
					{
						var classNames = ms.GetAllClassNames(false, this.IsDesignLight, true, false);
						// Order is empty entry, then the pseudo class label, then the class names.
						return new StandardValuesCollection(Enumerable.Empty<string>()
														            .Append(string.Empty)
														            .Append(DataWorkbenchConfigurationPseudoClassName)
														            .Concat(classNames)
														            .ToArray());
					}

				case "PropertyName":
					{
						var options = new AlfaStrArray();
						// Static properties are skipped; group items list only reference
						// properties, other items list non-reference ones plus two reference
						// properties allowed by class name.
						foreach (AlfaProperty prop in ms.GetClassProperties(item.ClassName))
						{
							if (!prop.IsStatic)
							{
								var isAnAssociation = prop.IsReference();
								if (isGroupItem)
								{
									if (isAnAssociation)
									{
										options.Add(prop.Name);
									}
								}
								else
								{
									if (!isAnAssociation)
									{
										options.Add(prop.Name);
									}
									else if (item.ClassName == "IndicatorType" && prop.Name == "MeasurementUnit")
                                    {
										options.Add("MeasurementUnit");
                                    }
									else if (item.ClassName == "CntxDataworkBenchCard" && prop.Name == "Unit")
									{
										options.Add("Unit");
									}
								}
							}
						}

						if (item.ClassName == "Indicator")
						{
							// Extra entry that is not a property of the class.
							options.Add("<Threshold Caption>");
						}

						// Empty choice goes first, after all names are collected.
						options.Insert(0, "");
						return new StandardValuesCollection(options);
					}

				case "UIItem_DesignTime":
					return new StandardValuesCollection(EnumerableExtensions.ToEnumerable(string.Empty)
															               .Concat(item.UIItemsDesignTimeCollectionStrings)
															               .ToArray());
				default:
					return base.GetMemberCollection(md);
			}
		}

		public override object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val)
		{
			// Maps the pseudo label back to "CntxDataworkBenchCard"; other strings pass through,
			// and non-strings or other members go to the base.
			if (md.Name == "ClassName")
			{
				if (val is string st)
				{
					if (st == DataWorkbenchConfigurationPseudoClassName)
					{
						return "CntxDataworkBenchCard";
					}
					return st;
				}
			}
			return base.ConvertMemberFrom(md, ci, val);
		}

		public override object ConvertMemberTo(AlfaMemberDescriptor md, CultureInfo ci, object val, System.Type aType)
		{
			// Reverse of ConvertMemberFrom: "CntxDataworkBenchCard" is shown as the translated
			// label.
			if (md.Name == "ClassName")
			{
				if (val is string st)
				{
					if (st == "CntxDataworkBenchCard")
					{
						return DataWorkbenchConfigurationPseudoClassName;
					}
					else
					{
						return st;
					}
				}
			}
			return base.ConvertMemberTo(md, ci, val, aType);
		}
	}
}
