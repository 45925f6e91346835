using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// The icon upload of the web icon designer, as the desktop icon designer adds icon files. The
    /// web designer has no icon type page to pick, so each file's extension gives its type: .svg
    /// the SVG type, the other picture files the Image type.
    /// </summary>
    public partial class AlfaIconDesigner
    {
        /// <summary>
        /// The file extensions the upload dialog offers: the picture files of the desktop icon
        /// designer's filter and svg.
        /// </summary>
        public string GetUploadIconsDlgFilter()
        {
            return ".bmp,.dib,.gif,.jpg,.jpe,.png,.ico,.svg";
        }

        /// <summary>
        /// Adds the uploaded files as icons named after the file (without extension, made unique
        /// within the type). Developers add them with the default accessibility, everyone else as
        /// public icons. A failing file goes to the state and stops the files after it.
        /// </summary>
        public void CmUploadIcons(PresentationEvent ev, IList<AlfaRequestFile> files)
        {
            state.Clear();
            try
            {
                AlfaIconManager im = ms.IconManager;
                for (int i = 0; i < files.Count; i++)
                {
                    string filename = files[i].FileName;
                    AlfaIconType iconType = string.Equals(Path.GetExtension(filename), ".svg", StringComparison.OrdinalIgnoreCase) ? AlfaIconType.SVG : AlfaIconType.OriginalImage;
                    byte[] content;
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        files[i].CreateReadStream().CopyTo(buffer);
                        content = buffer.ToArray();
                    }
                    // As on the desktop, bitmaps are decoded (and so stored as PNG), other files
                    // keep their bytes.
                    object image = content;
                    if (iconType == AlfaIconType.OriginalImage && ImageFormat.Bmp.Equals(AlfaImage.GetImageFormat(filename)))
                        image = Image.FromStream(new MemoryStream(content));
                    string name = Path.GetFileNameWithoutExtension(filename);
                    if (ms.ExpandManager.IsDeveloper)
                        im.AddIcon(im.GetUniqueName(name, iconType), filename, image, iconType, true);
                    else
                        im.AddIcon(im.GetUniqueName(name, iconType), filename, image, iconType, true, AlfaAccessibility.Public);
                    if (image is Image)
                        ((Image)image).Dispose();
                }
                ms.ExpandManager.Changed = true;
                RescanTree(null);
                state.TreeChanged = true;
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
    }
}
