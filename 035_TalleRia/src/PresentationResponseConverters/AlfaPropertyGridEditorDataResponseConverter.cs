/*
 * Turns a property-grid command response that carries an editor into the client data a drop-down
 * list needs. Convert reads the response's Editor and picks a branch by its runtime type. A plain
 * chooser or an icon chooser becomes an array of list items, and the response ID is kept as the
 * Sender. Any other editor type throws, and so does a missing editor.
 */
using TalleRia.Models.ClientContentModels.AlfaPropertyGrid;
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response.AlfaControlModels.PropertyGrid;
using Microsoft.AspNetCore.Mvc;

namespace TalleRia.PresentationResponseConverters;

public class AlfaPropertyGridEditorDataResponseConverter
{
    private readonly IUrlHelper _urlHelper;

    public AlfaPropertyGridEditorDataResponseConverter(IUrlHelper urlHelper)
    {
        _urlHelper = urlHelper;
    }

    /// <summary>
    /// Throws InvalidOperationException when Editor is null and NotImplementedException for an
    /// editor type not handled below. A null Sender ID becomes an empty string.
    /// </summary>
    public AlfaPropertyGridControlDataClientModel Convert(
        PropertyGridCommandResponseModel model)
    {
        var editor = model.Editor
            ?? throw new InvalidOperationException("Editor cannot be null in the response converter.");

        switch (editor)
        {
            case PropertyGridItemChooserModel chooserModel:
                // Keys are 1-based positions as strings, so items ["A", "B"] give keys "1" and
                // "2". Null Items give an empty array.
                var chooserClientItems = (chooserModel.Items ?? [])
                    .Select((item, index) =>
                        new TalleRia.Models.ClientContentModels.DxListItemClientModel
                        {
                            Key = (index + 1).ToString(),
                            Value = item,
                        })
                    .ToArray();

                return new AlfaPropertyGridControlDataClientModel
                {
                    Content = chooserClientItems,
                    Sender = model.ID ?? string.Empty
                };

            case PropertyGridIconChooserModel iconChooserModel:
                var iconClientItems = (iconChooserModel.Items ?? [])
                    .Select((item, index) =>
                        new TalleRia.Models.ClientContentModels.DxListItemClientModel
                        {
                            Key = (index + 1).ToString(),
                            Value = item.IconName,
                            Icon = _urlHelper.Content("~/" + item.IconRelativePath)
                        })
                    .ToArray();

                return new AlfaPropertyGridControlDataClientModel
                {
                    Content = iconClientItems,
                    Sender = model.ID ?? string.Empty
                };

            default:
                throw new NotImplementedException(
                    $"Client converter for editor {editor.GetType().FullName} is not implemented.");
        }
    }
}
