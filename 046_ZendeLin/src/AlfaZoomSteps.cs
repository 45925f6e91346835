namespace ZendeLin
{
	/// <summary>The zoom bounds of a presentation object, in percent: the presentation def's defaults and limits.</summary>
	public enum AlfaZoomSteps
	{
		Smallest = 40,
		Largest = 300
	}
}
