/*
 * Builds the client model for a message dialog. The dialog body is rendered from a Razor view to
 * HTML, each dialog button becomes a toolbar button, and the popup's size comes from the media
 * unit provider. Convert yields exactly one dialog client model per call, combining these parts.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxToolbar;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalleRia.PresentationResponseConverters
{
    /// <summary>
    /// конвертор модели диалогового окна сообщения в клиентскую модель
    /// </summary>
    public class MessageDialogResponseConverter : IPresentationModelToClientModelConverter<MibeNor.Model.Response.DialogModel>
    {
        /// <summary>
        /// модел представления рендер
        /// </summary>
        readonly ViewToStringRenderer _viewRenderer;
        /// <summary>
        /// медия unit элемент провайдер
        /// </summary>
        readonly MibeNor.Configuration.IClientMediaUnitProvider _unitProvider;
        /// <summary>
        /// конструктор с сервисами
        /// </summary>
        /// <param name="viewRenderer"></param>
        /// <param name="unitProvider"></param>
        public MessageDialogResponseConverter(ViewToStringRenderer viewRenderer, MibeNor.Configuration.IClientMediaUnitProvider unitProvider)
        {
            _viewRenderer = viewRenderer;
            _unitProvider = unitProvider;
        }

        /// <summary>
        /// преобразовать в клиентскую модель
        /// </summary>
        /// <param name="presModel">представления модел</param>
        /// <returns></returns>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(MibeNor.Model.Response.DialogModel presModel)
        {
            // The whole presentation model is passed to the view, so the HTML body reflects
            // whatever the view reads from it.
            string view = await _viewRenderer.RenderAsync("~/ControlViews/MessageDialogView.cshtml", presModel);

            // A null Buttons list yields an empty array. Each button keeps its Text and its
            // default and close flags, and its Result is sent as the command. All buttons are
            // placed after the other items on the bottom toolbar.
            ToolbarItemButtonClientModel[] buttons = (presModel.Buttons ?? Enumerable.Empty<MibeNor.Model.Response.DialogButtonElementModel>()).Select((dbtn) =>
            {
                return new ToolbarItemButtonClientModel()
                {
                    CssClass = "edt_btn",
                    Location = "after",
                    Toolbar = "bottom",
                    Options = new DxButtonClientModel()
                    {
                        Text = dbtn.Text,
                        Command = dbtn.Result,
                        IsDefault = dbtn.IsDefault,
                        IsCloseButton = dbtn.IsCloseButton
                    }
                };
            }).ToArray();

            DxPopupClientModel popupModel = new DxPopupClientModel() { 
                Title = presModel.Title,
                Height= _unitProvider.GetCssUnits(presModel.Height), 
                Width= _unitProvider.GetCssUnits(presModel.Width),
                ToolbarItems = buttons,
            };

            // ReloadOnClose and CloseEventTypeName pass through unchanged, alongside the rendered
            // HTML and the popup options.
            yield return new AlfaMessageDialogClientModel()
            {
                ReloadOnClose = presModel.ReloadOnClose,
                CloseEventTypeName = presModel.CloseEventTypeName,
                ContentHtml = view,
                Options = popupModel
            };
        }
    }
}
