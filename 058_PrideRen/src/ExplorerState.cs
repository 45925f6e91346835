/*
 * Explorer state, with None as the default 0 besides Open and Close.
 */
namespace PrideRen
{
	public enum ExplorerState
	{
		None = 0,
		Open = 1,
		Close = 2
	}
}
