/*
 * Lays out and draws labels beside Gantt item rectangles. CreateGraph turns each rectangle in
 * visualRecList into a yFiles node with one label sized by measuring the matching text in
 * itemlLabelParametersList, then lets GenericLabeling choose a side for each label. The two public
 * passes then shift each label box, nudge it away from boxes placed earlier in the same pass, and
 * either draw it or only compute positions. visualRecList and itemlLabelParametersList are
 * parallel lists, so the nth rectangle pairs with the nth tuple. labelFont must be set before
 * CreateGraph runs, because measurement uses it, and labelToBePlaced holds the boxes of a single
 * pass and is cleared at its end.
 */
using System.Collections.Generic;
using QuanoLix;
using System.Drawing;
using System.Drawing.Drawing2D;
using yWorks.Algorithms.Geometry;
using yWorks.Layout;

namespace ObdaLix.LabelLayout
{

    public class GanttLabeling
    {
        public List<Rectangle> visualRecList = new List<Rectangle>();
        public Font labelFont = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Regular);
        public LayoutGraph layoutGraph = new DefaultLayoutGraph();
        public List<Rectangle> labelToBePlaced = new List<Rectangle>();
        public int rowIncrement = 0;
        public int labelToNodeBuffer = 2;
        public bool labelsDrawn = false;
        public List<(string, string, string, string, string)> itemlLabelParametersList = new List<(string, string, string, string, string)>();
        public Brush brush = new SolidBrush(Color.Black);
        public string nodeLabelText = "Temp Label";
        public Size mSize = new Size(0, 0);
        public int fixedHeight;
        public int fixedWidth;
        public int staticFixedHight;
        public int staticFixedWidth;
        public Size staticMSize;
        public Rectangle aCurrClip = new Rectangle();
        public Region? aClipRgn = null;

        public int rowHightIncrement = 0;
        public bool noLabels = true;
        public bool secondLabelLevePresent = false;
        private const int labelToNodeDistance = 2;
        private const int nodePadding = 4;
        public RectangleF labelingGraphClip = new RectangleF();


