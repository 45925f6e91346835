/*
 * Anything that exposes a POPager together with a count of its items.
 */
namespace PrideRen
{
	public interface IPageable
	{
		POPager Pager { get; }
		int ItemsCount { get; }
	}
}
