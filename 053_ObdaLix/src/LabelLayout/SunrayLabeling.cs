/*
 * Builds a yWorks layout graph from itemParametersList and runs GenericLabeling on it. CreateGraph
 * turns each item into a square node centred on (x, y) with side s. Each node gets a label sized
 * by measuring t at a font size chosen from c. CreateGraph then adds the fixed rectangles as
 * label-free nodes before labeling runs, so the list must be filled before it is called.
 * initialNodeList and labelLayoutList are appended to on each call and never cleared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;
using yWorks.Layout;
using yWorks.Layout.Labeling;

namespace ObdaLix.LabelLayout
{
    public class SunrayLabeling
    {

        /// <summary>
        /// x and y are the item centre, s is the side of its square node, t is the label text, and
        /// c is a size class ("S", "L" or anything else).
        /// </summary>
        public List<(double x, double y, double s, double r, string t, string c)> itemParametersList = [];
        public LayoutGraph layoutGraph;
        public List<Node> initialNodeList = [];
        public bool DrawLabels = true;
        public const int nodePadding = 0;
        public const int labelToNodeDistance = 10;
        private const float FontSize = 12f;
        /// <summary>
        /// Each tuple is (x, y, width, height) with (x, y) as the top-left corner. For example, the
        /// first entry covers x from 0 to 1100 and y from -266 to 34.
        /// </summary>
        public List<(int x, int y, int width, int height)> coordListOfOutsideNaodes = [(0, -266, 1100, 300), (-266, -300, 300, 900), (-300, 566, 1100, 300), (800, 0, 300, 1100)];
        public List<YRectangle> labelLayoutList = [];


        /// <summary>
        /// The centre is the box corner plus half its size. A box at (10, 20) sized 30×40 gives
        /// (25, 40).
        /// </summary>
        public static PointF GetRectangleCenter(YRectangle rect) => new((float)rect.BoundingBox.X + (float)((YDimension)rect.BoundingBox).Width / 2,
             (float)rect.BoundingBox.Y + (float)((YDimension)rect.BoundingBox).Height / 2);
        public LayoutGraph CreateGraph()
        {
            using Font calibri = new(FontFamily.GenericSansSerif, 9, GraphicsUnit.Pixel);

            var graph = new DefaultLayoutGraph();
            // Maps each item node to a 1-based (index, text) pair. i is incremented before use, so
            // the first item gets 1.
            var nodeToLabelDict = graph.CreateNodeMap();
            var labelToNodeDict = graph.CreateNodeMap();
            var labelingFactory = graph.GetLabelFactory();
            using Image image = new Bitmap(1, 1);
            using var g = Graphics.FromImage(image);
            double padding = 4;
            var i = 0;

            foreach (var itemParameters in itemParametersList)
            {          
                i++;
                int labelPlacement = labelToNodeDistance;
                var text = itemParameters.t;
                // The label can sit at any of eight discrete positions around the node, offset by
                // labelToNodeDistance.
                INodeLabelLayoutModel labelModel = new DiscreteNodeLabelLayoutModel(DiscreteNodeLabelPositions.EightPosMask, labelPlacement);

                var itemNode = graph.CreateNode();
                // SetLocation takes the top-left corner, so half the side is subtracted. An item
                // at (100, 50) with s = 20 becomes a node at (90, 40).
                graph.SetLocation(itemNode, itemParameters.x - (itemParameters.s / 2), itemParameters.y - (itemParameters.s / 2));
                graph.SetSize(itemNode, itemParameters.s, itemParameters.s);
                // Default measurement at 9 px, the "M" size, is kept for any size class other than
                // "S" or "L", including null.
                var labelSize = g.MeasureString(text, calibri);

                if (itemParameters.c == "S")
                {
                    using var sized = new Font(FontFamily.GenericSansSerif, 7, GraphicsUnit.Pixel);
                    labelSize = g.MeasureString(text, sized);
                }
                if (itemParameters.c == "L")
                {
                    using var sized = new Font(FontFamily.GenericSansSerif, 11, GraphicsUnit.Pixel);
                    labelSize = g.MeasureString(text, sized);
                }
                


                initialNodeList.Add(itemNode);



                // Only the height gets the 4 px padding; the width is the measured text width.
                var labelLayout = labelingFactory.CreateLabelLayout(itemNode, new YOrientedRectangle(0, 0, labelSize.Width, labelSize.Height + padding), labelModel);

                labelingFactory.AddLabelLayout(itemNode, labelLayout);


                // Entries are added in the same order as initialNodeList, so index k in both lists
                // refers to the same item.
                labelLayoutList.Add(labelLayout.BoundingBox);



                nodeToLabelDict.Set(itemNode, new Tuple<int, string>(i, text));

                
            }


            // The boundary nodes are added after the item nodes and before ApplyLayout, so the
            // labeler sees them; they get no labels and are not added to initialNodeList.
            CreateCanvasBoundaries(graph);
            GenericLabeling genericLabeling = new GenericLabeling
            {
                PlaceEdgeLabels = true,
                RemoveNodeOverlaps = true,
                Deterministic = true,
                ReduceAmbiguity = true,
                ReduceLabelOverlaps = true,
                OptimizationStrategy = OptimizationStrategy.Balanced
            };
            genericLabeling.ApplyLayout(graph);
            return graph;
        }

        public LayoutGraph CreateCanvasBoundaries(LayoutGraph graph) //Ф-я для создания холста, за пределы которого лейблы не будут выходить
        {

            // Each rectangle becomes a plain node with no label and no edges.
            foreach (var item in coordListOfOutsideNaodes)
            {

                var outerNode = graph.CreateNode();
                graph.SetLocation(outerNode, item.x, item.y);
                graph.SetSize(outerNode, item.width, item.height);
            }
            
            return graph;
        }

    }


}
