/*
 * Prints a diagram across a grid of pages, with optional header and footer titles repeated on
 * chosen pages. BeginPrint works out margins, the page size in diagram units, the page counts and
 * device clip rectangles under a temporary print coordinate system, then restores the draw state's
 * coordinate systems. PrintPage is then called once per page with a Graphics; it draws the objects
 * that fall on that page and advances currentPage, and HasMorePages says when to stop. PaperSize,
 * DiagramSize, Resolution, PrintScale and PhysicalMode must be set before BeginPrint because it
 * reads them all.
 */
using System;
using QuanoLix;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PrideRen
{
    public class AlfaDiagramPrintBase
    {
        protected AlfaDiagram diagram;
        protected AlfaDiagramDrawState state;
        protected int currentPage;
        protected bool bHasPrinter;
        protected bool bPhysicalMode;

        /// <summary>
        /// Distances from the top and bottom paper edge to the header and footer, taken from the
        /// diagram attributes.
        /// </summary>
        protected double headerLogOffset;
        protected double footerLogOffset;

        /// <summary>
        /// Paper size in the units of the margins, which the print coordinate system treats as
        /// millimetres.
        /// </summary>
        protected AlfaDSize paperSize = AlfaDSize.Empty;
        /// <summary>
        /// The part of the diagram that fits on one page, in diagram units: the page area divided
        /// by printScale/100.
        /// </summary>
        protected AlfaDSize pageSize = AlfaDSize.Empty;
        protected Size pages = new Size(1, 1);
        /// <summary>
        /// Device extent for 100 window units at 100% scale; margins, titles and clip rectangles
        /// use it because they are not scaled by printScale.
        /// </summary>
        protected AlfaDSize extent100 = AlfaDSize.Empty;
        /// <summary>
        /// Percent; 100 prints the diagram at its natural size.
        /// </summary>
        protected float printScale = 100;
        protected AlfaDRect printedRect = AlfaDRect.Empty;
        protected RectangleF clipRect = RectangleF.Empty;

        protected AlfaDRect logMargins = AlfaDRect.Empty;
        /// <summary>
        /// Subtracted from every page's drawing through the Graphics transform in PrintPage.
        /// </summary>
        protected Size printOffset = Size.Empty;

        protected AlfaDRect touchHeaderRect = AlfaDRect.Empty;
        protected Rectangle clipHeaderRect = Rectangle.Empty;
        protected AlfaDRect touchFooterRect = AlfaDRect.Empty;
        protected Rectangle clipFooterRect = Rectangle.Empty;

        /// <summary>
        /// Copies of the draw state's base and current coordinate systems, filled by
        /// SaveCoordinateSystem and written back by RestoreCoordinateSystem.
        /// </summary>
        protected AlfaCoordinateSystem baseCS = new AlfaCoordinateSystem();
        protected AlfaCoordinateSystem currCS = new AlfaCoordinateSystem();

        protected int resolution = 96;
        protected Size diagramSize = Size.Empty;
        protected Point diagramOffset = Point.Empty;
        protected Size pixelPageSize = Size.Empty;
        protected Size pixelDiagramSize = Size.Empty;

        public AlfaDiagramPrintBase(AlfaDiagram aDiagram)
        {
            diagram = aDiagram;
            state = aDiagram.State;
        }


        public AlfaDSize PaperSize
        {
            get { return paperSize; }
            set { paperSize = value; }
        }

        public Size Pages
        {
            get
            {
                return pages;
            }
            set
            {
                pages = value;
            }
        }

        public Size PixelPageSize
        {
            get
            {
                return pixelPageSize;
            }
        }

        public Size PixelDiagramSize
        {
            get
            {
                return pixelDiagramSize;
            }
        }

        public Size DiagramSize
        {
            get
            {
                return diagramSize;
            }
            set
            {
                diagramSize = value;
            }
        }

        public Point DiagramOffset
        {
            get
            {
                return diagramOffset;
            }
            set
            {
                diagramOffset = value;
            }
        }

        public int Resolution
        {
            get { return resolution; }
            set { resolution = value; }
        }

        public float PrintScale
        {
            get { return printScale; }
            set { printScale = value; }
        }

        public bool PhysicalMode
        {
            get { return bPhysicalMode; }
            set { bPhysicalMode = value; }
        }

        public int CurrentPage
        {
            get { return currentPage; }
        }

        public bool HasPrinter
        {
            get { return bHasPrinter; }
        }

        /// <summary>
        /// Order matters: SetPageInitValues converts sizes to device units, so the print coordinate
        /// system must be in place first, and the saved systems are written back at the end so the
        /// draw state is left as it was. Pages are numbered from 1.
        /// </summary>
        public void BeginPrint()
        {
            SaveCoordinateSystem();
            SetPrintingCoordinateSystem();
            SetPageInitValues();
            currentPage = 1;  // first page for printing will be number 1
            RestoreCoordinateSystem();
        }

        /// <summary>
        /// currentPage is incremented even when IsPrintingPage returns false, so a subclass can
        /// skip a page and the numbering still advances.
        /// </summary>
        public void PrintPage(Graphics aGraphics)
        {
            if (IsPrintingPage())
            {
                aGraphics.PageUnit = GraphicsUnit.Pixel;
                aGraphics.TranslateTransform(-printOffset.Width, -printOffset.Height);

                AlfaGraphics g = new AlfaGraphics(aGraphics);
                state.SetGraphics(g);

                // The titles are drawn before the page's window origin is set; PrintDiagramTitle
                // gives them their own unscaled mapping.
                bool bHeader = IsPrintingHeader();
                bool bFooter = IsPrintingFooter();

                SaveCoordinateSystem();
                SetPrintingCoordinateSystem();

                if (bHeader)
                    PrintDiagramTitle(AlfaDiagramTitleType.Header);
                if (bFooter)
                    PrintDiagramTitle(AlfaDiagramTitleType.Footer);

                Point page = GetPagePos(currentPage);
                int row = page.Y;
                int col = page.X;
                AlfaDPoint winOrg = AlfaDPoint.Empty;
                // The window origin puts this page's slice of the diagram at the corner of the
                // printable area. Paper units are divided by printScale/100 to become diagram
                // units: at printScale 50 a 20 mm left margin moves the origin by -40, and column
                // 1 with pageSize.Width 380 adds 380. In physical mode the margins are not
                // subtracted, since the page area is then the whole paper.
                AlfaDPoint pos = new AlfaDPoint(diagramOffset.X * 100 / printScale, diagramOffset.Y * 100.0 / printScale);
                winOrg = pos;

                if (!bPhysicalMode)
                {
                    winOrg.X += -logMargins.Left * 100 / printScale;
                    winOrg.Y += -logMargins.Top * 100 / printScale;
                }

                AlfaDPoint off100 = new AlfaDPoint(pageSize.Width * col, pageSize.Height * row);
                winOrg.X += off100.X;
                winOrg.Y += off100.Y;
                state.CurrCS.WinOrigin = winOrg;

                state.UpdateBaseCoordinateSystem();

                // This page's slice in diagram units, without the margin shift; objects that do
                // not touch it are not drawn.
                AlfaDRect touchRect = new AlfaDRect(pos.X + off100.X, pos.Y + off100.Y, pageSize.Width, pageSize.Height);
                Region oldClip = state.Graphics.Clip;

                // The clip is narrowed to the printable area for each object and put back
                // afterwards, so one object's intersection does not carry over to the next.
                for (int i = 0; i < diagram.Objects.Count; i++)
                {
                    AlfaDiagramObject it = diagram.Objects[i];
                    state.Graphics.IntersectClip(clipRect);
                    if (it.Touches(touchRect))
                        it.Draw();
                    state.Graphics.SetClip(oldClip, CombineMode.Replace);
                }
                oldClip.Dispose();
                RestoreCoordinateSystem();
                state.RestoreGraphics();
            }
            currentPage++;
        }

        /// <summary>
        /// Pages run row by row, left to right: with pages.Width 3, page 5 gives row 4 / 3 = 1 and
        /// column 4 % 3 = 1. aPageNumber is 1-based, and pages.Width must not be zero.
        /// </summary>
        public Point GetPagePos(int aPageNumber)
        {
            int row = (aPageNumber - 1) / pages.Width;
            int col = (aPageNumber - 1) % pages.Width;
            return new Point(col, row);
        }

        protected void SaveCoordinateSystem()
        {
            baseCS.Set(state.BaseCS);
            currCS.Set(state.CurrCS);
        }

        protected void RestoreCoordinateSystem()
        {
            state.BaseCS.Set(baseCS);
            state.CurrCS.Set(currCS);
        }

        /// <summary>
        /// Maps 100 window units to resolution / 25.4 * printScale device units, so at 100% one
        /// unit is one millimetre of device pixels: at resolution 96 about 3.78 pixels per unit,
        /// and at printScale 50 about 1.89. extent100 keeps the 100% extent for the unscaled
        /// drawing done later.
        /// </summary>
        protected void SetPrintingCoordinateSystem()
        {
            AlfaDSize vResolution = AlfaDSize.Empty;
            vResolution.Width = resolution / 25.4;     // mm
            vResolution.Height = resolution / 25.4;    // mm

            state.CurrCS.WinExtent = new AlfaDSize(100, 100);

            extent100.Width = vResolution.Width * 100;
            extent100.Height = vResolution.Height * 100;

            state.CurrCS.Extent = new AlfaDSize(vResolution.Width * printScale, vResolution.Height * printScale);
            state.UpdateBaseCoordinateSystem();
        }

        /// <summary>
        /// Writes zero into all six margins of the diagram's attributes, so the next BeginPrint
        /// uses the whole paper; this changes the diagram itself.
        /// </summary>
        public void SetAttributesNullMargins()
        {
            diagram.Attributes.TopMargin = 0;
            diagram.Attributes.BottomMargin = 0;
            diagram.Attributes.LeftMargin = 0;
            diagram.Attributes.RightMargin = 0;
            diagram.Attributes.HeaderMargin = 0;
            diagram.Attributes.FooterMargin = 0;
        }

        /// <summary>
        /// Header and footer margins are left out; SetPageInitValues reads those separately.
        /// </summary>
        public AlfaDRect GetPaperLayoutMargins() // mm
        {
            AlfaDRect margins = AlfaDRect.Empty;
            margins.Top = diagram.Attributes.TopMargin;
            margins.Bottom = diagram.Attributes.BottomMargin;
            margins.Left = diagram.Attributes.LeftMargin;
            margins.Right = diagram.Attributes.RightMargin;
            return margins;
        }

        protected void SetPageInitValues()
        {
            // One timestamp is taken so the header and the footer get the same PrintDate.
            DateTime aTime = DateTime.Now;

            // margins
            logMargins = GetPaperLayoutMargins();
            headerLogOffset = diagram.Attributes.HeaderMargin;
            footerLogOffset = diagram.Attributes.FooterMargin;

            if (diagram.Header != null)
            {
                if (diagram.Attributes.RepeatHeader != AlfaDiagramRepeatTitle.None)
                {
                    diagram.Header.SetPaperSize(paperSize);
                    diagram.Header.PrintDate = aTime;
                    diagram.Header.Rescan();
                    // A repeated header pushes the top margin down to make room for it: TopMargin
                    // 10, HeaderMargin 5 and header height 12 give max(10, 17) = 17. The footer
                    // does the same for the bottom margin.
                    logMargins.Top = Math.Max(logMargins.Top, headerLogOffset + diagram.Header.FormatSize.Height);
                }
            }

            if (diagram.Footer != null)
            {
                if (diagram.Attributes.RepeatFooter != AlfaDiagramRepeatTitle.None)
                {
                    diagram.Footer.SetPaperSize(paperSize);
                    diagram.Footer.PrintDate = aTime;
                    diagram.Footer.Rescan();
                    logMargins.Bottom = Math.Max(logMargins.Bottom, footerLogOffset + diagram.Footer.FormatSize.Height);
                }
            }

            // page

            AlfaDSize pageAreaSize = AlfaDSize.Empty;

            // pageMargins holds the printable area left between the margins, not the margins
            // themselves.
            AlfaDSize pageMargins = AlfaDSize.Empty;
            pageMargins.Width = paperSize.Width - (logMargins.Left + logMargins.Right);
            pageMargins.Height = paperSize.Height - (logMargins.Top + logMargins.Bottom);

            // Physical mode pages the whole paper; otherwise only the area inside the margins is
            // used.
            if (bPhysicalMode)
                pageAreaSize = paperSize;     // 2020.06.29 - B7837: Некорректный предварительный просмотр печати ПФ если скрыт верхний или нижний колонтитул
            else
                pageAreaSize = pageMargins;  //physical/logical

            pageSize.Width = pageAreaSize.Width * 100 / printScale;
            pageSize.Height = pageAreaSize.Height * 100 / printScale;

            Size szPageSize = (Size)pageSize;
            // Ceiling division after truncating pageSize to whole units: diagram width 1000 and
            // page width 380 give (1000 + 379) / 380 = 3 columns. The page size must be at least
            // one unit in each direction, or the division is by zero.
            pages.Width = (diagramSize.Width + szPageSize.Width - 1) / szPageSize.Width;
            pages.Height = (diagramSize.Height + szPageSize.Height - 1) / szPageSize.Height;
            printedRect = new AlfaDRect(new AlfaDPoint(logMargins.Left, logMargins.Top), pageMargins);

            // Pixel sizes use the extent at printScale, which BeginPrint set before calling this
            // method.
            pixelPageSize = state.ToDevSize(pageSize);
            pixelDiagramSize = state.ToDevSize(diagramSize);

            // additional pages
            if (diagram.Header != null)
                touchHeaderRect = new AlfaDRect(new AlfaDPoint(logMargins.Left, headerLogOffset), new AlfaDSize(diagram.Header.FormatSize));

            // The footer's rectangle ends footerLogOffset above the bottom paper edge and reaches
            // up by the footer's height.
            if (diagram.Footer != null)
                touchFooterRect = new AlfaDRect(new AlfaDPoint(logMargins.Left, paperSize.Height - (footerLogOffset + diagram.Footer.FormatSize.Height)), new AlfaDSize(diagram.Footer.FormatSize));

            // CS
            state.CurrCS.Extent = extent100;
            // The clip rectangles are computed at 100% scale with origin 0, because margins and
            // titles are positions on paper that printScale does not scale; each is grown by one
            // device unit on every side.
            state.CurrCS.WinOrigin = new AlfaDPoint(0, 0);
            clipRect = (RectangleF)state.ToDevRect(printedRect);
            clipRect.Inflate(1, 1);
            clipHeaderRect = state.ToDevRect(touchHeaderRect);
            clipHeaderRect.Inflate(1, 1);
            clipFooterRect = state.ToDevRect(touchFooterRect);
            clipFooterRect.Inflate(1, 1);
        }

        /// <summary>
        /// Subclasses can override this to skip pages; the base prints every page.
        /// </summary>
        protected virtual bool IsPrintingPage()
        {
            return true;
        }

        /// <summary>
        /// Prints the header only when it exists, has objects and its repeat setting matches
        /// currentPage: EveryPage on all pages, FirstPage only on page 1, ButFirstPage on every
        /// other page. IsPrintingFooter applies the same rule to the footer.
        /// </summary>
        protected bool IsPrintingHeader()
        {
            if (diagram.Header != null)
            {
                if (diagram.Header.Objects.Count > 0)
                {
                    if (diagram.Attributes.RepeatHeader != AlfaDiagramRepeatTitle.None)
                    {
                        if (diagram.Attributes.RepeatHeader == AlfaDiagramRepeatTitle.EveryPage
                            || (diagram.Attributes.RepeatHeader == AlfaDiagramRepeatTitle.FirstPage && currentPage == 1)
                            || (diagram.Attributes.RepeatHeader == AlfaDiagramRepeatTitle.ButFirstPage && currentPage != 1))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        protected bool IsPrintingFooter()
        {
            if (diagram.Footer != null)
            {
                if (diagram.Footer.Objects.Count > 0)
                {
                    if (diagram.Attributes.RepeatFooter != AlfaDiagramRepeatTitle.None)
                    {
                        if (diagram.Attributes.RepeatFooter == AlfaDiagramRepeatTitle.EveryPage
                            || (diagram.Attributes.RepeatFooter == AlfaDiagramRepeatTitle.FirstPage && currentPage == 1)
                            || (diagram.Attributes.RepeatFooter == AlfaDiagramRepeatTitle.ButFirstPage && currentPage != 1))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True until currentPage passes the last page: a 3 by 2 grid has 6 pages, so after the
        /// sixth PrintPage currentPage is 7 and this returns false.
        /// </summary>
        public virtual bool HasMorePages()
        {
            if (currentPage > pages.Width * pages.Height)
                return false;
            return true;
        }

        /// <summary>
        /// Draws a title at its fixed paper position: both coordinate systems are set to origin 0
        /// and the 100% extent, so titles are neither shifted with the page nor scaled by
        /// printScale. The title uses the print state and gets currentPage before Rescan, and its
        /// own state is put back afterwards. Both systems end with the current system's old origin
        /// and extent; PrintPage recomputes the base system later by calling
        /// UpdateBaseCoordinateSystem.
        /// </summary>
        protected void PrintDiagramTitle(AlfaDiagramTitleType titleType)
        {
            AlfaDPoint oldWinOrg = state.CurrCS.WinOrigin;
            AlfaDSize oldExtent = state.CurrCS.Extent;
            state.CurrCS.WinOrigin = new AlfaDPoint(0, 0);
            state.CurrCS.Extent = extent100;
            state.BaseCS.WinOrigin = new AlfaDPoint(0, 0);
            state.BaseCS.Extent = extent100;
            AlfaDiagramTitle title;
            AlfaDRect touchRect = AlfaDRect.Empty;
            Rectangle nClipRect = Rectangle.Empty;
            if (titleType == AlfaDiagramTitleType.Header)
            {
                title = diagram.Header;
                touchRect = touchHeaderRect;
                nClipRect = clipHeaderRect;
            }
            else
            {
                title = diagram.Footer;
                touchRect = touchFooterRect;
                nClipRect = clipFooterRect;
            }
            AlfaDiagramDrawState oldState = title.State;
            title.State = state;
            title.PrintPage = currentPage;
            title.Dirty = true;
            title.Rescan();
            Region oldClip = state.Graphics.Clip;
            // Only objects touching the title rectangle narrow the clip, and it is reset after
            // each one.
            for (int i = 0; i < title.Objects.Count; i++)
            {
                AlfaDiagramObject it = title.Objects[i];
                if (it.Touches(touchRect))
                {
                    state.Graphics.IntersectClip(nClipRect);
                    it.Draw();
                    state.Graphics.SetClip(oldClip, CombineMode.Replace);
                }
            }
            oldClip.Dispose();
            title.ResetTextContent();
            title.State = oldState;
            state.CurrCS.WinOrigin = oldWinOrg;
            state.CurrCS.Extent = oldExtent;
            state.BaseCS.WinOrigin = oldWinOrg;
            state.BaseCS.Extent = oldExtent;
        }
    }
}
