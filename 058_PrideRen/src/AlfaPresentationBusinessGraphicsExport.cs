/*
 * Exports a business-graphics presentation object to a file whose format is chosen by extension.
 * PDF output renders the object to an image, optionally sized to the page's available area, and
 * passes it to the shared document writer. SVG output picks a markup source in a fixed order:
 * internal markup generation, then the chart base type, then a switch over specific graphic kinds.
 * The markup and any files it references are packed into an HTML zip. Every other extension
 * renders the object to an image, checks its size and zips it as HTML, and the Win entry point
 * reaches all of this through the Web path.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using System.Collections.Generic;
using PrideRen.PowerPoint;
using System.IO;
using ObveVo;

namespace PrideRen
{
    public class AlfaPresentationBusinessGraphicsExport : AlfaPresentationExport
    {
        /// <summary>
        /// Holds the same object given to the base constructor, typed concretely so its render
        /// settings, model source and graphic object can be reached.
        /// </summary>
        private AlfaPresentationBusinessGraphics pbgObject;

        public AlfaPresentationBusinessGraphicsExport(AlfaPresentationBusinessGraphics anObject)
            : base(anObject)
        {
            pbgObject = anObject;
        }

        public override void CreateExportFileWeb(string fileName, string fileExt, AlfaActionInfo anInfo)
        {
            // Both extension tests ignore case, so ".PDF" also matches. Each branch returns early,
            // and only extensions other than pdf and svg reach the image path at the end.
            if (".pdf".Equals(fileExt, StringComparison.InvariantCultureIgnoreCase))
            {
                // The model's default page setup is used whenever Argument is not an
                // ExportPageSetup, for example when called through CreateExportFileWin.
                ExportPageSetup pageSetup = anInfo.Argument as ExportPageSetup ?? ExportPageSetup.CreateDefaultExportPageSetup(pbgObject.ModelSource);
                if (pageSetup.FitToPage)
                {
                    // The page size is looked up by name in low-resolution points, and
                    // GetAvailableSizeInLowResPoints then reduces it to the area the page setup
                    // leaves for content.
                    SizeF pageSizeInLowResPoints = AlfaExportDocumentPageSizeManager.GetDefaultExportDocumentPageSizeManager(pbgObject.ModelSource).FindPageSizeDefByName(pageSetup.PageSizeName).PageSizeInLowResPoints;
                    SizeF availableSizeInLowResPoints = pageSetup.GetAvailableSizeInLowResPoints(pageSizeInLowResPoints);
                    // Each dimension is floored after conversion, so the integer pixel size never
                    // exceeds the converted size; for example, a width of 540.7 pixels becomes
                    // 540.
                    Size pixelSize = new Size((int)Math.Floor(UnitConversion.LowResPointsToPixels(availableSizeInLowResPoints.Width)), (int)Math.Floor(UnitConversion.LowResPointsToPixels(availableSizeInLowResPoints.Height)));

                    // These settings are assigned before GetImageFromObject below, so the image
                    // rendered for the PDF is produced at the fitted pixel size.
                    PORenderSettings renderSettings = pbgObject.RenderSettings;

                    renderSettings.ExportType = AlfaExportType.Export;
                    renderSettings.FitToRenderingSize = true;
                    renderSettings.Size = pixelSize;
                }
                else
                {
                    // Fitting is cleared explicitly rather than left as it is, so this branch does
                    // not depend on whatever value the settings already held.
                    pbgObject.RenderSettings.FitToRenderingSize = false;
                }
                // The image comes from GetPresentationObjectImage whatever fileExt holds; the
                // extension only matters to the document writer.
                AlfaPOImage image = GetImageFromObject(fileExt);
                CreateWordOrPDFExportFile(pageSetup, fileName, image, fileExt);
                return;
            }
            if (".svg".Equals(fileExt, StringComparison.InvariantCultureIgnoreCase))
            {
                // Internally generated markup comes with the list of resource files it references,
                // and that list is copied into the zip's file list.
                if (pbgObject.CanGenerageSvgExportInternally)
                {
                    var content = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectMarkupContent(pbgObject).Content;
                    AlfaPOImage image = new AlfaPOImage(content.MarkupContent, Size.Empty);
                    AlfaStrArray resourceVirtualToPhysicalPathMap = new AlfaStrArray(content.ReferencedResourceFiles);
                    this.CreateImageHtmlZipArchive2(fileName, image, fileExt, resourceVirtualToPhysicalPathMap, null);
                    return;
                }

                // Chart graphics are split by their web client vendor setting, and each vendor has
                // its own markup generator.
                if (pbgObject.GraphicObject is AlfaFusionChartsBusinessGraphicBase fusionChartsGraphicObject)
                {
                    if (fusionChartsGraphicObject.WebClientVendor == AlfaCore.SolutionOptions.ChartWebClientVendor.DevExpress)
                    {
                        // This generator returns no referenced files, so the archive gets an empty
                        // file list.
                        AlfaPOImage image = new AlfaPOImage(AlfaPublicationGenerator.EssentialObjects.GetDevExpressChartBusinessGraphicsSvgMarkup(fusionChartsGraphicObject).MarkupContent, Size.Empty);
                        AlfaStrArray resourceVirtualToPhysicalPathMap = new AlfaStrArray();
                        CreateImageHtmlZipArchive2(fileName, image, fileExt, resourceVirtualToPhysicalPathMap);
                        return;
                    }
                    else
                    {
                        // This generator is given a fresh temporary physical file name and reports
                        // the files its markup references, which are then packed with the markup.
                        var content = AlfaPublicationGenerator.EssentialObjects.GetFusionChatrsBusinessGraphicsSvgMarkup(fusionChartsGraphicObject, AlfaCore.AlfaRunTimeEnv.GetTmpPhysFileName());
                        List<string> filesList = content.ReferencedResourceFiles;
                        AlfaPOImage image = new AlfaPOImage(content.MarkupContent, Size.Empty);
                        AlfaStrArray resourceVirtualToPhysicalPathMap = new AlfaStrArray(filesList);
                        CreateImageHtmlZipArchive2(fileName, image, fileExt, resourceVirtualToPhysicalPathMap);
                        return;
                    }
                }

                // The remaining graphic kinds are dispatched by runtime type, and any type without
                // a case throws AlfaSolutionException.
                switch (pbgObject.GraphicObject)
                {
                    case CircularPortfolioGraphics graphicObject:
                        CircularPortfolioGraphicsConverter converter = new CircularPortfolioGraphicsConverter(graphicObject);
                        AlfaStrArray files = new AlfaStrArray();
                        // Maps an (icon name, icon type) pair to its saved file name. Three
                        // elements that use the same icon therefore cause one save and one entry
                        // in files, and all three get the same ImageSrc.
                        Dictionary<Tuple<string, AlfaIconType>, string> imagesHash = new Dictionary<Tuple<string, AlfaIconType>, string>();
                        // The handler runs for each SVG image element the converter creates during
                        // GetImage, so it has to be attached before that call.
                        converter.SvgImageElementCreated += (object sender, CircularPortfolioGraphicsConverter.SvgImageElementCreatedEventArgs args) =>
                        {
                            var iconInfo = args.IconInfo;

                            // Elements without icon info, or whose icon has no loaded image, are
                            // left with their ImageSrc unchanged.
                            if (iconInfo == null)
                            {
                                return;
                            }

                            var icon = pbgObject.ModelSource.IconManager.GetIcon(iconInfo.picName, iconInfo.picType);

                            if (icon.Image == null)
                            {
                                return;
                            }

                            var cacheKeyHash = Tuple.Create(icon.Name, icon.IconType);
                            string iconCacheKey;

                            if (!imagesHash.TryGetValue(cacheKeyHash, out iconCacheKey))
                            {
                                // The Base36 GUID plus the icon's extension serves as the
                                // temporary file name and as the ImageSrc written into the markup,
                                // while the physical path goes into files for the archive.
                                iconCacheKey = QuanoLix.Cryptography.Base36Utility.CreateBase36Guid() + icon.FileExtension;
                                var physicalFilePath = AlfaCore.AlfaRunTimeEnv.GetTmpPhysFileName(iconCacheKey);

                                // The cache and file list are updated only after a successful
                                // save. On failure the error is logged, the element keeps its
                                // source, and the next element with that icon tries the save
                                // again.
                                try
                                {
                                    icon.Image.Save(physicalFilePath, AlfaImage.ParseImageFormat(icon.FileExtension));
                                    imagesHash.Add(cacheKeyHash, iconCacheKey);
                                    files.Add(physicalFilePath);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.WriteError(LogSubjects.ADIF, Tr.Translate("Error while saving icon image for SVG export: ") + ex.Message, ex);
                                    iconCacheKey = null;
                                }
                            }

                            if (iconCacheKey == null)
                            {
                                // No image
                            }
                            else
                            {
                                args.ImageSrc = iconCacheKey;
                            }
                        };


                        var image = converter.GetImage(fileExt);
                        this.CreateImageHtmlZipArchive2(fileName, image, fileExt, files);

                        break;
                    case PercentageDistributionGraphics graphicObject:
                        // This converter takes the whole presentation object, and the graphic's
                        // Width and Height serve as both the rendering size and the image size.
                        PercentageDistributionGraphicsConverter converter2 = new PercentageDistributionGraphicsConverter(pbgObject);
                        Size bestSize = new Size(graphicObject.Width, graphicObject.Height);
                        AlfaPOImage svgimage = new AlfaPOImage(converter2.ConvertToSVGString(bestSize), bestSize);

                        this.CreateImageHtmlZipArchive2(fileName, svgimage, fileExt, new AlfaStrArray());

                        break;
                    case TechnologyAdoptionPhaseDiagramGraphics graphicObject:

                        // Every image-creating event is answered with the EmbegImage action, and
                        // the archive for this graphic is given an empty file list.
                        TechnologyAdoptionPhaseDiagramGraphicsConverter converter3 = new TechnologyAdoptionPhaseDiagramGraphicsConverter(pbgObject, string.Empty, (args) => args.OnReturn = SVGImageCreatingEventArgs.OnReturnAction.EmbegImage);
                        Size bestSize3 = new Size(graphicObject.Width, graphicObject.Height);
                        AlfaPOImage svgimage3 = new AlfaPOImage(converter3.ConvertToSVGString(bestSize3), bestSize3);

                        this.CreateImageHtmlZipArchive2(fileName, svgimage3, fileExt, new AlfaStrArray());

                        break;
                    case SunrayDiagramGraphics graphicObject:
                        Size bestSize4 = new Size(graphicObject.Width, graphicObject.Height);
                        break;
                    case WordsCloudGraphics graphicObject:
                        Size bestSize2 = new Size(graphicObject.Width, graphicObject.Height);
                        // Word clouds use the SVG data already held by the graphic object instead
                        // of a converter.
                        AlfaPOImage svgimage2 = new AlfaPOImage(graphicObject.SvgExportData, bestSize2);

                        this.CreateImageHtmlZipArchive2(fileName, svgimage2, fileExt, new AlfaStrArray());

                        break;
                    default:
                        throw new AlfaSolutionException(Tr.Translate("SVG export cannot be generated for this type of business graphics."));
                }
                return;
            }

            // Any other extension gets the rendered image, which must pass the size check before
            // the HTML zip is written.
            AlfaPOImage gifImage = GetImageFromObject(fileExt);
            CheckImageSize(gifImage.Image, fileExt);
            CreateImageHtmlZipArchive(fileName, gifImage, fileExt);
        }

        /// <summary>
        /// hWnd is not used; the call goes through the Web path with a new action info, so PDF
        /// export here takes the default page setup.
        /// </summary>
        public void CreateExportFileWin(IntPtr hWnd, string fileName, string fileExt)
        {
            AlfaActionInfo actionInfo = new AlfaActionInfo();
            CreateExportFileWeb(fileName, fileExt, actionInfo);
        }

        private AlfaPOImage GetImageFromObject(string fileExt)
        {
            // The image is built from the object and its base reference, with null passed as the
            // third argument.
            return new AlfaPOImage(AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(pbgObject, pbgObject.BaseReference, null));
        }

        protected override string GetTextXmlExport()
        {
            // XML text export embeds a rendered image as HTML through the base class's
            // GetImageHtml.
            AlfaPOImage sourceImage = GetImageFromObject(".bmp");
            return GetImageHtml(sourceImage);
        }

        protected override AlfaStrArray GetExternalFilesForXmlExport()
        {
            // The files reported for XML export are a new array copied from the object's temporary
            // files.
            return new AlfaStrArray(presObect.TmpFiles);
        }
    }
}
