/*
 * Two regions, MainContent (0, the default) and Window, that code can choose between.
 */
namespace PrideRen
{
	public enum Boundaries 
	{
		MainContent,
		Window
	}
}
