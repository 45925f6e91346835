/*
 * Turns a selector control's presentation model into its client model: an optional toolbar built
 * from the panel's label, item select box and create-missing button, plus the embedded sub-view
 * converted through the injected view-model converter. Convert is the only entry point, and the
 * class holds nothing but that converter, so separate calls share no other state.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxToolbar;
using TalleRia.PresentationResponseConverters.SimpleControlConverters;
using MibeNor.Model.Response;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TalleRia.PresentationResponseConverters;

public class SelectorControlConverter
{
    /// <summary>
    /// The converter yields a sequence of client models, and only its first element is used below.
    /// </summary>
    public readonly IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaViewModel> _viewModelConverter;

    public SelectorControlConverter(IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaViewModel> viewModelConverter)
    {
        _viewModelConverter = viewModelConverter;
    }

    public async Task<SelectorControlClientModel> Convert(SelectorControlModel controlModel)
    {
        var selectorPanel = controlModel.Panel;
        ToolbarClientModel selectorToolbarClientModel;
        // Stays null unless a select box item is added, so the client gets a widget type name only
        // when the toolbar contains one.
        string? classSelectorControlWidgetTypeName = null;
        // With no panel the toolbar is null rather than empty, so ClassSelectorContent is null in
        // the result.
        if (selectorPanel != null)
        {
            // Items are appended in a fixed order (label, select box, create button), all at
            // location "before". A panel with none of the three still yields a toolbar with an
            // empty Items list.
            List<ToolbarItemBaseClientModel> selectorToolbarItems = [];
            if (!string.IsNullOrEmpty(selectorPanel.ItemsSelectorLabel))
            {
                var tbiText = new ToolbarItemTextClientModel()
                {
                    Location = "before",
                    Text = selectorPanel.ItemsSelectorLabel
                };
                selectorToolbarItems.Add(tbiText);
            }
            if (selectorPanel.ItemsSelector != null)
            {
                var selectorSelectBox = SelectBoxConverter.Convert(selectorPanel.ItemsSelector);
                // These override whatever SelectBoxConverter set, so the user can pick only from
                // the listed items and cannot type or search.
                selectorSelectBox.AcceptCustomValue = false;
                selectorSelectBox.SearchEnabled = false;
                var tbiSelectBox = new ToolbarItemSelectBoxClientModel()
                {
                    Location = "before",
                    Options = selectorSelectBox,
                    Disabled = selectorPanel.ItemsSelector.Disabled
                };
                classSelectorControlWidgetTypeName = tbiSelectBox.Widget;
                selectorToolbarItems.Add(tbiSelectBox);
            }
            if (selectorPanel.CreateMissingItemButton != null)
            {
                // Only the converted button's Options are reused. The Disabled flag is taken
                // straight from the presentation model.
                var createMissingButtonData = ButtonConverter.Convert(selectorPanel.CreateMissingItemButton);
                var createMissingButton = new ToolbarItemButtonClientModel()
                {
                    Location = "before",
                    Options = createMissingButtonData.Options,
                    Disabled = selectorPanel.CreateMissingItemButton.Disabled
                };
                selectorToolbarItems.Add(createMissingButton);
            }

            selectorToolbarClientModel = new ToolbarClientModel() { Items = selectorToolbarItems };
        }
        else
        {
            selectorToolbarClientModel = null;
        }

        var subview = controlModel.Content?.ViewModel;
        // A null Content or ViewModel, or an empty converted sequence, gives a null View. A first
        // item that is not an AlfaViewClientModel makes the cast throw.
        TalleRia.Models.ClientContentModels.AlfaViewClientModel? alfaClientModel =
            subview == null ? null : (TalleRia.Models.ClientContentModels.AlfaViewClientModel)await _viewModelConverter.Convert(subview).FirstOrDefaultAsync();

        return new SelectorControlClientModel
        {
            ContainerId = controlModel.Id,
            ClassSelectorContent = selectorToolbarClientModel,
            ClassSelectorCssSelector = "#" + controlModel.Id + " .selector_class",
            View = alfaClientModel,
            ClassSelectorControlWidgetTypeName = classSelectorControlWidgetTypeName
        };
    }
}
