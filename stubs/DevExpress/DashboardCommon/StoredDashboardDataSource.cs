// Part of the stand-in for DevExpress.DashboardCommon (not served by NuGet): a data source of a
// loaded dashboard XML that is not an object data source (SQL, Excel, ...). It is kept as it was
// read, so that saving the dashboard writes it back unchanged.
using System.Xml.Linq;

namespace DevExpress.DashboardCommon
{
    internal class StoredDashboardDataSource : IDashboardDataSource
    {
        public StoredDashboardDataSource(XElement element)
        {
            Element = new XElement(element);
        }

        public XElement Element { get; }

        public string Name => (string)Element.Attribute("Name") ?? string.Empty;
    }
}
