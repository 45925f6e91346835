/*
 * Resolves where runtime files live, in most cases offering both a virtual path and a physical
 * path on disk for each location. The locations include gallery and system icons, the runtime and
 * temp folders, the small, large and free icon folders, original, system and SVG images, GP
 * pictures, the solution guide and single temp files. It also maps split relative path parts back
 * to a string and an icon type.
 */
using QuanoLix;

namespace AlfaCore.Infrastructure
{
    public interface IRuntimePathManager
    {
        string GetGalleryIconVirtualPath(string anIconName, AlfaIconType aType);
        string GetGalleryIconPhysicalPath(string anIconName, AlfaIconType aType);
        string GetSystemIconVirtualPath(string anIconFileName);

        string GetRuntimeFolderPhysicalPath();
        string GetRuntimeFolderVirtualPath();

        string GetTempFolderVirtualPath();
        string GetTempFolderPhysicalPath();

        string GetGPPicturesVirtualFolderPath();

        string GetRuntimeImagesVirtualPath();

        /// <summary>
        /// A lookup of original image file extensions keyed by image name; it can be cleared, given
        /// name and extension pairs, and queried by name.
        /// </summary>
        void ClearOriginalImagesFileExtentionsHash();
        string GetOriginalImageFileExtentions(string anImageName);
        void AddToOriginalImagesFileExtentionsHash(string aName, string anExtention);


        string GetSmallIconsVirtualFolderPath();
        string GetLargeIconsVirtualFolderPath();
        string GetFreeIconsVirtualFolderPath();
        string GetOriginalImagesVirtualFolderPath();
        string GetSystemImagesVirtualFolderPath();

        string GetSmallIconsPhysicalFolderPath();
        string GetLargeIconsPhysicalFolderPath();
        string GetFreeIconsPhysicalFolderPath();
        string GetOriginalImagesPhysicalFolderPath();
        string GetSVGImagesPhysicalFolderPath();
        string GetGPPicturesPhysicalFolderPath();

        string GetSolutionGuideVirtualPath();
        string GetSolutionGuidePhysicalFolderPath();

        string GetTempFileVirtualPath(string aFileName);
        string GetTempFilePhysicalPath(string aFileName);

        (string, AlfaIconType) GetIconInfoFromRelativePath(string[] aFilePathParts);
        string GetHelpContentImageFileExtentions(string anImageName);
    }
}
