/*
 * Turns an "about" dialog presentation model into one client message-dialog model. It first
 * resolves the logo URL and then renders the dialog body from a Razor view into an HTML string.
 * Each dialog button becomes a bottom-toolbar button, and all of them share one colour style. The
 * popup options and the rendered HTML are wrapped into the single item that the async stream
 * yields.
 */
using TalleRia.Models.ClientContentModels.DxToolbar;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc.Rendering;
using MibeNor.Model.Response;
using MibeNor;
using MibeNor.Configuration;
using TalleRia.Models.ClientContentModels;
using System;
using TalleRia.Support;


namespace TalleRia.PresentationResponseConverters
{
    /// <summary>
    /// Конвертер для вывода диалога "О системе"
    /// </summary>
    public class AboutBriritorDialogResponseConverter : IPresentationModelToClientModelConverter<AboutBriritorDialogModel>
    {
        private readonly ViewToStringRenderer _viewRenderer;
        private readonly IClientMediaUnitProvider _unitProvider;
        private readonly IIconSourceUrlProvider _iconUrlProvider;

        public AboutBriritorDialogResponseConverter(ViewToStringRenderer viewRenderer, IClientMediaUnitProvider unitProvider, IIconSourceUrlProvider iconUrlProvider)
        {
            _viewRenderer = viewRenderer;
            _unitProvider = unitProvider;
            _iconUrlProvider = iconUrlProvider;
        }

        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(AboutBriritorDialogModel presModel)
        {
            // The model is changed in place before rendering, so the view reads the resolved icon
            // URL instead of the relative path it arrived with.
            presModel.LogoImageRelPath = _iconUrlProvider.GetIconSourceUrl(presModel.LogoImageRelPath);

            // The rendered HTML becomes ContentHtml of the yielded model, so it must be awaited
            // before that model is built.
            var content = await _viewRenderer.RenderAsync("~/ControlViews/AboutBriritorDialogView.cshtml", presModel);

            // One dictionary instance is created and handed to every button, so all buttons get
            // identical colours.
            IDictionary<string, string> buttonAttributes = new Dictionary<string, string>();
            // With text colour white and back colour navy this gives
            // "color:white;background-color:navy;". A null colour leaves its property empty, as in
            // "color:;".
            string style = "color:" + presModel.ButtonTextColor + ";" +
                           "background-color:" + presModel.ButtonBackColor + ";";
            buttonAttributes.Add("style", style);

            // A null Buttons list gives an empty toolbar. Buttons keep their model order at the
            // "after" end of the bottom toolbar, and each button's Result is passed as its
            // Command.
            var buttons = (presModel.Buttons ?? Enumerable.Empty<DialogButtonElementModel>()).Select(dbtn => new ToolbarItemButtonClientModel
            {
                CssClass = "edt_btn",
                Location = "after",
                Toolbar = "bottom",
                Options = new DxButtonClientModel
                {
                    Text = dbtn.Text,
                    Command = dbtn.Result,
                    IsDefault = dbtn.IsDefault,
                    ElementAttr = buttonAttributes
                }
            }).ToArray();

            // Height and Width go through the unit provider to become CSS unit strings for the
            // popup.
            var options = new DxPopupClientModel
            {
                Title = presModel.Title,
                Height = _unitProvider.GetCssUnits(presModel.Height),
                Width = _unitProvider.GetCssUnits(presModel.Width),
                ToolbarItems = buttons
            };

            // Exactly one client model is produced, and ReloadOnClose and CloseEventTypeName are
            // copied unchanged from the presentation model.
            yield return new AlfaMessageDialogClientModel
            {
                ReloadOnClose = presModel.ReloadOnClose,
                CloseEventTypeName = presModel.CloseEventTypeName,
                ContentHtml = content,
                Options = options,
            };
        }
    }
}
