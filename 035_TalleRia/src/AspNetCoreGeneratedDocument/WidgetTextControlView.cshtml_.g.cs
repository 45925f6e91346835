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
#line 1 "TalleRia\ControlViews\WidgetTextControlView.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "TalleRia\ControlViews\WidgetTextControlView.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "TalleRia\ControlViews\WidgetTextControlView.cshtml"
using System.Web;

#line default
#line hidden
#nullable disable
#nullable restore
#line 1 "TalleRia\ControlViews\WidgetTextControlView.cshtml"
using MibeNor.Configuration;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "TalleRia\ControlViews\WidgetTextControlView.cshtml"
using MibeNor.Model.Response;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "TalleRia\ControlViews\WidgetTextControlView.cshtml"
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "TalleRia\ControlViews\WidgetTextControlView.cshtml"
using TalleRia.Support;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "TalleRia\ControlViews\WidgetTextControlView.cshtml"
using TalleRia.PresentationResponseConverters;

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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/ControlViews/WidgetTextControlView.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class ControlViews_WidgetTextControlView : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget.WidgetTextControlModel>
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
#line 9 "TalleRia\ControlViews\WidgetTextControlView.cshtml"
  
    WidgetTextControlModel? lModel = Model;
    if (lModel == null)
    {
        throw new InvalidOperationException("Model cannot be null");
    }

    string styleString = exactCotnrolStyleConverter.CreateStyleString(lModel.Style, true);
    string positionStyleString = ccHelper.CreateStyleString(lModel.Rectangle, new());
    string? mainDivClass = lModel.IsInteractive ? "widget_active" : null;
    string? mainDivTooltip = lModel.IsInteractive ? lModel.Tooltip : null;

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<span");
            BeginWriteAttribute("id", " id=\"", 938, "\"", 963, 1);
#nullable restore
#line 17 "TalleRia\ControlViews\WidgetTextControlView.cshtml"
WriteAttributeValue("", 943, lModel.Id, 943, 20, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("class", " class=\"", 964, "\"", 1013, 3);
            WriteAttributeValue("", 972, "static_text", 972, 11, true);
            WriteAttributeValue(" ", 983, "widget-text", 984, 12, true);
#nullable restore
#line 17 "TalleRia\ControlViews\WidgetTextControlView.cshtml"
WriteAttributeValue(" ", 995, mainDivClass, 996, 17, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 1014, "\"", 1028, 1);
#nullable restore
#line 17 "TalleRia\ControlViews\WidgetTextControlView.cshtml"
WriteAttributeValue("", 1022, mainDivTooltip, 1022, 6, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("style", " style=\"", 1029, "\"", 1081, 3);
#nullable restore
#line 17 "TalleRia\ControlViews\WidgetTextControlView.cshtml"
WriteAttributeValue("", 1037, Html.Raw(styleString), 1037, 21, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1058, ";", 1058, 1, true);
#nullable restore
#line 17 "TalleRia\ControlViews\WidgetTextControlView.cshtml"
WriteAttributeValue("", 1059, Html.Raw(positionStyleString), 1059, 22, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 18 "TalleRia\ControlViews\WidgetTextControlView.cshtml"
                                                                                                                                                                   Write(lModel.Text);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public TalleRia.PresentationResponseConverters.ExactControlStyleConverter exactCotnrolStyleConverter { get; private set; }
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
        public IHtmlHelper<MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget.WidgetTextControlModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
