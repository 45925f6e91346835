/*
 * Define dashboard request models, each carrying a request type plus the ids, names or serialized
 * content its kind of request needs. Every model passes the type to the base constructor, which
 * validates it. All values are get-only and set once, at construction.
 */
using System;

namespace MibeNor.Model.Request.DevExpressDashboard;

public abstract class DevExpressDashboardRequestModelBase
{
    public string RequestType { get; }

    public DevExpressDashboardRequestModelBase(string requestType)
    {
        // Throws ArgumentNullException for null and ArgumentException for an empty string, so
        // every model built from these classes has a non-empty RequestType.
        ArgumentException.ThrowIfNullOrEmpty(requestType);

        this.RequestType = requestType;
    }
}

public class DevExpressDashboardGetAvailableDashboardInfoRequestModel : DevExpressDashboardRequestModelBase
{
    public DevExpressDashboardGetAvailableDashboardInfoRequestModel(string requestType) : base(requestType) { }
}

public class DevExpressDashboardLoadDashboardRequestModel : DevExpressDashboardRequestModelBase
{
    public string DashboardID { get; }

    /// <summary>
    /// Unlike the request type, dashboardID is stored without checks and may be null or empty.
    /// </summary>
    public DevExpressDashboardLoadDashboardRequestModel(string requestType, string dashboardID) : base(requestType)
    {
        this.DashboardID = dashboardID;
    }
}

public class DevExpressDashboardLoadDataRequestModel : DevExpressDashboardRequestModelBase
{
    public string? DataSourceName { get; }

    /// <summary>
    /// A null data source name is allowed and is stored as given.
    /// </summary>
    public DevExpressDashboardLoadDataRequestModel(string requestType, string? dataSourceName) : base(requestType)
    {
        this.DataSourceName = dataSourceName;
    }
}

public class DevExpressDashboardAddDashboardRequestModel : DevExpressDashboardRequestModelBase
{
    public string DashboardName { get; }

    public string SerializedDashboardContent { get; }

    public DevExpressDashboardAddDashboardRequestModel(string requestType, string dashboardName, string serializedDashboardContent) : base(requestType)
    {
        this.DashboardName = dashboardName;
        this.SerializedDashboardContent = serializedDashboardContent;
    }
}

public class DevExpressDashboardSaveDashboardRequestModel : DevExpressDashboardRequestModelBase
{
    public string DashboardID { get; }

    public string SerializedDashboardContent { get; }

    public DevExpressDashboardSaveDashboardRequestModel(string requestType, string dashboardID, string serializedDashboardContent) : base(requestType)
    {
        this.DashboardID = dashboardID;
        this.SerializedDashboardContent = serializedDashboardContent;
    }
}
