namespace QuanoLix
{
	/// <summary>
	/// The view that opens when one navigates to an object of a class: its object (content) view or
	/// its guided data view.
	/// </summary>
	public enum ObjectNavigationViewType
	{
		ObjectData = 0,
		GuidedData = 1,
	}
}
