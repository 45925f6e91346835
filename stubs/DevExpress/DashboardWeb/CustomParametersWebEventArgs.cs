// Stand-in for DevExpress.DashboardWeb.CustomParametersWebEventArgs (not served by NuGet): the
// parameters a handler adds to a dashboard data request.
using System;
using System.Collections.Generic;
using DevExpress.Data;

namespace DevExpress.DashboardWeb
{
    public delegate void CustomParametersWebEventHandler(object sender, CustomParametersWebEventArgs e);

    public class CustomParametersWebEventArgs : EventArgs
    {
        public IList<IParameter> Parameters { get; } = new List<IParameter>();
    }
}