        /// <summary>
        /// The label font is chosen from anItem.LabelHeight, the labels are laid out, and each
        /// label is drawn with its own colors. itemNumber indexes itemlLabelParametersList in node
        /// enumeration order, so the nodes must come back in the order CreateGraph created them for
        /// texts and colors to match their rectangles.
        /// </summary>
        public void DrawLabelForMilestones(AlfaGraphics graph, GanttItemRectangle anItem)
        {
            // Each size code disposes the previous font before replacing it: "S" gives 7pt, "M"
            // 9pt and "L" 11pt. Any other non-empty value keeps the current font.
            if (anItem.LabelHeight == "S")
            {
                labelFont.Dispose();
                labelFont = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
            }
            if (anItem.LabelHeight == "M")
            {
                labelFont.Dispose();
                labelFont = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular);
            }
            if (anItem.LabelHeight == "L")
            {
                labelFont.Dispose();
                labelFont = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Regular);
            }
            // An empty size code is written back to the item as "M", so later calls see it as
            // medium.
            if(anItem.LabelHeight == "")
            {
                anItem.LabelHeight = "M";
                labelFont.Dispose();
                labelFont = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular);
            }


            // This has to come after the font choice, because CreateGraph sizes each label box by
            // measuring its text with labelFont.
            layoutGraph = CreateGraph();

            mSize = staticMSize;
            fixedHeight = staticFixedHight;
            fixedWidth = staticFixedWidth;

            Pen pen = new Pen(Color.Black);
            SolidBrush brush = new SolidBrush(Color.LightBlue);
            int itemNumber = 0;
            foreach (var node in layoutGraph.Nodes)
            {
                INodeLabelLayout[] nodelbls = layoutGraph.GetLabelLayout((node));

                var nodeLayout = layoutGraph.GetLayout(node);

                // Only the first label is read, since CreateGraph adds exactly one label per node.
                var x1 = nodelbls[0].BoundingBox.X;
                var y1 = nodelbls[0].BoundingBox.Y;
                var w1 = nodelbls[0].BoundingBox.Width;
                var h1 = nodelbls[0].BoundingBox.Height;
                var labelCenter = GetRectangleCenter(nodelbls[0].BoundingBox);

                YRectangle nodeRect = new YRectangle(nodeLayout.X, nodeLayout.Y, nodeLayout.Width, nodeLayout.Height);
                var nodeCenter = GetRectangleCenter(nodeRect);
                // The discrete model places a side label labelToNodeDistance away from the node,
                // and this shift moves it back over the node. For a node at X=100 with width 50, a
                // left label starts at 98-w and moves to 150-w, so its right edge lines up with
                // the node's right edge. A right label at 152 moves to 100, the node's left edge.
                // Labels above or below share the node's center X and are not moved.
                if (labelCenter.X < nodeCenter.X)
                {

                    x1 += nodeLayout.Width + labelToNodeDistance;
                }

                if (labelCenter.X > nodeCenter.X)
                {

                    x1 -= nodeLayout.Width + (labelToNodeDistance);
                }

                RectangleF rectangle = new RectangleF((float)x1, (float)y1, (float)w1, (float)h1);
                Rectangle recToBePlaced = Rectangle.Round(rectangle);

                var labelString = itemlLabelParametersList[itemNumber].Item1;
                bool labelToBePlacedInNode = true;
                // Each box placed earlier in this pass that intersects the current box pushes it
                // further away vertically by node height + 6. A node of height 20 moves the label
                // 26 pixels. The check goes on against later boxes from the new position. A label
                // whose center Y equals the node's is not moved, but it still sets
                // secondLabelLevePresent.
                foreach (var item in labelToBePlaced)
                {
                    if (item.IntersectsWith(recToBePlaced))
                    {
                        if (labelCenter.Y < nodeCenter.Y)
                        {
                            rectangle.Y -= (float)(nodeLayout.Height) + 4;
                            rectangle.Y -= 2;
                            recToBePlaced = Rectangle.Round(rectangle);
                        }

                        if (labelCenter.Y > nodeCenter.Y)
                        {
                            rectangle.Y += (float)(nodeLayout.Height) + 4;
                            rectangle.Y += 2;
                            recToBePlaced = Rectangle.Round(rectangle);
                        }
                        secondLabelLevePresent = true;
                    }
                }
                if (labelToBePlacedInNode == true)
                {
                    // The box is recorded before the buffer offset below, so later collision
                    // checks use the unbuffered position.
                    labelToBePlaced.Add(recToBePlaced);
                    if (labelCenter.Y > nodeCenter.Y)
                    {
                        rectangle.Y += this.labelToNodeBuffer;
                        recToBePlaced.Y += this.labelToNodeBuffer;
                    }

                    if (labelCenter.Y < nodeCenter.Y)
                    {
                        rectangle.Y -= this.labelToNodeBuffer;
                        recToBePlaced.Y -= this.labelToNodeBuffer;
                    }
                }
                // The tuple is read as: Item1 is the text, Item2 the text color, Item3 the box
                // fill and Item4 the border. Each color is an HTML color string parsed by
                // ColorTranslator.FromHtml. The local pen and brush are replaced for every node,
                // and the field brush holds the text color.
                Color penColor;
                Color brushColor;
                penColor = ColorTranslator.FromHtml(itemlLabelParametersList[itemNumber].Item4);
                pen.Dispose();
                pen = new Pen(penColor);

                brushColor = ColorTranslator.FromHtml(itemlLabelParametersList[itemNumber].Item3);
                brush.Dispose();
                brush = new SolidBrush(brushColor);

                brushColor = ColorTranslator.FromHtml(itemlLabelParametersList[itemNumber].Item2);
                this.brush.Dispose();
                this.brush = new SolidBrush(brushColor);


                // Fill is drawn before the border, so the border stays fully visible.
                graph.FillRectangle(brush, recToBePlaced);
                graph.DrawRectangle(pen, recToBePlaced);

                // The text goes into the float rectangle, which received the same offsets as
                // recToBePlaced but no rounding.
                graph.DrawString(labelString, labelFont, this.brush, rectangle, StringFormat.GenericDefault);
                itemNumber++;
            }

            pen.Dispose();
            brush.Dispose();

            // Clearing here lets the next pass start without collisions from this one.
            this.labelToBePlaced.Clear();
        }

        /// <summary>
        /// The center is taken from the rectangle's BoundingBox; for X=10 and Width=30 the center X
        /// is 25.
        /// </summary>
        public PointF GetRectangleCenter(YRectangle rect)
        {
            PointF Center =
           new PointF((float)rect.BoundingBox.X + (float)rect.BoundingBox.Width / 2,
            (float)rect.BoundingBox.Y + (float)rect.BoundingBox.Height / 2);
            return Center;
        }


        /// <summary>
        /// Each rectangle becomes a node with its location and size, and a halo of nodePadding is
        /// stored in a node map registered under NodeHaloDpKey. Each node gets one label from a
        /// discrete model with four side positions at labelToNodeDistance. The 1x1 bitmap exists
        /// only to supply a Graphics object for MeasureString. If itemlLabelParametersList is
        /// shorter than visualRecList, the list indexer throws.
        /// </summary>
        internal LayoutGraph CreateGraph()
        {
            // Create a new empty graph
            LayoutGraph graph = new DefaultLayoutGraph();
            yWorks.Algorithms.INodeMap nodeMap = graph.CreateNodeMap();

            // The halo is stored in a node map that is registered on the graph.
            NodeHalo nhalo = NodeHalo.Create(nodePadding);
            graph.AddDataProvider(NodeHalo.NodeHaloDpKey, nodeMap);

            // Create and add label layouts.
            ILabelLayoutFactory labelFactory =
                LayoutGraphUtilities.GetLabelFactory(graph);

            // create the label model parameters at the four sides of the node
            INodeLabelLayoutModel aDiscreteModel =
                new DiscreteNodeLabelLayoutModel(DiscreteNodeLabelPositions.SidesMask, labelToNodeDistance);

            List<Rectangle> recList = visualRecList;
            using Image image = new Bitmap(1, 1);
            using Graphics gr = Graphics.FromImage(image);
            
            // One unit is added to the measured width and height, so each label box is slightly
            // larger than its text.
            double labelSymmetryBuffer = 1;
            // itemcount starts at 1 and is read as itemcount-1, so the nth rectangle uses the nth
            // tuple.
            int itemcount = 1;
            foreach (var labelRec in recList)
            {
                yWorks.Algorithms.Node node = graph.CreateNode();

                graph.SetLocation(node, labelRec.X, labelRec.Y);
                graph.SetSize(node, labelRec.Width, labelRec.Height);
                nodeMap.Set(node, nhalo);

                //make label larger to accomodate label symmetry
                SizeF labelDim = gr.MeasureString(this.itemlLabelParametersList[itemcount-1].Item1, labelFont);

                INodeLabelLayout str = labelFactory.CreateLabelLayout(node,
                new YOrientedRectangle(0, 0, labelDim.Width + labelSymmetryBuffer, labelDim.Height + labelSymmetryBuffer), aDiscreteModel);

                labelFactory.AddLabelLayout(node, str);

                itemcount++;
            }

            // default LayoutStage for arranging the labels
            yWorks.Layout.Labeling.GenericLabeling labeling = new yWorks.Layout.Labeling.GenericLabeling();

            labeling.PlaceEdgeLabels = true;
            labeling.RemoveNodeOverlaps = true;
            labeling.Deterministic = true;
            labeling.ReduceAmbiguity = true;
            labeling.ReduceLabelOverlaps = true;
            labeling.OptimizationStrategy = yWorks.Layout.Labeling.OptimizationStrategy.Balanced;

            // ApplyLayout moves the label layouts in place. With Deterministic set, the same input
            // gives the same placement.
            labeling.ApplyLayout(graph);

            return graph;
        }

        /// <summary>
        /// The same placement as DrawLabelForMilestones, without drawing and without changing the
        /// font, so whatever labelFont is current sizes the labels. It also sets aCurrClip and
        /// aClipRgn, and secondLabelLevePresent after any collision.
        /// </summary>
        public void CalculateLayoutWithoutDrawing()
        {
            
            layoutGraph = CreateGraph();

            mSize = this.staticMSize;
            fixedHeight = this.staticFixedHight;
            fixedWidth = this.staticFixedWidth;

            // The clip starts at (fixedWidth, fixedHeight) and is 10 larger than mSize in each
            // direction. For example, 5, 8 and 200x100 give the rectangle (5, 8, 210, 110).
            aCurrClip = new Rectangle(fixedWidth, fixedHeight, (mSize.Width + 10), (mSize.Height + 10));
            aClipRgn = new Region(aCurrClip);

            foreach (var node in layoutGraph.Nodes)
            {
                INodeLabelLayout[] nodelbls = layoutGraph.GetLabelLayout((node));

                var nodeLayout = layoutGraph.GetLayout(node);

                var x1 = nodelbls[0].BoundingBox.X;
                var y1 = nodelbls[0].BoundingBox.Y;
                var w1 = nodelbls[0].BoundingBox.Width;
                var h1 = nodelbls[0].BoundingBox.Height;
                var labelCenter = GetRectangleCenter(nodelbls[0].BoundingBox);

                YRectangle nodeRect = new YRectangle(nodeLayout.X, nodeLayout.Y, nodeLayout.Width, nodeLayout.Height);
                var nodeCenter = GetRectangleCenter(nodeRect);
                if (labelCenter.X < nodeCenter.X)
                {

                    x1 += (nodeLayout.Width) + (labelToNodeDistance);
                }

                if (labelCenter.X > nodeCenter.X)
                {

                    x1 -= nodeLayout.Width + (labelToNodeDistance);
                }

                RectangleF rectangle = new RectangleF((float)x1, (float)y1, (float)w1, (float)h1);
                Rectangle recToBePlaced = Rectangle.Round(rectangle);

                bool labelToBePlacedInNode = true;
                foreach (var item in labelToBePlaced)
                {
                    if (item.IntersectsWith(recToBePlaced))
                    {
                        if (labelCenter.Y < nodeCenter.Y)
                        {
                            rectangle.Y -= (float)(nodeLayout.Height) + 4;
                            rectangle.Y -= 2;
                            recToBePlaced = Rectangle.Round(rectangle);
                        }

                        if (labelCenter.Y > nodeCenter.Y)
                        {
                            rectangle.Y += (float)(nodeLayout.Height) + 4;
                            rectangle.Y += 2;
                            recToBePlaced = Rectangle.Round(rectangle);
                        }
                        secondLabelLevePresent = true;
                    }
                }
                if (labelToBePlacedInNode == true)
                {
                    labelToBePlaced.Add(recToBePlaced);
                    if (labelCenter.Y > nodeCenter.Y)
                    {
                        rectangle.Y += this.labelToNodeBuffer;
                        recToBePlaced.Y += this.labelToNodeBuffer;
                    }

                    if (labelCenter.Y < nodeCenter.Y)
                    {
                        rectangle.Y -= this.labelToNodeBuffer;
                        recToBePlaced.Y -= this.labelToNodeBuffer;
                    }
                }
            }
            // Emptied so the next pass does not collide with these boxes.
            labelToBePlaced.Clear();
        }
    }
}
