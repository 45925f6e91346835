/*
 * Turns an edit-dialog presentation model into one client popup model for the browser. Convert
 * renders the dialog view to HTML and builds bottom-toolbar items from the dialog buttons and an
 * optional steps select box. It then sizes the popup against the client window held in the shared
 * composition state and attaches the view's client script taken from the view converter. The model
 * is returned as a one-item async stream. ConvertCommandResponseModel separately maps a
 * popup-removal command to a client command.
 */
using System;
using System.Linq;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxToolbar;
using MibeNor.Configuration;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using TalleRia.Support;
using System.Collections.Generic;
using TalleRia.Models.PresentationObjectsClientModels;

namespace TalleRia.PresentationResponseConverters
{
    public class EditDialogResponseConverter
    {
        private readonly IPresentationModelToClientModelConverter<AlfaViewModel> _viewConverter;
        private readonly ViewToStringRenderer _viewRenderer;
        private readonly IClientMediaUnitProvider _unitProvider;
        /// <summary>
        /// Supplies the client media read in Convert; when it has no window, the dialog keeps the
        /// sizes from the presentation model.
        /// </summary>
        private readonly ViewCompositionState _compositionState;

        public EditDialogResponseConverter(IPresentationModelToClientModelConverter<AlfaViewModel> viewConverter, ViewToStringRenderer viewRenderer, IClientMediaUnitProvider unitProvider, ViewCompositionState compositionState)
        {
            _viewConverter = viewConverter;
            _viewRenderer = viewRenderer;
            _unitProvider = unitProvider;
            _compositionState = compositionState;
        }

        /// <summary>
        /// Each dialog button becomes an item on the right ("after") side of the bottom toolbar,
        /// and its editor event name becomes the command the client raises on click.
        /// </summary>
        private ToolbarItemButtonClientModel ConvertButton(DialogButtonModel button)
            => new ToolbarItemButtonClientModel
            {
                Toolbar = "bottom",
                Location = "after",
                Options = new DxButtonClientModel
                {
                    Text = button.Caption,
                    IsPrimary = button.IsPrimary,
                    Command = button.EditorEventName,
                    SubmitOnClick = button.SubmitOnClick,
                    Disabled = button.Disabled,
                    ContextInfo = button.ContextInfo
                }
            };

