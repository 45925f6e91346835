#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Razor;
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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/ControlViews/_ViewImports.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class ControlViews__ViewImports : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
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
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
