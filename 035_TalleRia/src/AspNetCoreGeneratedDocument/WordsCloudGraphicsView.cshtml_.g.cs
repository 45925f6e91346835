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
#line 1 "TalleRia\ControlViews\WordsCloudGraphicsView.cshtml"
using System.Web;

#line default
#line hidden
#nullable disable
#nullable restore
#line 1 "TalleRia\ControlViews\WordsCloudGraphicsView.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "TalleRia\ControlViews\WordsCloudGraphicsView.cshtml"
using MibeNor.Configuration;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "TalleRia\ControlViews\WordsCloudGraphicsView.cshtml"
using MibeNor.Model.Response;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "TalleRia\ControlViews\WordsCloudGraphicsView.cshtml"
using TalleRia.Support;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "TalleRia\ControlViews\WordsCloudGraphicsView.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "TalleRia\ControlViews\WordsCloudGraphicsView.cshtml"
using System.Security.Policy;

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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/ControlViews/WordsCloudGraphicsView.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class ControlViews_WordsCloudGraphicsView : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<MibeNor.Model.Response.WordsCloudGraphicsModel>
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
#line 9 "TalleRia\ControlViews\WordsCloudGraphicsView.cshtml"
  
    if (Model is null)
    {
        throw new InvalidOperationException("Model cannot be null");
    }

    WordsCloudGraphicsModel lModel = Model;
    if (lModel.ControlData is null)
    {
        throw new InvalidOperationException("Control Data cannot be null");
    }

    if (lModel.SvgContainerRectangle is null)
    {
        throw new InvalidOperationException("SVG Container Rectangle cannot be null");
    }
    WordsCloudGraphicsControlDataModel lControl = lModel.ControlData;
    string cssString = ccHelper.CreateStyleString(lModel.SvgContainerRectangle, lModel.Styles);

#line default
#line hidden
#nullable disable
            WriteLiteral("<div");
            BeginWriteAttribute("id", " id=\"", 670, "\"", 693, 1);
#nullable restore
#line 27 "TalleRia\ControlViews\WordsCloudGraphicsView.cshtml"
WriteAttributeValue("", 675, lControl.MainDiv, 675, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"presentation-control-container pf-div\"");
            BeginWriteAttribute("style", " style=\"", 740, "\"", 791, 2);
#nullable restore
#line 27 "TalleRia\ControlViews\WordsCloudGraphicsView.cshtml"
WriteAttributeValue("", 748, Html.Raw(cssString), 748, 19, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 767, ";height:100%;width:100%;", 767, 24, true);
            EndWriteAttribute();
            WriteLiteral(" tabindex=\"0\">\r\n    ");
#nullable restore
#line 28 "TalleRia\ControlViews\WordsCloudGraphicsView.cshtml"
Write(Html.Raw(lModel.HtmlContent));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n</div>\r\n");
        }
        #pragma warning restore 1998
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
        public IHtmlHelper<MibeNor.Model.Response.WordsCloudGraphicsModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
