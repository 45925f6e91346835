/*
 * Chooses whether dashboard item data loads always or only on demand.
 */
namespace TalleRia.Models.ClientContentModels.DxDashboard
{
	public enum DashboardItemDataLoadingMode
	{
		Always,
		OnDemand
	}
}
