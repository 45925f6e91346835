using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

using yWorks.Algorithms.Geometry;
using yWorks.Algorithms;
using yWorks.Layout;
using yWorks.Layout.Labeling;
using yWorks.Layout.Orthogonal;
using yWorks.Layout.Circular;
using yWorks.Layout.Tree;

namespace ObdaLix.LabelLayout
{
    public class PortfolioLabeling
    {

        public List<(double, double, double, string, string, string)> nodeParametersList = new List<(double, double, double, string, string, string)>();
        public Font labelFont = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Regular);

        /// <summary>
        /// Four blocks of width or height 500 frame the square from (0, 0) to (1000, 1000); the top
        /// and bottom ones run from x 0 to 1500 and from x -500 to 1000, and the left and right
        /// ones cover y -500 to 1000 and 0 to 1500, so the corners are covered.
        /// </summary>
        public List<(int x, int y, int width, int height)> coordListOfOutsideNaodes = new List<(int, int, int, int)>
        {
            (0, -500, 1500, 500),
            (-500, -500, 500, 1500),
            (-500, 1000, 1500, 500),
            (1000, 0, 500, 1500),

        };

        public List<YRectangle> labelLayoutList = new List<YRectangle>();
        public List<yWorks.Algorithms.Node> initialNodeList = new List<yWorks.Algorithms.Node>();
        public LayoutGraph layoutGraph;

        public const int nodePadding = 0;
        /// <summary>
        /// The distance between node and label.
        /// </summary>
        public const int labelToNodeDistance = 20;

        /// <summary>
        /// The font size used.
        /// </summary>
        private const float FontSize = 12.0f;

        /// <summary>
        /// Creates a new, empty layout graph.
        /// </summary>
        public void DrawGraphLayout()
        {
            layoutGraph = new DefaultLayoutGraph();
        }


        /// <summary>
        /// Gets the center of the rectangle.
        /// </summary>
        public PointF GetRectangleCenter(YRectangle rect)
        {
            return new PointF((float)rect.BoundingBox.X + (float)rect.BoundingBox.Width / 2,
                (float)rect.BoundingBox.Y + (float)rect.BoundingBox.Height / 2);
        }

