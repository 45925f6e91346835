/*
 * Lists tree list data render modes; @virtual escapes the C# keyword virtual.
 */
namespace TalleRia.Models.ClientContentModels.DxTreeList
{
	public enum DxTreeListDataRenderMode
	{
		standard,
		@virtual
	}
}
