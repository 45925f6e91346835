/*
 * View error codes: none, instance not found or solution exception.
 */
namespace PrideRen
{
	public enum AlfaViewError
	{
		None = 0,
		InstanceNotFound = 1,
		SolutionException = 2
	}
}
