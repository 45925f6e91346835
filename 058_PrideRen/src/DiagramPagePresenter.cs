/*
 * Splits a presentation diagram into a grid of page-sized tiles and renders a chosen tile as an
 * image. The base class keeps the diagram and a converter set to 100% zoom, and records how much
 * of the diagram is used; the default subclass cuts that size into column and row boundaries and
 * turns one grid cell into a device-space scroll position and size for the converter. Init must
 * run before Layout, and Layout before GetPageImage, because each reads what the previous one set.
 */
using System;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using MibeNor;
using System.Drawing;
using static QuanoLix.AlfaDiagram;
using static PrideRen.AlfaPresentationDiagram;

namespace PrideRen
{
    public class DiagramPagePresenterBase : IDiagramPagePresenter
    {
        protected AlfaPresentationDiagram poDiagram;
        protected PresentationDiagramConverter dc;
        protected bool bRenderAsMetafile = true;
        protected Size diagramSize = Size.Empty;

        public DiagramPagePresenterBase()
        {
        }

        protected virtual void Clear()
        {
        }

        /// <summary>
        /// Clear runs first so a presenter can be reused for another diagram. The converter is
        /// built even for a null diagram, but then the method returns before touching the size.
        /// </summary>
        public virtual void Init(AlfaPresentationDiagram aPO, ImageConverterBase.MetafileOptions aMFOptions)
        {
            Clear();
            poDiagram = aPO;
            bRenderAsMetafile = aMFOptions.Enabled;
            dc = new PresentationDiagramConverter(aPO, true);
            dc.ZoomScaling = 100;
            dc.MFOptions = aMFOptions;
            if (poDiagram == null || poDiagram.Diagram == null)
                return;
            // The size is the smaller of the initial logical size and the far edge of the occupied
            // area, so space past the last object is not paged: initial 2000x1500 with objects
            // reaching 800x600 gives 800x600. An empty occupied area gives 1x1, so Layout still
            // yields at least one page.
            Size szMaxLogSize = poDiagram.Diagram.GetLogInitSize();
            Rectangle occ = (Rectangle)poDiagram.Diagram.Objects.OccupiedRectangle();
            if (occ.Width == 0 || occ.Height == 0)
                szMaxLogSize = new Size(1, 1);
            else
            {
                szMaxLogSize.Width = Math.Min(szMaxLogSize.Width, occ.Right);
                szMaxLogSize.Height = Math.Min(szMaxLogSize.Height, occ.Bottom);
            }
            diagramSize = szMaxLogSize;
        }

        public Size DiagramSize  // диаграммы с учетом заполненности
        {
            get { return diagramSize; }
        }

        public virtual Size Layout(Size aLogPageSize)
        {
            return new Size(1, 1);
        }

        public virtual Image GetPageImage(int aCol, int aRow, ref AlfaDSize aLogSize)
        {
            return null;
        }
    }

    public class DefaultDiagramPagePresenter : DiagramPagePresenterBase
    {
        protected AlfaRealArray horOffsets = new AlfaRealArray();
        protected AlfaRealArray verOffsets = new AlfaRealArray();

        public DefaultDiagramPagePresenter() : base()
        {
        }

        protected override void Clear()
        {
            base.Clear();
            horOffsets.Clear();
            verOffsets.Clear();
        }

        /// <summary>
        /// Each offset list has one more entry than there are pages because it starts with 0, hence
        /// Count - 1.
        /// </summary>
        public override Size Layout(Size aLogPageSize) // отобразить диаграмму, на страницах заданного формата
                                                       // возраращет размер страниц по вертикали и горизонтали
        {
            Clear();
            CreateDefaultHorOffsets(aLogPageSize);
            CreateDefaultVerOffsets(aLogPageSize);
            return new Size(horOffsets.Count - 1, verOffsets.Count - 1);
        }

        /// <summary>
        /// aCol and aRow are zero-based and must be below the counts Layout returned, since cell i
        /// spans offsets i and i+1. aLogSize is overwritten with the cell's logical size, which is
        /// a full page even for a last cell that runs past the diagram edge.
        /// </summary>
        public override Image GetPageImage(int aCol, int aRow, ref AlfaDSize aLogSize)
        {
            AlfaDPoint logStart = new AlfaDPoint(horOffsets[aCol], verOffsets[aRow]);
            aLogSize = new AlfaDSize(horOffsets[aCol + 1] - logStart.X, verOffsets[aRow + 1] - logStart.Y);
            return GetPageImage(logStart, aLogSize);
        }

        /// <summary>
        /// Converts the logical corner and size to device units through the diagram's draw state,
        /// moves the converter's scroll position to that corner, then asks for a metafile or a
        /// bitmap of that size, as chosen by the options given to Init.
        /// </summary>
        protected Image GetPageImage(AlfaDPoint aLogStart, AlfaDSize aLogSize)
        {
            if (poDiagram == null || poDiagram.Diagram == null || dc == null)
                return null;
            Point devStart = poDiagram.Diagram.State.ToDevPoint(aLogStart);
            Size devSize = poDiagram.Diagram.State.ToDevSize(aLogSize);
            dc.CurrScrollPosition = devStart;

            Image img = null;
            if (bRenderAsMetafile)
            {
                GDIGraphicsMetafile res = dc.GetMetafileUsingScroll(devSize);
                img = res?.Image;
            }
            else
            {
                GDIBitmap res = dc.GetBitmapUsingScroll(devSize);
                img = res.Image;
            }
            return img;
        }

        /// <summary>
        /// Builds cumulative column boundaries by ceiling division: width 800 and page width 300
        /// give n = 2, plus one for the remainder, so offsets 0, 300, 600, 900. A page width of
        /// zero throws DivideByZeroException.
        /// </summary>
        protected void CreateDefaultHorOffsets(Size aLogPageSize)
        {
            int n = diagramSize.Width / aLogPageSize.Width;
            if (diagramSize.Width % aLogPageSize.Width != 0)
                n++;
            double offs = 0;
            horOffsets.Add(0);
            for (int i = 0; i < n; i++)
            {
                offs += aLogPageSize.Width;
                horOffsets.Add(offs);
            }
        }

        /// <summary>
        /// Row boundaries along the height, built the same way as the columns.
        /// </summary>
        protected void CreateDefaultVerOffsets(Size aLogPageSize)
        {
            int n = diagramSize.Height / aLogPageSize.Height;
            if (diagramSize.Height % aLogPageSize.Height != 0)
                n++;
            double offs = 0;
            verOffsets.Add(0);
            for (int i = 0; i < n; i++)
            {
                offs += aLogPageSize.Height;
                verOffsets.Add(offs);
            }
        }
    }
}
