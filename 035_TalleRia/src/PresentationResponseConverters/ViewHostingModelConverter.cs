/*
 * Turns a ViewHostingModel into entries on the client response. Exactly one branch runs: the view
 * model if present, otherwise the content area model. That branch first converts the model into
 * client control models and adds each one as a script block. It then renders a partial Razor view
 * of the same model and adds the HTML aimed at the hosting element. GetTargetId picks that
 * element, and the MainContent location always resolves to a fixed id.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.AlfaContentArea;
using TalleRia.Support;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TalleRia.PresentationResponseConverters
{
    public class ViewHostingModelConverter
    {
        /// <summary>
        /// Yields client control models for a view; only the first one is used.
        /// </summary>
        readonly IPresentationModelToClientModelConverter<AlfaViewModel> _viewConverter;
        readonly IPresentationModelToClientModelConverter<ContentAreaModel> _contentAreaConverter;
        /// <summary>
        /// Renders views by name through the engine's search locations, since this class passes
        /// bare view names rather than paths.
        /// </summary>
        readonly ViewToStringRenderer _viewRender;
        /// <summary>
        /// Resolves icon sources that are neither inline Base64 nor already a URL.
        /// </summary>
        readonly IIconSourceUrlProvider _iconUrlProvider;

        public ViewHostingModelConverter(
            IPresentationModelToClientModelConverter<AlfaViewModel> viewConverter,
            IPresentationModelToClientModelConverter<ContentAreaModel> contentAreaConverter,
            ViewToStringRenderer viewRender, IIconSourceUrlProvider iconUrlProvider)
        {
            _viewConverter = viewConverter;
            _contentAreaConverter = contentAreaConverter;
            _viewRender = viewRender;
            _iconUrlProvider = iconUrlProvider;
        }

        /// <summary>
        /// A model with neither sub-model throws, whether it is caught by IsEmpty or by the final
        /// else.
        /// </summary>
        public async Task Convert(ViewHostingModel aModel, AlfaResponseClientModel respClientModel)
        {
            if (aModel.IsEmpty)
                throw new System.InvalidOperationException("Both ViewModel and ContentAreaModel are null in MainContentModel.");

            // A view model takes precedence, so a content area model sent alongside it is ignored.
            if (aModel.ViewModel != null)
            {
                await ConvertViewModelInternal(respClientModel, aModel);
            }
            else if (aModel.ContentAreaModel != null)
            {
                await ConvertContentAreaModelInternal(respClientModel, aModel);
            }
            else
            {
                throw new System.InvalidOperationException("Both ViewModel and ContentAreaModel are null in MainContentModel.");
            }
        }

        private async Task ConvertViewModelInternal(AlfaResponseClientModel respClientModel, ViewHostingModel aModel)
        {
            string targetId = GetTargetId(aModel);

            // The script for the view's client model is added before its HTML block, so within
            // this call the response lists scripts first.
            await foreach (var element in ConvertView(aModel.ViewModel))
                respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = element.Type, content = element });

            string viewName = string.Empty;
            // Every listed location except ContentArea renders "AlfaView"; ContentArea renders
            // "ContentAreaItemView".
            switch (aModel.Location)
            {
                case ViewHostingLocation.MainContent:
                case ViewHostingLocation.SubView:
                case ViewHostingLocation.ExplorerRightPart:
                    viewName = "AlfaView";
                    break;
                case ViewHostingLocation.ContentArea:
                    viewName = "ContentAreaItemView";
                    break;
                case ViewHostingLocation.ContentAreaItem:
                    viewName = "AlfaView";
                    break;
            }

            string html = await _viewRender.RenderAsync(viewName, aModel.ViewModel, true);
            // Only ContentAreaItem gets the "outer" insert type; every other location, and every
            // content area render, uses "inner".
            AlfaHtmlBlockClientModel contentModel = new AlfaHtmlBlockClientModel()
            {
                inserttype = aModel.Location == ViewHostingLocation.ContentAreaItem ? "outer" : "inner",
                sourceid = targetId,
                content = html,
            };

            respClientModel.AddHtml(contentModel);
        }

        private async Task ConvertContentAreaModelInternal(AlfaResponseClientModel respClientModel, ViewHostingModel aModel)
        {
            string targetId = GetTargetId(aModel);

            await foreach (var element in ConvertContentArea(aModel.ContentAreaModel, aModel.Location))
                respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = element.Type, content = element });

            // Runs after ConvertContentArea has been fully enumerated, so any icon URL it resolved
            // on the model is already present when the view renders.
            string html = await _viewRender.RenderAsync("ContentAreaView", aModel.ContentAreaModel, true);
            AlfaHtmlBlockClientModel contentModel = new AlfaHtmlBlockClientModel()
            {
                inserttype = "inner",
                sourceid = targetId,
                content = html,
            };

            respClientModel.AddHtml(contentModel);
        }

        /// <summary>
        /// Takes only the first client model from the converter. FirstAsync throws
        /// InvalidOperationException if the converter yields nothing.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> ConvertView(AlfaViewModel viewModel)
        {
            AlfaControlClientModelBase result = await _viewConverter.Convert(viewModel).FirstAsync();

            yield return result;
        }

        public async IAsyncEnumerable<AlfaControlClientModelBase> ConvertContentArea(ContentAreaModel contentModel, ViewHostingLocation location)
        {
            // Rewrites the info icon's source in place with a URL from the provider. This happens
            // only when the icon exists and is neither Base64 nor URL typed, and the change stays
            // on the caller's model.
            if (contentModel.InfoIcon != null && contentModel.InfoIcon.IconSourceType != IconModel.IconSourceTypes.Base64Icon && contentModel.InfoIcon.IconSourceType != IconModel.IconSourceTypes.Url)
                contentModel.InfoIcon.IconSource = _iconUrlProvider.GetIconSourceUrl(contentModel.InfoIcon.IconSource);
            AlfaControlClientModelBase? result = await _contentAreaConverter.Convert(contentModel).FirstAsync();

            // Only a content area client model records its host, stored as the enum name such as
            // "SubView"; any other result type passes through unchanged.
            if (result is AlfaContentAreaClientModel asAreaModel)
                asAreaModel.HostLocation = location.ToString();

            yield return result;
        }

        /// <summary>
        /// MainContent always targets "ContentDiv"; every other location uses the model's
        /// HostingElementId as given.
        /// </summary>
        private string GetTargetId(ViewHostingModel aModel)
        {
            if (aModel.Location == ViewHostingLocation.MainContent)
                return "ContentDiv";

            return aModel.HostingElementId;
        }
    }
}
