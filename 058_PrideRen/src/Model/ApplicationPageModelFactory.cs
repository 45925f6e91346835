/*
 * Builds the application page response: the current view rendered for the main content area,
 * either alone or inside a full page shell. The shell is a PageModel titled with the solution
 * caption whose parts are added in a fixed order: masthead, breadcrumb, main navigation menu and
 * then the content.
 */
using System.Text.Json;
using QuanoLix;
using AlfaCore;
using PrideRen.DataWorkbench;
using PrideRen.Infrastructure;
using PrideRen.NextGen;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Factories;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Http;
using MibeNor.Model.Response.AlfaControlModels;
using Microsoft.Extensions.Configuration;

namespace PrideRen.Model
{
    internal class ApplicationPageModelFactory : BasePresentationFactory, IApplicationPageModelFactory
    {
        private readonly IAlfaPresentationManagerAccessor _pmAccessor;
        private readonly MainNavigationMenuModelFactory _mainNavigationMenuModelFactory;
        private readonly MastHeadModelFactory _mastHeadModelFactory;
        private readonly Breadcrumb.BreadcrumbModelFactory _breadcrumbFactory;
        private readonly AlfaCore.Infrastructure.ISharedModelSourceAccessor _sharedModelSourceAccessor;
        private readonly ViewHostingModelFactory _mainContentModelFactory;

        public ApplicationPageModelFactory(
            IAlfaPresentationManagerAccessor aPmAccessor,
            MainNavigationMenuModelFactory mainNavigationMenuModelFactory,
            MastHeadModelFactory mastHeadModelFactory,
            Breadcrumb.BreadcrumbModelFactory breadcrumbFactory,
            ViewHostingModelFactory mainContentModelFactory,
            AlfaCore.Infrastructure.ISharedModelSourceAccessor sharedModelSourceAccessor) : base(aPmAccessor)
        {
            _pmAccessor = aPmAccessor;
            _mainNavigationMenuModelFactory = mainNavigationMenuModelFactory;
            _mastHeadModelFactory = mastHeadModelFactory;
            _breadcrumbFactory = breadcrumbFactory;
            _mainContentModelFactory = mainContentModelFactory;

            _sharedModelSourceAccessor = sharedModelSourceAccessor;
        }

        public ResponseModelPart Create(bool includeSkin)
        {
            // The content model is built first because its result decides whether the shell is
            // needed.
            var contentModel = _mainContentModelFactory.Create(pm.App.CurrentView,
                    ViewHostingLocation.MainContent);

            // The shell is returned when the caller asks for it or when no content model came
            // back, so a page without content still gets masthead, breadcrumb and menu; otherwise
            // the content model is returned alone.
            if (includeSkin || contentModel == null)
            {
                // Waits on the asynchronous shared model source lookup through Result to read the
                // solution caption.
                string title = _sharedModelSourceAccessor.GetSharedModelSourceAsync(false)
                    .Result.ModelSource.GetSolutionCaption();

                var pageModel = new PageModel {PageTitle = title};

                ResponseModelPartsArray parts = pageModel.Parts;

                ResponseModelPart m = _mastHeadModelFactory.Create();
                parts.Add(m);

                // The breadcrumb is built from the application's breadcrumb trail and the model
                // source's right-to-left culture flag.
                var breadcrumb = _breadcrumbFactory.Create(pm.App.Breadcrumb, pm.ModelSource.IsRightToLeftCulture);
                parts.Add(breadcrumb);

                m = _mainNavigationMenuModelFactory.Create();
                parts.Add(m);

                if (contentModel != null)
                {
                    parts.Add(contentModel);
                }

                return pageModel;
            }

            return contentModel;
        }
    }
}
