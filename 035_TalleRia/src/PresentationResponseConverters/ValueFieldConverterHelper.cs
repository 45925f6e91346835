/*
 * Builds the client-side model for one presentation field by choosing which control it becomes and
 * filling that control's options. FillValueClientModel is the entry point. It turns icon paths
 * into source URLs and copies flags and the value from the field model. It then picks one editor
 * branch (object selector, range drop-down, HTML editor, text area, switch or file uploader) and
 * fills that part of the result directly or through a private helper. Templates are rendered to
 * HTML strings by the view renderer, and upload and autocomplete URLs come from the URL helper
 * using the names provider; ConvertDataTypeAndFormat separately maps server type names to a client
 * type and format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.InplaceEditing;
using MibeNor.Model.Response.AlfaControlModels.ValueControl;
using TalleRia.Factories;
using TalleRia.Models;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxCommon;
using TalleRia.Models.ClientContentModels.DxToolbar;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Support;
using DevExtreme.AspNet.Data;
using Microsoft.AspNetCore.Mvc;

namespace TalleRia.PresentationResponseConverters
{
    /// <summary>
    /// Класс для подготовки модели, в которой будут пробрасываться данные вывода/редактирования
    /// поля представления под конкретный контрол.
    /// </summary>
    public class ValueFieldConverterHelper
    {
        private readonly IUrlHelper _urlHelper;
        private readonly IControllersAndActionsNamesProvider _controllerNamesProvider;
        private readonly ViewToStringRenderer _viewRenderer;
        private readonly ControlViewNameFactory _controlViewNameFactory;
        private readonly IIconSourceUrlProvider _iconUrlProvider;
        /// <summary>
        /// nameof makes the constant's value its own identifier, and that text is the view name
        /// GetViewPath resolves for the upload edit-cell template.
        /// </summary>
        private const string DatasetUploadFileEditCellTemplateView = nameof(DatasetUploadFileEditCellTemplateView);
        private const string NoDataSearchTemplateView = "NoDataSearchView";
        
        /// <summary>
        /// Stores the collaborators exactly as passed; nothing here checks them.
        /// </summary>
        public ValueFieldConverterHelper(ViewToStringRenderer viewRenderer, IUrlHelper urlHelper,
            IControllersAndActionsNamesProvider controllerNamesProvider,
            ControlViewNameFactory controlViewNameFactory, IIconSourceUrlProvider iconUrlProvider)
        {
            _viewRenderer = viewRenderer;
            _urlHelper = urlHelper;
            _controllerNamesProvider = controllerNamesProvider;
            _controlViewNameFactory = controlViewNameFactory;
            _iconUrlProvider = iconUrlProvider;
        }

        /// <summary>
        /// Appends the view name and the ".cshtml" extension directly to the root returned by the
        /// factory, with no separator inserted, so a name N becomes root + N + ".cshtml".
        /// </summary>
        public string GetViewPath(string viewName)
        {
            return _controlViewNameFactory.GetContromViewsPathRoot() + viewName + ".cshtml";
        }
        
        /// <summary>
        /// Fills result in place and also rewrites the icon paths held by cell. Ids such as
        /// searchSenderId, clearAllId and ddBoxId are read only by the branch that needs them:
        /// selector mode uses all of them, and range mode uses the clear-all and drop-down ids. The
        /// returned task completes after any file template render has finished.
        /// </summary>
        public async Task FillValueClientModel(ValueFieldModelBase cell, ValueFieldClientModel result,
            IconModel uploadFileIcon, FileUploadRestrictionsModel uploadRestrictions,
            string searchSenderId, string searchServerEventName, string clearAllId,
            string ddBoxId, string valuePlaceholer, ValueFieldTextsModel texts, bool isTextArea,
            bool isPicture, bool isSwitch, bool isUrl, string checkedIconPath, string dataType,
            bool fillEmptySelection)
        {
            // texts is checked before any other work, so a null fails even when the chosen branch
            // never reads it.
            ArgumentNullException.ThrowIfNull(texts, nameof(texts));

            // The resolved URLs are written back into the caller's cell object, which afterwards
            // holds source URLs instead of the original icon paths.
            cell.IconPath = _iconUrlProvider.GetIconSourceUrl(cell.IconPath);
            checkedIconPath = _iconUrlProvider.GetIconSourceUrl(checkedIconPath);
            // A null or empty list is skipped; the loop goes by index because each element is
            // replaced in place.
            if (cell.IconPaths != null && cell.IconPaths.Count > 0)
            {
                for (int i = 0; i < cell.IconPaths.Count; i++)
                {
                    cell.IconPaths[i] = _iconUrlProvider.GetIconSourceUrl(cell.IconPaths[i]);
                }
            }
            result.IsColor = cell.IsColor;
            result.IsPicture = cell.IsPicture;
            result.IsUrl = cell.IsUrl;
            result.Href = cell.Href;

            // A null value becomes an empty string so that the type tests and ToString calls below
            // always have an object to work on.
            var cellValue = cell.Value ?? string.Empty;

            // This test uses the field model's own picture flag. The isPicture argument is tested
            // separately, near the end of the branch chain below.
            if (result.IsPicture == true)
            {
                await FillFileUploaderOptions(cell, cellValue, uploadFileIcon, uploadRestrictions, result);
            }

            // Если значение поля в многострочном режиме
            if (cellValue is InplaceEditFieldMultiValueTextModel cellValueModel)
            {
                // Multi-line text is flattened with commas, so "Red\r\nBlue" becomes "Red,Blue"; a
                // null FullText gives a null value. Placeholder and native value are not copied in
                // this case.
                result.Value = cellValueModel?.FullText?.Replace("\r\n", ",");
            }
            else
            {
                result.Value = cellValue;
                result.Placeholder = cell.Placeholder;
                result.NativeValue = cell.NativeValue;
            }

            // An empty date string becomes null so the client date control shows no value, and in
            // that case none of the control branches below run.
            if (dataType == "Date" && string.Equals(string.Empty, result.Value))
            {
                result.Value = null;
            }
            else
            {
                // Only the first matching branch applies, in this order: selector modes, range,
                // rich text, text area, switch, picture. Selector modes require the value to be an
                // InplaceEditFieldMultiValueTextModel. Any other value, including the empty string
                // substituted for null, makes the cast throw InvalidCastException.
                if (cell.ObjectSelectorMode == ValueFieldModelBase.ObjectSelectorModes.SearchComboFullscreen ||
                    cell.ObjectSelectorMode == ValueFieldModelBase.ObjectSelectorModes.SelectorWithAdvancedSearch)
                {
                    CreateObjectSelectorClientModel(cell, result, searchSenderId, searchServerEventName,
                        (InplaceEditFieldMultiValueTextModel)cellValue, clearAllId, ddBoxId, texts,
                        checkedIconPath, fillEmptySelection,
                        cell.ObjectSelectorMode.Value);
                }
                else if (cell.IsRange == true)
                {
                    CreateRangeClientModel(cell, result, valuePlaceholer, texts, clearAllId, ddBoxId);
                }
                else if (cell.RichTextSupport == true)
                {
                    // The HTML editor shows cell.Text when it is non-empty, otherwise the raw
                    // value as a string. Image upload extensions are joined with commas, for
                    // example ".png,.jpg". With no restrictions, Accept is empty and
                    // AllowedFileExtensions is null.
                    result.HtmlEditorOptions = new DxHtmlEditorClientModel
                    {
                        MediaResizing = new DxHtmlEditorMediaResizingClientModel { Enabled = true },
                        StylingMode = default(DevExtreme.AspNet.Mvc.EditorStylingMode),
                        Placeholder = cell.Placeholder,
                        NativeValue = cell.NativeValue,
                        NativeHtmlValue = cell.NativeHtmlValue,
                        Toolbar = new DxHtmlEditorToolbarClientModel(),
                        Height = "100%",
                        AllowSoftLineBreak = true,
                        Value = string.IsNullOrEmpty(cell.Text) ?
                            cell.Value?.ToString() : cell.Text ,
                        ImageUpload = new DxHtmlEditorImageUploadClientModel()
                        {
                            FileUploaderOptions = new DxFileUploaderClientModel()
                            {
                                AllowedFileExtensions = cell.UploadRestrictions?.AllowedFileExtensions?.ToArray(),
                                Accept = string.Join(',', cell.UploadRestrictions?.AllowedFileExtensions ??
                                    Enumerable.Empty<string>()),
                            },
                        }
                    };

                    result.IsRichText = true;
                }
                else if (isTextArea)
                {
                    // NativeValue is copied here again, which matters when the multi-value branch
                    // above left it unset.
                    result.TextArea = new DxTextAreaClientModel()
                    {
                        Placeholder = cell.Placeholder,
                        Value = cellValue?.ToString(),
                    };
                    result.IsTextArea = true;
                    result.NativeValue = cell.NativeValue;
                }
                else if (isSwitch)
                {
                    // A switch only raises the flag; its value stays as assigned earlier in this
                    // method.
                    result.IsSwitch = true;
                }
                else if (isPicture)
                {
                    // Same uploader preparation as the earlier picture step, but selected by the
                    // isPicture argument and run after the value has been assigned.
                    await FillFileUploaderOptions(cell, cellValue, uploadFileIcon, uploadRestrictions, result);
                }
            }
        }

        /// <summary>
        /// Получаем данные для текстового вывода/редактирования файлового поля.
        /// </summary>
        /// <param name="cell">Модель данных поля представления.</param>
        /// <param name="cellValue">Текущее значение поля.</param>
        /// <param name="uploadFileIcon">Иконка загрузки.</param>
        /// <param name="uploadRestrictions">Ограничения на загружаемые файлы.</param>
        /// <param name="result">Настраиваемая модель с данными для передачи на клиент.</param>
        private async Task FillFileUploaderOptions(ValueFieldModelBase cell, object cellValue,
            IconModel uploadFileIcon, FileUploadRestrictionsModel uploadRestrictions,
            ValueFieldClientModel result)
        {
            // Only a string value counts as a file path; a model or any other object gives a null
            // value. A non-empty path such as "files/a.png" becomes "~/files/a.png" and is
            // resolved by Content against the application base.
            var filesPath = cellValue as string;
            result.Value = !string.IsNullOrEmpty(filesPath) ? _urlHelper.Content("~/" + filesPath) : null;

            // The template view receives the field together with the upload icon, and the icon is
            // wrapped with the "ds-upload-file-icon" CSS class.
            Tuple<ValueFieldModelBase, ExtendedIconModel> cellModel = Tuple
                .Create(cell, new ExtendedIconModel() { Icon = uploadFileIcon, Classes = "ds-upload-file-icon" });
            // The caller awaits this method, so EditCellTemplate and FileUploaderOptions are set
            // before it continues and a render exception reaches the caller.
            result.EditCellTemplate = await _viewRenderer.RenderAsync(GetViewPath(DatasetUploadFileEditCellTemplateView),
                cellModel, true);
            result.FileUploaderOptions = GetFileUploderClientModel(uploadRestrictions);
        }

        /// <summary>
        /// Формируем тип данных для клиентской части.
        /// </summary>
        /// <param name="presentationDataType">Тип данных из представления (от сервера).</param>
        /// <param name="dateTimeFormat">Форматы даты и времени.</param>
        /// <returns>Картеж с информацией о типе данных/формате значений для клиентской части.</returns>
        public (string dataType, object format) ConvertDataTypeAndFormat(string presentationDataType,
            DateTimeFormatInfoModel dateTimeFormat)
        {
            // A null type returns (null, null) before dateTimeFormat is touched.
            if (presentationDataType == null)
            {
                return (null, null);
            }

            string dataType = null;
            object format = null;
            // Matching is exact and case-sensitive. "Integer" gives ("number", "decimal"). "Real"
            // gives a number with a two-digit fixed-point format, so 3.14159 shows as 3.14.
            // "DateTime" joins the two patterns with a space, for example "dd.MM.yyyy HH:mm". Any
            // other name becomes "string" with no format. dateTimeFormat is read only in the Date,
            // Time and DateTime cases.
            switch (presentationDataType)
            {
                case "Integer":
                    dataType = "number";
                    format = "decimal";
                    break;
                case "Boolean":
                    dataType = "boolean";
                    break;
                case "Real":
                    dataType = "number";
                    format = new DxFormatClientModel { Type = "fixedPoint", Precision = 2};
                    break;
                case "Date":
                    dataType = "date";
                    format = dateTimeFormat.DateFormatPattern;
                    break;
                case "Time":
                    dataType = "datetime";
                    format = dateTimeFormat.TimeFormatPattern;
                    break;
                case "DateTime":
                    dataType = "datetime";
                    format = dateTimeFormat.DateFormatPattern + " " + dateTimeFormat.TimeFormatPattern;
                    break;
                default:
                    dataType = "string";
                    break;
            }

            return (dataType, format);
        }

        /// <summary>
        /// Builds a hidden uploader that sends files as soon as they are chosen to the upload
        /// action of the data service controller. With null restrictions, Accept is an empty string
        /// and the size limit and its message are null; otherwise extensions are joined with
        /// commas, for example ".pdf,.docx".
        /// </summary>
        private DxFileUploaderClientModel GetFileUploderClientModel(FileUploadRestrictionsModel uploadRestrictions)
        {
            return new DxFileUploaderClientModel()
            {
                UploadMode = "instantly",
                Visible = false,
                Accept = string.Join(",", uploadRestrictions?.AllowedFileExtensions ?? Enumerable.Empty<String>()),
                MaxFileSize = uploadRestrictions?.MaxFileSizeBytes,
                InvalidMaxFileSizeMessage = uploadRestrictions?.InvalidMaxFileSizeMessage,
                UploadUrl = _urlHelper.Action(_controllerNamesProvider.UploadFileMethodName,
                    _controllerNamesProvider.DataServiceControllerName)
            };
        }

        /// <summary>
        /// Создание KeyValue Boxа
        /// </summary>
        /// <param name="cell">Данные поля представления.</param>
        /// <param name="result">Модель для передачи на клиент.</param>
        /// <param name="searchSenderId">Айдишник комбобокса с объектами.</param>
        /// <param name="searchServerEventName">Запрос на сервер для получения данных совпадающих с искомой фразой.</param>
        /// <param name="cellValueModel">Данные поля представления в многострочном режиме отображения.</param>
        /// <param name="clearAllId">Айдишник кнопки "Очистить все"в в дропдауне.</param>
        /// <param name="ddBoxId">Айдишник DropDownBox в котором находится комбобокс.</param>
        /// <param name="texts">Текста для кнопок интерфейса и прочих строк "Поиск", "Нет данных" и т.д.</param>
        /// <param name="checkedIcon">Иконка для выделения ЗНАЧЕНИЯ в списке выбора.</param>
        /// <param name="fillEmptySelection">Как интерпретировать пустое значение из базы: как выбранное (true) или
        /// как невыбранное (false).</param>
        /// <exception cref="ArgumentNullException">Исключения вызова метода с некорректными значениями аргументов.</exception>
        private void CreateObjectSelectorClientModel(ValueFieldModelBase cell, ValueFieldClientModel result,
            string searchSenderId, string searchServerEventName, InplaceEditFieldMultiValueTextModel cellValueModel,
            string clearAllId, string ddBoxId, ValueFieldTextsModel texts, string checkedIcon, bool fillEmptySelection,
            ValueFieldModelBase.ObjectSelectorModes selectorMode)
        {
            // These ids and the value model are required only in selector mode, so they are
            // checked here and not by the caller. texts has already been checked by
            // FillValueClientModel.
            ArgumentNullException.ThrowIfNull(cellValueModel, nameof(cellValueModel));
            ArgumentNullException.ThrowIfNull(searchSenderId, nameof(searchSenderId));
            ArgumentNullException.ThrowIfNull(searchServerEventName, nameof(searchServerEventName));
            ArgumentNullException.ThrowIfNull(clearAllId, nameof(clearAllId));
            ArgumentNullException.ThrowIfNull(ddBoxId, nameof(ddBoxId));

            // Если Select box то работат с ключами а не значениями (порядок берем от списка если мульти селект
            // то норм)
            result.IsObjectSelector = true;
            result.UseTextForDisplay = cell.UseTextForDisplay;
            result.Text = !string.IsNullOrWhiteSpace(cell.Text) ? cell.Text : null;
            // When Values holds items, for example ["5"], they are used as they are. When Values
            // is null or empty, fillEmptySelection true gives an empty array and false gives null.
            // The same list instance is shared by the box value, the list's selected keys and the
            // load parameters.
            IList<string> selectedValues = cellValueModel.Values?.Count > 0 ? cellValueModel.Values :
                fillEmptySelection? Array.Empty<string>(): null;
            // The box and its inner list both use "key" as the stored value and "value" as the
            // displayed text. The list is grouped and asks the autocomplete action for "GroupBy"
            // data. Multi-select uses selection mode "all", and the max-items settings apply only
            // then. The no-data template is rendered synchronously by reading the render task's
            // Result.
            result.EditSearchDropDownBox = new AlfaEditSearchDropDownBoxControlClientModel
            {
                ControlOptions = new DxDropDownBoxClientModel
                {
                    DisplayExpr = "value",
                    ValueExpr = "key",
                    NoDataText = texts.NoDataToDisplayText,
                    Value = selectedValues,
                    Placeholder = cell.Placeholder,
                    SelectionMode = cell.IsMultiSelect ? "all" : "single",
                    DataSource = null,
                    ElementAttr = new Dictionary<string, string>
                    {
                        { "clearAllId", clearAllId },
                        { "id", ddBoxId },
                    },
                    ListOptions = new DxListClientModel
                    {
                        DisplayExpr = "value",
                        KeyExpr = "key",
                        SearchExpr = "value",
                        SelectionMode = cell.IsMultiSelect ? "all" : "single",
                        SelectedItemKeys = selectedValues,
                        ShowSelectionControls =  false,
                        SearchEnabled = true,
                        Grouped = true,
                        CollapsibleGroups = true,
                        NoDataTextTemplate = _viewRenderer.RenderAsync("~/ControlViews/NoDataSearchView.cshtml",
                            texts, true).Result,
                        DataSourceOptions = new DxDataSourceClientModel
                        {
                            LoadUrl = _urlHelper.Action(_controllerNamesProvider.GetAutocompleteDataMethodName,
                                _controllerNamesProvider.DataServiceControllerName),
                            LoadParams = new DxDataSourceLoadParamsClientModel
                            {
                                Senderid = searchSenderId,
                                EventType = searchServerEventName,
                                ResponseType = "GroupBy",
                                SelectedValues = selectedValues
                            }
                        }
                    },
                    CheckedIconPath = string.IsNullOrEmpty(checkedIcon) ? string.Empty : checkedIcon,
                    OnloadDropdownMaxItemsCount = cell.IsMultiSelect ? cell.OnloadDropdownMaxItemsCount : null,
                    MaxSelectedItemsExceededErrorMessage = cell.IsMultiSelect ? 
                        cell.MaxSelectedItemsExceededErrorMessage : null
                }
            };
            // The popup options and toolbar are attached after the box exists, through this local
            // alias of the result's control.
            AlfaEditSearchDropDownBoxControlClientModel control = result.EditSearchDropDownBox;
            List<ToolbarItemBaseClientModel> toolbarItems = new List<ToolbarItemBaseClientModel>();
            control.ControlOptions.DropDownOptions = new DxPopupClientModel
            {
                MinWidth = "300px",
                Height = "350px",
                HideOnOutsideClick = true,
                HideOnParentScroll = true,
            };
            // The advanced search button exists only in that mode. It sits on the bottom toolbar
            // and is added before the clear-all button.
            if (selectorMode == ValueFieldModelBase.ObjectSelectorModes.SelectorWithAdvancedSearch)
            {
                var advancedSearchButton = new ToolbarItemButtonClientModel
                {
                    Location = "after",
                    Toolbar = "bottom",
                    Name = "AdvanceSearch",
                    Options = new DxButtonClientModel
                    {
                        StylingMode = default(DevExtreme.AspNet.Mvc.ButtonStylingMode),
                        Text = texts.AdvancedSearchButtonCaption,

                    }
                };
                toolbarItems.Add(advancedSearchButton);
            }
            // Clear-all is always added. Its element id is clearAllId, the same value stored in
            // the box's clearAllId attribute, which links the box to this button.
            var clearAll = new ToolbarItemButtonClientModel
            {
                Location = "after",
                Toolbar = "top",
                Name = "ClearAll",
                Options = new DxButtonClientModel
                {
                    StylingMode = default(DevExtreme.AspNet.Mvc.ButtonStylingMode),
                    Icon = "close",
                    ElementAttr = new Dictionary<string, string> { { "id", clearAllId } },
                    Text = texts.ClearAllButtonCaption,
                },
            };
            toolbarItems.Add(clearAll);
            // The popup keeps a single toolbar list holding one or two buttons.
            control.ControlOptions.DropDownOptions.ToolbarItems = toolbarItems;
        }

        /// <summary>
        /// Создание range контрола
        /// </summary>
        /// <param name="cell">Данные поля представления.</param>
        /// <param name="result">Модель для передачи на клиент.</param>
        /// <param name="placeHolder">Подсказка в поле выбора.</param>
        /// <param name="texts">Текста для кнопок интерфейса.</param>
        /// <param name="clearAllId">Айдишник кнопки "Очистить все" в дропдауне.</param>
        /// <param name="ddBoxId">Айдишник DropDownBox в котором находится комбобокс.</param>
        /// <exception cref="ArgumentNullException">Исключения вызова метода с некорректными значениями аргументов.</exception>
        private void CreateRangeClientModel(ValueFieldModelBase cell, ValueFieldClientModel result, string placeHolder,
            ValueFieldTextsModel texts, string clearAllId, string ddBoxId)
        {
            // Range mode needs only these two ids; texts has already been checked by the caller.
            ArgumentNullException.ThrowIfNull(clearAllId, nameof(clearAllId));
            ArgumentNullException.ThrowIfNull(ddBoxId, nameof(ddBoxId));

            result.IsDropDownBox = true;
            // Indexes are sorted and shifted to one-based strings, so [2, 0] becomes ["1", "3"]
            // and null becomes an empty array. Duplicates are kept: [1, 1] gives ["2", "2"].
            var selectedValues = (cell.RangeSelectedIndexes ?? Enumerable.Empty<int>())
                .OrderBy(i => i)
                .ToArray()
                .Select(el => (el + 1).ToString())
                .ToArray();
            result.UseTextForDisplay = cell.UseTextForDisplay;
            result.Text = !string.IsNullOrWhiteSpace(cell.Text) ? cell.Text : null;
            // The box receives a fresh copy of the selected keys array.
            DxDropDownBoxClientModel dropDownBox = new DxDropDownBoxClientModel
            {
                DisplayExpr = "value",
                ValueExpr = "key",
                DataSource = null,
                Value = selectedValues.ToArray(),
                SelectionMode = cell.IsMultiSelect ? "all" : "single",
                Placeholder = cell.Placeholder,
                ElementAttr = new Dictionary<string, string>
                {
                    { "clearAllId", clearAllId },
                    { "id", ddBoxId },
                },
            };
            // The popup width is fixed at "300"; the toolbar is added only for multi-select.
            dropDownBox.DropDownOptions = new DxPopupClientModel
            {
                Width = "300",
            };
            List<ToolbarItemBaseClientModel> toolbarItems = new List<ToolbarItemBaseClientModel>();
            // A single-select range gets no buttons, and its ToolbarItems stays unset. In
            // multi-select the clear-all button's id matches the box's clearAllId attribute, as in
            // selector mode.
            if (cell.IsMultiSelect == true)
            {
                var selectAll = new ToolbarItemButtonClientModel
                {
                    Location = "before",
                    Toolbar = "top",
                    Name = "SelectAll",
                    Options = new DxButtonClientModel
                    {
                        StylingMode = default(DevExtreme.AspNet.Mvc.ButtonStylingMode),
                        Icon = "check",
                        Text = texts.SelectAllButtonCaption,
                    }
                };

                var clearAll = new ToolbarItemButtonClientModel
                {
                    Location = "after",
                    Toolbar = "top",
                    Name = "ClearAll",
                    Options = new DxButtonClientModel
                    {
                        StylingMode = default(DevExtreme.AspNet.Mvc.ButtonStylingMode),
                        Icon = "close",
                        Text = texts.ClearAllButtonCaption,
                        ElementAttr = new Dictionary<string, string> { { "id", clearAllId } },
                    }
                };

                toolbarItems.Add(selectAll);
                toolbarItems.Add(clearAll);
                dropDownBox.DropDownOptions.ToolbarItems = toolbarItems;
            }
            // The box is assigned to the result only after its popup options are complete.
            result.DropDownBox = dropDownBox;
        }
    }
}
