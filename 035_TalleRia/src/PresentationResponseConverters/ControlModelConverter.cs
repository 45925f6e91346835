/*
 * Turns server-side presentation control models into client-side control models. Each control's
 * runtime type is tested against a chain of type patterns, and the first match picks the
 * converter. Converters are static helpers, injected instances, or instances resolved from the
 * service provider on each call. Results stream as IAsyncEnumerable, so one input control can
 * produce no output, one model or several models. ConvertControlsCollection is the entry point for
 * whole lists. Through ConvertControl it replaces each non-empty container with its converted
 * children and stamps every result with the caller's parent control id.
 */
using MibeNor.Model.Response;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SelectorControls;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using System.Collections.Generic;
using System;
using Microsoft.Extensions.DependencyInjection;
using TalleRia.PresentationResponseConverters.SimpleControlConverters;
using MibeNor.Model.Response.AlfaControlModels;
using System.Runtime.CompilerServices;
using System.Linq;
using MibeNor.Model.Response.AlfaControlModels.Toast;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget;

namespace TalleRia.PresentationResponseConverters;

/// <summary>
/// Takes the converters it uses directly through the primary constructor. The remaining control
/// types get their converter from the service provider inside Convert, so those converters need
/// only be registered, not listed here.
/// </summary>
public class ControlModelConverter(
    IPresentationModelToClientModelConverter<EditSearchModel> editSearchConverter,
    IPresentationModelToClientModelConverter<PresentationObjectModel> poConverter,
    PicturePickerConverter picturePickerConverter,
    IPresentationModelToClientModelConverter<FilePickerModel> filePickerConverter,
    IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaControlModels.LifeCycleEditor.LifeCycleEditorModel> lifeCycleEditorConverter,
    IPresentationModelToClientModelConverter<MibeNor.Model.Response.EventNotifications.EventNotificationCenterViewModel> eventNotificationCenterViewConverter,
    IPresentationModelToClientModelConverter<SystemMessageToastModel> sysMessageToastConverter,
    IconConverter iconConverter,
    ValueControlConverter valueControlConverter,
    DDColorPickerConverter ddColorPickerConverter,
    IPresentationModelToClientModelConverter<FilterBuilderControlModel> filterBuilderConverter,
    IPresentationModelToClientModelConverter<SearchControlModel> searchConverter,
    IPresentationModelToClientModelConverter<TableOfContentControlModel> tocConverter,
    IServiceProvider serviceProvider)
{
    /// <summary>
    /// Each field only captures the matching primary-constructor parameter, and the methods below
    /// read the fields.
    /// </summary>
    private readonly IPresentationModelToClientModelConverter<EditSearchModel> _editSearchConverter = editSearchConverter;
    private readonly IPresentationModelToClientModelConverter<PresentationObjectModel> _poConverter = poConverter;
    private readonly PicturePickerConverter _picturePickerConverter = picturePickerConverter;
    private readonly IPresentationModelToClientModelConverter<FilePickerModel> _filePickerConverter = filePickerConverter;
    private readonly IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaControlModels.LifeCycleEditor.LifeCycleEditorModel> _lifeCycleEditorConverter = lifeCycleEditorConverter;
    private readonly IPresentationModelToClientModelConverter<MibeNor.Model.Response.EventNotifications.EventNotificationCenterViewModel> _eventNotificationCenterViewConverter = eventNotificationCenterViewConverter;
    private readonly IPresentationModelToClientModelConverter<SystemMessageToastModel> _sysMessageToastConverter = sysMessageToastConverter;
    private readonly IconConverter _iconConverter = iconConverter;
    private readonly ValueControlConverter _valueControlConverter = valueControlConverter;
    /// <summary>
    /// Used in Convert to look up converters per call for tabs, selectors, event notification
    /// boxes, data quality findings, accordions, generic lists, legends, widgets and sliders.
    /// </summary>
    private readonly IServiceProvider _serviceProvider = serviceProvider;
    private readonly DDColorPickerConverter _ddColorPickerConverter = ddColorPickerConverter;
    private readonly IPresentationModelToClientModelConverter<FilterBuilderControlModel> _filterBuilderConverter = filterBuilderConverter;
    private readonly IPresentationModelToClientModelConverter<SearchControlModel> _searchConverter = searchConverter;

    private readonly IPresentationModelToClientModelConverter<TableOfContentControlModel> _tocConverter = tocConverter;
    /// <summary>
    /// Converts a list of controls in order into one flat stream, with every result's
    /// ParentContainerId set to parentControlID. An empty list yields nothing.
    /// </summary>
    public async IAsyncEnumerable<AlfaControlClientModelBase> ConvertControlsCollection(IEnumerable<AlfaControlModelBase> controls, string parentControlID)
    {
        // SelectMany concatenates each control's converted output in input order. For example, [A,
        // container{B, C}] streams the models for A, then B, then C, all under parentControlID.
        // This assumes each leaf yields one model.
        await foreach (var f in controls.ToAsyncEnumerable().SelectMany(ctrl => ConvertControl(ctrl, parentControlID)))
        {
            yield return f;
        }
    }

    /// <summary>
    /// Maps one control model to its client models without setting ParentContainerId;
    /// ConvertControl sets it afterwards. The branches are tested top to bottom, so a type that
    /// derives from a type tested earlier is caught by the earlier branch. A new derived type
    /// therefore must be placed above its base. A type that matches no branch ends in the final
    /// else and yields a NotImplementedClientModel instead of throwing.
    /// </summary>
    public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(AlfaControlModelBase control)
    {
        if (control is AnchorModel anchor)
        {
            AlfaControlClientModelBase convertedControl = AnchorConverter.Convert(anchor);
            yield return convertedControl;
        }
        else if (control is ValueControlModel valueModel)
        {
            // This is the only simple control whose converter is awaited directly and returns a
            // single model.
            AlfaControlClientModelBase convertedControl = await _valueControlConverter.Convert(valueModel);
            yield return convertedControl;
        }
        else if (control is PropertyGroupControlModel propertyGroupControl)
        {
            AlfaControlClientModelBase convertedControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.PropertyGroupControlConverter.Convert(propertyGroupControl);
            yield return convertedControl;
        }
        else if (control is ButtonModel button)
        {
            AlfaControlClientModelBase simpleControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.ButtonConverter.Convert(button);
            yield return simpleControl;
        }
        else if (control is CheckBoxModel checkBox)
        {
            // Only the exact, case-sensitive style string "Switch" selects the switch client
            // model. Any other style, including null, yields an ordinary checkbox.
            var convertedControl = checkBox.Style == "Switch"
                ? TalleRia.PresentationResponseConverters.SimpleControlConverters.SwitchConverter.Convert(checkBox)
                : TalleRia.PresentationResponseConverters.SimpleControlConverters.CheckBoxConverter.Convert(checkBox);

            yield return convertedControl;
        }
        else if (control is CheckedComboBoxModel checkedComboBox)
        {
            CheckedComboBoxClientModel simpleControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.CheckedComboBoxConverter.Convert(checkedComboBox);

            yield return simpleControl;
        }
        else if (control is CheckedListBoxModel checkedListbox)
        {
            CheckedListBoxClientModel simpleControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.CheckedListBoxConverter.Convert(checkedListbox);

            yield return simpleControl;
        }
        else if (control is ComboBoxModel comboBox)
        {
            var simpleControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.ComboBoxConverter.Convert(comboBox);

            yield return simpleControl;
        }
        else if (control is EditableComboBoxModel editableControl)
        {
            EditableComboBoxClientModel simpleControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.EditableComboBoxConverter.Convert(editableControl);

            yield return simpleControl;
        }
        else if (control is DatePickerControlModel datePicker)
        {
            AlfaDatePickerControlClientModel simpleControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.DatePickerConverter.Convert(datePicker);

            yield return simpleControl;
        }
        else if (control is TimePickerControlModel timePicker)
        {
            var simpleControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.TimePickerConverter.Convert(timePicker);

            yield return simpleControl;
        }
        else if (control is EditSearchModel editSearchControl)
        {
            // An edit-search control may convert into several client models. All of them are
            // forwarded unchanged, not just the first.
            await foreach (var f in _editSearchConverter.Convert(editSearchControl))
            {
                yield return f;
            }
        }
        else if (control is GroupBoxModel groupBoxControl)
        {
            GroupBoxClientModel convertedControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.GroupBoxConverter.Convert(groupBoxControl);

            yield return convertedControl;
        }
        else if (control is IconModel iconModel)
        {
            // The icon converter is an injected instance, unlike the static converters around it,
            // and returns its model synchronously.
            IconClientModel convertedControl = _iconConverter.Convert(iconModel);
            yield return convertedControl;
        }
        else if (control is ListBoxModel listBox)
        {
            TalleRia.Models.ClientContentModels.SelectorControls.ListBoxClientModel convertedControl =
                TalleRia.PresentationResponseConverters.SimpleControlConverters.ListBoxConverter.Convert(listBox);
            yield return convertedControl;
        }
        else if (control is PicturePickerControlModel picturePicker)
        {
            // The picture picker converter is also injected and synchronous.
            PicturePickerControlClientModel convertedControl = _picturePickerConverter.Convert(picturePicker);

            yield return convertedControl;
        }
        else if (control is PresentationObjectModel propertyObjectControl)
        {
            // Presentation object models can expand into several client models, so each yielded
            // item is passed through as it arrives.
            await foreach (var f in _poConverter.Convert(propertyObjectControl))
            {
                yield return f;
            }
        }
        else if (control is RadioButtonGroupModel radioButtonGroup)
        {
            RadioButtonGroupClientModel convertedControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.RadioButtonGroupConverter.Convert(radioButtonGroup);

            yield return convertedControl;
        }
        else if (control is StaticTextModel staticText)
        {
            AlfaStaticTextControlClientModel convertedControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.StaticTextConverter.Convert(staticText);

            yield return convertedControl;
        }
        else if (control is CompositeTextModel compositeText)
        {
            // A text cell of a generic list: its texts as the label, its info text as the hint.
            AlfaStaticTextControlClientModel convertedControl = new()
            {
                Options = new DxLabelClientModel
                {
                    Label = string.Join(" ", (compositeText.Items ?? new List<CompositeTextItemModel>()).Select(i => i.Text)),
                    ElementAttr = new Dictionary<string, string?> { { "title", compositeText.InfoText } },
                }
            };
            // Items with the texts "Due" and "today" give the label "Due today". A null Items list
            // falls back to an empty list and gives an empty label instead of an exception.
            // SetCommonProps is then applied with the source model, because this branch builds the
            // client model inline rather than through a converter.
            AlfaViewControlResponseCommonConverter.SetCommonProps(convertedControl, compositeText);
            yield return convertedControl;
        }
        else if (control is TextInputControlModel textInput)
        {
            AlfaTextInputControlClientModel convertedControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.TextInputConverter.Convert(textInput);

            yield return convertedControl;
        }
        else if (control is TextInputMultilineControlModel textAreaInput)
        {
            TextAreaClientModel convertedControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.TextAreaConverter.Convert(textAreaInput);

            yield return convertedControl;
        }
        else if (control is HtmlInputControlModel htmlInput)
        {
            HtmlInputClientModel convertedControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.HtmlInputConverter.Convert(htmlInput);

            yield return convertedControl;
        }
        else if (control is HtmlLiteralControlModel htmlLiteral)
        {
            HtmlLiteralClientModel convertedControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.HtmlLiteralConverter.Convert(htmlLiteral);

            yield return convertedControl;
        }
        else if (control is EmbeddedHtmlControlModel embeddedHtml)
        {
            var convertedControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.EmbeddedHtmlControlConverter.Convert(embeddedHtml);

            yield return convertedControl;
        }
        else if (control is TabControlModel tabControlModel)
        {
            // The tab converter is resolved from the provider on every call. GetRequiredService
            // throws InvalidOperationException if no converter for TabControlModel is registered.
            // All tab output is streamed through.
            var converter = _serviceProvider.GetRequiredService<IPresentationModelToClientModelConverter<TabControlModel>>();

            await foreach (var f in converter.Convert(tabControlModel))
            {
                yield return f;
            }
        }
        else if (control is PanelModel or InlineErrorModel or LineSeparatorModel or ClearFloatingModel)
        {
        }
        else if (control is SelectorControlModel selector)
        {
            // The branch just above makes panels, inline errors, line separators and
            // clear-floating markers yield nothing, so they disappear from the output. A selector
            // uses a converter resolved from the provider each time. Its Convert returns one
            // awaited model.
            var c = _serviceProvider.GetRequiredService<SelectorControlConverter>();

            var convertedControl = await c.Convert(selector);

            yield return convertedControl;
        }
        else if (control is FilePickerModel filePickerControl)
        {
            // FirstAsync keeps only the first model the converter yields and ignores the rest. It
            // throws InvalidOperationException if the converter yields nothing. The same
            // single-result rule holds for every later branch that ends in FirstAsync.
            AlfaControlClientModelBase convertedControl = await _filePickerConverter.Convert(filePickerControl).FirstAsync();

            yield return convertedControl;
        }
        else if (control is MibeNor.Model.Response.AlfaControlModels.LifeCycleEditor.LifeCycleEditorModel lifeCycleEditorControl)
        {
            // Same single-result pattern as the file picker, using the injected life cycle editor
            // converter.
            AlfaControlClientModelBase convertedControl = await _lifeCycleEditorConverter.Convert(lifeCycleEditorControl).FirstAsync();

            yield return convertedControl;
        }
        else if (control is MibeNor.Model.Response.EventNotifications.EventNotificationsBoxModel eventNotificationsBoxControl)
        {
            // The converter is looked up from the provider for each event notifications box, then
            // reduced to its first result.
            AlfaControlClientModelBase convertedControl = await _serviceProvider.GetRequiredService<IPresentationModelToClientModelConverter<MibeNor.Model.Response.EventNotifications.EventNotificationsBoxModel>>()
                .Convert(eventNotificationsBoxControl)
                .FirstAsync();


            yield return convertedControl;
        }

        else if (control is MibeNor.Model.Response.DataQualityFindings.DataQualityFindingsControlModel dqfControl)
        {
            // Data quality findings follow the same lookup-then-first pattern. A missing
            // registration throws at GetRequiredService.
            AlfaControlClientModelBase convertedControl = await _serviceProvider.GetRequiredService<IPresentationModelToClientModelConverter<MibeNor.Model.Response.DataQualityFindings.DataQualityFindingsControlModel>>()
                .Convert(dqfControl)
                .FirstAsync();


            yield return convertedControl;
        }
        else if (control is MibeNor.Model.Response.AccordionControlModel accordionControl)
        {
            // Accordions use the same provider lookup. Only the first converted model is returned,
            // even if the converter yields more.
            AlfaControlClientModelBase convertedControl = await _serviceProvider.GetRequiredService<IPresentationModelToClientModelConverter<MibeNor.Model.Response.AccordionControlModel>>()
                .Convert(accordionControl)
                .FirstAsync();


            yield return convertedControl;
        }
        else if (control is MibeNor.Model.Response.GenericListModel genericListModel)
        {
            // Generic lists use a converter resolved per call. The composite text branch above
            // handles the text cells that such lists can contain.
            AlfaControlClientModelBase convertedControl = await _serviceProvider.GetRequiredService<IPresentationModelToClientModelConverter<MibeNor.Model.Response.GenericListModel>>()
                .Convert(genericListModel)
                .FirstAsync();

            yield return convertedControl;
        }

        else if (control is ColorPickerModel colorPickerModel)
        {
            // Color pickers use a static converter and yield one model synchronously. This is
            // separate from the drop-down color picker branch further down.
            var convertedControl = TalleRia.PresentationResponseConverters.SimpleControlConverters.ColorPickerConverter.Convert(colorPickerModel);

            yield return convertedControl;
        }
        else if (control is MibeNor.Model.Response.EventNotifications.EventNotificationCenterViewModel eventNotificationsCenter)
        {
            // The notification center converter is injected rather than looked up, but is still
            // reduced to its first result.
            AlfaControlClientModelBase convertedControl = await _eventNotificationCenterViewConverter
                .Convert(eventNotificationsCenter)
                .FirstAsync();


            yield return convertedControl;
        }

        else if (control is MibeNor.Model.Response.AlfaControlModels.Toast.SystemMessageToastModel sysMessageToastModel)
        {
            // System message toasts use the injected toast converter and keep only the first
            // result.
            AlfaControlClientModelBase convertedControl = await _sysMessageToastConverter
                .Convert(sysMessageToastModel)
                .FirstAsync();

            yield return convertedControl;
        }

        else if (control is MibeNor.Model.Response.LegendControlModel lcm)
        {
            // Legends are converted through a provider-resolved converter, first result only.
            AlfaControlClientModelBase convertedControl = await _serviceProvider.GetRequiredService<IPresentationModelToClientModelConverter<MibeNor.Model.Response.LegendControlModel>>()
                .Convert(lcm)
                .FirstAsync();

            yield return convertedControl;
        }

        else if (control is MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget.WidgetPresentationControlModel wpcm)
        {
            // Widget presentation controls follow the same provider lookup and first-result rule.
            AlfaControlClientModelBase convertedControl = await _serviceProvider.GetRequiredService<IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget.WidgetPresentationControlModel>>()
                .Convert(wpcm)
                .FirstAsync();

            yield return convertedControl;
        }

        else if (control is MibeNor.Model.Response.AlfaControlModels.AlfaSliderModel asm)
        {
            // Sliders follow the same provider lookup and first-result rule.
            AlfaControlClientModelBase convertedControl = await _serviceProvider.GetRequiredService<IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaControlModels.AlfaSliderModel>>()
                .Convert(asm)
                .FirstAsync();

            yield return convertedControl;
        }

        else if (control is DDColorPickerModel ddcpm)
        {
            // The drop-down color picker converter is injected and returns its model directly,
            // without awaiting.
            var convertedControl = _ddColorPickerConverter.Convert(ddcpm);

            yield return convertedControl;
        }
        else if (control is FilterBuilderControlModel filterBuilderModel)
        {
            // Filter builders use the injected converter and keep its first result.
            AlfaControlClientModelBase convertedControl = await _filterBuilderConverter
                .Convert(filterBuilderModel)
                .FirstAsync();


            yield return convertedControl;
        }

        else if (control is SearchControlModel searchModel)
        {
            // Search controls use the injected converter and keep its first result.
            AlfaControlClientModelBase convertedControl =
                await _searchConverter
                .Convert(searchModel)
                .FirstAsync();


            yield return convertedControl;
        }

        else if (control is TableOfContentControlModel tocModel)
        {
            // Tables of contents use the injected converter and keep its first result.
            AlfaControlClientModelBase convertedControl =
                await _tocConverter
                .Convert(tocModel)
                .FirstAsync();


            yield return convertedControl;
        }

        else if (control is NotImplementedModel notImplementedModel)
        {
            // Controls already marked as not implemented keep their own ControlType and
            // ControlSubtype strings. The fallback below uses the runtime type instead.
            var convertedControl = new NotImplementedClientModel
            {
                ControlType = notImplementedModel.ControlType,
                ControlSubtype = notImplementedModel.ControlSubtype
            };
            yield return convertedControl;
        }
        else
        {
            // Any other control type falls through to here and yields a placeholder built from the
            // unmatched control's runtime type, so a new model type never stops the stream.
            yield return new NotImplementedClientModel(control.GetType());
        }
    }

    /// <summary>
    /// Recursively flattens containers. A container with at least one child is never emitted
    /// itself; its children are converted in its place, depth first and in order. A container with
    /// no children goes to Convert like any other control.
    /// </summary>
    private async IAsyncEnumerable<AlfaControlClientModelBase> ConvertControl(AlfaControlModelBase control, string parentControlID)
    {
        // The Count > 0 test sends empty containers to Convert. The panel branch there yields
        // nothing for a PanelModel, and other types may still produce a model.
        if (control is ContainerControlModel containerModel && containerModel.Controls.Count > 0)
        {
            foreach (var ctrl in containerModel.Controls)
            {
                await foreach (var cto in ConvertControl(ctrl, parentControlID))
                {
                    // Every nested level overwrites the id with the same parentControlID. For
                    // example, with container{container{X}} under "p1", X ends with
                    // ParentContainerId "p1", not the id of either container.
                    cto.ParentContainerId = parentControlID;
                    yield return cto;
                }
            }
        }
        else
        {
            await foreach (var cto in Convert(control))
            {
                // Non-container results get the same stamping, so every item that
                // ConvertControlsCollection streams carries the caller's parent id.
                cto.ParentContainerId = parentControlID;
                yield return cto;
            }
        }
    }
}
