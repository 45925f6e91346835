namespace QuanoLix
{
	/// <summary>
	/// The common base of the elements a diagram holds in its object list (nodes, links, text
	/// boxes, groups): an element found by its clipboard number or reference is cast from here
	/// to the kind the caller expects.
	/// </summary>
	public abstract class AlfaDiagramElement
	{
	}
}
