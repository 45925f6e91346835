/*
 * Exports a tree diagram presentation by measuring it, splitting it into page-sized regions, and
 * placing each region as a fitted picture in the Word document that PDFExporBase.Export builds. A
 * TreeDiagramSplit, with this exporter as its IDiagramSplitOwner, decides the page grid. For each
 * page it gives the diagram region and the lane nodes, which a PresentationTreeDiagramConverter
 * then renders as a metafile.
 */
using QuanoLix;
using PrideRen.PDFExport;
using Syncfusion.DocIO.DLS;
using Syncfusion.Pdf;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PrideRen
{
    public class TreeDiagramPDFExport: PDFExporBase, IDiagramSplitOwner
    {
        /// <summary>
        /// The presentation passed to the constructor, viewed as a tree diagram.
        /// </summary>
        private AlfaPresentationTreeDiagram _treeDiagram => _po as AlfaPresentationTreeDiagram;
        public TreeDiagramPDFExport(AlfaPresentationTreeDiagram aTreeDiagram, String aTitle, String aSubTitle, AlfaViewSummaryItemArray aViewSummary): base(aTreeDiagram, aTitle, aSubTitle, aViewSummary)
        {

        }

        /// <summary>
        /// Gives the node's Id as the only parent of a POTreeNode, and an empty array for any other
        /// object.
        /// </summary>
        public AlfaIntArray GetParents(object anObject)
        {
            AlfaIntArray result = new AlfaIntArray();
            if (anObject is POTreeNode)
            {
                result.Add(((POTreeNode)anObject).Id);
            }
            return result;
        }

        protected override float AddContent(Func<IWParagraph> aPageFactory, SizeF aClientSizeInLowResolutionPoints)
        {
            // The page's client area in whole pixels, the unit the splitter works in.
            Size sizeInPixels = new Size(
                (int)Math.Floor(UnitConversion.LowResPointsToPixels(aClientSizeInLowResolutionPoints.Width)),
                (int)Math.Floor(UnitConversion.LowResPointsToPixels(aClientSizeInLowResolutionPoints.Height)));
            PresentationTreeDiagramConverter tdc = new PresentationTreeDiagramConverter(_treeDiagram, null);
            tdc.MFOptions = new ImageConverterBase.MetafileOptions() { Enabled = true };
            try
            {
                tdc.MeasureGraph();
                RectangleF lanebound = tdc.LaneBoundRect;
                // Full diagram size: the lane bounds' right and bottom edges plus the margin on
                // both sides.
                var diagramSize = new Size((int)(lanebound.Right + _treeDiagram.Margin * 2), (int)(lanebound.Bottom + _treeDiagram.Margin * 2));
                TreeDiagramSplit tds = new TreeDiagramSplit(this)
                {
                    DiagramSize = diagramSize,
                    Lanes = tdc.Lanes,
                    Indent = _treeDiagram.Margin,
                    Vertical = _treeDiagram.DrawVertical
                };

                // Renders one page. The splitter supplies the region's origin, its size and the
                // nodes in it, which are set on the converter before the metafile is drawn;
                // GetPageInfo takes the row first.
                Image GetPageImage(int aCol, int aRow)
                {
                    Point location = new Point(0, 0);
                    Size size = diagramSize;
                    if (tds != null)
                    {
                        Tuple<AlfaDPoint, AlfaDSize, object> info = tds.GetPageInfo(aRow, aCol);
                        location = (Point)info.Item1;
                        size = (Size)info.Item2;
                        tdc.LaneObjects = info.Item3 as Dictionary<int, POTreeNode>;
                    }
                    return tdc.GetMetafile(size, location).Image;
                }
                tds.FillInitialMaps();
                Size sizeInPages = tds.Split(sizeInPixels);
                int pagesAcross = sizeInPages.Width;
                int pagesDown = sizeInPages.Height;
                float usedHeight = 0;
                // Pages are emitted column by column: with 2 across and 3 down, the order is
                // (0,0), (0,1), (0,2), (1,0), (1,1), (1,2), each in a new paragraph. The returned
                // height is that of the last picture.
                for (int page = 0; page < pagesAcross; page++)
                {
                    for (int mapCounter = 0; mapCounter < pagesDown; mapCounter++)
                    {
                        IWParagraph paragraph = aPageFactory(); 
                        using (Image originalImage = GetPageImage(page, mapCounter))
                        {
                            usedHeight = paragraph.FitPicture(originalImage).Height;
                        }
                    }
                }
                return usedHeight;
            }
            finally
            {
                // The converter is disposed even when measuring or rendering throws.
                tdc.Dispose();
            }
        }
    }
}
