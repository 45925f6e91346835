#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;

    internal sealed partial class Views_Shared__Layout : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<TalleRia.Models.LayoutDataModel>
    {
        /// <summary>
        /// Each attribute value is an HtmlString, so it is written out as it stands, without HTML
        /// encoding, inside double quotes. Being static and readonly, one instance serves every
        /// render of this layout.
        /// </summary>
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("rel", new Microsoft.AspNetCore.Html.HtmlString("stylesheet"), Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("rel", new Microsoft.AspNetCore.Html.HtmlString("shortcut icon"), Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", new Microsoft.AspNetCore.Html.HtmlString("image/x-icon"), Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("rel", new Microsoft.AspNetCore.Html.HtmlString("icon"), Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_4 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", new Microsoft.AspNetCore.Html.HtmlString("image/ico"), Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// A type of "module" makes the browser load the script as an ES module, which is deferred
        /// and runs in strict mode.
        /// </summary>
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_5 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", new Microsoft.AspNetCore.Html.HtmlString("module"), Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_6 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("role", new Microsoft.AspNetCore.Html.HtmlString("application"), Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// This is an instance field rather than a static one, so each page instance gets its own
        /// runner to execute its tag helpers.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// The private setter means only the view activator assigns this property, before
        /// rendering; page code reads it and never replaces it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public TalleRia.Support.IControllersAndActionsNamesProvider controllersAndActionsNamesProvider { get; private set; }
        /// <summary>
        /// Reading Value on an IOptions wrapper returns the options bound for the application, not
        /// options for a single request.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.Extensions.Options.IOptions<MibeNor.Model.Configuration.BriritorRuntimeOptions> rtOptions { get; private set; }
        /// <summary>
        /// The options shared by all requests; the layout takes its page's nonce from ViewData.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.Extensions.Options.IOptions<TalleRia.Support.ContentSecurityPolicyOptions> nonceOptions { get; private set; }
        /// <summary>
        /// This is read through IOptions like the other settings, so the same values apply on every
        /// render.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.Extensions.Options.IOptions<TalleRia.Models.AppInsightsSettings> AppInsightsOptions { get; private set; }
        /// <summary>
        /// The properties from here on are the standard helpers every Razor view gets: model
        /// expressions, URL generation, view components, JSON serialization and the HTML helper
        /// typed on LayoutDataModel.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<TalleRia.Models.LayoutDataModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
