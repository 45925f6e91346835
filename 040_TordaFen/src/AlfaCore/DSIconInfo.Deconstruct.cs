namespace AlfaCore
{
    public partial class DSIconInfo
    {
        /// <summary>
        /// Splits the icon description into whether an icon is to be shown (an icon name was
        /// found for the cell) and the path of its picture.
        /// </summary>
        public void Deconstruct(out bool bShowIcon, out string aPicPath)
        {
            bShowIcon = !string.IsNullOrEmpty(picName);
            aPicPath = picPath;
        }
    }
}
