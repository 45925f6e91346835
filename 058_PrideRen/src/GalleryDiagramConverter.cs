/*
 * Renders a gallery diagram into an image, either an EMF+ metafile or a bitmap depending on the
 * file extension requested. Both render paths first create the font fields from the model's
 * application font, fill a white surface and hand it to Draw, then dispose the graphics and fonts
 * in a finally block. The fonts therefore exist only for the length of a single GetMetafile or
 * GetBitmap call. CreateDiagramNode turns one data set row into a diagram node, sizing it from the
 * diagram definition. It resolves the node's colours from definition defaults, class-based colours
 * and optional per-row colour columns.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Text;
using QuanoLix;
using AlfaCore;
using Aspose.Svg;
using Aspose.Svg.Rendering;
using Aspose.Svg.Rendering.Image;

namespace PrideRen
{
    public class GalleryDiagramConverter : ImageConverterBase
    {
        /// <summary>
        /// Assigned GenericTypographic in the constructor.
        /// </summary>
        StringFormat stringFormat;

        AlfaGalleryDiagram poDiagram;

        Color linkLabelColor = Color.Black;
        Color nodeLabelColor = Color.Black;
        Color nodeAttrColor = Color.Black;

        /// <summary>
        /// These fonts are null outside a render call; CreateFonts fills them and DisposeFonts
        /// clears them.
        /// </summary>
        Font linkLabelFont;
        Font nodeLabelFont;
        Font nodeAttrFont;

        public GalleryDiagramConverter(AlfaGalleryDiagram aDiagram)
        {
            poDiagram = aDiagram;
            stringFormat = StringFormat.GenericTypographic;
        }

        /// <summary>
        /// The extension is compared in lower case, so ".EMF" also selects the metafile; any other
        /// value falls to the bitmap path, and a null extension throws NullReferenceException. Both
        /// paths are given an empty size.
        /// </summary>
        public AlfaPOImage GetImage(string fileExt)
        {
            switch (fileExt.ToLowerInvariant())
            {
                case ".emf":
                    return GetMetafile(new Size(0, 0));

                case ".bmp":
                default:
                    return GetBitmap(new Size(0, 0));
            }
        }

        /// <summary>
        /// The metafile is created against the screen device context, and its frame comes from the
        /// base class's scaled rectangle in pixel units. EmfPlusDual records both EMF+ and plain
        /// EMF records.
        /// </summary>
        public AlfaPOImage GetMetafile(Size aSize)
        {
            AlfaPOImage img = null;
            Graphics pdrawgraph = Graphics.FromHwnd(IntPtr.Zero);
            if (pdrawgraph == null)
                return null;

            AlfaGraphics pgraphics = null;

            IntPtr ipgraph = new System.IntPtr(0);
            try
            {
                CreateFonts();

                ipgraph = pdrawgraph.GetHdc();
                Rectangle drect = new Rectangle(0, 0, aSize.Width, aSize.Height);
                RectangleF dscaledrect = GetMetafileScaledRectangle(drect);
                Metafile pmeta = new Metafile(ipgraph, dscaledrect, MetafileFrameUnit.Pixel, EmfType.EmfPlusDual);
                // The image wraps the metafile before anything is drawn. Recording into a metafile
                // ends when its Graphics is disposed, which happens in the finally block before
                // the image is returned.
                img = new AlfaPOImage(pmeta);

                pgraphics = new AlfaGraphics(Graphics.FromImage(pmeta));
                SolidBrush pbrush = new SolidBrush(Color.White);
                // The white fill goes first so Draw paints over it, and the black border rectangle
                // is drawn last so it stays on top.
                pgraphics.FillRectangle(pbrush, drect);
                pbrush.Dispose();
                Draw(pgraphics, aSize, drect);

                Pen ppen = new Pen(Color.Black);
                pgraphics.DrawRectangle(ppen, drect);
                ppen.Dispose();
            }
			finally
			{
                // This cleanup runs even when drawing throws. The returned image itself is not
                // disposed here and belongs to the caller.
                pdrawgraph.ReleaseHdc(ipgraph);
                pdrawgraph.Dispose();
                if (pgraphics != null)
                    pgraphics.Dispose();

                DisposeFonts();
            }
            return img;
        }

        public AlfaPOImage GetBitmap(Size aSize)
        {
            AlfaPOImage img = null;
            AlfaGraphics pgraphics = null;

            try
            {
                CreateFonts();

                // The surface is one pixel larger than aSize in each direction, so the empty size
                // passed by GetImage gives a 1x1 bitmap, since Bitmap rejects zero dimensions.
                // Draw still receives the original aSize.
                Rectangle drect = new Rectangle(0, 0, aSize.Width + 1, aSize.Height + 1);

                Bitmap pbitmap = null;
                try
                {
                    pbitmap = new Bitmap(drect.Width, drect.Height);
                }
                catch (Exception oe)
                {
                    // Any allocation failure is logged and replaced by a PrideRenException
                    // carrying the too-large-image message; the original exception is not attached
                    // as an inner exception.
                    LogHelper.WriteDebug(LogSubjects.Error, oe.Message, oe);
                    throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
                }

                img = new AlfaPOImage(pbitmap);

                Graphics pdrawgraph = Graphics.FromImage(pbitmap);
                // High-quality smoothing and ClearType grid-fitted text are set only on the bitmap
                // path.
                pdrawgraph.SmoothingMode = SmoothingMode.HighQuality;
                pdrawgraph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                pgraphics = new AlfaGraphics(pdrawgraph);

                SolidBrush pbrush = new SolidBrush(Color.White);
                pgraphics.FillRectangle(pbrush, drect);
                pbrush.Dispose();

                Draw(pgraphics, aSize, drect);
            }
            finally
            {
                if (pgraphics != null)
                    pgraphics.Dispose();

                DisposeFonts();
            }
            return img;
        }

        void CreateFonts()
        {
            // Sizes are given in pixels rather than points, so they do not scale with DPI: 10 px
            // for link labels and attributes, 11 px for node labels.
            string sFontName = this.poDiagram.ModelSource.GuiScheme.AppFont.Name;
            linkLabelFont = new Font(sFontName, 10, FontStyle.Regular, GraphicsUnit.Pixel);
            nodeLabelFont = new Font(sFontName, 11, FontStyle.Regular, GraphicsUnit.Pixel);
            nodeAttrFont = new Font(sFontName, 10, FontStyle.Regular, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// The null checks let this run safely after a partial CreateFonts. Resetting the fields to
        /// null marks the fonts as unavailable.
        /// </summary>
        void DisposeFonts()
        {
            if (linkLabelFont!= null)
                linkLabelFont.Dispose();
            if (nodeLabelFont != null)
                nodeLabelFont.Dispose();
            if (nodeAttrFont != null)
                nodeAttrFont.Dispose();
            linkLabelFont = null;
            nodeLabelFont = null;
            nodeAttrFont = null;
        }

        void Draw(AlfaGraphics aGraphics, Size aSize, Rectangle aDrawRect)
        {
        }

        void CreateDiagram()
        {
            AlfaModelSource pModelSource = this.poDiagram.ModelSource;
            // Creates a diagram bound to the gallery's model source and switched to image
            // rendering, with pen width not applied to texts.
            AlfaDiagram pDiagram = new AlfaDiagram(pModelSource.DiagramManager, pModelSource);
            pDiagram.ModelSource = pModelSource;
            pDiagram.State.DesignRenderType = AlfaDiagramDesignRenderType.ToImage;
            pDiagram.State.SetInitialState();
            pDiagram.State.UsePenWidthForTexts = false;

        }

        void CreateDiagramNode(AlfaDiagram aDiagram, AlfaDataSet ds, int iRow, Point aPos)
        {
            AlfaModelSource ModelSource = this.poDiagram.ModelSource;
            GalleryDiagramDef pde = this.poDiagram.DiagramDef;

            AlfaReference pitemref = AlfaReference.Empty;
            String sdefaultClassid = "SystemItems:EmptyItem";
            // Every node uses the definition's fixed width and height at aPos, with an empty
            // reference and the default class id.
            AlfaDRect drect = new AlfaDRect(aPos.X, aPos.Y, pde.NodeWidth, pde.NodeHeight);
            AlfaDiagramUserItem pitem = aDiagram.CreateNode(pitemref, sdefaultClassid, drect, false);

            String sStereoType = "";
            String sClassName = "";
            // When the row's class is found, its name gets an optional ":stereotype" suffix; for
            // example, class "Actor" with stereotype "User" gives "Actor:User". That name is then
            // used for the class colour lookups.
            AlfaClass pclass = ModelSource.FindClassById(ds[iRow].Reference.ClassId);
            if (pclass != null)
            {
                sClassName = pclass.Name;
                sStereoType = pde.GetColumnName("STEREOTYPE");
                if (ds.GetColIndex(sStereoType) != -1)
                {
                    String sStereotype = ds.GetString(iRow, sStereoType);
                    if (!String.IsNullOrEmpty(sStereotype))
                        sClassName = sClassName + ":" + sStereotype;
                }
            }

            // Back colour precedence: the definition colour, replaced by the class colour only
            // when the definition colour is Transparent and a class name exists. A non-empty
            // A_BACKCOLOR value overrides both, and an unparsable value is ignored, keeping the
            // earlier colour.
            Color pColor = pde.NodeBackColor;
            if (pde.NodeBackColor == Color.Transparent && !String.IsNullOrEmpty(sClassName))
                pColor = ModelSource.Solution.GetClassBackgroundColor(sClassName);

            sStereoType = pde.GetColumnName("A_BACKCOLOR");
            if (ds.GetColIndex(sStereoType) != -1)
            {
                String sValue = ds.GetString(iRow, sStereoType);
                if (!String.IsNullOrEmpty(sValue))
                {
                    try
                    {
                        pColor = AlfaColorTranslator.FromHtml(sValue);
                    }
                    catch { }
                }
            }
            pitem.BackColor = pColor;

            // The border colour comes from the definition unless a parsable A_BORDERCOLOR value
            // overrides it; the border width is always 2.
            pColor = pde.NodeBorderColor;
            sStereoType = pde.GetColumnName("A_BORDERCOLOR");
            if (ds.GetColIndex(sStereoType) != -1)
            {
                String sValue = ds.GetString(iRow, sStereoType);
                if (!String.IsNullOrEmpty(sValue))
                {
                    try
                    {
                        pColor = AlfaColorTranslator.FromHtml(sValue);
                    }
                    catch { }
                }
            }
            pitem.PenAttr.Color = pColor;
            pitem.PenAttr.Width = 2;
            // The text colour follows the same precedence as the back colour, with A_FORECOLOR as
            // the per-row override.
            pColor = pde.NodeTextColor;
            if (pde.NodeTextColor == Color.Transparent && !String.IsNullOrEmpty(sClassName))
                pColor = ModelSource.Solution.GetClassForegroundColor(sClassName);

            sStereoType = pde.GetColumnName("A_FORECOLOR");
            if (ds.GetColIndex(sStereoType) != -1)
            {
                String sValue = ds.GetString(iRow, sStereoType);
                if (!String.IsNullOrEmpty(sValue))
                {
                    try
                    {
                        pColor = AlfaColorTranslator.FromHtml(sValue);
                    }
                    catch { }
                }
            }

            int iNodeRadius = pde.NodeRadius;
            // Only radii from 1 to 9 round the box; for example 5 sets RoundSize 5, while 0 or 10
            // leave the node with square corners.
            if (iNodeRadius > 0 && iNodeRadius < 10)
            {
                pitem.RoundSize = iNodeRadius;
                pitem.BoxRounded = true;
            }

        }


    }
}
