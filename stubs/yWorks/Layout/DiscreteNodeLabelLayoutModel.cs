// Stand-in for yFiles' yWorks.Layout.DiscreteNodeLabelLayoutModel (not served by NuGet): labels at the allowed positions around the node, at the given distance.
using System;
using System.Collections.Generic;
using System.Linq;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout
{
    public class DiscreteNodeLabelLayoutModel : INodeLabelLayoutModel
    {
        public DiscreteNodeLabelLayoutModel(DiscreteNodeLabelPositions candidateMask, double inset)
        {
            CandidateMask = candidateMask;
            Inset = inset;
        }

        public DiscreteNodeLabelLayoutModel(DiscreteNodeLabelPositions candidateMask) : this(candidateMask, 4)
        {
        }

        public DiscreteNodeLabelPositions CandidateMask { get; }

        public double Inset { get; set; }

        public object DefaultParameter => GetCandidateParameters().FirstOrDefault() ?? (object)DiscreteNodeLabelPositions.Center;

        public IEnumerable<object> GetCandidateParameters() =>
            Enum.GetValues(typeof(DiscreteNodeLabelPositions)).Cast<DiscreteNodeLabelPositions>()
                .Where(p => p <= DiscreteNodeLabelPositions.Center && (CandidateMask & p) == p)
                .Distinct().Cast<object>().ToList();

        public YRectangle GetLabelBox(YRectangle nodeBox, double w, double h, object parameter)
        {
            var pos = parameter is DiscreteNodeLabelPositions p ? p : DiscreteNodeLabelPositions.Center;
            double cx = nodeBox.X + (nodeBox.Width - w) / 2, cy = nodeBox.Y + (nodeBox.Height - h) / 2;
            double left = nodeBox.X - Inset - w, right = nodeBox.MaxX + Inset;
            double top = nodeBox.Y - Inset - h, bottom = nodeBox.MaxY + Inset;
            switch (pos)
            {
                case DiscreteNodeLabelPositions.North: return new YRectangle(cx, top, w, h);
                case DiscreteNodeLabelPositions.NorthEast: return new YRectangle(right, top, w, h);
                case DiscreteNodeLabelPositions.East: return new YRectangle(right, cy, w, h);
                case DiscreteNodeLabelPositions.SouthEast: return new YRectangle(right, bottom, w, h);
                case DiscreteNodeLabelPositions.South: return new YRectangle(cx, bottom, w, h);
                case DiscreteNodeLabelPositions.SouthWest: return new YRectangle(left, bottom, w, h);
                case DiscreteNodeLabelPositions.West: return new YRectangle(left, cy, w, h);
                case DiscreteNodeLabelPositions.NorthWest: return new YRectangle(left, top, w, h);
                default: return new YRectangle(cx, cy, w, h);
            }
        }
    }
}
