namespace TalleRia.Models.ClientContentModels.DxTreeList
{
	/// <summary>
	/// Lower-case member names match DevExtreme option strings when emitted by name.
	/// </summary>
	public enum DxTreeListHeaderFilterSearchMode
	{
		contains,
		startswith,
		equals
	}
}
