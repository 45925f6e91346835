/*
 * Resolves an icon model to the string used as its source.
 */
using MibeNor.Model.Response;

namespace TalleRia.Support
{
    public class IconSourceConverter
    {
        private readonly IIconSourceUrlProvider _iconUrlProvider;

        public IconSourceConverter(IIconSourceUrlProvider iconUrlProvider)
        {
            _iconUrlProvider = iconUrlProvider;
        }

        public string Convert(IconModel icon)
        {
            if (icon != null)
            {
                // Only name-type icons are resolved through the URL provider. Any other source
                // type is returned unchanged.
                if (icon.IconSourceType == IconModel.IconSourceTypes.Name)
                {
                    return _iconUrlProvider.GetIconSourceUrl(icon.IconSource);
                }
                else
                {
                    return icon.IconSource;
                }
            }
            // A null icon yields null, not an empty string.
            return null;
        }
    }

}