        /// <summary>
        /// Throws before any rendering when the view is null, since ViewId and ContentScript below
        /// both read it.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(EditDialogModel presModel)
        {
            if (presModel.ViewModel == null)
            {
                throw new InvalidOperationException("View for edit dialog is null.");
            }

            var viewContentHtml = await _viewRenderer.RenderAsync("~/ControlViews/EditDialogView.cshtml", presModel, true);

            // Buttons are added first and the steps caption and select box after them, so the
            // toolbar list keeps that order.
            var buttonList = new List<ToolbarItemBaseClientModel>();
            if (presModel.DialogButtons != null)
                buttonList.AddRange(presModel.DialogButtons.Select(ConvertButton));

            if (presModel.StepsList != null)
            {
                string? selectedStep = null;
                var stepsList = new List<DxSelectBoxItemClientModel>();
                // When several steps are marked Selected, the last one wins; when none is,
                // selectedStep stays null and the select box starts with no value.
                foreach (var step in presModel.StepsList.Items)
                {
                    // Every step item carries the same server event name and parameter name, so
                    // choosing any step raises one server event that differs only by the step's
                    // Value.
                    var stepInfo = new DxSelectBoxItemClientModel
                    {
                        Key = step.Value,
                        Value = step.Caption,
                        Command = presModel.StepsListServerEventTypeName,
                        CommandParamPropName =  presModel.StepsListServerEventParamName
                    };
                    stepsList.Add(stepInfo);
                    if (step.Selected)
                        selectedStep = step.Value;
                }

                var stepsListOptions = new DxSelectBoxClientModel
                {
                    DataSource = stepsList,
                    Value = selectedStep,
                    Hint = presModel.StepsListHint,
                    SearchEnabled = false
                };

                // The caption is added only when it is non-empty, and it sits on the left
                // ("before") ahead of the select box.
                if (!string.IsNullOrEmpty(presModel.StepsListCaption))
                {
                    var stepCaption = new ToolbarItemTextClientModel
                    {
                        Text = presModel.StepsListCaption,
                        Location = "before",
                        Toolbar = "bottom"
                    };
                    buttonList.Add(stepCaption);
                }

                var stepsListBar = new ToolbarItemSelectBoxClientModel
                {
                    Options = stepsListOptions,
                    Location = "before",
                    Toolbar = "bottom"
                };
                buttonList.Add(stepsListBar);
            }

            var frameWidth = presModel.FrameWidth;
            var frameHeight = presModel.FrameHeight;
            
            // Ограничиваем размер диалога размером клиентского окна браузера
            var clientWindow = _compositionState.ClientMedia?.Window;
            // With no client window known, the frame sizes from the model are used unchanged.
            if (clientWindow != null)
            {
                // Width is clamped to the window and then widened by 50, and height is only
                // clamped. For example, a frame of 1200 in a 1000 window gives 1050, a frame of
                // 600 gives 650, and a height of 900 in a 700 window gives 700.
                frameWidth = Math.Min(frameWidth, clientWindow.InnerWidth) + 50;
                frameHeight = Math.Min(frameHeight, clientWindow.InnerHeight);
            }
            
            // A non-empty ViewWidth overrides the computed width. A Position makes the popup full
            // viewport height and takes its placement from SubViewResponseConverter; otherwise
            // placement uses "none fit" collision and the height is capped at 90vh.
            var model = new AlfaEditDialogClientModel
            {
                ContentHtml = viewContentHtml,
                Options = new DxPopupClientModel
                {
                    Title = presModel.DialogCaption,
                    Width = string.IsNullOrEmpty(presModel.ViewWidth) ? _unitProvider.GetCssUnits(frameWidth) : presModel.ViewWidth,
                    Height = !string.IsNullOrEmpty(presModel.Position) ? "100vh" : _unitProvider.GetCssUnits(frameHeight),
                    ToolbarItems = buttonList,
                    DragEnabled = true,
                    ResizeEnabled = true,
                    Container = "body",
                    Position = string.IsNullOrEmpty(presModel.Position) ? new DxPositionConfig { Collision = "none fit" } : SubViewResponseConverter.GetPositionConfig(presModel.Position),
                    MaxHeight = !string.IsNullOrEmpty(presModel.Position) ? "100vh" : "90vh",
                    MaxWidth = "90vw",
                    HideOnOutsideClick = presModel.PopupWindow,
                    WrapperAttr = new Dictionary<string, string?> { { "class", "edit-dialog-popup" } }
                },
                ContainerId = presModel.Id,

                CrossClickEventName = presModel.CrossClickEventName,
                ViewId = presModel.ViewModel.Id,
                ContentScript = (AlfaViewClientModel)await _viewConverter.Convert(presModel.ViewModel).FirstAsync()
            };

            // File-upload dialogs replace the whole wrapper attribute dictionary, so they carry
            // only the file-upload class and not edit-dialog-popup.
            if (presModel.Type == EditDialogModelTypes.FileUpload)
            {
                model.Options.WrapperAttr = new Dictionary<string, string?> { { "class", "alfa-file-upload-popup" } };
            }

            // Only the first control of the view script is checked. When it is a container holding
            // an explorer with tree-list options, the tree is fixed to height 350 and flagged as
            // shown inside a popup.
            if (model.ContentScript != null && model.ContentScript.controls.Count > 0)
            {
                if (model.ContentScript.controls[0] is PresentationControlContainerClientModel container &&
                    container.PresentationObject is PresentationExplorerClientModel explorer)
                {
                    if (explorer.Tree != null && explorer.Tree.TreeListOptions != null)
                    {
                        explorer.Tree.TreeListOptions.Height = "350";
                        explorer.Tree.TreeListOptions.IsExplorerInPopUp = true;
                    }
                }
            }
            // Exactly one model is yielded per call.
            yield return model;
        }

        /// <summary>
        /// The as-cast turns any other type, or null, into null, which reaches the throwing arm. A
        /// missing SenderId is sent as an empty string.
        /// </summary>
        public ControlDataBaseClientModel ConvertCommandResponseModel(ResponseModelPart model)
            => (model as RemovePopupModel) switch
            {
                RemovePopupModel cmd => new EditDialogCommandResponseClientModel
                {
                    Sender = cmd.SenderId ?? string.Empty,
                    Command = "remove-popup"
                },
                _ => throw new InvalidOperationException($"Unknown Editor Dialog Command response type: {model?.GetType().FullName ?? "(null)"}")
            };
    }
}
