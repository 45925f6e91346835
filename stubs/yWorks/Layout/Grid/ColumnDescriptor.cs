// Stand-in for yFiles' yWorks.Layout.Grid.ColumnDescriptor (not served by NuGet).
namespace yWorks.Layout.Grid
{
    public class ColumnDescriptor
    {
        internal ColumnDescriptor(int index)
        {
            Index = index;
        }

        public int Index { get; }

        public double MinimumWidth { get; set; }

        public double LeftInset { get; set; }

        public double RightInset { get; set; }

        public double ComputedPosition { get; internal set; }

        public double ComputedWidth { get; internal set; }
    }
}
