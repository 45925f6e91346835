// Stand-in for yFiles' yWorks.Layout.INodeLabelLayoutModel (not served by NuGet).
using System.Collections.Generic;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout
{
    public interface INodeLabelLayoutModel
    {
        object DefaultParameter { get; }

        IEnumerable<object> GetCandidateParameters();

        YRectangle GetLabelBox(YRectangle nodeBox, double labelWidth, double labelHeight, object parameter);
    }
}
