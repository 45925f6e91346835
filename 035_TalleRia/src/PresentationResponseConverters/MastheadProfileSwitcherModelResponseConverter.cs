/*
 * Turns a masthead profile switcher model into the client select-box model. Caption, placeholder
 * and custom id go straight onto the select box, and the dropdown popup gets a fixed width
 * converted to CSS units plus an 80vh height cap. Each source item becomes a client item whose
 * template is HTML rendered from a Razor view, and the selected item's id becomes the box value.
 */
using MibeNor.Configuration;
using MibeNor.Model.Response;
using TalleRia.Models.ClientContentModels;
using TalleRia.Support;
using Microsoft.AspNetCore.Mvc;

namespace TalleRia.PresentationResponseConverters
{
    public class MastheadProfileSwitcherModelResponseConverter
    {
        #region Fields and Properties
        private IClientMediaUnitProvider _unitProvider;
        private readonly ViewToStringRenderer _viewRenderer;

        /// <summary>
        /// This is a raw number, not a CSS string; GetCssUnits turns it into the unit string set as
        /// the popup width.
        /// </summary>
        private const double ProfileSwitcherWidth = 450;
        #endregion

        public MastheadProfileSwitcherModelResponseConverter(IClientMediaUnitProvider unitProvider, ViewToStringRenderer viewRenderer)
        {
            _unitProvider = unitProvider;
            _viewRenderer = viewRenderer;
        }

        public async Task<DxProfileSwitcherSelectBoxClientModel> Convert(MastheadProfileSwitcherModel mhProfileSwitcherModel)
        {
            DxProfileSwitcherSelectBoxClientModel model = new DxProfileSwitcherSelectBoxClientModel
            {
                Label = mhProfileSwitcherModel.Caption,
                DropDownOptions = new DxPopupClientModel
                {
                    Width = _unitProvider.GetCssUnits(ProfileSwitcherWidth),
                    MaxHeight = "80vh",
                    WrapperAttr = new Dictionary<string, string>
                    {
                        { "class", "profile-switcher-dropdown" }
                    }
                },
                StylingMode = "filled",
                Placeholder = mhProfileSwitcherModel.Placeholder,
                ElementAttr = new Dictionary<string, string>
                {
                    { "data-id", mhProfileSwitcherModel.CustomId }
                },
            };

            List<DxProfileSwitcherItemClientModel> items = new List<DxProfileSwitcherItemClientModel>();

            foreach (var item in mhProfileSwitcherModel.Items)
            {
                // Each item's template is rendered from the partial view with the item as its
                // model, and the renders are awaited one after another, so conversion time grows
                // with the item count.
                DxProfileSwitcherItemClientModel profileSwitcherItemModel = new DxProfileSwitcherItemClientModel(item.Id, item.Caption, item.Description, item.Selected)
                {
                    Icon = item.Icon,
                    KbShortcutKey = item.KbShortcutKey,
                    Template = await _viewRenderer.RenderAsync(@"~/ControlViews/MastheadProfileSwitcherItemView.cshtml", item, true)
                };

                items.Add(profileSwitcherItemModel);

                // If several items are marked selected, the last one becomes Value; if none is
                // selected, Value is never assigned here.
                if (item.Selected)
                {
                    model.Value = item.Id;
                }
            }

            model.Items = items;

            return model;
        }
    }
}
