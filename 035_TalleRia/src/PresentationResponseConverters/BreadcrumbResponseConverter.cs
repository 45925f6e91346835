/*
 * Turns a breadcrumb model into client output in two parts. The breadcrumb partial view is
 * rendered to HTML and added to the response as a block aimed at "breadcrumb_div". Then one client
 * model carrying that container's step data is yielded. Adding the HTML is a side effect that runs
 * before the yield, so it happens only once the caller starts enumerating the async sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MibeNor.Model.Response;
using TalleRia.Models.ClientContentModels;
using TalleRia.Support;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;

namespace TalleRia.PresentationResponseConverters
{
    public class BreadcrumbResponseConverter
    {
        private IUrlHelper _urlHelper = null!;
        private readonly MastheadProfileSwitcherModelResponseConverter _profileSwithcerConverter;
        private readonly ViewToStringRenderer _viewRenderer;

        public BreadcrumbResponseConverter(
            IActionContextAccessor actionContextAccessor,
            IUrlHelperFactory urlHelperFactory,
            MastheadProfileSwitcherModelResponseConverter profileSwitcherConverter,
            IconSourceConverter iconSourceConverter,
            ViewToStringRenderer viewRenderer)
        {
            // The URL helper is built once, from the accessor's action context at construction
            // time, so it is tied to the request active when this instance is created.
            _urlHelper = urlHelperFactory.GetUrlHelper(actionContextAccessor.ActionContext);
            _profileSwithcerConverter = profileSwitcherConverter;
            _viewRenderer = viewRenderer;
        }

        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(AlfaResponseClientModel respClientModel, BreadcrumbModel bc)
        {
            // ---------------------------------------------------------------
            // Render the breadcrumb view and add it to the HTML
            // ---------------------------------------------------------------

            var breadcrumbHtml = await _viewRenderer.RenderAsync("~/ControlViews/BreadcrumbView.cshtml", bc, partial: true);

            // This block's sourceid and the client model's ContainerId both use "breadcrumb_div",
            // which ties the step data to the element this HTML fills.
            var htmlBlock = new AlfaHtmlBlockClientModel
            {
                inserttype = "inner",
                sourceid = "breadcrumb_div",
                content = breadcrumbHtml
            };

            respClientModel.AddHtml(htmlBlock);

            // ---------------------------------------------------------------
            // Add a BreadcrumbClientModel carrying the step data
            // ---------------------------------------------------------------

            var breadcrumbClientModel = new BreadcrumbClientModel
            {
                ContainerId = "breadcrumb_div",
                Steps = bc.Steps?.Select(s => ConvertStep(s)).ToList(),
                IsRightToLeftCulture = bc.IsRightToLeftCulture
            };

            await Task.CompletedTask;
            // Exactly one item is yielded per call; if bc.Steps is null, Steps stays null rather
            // than becoming an empty list.
            yield return breadcrumbClientModel;
        }

        /// <summary>
        /// Copies each field as-is, passing UrlParam through as Url without building any URL from
        /// it.
        /// </summary>
        private static BreadcrumbStepClientModel ConvertStep(BreadcrumbStepModel s)
        {
            return new BreadcrumbStepClientModel
            {
                Id = s.Id,
                Title = s.Title,
                Url = s.UrlParam,
                Clickable = s.Clickable
            };
        }
    }
}
