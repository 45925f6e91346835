using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;

namespace PrideRen;

/// <summary>
/// Handles export of DevExpress dashboard objects. The dashboard offers only ".pdf" (see its
/// GetExportFormatTypes), so the export is the browser-rendered picture of the dashboard laid out
/// on a PDF page, as CockpitViewExport does for cockpits.
/// </summary>
public class DevExpressDashboardExport : AlfaPresentationExport
{
    private AlfaDevExpDashboardPresentationObject dashboard;

    /// <summary>
    /// Initializes a new instance of the <see cref="DevExpressDashboardExport"/> class.
    /// </summary>
    public DevExpressDashboardExport(AlfaDevExpDashboardPresentationObject aDashboard) : base(aDashboard)
    {
        dashboard = aDashboard;
    }

    /// <summary>
    /// Writes the dashboard as PDF (or Word) document. Inferred from the dashboard's export formats
    /// (".pdf" only, in view mode) and the page-sized rendering of CockpitViewExport.
    /// </summary>
    /// <param name="fileName">Destination file name</param>
    /// <param name="fileExt">File extension (".pdf")</param>
    /// <param name="anInfo">Action info; its argument is the ExportPageSetup, the model's default when absent</param>
    public override void CreateExportFileWeb(string fileName, string fileExt, AlfaActionInfo anInfo)
    {
        ValidateExportArguments(fileExt, anInfo);

        if (!".pdf".Equals(fileExt, StringComparison.OrdinalIgnoreCase) && !".docx".Equals(fileExt, StringComparison.OrdinalIgnoreCase))
            throw new AlfaSolutionException(Tr.Translate("The dashboard can only be exported as Adobe PDF."));

        ExportPageSetup pageSetup = anInfo.Argument as ExportPageSetup ?? ExportPageSetup.CreateDefaultExportPageSetup(dashboard.ModelSource);

        // The picture is rendered at most at the page's usable area, landscape or portrait.
        Size imgSize = pageSetup.Orientation == ExportPageSetup.PageOrientation.Portrait ? new Size(9933, 14043) : new Size(14043, 9933);
        SizeF pageSize = ImageWordOrPDFExport.GetPageAvailableSize(dashboard.ModelSource, pageSetup);
        if (pageSize != SizeF.Empty)
            imgSize = new Size((int)Math.Min(imgSize.Width, UnitConversion.LowResPointsToPixels(pageSize.Width)), (int)Math.Min(imgSize.Height, UnitConversion.LowResPointsToPixels(pageSize.Height)));

        using (Image image = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(dashboard, dashboard.BaseReference, () => imgSize, null))
        {
            if (image == null)
                throw new AlfaSolutionException(Tr.Translate("No image could be created for the export."));
            CreateWordOrPDFExportFile(pageSetup, fileName, new AlfaPOImage(image), fileExt);
        }
    }
}
