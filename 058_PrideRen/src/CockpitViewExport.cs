/*
 * Renders a view as an image and packages it by target format. Image extensions go into an HTML
 * zip archive, PDF and Word go through a page-sized document export, and PowerPoint goes through a
 * slide presentation. Every branch collects the ids of visible panel controls and passes them,
 * with a size callback, to the shared image generator; only the requested size differs per branch.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;

using QuanoLix;
using QuanoLix.Utilities;

namespace PrideRen;

public class CockpitViewExport : AlfaPresentationExport
{
	/// <summary>
	/// Filter summary for the view; may be null, in which case the PowerPoint export receives no
	/// summary items.
	/// </summary>
	private readonly AlfaViewSummary _summary;

	public CockpitViewExport(AlfaView anObj, AlfaViewSummary aSummary) : base(anObj)
	{
		_summary = aSummary;
	}

	public override void CreateExportFileWeb(string aFileName, string aFileExt, AlfaActionInfo anInfo)
	{
		ValidateExportArguments(aFileExt, anInfo);

		string caption = String.Empty;
		string subCaption = String.Empty;

		AlfaView aView = (AlfaView)presObect;
		caption = aView.Caption;
		subCaption = aView.SubCaption;
		// Only visible panel controls are listed; this same list goes to every image request
		// below.
		string[] pendingUpdatePanelIds = aView.Controls.Where(c => c.Visible && ControlTypeNames.IsPanelControl(c.Type)).Select(c => c.Id).ToArray();

		switch (aFileExt)
		{
			case ".jpg":
			case ".png":
			case ".bmp":
			case ".emf":
				{
					// Pixel budget, and also the size used as is when the client sent no usable
					// positive screen width and height.
					Size imgSize = new(3840, 2160);
					var width = ((NameValueCollection)anInfo.LocalVars)[ScreenWidthLocalVarName];
					var height = ((NameValueCollection)anInfo.LocalVars)[ScreenHeightLocalVarName];
					if (width.HasContent() && height.HasContent() && int.TryParse(width, out int widthX) && widthX > 0 && int.TryParse(height, out int heightX) && heightX > 0)
					{
						// Computed as long so large client values cannot overflow int.
						long maxPixels = (long)imgSize.Width * imgSize.Height;
						long pixels = (long)widthX * heightX;
						// Too large screens shrink uniformly to fit the budget, keeping the aspect
						// ratio: 7680x4320 is 33,177,600 pixels, four times the 8,294,400 budget,
						// so scale is 0.5 and the image becomes 3840x2160; Math.Max keeps each
						// side at least 1.
						if (pixels > maxPixels)
						{
							double scale = Math.Sqrt((double)maxPixels / pixels);
							widthX = Math.Max(1, (int)(widthX * scale));
							heightX = Math.Max(1, (int)(heightX * scale));
						}
						imgSize = new(widthX, heightX);
					}

					using (Image image = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(presObect, presObect.BaseReference, () => imgSize, pendingUpdatePanelIds))
					{
						CreateImageHtmlZipArchive(aFileName, new AlfaPOImage(image), aFileExt);
					}
					break;
				}
			case ".pdf":
			case ".docx":
				{
					ExportPageSetup exportPageSetup = (ExportPageSetup)anInfo.Argument;
					var pageSize = ImageWordOrPDFExport.GetPageAvailableSize(presObect.ModelSource, exportPageSetup);
					// Landscape swaps the portrait width and height.
					Size imgPrefSize = exportPageSetup.Orientation == ExportPageSetup.PageOrientation.Portrait ? new Size(9933, 14043) : new Size(14043, 9933);
					// A known page area caps each side separately at that area converted from
					// points to pixels; an empty size keeps the preferred size.
					if (pageSize != SizeF.Empty)
						imgPrefSize = new((int)Math.Min(imgPrefSize.Width, UnitConversion.LowResPointsToPixels(pageSize.Width)), (int)Math.Min(imgPrefSize.Height, UnitConversion.LowResPointsToPixels(pageSize.Height)));
					ImageWordOrPDFExport imgExport = new(presObect, caption, subCaption, _summary);
					using (Image image = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(presObect, presObect.BaseReference, () => imgPrefSize, pendingUpdatePanelIds))
					{
						// A null image ends the branch without writing a file.
						if (image == null)
							break;
						imgExport.Export(exportPageSetup, aFileName, new AlfaPOImage(image), null, aFileExt);
					}
					break;
				}
			case ".pptx":
				Size prefSize = new(3840, 2160);
				// The exporter is created only to read the slide content size and is disposed
				// before the image is rendered.
				using (PrideRen.PowerPoint.AsposeSlideExporter exporter = PrideRen.PowerPoint.AsposeSlideExporter.CreateDefault())
				{
					exporter.SetSlideInfo();
					SizeF contentSize = exporter.ContentSize;
					prefSize = new((int)Math.Min(prefSize.Width, UnitConversion.LowResPointsToPixels(contentSize.Width)), (int)Math.Min(prefSize.Height, UnitConversion.LowResPointsToPixels(contentSize.Height)));
				}
				using (Image image = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(presObect, presObect.BaseReference, () => prefSize, pendingUpdatePanelIds))
				{
					if (image == null)
						break;
					// Summary items are passed only when a summary was supplied.
					new PrideRen.PowerPoint.PresentationObjectImagePPPresentation(image, presObect, caption, subCaption, _summary != null ? _summary.GetAllItems() : null).Export(aFileName);
				}
				break;
		}
	}
}
