// Stand-in for DevExpress.XtraCharts series views (not served by NuGet): the view a series is drawn
// with; SimpleDiagramSeriesViewBase is the base of the pie, doughnut and funnel views.
namespace DevExpress.XtraCharts
{
    public class SeriesViewBase
    {
        internal SeriesViewBase(ViewType viewType)
        {
            ViewType = viewType;
        }

        public ViewType ViewType { get; }

        internal static SeriesViewBase Create(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.Pie:
                case ViewType.Doughnut:
                case ViewType.NestedDoughnut:
                case ViewType.Pie3D:
                case ViewType.Doughnut3D:
                case ViewType.Funnel:
                case ViewType.Funnel3D:
                    return new SimpleDiagramSeriesViewBase(viewType);
                default:
                    return new SeriesViewBase(viewType);
            }
        }
    }

    public class SimpleDiagramSeriesViewBase : SeriesViewBase
    {
        internal SimpleDiagramSeriesViewBase(ViewType viewType) : base(viewType)
        {
        }
    }
}
