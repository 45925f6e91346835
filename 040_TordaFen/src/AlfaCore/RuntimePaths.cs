/*
 * Fixed folder names for runtime files: the images folder; subfolder names for small, large, free
 * and GP icons and for original images; and the temp folder.
 */
namespace AlfaCore
{
    public static class RuntimePaths
    {
        public const string ImagesFolder = "images";
        public const string SmallIconsSubfolder = "SmallIcons";
        public const string LargeIconsSubfolder = "LargeIcons";
        public const string FreeIconsSubfolder = "FreeIcons";
        public const string OriginalImagesSubfolder = "OriginalImages";
        public const string GPIconsSubfolder = "GPIcons";
        public const string TempFolder = "Tmp";
    }
}
