/*
 * Picks the model factory for a control and resolves it from the service provider. The control's
 * Type is first looked up in a static map from type name to factory type. Types missing from the
 * map go through a switch: presentation and edit controls are handed to their own creators, a few
 * types choose between two factories by SubType or a flag, and anything else falls back to
 * NotImplementedModelFactory. Every factory type named here must be registered with the container,
 * since GetRequiredService throws when a service is missing.
 */
using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.NextGen.PresentationModelFactories.EventNotificationsFactories;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace PrideRen.Model
{
    public class AlfaControlModelFactoryCreator { 

        /// <summary>
        /// Source of every factory instance returned from the map and from the switch.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly AlfaPresObjectModelFactoryCreator _presObjFactoryCreator;
        private readonly EditTypeControlModeFactoryCreator _editTypeControlModeFactoryCreator;

        public AlfaControlModelFactoryCreator(IServiceProvider serviceProvider, AlfaPresObjectModelFactoryCreator presObjFactoryCreator,
            EditTypeControlModeFactoryCreator editTypeControlModeFactoryCreator)
        {
            _serviceProvider = serviceProvider;
            _presObjFactoryCreator = presObjFactoryCreator;
            _editTypeControlModeFactoryCreator = editTypeControlModeFactoryCreator;
        }

        /// <summary>
        /// Static and shared by all instances. Keys use the default ordinal, case-sensitive string
        /// comparer, so "checkbox" misses the "CheckBox" entry.
        /// </summary>
        private static readonly Dictionary<string, Type> _controlTypeNameToModelFactoryTypeMap = new Dictionary<string, Type>()
        {
                {"CheckBox", typeof(CheckBoxModelFactory)},
                {"ComboBox", typeof(ComboBoxModelFactory)},
                {"EditableComboBox", typeof(EditableComboBoxModelFactory)},
                {"ListBox", typeof(ListBoxModelFactory )},
                {"CheckedListBox", typeof(CheckedListBoxModelFactory)},
                {"CheckedComboBox", typeof(CheckedComboBoxModelFactory)},
                {"RadioButtonGroup", typeof(RadioButtonGroupModelFactory)},
                {"Panel", typeof(PanelModelFactory)},
                {"Page", typeof(NextGen.PresentationModelFactories.TabPageModelFactory)},
                {"FlowPanel", typeof(FlowPanelModelFactory)},
                {"Button", typeof(ButtonModelFactory)},
                {"EditSearch", typeof(EditSearchModelFactory)},
                {"Icon", typeof(IconModelFactory)},
                {"TimePicker", typeof(TimePickerControlModelFactory)},
                {"Picture", typeof(PicturePickerControlModelFactory) },
                {"Tab", typeof(TabControlModelFactory)},
                {"ValueControl", typeof(ValueControlModelFactory)},
                {"FileSelector", typeof(NextGen.PresentationModelFactories.FilePickerModelFactory)},
                {"LifecycleEditor", typeof(LifeCycleEditorModelFactory)},
                {"EventNotificationsBox", typeof(EventNotificationsBoxModelFactory)},
                {"EventNotificationCenter", typeof(EventNotificationCenterViewModelFactory)},
                {"Accordion", typeof(AccordionControlModelFactory)},
                {"GenericList", typeof(GenericListModelFactory) },
                {"Legend", typeof(LegendControlModelFactory)},
                {"WidgetPicture", typeof(WidgetPictureControlModelFactory) },
                {"WidgetText" , typeof(WidgetTextControlModelFactory)},
                {"DataQualityFindingsControl", typeof(DataQualityFindingsControlModelFactory)},
                {"Slider", typeof(AlfaSliderModelFactory)},
                { "DDColorPicker",typeof(DDColorPickerModelFactory)},
                {"FilterBuilder", typeof(FilterBuilderModelFactory)},
                {"TableOfContent",typeof(TableOfContentControlModelFactory)},
                {"SearchControl", typeof(SearchControlModelFactory)},
                {"ReorderControl",typeof(ReorderModelFactory)}
            };
        public AlfaControlModelFactoryBase CreateFactory(AlfaControl aControl)
        {

            // Type must not be null, because Dictionary.TryGetValue throws ArgumentNullException
            // for a null key.
            var ctrlTypeName = aControl.Type;

            // A map hit returns before the switch is reached; for example, "Accordion" resolves
            // AccordionControlModelFactory straight away.
            if (_controlTypeNameToModelFactoryTypeMap.TryGetValue(ctrlTypeName, out Type factoryType))
            {
                return (AlfaControlModelFactoryBase)_serviceProvider.GetRequiredService(factoryType);
            }

            AlfaControlModelFactoryBase result = null;
            var controlDef = aControl.ControlDef;
            switch (aControl.Type)
            {
                // Data grids and presentations go to the presentation-object creator, which
                // returns null for two dummy subtypes; this method passes that null on.
                case "DataGrid":
                case "Presentation":
                    result = _presObjFactoryCreator.CreateFactory(aControl);
                    break;
                // Edit controls are split further by the edit-type creator.
                case "Edit":
                    result = _editTypeControlModeFactoryCreator.CreateFactory(aControl);
                    break;
                case "StaticText":
                    // This is an exact, case-sensitive match: only SubType "Anchor" selects the
                    // anchor factory, and any other value, null included, gives static text.
                    if (aControl.SubType == "Anchor")
                    {
                        result = _serviceProvider.GetRequiredService<AnchorModelFactory>();
                    }
                    else
                    {
                        result = _serviceProvider.GetRequiredService<StaticTextModelFactory>();
                    }

                    break;
                case "Memo":
                    // A memo with UseRichTextData set gets the HTML input factory; any other memo
                    // gets the multiline text factory.
                    if (aControl.UseRichTextData)
                    {
                        result = (AlfaControlModelFactoryBase)_serviceProvider.GetRequiredService(typeof(HtmlInputModelFactory));
                    }
                    else
                    {
                        result = (AlfaControlModelFactoryBase)_serviceProvider.GetRequiredService(typeof(TextInputMultilineControlModelFactory));
                    }
                    break;
                case "GroupBox":
                    // Only SubType "Attributes" gives the property group factory.
                    if (aControl.SubType == "Attributes")
                    {
                        result = _serviceProvider.GetRequiredService<PropertyGroupControlModelFactory>();
                    }
                    else
                    {
                        result = _serviceProvider.GetRequiredService<GroupBoxModelFactory>();
                    }

                    break;
                case "Html":
                    // Only SubType "EmbeddedHtml" selects the embedded factory; every other Html
                    // control becomes a literal.
                    if (aControl.SubType == "EmbeddedHtml")
                    {
                        result = _serviceProvider.GetRequiredService<NextGen.PresentationModelFactories.EmbeddedHtmlModelFactory>();
                    }
                    else
                    {
                        result = _serviceProvider.GetRequiredService<HtmlLiteralModelFactory>();
                    }

                    break;
                // Unknown types still get a factory, so apart from the delegated cases the result
                // is never null. For example, a type "Foo" gets NotImplementedModelFactory.
                default:
                    result = _serviceProvider.GetRequiredService<NotImplementedModelFactory>();
                    break;
            }

            return result;
        }
    }
}
