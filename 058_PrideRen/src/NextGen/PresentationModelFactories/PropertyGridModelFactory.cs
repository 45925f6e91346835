/*
 * Turns a property grid presentation object into the response model a client renders: toolbar
 * buttons, the property rows, and inline editors for the rows the user may change. Create checks
 * the presentation object, then passes the selected object's descriptor to CreatePropertyItems.
 * That method groups or sorts the visible members and hands each to CreatePropertyItem, which
 * picks a row type from the value, decides editability and calls CreateInlineEditor for editable
 * rows. CreateInlineEditor dispatches to member or method editor builders.
 * CreateCurrentEditorResponse reuses the member editor path to rebuild just the editor of the
 * member being edited. Values are read through the grid's GetPropertyValue, and many display
 * strings are passed through CleanInvalidXmlChars.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using MibeNor.Model.Common;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.PropertyGrid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace PrideRen.NextGen.PresentationModelFactories
{
    /// <summary>
    /// Builds the full grid model in Create and single-editor responses in
    /// CreateCurrentEditorResponse; icon and system image paths come from the injected runtime path
    /// manager.
    /// </summary>
    internal class PropertyGridModelFactory : Model.AlfaPresObjectModelFactory
    {
        /// <summary>
        /// Resolves virtual paths for toolbar images, the empty-icon image and gallery icons, so
        /// the model carries paths rather than image data.
        /// </summary>
        private readonly IRuntimePathManager _runtimePathManager;

        public PropertyGridModelFactory(IAlfaPresentationManagerAccessor aPmAccessor,
            PresentationObjectToolbarModelFactory toolbarFactory, PresentationObjectCaptionbarModelFactory captionbarFactory,
            IRuntimePathManager runtimePathManager)
            : base(aPmAccessor, toolbarFactory, captionbarFactory)
        {
            _runtimePathManager = runtimePathManager;
        }

        /// <summary>
        /// Lazily yields the top-level rows for a descriptor; the caller materialises it with
        /// ToArray, so nothing is read from the grid until then.
        /// </summary>
        private IEnumerable<PropertyGridPropertyItemBase> CreatePropertyItems(IAlfaObjDescriptor objDescr, AlfaPresentationPropertyGrid poPropGrid)
        {
            // A flat, name-sorted list is produced only for a descriptor that has a parent while
            // the grid is in alphabetical view; a root descriptor takes the category path below
            // even in alphabetical view.
            if (objDescr.Parent != null && poPropGrid.ViewType == AlfaPresentationPropertyGrid.ViewTypes.Alphabetical)
            {
                foreach (var item in GetOrderedMemberDescriptors(objDescr).Select(descr => CreatePropertyItem(descr, poPropGrid)))
                {
                    yield return item;
                }
            }
            else
            {
                // Expansion state is kept separately for the method content and the member
                // content, so each tab remembers which categories are open.
                var expanded = poPropGrid.ContentType == AlfaPresentationPropertyGrid.ContentTypes.Methods ? objDescr.MethodCategories : objDescr.MemberCategories;
                // Visible members are grouped by category, with blank or whitespace-only
                // categories merged into one empty-key group.
                var result = from descr in objDescr.Members.Cast<AlfaObjPropDescriptor>().Where(descr => descr.Visible)
                             group descr by string.IsNullOrWhiteSpace(descr.Category) ? string.Empty : descr.Category into g
                             orderby (g.Key != string.Empty ? 1 : 0) descending, g.Key
                             select g;
                // The stable OrderBy moves the empty-key group last while keeping the alphabetical
                // order of named groups; for example categories "Layout", "" and "Data" come out
                // as "Data", "Layout", "".
                foreach (var item in result.OrderBy(gr => string.IsNullOrEmpty(gr.Key) ? 1 : 0))
                {
                    var cat = item.Key;
                    // Each category becomes a header row at level -1 holding its member rows as
                    // children.
                    yield return new PropertyGridPropertyItemBase
                    {
                        IsCategory = true,
                        Caption = cat.CleanInvalidXmlChars(),
                        Level = -1,
                        IsExpanded = expanded[cat],
                        Items = item.Select(descr => CreatePropertyItem(descr, poPropGrid)).ToArray()
                    };
                }
            }
        }

        /// <summary>
        /// Only member descriptors can use an external editor; method descriptors always yield
        /// false here.
        /// </summary>
        private static bool IsExternalEditor(AlfaObjPropDescriptor pd)
            => pd is AlfaMemberDescriptor memberDescriptor && _extEditorTypes.Contains(memberDescriptor.MemberAttribute.DesignEditorType);

        /// <summary>
        /// Design editor types whose values are edited in a separate tool or dialog instead of an
        /// inline editor.
        /// </summary>
        private static readonly HashSet<AlfaPropGridEditorTypes> _extEditorTypes = new HashSet<AlfaPropGridEditorTypes>()
        {
            AlfaPropGridEditorTypes.OpenFileDialog,
            AlfaPropGridEditorTypes.DatasourceDefTool,
            AlfaPropGridEditorTypes.ControlsCollectionDefTool,
            AlfaPropGridEditorTypes.DTDatasourceDefTool,
            AlfaPropGridEditorTypes.SummaryValuesCollectionDefTool,
            AlfaPropGridEditorTypes.TransBlockDefTool,
            AlfaPropGridEditorTypes.TransBlockArrayDefTool,
            AlfaPropGridEditorTypes.TransBlockEndContextDefTool,
            AlfaPropGridEditorTypes.DatasourceDefSpec,
            AlfaPropGridEditorTypes.HttpClientFormFieldItemCollection,
            AlfaPropGridEditorTypes.ButtonBorders,
            AlfaPropGridEditorTypes.MultifieldValusCollectionDefTool,
            AlfaPropGridEditorTypes.TabStripCollectionDefTool
        };

        /// <summary>
        /// Design editor types whose rows show an icon; the same four types are the keys of the
        /// icon type map below.
        /// </summary>
        private static readonly List<AlfaPropGridEditorTypes> _iconEditorTypes = new List<AlfaPropGridEditorTypes>()
        {
            AlfaPropGridEditorTypes.IconSelector,
            AlfaPropGridEditorTypes.ButtonIcon,
            AlfaPropGridEditorTypes.SelectIconDlg,
            AlfaPropGridEditorTypes.SelectLargeIconDlg
        };

        /// <summary>
        /// Chooses which icon gallery a picker lists and which size path is built for the selected
        /// icon.
        /// </summary>
        private static readonly Dictionary<AlfaPropGridEditorTypes, AlfaIconType> _iconEditorTypeToIconTypeMap = new Dictionary<AlfaPropGridEditorTypes, AlfaIconType>()
        {
            [AlfaPropGridEditorTypes.SelectLargeIconDlg] = AlfaIconType.Large,
            [AlfaPropGridEditorTypes.SelectIconDlg] = AlfaIconType.Small,
            [AlfaPropGridEditorTypes.IconSelector] = AlfaIconType.IconBox,
            [AlfaPropGridEditorTypes.ButtonIcon] = AlfaIconType.IconBox18
        };

        /// <summary>
        /// Property types that get either an allowed-values chooser or a plain text input in
        /// CreateGenericPropertyEditor.
        /// </summary>
        private static readonly Type[] _nonSpecificEditorTypes = new[] { typeof(string), typeof(float), typeof(double), typeof(int) };

        /// <summary>
        /// Builds one row: picks a row type from the descriptor kind and the runtime value, then
        /// sets editability, inline editor, nesting level, caption and description.
        /// </summary>
        private PropertyGridPropertyItemBase CreatePropertyItem(AlfaObjPropDescriptor pd, AlfaPresentationPropertyGrid poPropGrid)
        {
            // These flags are computed once up front because the editability rules and the inline
            // editor check below test them together.
            bool isMemberEditable = pd.IsEditable;
            bool isEnumMember = pd.PropertyType.BaseType == typeof(Enum);
            // The casts are guarded by the type tests, so method descriptors get false for both
            // collection and converter flags.
            bool hasCollection = pd is AlfaMemberDescriptor && pd.Owner.HasMemberCollection((AlfaMemberDescriptor)pd);
            bool hasCustomConverter = pd is AlfaMemberDescriptor && ((AlfaMemberDescriptor)pd).MemberAttribute.HasConverter;
            bool isEmbededObject = pd.Data is AlfaObjDescriptor;
            bool isExternalEditor = IsExternalEditor(pd);
            string instanceId = pd.Id;
            PropertyGridPropertyItemBase result;
            // Bool-typed properties take their editability straight from the descriptor and skip
            // the rule chain that other members go through.
            if (typeof(bool) == pd.PropertyType)
            {
                result = new PropertyGridPropertyItemBool()
                {
                    Value = (bool)poPropGrid.GetPropertyValue(pd),
                    Id = instanceId,
                    IsEditable = pd.IsEditable
                };
            }
            else if (pd is AlfaMethodDescriptor)
            {
                // Method rows show the bound value as text.
                var poMethodPropertyData = poPropGrid.GetPropertyValue(pd).ToString().CleanInvalidXmlChars();
                result = new PropertyGridPropertyItemGeneric
                {
                    Value = poMethodPropertyData,
                    Id = instanceId,
                };
            }
            else
            {
                // Every descriptor that is neither bool-typed nor a method descriptor is treated
                // as a member descriptor here.
                var designEditorType = ((AlfaMemberDescriptor)pd).MemberAttribute.DesignEditorType;
                if (_iconEditorTypes.Contains(designEditorType))
                {
                    // With the present tables every icon editor type has a mapping, so the IconBox
                    // fallback applies only to a type added to the list but not to the map.
                    if (!_iconEditorTypeToIconTypeMap.TryGetValue(designEditorType, out var iconType))
                    {
                        iconType = AlfaIconType.IconBox;
                    }
                    var iconName = (string)poPropGrid.GetPropertyValue(pd);
                    // An icon name the icon manager cannot resolve gives an icon row with no
                    // value, so no broken image path is sent.
                    if (pm.ModelSource.IconManager.GetIcon(iconName, iconType) == null)
                    {
                        result = new PropertyGridPropertyItemIcon
                        {
                            Id = instanceId,
                        };
                    }
                    else
                    {
                        // The third value of the icon entry is left empty for a single displayed
                        // icon.
                        result = new PropertyGridPropertyItemIcon
                        {
                            Value = new PropertyGridIconPropertyValue(iconName.CleanInvalidXmlChars(), _runtimePathManager.GetGalleryIconVirtualPath(iconName, iconType), string.Empty),
                            Id = instanceId
                        };
                    }
                }
                else
                {
                    var value = poPropGrid.GetPropertyValue(pd);
                    // Type patterns pick the row kind from the runtime value, so a property
                    // declared as object still renders a color or date row.
                    switch (value)
                    {
                        case Color color:
                            // ColorTranslator gives a named color by name and other colors as hex,
                            // so a color built from ARGB 255,0,0 gives "#FF0000".
                            result = new PropertyGridPropertyItemColor
                            {
                                Value = ColorTranslator.ToHtml(color),
                                Id = instanceId
                            };
                            break;

                        case DateTime timeValue:
                            // An unset date (MinValue) is shown as the current date rather than
                            // year one.
                            if (timeValue == DateTime.MinValue)
                                timeValue = DateTime.Now;
                            result = new PropertyGridPropertyItemDateTime
                            {
                                Value = timeValue,
                                DisplayValue = timeValue.ToShortDateString(),
                                Id = instanceId
                            };
                            break;

                        case ICollection collectionValue:
                            var valueType = value.GetType();
                            // The collection's own ToString is trusted only when the runtime type
                            // declares a public parameterless override itself; an inherited one,
                            // such as the default type name, is replaced by the translated word
                            // "Collection".
                            var hasToString = valueType.GetMethod("ToString", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null) is { } toStringMethod
                                && toStringMethod.DeclaringType == valueType;
                            var displayValue = hasToString ? value.ToString().CleanInvalidXmlChars() : Tr.Translate("Collection");
                            // Collections are always flagged for an external editor, whatever the
                            // descriptor's design editor type.
                            result = new PropertyGridPropertyItemGeneric
                            {
                                Value = displayValue,
                                Id = instanceId,
                                IsExternalEditor = true
                            };
                            break;

                        case bool boolValue:
                            result = new PropertyGridPropertyItemBool
                            {
                                Value = boolValue,
                                Id = instanceId,
                            };
                            break;

                        default:
                            // A null value also reaches this default case, so the value must be
                            // non-null here for ToString to succeed.
                            result = new PropertyGridPropertyItemGeneric
                            {
                                Value = value.ToString().CleanInvalidXmlChars(),
                                Id = instanceId,
                                IsExternalEditor = isExternalEditor
                            };
                            break;
                    }
                }
                // The first matching rule sets editability. An embedded object without an external
                // editor is read-only; an external editor needs only IsEditable, and a custom
                // converter needs only IsEnabled.
                if (isEmbededObject && !isExternalEditor)
                {
                    result.IsReadOnly = true;
                }
                else if (isExternalEditor && pd.IsEditable)
                {
                    result.IsEditable = true;
                }
                else if (hasCustomConverter && pd.IsEnabled)
                {
                    result.IsEditable = true;
                }
                else if (!pd.IsReadOnly && isMemberEditable && pd.IsEnabled)
                {
                    result.IsEditable = true;
                }
                else if ((hasCollection || isEnumMember) && isMemberEditable && pd.IsEnabled)
                {
                    result.IsEditable = true;
                }
                else
                {
                    result.IsReadOnly = true;
                }
            }
            // Rows edited in an external tool or expanded as nested objects get no inline editor.
            if (result.IsEditable == true && !isExternalEditor && !isEmbededObject)
            {
                CreateInlineEditor(result, pd, poPropGrid);
            }
            if (isEmbededObject)
            {
                result.IsExpanded = pd.IsExpanded;
                CreatePropertyItems((IAlfaObjDescriptor)pd.Data, poPropGrid);
            }
            // Level, caption and description are set after every branch so all row types carry
            // them; member rows take the nesting level of their owning descriptor.
            result.Level = pd.Owner.Level;
            result.Caption = pd.DisplayName;
            result.Description = pd.Description;
            return result;
        }

        /// <summary>
        /// Attaches the editor built for the descriptor kind; a null editor from the builders
        /// leaves the row without an inline editor.
        /// </summary>
        private void CreateInlineEditor(PropertyGridPropertyItemBase result, AlfaObjPropDescriptor pd, AlfaPresentationPropertyGrid poPropGrid)
        {
            PropertyGridInlineEditorModel editor;
            if (pd is AlfaMemberDescriptor memberDescriptor)
            {
                editor = CreateMemberInlineEditor(memberDescriptor, poPropGrid);
            }
            else
            {
                editor = CreateMethodInlineEditor((AlfaMethodDescriptor)pd, poPropGrid);
            }
            result.InlineEditor = editor;
        }

        private PropertyGridInlineEditorModel CreateMemberInlineEditor(AlfaMemberDescriptor md, AlfaPresentationPropertyGrid poPropGrid)
        {
            AlfaDMemberAttribute memberAttribute = md.MemberAttribute;
            // Once a specific design editor type is set, only fonts, byte enums and icons get a
            // picker. Any other type returns null, even for enum or string properties, so the enum
            // and generic fallbacks below apply only to None.
            if (memberAttribute.DesignEditorType != AlfaPropGridEditorTypes.None)
            {
                switch (memberAttribute.DesignEditorType)
                {
                    case AlfaPropGridEditorTypes.FontNameEditor:
                        return CreateFontsSelect(md, poPropGrid);

                    case AlfaPropGridEditorTypes.ByteEnumEditor:
                        return CreateByteEnumSelect(md, poPropGrid);

                    case AlfaPropGridEditorTypes.IconSelector:
                    case AlfaPropGridEditorTypes.ButtonIcon:
                    case AlfaPropGridEditorTypes.SelectIconDlg:
                    case AlfaPropGridEditorTypes.SelectLargeIconDlg:
                        return CreateIconsSelect(md, poPropGrid);
                }
                return null;
            }
            // An enum type's base type is System.Enum, so this sends enum properties to the
            // chooser built from enum names or allowed values.
            if (md.PropertyType.BaseType == typeof(Enum))
            {
                return CreateEnumSelect(md, poPropGrid);
            }
            return CreateGenericPropertyEditor(md, poPropGrid);
        }

        /// <summary>
        /// Lists every available font and preselects the current font name when it is found by an
        /// exact, case-sensitive match; otherwise nothing is preselected.
        /// </summary>
        private PropertyGridInlineEditorModel CreateFontsSelect(AlfaMemberDescriptor md, AlfaPresentationPropertyGrid poPropGrid)
        {
            var items = AlfaObjDescriptor.GetAvailableFonts().ToArray();
            var fontName = (string)poPropGrid.GetPropertyValue(md);
            var selectedIndex = Array.IndexOf(items, fontName);
            return new PropertyGridItemChooserModel()
            {
                Items = items,
                SelectedIndices = selectedIndex >= 0 ? new int[] { selectedIndex } : null
            };
        }

        /// <summary>
        /// Builds a multi-select chooser for flag values, selecting each item whose bits are set in
        /// the current value.
        /// </summary>
        private PropertyGridInlineEditorModel CreateByteEnumSelect(AlfaMemberDescriptor md, AlfaPresentationPropertyGrid poPropGrid)
        {
            var value = poPropGrid.GetPropertyValue(md);
            var type = value.GetType();
            // Enum types marked this way hide their zero member from the list.
            var ignoreZeroMember = AlfaPresentationPropertyGrid.IsIgnoreZeroMemberEnum(type);
            // For a byte value each listed member is selected when it shares any bit with the
            // value; for example value 5 selects members worth 1 and 4 but not 2.
            if (value is byte byteValue)
            {
                var bytes = Enum.GetValues(type);
                var names = Enum.GetNames(type);
                var itemsList = new List<string>();
                var selectedItems = new List<int>();
                for (int i = 0; i < names.Length - 1; i++)
                {
                    var byteValueItem = (byte)bytes.GetValue(i);
                    if (byteValueItem == 0 && ignoreZeroMember)
                        continue;
                    itemsList.Add(names[i]);
                    if ((byteValueItem & byteValue) != 0)
                    {
                        selectedItems.Add(i);
                    }
                }
                return new PropertyGridItemChooserModel()
                {
                    Items = itemsList,
                    SelectedIndices = selectedItems,
                    IsMultiselect = true
                };
            }
            // For an enum value the zero member is selected only when the value is zero; otherwise
            // each nonzero member whose bits are all set is selected.
            if (value is Enum enumValue)
            {
                var zeroMember = (Enum)Enum.ToObject(type, 0);
                var isZeroValue = enumValue.Equals(zeroMember);
                var enums = Enum.GetValues(type);
                var names = Enum.GetNames(type);
                var itemsList = new List<string>();
                var selectedItems = new List<int>();
                for (int i = 0; i < names.Length; i++)
                {
                    var enumValueItem = (Enum)enums.GetValue(i);
                    if (enumValueItem.Equals(zeroMember) && ignoreZeroMember)
                        continue;
                    itemsList.Add(names[i]);
                    if (isZeroValue)
                    {
                        if (enumValueItem.Equals(zeroMember))
                        {
                            selectedItems.Add(i);
                        }
                    }
                    else
                    {
                        // HasFlag needs every bit of the member, so with A=1, B=2 and AB=3, the
                        // value A|B selects A, B and AB, while the value A selects only A.
                        if (!enumValueItem.Equals(zeroMember) && enumValue.HasFlag(enumValueItem))
                        {
                            selectedItems.Add(i);
                        }
                    }
                }
                return new PropertyGridItemChooserModel()
                {
                    Items = itemsList,
                    SelectedIndices = selectedItems,
                    IsMultiselect = true
                };
            }
            // A value that is neither byte nor enum gives an empty chooser.
            return new PropertyGridItemChooserModel();
        }

        /// <summary>
        /// Builds an icon picker for the gallery matching the editor type, with an empty entry
        /// ahead of the gallery icons.
        /// </summary>
        private PropertyGridInlineEditorModel CreateIconsSelect(AlfaMemberDescriptor md, AlfaPresentationPropertyGrid poPropGrid)
        {
            if (!_iconEditorTypeToIconTypeMap.TryGetValue(md.MemberAttribute.DesignEditorType, out var iconType))
            {
                iconType = AlfaIconType.IconBox;
            }
            // A null value is treated as an empty name, so only an icon named with an empty string
            // could match it.
            var currentIconName = (poPropGrid.GetPropertyValue(md) ?? string.Empty).ToString();
            var availableIcons = pm.ModelSource.IconManager.GetAllIcons(iconType);
            // The leading entry clears the icon; it uses the "nil.gif" system image and key "0",
            // and gallery entries take keys "1" onwards.
            var values = new List<PropertyGridIconPropertyValue>() 
            {
                new PropertyGridIconPropertyValue(string.Empty, _runtimePathManager.GetSystemIconVirtualPath("nil.gif"), "0")
            };
            int? selected = null;
            for (int i = 0; i < availableIcons.Count; i++)
            {
                var iconName = availableIcons[i].Name;
                // The first icon whose name equals the current value wins; selected stays null if
                // no gallery icon matches.
                if (selected == null && iconName == currentIconName)
                    selected = i;
                var item = new PropertyGridIconPropertyValue(iconName, _runtimePathManager.GetGalleryIconVirtualPath(iconName, iconType), (i + 1).ToString(CultureInfo.InvariantCulture));
                values.Add(item);
            }
            return new PropertyGridIconChooserModel()
            {
                Items = values,
                SelectedIndex = selected,
            };
        }

        /// <summary>
        /// Builds a single-select list for an enum member, comparing values as strings because the
        /// allowed values and the current value may be of different types.
        /// </summary>
        private PropertyGridInlineEditorModel CreateEnumSelect(AlfaMemberDescriptor md, AlfaPresentationPropertyGrid poPropGrid)
        {
            string poPropValue = (poPropGrid.GetPropertyValue(md) ?? string.Empty).ToString();
            int? selectedItemIndex = null;
            var poItems = new List<string>();
            // An owner-supplied allowed-values collection replaces the full enum value list, so
            // the choices can be narrowed per member.
            if (md.Owner.HasMemberCollection(md))
            {
                var allowedValues = md.Owner.GetMemberCollection(md);
                for (int i = 0; i < allowedValues.Count; i++)
                {
                    var value = allowedValues[i].ToString();
                    // Only the first matching entry is selected, so duplicate strings select the
                    // earliest one.
                    if (selectedItemIndex == null && value == poPropValue)
                        selectedItemIndex = i;
                    poItems.Add(value);
                }
            }
            else
            {
                var values = Enum.GetValues(md.PropertyType);
                for (int i = 0; i < values.Length; i++)
                {
                    var value = values.GetValue(i).ToString();
                    if (selectedItemIndex == null && value == poPropValue)
                        selectedItemIndex = i;
                    poItems.Add(value);
                }
            }
            return new PropertyGridItemChooserModel()
            {
                Items = poItems,
                SelectedIndices = selectedItemIndex != null ? new[] { selectedItemIndex.Value } : null
            };
        }

        /// <summary>
        /// Gives string, float, double and int members either a chooser or a text input, colors and
        /// dates a text input, and returns null for any other type so no inline editor is shown.
        /// </summary>
        private PropertyGridInlineEditorModel CreateGenericPropertyEditor(AlfaMemberDescriptor md, AlfaPresentationPropertyGrid poPropGrid)
        {
            if (_nonSpecificEditorTypes.Contains(md.PropertyType))
            {
                // With allowed values the member becomes a dropdown; AllowCustomValue lets the
                // user type a value outside the list when the grid reports an editable combobox.
                if (md.Owner.HasMemberCollection(md))
                {
                    var poPropValue = (poPropGrid.GetPropertyValue(md) ?? string.Empty).ToString();
                    var poItems = new List<string>();
                    int? selectedItemIndex = null;
                    var allowedValues = md.Owner.GetMemberCollection(md);
                    for (int i = 0; i < allowedValues.Count; i++)
                    {
                        var value = allowedValues[i].ToString();
                        if (selectedItemIndex == null && value == poPropValue)
                            selectedItemIndex = i;
                        poItems.Add(value);
                    }
                    return new PropertyGridItemChooserModel()
                    {
                        SelectedIndices = selectedItemIndex != null ? new[] { selectedItemIndex.Value } : null,
                        Items = poItems,
                        AllowCustomValue = poPropGrid.IsEditableCombobox(md),
                    };
                }
                // The text input is filled from the grid's CurrentEditedValue, not from the
                // member's stored value.
                var textValue = (poPropGrid.CurrentEditedValue ?? string.Empty).ToString().CleanInvalidXmlChars();
                return new PropertyGridInputEditorModel
                {
                    Value = textValue
                };
            }
            if (typeof(Color) == md.PropertyType)
            {
                // Colors are passed as HTML strings, matching the text shown in the color row.
                var colorValue = (Color)poPropGrid.GetPropertyValue(md);
                return new PropertyGridInputEditorModel
                {
                    Value = ColorTranslator.ToHtml(colorValue)
                };
            }
            if (typeof(DateTime) == md.PropertyType)
            {
                return new PropertyGridInputEditorModel
                {
                    Value = poPropGrid.GetPropertyValue(md)
                };
            }
            return null;
        }

        /// <summary>
        /// Builds the list of choices for a method row from the selected object's method
        /// collection; with no selected object there is no editor.
        /// </summary>
        private PropertyGridInlineEditorModel CreateMethodInlineEditor(AlfaMethodDescriptor memd, AlfaPresentationPropertyGrid poPropGrid)
        {
            var selectedObject = poPropGrid.SelectedObject;
            if (selectedObject == null)
                return null;
            var poPropVal = (poPropGrid.GetPropertyValue(memd) ?? string.Empty).ToString();
            var methodItems = new List<string>();
            int? selectedItemIndex = null;
            // The selected object must be an AlfaObjDescriptor for this cast to succeed.
            var allowedValues = ((AlfaObjDescriptor)selectedObject).GetMethodCollection(memd);
            for (int i = 0; i < allowedValues.Count; i++)
            {
                var value = allowedValues[i];
                methodItems.Add(value);
                if (selectedItemIndex == null && value == poPropVal)
                    selectedItemIndex = i;
            }
            // IsMultiselect follows the grid's editable combobox setting for this method.
            return new PropertyGridItemChooserModel()
            {
                Items = methodItems,
                SelectedIndices = selectedItemIndex != null ? new[] { selectedItemIndex.Value } : null,
                IsMultiselect = poPropGrid.IsEditableCombobox(memd)
            };
        }

        /// <summary>
        /// Visible members with the one named "Name" first, then the rest by display name.
        /// </summary>
        private IEnumerable<AlfaObjPropDescriptor> GetOrderedMemberDescriptors(IAlfaObjDescriptor baseDescr)
            => from descr in baseDescr.Members.Cast<AlfaObjPropDescriptor>().Where(d => d.Visible)
               orderby ("Name".Equals(descr.Name)) ? 0 : 1, descr.DisplayName
               select descr;

        /// <summary>
        /// Builds the whole grid model: toolbar buttons, category and embedded-property arrow
        /// images, and the property rows of the selected object.
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            // Only a property grid presentation object is accepted; the exception names the actual
            // type, or "null", to help trace a mismatched registration.
            if (aControl.PresentationObject is not AlfaPresentationPropertyGrid poPropGrid)
            {
                var typeInfo = aControl.PresentationObject == null ? "null" : "of type " + aControl.PresentationObject.GetType().FullName;
                throw new InvalidOperationException(nameof(PropertyGridModelFactory) + " has been called with incorrect PresentationObject " + typeInfo);
            }
            // Any view other than alphabetical renders as the category view, and the toggle button
            // offers the opposite view.
            var renderTabView = poPropGrid.ViewType == AlfaPresentationPropertyGrid.ViewTypes.Alphabetical ? false : true;
            string swViewIconRelPath;
            string swViewText;
            if (renderTabView)
            {
                swViewIconRelPath = _runtimePathManager.GetSystemIconVirtualPath("pg_toolbtn_alpha.gif");
                swViewText = Tr.Translate("Switch to Sorted View");
            }
            else
            {
                swViewIconRelPath = _runtimePathManager.GetSystemIconVirtualPath("pg_toolbtn_cat.gif");
                swViewText = Tr.Translate("Switch to Categories");
            }
            string swConIconRelPath;
            string swConText;
            // The content switch button exists only when the grid has a method tab, and it offers
            // the content not being shown.
            if (poPropGrid.HasMethodTab)
            {
                if (poPropGrid.ContentType == AlfaPresentationPropertyGrid.ContentTypes.Methods)
                {
                    swConText = Tr.Translate("Switch to Properties");
                    swConIconRelPath = _runtimePathManager.GetSystemIconVirtualPath("pg_toolbtn_props.gif");
                }
                else
                {
                    swConText = Tr.Translate("Switch to Events");
                    swConIconRelPath = _runtimePathManager.GetSystemIconVirtualPath("pg_toolbtn_events.gif");
                }
            }
            else
            {
                swConIconRelPath = null;
                swConText = null;
            }
            string collapseIconRelPath = null;
            string collapseText = null;
            // Collapse All is offered only on the member content of a selected descriptor that
            // asks for the button.
            if (poPropGrid.ContentType == AlfaPresentationPropertyGrid.ContentTypes.Memebers &&
                poPropGrid.SelectedObject != null)
            {
                if (poPropGrid.SelectedObject is AlfaObjDescriptor descr && descr.HasCollapseButton)
                {
                    collapseIconRelPath = _runtimePathManager.GetSystemIconVirtualPath("pg_toolbtn_collapseall.png");
                    collapseText = Tr.Translate("Collapse All");
                }
            }
            var viewCurrent = new PropertyGridModel
            {
                IsContentOnly = poPropGrid.IsOneValueEditor,
                AllowToolbarRendering = poPropGrid.SelectedObject != null,
                SwitchViewIconRelPath = swViewIconRelPath,
                SwitchViewText = swViewText,
                SwitchContentIconRelPath = swConIconRelPath,
                SwitchContentText = swConText,
                CollapseAllIconRelPath = collapseIconRelPath,
                CollapseAllText = collapseText,
                CollapseCategoryIconRelPath = _runtimePathManager.GetSystemIconVirtualPath("pg_arrow_cat_open.gif"),
                ExpandCategoryIconRelPath = _runtimePathManager.GetSystemIconVirtualPath("pg_arrow_cat_closed.gif"),
                CollapseEmbedPropIconRelPath = _runtimePathManager.GetSystemIconVirtualPath("pg_arrow_open.gif"),
                ExpandEmbedPropIconRelPath = _runtimePathManager.GetSystemIconVirtualPath("pg_arrow_closed.gif"),
            };
            IAlfaObjDescriptor aoObjDescr;
            IList<PropertyGridPropertyItemBase> propItems = [];
            if ((aoObjDescr = (IAlfaObjDescriptor)poPropGrid.SelectedObject) != null)
            {
                // ToArray runs the lazy CreatePropertyItems enumeration here, so all rows and
                // their editors are built before the model is returned.
                propItems = CreatePropertyItems(aoObjDescr, poPropGrid).ToArray();
            }
            viewCurrent.Items = propItems;
            // Shared presentation object settings are applied after the grid-specific fields are
            // filled in.
            SetCommonPresentationObjectProperties(viewCurrent, aControl);
            return viewCurrent;
        }

        /// <summary>
        /// Rebuilds only the inline editor of the member being edited, so the client can replace
        /// one editor without redrawing the grid.
        /// </summary>
        public ResponseModelPart CreateCurrentEditorResponse(AlfaPresentationPropertyGrid propertyGrid)
        {
            var md = propertyGrid.CurrentMember;
            if (md == null)
                return null;
            var editor = CreateMemberInlineEditor(md, propertyGrid);
            // Returns null when the member's type or design editor has no inline editor, for
            // example a design editor type not handled in CreateMemberInlineEditor.
            if (editor == null)
                return null;
            return new PropertyGridCommandResponseModel
            {
                Editor = editor,
                ID = md.Id
            };
        }
    }
}
