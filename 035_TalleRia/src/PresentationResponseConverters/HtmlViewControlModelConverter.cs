/*
 * Fills placeholders in an HTML view's markup before it goes to the client. Each picture
 * placeholder becomes the URL the provider gives for the picture's relative path. The nonce
 * placeholder becomes the content security policy nonce. The finished HTML and the custom events
 * are then put into the client model, and the shared control properties are added last.
 */
using TalleRia.Models.PresentationObjectsClientModels;
using TalleRia.Support;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.HtmlViewControl;
using Microsoft.Extensions.Options;

namespace TalleRia.PresentationResponseConverters
{
    public class HtmlViewControlModelConverter
    {
        private readonly IIconSourceUrlProvider _iconSourceUrlProvider;
        private readonly IOptions<ContentSecurityPolicyOptions> _nonceOptions;

        public HtmlViewControlModelConverter(IIconSourceUrlProvider iconSourceUrlProvider, IOptions<ContentSecurityPolicyOptions> nonceOptions)
        {
            _iconSourceUrlProvider = iconSourceUrlProvider;
            _nonceOptions = nonceOptions;
        }

        /// <summary>
        /// Each picture placeholder in the HTML becomes the picture's URL, and the nonce placeholder
        /// the nonce of the page's content security policy.
        /// </summary>
        public HtmlViewControlClientModel Convert(HtmlViewControlModel aModel)
        {
            string html = aModel.HtmlContent ?? string.Empty;
            // Each Replace is ordinal and replaces every occurrence. Images with an empty or null
            // placeholder are skipped, since string.Replace throws on an empty search string. Null
            // HTML is treated as empty, and a null image list as no images.
            foreach (var image in aModel.Images ?? Array.Empty<HtmlViewImagePathPlaceholder>())
            {
                if (!string.IsNullOrEmpty(image.Placeholder))
                {
                    html = html.Replace(image.Placeholder, _iconSourceUrlProvider.GetIconSourceUrl(image.ImageRelativePath), StringComparison.Ordinal);
                }
            }

            if (!string.IsNullOrEmpty(aModel.NoncePlaceholder))
            {
                // The nonce is filled after the images. A null nonce is written as an empty
                // string.
                html = html.Replace(aModel.NoncePlaceholder, _nonceOptions.Value.Nonce ?? string.Empty, StringComparison.Ordinal);
            }

            HtmlViewControlClientModel client = new()
            {
                HtmlContent = html,
                CustomEvents = aModel.CustomEvents,
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
