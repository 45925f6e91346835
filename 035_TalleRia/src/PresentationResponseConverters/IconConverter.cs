/*
 * Converts an icon model into its client model. The source either stays a font icon class or is
 * turned into a URL by the provider. The enums are sent as their names, the other display values
 * are copied, and the shared control properties are added last.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Support;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters
{
    public class IconConverter
    {
        private readonly IIconSourceUrlProvider _iconSourceUrlProvider;

        public IconConverter(IIconSourceUrlProvider iconSourceUrlProvider)
        {
            _iconSourceUrlProvider = iconSourceUrlProvider;
        }

        /// <summary>
        /// A font icon's source is its class and is sent as it is; any other source is a path
        /// that becomes the icon's URL.
        /// </summary>
        public IconClientModel Convert(IconModel aModel)
        {
            // An empty or null source is passed on as it is, with no URL asked for. Behaviour,
            // MainDimention and IconSourceType are sent through ToString, and Tooltip becomes
            // Hint.
            IconClientModel client = new()
            {
                Src = aModel.IconSourceType != IconModel.IconSourceTypes.StockFontIcon && !string.IsNullOrEmpty(aModel.IconSource)
                    ? _iconSourceUrlProvider.GetIconSourceUrl(aModel.IconSource)
                    : aModel.IconSource,
                IconSourceType = aModel.IconSourceType.ToString(),
                AltText = aModel.AltText,
                PercentOfContainer = aModel.PercentOfContainer,
                Behaviour = aModel.Behaviour.ToString(),
                MainDimention = aModel.MainDimention.ToString(),
                BgColor = aModel.BgColor,
                Link = aModel.Link,
                Hint = aModel.Tooltip,
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
