using MibeNor.Model.Response;

namespace PrideRen.NextGen.PresentationModelFactories
{
    /// <summary>
    /// The wallpaper part of the pages shown without a session (login, logout, error pages): the
    /// page title they show before any view is open.
    /// </summary>
    public static class WallpaperResponseModelFactory
    {
        public static WallpaperResponseModel Create()
        {
            // With no view open the title is the fixed product name (PageTitleModelFactory's
            // fallback).
            return new WallpaperResponseModel { DefaultPageTitle = PageTitleModelFactory.GetTitleFromView(null) };
        }
    }
}
