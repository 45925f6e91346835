/*
 * Chooses whether dashboard item data is fetched in separate or batched requests.
 */
namespace TalleRia.Models.ClientContentModels.DxDashboard
{
	public enum DashboardItemDataRequestMode
	{
		SeparateRequests,
		BatchRequests
	}
}
