using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Base of the exporters that write one presentation object to a file (image, HTML/zip, Word,
    /// PDF, PowerPoint ...). A derived class writes its formats in CreateExportFileWeb and uses the
    /// helpers here for the parts all exports share.
    /// </summary>
    public abstract class AlfaPresentationExport
    {
        /// <summary>Local variable of the action info that holds the client's available screen width.</summary>
        public const string ScreenWidthLocalVarName = "screenWidth";

        /// <summary>Local variable of the action info that holds the client's available screen height.</summary>
        public const string ScreenHeightLocalVarName = "screenHeight";

        /// <summary>Largest width or height of a bitmap GDI+ can write.</summary>
        protected const int MaxImageSide = 32767;

        /// <summary>Largest number of data set cells put into a PowerPoint presentation.</summary>
        protected const int MaxPowerPointCells = 10000;

        protected AlfaPresentationObject presObect;
        protected string caption = "";
        protected string subCaption = "";

        protected AlfaPresentationExport(AlfaPresentationObject anObj)
        {
            presObect = anObj;
        }

        /// <summary>Title written above the exported content.</summary>
        public string Caption
        {
            get { return caption; }
            set { caption = value ?? ""; }
        }

        /// <summary>Subtitle written below the caption.</summary>
        public string SubCaption
        {
            get { return subCaption; }
            set { subCaption = value ?? ""; }
        }

        /// <summary>
        /// Writes the export of the object in the format of fileExt (".pdf", ".pptx", ".png" ...) to fileName.
        /// </summary>
        public abstract void CreateExportFileWeb(string fileName, string fileExt, AlfaActionInfo anInfo);

        /// <summary>
        /// The extension of the file the user downloads: an HTML or SVG export comes with its images and
        /// is packed into a zip; every other format keeps its extension.
        /// </summary>
        public virtual string GetDownloadFileExtension(string exportFileExt)
        {
            if (exportFileExt == ".html" || exportFileExt == ".svg")
                return ".zip";
            return exportFileExt;
        }

        /// <summary>
        /// The download name (without extension) of the export of the object: its caption, or the caption of
        /// its view, made a valid file name; "Export" when neither is set.
        /// </summary>
        public static string GetExportFileName(AlfaPresentationObject anObj)
        {
            string name = anObj?.Caption;
            if (string.IsNullOrWhiteSpace(name) && anObj?.View != null)
                name = anObj.View.Caption;
            if (string.IsNullOrWhiteSpace(name))
                name = "Export";
            return GetValidFileName(name.Trim());
        }

        /// <summary>Replaces every character that a file name may not hold by '_'.</summary>
        public static string GetValidFileName(string aFileName)
        {
            if (string.IsNullOrEmpty(aFileName))
                return aFileName;
            StringBuilder sb = new StringBuilder(aFileName);
            foreach (char c in Path.GetInvalidFileNameChars())
                sb.Replace(c, '_');
            return sb.ToString();
        }

        /// <summary>The object's export text and the files it refers to, for an XML export.</summary>
        public POXmlExportInfo GetXmlExportInfo()
        {
            return new POXmlExportInfo
            {
                Text = GetTextXmlExport() ?? "",
                ExternalFiles = GetExternalFilesForXmlExport() ?? new AlfaStrArray()
            };
        }

        /// <summary>The text of the object for an XML export; none by default.</summary>
        protected virtual string GetTextXmlExport()
        {
            return "";
        }

        /// <summary>The files the XML export text refers to; none by default.</summary>
        protected virtual AlfaStrArray GetExternalFilesForXmlExport()
        {
            return new AlfaStrArray();
        }

        /// <summary>
        /// Caption and subcaption of the export: the ones set on the exporter, else those of the object's view.
        /// </summary>
        protected virtual (string caption, string subCaption) GetCaptionAndSubCaption()
        {
            string aCaption = caption;
            string aSubCaption = subCaption;
            AlfaView view = presObect?.View;
            if (string.IsNullOrEmpty(aCaption) && view != null)
                aCaption = view.Caption;
            if (string.IsNullOrEmpty(aSubCaption) && view != null)
                aSubCaption = view.SubCaption;
            return (aCaption ?? "", aSubCaption ?? "");
        }

        /// <summary>
        /// The filter summary items of the object's view, when the object includes the filter summary; else null.
        /// </summary>
        protected AlfaViewSummaryItemArray GetViewSummaryItems()
        {
            if (presObect == null || !presObect.IncludeFilterSummary || presObect.View == null)
                return null;
            AlfaViewSummary summary = presObect.View.GetViewSummary(false);
            return summary?.GetAllItems();
        }

        /// <summary>Throws when the format or the action info is missing.</summary>
        protected void ValidateExportArguments(string fileExt, AlfaActionInfo anInfo)
        {
            if (string.IsNullOrEmpty(fileExt))
                throw new ArgumentException("No export format given.", nameof(fileExt));
            if (anInfo == null)
                throw new ArgumentNullException(nameof(anInfo));
        }

        /// <summary>The picture of the object's legend, or null when it has none.</summary>
        protected Image GetImageFromLegend()
        {
            if (presObect?.Legend == null)
                return null;
            AlfaPOImage legendImage = new POLegendConverter(presObect.Legend, presObect.ModelSource).GetBitmap();
            return legendImage?.Image;
        }

        /// <summary>Throws when there is no image or it is too large to be written.</summary>
        protected void CheckImageSize(Image anImage, string fileExt)
        {
            if (anImage == null)
                throw new AlfaSolutionException(Tr.Translate("No image could be created for the export."));
            if (anImage.Width > MaxImageSide || anImage.Height > MaxImageSide)
                throw new AlfaSolutionException(Tr.Translate("The image is too large to be exported as " + fileExt + "."));
        }

        /// <summary>Throws when the data set has too many cells for a PowerPoint presentation.</summary>
        protected void CheckCellsNumber(AlfaPresentationDataSet aPresDs)
        {
            AlfaDataSet ds = aPresDs?.DataSet;
            if (ds == null)
                return;
            long cells = (long)ds.Count * ds.Columns.Count;
            if (cells > MaxPowerPointCells)
                throw new AlfaSolutionException(Tr.Translate("The data set has too many cells to be exported to PowerPoint."));
        }

        /// <summary>
        /// Writes the image of the object into a Word or PDF document laid out by the page setup.
        /// </summary>
        protected void CreateWordOrPDFExportFile(ExportPageSetup aPageSetup, string fileName, AlfaPOImage anImage, string fileExt)
        {
            (string aCaption, string aSubCaption) = GetCaptionAndSubCaption();
            AlfaViewSummary summary = presObect.IncludeFilterSummary && presObect.View != null ? presObect.View.GetViewSummary(false) : null;
            ImageWordOrPDFExport export = new ImageWordOrPDFExport(presObect, aCaption, aSubCaption, summary);
            export.Export(aPageSetup, fileName, anImage, GetImageFromLegend(), fileExt);
        }

        /// <summary>
        /// HTML that shows the image: SVG markup inline, a bitmap saved to a temporary file that is
        /// recorded in the object's TmpFiles (the external files of the XML export).
        /// </summary>
        protected string GetImageHtml(AlfaPOImage anImage)
        {
            if (anImage == null)
                return "";
            if (anImage.IsSvg)
                return anImage.SvgText;
            if (!anImage.IsImage)
                return "";
            string imgFile = AlfaRunTimeEnv.TmpPhysicalPath + "Object" + AlfaRunTimeEnv.GetCounterAsString() + ".png";
            anImage.Image.Save(imgFile, ImageFormat.Png);
            presObect.TmpFiles.Add(imgFile);
            return string.Format("<img src=\"{0}\" width=\"{1}\" height=\"{2}\" />", Path.GetFileName(imgFile), anImage.Width, anImage.Height);
        }

        /// <summary>Writes the image alone, or as an HTML page with the image in a zip (see CreateImageHtmlZipArchive2).</summary>
        protected void CreateImageHtmlZipArchive(string fileName, AlfaPOImage anImage, string fileExt)
        {
            CreateImageHtmlZipArchive2(fileName, anImage, fileExt, new AlfaStrArray());
        }

        /// <summary>
        /// When the target file has the image's extension and nothing else goes with it, the image is
        /// written straight to fileName. Otherwise the image (saved in the format of fileExt), an HTML page
        /// showing it and the external files are packed into the zip fileName; newFileNames gives, where
        /// set, the names of the external files inside the zip.
        /// </summary>
        protected void CreateImageHtmlZipArchive2(string fileName, AlfaPOImage anImage, string fileExt, AlfaStrArray externalFiles, string[] newFileNames = null)
        {
            if (anImage == null || (!anImage.IsImage && !anImage.IsSvg))
                throw new AlfaSolutionException(Tr.Translate("No image could be created for the export."));

            bool hasExternalFiles = externalFiles != null && externalFiles.Count > 0;
            if (!hasExternalFiles && string.Equals(Path.GetExtension(fileName), fileExt, StringComparison.OrdinalIgnoreCase))
            {
                WriteImage(anImage, fileName, fileExt);
                return;
            }

            string baseName = "Object" + AlfaRunTimeEnv.GetCounterAsString();
            string imgFile = AlfaRunTimeEnv.TmpPhysicalPath + baseName + (anImage.IsSvg ? ".svg" : fileExt);
            string htmlFile = AlfaRunTimeEnv.TmpPhysicalPath + baseName + ".html";
            try
            {
                WriteImage(anImage, imgFile, fileExt);
                (string aCaption, string aSubCaption) = GetCaptionAndSubCaption();
                StringBuilder html = new StringBuilder();
                html.Append("<html><head><meta charset=\"utf-8\"/><title>").Append(System.Net.WebUtility.HtmlEncode(aCaption)).Append("</title></head><body>");
                if (!string.IsNullOrEmpty(aCaption))
                    html.Append("<h1>").Append(System.Net.WebUtility.HtmlEncode(aCaption)).Append("</h1>");
                if (!string.IsNullOrEmpty(aSubCaption))
                    html.Append("<h2>").Append(System.Net.WebUtility.HtmlEncode(aSubCaption)).Append("</h2>");
                html.AppendFormat("<img src=\"{0}\" width=\"{1}\" height=\"{2}\" />", Path.GetFileName(imgFile), anImage.Width, anImage.Height);
                html.Append("</body></html>");
                File.WriteAllText(htmlFile, html.ToString(), Encoding.UTF8);

                int externalCount = hasExternalFiles ? externalFiles.Count : 0;
                string[] files = new string[externalCount + 2];
                files[0] = htmlFile;
                files[1] = imgFile;
                string[] names = null;
                if (newFileNames != null)
                {
                    names = new string[files.Length];
                    names[0] = Path.GetFileName(htmlFile);
                    names[1] = Path.GetFileName(imgFile);
                }
                for (int i = 0; i < externalCount; i++)
                {
                    files[i + 2] = externalFiles[i];
                    if (names != null)
                        names[i + 2] = i < newFileNames.Length && !string.IsNullOrEmpty(newFileNames[i]) ? newFileNames[i] : Path.GetFileName(externalFiles[i]);
                }

                lock (typeof(AlfaPresentationExport))
                {
                    ZipUtils.UpdateZipFile(fileName, files, false, "", names);
                }
            }
            finally
            {
                if (File.Exists(htmlFile))
                    File.Delete(htmlFile);
                if (File.Exists(imgFile))
                    File.Delete(imgFile);
            }

            if (AlfaRunTimeEnv.AlfaMode == AlfaMode.WebServerMode)
                presObect.TmpFiles.Add(fileName);
        }

        private static void WriteImage(AlfaPOImage anImage, string aFileName, string fileExt)
        {
            if (anImage.IsSvg)
            {
                File.WriteAllText(aFileName, anImage.SvgText, Encoding.UTF8);
                return;
            }
            anImage.Image.Save(aFileName, GetImageFormat(fileExt));
        }

        private static ImageFormat GetImageFormat(string fileExt)
        {
            switch ((fileExt ?? "").ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return ImageFormat.Jpeg;
                case ".bmp":
                    return ImageFormat.Bmp;
                case ".gif":
                    return ImageFormat.Gif;
                case ".emf":
                    return ImageFormat.Emf;
                case ".tif":
                case ".tiff":
                    return ImageFormat.Tiff;
                default:
                    return ImageFormat.Png;
            }
        }
    }
}
