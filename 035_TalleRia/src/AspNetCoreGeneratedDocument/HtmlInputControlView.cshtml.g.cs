#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using System.Text.Encodings.Web;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
#line 1 "/_/TalleRia/ControlViews/HtmlInputControlView.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/ControlViews/HtmlInputControlView.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class ControlViews_HtmlInputControlView : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<MibeNor.Model.Response.HtmlInputControlModel>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#line 3 "/_/TalleRia/ControlViews/HtmlInputControlView.cshtml"
 
    var model = Model;
    var tooltipIconId = Model.Id + "_icon";
    var spacing = "";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 12 "/_/TalleRia/ControlViews/HtmlInputControlView.cshtml"
 if (!model.Invisible)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div>\r\n        <div class=\"alfa-control-label\">\r\n            <span>");
#nullable restore
#line 15 "/_/TalleRia/ControlViews/HtmlInputControlView.cshtml"
              Write(Model.Caption);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n            <div class=\"alfa-htmlinput-caption\">\r\n");
#nullable restore
#line 17 "/_/TalleRia/ControlViews/HtmlInputControlView.cshtml"
                 if (!string.IsNullOrWhiteSpace(Model.Tooltip))
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <i");
            BeginWriteAttribute("id", " id=\"", 945, "\"", 957, 1);
#nullable restore
#line 19 "/_/TalleRia/ControlViews/HtmlInputControlView.cshtml"
WriteAttributeValue("", 950, tooltipIconId, 950, 7, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"dx-icon alfa-icon-tooltip\"></i>\r\n");
#nullable restore
#line 20 "/_/TalleRia/ControlViews/HtmlInputControlView.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n        </div>\r\n        <div");
            BeginWriteAttribute("class", " class=\"", 1066, "\"", 1106, 1);
#nullable restore
#line 22 "/_/TalleRia/ControlViews/HtmlInputControlView.cshtml"
WriteAttributeValue("", 1074, spacing, 1074, 32, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("style", " style=\"", 1107, "\"", 1130, 1);
#nullable restore
#line 22 "/_/TalleRia/ControlViews/HtmlInputControlView.cshtml"
WriteAttributeValue("", 1115, Model.StylesStr, 1115, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("id", " id=\"", 1131, "\"", 1144, 1);
#nullable restore
#line 22 "/_/TalleRia/ControlViews/HtmlInputControlView.cshtml"
WriteAttributeValue("", 1136, Model.Id, 1136, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 22 "/_/TalleRia/ControlViews/HtmlInputControlView.cshtml"
                                                                  Write(Html.Raw(Model.HtmlContent));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n    </div>\r\n");
#nullable restore
#line 24 "/_/TalleRia/ControlViews/HtmlInputControlView.cshtml"
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public TalleRia.Support.ControlStylesHelper ccHelper { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<MibeNor.Model.Response.HtmlInputControlModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
