using MibeNor.Model.Response;

namespace PrideRen.NextGen
{
	public partial class NavigateUrlModelFactory
	{
		/// <summary>
		/// Creates a NavigateUrlModel that navigates by query alone, with no target URL; without
		/// a target it reloads the page in the same window.
		/// </summary>
		/// <param name="query">The query string for the navigation.</param>
		/// <param name="navigateTo">The navigation target option. Default is SameWindow.</param>
		/// <returns>A NavigateUrlModel with a null Url and the Normal URL nature.</returns>
		public static NavigateUrlModel Create(string query, NavigationTargetOptions navigateTo = NavigationTargetOptions.SameWindow)
		{
			return Create(query, navigateTo, null);
		}
	}
}
