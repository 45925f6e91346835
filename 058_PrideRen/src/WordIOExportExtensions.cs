/*
 * Extension methods that prepare DocIO word documents for export. SetupNewSection adds a section
 * whose page size, margins and orientation come from an ExportPageSetup. GetClientSize and
 * FitPicture climb a paragraph's owner chain to its section's page setup, measure the usable area
 * and shrink oversized images.
 */
namespace PrideRen
{
using System;
using System.Drawing;
using System.Linq;
using Syncfusion.DocIO.DLS;

	public static class WordIOExportExtensions
	{
		public static IWSection SetupNewSection(this WordDocument aDocument, ExportPageSetup aPageSetup, AlfaCore.AlfaModelSource aMs)
		{
			// First throws InvalidOperationException when no enabled page size has the setup's
			// PageSizeName.
			SizeF vSize = AlfaExportDocumentPageSizeManager.GetDefaultExportDocumentPageSizeManager(aMs).EnabledPageSizes.First(ps => ps.Name == aPageSetup.PageSizeName).PageSizeInLowResPoints;
			IWSection vSection = aDocument.AddSection();
			WPageSetup vPageSetup = vSection.PageSetup;
			vPageSetup.PageSize = vSize;
			vPageSetup.Margins.Top = (float) aPageSetup.TopMarginInLowResPoints;
			vPageSetup.Margins.Bottom = (float) aPageSetup.BottomMarginInLowResPoints;
			vPageSetup.Margins.Left = (float) aPageSetup.LeftMarginInLowResPoints;
			vPageSetup.Margins.Right = (float) aPageSetup.RightMarginInLowResPoints;
			// Every orientation other than Portrait becomes Landscape.
			vPageSetup.Orientation = (aPageSetup.Orientation == ExportPageSetup.PageOrientation.Portrait ? PageOrientation.Portrait : PageOrientation.Landscape);

			return vSection;
		}

		private static WPageSetup GetPageSetup(IEntity e)
		{
			// Walks Owner links upward to the first section; returns null for an entity with no
			// section above it.
			while (e != null)
			{
				IWSection section = e as IWSection;
				if (section != null)
				{
					return section.PageSetup;
				}
				e = e.Owner;
			}
			return null;
		}

		/// <returns>
		/// Empty, if the paragraph is not attached anywhere to a section.
		/// </returns>
		public static SizeF GetClientSize(this IWParagraph aParagraph)
		{
			WPageSetup ps = GetPageSetup(aParagraph);
			if (ps == null)
			{
				return SizeF.Empty;
			}

			float width = ps.ClientWidth;
			// Height is the page height minus the top and bottom margins, e.g. 842 − 72 − 72 =
			// 698.
			float height = ps.PageSize.Height - ps.Margins.Top - ps.Margins.Bottom;
			return new SizeF(width, height);
		}

		/// <summary>
		/// Scales down the picture only if it is bigger than the page client size.
		/// </summary>
		public static IWPicture FitPicture(this IWParagraph aParagraph, Image anImage)
		{
			// The picture is appended before measuring, so it is added even when no page setup is
			// found and no scaling happens.
			IWPicture picture = aParagraph.AppendPicture(anImage);

			WPageSetup ps = GetPageSetup(aParagraph);
			if (ps == null)
			{
				return picture;
			}

			float width = ps.ClientWidth;
			float height = ps.PageSize.Height - ps.Margins.Top - ps.Margins.Bottom;

			// Scales are percentages, and 100 means unchanged. Example: a 451 × 698 client area
			// and a 902 × 400 picture give widthScale 50 and heightScale 100; the minimum, 50, is
			// applied to both axes, keeping the aspect ratio.
			float widthScale = 100;
			float heightScale = 100;
			
			if (picture.Width > width)
			{
				widthScale = width / picture.Width * 100;
			}
			if (picture.Height > height)
			{
				heightScale = height / picture.Height * 100;
			}

			float scale = Math.Min(widthScale, heightScale);
			if (scale < 100)
			{
				picture.WidthScale = scale;
				picture.HeightScale = scale;
			}
			return picture;
		}
	}
}
