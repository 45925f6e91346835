/*
 * Enumerates element kinds with explicit values 0 through 19; Unknown is 0, so an uninitialized
 * ElementType reads as Unknown.
 */
namespace AlfaDesign
{
	public enum ElementType
	{
		Unknown = 0,
		Problem = 1,
		BusinessModule = 2,
		BusinessFunction = 3,
		Application = 4,
		View = 5,
		Editor = 6,
		ShowView = 7,
		Explorer = 8,
		ExplorerNode = 9,
		WorkSpace = 10,
		ObjectView = 11,
		Control = 12,
		PresentationObject = 13,
		Button = 14,
		PresentationItemDef = 15,
		XmlObject = 16,
		Favorite = 17,
		BMClassSettings = 18,
		GraphicView = 19
	}
}
