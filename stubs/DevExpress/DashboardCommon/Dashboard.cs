// Stand-in for DevExpress.DashboardCommon.Dashboard (not served by NuGet): only the members this
// product calls. It reads and writes the data sources of the dashboard XML (the <DataSources>
// element); the items, layout and every other part of a loaded document are kept as they were.
// There is no DevExpress dashboard engine behind it: it renders and computes nothing.
using System;
using System.Linq;
using System.Xml.Linq;

namespace DevExpress.DashboardCommon
{
    public class Dashboard
    {
        private const string ObjectDataSourceElement = "ObjectDataSource";

        private XElement root = new XElement("Dashboard");

        public DataSourceCollection DataSources { get; } = new DataSourceCollection();

        /// <summary>
        /// Replaces this dashboard by the one in the document. The document itself is not changed.
        /// </summary>
        public void LoadFromXDocument(XDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            if (document.Root == null || document.Root.Name.LocalName != "Dashboard")
            {
                throw new ArgumentException("The document is not a dashboard: its root element is not <Dashboard>.", nameof(document));
            }

            root = new XElement(document.Root);
            DataSources.Clear();
            XElement sources = root.Element("DataSources");
            if (sources == null)
            {
                return;
            }
            foreach (XElement element in sources.Elements())
            {
                if (element.Name.LocalName == ObjectDataSourceElement)
                {
                    var source = new DashboardObjectDataSource((string)element.Attribute("Name") ?? string.Empty);
                    source.ComponentName = (string)element.Attribute("ComponentName");
                    DataSources.Add(source);
                }
                else
                {
                    DataSources.Add(new StoredDashboardDataSource(element));
                }
            }
        }

        /// <summary>
        /// Writes the dashboard: the loaded document (or an empty dashboard) with its data sources
        /// replaced by the current DataSources.
        /// </summary>
        public XDocument SaveToXDocument()
        {
            var result = new XElement(root);
            var sources = new XElement("DataSources");
            int next = 1;
            foreach (IDashboardDataSource source in DataSources)
            {
                if (source is StoredDashboardDataSource stored)
                {
                    sources.Add(new XElement(stored.Element));
                }
                else if (source is DashboardObjectDataSource objectSource)
                {
                    if (string.IsNullOrEmpty(objectSource.ComponentName))
                    {
                        objectSource.ComponentName = NewComponentName(ref next);
                    }
                    sources.Add(new XElement(ObjectDataSourceElement,
                        new XAttribute("ComponentName", objectSource.ComponentName),
                        new XAttribute("Name", objectSource.Name ?? string.Empty)));
                }
                else
                {
                    throw new NotSupportedException("Data sources of type " + source.GetType().FullName + " cannot be saved by this stand-in.");
                }
            }

            XElement old = result.Element("DataSources");
            if (old != null)
            {
                old.ReplaceWith(sources);
            }
            else
            {
                result.AddFirst(sources);
            }
            return new XDocument(result);
        }

        private string NewComponentName(ref int next)
        {
            while (true)
            {
                string name = "dashboardObjectDataSource" + next++;
                // A name still used anywhere in the loaded document (by a removed source or by an
                // item that pointed at it) is not given again, so no item binds to the new source.
                bool taken = DataSources.OfType<DashboardObjectDataSource>().Any(s => s.ComponentName == name)
                    || DataSources.OfType<StoredDashboardDataSource>().Any(s => (string)s.Element.Attribute("ComponentName") == name)
                    || root.DescendantsAndSelf().Attributes().Any(a => a.Value == name);
                if (!taken)
                {
                    return name;
                }
            }
        }
    }
}
