/*
 * Applies control values sent by a client event to the controls of an AlfaView. PutControlValues
 * reads the payload's "data" array of id/value entries and finds the control for each one. It
 * skips hidden, disabled or out-of-section controls, then dispatches on control type to a
 * ClientControlValuesExtractor method or a direct Data assignment. Most branches then commit the
 * value through aView.PutControlData. ClearControlValues runs the same path after nulling every
 * "val" in the payload. The injected storage provider is only handed on to data set presentations.
 */
using QuanoLix;
using QuanoLix.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

using MibeNor.ResourceProviders;
using QuanoLix.Cryptography;
using System.Collections.Generic;
using PrideRen.NextGen;

namespace PrideRen.AlfaViewRelatedClasses;
internal class ControlDataSubmitHelper
{
    /// <summary>
    /// Used only when a DataSet-style presentation receives its values.
    /// </summary>
    readonly private IUploadDownloadFileStorageProvider _fsProvider;

    /// <summary>
    /// Filled from each payload entry by Newtonsoft's ToObject, which matches the JSON "id" and
    /// "val" properties to these parameters by name.
    /// </summary>
    private record InputDataElement(string Id, JToken Val);
    public ControlDataSubmitHelper(IUploadDownloadFileStorageProvider fsProvider)
    {
        _fsProvider = fsProvider;
    }

    /// <summary>
    /// Lazily yields one element per entry of the payload's "data" array and yields nothing when
    /// "data" is absent or not an array; an entry that is not a JSON object makes the cast throw.
    /// </summary>
    private static IEnumerable<InputDataElement> GetControlValuesFromEventPayload(JObject payload)
    {
        if (payload["data"] is JArray arr)
        {
            foreach (JToken token in arr)
            {
                var inputDataElement = ((JObject)token).ToObject<InputDataElement>();
                yield return inputDataElement;
            }
        }
    }

