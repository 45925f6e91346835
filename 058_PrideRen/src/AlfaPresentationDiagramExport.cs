/*
 * Exports a diagram presentation to a file whose format follows the extension. Some connectors can
 * be hidden by the user. When connections render actively and all connectors are to be shown,
 * hidden interactive links are shown for the export and hidden again in a finally block. Dispatch
 * uses exact, case-sensitive extension matches: a metafile slide, a slide deck, an SVG HTML zip
 * with node images, PDF or DOCX with a page setup, or a plain image. The download extension for
 * SVG is reported as .zip because that branch produces an archive.
 */
using System;
using System.Linq;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using System.Collections.Generic;
using PrideRen.PowerPoint;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    public class AlfaPresentationDiagramExport : AlfaPresentationExport
    {
        private AlfaPresentationDiagram presDiagram;

        public AlfaPresentationDiagramExport(AlfaPresentationDiagram aDiagramObject)
            :
            base(aDiagramObject)
        {
            presDiagram = aDiagramObject;
        }

        public override void CreateExportFileWeb(string fileName, string fileExt, AlfaActionInfo anInfo)
        {
            ValidateExportArguments(fileExt, anInfo);

            // Both conditions must hold; with any other rendering or display mode the links are
            // exported as they stand.
            bool checkConnectionsMode = presDiagram.Diagram.ConnectionsRendering == AlfaDiagram.ConnectionsRenderingType.Active
                && (presDiagram.ConnectorsDisplayMode == AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowAll);

            var toReset = new List<AlfaDiagramUserLink>();

            try
            {
                if (checkConnectionsMode)
                {
                    // Only links that are interactive and hidden by the user are recorded and
                    // shown, so the restore step touches nothing else.
                    foreach (AlfaDiagramUserLink link in presDiagram.Diagram.Objects.OfType<AlfaDiagramUserLink>())
                    {
                        if (link.Interactive && link.HiddenByUser)
                        {
                            toReset.Add(link);
                            link.ShowByUserCascade();
                        }
                    }
                }

                // The export runs inside the try, so recorded links are hidden again even if it
                // throws.
                CreateExportFileWebImpl(fileName, fileExt, anInfo);
            }
            finally
            {
                foreach (AlfaDiagramUserLink link in toReset)
                {
                    link.HideByUserCascade();
                }
            }
        }

        /// <summary>
        /// For example, ".svg" becomes ".zip" and ".png" is returned unchanged; the comparison is
        /// exact, so ".SVG" is not mapped.
        /// </summary>
        public override string GetDownloadFileExtension(string exportFileExt)
        {
            string ext = exportFileExt;
            if (exportFileExt == ".svg")
            {
                ext = ".zip";
            }
            return ext;
        }

        private void CreateExportFileWebImpl(string fileName, string fileExt, AlfaActionInfo anInfo)
        {
            if (fileExt == ".ppt2")
            {
                Image imageTmp = null;

                if (fileExt == ".ppt2")
                {
                    // Create image specially formatted for Power Point
                    bool savedSolidColors = presDiagram.Converter.State.SolidColors;
                    // The previous SolidColors value is restored in the finally block, so the
                    // converter state is back as it was even when rendering throws.
                    presDiagram.Converter.State.SolidColors = true;
                    try
                    {
                        imageTmp = GetMetafileFromDiagram().Image;
                    }
                    finally
                    {
                        presDiagram.Converter.State.SolidColors = savedSolidColors;
                    }
                }
                else
                {
                    imageTmp = GetMetafileFromDiagram().Image;
                }

                try
                {
                    // If the size check throws, the image is disposed before rethrowing; on
                    // success it is disposed in the finally block after export.
                    CheckImageSize(imageTmp, fileExt);
                }
                catch
                {
                    imageTmp?.Dispose();
                    throw;
                }

                // Get property name
                AlfaClass alfaClass = presDiagram.View.ModelSource.FindClassById(presDiagram.BaseReference.ClassId);
                // The value is read from "NAME" for classes with a USERPROJECT parent and from
                // "Name" otherwise.
                string propertyName = "Name";
                if (alfaClass != null && alfaClass.HasParent("USERPROJECT"))
                {
                    propertyName = "NAME";
                }
                
                // Get Description
                AlfaValue value = presDiagram.View.ModelSource.GetValue(presDiagram.BaseReference, propertyName);
                // The description joins the translated class caption and, when defined, the
                // property value; for example, caption "Project" and value "Alpha" give "Project :
                // Alpha".
                string description = "";
                if (alfaClass != null)
                {
                    description = Tr.TranslateMM(alfaClass.Caption);
                }
                if (value != null && value.Defined())
                {
                    description += " : " + value.ToString();
                }

                //Get legend image
                Image legendImage = null;
                // A legend image is rendered only when the diagram has a legend; otherwise null is
                // passed to the exporter.
                if (presDiagram.Legend != null)
                {
                    legendImage = GetImageFromLegend();
                }

                try
                {
                    var summaryItems = GetViewSummaryItems();
                    var exporter = new PowerPointExporter(description, imageTmp, legendImage, summaryItems);
                    exporter.Export(fileName);
                }
                finally
                {
                    //Dispose used images
                    if (imageTmp != null)
                        imageTmp.Dispose();
                }
            }
            else if (fileExt == ".pptx")
            {
                string caption = "";
                string subCaption = "";

                (caption, subCaption) = GetCaptionAndSubCaption();
                // The caption comes from this class's GetCaptionAndSubCaption override, so the
                // same rules apply as in the PDF branch.
                var summaryItems = GetViewSummaryItems();
                new DiagramPPPresentation(presDiagram, caption, subCaption, summaryItems).Export(fileName);
            }
            else if (fileExt == ".svg")
            {
                // The whole SVG branch is handled by CreateSvgHtmlZipArchive, which also packs the
                // node images.
                CreateSvgHtmlZipArchive(fileName);
            }
            else if (fileExt == ".pdf" && anInfo.Argument is ExportPageSetup pageSetup)
            {
                (string caption, string subCaption) = GetCaptionAndSubCaption();
                // PDF output needs an ExportPageSetup in the action info; without one, control
                // falls to the final branch.
                var summaryItems = GetViewSummaryItems();

                using (DiagramPDFExport pdfExporter = new DiagramPDFExport(presDiagram, caption, subCaption, summaryItems))
                {
                    pdfExporter.Export(pageSetup, fileName);
                }
            }
            else if (fileExt == ".docx" && anInfo.Argument is ExportPageSetup docxPageSetup)
            {
                // A view summary is attached only when IncludeFilterSummary is set and a view
                // exists.
                AlfaViewSummary viewSummary = presObect.IncludeFilterSummary && presObect.View != null ? presObect.View.GetViewSummary(false) : null;
                ImageWordOrPDFExport exporter = new ImageWordOrPDFExport(presDiagram, null, null, viewSummary);

                // The bitmap is disposed after the document is written.
                using (var bitmap = presDiagram.GetBitmap())
                {
                    exporter.Export(docxPageSetup, fileName, new AlfaPOImage(bitmap), null, fileExt);
                }
            }
            else
            {
                // Extensions not matched above, such as ".png", get an image from
                // GetImageFromDiagram, which is disposed after saving.
                using (Image exportImage = GetImageFromDiagram(fileExt).Image)
                {
                    exportImage.Save(fileName);
                }
            }
        }

        /// <summary>
        /// For USERPROJECT classes, the caption is the translated class caption plus " : value" and
        /// the subcaption stays empty. Otherwise both come from the view when one exists.
        /// </summary>
        protected override (string caption, string subCaption) GetCaptionAndSubCaption()
        {
            string caption = string.Empty;
            string subCaption = string.Empty;
            AlfaClass alfaClass = presDiagram.View.ModelSource.FindClassById(presDiagram.BaseReference.ClassId);
            string propertyName = "Name";

            // Diagram name is decided on the basis of diagram type
            // For USERPROJECT type use the old
            if (alfaClass != null && alfaClass.HasParent("USERPROJECT"))
            {
                propertyName = "NAME";
                AlfaValue value = presDiagram.View.ModelSource.GetValue(presDiagram.BaseReference, propertyName);

                if (alfaClass != null)
                {
                    caption = Tr.TranslateMM(alfaClass.Caption);
                }
                if (value != null && value.Defined())
                {
                    caption += " : " + value.ToString();
                }
            }
            else if (presDiagram.View != null)
            {
                caption = presDiagram.View.Caption;

                // A null or whitespace-only view subcaption leaves the subcaption empty.
                if (!string.IsNullOrWhiteSpace(presDiagram.View.SubCaption))
                {
                    subCaption = presDiagram.View.SubCaption;
                }
            }
            return (caption, subCaption);
        }

        public void CreateExportFileWin(IntPtr hWnd, string fileName, string fileExt)
        {
            // hWnd is not used; with a new action info, the PDF and DOCX branches do not match and
            // control falls to the final branch.
            AlfaActionInfo actionInfo = new AlfaActionInfo();

            CreateExportFileWeb(fileName, fileExt, actionInfo);
        }

        private AlfaPOImage GetMetafileFromDiagram()
        {
            return GetImageFromDiagram(".emf");
        }

        private AlfaPOImage GetBitmapFromDiagram()
        {
            return GetImageFromDiagram(".bmp");
        }

        private AlfaPOImage GetImageFromDiagram(string fileExt)
        {
            AlfaPOImage image = null;
            // Only ".emf" and ".svg" select their own converter methods; every other extension
            // yields a bitmap.
            switch (fileExt)
            {
                case ".emf":
                    image = presDiagram.Converter.GetMetafile();
                    break;
                case ".svg":
                    image = presDiagram.Converter.GetSvgImage();
                    break;
                default:
                    image = presDiagram.Converter.GetBitmap();
                    break;
            }
            return image;
        }

        protected override string GetTextXmlExport()
        {
            // XML text export embeds a bitmap of the diagram as HTML.
            AlfaPOImage sourceImage = GetImageFromDiagram(".bmp");
            return GetImageHtml(sourceImage);
        }

        protected override AlfaStrArray GetExternalFilesForXmlExport()
        {

            // The files reported for XML export are a new array copied from the object's temporary
            // files.
            return new AlfaStrArray(presObect.TmpFiles);
        }

        protected void CreateSvgHtmlZipArchive(string zipFileName)
        {
            string imageName = "Object" + AlfaRunTimeEnv.GetCounterAsString();
            string imageFileExt = ".svg";
            AlfaStrArray extractedFilesPhysicalPath = new AlfaStrArray();

            // After GetHtml5SvgContent fills in the request, its Images list names the node images
            // the markup references.
            var request = new NodeImageRenderInfo();
            {
                request.Type = NodeImageRenderInfo.RenderType.Standard;
            }

            // The converter's virtual size becomes the size of the inline SVG image.
            var imageSize = presDiagram.Converter.GetVirtualSize();

            AlfaPOImage svgInlineImage = new AlfaPOImage(presDiagram.Converter.GetHtml5SvgContent(request), imageSize);
            AlfaStrArray imageFiles = new AlfaStrArray();

            // Referenced node images are saved to the runtime temp folder with the listed image
            // type flags. The returned paths go into the archive, and the list stays empty when no
            // images were reported.
            if (request.Images != null && request.Images.Count > 0)
            {
                var runtimePathManager = presDiagram.ModelSource.ServiceProvider.GetRequiredService<AlfaCore.Infrastructure.IRuntimePathManager>();
                imageFiles = presDiagram.ModelSource.ImageManager.SaveNodeImages(request.Images, runtimePathManager.GetTempFolderPhysicalPath(), NodeImage.ImageType.DocImage | NodeImage.ImageType.SmallIcon | NodeImage.ImageType.FreeIcon | NodeImage.ImageType.LargeIcon | NodeImage.ImageType.SVGIcon | NodeImage.ImageType.EmbeddedResourceImage | NodeImage.ImageType.SaveImageExplicitly);
            }

            this.CreateImageHtmlZipArchive2(zipFileName, svgInlineImage, imageFileExt, imageFiles);
        }
    }
}
