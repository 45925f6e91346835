namespace PrideRen
{
	public enum TorlafenViewBuildState
	{
		Normal = 0,
		Restore = 1		// while restore from cache
	}
}
