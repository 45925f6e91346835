/*
 * Names the tree list pager display modes: adaptive, compact and full.
 */
namespace TalleRia.Models.ClientContentModels.DxTreeList
{
	public enum DxTreeListPagerDisplayMode
	{
		adaptive,
		compact,
		full
	}
}
