// Stand-in for yFiles' yWorks.Layout.Grid.RowDescriptor (not served by NuGet).
namespace yWorks.Layout.Grid
{
    public class RowDescriptor
    {
        internal RowDescriptor(int index)
        {
            Index = index;
        }

        public int Index { get; }

        public double MinimumHeight { get; set; }

        public double TopInset { get; set; }

        public double BottomInset { get; set; }

        public double ComputedPosition { get; internal set; }

        public double ComputedHeight { get; internal set; }
    }
}
