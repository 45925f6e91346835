/*
 * Editor kinds with explicit numbers; None is 0 and no member uses the value 1.
 */
namespace PrideRen
{
	public enum EditorType
	{
		None = 0,
		Instance = 2,
		WordDocument = 3,
		IDocument = 4,
		GroupEditor = 5
	}
}
