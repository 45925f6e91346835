using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using yWorks.Algorithms.Geometry;
using yWorks.Layout;
using yWorks.Layout.Labeling;

namespace ObdaLix.LabelLayout
{
    /// <summary>
    /// Places item labels with yFiles generic labeling inside a cage of nodes around all items.
    /// </summary>
    public class LabelsPlacementEngine
    {
        private const int LABEL_TO_NODE_DISTANCE = 20;
        private const double BOUNDARY_BOX_WIDTH = 100;

        /// <summary>
        /// Places labels of items
        /// It guaranties that labels never overlap within other labels or any other item
        /// </summary>
        /// <param name="source">Collections with items to place label for. Item2 is the label's size</param>
        /// <param name="labelBoxPadding">padding to be added to each side of the label</param>
        public ICollection<(ObdaLixObject Item, AlfaDRect? Label)> PlaceLabels(ICollection<(ObdaLixObject Item, AlfaDSize? LabelSize)> source, double labelBoxPadding)
        {
            LayoutGraph g = new DefaultLayoutGraph();
            ILabelLayoutFactory labelFactory = LayoutGraphUtilities.GetLabelFactory(g);


            // insert nodes
            List<(yWorks.Algorithms.Node Node, ObdaLixObject Item)> nodes = new(source.Count);
            foreach (var s in source)
            {
                var row = s.Item;
                var labelSize = s.LabelSize;

                var node = g.CreateNode();
                nodes.Add((node, row));


                // Eight candidate positions around the node, each LABEL_TO_NODE_DISTANCE away from
                // it.
                INodeLabelLayoutModel is1 = new DiscreteNodeLabelLayoutModel(yWorks.Layout.DiscreteNodeLabelPositions.EightPositionMask, LABEL_TO_NODE_DISTANCE);

                g.SetSize(node, row.Width, row.Height);
                g.SetCenter(node, row.CenterX, row.CenterY);

                // insert a label for the node
                // make label larger than it actually is to accomodate label symmetry whitespace
                if (labelSize != null)
                {
                    // Padding is added on both sides, so a 40 by 12 label with padding 2 becomes
                    // 44 by 16.
                    YOrientedRectangle box = new YOrientedRectangle(row.Left, row.Top, labelSize.Value.Width + labelBoxPadding + labelBoxPadding, labelSize.Value.Height + labelBoxPadding + labelBoxPadding);
                    INodeLabelLayout l = labelFactory.CreateLabelLayout(node, box, is1);

                    labelFactory.AddLabelLayout(node, l);
                }


                //We need to add a cage to the layout graphs so that the resulting labels stay
                // inside the bounds of the underlying layout graph

            }

            // The bounding box covers only the item nodes and their labels, taken before the cage
            // nodes exist.
            var box2 = LayoutGraphUtilities.GetBoundingBox(g, g.GetNodeCursor());

            // left side of the cage
            var leftSide = g.CreateNode();
            // The left and right sides extend BOUNDARY_BOX_WIDTH past the top and bottom so the
            // cage corners are closed.
            g.SetLocation(leftSide, box2.X - BOUNDARY_BOX_WIDTH, box2.Y - BOUNDARY_BOX_WIDTH);
            g.SetSize(leftSide, BOUNDARY_BOX_WIDTH, box2.Height + BOUNDARY_BOX_WIDTH + BOUNDARY_BOX_WIDTH);

            // bottom side of the cage
            var bottomSide = g.CreateNode();
            g.SetLocation(bottomSide, box2.X, box2.Y + box2.Height);
            g.SetSize(bottomSide, box2.Width, BOUNDARY_BOX_WIDTH);

            // right side of the cage
            var rightSide = g.CreateNode();
            g.SetLocation(rightSide, box2.X + box2.Width, box2.Y - BOUNDARY_BOX_WIDTH);
            g.SetSize(rightSide, BOUNDARY_BOX_WIDTH, box2.Height + BOUNDARY_BOX_WIDTH + BOUNDARY_BOX_WIDTH);

            // top side of the cage
            var topSide = g.CreateNode();
            g.SetLocation(topSide, box2.X, box2.Y - BOUNDARY_BOX_WIDTH);
            g.SetSize(topSide, box2.Width, BOUNDARY_BOX_WIDTH);

            // default LayoutStage for arranging the labels
            GenericLabeling labeling = new GenericLabeling();

            labeling.PlaceEdgeLabels = true;
            labeling.RemoveNodeOverlaps = true;
            labeling.Deterministic = true;
            labeling.ReduceAmbiguity = true;
            labeling.ReduceLabelOverlaps = true;
            labeling.OptimizationStrategy = OptimizationStrategy.Balanced;

            labeling.ApplyLayout(g);


            var result = new List<ValueTuple<ObdaLixObject, AlfaDRect?>>();
            var rects = new List<YRectangle>();
            // Only item nodes are read back; cage nodes never appear in the result, and the result
            // keeps the source order.
            foreach (var n in nodes)
            {
                var node = n.Node;
                var row = n.Item;

                var labels = g.GetLabelLayout(node);
                if (!labels.Any())
                {
                    result.Add((row, null));
                    continue;
                }

                var theLabel = labels.First();

                var placedLabel = theLabel.BoundingBox;

                // A label overlapping an already accepted label is reported as null rather than
                // returned; the first in source order wins.
                if (rects.Any(rct => YRectangle.Intersects(placedLabel, rct)))
                {
                    result.Add((row, null));
                    continue;
                }

                rects.Add(placedLabel);

                var r = new AlfaDRect(placedLabel.X, placedLabel.Y, placedLabel.Width, placedLabel.Height);
                result.Add((row, r));
            }



            return result;
        }
    }


}
