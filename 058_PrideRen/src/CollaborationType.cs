/*
 * Two collaboration modes with implicit values 0 and 1; Standalone is the default.
 */
namespace PrideRen
{
	public enum CollaborationType
	{
		Standalone,
		ObjectBased
	}
}
