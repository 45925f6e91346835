/*
 * Turns a server-side value control description into the client model that the page's editor
 * widget renders. Convert first builds a ValueFieldClientModel from the nested ValueModel, adding
 * rich-text editor options when needed. It then hands that model to ValueFieldConverterHelper to
 * be filled in place, and gets the client data type and format from the same helper. Finally it
 * wraps everything in a ValueControlClientModel, adds any data-quality highlighting and applies
 * the shared control properties.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using DevExtreme.AspNet.Mvc;

namespace TalleRia.PresentationResponseConverters
{
    /// <summary>
    /// Stateless apart from the injected helper, so one instance can convert any number of
    /// controls.
    /// </summary>
    public class ValueControlConverter
    {
        private readonly ValueFieldConverterHelper _valueFieldConverterHelper;

        public ValueControlConverter(ValueFieldConverterHelper valueFieldConverterHelper)
        {
            _valueFieldConverterHelper = valueFieldConverterHelper;
        }
        
        /// <summary>
        /// Throws ArgumentNullException when ValueModel is null, before any client model is built.
        /// </summary>
        public async Task<ValueControlClientModel> Convert(ValueControlModel  aModel)
        {
            ArgumentNullException.ThrowIfNull(aModel.ValueModel, nameof(aModel.ValueModel));

            ValueFieldModel valueModel = aModel.ValueModel;

            // True only when RefUrls is a non-null array with at least one entry, so both null and
            // an empty array give false.
            bool isNavigationItem = valueModel.RefUrls is {Length: > 0};

            // Nullable flags are checked with == true, so null counts as false. Editor options
            // exist only for rich text. Their initial value prefers Text and falls back to Value's
            // string when Text is null or empty. Accept joins the allowed extensions with commas,
            // so ".png" and ".jpg" give ".png,.jpg". With no restrictions Accept is an empty
            // string while AllowedFileExtensions stays null.
            ValueFieldClientModel valueFieldClientModel = new ValueFieldClientModel()
            {
                IsEditable = valueModel.IsEditable,
                IsNavigationItem = isNavigationItem,
                NavigationItemIds = valueModel.RefUrls,
                IsObjectSelector = valueModel.ObjectSelectorMode is ValueFieldModelBase.ObjectSelectorModes.SearchComboDropdown or ValueFieldModelBase.ObjectSelectorModes.SimpleSelector,
                IsSwitch = valueModel.IsSwitch,
                IsTextArea = valueModel.IsTextArea,
                IsRichText = valueModel.IsRichText,
                HtmlEditorOptions = valueModel.IsRichText == true
                    ? new DxHtmlEditorClientModel()
                    {
                        MediaResizing = new DxHtmlEditorMediaResizingClientModel {Enabled = true},
                        StylingMode = EditorStylingMode.Outlined, 
                        Placeholder = valueModel.Placeholder,
                        Toolbar = new DxHtmlEditorToolbarClientModel(),
                        Value = string.IsNullOrEmpty(valueModel.Text) ? valueModel.Value?.ToString() : valueModel.Text,
                        ImageUpload = new DxHtmlEditorImageUploadClientModel()
                        {
                            FileUploaderOptions = new DxFileUploaderClientModel()
                            {
                                AllowedFileExtensions = valueModel.UploadRestrictions?.AllowedFileExtensions?.ToArray(),
                                Accept = string.Join(',', valueModel.UploadRestrictions?.AllowedFileExtensions ?? Enumerable.Empty<string>()),
                            },
                        }
                    }
                    : null,
            };
            
            // Fills the already created client model in place. Helper element ids are derived from
            // the control Id, so "c1" gives "c1_clearAll" and "c1_ddBox".
            await _valueFieldConverterHelper.FillValueClientModel(valueModel, valueFieldClientModel, uploadFileIcon: aModel.UploadFileIcon, valueModel.UploadRestrictions, aModel.Id,
                aModel.EditSearchServerEventName, aModel.Id + "_clearAll",aModel.Id + "_ddBox", aModel.Placeholder, aModel.Texts, valueModel.IsTextArea == true, valueModel.IsPicture == true,
                valueModel.IsSwitch == true, valueModel.IsUrl == true, aModel.CheckedIconPath, valueModel?.DataType, false);

            (string dataType, object format) = _valueFieldConverterHelper.ConvertDataTypeAndFormat(valueModel.DataType, valueModel.DateTimeFormat);

            // The item-id-to-index offset and its property name are the same constants for every
            // control.
            ValueControlClientModel valueControlClientModel = new ValueControlClientModel
            {
                ValueFieldId = valueModel.ContainerId,
                Value = valueFieldClientModel,
                DataType = dataType,
                Format = format,
                SubmitValueServerEventName = aModel.SubmitValueServerEventName,
                IsRtlCulture = aModel.IsRtlCulture,
                ShowObjectSelectorPopupEventName = aModel.ShowObjectSelectorPopupEventName,
                DropBoxGetEditDataServerEventName = aModel.DropBoxGetEditDataServerEventName,
                DropBoxItemIdToIndexOffsetPropertyName = "indexToItemIdOffset",
                DropBoxItemIdToIndexOffset = 1
            };
            
            // The data-quality colours, text and tooltip flag are set only when a violation is
            // attached; otherwise they keep their defaults.
            DataQualityViolationElementModel application = aModel.DataQualityViolation;
            if (application is not null)
            {
                valueControlClientModel.DataQualityHighlightColor = application.HighlightColor;
                valueControlClientModel.DataQualityTooltipColor = application.TooltipColor;
                valueControlClientModel.DataQualityResolutionsText = application.ViolatedRulesFormattedText;
                valueControlClientModel.DataQualityShowTooltipOnLoad = application.ShowTooltipOnLoad;
            }

            // The shared properties are applied after all control-specific ones.
            AlfaViewControlResponseCommonConverter.SetCommonProps(valueControlClientModel, aModel);

            return valueControlClientModel;
        }
    }
}