    /// <summary>
    /// Returns null, meaning no section limit, unless the event's button exists, has type "Button"
    /// and its definition sets SubmitSection, in which case only the controls of that button's
    /// section may be changed.
    /// </summary>
    private static List<AlfaControl>? GetControlsForSubmitSectionButton(AlfaView aView, PresentationEvent ev)
    {
        List<AlfaControl>? rv = null;

        string s = ev.ButtonId!;

        AlfaControl? button = aView.FindControlById(s);
        if (button != null && button.Type == "Button" && button.ControlDef.SubmitSection)
            rv = AlfaView.GetControlsSameSection(aView, button);

        return rv;
    }
    internal void PutControlValues(AlfaView aView, PresentationEvent ev, bool clearValue = false)
    {
        JObject? jPayload = ev.EventPayload;
        // Without a payload there is nothing to apply.
        if (jPayload == null)
            return;

        if (clearValue)
        {
            // Setting every "val" anywhere in the payload to null makes each entry arrive empty,
            // so clearing reuses the normal per-type handling below.
            jPayload
                .Descendants()
                .OfType<JProperty>()
                .Where(a => a.Name == "val")
                .DoForEach(p => p.Value = null!);
        }

        var controls = GetControlsForSubmitSectionButton(aView, ev);

        var extractor=new ClientControlValuesExtractor();

        var rawClientInput = GetControlValuesFromEventPayload(jPayload);
        foreach (var (ctrlId, rawControlValue) in rawClientInput)
        {
            // Linear search over all controls for each entry; entries whose id matches no control
            // are ignored.
            var ctrl = aView.TraverseControls().FirstOrDefault(ctrl => ctrl.Id == ctrlId);
            // Values for hidden or disabled controls are dropped.
            if (ctrl == null || !ctrl.Visible || !ctrl.Enabled)
                continue;

            if (controls != null && !controls.Contains(ctrl))
                continue;

            if (clearValue && !ctrl.ControlDef.AllowClearValue)
                continue;

            var ctrlType = ctrl.Type;
            // Only this check ignores case; the switch below compares exactly. For example, type
            // "edit" with a Time value type becomes "TimePicker", but plain "edit" matches no case
            // and is skipped.
            if (   string.Equals(ctrlType, "Edit", StringComparison.OrdinalIgnoreCase)
                && ctrl.ControlDef?.ValueType is AlfaValueType.Time)
                ctrlType = "TimePicker";
            if (ctrlType == "CheckedListBox"
                && ctrl.ControlDef.CheckBoxStyle is CheckBoxStyle.RadioButton) // checkbox style radiobutton is handled like genericlist
                ctrlType = "GenericList";


            // In most branches a false result from the extractor leads to continue, so
            // PutControlData is skipped and nothing is committed for that control.
            switch (ctrlType)
            {
                case "Edit":
                case "Memo":
                case "DDColorPicker":
                case "EditableComboBox":
                    string s = (string)rawControlValue;
                    extractor.PutTextEditData(ctrl, s,aView.ModelSource.ViewManager);
                    aView.PutControlData(ctrl);
                    break;
                case "TimePicker":
                    extractor.PutTimePickerData(ctrl, rawControlValue, aView.ModelSource.ViewManager);
                    aView.PutControlData(ctrl);
                    break;
                case "RadioButtonGroup":
                case "ComboBox":
                    // A missing or null value selects index 0.
                    int selIndex = 0;
                    if (rawControlValue != null && rawControlValue.Type != JTokenType.Null)
                        selIndex = (int)rawControlValue;
                    if (!extractor.PutSingleSelectData(ctrl, selIndex))
                        continue;
                    aView.PutControlData(ctrl);
                    break;
                case "ListBox":
                case "CheckedComboBox":
                case "CheckedListBox":
                    // A missing or null value means no selections.
                    int[] selections = new int[0];
                    if (rawControlValue != null && rawControlValue.Type != JTokenType.Null)
                        selections = rawControlValue.ToObject<int[]>()!;
                    if (!extractor.PutMultiSelectData(ctrl, selections))
                        continue;
                    aView.PutControlData(ctrl);
                    break;
                case "CheckedReorderControl":
                    s = (string)rawControlValue;
                    if (!extractor.PutReorderControlData(ctrl, s))
                        continue;
                    aView.PutControlData(ctrl);
                    break;

                case "ReorderControl":
                case "GenericList":
                    if (!extractor.PutGenericListData(ctrl, rawControlValue))
                        continue;
                    aView.PutControlData(ctrl);
                    break;
                case "CheckBox":
                    s = (string)rawControlValue;
                    // For example, "TRUE" becomes "True", "yes" becomes "False", and null or ""
                    // becomes an empty string.
                    ctrl.Data = string.IsNullOrEmpty(s)
                        ? string.Empty
                        : string.Equals("true", s, StringComparison.InvariantCultureIgnoreCase) ? "True" : "False";
                    aView.PutControlData(ctrl);
                    break;
                case "EditSearch":
                    extractor.PutEditSearchData(ctrl, rawControlValue);
                    aView.PutControlData(ctrl);
                    break;
                case "RoleEditSearch":
                    extractor.PutRoleEditSearchData(ctrl, rawControlValue);
                    aView.PutControlData(ctrl);
                    break;
                case "FilterBuilder":
                    extractor.PutFilterBuilderData(ctrl, rawControlValue);
                    aView.PutControlData(ctrl);
                    break;
                case "FileSelector":
                    var value = (string)rawControlValue;
                    ctrl.Data = value ?? string.Empty;
                    aView.PutControlData(ctrl);
                    break;
                case "LifecycleEditor":
                    // Unlike the other branches, this one does not call PutControlData.
                    extractor.PutLifecycleEditorData(ctrl, rawControlValue);
                    break;
                case "Slider":
                    s = (string)rawControlValue;
                    // Blank slider values are skipped; the cast assumes a slider control always
                    // has a PresentationSlider.
                    if (string.IsNullOrWhiteSpace(s))
                        continue;
                    var slider = (PresentationSlider)ctrl.PresentationObject!;
                    slider.PutControlData(s);
                    aView.PutControlData(ctrl);
                    break;
                case "DataGrid":
                case "Presentation":
                    // Here continue moves on to the next entry. So DecisionTree and
                    // SelectorBasedObjectView never reach the PutControlData call after this
                    // switch, and HtmlView commits only when it has content.
                    switch (ctrl.SubType)
                    {
                        case "DecisionTree":
                            var xml = (string)rawControlValue;
                            extractor.PutDecisionTreeData(ctrl, xml);
                            continue;
                        case "SelectorBasedObjectView":
                            extractor.PutEditSearchData(ctrl, rawControlValue);
                            continue;
                        case "HtmlView":
                            string? html = (string)rawControlValue;
                            if (!html.HasContent())
                                continue;
                            ctrl.JavaScriptResult = html;
                            aView.PutControlData(ctrl);
                            continue;
                        case "DataSet":
                        default:
                            // Controls whose presentation is not a data set get no values, but
                            // they are still committed below.
                            if (ctrl.PresentationObject is AlfaPresentationDataSet apds)
                                apds.PutControlValues(rawControlValue, ev, _fsProvider);
                            break;
                    }
                    aView.PutControlData(ctrl);
                    break;
                // Control types not listed are ignored.
                default:
                    break;
            }
        }
    }


    /// <summary>
    /// Runs the normal submit path in clearing mode, which touches only controls whose definition
    /// sets AllowClearValue.
    /// </summary>
    internal void ClearControlValues(AlfaView aView, PresentationEvent ev)
    {
        PutControlValues(aView, ev, true);
    }
}
