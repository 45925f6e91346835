// Stand-in for DevExpress.XtraCharts.Web.WebChartControl (not served by NuGet): keeps the chart settings
// and series; the DevExpress chart renderer is not part of this build, so it draws no chart and
// renders a note instead. DataBind raises BoundDataChanged.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.XtraCharts.Native;

namespace DevExpress.XtraCharts.Web
{
    public class WebChartControl : WebControl, IChartContainer
    {
        private readonly Chart _chart = new Chart();

        public WebChartControl() : base(HtmlTextWriterTag.Div)
        {
        }

        public string ClientInstanceName { get; set; }

        public DefaultBoolean CrosshairEnabled { get; set; } = DefaultBoolean.Default;

        public DefaultBoolean ToolTipEnabled { get; set; } = DefaultBoolean.Default;

        public string DataSourceID { get; set; }

        public string SeriesDataMember { get; set; }

        public Legend Legend { get; } = new Legend();

        public ChartClientSideEvents ClientSideEvents { get; } = new ChartClientSideEvents();

        public Diagram Diagram { get; set; }

        public SeriesTemplate SeriesTemplate { get; } = new SeriesTemplate();

        public SeriesCollection Series { get; } = new SeriesCollection();

        Chart IChartContainer.Chart => _chart;

        /// <summary>
        /// This event is never raised here; DevExpress raises it when the client calls
        /// PerformCallback.
        /// </summary>
        public event CustomCallbackEventHandler CustomCallback;

        public event EventHandler BoundDataChanged;

        /// <summary>
        /// This event is never raised, as nothing is drawn; DevExpress raises it for each series
        /// while painting.
        /// </summary>
        public event CustomDrawSeriesEventHandler CustomDrawSeries;

        /// <summary>
        /// Loads nothing from DataSourceID and builds no template series, unlike DevExpress; only
        /// the event fires.
        /// </summary>
        public override void DataBind()
        {
            base.DataBind();
            BoundDataChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write(HttpUtility.HtmlEncode("The DevExpress chart is not available in this build."));
        }
    }

    public class Legend
    {
        public string Name { get; set; }

        public double MaxHorizontalPercentage { get; set; } = 100;
    }

    public class ChartClientSideEvents
    {
        public string ObjectSelected { get; set; }

        public string ObjectHotTracked { get; set; }

        public string EndCallback { get; set; }

        public string CustomDrawCrosshair { get; set; }
    }

    public delegate void CustomCallbackEventHandler(object sender, CustomCallbackEventArgs e);

    public class CustomCallbackEventArgs : EventArgs
    {
        public CustomCallbackEventArgs(string parameter)
        {
            Parameter = parameter;
        }

        public string Parameter { get; }
    }
}
