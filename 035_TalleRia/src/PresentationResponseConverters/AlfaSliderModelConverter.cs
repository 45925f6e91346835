/*
 * Builds a slider's client model in a fixed order. The slider-wide settings and the two icon
 * sources are set first. Each item is then converted by SliderItemConverter, which is handed that
 * partly built result. The shared control properties are added last, and one model is yielded.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.PresentationResponseConverters.SimpleControlConverters;
using TalleRia.Support;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;

namespace TalleRia.PresentationResponseConverters
{
    public class AlfaSliderModelConverter : IPresentationModelToClientModelConverter<AlfaSliderModel>
    {
        private readonly IIconSourceUrlProvider _iconSourceUrlProvider;

        public AlfaSliderModelConverter(IIconSourceUrlProvider iconSourceUrlProvider)
        {
            _iconSourceUrlProvider = iconSourceUrlProvider;
        }

        /// <summary>
        /// The slider's settings first, as each item's conversion reads its mode and open icon.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(AlfaSliderModel presModel)
        {
            var result = new AlfaSliderClientModel
            {
                SliderMode = presModel.SliderMode,
                SliderOpenSrc = IconSrc(presModel.SliderOpenIcon),
                SliderLockedSrc = IconSrc(presModel.SliderLockedIcon),
                MaxUnitNameLength = presModel.MaxUnitNameLength,
                IsRange = presModel.IsRange,
                IsLockable = presModel.IsLockable,
                CompareValue = presModel.CompareValue,
                DateFormat = presModel.DateFormat,
                Items = new List<AlfaSliderItemClientModel>()
            };

            // A null item list gives the slider an empty Items list, not a null one. Items are
            // converted one at a time, in the model's order, and each conversion is awaited before
            // the next begins.
            foreach (var item in presModel.Items ?? new List<AlfaSliderItemModel>())
            {
                result.Items.Add(await SliderItemConverter.Convert(result, item));
            }

            AlfaViewControlResponseCommonConverter.SetCommonProps(result, presModel);
            yield return result;
        }

        /// <summary>
        /// A null icon gives a null source. A stock font icon's source is sent as it stands. Any
        /// other source type is passed to the icon URL provider, and its answer becomes the source.
        /// </summary>
        private string IconSrc(IconModel icon)
        {
            if (icon == null)
                return null;

            return icon.IconSourceType != IconModel.IconSourceTypes.StockFontIcon ? _iconSourceUrlProvider.GetIconSourceUrl(icon.IconSource) : icon.IconSource;
        }
    }
}
