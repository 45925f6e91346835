/*
 * Lists when the tree list scrollbar shows: always, never, on hover or on scroll.
 */
namespace TalleRia.Models.ClientContentModels.DxTreeList
{
	public enum DxTreeListScrollbarMode
	{
		always,
		never,
		onHover,
		onScroll
	}
}
