/*
 * Exports a tree diagram according to the extension. HTML and ZIP both write the diagram's zip
 * archive and record the path in its temporary files. PowerPoint builds slides with caption,
 * subtitle and summary items. PDF uses a paged export when page setup is supplied, and any other
 * extension is rendered to an image by the converter and wrapped in an HTML zip archive.
 */
using QuanoLix;

namespace PrideRen;

/// <summary>
///     Export the picture (if available) from a tree diagram.
/// </summary>
public class AlfaPresentationTreeDiagramExport : AlfaPresentationExport
{
    private AlfaPresentationTreeDiagram presDiagram;

    public AlfaPresentationTreeDiagramExport(AlfaPresentationTreeDiagram aPresDiagram) : base(aPresDiagram)
    {
        presDiagram = aPresDiagram;
    }

    public override void CreateExportFileWeb(string fileName, string fileExt, AlfaActionInfo anInfo)
    {
        ValidateExportArguments(fileExt, anInfo);

        switch (fileExt)
        {
            case ".html":
                // Locking on the shared base type object serializes archive creation with any
                // other code in the process that locks on that same type.
                lock (typeof(AlfaPresentationExport))
                {
                    presDiagram.CreateZipArchive(fileName);
                }

                presDiagram.TmpFiles.Add(fileName);
                break;
            case ".zip":
                lock (typeof(AlfaPresentationExport))
                {
                    presDiagram.CreateZipArchive(fileName);
                }

                presDiagram.TmpFiles.Add(fileName);
                break;
            case ".pptx":
                (string caption, string subCaption) = GetCaptionAndSubCaption();
                if (presDiagram.Legend != null)
                    GetImageFromLegend();
                AlfaViewSummaryItemArray summaryItems = GetViewSummaryItems();
                new PowerPoint.TreeDiagramPPPresentation(presDiagram, caption, subCaption, summaryItems).Export(fileName);

                break;
            case ".pdf":
                // Page setup in the action argument selects the paginated PDF export; without it
                // the PDF goes through the image route like the default case.
                if (anInfo.Argument is ExportPageSetup exportPageSetup)
                {
                    (string _caption, string _subCaption) = GetCaptionAndSubCaption();
                    AlfaViewSummaryItemArray _summaryItems = GetViewSummaryItems();
                    using TreeDiagramPDFExport treeDiagramPDFExport = new(presDiagram, _caption, _subCaption, _summaryItems);
                    treeDiagramPDFExport.Export(exportPageSetup, fileName);
                }
                else
                {
                    AlfaPOImage pdfImage;
                    using (PresentationTreeDiagramConverter converter = new(presDiagram, null))
                        pdfImage = converter.GetImage(fileExt);
                    CreateImageHtmlZipArchive(fileName, pdfImage, fileExt);
                }
                break;
            default:
                {
                    AlfaPOImage image;
                    // The converter is disposed as soon as the image is obtained, before the
                    // archive is written.
                    using (PresentationTreeDiagramConverter converter = new(presDiagram, null))
                        image = converter.GetImage(fileExt);
                    CreateImageHtmlZipArchive(fileName, image, fileExt);
                }
                break;
        }
    }
}
