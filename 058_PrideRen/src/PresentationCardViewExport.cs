using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;

namespace PrideRen;

/// <summary>
/// Handles export of card views into .pdf and image formats (the formats of the card view's
/// GetExportFormatTypes: the image types and Adobe PDF).
/// </summary>
public class PresentationCardViewExport : AlfaPresentationExport
{
    private AlfaPresentationCardsView cardsView;

    /// <summary>
    /// Initializes a new instance of the <see cref="PresentationCardViewExport"/> class.
    /// </summary>
    public PresentationCardViewExport(AlfaPresentationCardsView aCardsView) : base(aCardsView)
    {
        cardsView = aCardsView;
    }

    /// <summary>
    /// Creates an export file in the specified format for a card view: the browser-rendered picture
    /// of the cards (at the card view's preferred export size) put on a PDF page or written as image.
    /// Inferred from the card view's export formats and the sibling AlfaPresentationGanttExport.
    /// </summary>
    /// <param name="fileName">Destination file name</param>
    /// <param name="fileExt">File extension (".pdf", ".png", ".svg", ...)</param>
    /// <param name="anInfo">Action info with optional argument (the ExportPageSetup for PDF)</param>
    public override void CreateExportFileWeb(string fileName, string fileExt, AlfaActionInfo anInfo)
    {
        ValidateExportArguments(fileExt, anInfo);

        if (!AlfaPublicationGenerator.EssentialObjects.CanGeneratePresentationObjectImage(cardsView))
            throw new AlfaSolutionException(Tr.Translate("No image could be created for the export."));

        using (Image image = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(cardsView, null))
        {
            if (image == null)
                throw new AlfaSolutionException(Tr.Translate("No image could be created for the export."));

            AlfaPOImage poImage = new AlfaPOImage(image);
            if (".pdf".Equals(fileExt, StringComparison.OrdinalIgnoreCase) || ".docx".Equals(fileExt, StringComparison.OrdinalIgnoreCase))
            {
                ExportPageSetup pageSetup = anInfo.Argument as ExportPageSetup ?? ExportPageSetup.CreateDefaultExportPageSetup(cardsView.ModelSource);
                CreateWordOrPDFExportFile(pageSetup, fileName, poImage, fileExt);
            }
            else
            {
                CheckImageSize(image, fileExt);
                CreateImageHtmlZipArchive(fileName, poImage, fileExt);
            }
        }
    }
}
