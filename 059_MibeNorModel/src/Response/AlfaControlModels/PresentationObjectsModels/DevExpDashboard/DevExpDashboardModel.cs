namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DevExpDashboard
{
  public class DevExpDashboardModel : PresentationObjectModel
  {
    #region properties
    /// <summary>
    /// Nullable, so an unset mode is distinct from false.
    /// </summary>
    public bool? IsEditMode { get; set; }

    public string DashboardID { get; set; }

    public string? DashboardNotificationEventTypeName { get; set; }

    public string? DashboardSavedNotificationName { get; set; }

    public string? DashboardChangedNotificationName { get; set; }
    #endregion
  }

  /// <summary>
  /// Serves the purposes of sending specific information from the view, like navigating, deleting or rendering a dashboard
  /// </summary>
  public class DevExpDashboardUpdateModel : ResponseModelPart
  {
    /// <summary>
    /// A plain string rather than an enum, so any command text deserializes without error.
    /// </summary>
    public string Command { get; set; }

    public string PresentationObjectContainerID { get; set; }
  }
}
