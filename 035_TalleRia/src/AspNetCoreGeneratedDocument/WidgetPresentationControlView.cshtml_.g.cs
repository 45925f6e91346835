#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Razor;
#nullable restore
#line 1 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
using System.Web;

#line default
#line hidden
#nullable disable
#nullable restore
#line 1 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
using MibeNor.Configuration;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
using MibeNor.Model.Response;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
using TalleRia.Support;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
using TalleRia.PresentationResponseConverters;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
using TalleRia.Factories;

#line default
#line hidden
#nullable disable
#nullable restore
#line 1 "TalleRia\Views\ControlViews\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using System.Text.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using System.Threading.Tasks;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "TalleRia\Views\ControlViews\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "TalleRia\Views\ControlViews\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using System.Text.Encodings.Web;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using System.Web;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using MibeNor.Model.Response;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using MibeNor.Model.Response.AlfaControlModels;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "TalleRia\Views\ControlViews\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using TalleRia.Support;

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "TalleRia\Views\ControlViews\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using DevExtreme.AspNet.Mvc;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using DevExtreme.AspNet.Data.ResponseModel;

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using DevExtreme.AspNet.Data;

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using Microsoft.AspNetCore.Cors;

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using Microsoft.Extensions.Primitives;

#line default
#line hidden
#nullable disable
#nullable restore
#line 19 "TalleRia\Views\ControlViews\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using Microsoft.Extensions.Primitives;

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using MibeNor.Model.Response;

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using MibeNor.Model.Response.AlfaControlModels;

#line default
#line hidden
#nullable disable
#nullable restore
#line 23 "TalleRia\Views\ControlViews\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "TalleRia\Views\ControlViews\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 25 "TalleRia\Views\ControlViews\_ViewImports.cshtml"
using Microsoft.Extensions.Primitives;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/ControlViews/WidgetPresentationControlView.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class ControlViews_WidgetPresentationControlView : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget.WidgetPresentationControlModel>
    {
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 9 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
  
    WidgetPresentationControlModel? lModel = Model;
    if (lModel == null)
    {
        throw new InvalidOperationException("Model cannot be null");
    }

    string styleString = exactCotnrolStyleConverter.CreateStyleString(lModel.Style);
    string positionStyleString = ccHelper.CreateStyleString(lModel.Rectangle, new());
    compositionState.SetNewMode((ElementsPositioningTypes)"absolute");
    string markerSizeStr = lModel.MarkerSize.ToString(System.Globalization.CultureInfo.InvariantCulture);
    string markerColor = lModel.MarkerColor;
    string markerOpacityStr = lModel.MarkerOpacity.ToString(System.Globalization.CultureInfo.InvariantCulture);

    string[] drillDownMarkerClasses = new string[] { "mark_top_left", "mark_top_right", "mark_bottom_left", "mark_bottom_right" };

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div");
            BeginWriteAttribute("id", " id=\"", 1730, "\"", 1745, 1);
#nullable restore
#line 26 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
WriteAttributeValue("", 1735, lModel.Id, 1735, 10, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("style", " style=\"", 1746, "\"", 1814, 4);
            WriteAttributeValue("", 1754, "overflow:hidden;", 1754, 16, true);
#nullable restore
#line 26 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
WriteAttributeValue("", 1770, Html.Raw(styleString), 1770, 21, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1791, ";", 1791, 1, true);
#nullable restore
#line 26 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
WriteAttributeValue("", 1792, Html.Raw(positionStyleString), 1792, 22, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 27 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
     foreach (AlfaControlModelBase controlModel in lModel.Controls ?? [])
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
           await Html.RenderPartialAsync(viewNameFactory.GetControlViewName(controlModel), controlModel);

#line default
#line hidden
#nullable disable
#nullable restore
#line 30 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("    <svg");
            BeginWriteAttribute("xmlns", " xmlns=\"", 2043, "\"", 2067, 1);
#nullable restore
#line 31 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
WriteAttributeValue("", 2051, "http://www.w3.org/2000/svg", 2051, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" class=""svg_selector"" width=""0"" height=""0"" style=""display:none"">
");
#nullable restore
#line 32 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
     foreach (string markerClass in drillDownMarkerClasses)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <rect x=\"0\" y=\"0\"");
            BeginWriteAttribute("width", " width=\"", 1569, "\"", 1591, 1);
#nullable restore
#line 34 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
WriteAttributeValue("", 1577, markerSizeStr, 1577, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("height", " height=\"", 1592, "\"", 1615, 1);
#nullable restore
#line 34 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
WriteAttributeValue("", 1601, markerSizeStr, 1601, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" stroke-width=\"0\"");
            BeginWriteAttribute("fill", " fill=\"", 1633, "\"", 1652, 1);
#nullable restore
#line 34 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
WriteAttributeValue("", 1640, markerColor, 1640, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("opacity", " opacity=\"", 1653, "\"", 1680, 1);
#nullable restore
#line 34 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
WriteAttributeValue("", 1663, markerOpacityStr, 1663, 17, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("class", " class=\"", 1681, "\"", 1701, 1);
#nullable restore
#line 34 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
WriteAttributeValue("", 1689, markerClass, 1689, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></rect>\r\n");
#nullable restore
#line 35 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("    </svg>\r\n</div>\r\n");
#nullable restore
#line 38 "TalleRia\ControlViews\WidgetPresentationControlView.cshtml"
compositionState.RestorePreviousMode();

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public TalleRia.PresentationResponseConverters.ExactControlStyleConverter exactCotnrolStyleConverter { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public TalleRia.Support.ViewCompositionState compositionState { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public TalleRia.Factories.ControlViewNameFactory viewNameFactory { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public MibeNor.Configuration.IClientMediaUnitProvider unitProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public TalleRia.Support.ControlStylesHelper ccHelper { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget.WidgetPresentationControlModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
