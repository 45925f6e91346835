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
    using System.Text;
    using System.Net;
    using System.Collections.Generic;
    using MibeNor.Model.Response;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Briritor/AlfaTelnetecView.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Briritor_AlfaTelnetecView : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<MibeNor.Model.Response.AlfaViewModel>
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
#nullable restore
#line 8 "TalleRia\Views\Briritor\AlfaTelnetecView.cshtml"
  
    string divId = Model == null ? "dummy" : Model.Id;

    string htmlString = "";
    static void PrintViewModel(AlfaViewModel aViewModel, StringBuilder sb)
    {
        sb.AppendLine("<ul>TELNETEC " + WebUtility.HtmlEncode(aViewModel.Caption) + " : " + WebUtility.HtmlEncode(aViewModel.Id) + Environment.NewLine);
        PrintControlList(aViewModel.Controls, sb);
        sb.AppendLine("</ul>" + Environment.NewLine);
    }

    static string ps(string capt, string str)
        => capt + @"=""" + (string.IsNullOrEmpty(str) ? "n/a" : WebUtility.HtmlEncode(str)) + @"""";

    static void PrintControl(AlfaControlModelBase ctrl, StringBuilder sb)
    {
        sb.AppendLine("<li>" + Environment.NewLine); sb.AppendLine(
                         $@"{ps("Name", ctrl.Name)}{(ctrl.NotImplemented ? "*" : "")}; " +
                         $@"{ps("Caption", ctrl.Caption)}; " +
                         $@"{ps("Type", ctrl.BriritorType)}; " +
                         $@"{ps("Subtype", ctrl.BriritorSubType)}; " +
                         $@"{ps("Data", ctrl.Data)}; " +
                         $@"{ps("Dock", ctrl.Rectangle.Dock.ToString())}; " +
                         $@"{ps("Rect", ctrl.Rectangle.ToString())}" +
                         $@"{ps("Model Type", ctrl.GetType().ToString())}"
                         + Environment.NewLine);
        if (ctrl is ContainerControlModel c && c.Controls.Count > 0)
        {
            sb.AppendLine("<ul>" + Environment.NewLine);
            PrintControlList(c.Controls, sb);
            sb.AppendLine("</ul>" + Environment.NewLine);
        }
        sb.AppendLine("</li>" + Environment.NewLine);
        if (ctrl is PresentationExplorerModel p && p.RightViewHost != null)
            PrintViewModel(p.RightViewHost.ViewModel, sb);
    }

    static void PrintControlList(List<AlfaControlModelBase> controls, StringBuilder sb)
    {
        foreach (var ctrl in controls)
            PrintControl(ctrl, sb);
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("<div");
            BeginWriteAttribute("id", " id=\"", 259, "\"", 267, 1);
#nullable restore
#line 61 "TalleRia\Views\Briritor\AlfaTelnetecView.cshtml"
WriteAttributeValue("", 264, divId, 264, 3, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 63 "TalleRia\Views\Briritor\AlfaTelnetecView.cshtml"
     
        var sb = new StringBuilder();
        if (Model != null)
            PrintViewModel(Model, sb);
        htmlString = sb.ToString();

#line default
#line hidden
#nullable disable
            WriteLiteral("    }\r\n    ");
#nullable restore
#line 67 "TalleRia\Views\Briritor\AlfaTelnetecView.cshtml"
Write(Html.Raw(htmlString));

#line default
#line hidden
#nullable disable
            WriteLiteral(";\r\n</div>\r\n");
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
        public IHtmlHelper<MibeNor.Model.Response.AlfaViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
