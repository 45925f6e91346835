namespace QuanoLix
{
	/// <summary>
	/// Marks a diagram object as a grid group: a non-semantic group item whose members are laid
	/// out as a grid.
	/// </summary>
	public interface IAlfaDiagramGridGroup
	{
	}
}
