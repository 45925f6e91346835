using System.Collections.Generic;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.NextGen
{
	/// <summary>
	/// Factory class for creating navigation URL models used by PresentationManager.
	/// </summary>
	public partial class NavigateUrlModelFactory
	{
		/// <summary>
		/// Maps each navigation target to the string the front end expects. A target missing from
		/// this map makes Create throw KeyNotFoundException, so a new NavigationTargetOptions value
		/// needs an entry here.
		/// </summary>
		private static readonly Dictionary<NavigationTargetOptions, string> _mapNavOptionsToModel = new()
																									 {
																										 { NavigationTargetOptions.Partial, "partial" },
																										 { NavigationTargetOptions.NewTab, "new-tab" },
																										 { NavigationTargetOptions.NewWindow, "new-window" },
																										 { NavigationTargetOptions.SameWindow, "same-window" },
																										 { NavigationTargetOptions.SameWindowReplace, "replace" },
																										 { NavigationTargetOptions.PartialReplace, "partial-replace" }
																									 };

		/// <summary>
		/// Creates a NavigateUrlModel based on the specified parameters.
		/// </summary>
		/// <param name="query">The query string for the navigation.</param>
		/// <param name="navigateTo">The navigation target option (e.g., partial, new tab, etc.).</param>
		/// <param name="url">The target URL for navigation.</param>
		/// <param name="urlNature">The nature of the URL (e.g., hotspot, normal navigation). Default is Normal.</param>
		/// <returns>A NavigateUrlModel instance with the specified parameters.</returns>
		public static NavigateUrlModel Create(string query, NavigationTargetOptions navigateTo, string url, NavigateUrlModel.NavigationUrlNature urlNature = NavigateUrlModel.NavigationUrlNature.Normal)
		{
			// The navigation mode is sent as its mapped string rather than the enum name, for
			// example SameWindowReplace becomes "replace".
			return new NavigateUrlModel()
				   {
					   Query = query,
					   NavigateTo = _mapNavOptionsToModel[navigateTo],
					   Url = url,
					   UrlNature = urlNature
				   };
		}
	}
}
