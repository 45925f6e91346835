/*
 * Lists the dashboard working modes: Designer, Viewer and ViewerOnly.
 */
namespace TalleRia.Models.ClientContentModels.DxDashboard
{
	public enum DashboardWorkingMode
	{
		Designer,
		Viewer,
		ViewerOnly
	}
}
