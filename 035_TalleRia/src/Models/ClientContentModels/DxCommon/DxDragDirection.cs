/*
 * Lists the axes a drag may move along: both, horizontal or vertical.
 */
namespace TalleRia.Models.ClientContentModels.DxCommon
{
	public enum DxDragDirection
	{
		Both,
		Horizontal,
		Vertical
	}
}
