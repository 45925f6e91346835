/*
 * Lists two drag highlight modes, Push and Indicate, as enum values.
 */
namespace TalleRia.Models.ClientContentModels.DxCommon
{
	public enum DxDragHiglight
	{
		Push,
		Indicate
	}
}
