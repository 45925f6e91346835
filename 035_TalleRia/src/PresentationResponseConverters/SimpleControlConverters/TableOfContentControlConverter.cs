/*
 * Builds one table-of-contents client model from a presentation model. Each item is rendered
 * through the same Razor item view into an HTML string, which is stored with that item's copied
 * fields. Items are handled in input order, with each render awaited before the next starts, so
 * the output order matches the input. A null item list gives an empty list, not null.
 */
using System;
using System.Collections.Generic;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response.AlfaControlModels;
using Microsoft.AspNetCore.Mvc;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters;

public class TableOfContentControlConverter : IPresentationModelToClientModelConverter<TableOfContentControlModel>
{
    private readonly IUrlHelper _urlHelper;
    private readonly ViewToStringRenderer _viewRenderer;

    public TableOfContentControlConverter(IUrlHelper urlHelper, ViewToStringRenderer viewRenderer)
    {
        _urlHelper = urlHelper;
        _viewRenderer = viewRenderer;
    }

    public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(TableOfContentControlModel tocModel)
    {
        var result = new TableOfContentControlClientModel();

        result.Items = new List<TableOfContentControlItemClientModel>();

        // Set on the first item and kept for all later ones, so every item uses the same view
        // path; with no items it is never set.
        string template = null;

        if (tocModel.Items != null)
        {
            foreach (var item in tocModel.Items)
            {
                if (template == null)
                    template = "~/ControlViews/TableOfContentItemTemplateView.cshtml";

                string renderedTemplate = await _viewRenderer.RenderAsync<TableOfContentControlItemModel>(template, item);

                result.Items.Add(ConvertItem(item, renderedTemplate));
            }
        }

        // Called after all items are added, so the yielded model already holds the full item list.
        AlfaViewControlResponseCommonConverter.SetCommonProps(result, tocModel);

        yield return result;

        yield break;
    }

    /// <summary>
    /// Copies the item's fields one to one; Template gets the rendered HTML string, not the view
    /// path.
    /// </summary>
    private TableOfContentControlItemClientModel ConvertItem(TableOfContentControlItemModel item, string template)
    {
        return new TableOfContentControlItemClientModel
        {
            Id = item.Id,
            Caption = item.Caption,
            Error = item.Error,
            Warning = item.Warning,
            Hint = item.Hint,
            Template = template,
            NoViolationsText = item.NoViolationsText,
        };
    }
}
