namespace SolnoLor
{
	/// <summary>
	/// Kind of a diagram event sent by the diagram client; DDiagramEvent.type holds the member name.
	/// </summary>
	public enum DDiagramEventType
	{
		None,
		AddSubordinates,
		AttachNavigationDiagram,
		Chunk,
		ClearSync,
		CollapseSimLinks,
		ConfirmDelete,
		Copy,
		Create,
		Cut,
		Delete,
		DetachNavigationDiagram,
		Details,
		DiagramSettings,
		Edit,
		ExpandSimLinks,
		GenerateDefObjects,
		GenerateNet,
		HideAssocLinks,
		HideSelected,
		Move,
		OpenWorkInProgress,
		PageSplitSettings,
		Paste,
		Rescan,
		Save,
		SaveWorkInProgress,
		Select,
		SelectSource,
		SelectWithGrid,
		ShowAllHidden,
		ShowAssocLinks,
		StandardReorder,
		Substitute,
		Unload,
		UpdateAllGroups,
		UpdateAllGroupsRec,
		UpdateGroup,
		ViewSettings,
	}
}
