/*
 * Converts an adaptive-card widget presentation model into one client model. It builds a host
 * config from the optional colors, font sizes and font weights. It passes the card's JSON content
 * through the pattern replacer, with a URL-building callback, and parses the result into a
 * JObject. It then copies the interactivity settings and the common view properties. The finished
 * model is yielded once as an async stream.
 */
using System.Runtime.CompilerServices;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.AdaptiveCard;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget;
using MibeNor.ServiceProviders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using TalleRia.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace TalleRia.PresentationResponseConverters
{
    public class AdaptiveCardControlModelConverter : IPresentationModelToClientModelConverter<AdaptiveCardWidgetControlModel>
    {
        private readonly IAbsoluteUrlHelper _absUrlHelper;
        private readonly ContentPatternReplacer _contentPatternReplacer;

        public AdaptiveCardControlModelConverter(IAbsoluteUrlHelper absUrlHelper, ContentPatternReplacer contentPatternReplacer)
        {
            _absUrlHelper = absUrlHelper;
            _contentPatternReplacer = contentPatternReplacer;
        }

        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(AdaptiveCardWidgetControlModel presModel)
        {
            // Each color entry becomes a foreground config whose Default and Subtle are the same
            // value. When Colors is null, both this set and the container styles stay null.
            ForegroundColorsSetConfig? foregroundColorSet = presModel.Colors != null
                ? new ForegroundColorsSetConfig(presModel.Colors.ToDictionary(kvp => kvp.Key, kvp => new ForegroundColorConfig { Default = kvp.Value, Subtle = kvp.Value }))
                : null;

            // The Default and Emphasis styles share one foreground color set instance, so cards
            // using either style get the same colors.
            ContainerStylesSetConfig? containerStyles = foregroundColorSet == null ? null : new
                ContainerStylesSetConfig { Default = new ContainerStyleConfig { ForegroundColors = foregroundColorSet }, Emphasis = new ContainerStyleConfig { ForegroundColors = foregroundColorSet } };

            // Building from an empty relative path gives the base URL that the card uses to
            // resolve relative image paths.
            var imageBaseUrl = _absUrlHelper.BuildAbsoluteUrl(string.Empty);

            var hostConfig = new AdaptiveCardHostConfig
            {
                ImageBaseUrl = imageBaseUrl,
                FontFamily = "var(--alfa-font-family)",
                FontSizes = presModel.FontSizes != null ? new FontSizesSetConfig(presModel.FontSizes) : null,
                FontWeights = presModel.FontWeights != null ? new FontWeightsSetConfig(presModel.FontWeights) : null,
                ContainerStyles = containerStyles
            };

            string relativeUrlMarker = presModel.RelativeUrlMarker;
            string contentStr = presModel.Content;
            JObject? content = null;
            // Null or empty content skips parsing and leaves Content null on the client model.
            if(!string.IsNullOrEmpty(contentStr))
            {
                // The replacer receives the marker and BuildAbsoluteUrl as a callback, so any
                // rewritten text goes through the same URL helper as the image base URL.
                var replacedStr = _contentPatternReplacer.ReplaceContentByPattern(contentStr, relativeUrlMarker, BuildAbsoluteUrl);
                content = JsonConvert.DeserializeObject<JObject>(replacedStr);
            }

            var model = new AdaptiveCardControlClientModel
            {
                NavigateToItemServerEventName = presModel.NavigateToItemServerEventName,
                WholeControlIsInteractive = presModel.WholeControlIsInteractive,
                Content = content,
                HostConfig = hostConfig,
                InteractiveRegionsIDs = presModel.InteractiveRegionsIDs
            };

            // Shared properties are applied after the card-specific ones have been set on the
            // model.
            AlfaViewControlResponseCommonConverter.SetCommonProps(model, presModel);

            // Wrapping the model in an already completed task gives the iterator an await; exactly
            // one item is yielded.
            var result = await Task.FromResult(model);
            yield return result;
        }

        /// <summary>
        /// Used as the callback for the pattern replacer.
        /// </summary>
        private string BuildAbsoluteUrl(string relativeUrl) 
            => _absUrlHelper.BuildAbsoluteUrl(relativeUrl);
    }

}
