/*
 * Declares one method that builds an absolute URL from a relative one.
 */
namespace MibeNor.ServiceProviders
{
	public interface IAbsoluteUrlHelper
	{
		string BuildAbsoluteUrl(string relativeUrl);
	}
}
