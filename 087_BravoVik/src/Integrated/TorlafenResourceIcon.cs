/*
 * Builds an icon path from a type-specific folder under "images" plus the icon name, and reads it
 * through the injected IFileProvider. The result is a read stream when the file exists, and null
 * for an unmapped type or a missing file.
 */
using BravoVik.ResourceProviders;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using QuanoLix;

namespace BravoVik.Integrated
{
    public class AlfaResourceIcon : IResourceIcon
    {
        #region Private Fields
        /// <summary>
        /// Source of icon files; every path built here is relative to this provider.
        /// </summary>
        private IFileProvider _fileProvider;

        AlfaIconType _iconType;

        private const string SmallIconsFolderName = "SmallIcons";
        private const string LargeIconsFolderName = "LargeIcons";
        private const string FreeIconsFolderName = "FreeIcons";
        private const string OriginalImagesFolderName = "OriginalImages";
        private const string SVGPicturesFolderName = "SVGIcon";
        private const string HelpContentImagesFolderName = "HelpContentImages";

        /// <summary>
        /// First segment of every icon path, ahead of the type folder.
        /// </summary>
        private const string Prefix = "images";

        #endregion

        #region Properties
        #endregion

        public AlfaResourceIcon(IFileProvider fileProvider)
        {
            _fileProvider = fileProvider;
        }

        #region Public Methods
        /// <summary>
        /// The caller receives a newly created read stream and is responsible for disposing it.
        /// </summary>
        public Stream GetIcon(string iconName, AlfaIconType iconType)
        {
            string path;
            try
            {
                path = ConstructIconPath(iconName, iconType);
            }
            catch (KeyNotFoundException)
            {
                // ConstructIconPath reports an unmapped icon type by throwing; here that becomes a
                // null result, the same as a missing file.
                return null;
            }

            var file = _fileProvider.GetFileInfo(path);

            if (file.Exists)
            {
                return file.CreateReadStream();
            }

            return null;
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// For example, type Small with "save.png" gives "images/SmallIcons/save.png". Forward
        /// slashes are used regardless of the OS, as IFileProvider sub-paths expect.
        /// </summary>
        private string ConstructIconPath(string fileName, AlfaIconType iconType)
        {
            string path;

            switch (iconType)
            {
                case AlfaIconType.Small:
                    path = string.Join('/', Prefix, SmallIconsFolderName, fileName);
                    break;

                case AlfaIconType.Large:
                    path = string.Join('/', Prefix, LargeIconsFolderName, fileName);
                    break;

                case AlfaIconType.Free:
                    path = string.Join('/', Prefix, FreeIconsFolderName, fileName);
                    break;

                case AlfaIconType.OriginalImage:
                    path = string.Join('/', Prefix, OriginalImagesFolderName, fileName);
                    break;

                case AlfaIconType.HelpContentImage:
                    path = string.Join('/', Prefix, HelpContentImagesFolderName, fileName);
                    break;

                case AlfaIconType.SVG:
                    path = string.Join('/', Prefix, SVGPicturesFolderName, fileName);
                    break;
                // Any icon type value without a folder case ends up here.
                default:
                    throw new KeyNotFoundException();
            }

            return path;
        }
        #endregion
    }
}
