/*
 * Turns a system-message toast presentation model into one client toast model. The message body is
 * rendered from a Razor view into an HTML string and used as the content template, display
 * settings are copied across, and a vertical anchor is chosen from the model's position. Common
 * properties are applied last, and the async iterator yields exactly one result.
 */
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response.AlfaControlModels.Toast;
using System;
using System.Collections.Generic;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters;

public class SystemMessageToastConverter : IPresentationModelToClientModelConverter<SystemMessageToastModel>
{
    private readonly ViewToStringRenderer _viewRenderer;

    public SystemMessageToastConverter(ViewToStringRenderer viewRenderer)
    {
        _viewRenderer = viewRenderer;
    }

    public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(SystemMessageToastModel aModel)
    {
        var alfaModel = new AlfaToastClientModel
        {
           
        };

        var dxModel = new DxToastClientModel();

        dxModel.ContentTemplate = await _viewRenderer.RenderAsync("~/ControlViews/SystemMessageToastView.cshtml", aModel);

        dxModel.DisplayTime = aModel.DisplayTime;
        dxModel.Height = aModel.Height;
        dxModel.Width = aModel.Width;
        dxModel.HideOnOutsideClick = aModel.HideOnOutsideClick;
        dxModel.CloseOnClick = aModel.CloseOnClick;
        dxModel.HideOnParentScroll = aModel.HideOnParentScroll;
        // Invisible maps to false; otherwise Visible is left null rather than true, so the setting
        // is simply not sent.
        dxModel.Visible = aModel.Invisible ? false : null;

        alfaModel.Options = dxModel;

        var result = alfaModel;

        // Only TopCenter anchors at the top, shifted 50 down; every other position value falls to
        // bottom center, shifted 50 up.
        if(aModel.Position == MibeNor.Model.Response.AlfaControlModels.PositionType.TopCenter)
        {
            result.Options.Position = new DxPositionConfig {  My = "top center", At = "top center", Offset = "0 50" };
        }
        else
        {
            result.Options.Position = new DxPositionConfig { My = "bottom center", At = "bottom center", Offset = "0 -50" };
        }

        // Runs after Options and Position are filled, so the whole client model is complete before
        // common settings are added.
        AlfaViewControlResponseCommonConverter.SetCommonProps(result, aModel);

        yield return result;

        yield break;
    }
}
