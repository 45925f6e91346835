/*
 * Registers no routes and leaves the collection unchanged.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace SolnoLor
{
	public static class RouteConfig
	{
		public static void RegisterRoutes(RouteCollection routes)
		{
		}
	}
}
