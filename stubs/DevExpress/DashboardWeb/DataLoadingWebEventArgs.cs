// Stand-in for DevExpress.DashboardWeb.DataLoadingWebEventArgs (not served by NuGet): the data source a
// dashboard asks for and the data the handler supplies.
using System;

namespace DevExpress.DashboardWeb
{
    public delegate void DataLoadingWebEventHandler(object sender, DataLoadingWebEventArgs e);

    public class DataLoadingWebEventArgs : EventArgs
    {
        public DataLoadingWebEventArgs(string dataSourceName)
        {
            DataSourceName = dataSourceName;
        }

        public string DataSourceName { get; }

        public object Data { get; set; }
    }
}
