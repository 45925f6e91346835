namespace PrideRen
{
	public enum AlfaViewBuildState
	{
		Normal = 0,
		Restore = 1,		// while restore from cache
		Initial = 2,
	}
}
