// Stand-in for DevExpress.DashboardWeb.DashboardBackendOptions (not served by NuGet): where the
// dashboard client sends its requests and which headers it adds.
using System.Collections.Generic;

namespace DevExpress.DashboardWeb
{
    public class DashboardBackendOptions
    {
        public string Uri { get; set; }

        public IDictionary<string, string> RequestHttpHeaders { get; } = new Dictionary<string, string>();
    }
}
