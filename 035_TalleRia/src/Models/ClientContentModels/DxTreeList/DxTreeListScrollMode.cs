/*
 * Tree list scroll modes; the @ prefix lets the keyword virtual serve as a member name.
 */
namespace TalleRia.Models.ClientContentModels.DxTreeList
{
	public enum DxTreeListScrollMode
	{
		infinite,
		standard,
		@virtual
	}
}