        /// <summary>
        /// Creates the graph for the samples.
        /// </summary>
        public LayoutGraph CreateGraph()
        {
            LayoutGraph graph = new DefaultLayoutGraph();

            //Create data providers for demo labelling algorithms only : Used for node labeling
            INodeMap nodeLabelingProperty = graph.CreateNodeMap();   //node id and label
            INodeMap nodePropertyNode = graph.CreateNodeMap();

            ILabelLayoutFactory labelFactory = LayoutGraphUtilities.GetLabelFactory(graph);

            // A 1×1 bitmap is only used to get a Graphics object for MeasureString; nothing is
            // drawn on it.
            using (Image image = new Bitmap(1, 1))
            {
                using (Graphics grx = Graphics.FromImage(image))
                {
                    //MeasureString() does not take building pen size (=4) into consideration when calculating label rect size
                    double pen = 4;

                    // Ids start at 1 because the counter is incremented before the first use.
                    int id = 0;
                    // Each tuple is read as centre x, centre y, diameter, colour code, name and
                    // size category; the colour code is not used here.
                    foreach ((double nodeX, double nodeY, double nodeDiameter, string colorCode, string name, string cat) in nodeParametersList)
                    {
                        // Increase id by 1 for each new node of the Initial Graph
                        id++;

                        //// Label should be bit away from the node
                        int labelToNodeDist = labelToNodeDistance;

                        string nodeLabelText = name;

                        // With the eight-position mask, each label may sit at one of eight places
                        // around its node, labelToNodeDist units away.
                        INodeLabelLayoutModel labelModel = new DiscreteNodeLabelLayoutModel(DiscreteNodeLabelPositions.EightPositionsMask, labelToNodeDist);

                        // Create the node in yFiles
                        yWorks.Algorithms.Node graphNode = graph.CreateNode();
                        // yFiles locates a node by its top-left corner, so the centre is shifted
                        // by half the diameter; a node at (100, 100) with diameter 40 starts at
                        // (80, 80).
                        graph.SetLocation(graphNode, nodeX - nodeDiameter / 2, nodeY - nodeDiameter / 2);
                        graph.SetSize(graphNode, nodeDiameter, nodeDiameter); // set circle node size
                        // This measurement is overwritten whenever the category matches one of the
                        // three sizes below.
                        SizeF stringSize = grx.MeasureString(nodeLabelText, labelFont);

                        //// Create a new font and label string size based on font size
                        if (cat == "S")
                        {
                            // The font is replaced and kept on the field, so a node whose category
                            // is not "S", "M" or "L" is measured with the font left by the
                            // previous node, or the initial 16 point font for the first one.
                            labelFont.Dispose();
                            labelFont = new Font(FontFamily.GenericSansSerif, 7, GraphicsUnit.Pixel);
                            stringSize = grx.MeasureString(nodeLabelText, labelFont);
                        }

                        //// Create a new font and label string size based on font size
                        if (cat == "M")
                        {
                            labelFont.Dispose();
                            labelFont = new Font(FontFamily.GenericSansSerif, 9, GraphicsUnit.Pixel);
                            stringSize = grx.MeasureString(nodeLabelText, labelFont);
                        }

                        //// Create a new font and label string size based on font size
                        if (cat == "L")
                        {
                            labelFont.Dispose();
                            labelFont = new Font(FontFamily.GenericSansSerif, 11, GraphicsUnit.Pixel);
                            stringSize = grx.MeasureString(nodeLabelText, labelFont);
                        }

                        initialNodeList.Add(graphNode);

                        // Add the label and the layout info
                        // YOrientedRectangle: Represents a rectangle that is defined by a position vector, a width and height, 
                        // and an orientation given by 4 matrix coefficients. The local x and y axis of the rectangle are represented by the vectors (m11, m12) and (m21, m22), respectively.
                        INodeLabelLayout label = labelFactory.CreateLabelLayout(graphNode, new YOrientedRectangle(0, 0, stringSize.Width + pen, stringSize.Height + pen), labelModel);
                        labelFactory.AddLabelLayout(graphNode, label);
                        // This stores the label box as created, before GenericLabeling runs, so it
                        // holds the initial rectangle rather than the placed position.
                        labelLayoutList.Add(label.BoundingBox);

                        // Remember id and label text of the node
                        nodeLabelingProperty.Set(graphNode, Tuple.Create(id, nodeLabelText));
                    }

                    // Boundary nodes are added after the loop, so initialNodeList and
                    // labelLayoutList hold only the data nodes, in input order.
                    CreateCanvasBoundaries(graph);

                    // RemoveNodeOverlaps lets the labeler discard label candidates that overlap
                    // nodes, including the boundary blocks.
                    GenericLabeling stage = new GenericLabeling()
                    {
                        PlaceEdgeLabels = true, // Enable edge label placement.
                        RemoveNodeOverlaps = true,  // Allow node overlap removal.
                        Deterministic = true, // Sort data to ensure that the results remain deterministic.
                        ReduceAmbiguity = true,  // Avoid label positions that could be assigned to more than one element.
                        ReduceLabelOverlaps = true,   // Prefer label positions that do not overlap other labels.
                        OptimizationStrategy = OptimizationStrategy.Balanced  // Balance the optimization goals.
                    };

                    // Apply labeling
                    stage.ApplyLayout(graph);

                    return graph;
                }
            }
        }


        /// <summary>
        /// Create the boundaries of the canvas if desired.
        /// </summary>
        public LayoutGraph CreateCanvasBoundaries(LayoutGraph graph)
        {
            // Following coordinates create boundaries for viewport
            // This is useful when you want to create boundaries for viewport
            foreach ((int x, int y, int width, int height) in coordListOfOutsideNaodes)
            {

                yWorks.Algorithms.Node graphOutsideNode = graph.CreateNode();

                // Boundary nodes have no labels and are not added to initialNodeList, so they only
                // act as obstacles.
                graph.SetLocation(graphOutsideNode, x, y);
                graph.SetSize(graphOutsideNode, width, height);

            }

            // The same graph is returned after being changed in place, so the return value can be
            // ignored.
            return graph;
        }
    }

}
