// Stand-in for DevExpress.XtraCharts.Series, SeriesTemplate and SeriesCollection (not served by NuGet):
// a named series with its view, and the template series made from the bound data use.
using System.Collections.Generic;
using DevExpress.Utils;

namespace DevExpress.XtraCharts
{
    public class Series
    {
        public Series(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public SeriesViewBase View { get; private set; } = SeriesViewBase.Create(ViewType.Bar);

        public void ChangeView(ViewType viewType)
        {
            View = SeriesViewBase.Create(viewType);
        }
    }

    public class SeriesTemplate
    {
        public string ArgumentDataMember { get; set; }

        public ScaleType ArgumentScaleType { get; set; }

        public List<string> ValueDataMembers { get; } = new List<string>();

        public DefaultBoolean LabelsVisibility { get; set; } = DefaultBoolean.Default;

        public SeriesViewBase View { get; private set; } = SeriesViewBase.Create(ViewType.Bar);

        public void ChangeView(ViewType viewType)
        {
            View = SeriesViewBase.Create(viewType);
        }
    }

    public class SeriesCollection : List<Series>
    {
    }

    public enum ScaleType
    {
        Auto,
        Qualitative,
        Numerical,
        DateTime
    }
}
