/*
 * Connects a diagram to a PrintDocument. It copies landscape and margins between the diagram's
 * attributes and the document's default page settings, and computes the paper size in millimetres.
 * Its print event handlers pass page rendering and paging to the base class. The constructor reads
 * the default paper size and sets bHasPrinter only if that read succeeds; while it stays false,
 * later paper-size reads are skipped and the layout size falls back to A4. AddHandlers attaches
 * the BeginPrint, EndPrint, PrintPage and QueryPageSettings handlers, and RemoveHandlers detaches
 * the same four. OnBeginPrint fills the base state (paper size, resolution, scale, offsets) before
 * calling BeginPrint.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;

using QuanoLix;
using AlfaWin;

namespace AlfaDesign
{
public class AlfaDiagramPrint :  PrideRen.AlfaDiagramPrintBase
{
	private PrintDocument printDoc;
	PaperSize defaultPaperSize = null;

	public AlfaDiagramPrint(AlfaDiagram aDiagram, PrintDocument aPrintDoc): base (aDiagram)
	{
		this.printDoc = aPrintDoc;
		// An exception here leaves defaultPaperSize null and skips setting bHasPrinter.
		try
		{
			defaultPaperSize = printDoc.DefaultPageSettings.PaperSize;
			bHasPrinter = true;			
		}
		catch (Exception)
		{
		}     
	}
	public void UpdateDefaultPaperSize()
	{
		if (bHasPrinter)
		{
			try
			{
				defaultPaperSize = printDoc.DefaultPageSettings.PaperSize;
			}
			catch (Exception)
			{
			}
		}
	}
	public void AddHandlers()
	{
		printDoc.BeginPrint += new PrintEventHandler (this.OnBeginPrint);
		printDoc.EndPrint += new PrintEventHandler (this.OnEndPrint);
		printDoc.PrintPage += new PrintPageEventHandler (this.OnPrintPage);
		printDoc.QueryPageSettings += new QueryPageSettingsEventHandler (this.OnQueryPageSettings);
	}

	public void RemoveHandlers()
	{
		// Removal works with new delegate instances because delegate equality compares the target
		// and the method.
		printDoc.BeginPrint -= new PrintEventHandler (this.OnBeginPrint);
		printDoc.EndPrint -= new PrintEventHandler (this.OnEndPrint);
		printDoc.PrintPage -= new PrintPageEventHandler (this.OnPrintPage);
		printDoc.QueryPageSettings -= new QueryPageSettingsEventHandler (this.OnQueryPageSettings);
	}


	public void SetDefaultPageSettingsFromDiagram()
	{
		Margins aMargin = GetDiagramPageMargins();
 
		// Diagram margins times 10 are tenths of a millimetre. In non-metric regions they are
		// converted to display units: 150 tenths (15 mm) becomes about 59 hundredths of an inch.
		// Metric regions assign the tenths value unconverted.
		if (RegionInfo.CurrentRegion.IsMetric == false)
		{
			aMargin = PrinterUnitConvert.Convert(aMargin, PrinterUnit.TenthsOfAMillimeter, PrinterUnit.Display);
		}


		printDoc.DefaultPageSettings.Margins = aMargin;
		printDoc.DefaultPageSettings.Landscape = diagram.Attributes.Landscape;
	}

	Margins GetDiagramPageMargins()
	{
		// The int cast truncates, so a 12.34 mm margin becomes 123.
		return new Margins ((int)(diagram.Attributes.LeftMargin * 10),
				(int)(diagram.Attributes.RightMargin * 10),
				(int)(diagram.Attributes.TopMargin * 10),
				(int)(diagram.Attributes.BottomMargin * 10));
	}

	void SetDiagramPageMargins (Margins margins)
	{
		// Dividing by 10.0 keeps fractions, so 125 becomes 12.5 mm.
		diagram.Attributes.LeftMargin = margins.Left/10.0;
		diagram.Attributes.RightMargin = margins.Right/10.0;
		diagram.Attributes.TopMargin = margins.Top/10.0;
		diagram.Attributes.BottomMargin = margins.Bottom/10.0;
	}

	public void SetDiagramPageSettingsFromDefaultPage(bool bAlwaysConvert)
	{
		diagram.Attributes.Landscape = printDoc.DefaultPageSettings.Landscape;

		Margins aMargin = GetDefaultPageMargins(bAlwaysConvert);

		SetDiagramPageMargins(aMargin);
	}
	
	public bool IsPageSettingsModified(bool bAlwaysConvert)
	{
		// A landscape mismatch, or any of the four margin sides differing after unit conversion,
		// counts as modified.
		if (printDoc.DefaultPageSettings.Landscape != diagram.Attributes.Landscape)
		{
			return true;
		}
			
		Margins diagramMargin = GetDiagramPageMargins();

		Margins defaultMargin = GetDefaultPageMargins(bAlwaysConvert);

		if (diagramMargin.Equals(defaultMargin) == false)
		{
			return true;
		}
		
		return false;
	}

	Margins GetDefaultPageMargins(bool bAlwaysConvert)
	{
		Margins aMargin = printDoc.DefaultPageSettings.Margins;

		// bAlwaysConvert forces the display-to-tenths conversion even in metric regions.
		if (RegionInfo.CurrentRegion.IsMetric == false || bAlwaysConvert)
		{
			aMargin = PrinterUnitConvert.Convert(aMargin, PrinterUnit.Display, PrinterUnit.TenthsOfAMillimeter);
		}
		return aMargin;
	}

	public AlfaDSize GetPaperLayoutSize()
	{
		// Stays A4 in millimetres when there is no printer or reading the paper size throws.
		AlfaDSize size = new AlfaDSize(210, 297);	// A4 portrait

		bool landscapeMode = false;

		// need to convert the paper size from printer unit, if printer exists
		if (bHasPrinter)
		{
			try
			{
				if (defaultPaperSize == null)
					defaultPaperSize = printDoc.DefaultPageSettings.PaperSize;

				// Display units (hundredths of an inch) go to hundredths of a millimetre, then
				// divide by 100: US Letter's 850 becomes 21590 and then 215.9 mm.
				size.Width = PrinterUnitConvert.Convert(defaultPaperSize.Width, PrinterUnit.Display, PrinterUnit.HundredthsOfAMillimeter);
				size.Width /= 100;
				size.Height = PrinterUnitConvert.Convert (defaultPaperSize.Height, PrinterUnit.Display, PrinterUnit.HundredthsOfAMillimeter);
				size.Height /= 100;

				landscapeMode = printDoc.DefaultPageSettings.Landscape;
			}
			catch (Exception)
			{

			}
		}

		// Swaps the sides for landscape, so 210×297 becomes 297×210. After an exception
		// landscapeMode is still false and no swap happens.
		if (landscapeMode)
		{
			double dw = size.Width;
			size.Width = size.Height;
			size.Height = dw;
		 }

		return size;
	}

	private void OnBeginPrint(object sender, PrintEventArgs e)
	{
		SaveCoordinateSystem();
 
		using Graphics aPrinterGraphics = printDoc.PrinterSettings.CreateMeasurementGraphics();

		// compute the print offset
		if (state.PreviewMode == false)
		{
			CheckPrintOffset(aPrinterGraphics);
		}

		// setup the paper layout size
		paperSize = GetPaperLayoutSize();

		// setup the resolution
		resolution = (int) aPrinterGraphics.DpiX;
		
		printScale = diagram.Attributes.PrintScale;
		bPhysicalMode = diagram.Attributes.PhysicalMode;
 
		diagramOffset = new Point (0,0);
		diagramSize = diagram.FormatSize;
		RestoreCoordinateSystem();

		BeginPrint();
	}

	void CheckPrintOffset(Graphics ig)
	{
		// The HDC must be released before the Graphics is used again or disposed.
		nint hDC = ig.GetHdc();
		AlfaDC aDC = new AlfaDC();
		aDC.Init (hDC);
		printOffset = aDC.GetPrintingOffset();
		aDC.Flush ();
		ig.ReleaseHdc (hDC);
	}

	private void OnQueryPageSettings(object sender, QueryPageSettingsEventArgs e)
	{
		// Every page is forced to the diagram's orientation, whatever the user chose for that
		// page.
		e.PageSettings.Landscape = diagram.Attributes.Landscape;
	}

	private void OnEndPrint(object sender, PrintEventArgs e)
	{
	}

	private void OnPrintPage(object sender, PrintPageEventArgs e)
	{
		PrintPage(e.Graphics);
		// The document keeps raising PrintPage while this returns true.
		e.HasMorePages = HasMorePages();
	}

	protected override bool IsPrintingPage()
	{
		PrinterSettings pSettings = printDoc.PrinterSettings;
		if (pSettings.PrintRange == PrintRange.AllPages)
		{
			// AllPages is still limited to the MinimumPage..MaximumPage range. Ranges other than
			// AllPages and SomePages print nothing.
			if (this.currentPage < printDoc.PrinterSettings.MinimumPage ||
			    this.currentPage > printDoc.PrinterSettings.MaximumPage)
				return false;
			return true;
		}
		else if (pSettings.PrintRange == PrintRange.SomePages)
		{
			if (this.currentPage < printDoc.PrinterSettings.FromPage ||
				this.currentPage > printDoc.PrinterSettings.ToPage)
				return false;
			return true;
		}
		return false;
	}

	public override bool HasMorePages() 
	{
		PrinterSettings pSettings = printDoc.PrinterSettings;
		if (pSettings.PrintRange == PrintRange.AllPages &&
			this.currentPage > printDoc.PrinterSettings.MaximumPage)
			return false;
		else if (pSettings.PrintRange == PrintRange.SomePages &&
				this.currentPage > printDoc.PrinterSettings.ToPage)
			return false;

		// The page grid bounds the total, so a 2×3 grid stops once currentPage exceeds 6.
		if (this.currentPage > this.pages.Width * this.pages.Height)
			return false;

		return true;
	}
}
}
