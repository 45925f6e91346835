using BravoVik.ResourceProviders;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using QuanoLix;

namespace BravoVik.Integrated
{
    public class TorlafenResourceIcon : IResourceIcon
    {
        #region Private Fields
        private IFileProvider _fileProvider;

        TorlafenIconType _iconType;

        private const string SmallIconsFolderName = "SmallIcons";
        private const string LargeIconsFolderName = "LargeIcons";
        private const string FreeIconsFolderName = "FreeIcons";
        private const string OriginalImagesFolderName = "OriginalImages";
        private const string SVGPicturesFolderName = "SVGIcon";
        private const string HelpContentImagesFolderName = "HelpContentImages";

        private const string Prefix = "images";

        #endregion

        #region Properties
        #endregion

        public TorlafenResourceIcon(IFileProvider fileProvider)
        {
            _fileProvider = fileProvider;
        }

        #region Public Methods
        public Stream GetIcon(string iconName, TorlafenIconType iconType)
        {
            string path;
            try
            {
                path = ConstructIconPath(iconName, iconType);
            }
            catch (KeyNotFoundException)
            {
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
        private string ConstructIconPath(string fileName, TorlafenIconType iconType)
        {
            string path;

            switch (iconType)
            {
                case TorlafenIconType.small:
                    path = string.Join('/', Prefix, SmallIconsFolderName, fileName);
                    break;

                case TorlafenIconType.large:
                    path = string.Join('/', Prefix, LargeIconsFolderName, fileName);
                    break;

                case TorlafenIconType.free:
                    path = string.Join('/', Prefix, FreeIconsFolderName, fileName);
                    break;

                case TorlafenIconType.imageOriginal:
                    path = string.Join('/', Prefix, OriginalImagesFolderName, fileName);
                    break;

                case TorlafenIconType.htmlContent:
                    path = string.Join('/', Prefix, HelpContentImagesFolderName, fileName);
                    break;

                case TorlafenIconType.svg:
                    path = string.Join('/', Prefix, SVGPicturesFolderName, fileName);
                    break;
                default:
                    throw new KeyNotFoundException();
            }

            return path;
        }
        #endregion
    }
}
