/*
 * Renders the HTML shell of a diagram designer dialog from a DiagramDesignerDialogModel. It first
 * checks that the model and its DesignerModel exist, then sizes the outer container from the
 * client window height held in the injected composition state. It then writes nested divs for the
 * header, the toolbars, the toolbox, the overview and the canvas. Each div's id comes from the
 * designer model, so client script can find these elements and attach widgets to them.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #nullable restore
    using System;

    #nullable disable
    #nullable restore
    using System.Threading.Tasks;

    #nullable disable
    #nullable restore
    using DevExtreme.AspNet.Mvc;

    #nullable disable
    #nullable restore
    using Microsoft.AspNetCore.Html;

    #nullable disable
    #nullable restore
    using Microsoft.AspNetCore.Mvc;

    #nullable disable
    #nullable restore
    using Microsoft.AspNetCore.Mvc.Rendering;

    #nullable disable
    #nullable restore
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    #nullable disable
    #nullable restore

    #nullable disable
    #nullable restore
    using MibeNor.Model.Request;

    #nullable disable
    #nullable restore
    using MibeNor.Model.Response.AlfaControlModels.Diagram;

    #nullable disable
    #nullable restore
    using TalleRia.Support;

    #nullable disable
    #nullable restore
    using MibeNor.Configuration;

    #nullable disable
    #nullable restore

    #nullable disable
    #nullable restore
    using MibeNor.Model.Response;

    #nullable disable
    #nullable restore
    using MibeNor.Model.Response.AlfaControlModels;

    #nullable disable
    #nullable restore
    using Microsoft.AspNetCore.Mvc.Routing;

    #nullable disable
    /// <summary>
    /// This attribute ties the class to the view path
    /// "/ControlViews/DiagramDesignerDialogView.cshtml", which is how the view engine resolves the
    /// page by that name.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/ControlViews/DiagramDesignerDialogView.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class ControlViews_DiagramDesignerDialogView : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<MibeNor.Model.Response.DiagramDesignerDialogModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// All markup is written in order to the page output without awaiting anything. The
        /// injected properties declared below must already be set when this runs.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
      
    // The check runs before any element is written. A null model or designer model throws
    // InvalidOperationException, so the render fails instead of emitting divs with empty ids.
    if (Model == null || Model.DesignerModel == null)
    {
        throw new InvalidOperationException("Dialog model and Diagram Designer model cannot be null.");
    }
    var controlModel = Model.DesignerModel;
    var id = controlModel.Id;

    // ClientMedia or Window may be missing. In that case the null-conditional chain yields null
    // and the height stays at the default of 800.
    var clientWindow = compositionState.ClientMedia?.Window;
    int contentHeight = 800;
    if (clientWindow != null)
    {
        // The height follows the browser window, for example an inner height of 950 gives 950 -
        // 150 = 800.
        contentHeight = clientWindow.InnerHeight - 150;
    }

#nullable disable
            WriteLiteral("<div");
            // Each attribute is assembled from its pieces. A piece flagged false is HTML-encoded
            // before it is written, while a piece flagged true is written as a literal.
            BeginWriteAttribute("id", " id=\"", 773, "\"", 795, 1);
#nullable restore
WriteAttributeValue("", 778, controlModel.Id, 778, 17, false);

#nullable disable
            EndWriteAttribute();
            // The style value joins three pieces around the computed height. With contentHeight
            // 800 it becomes "position:relative;width:100%;height:800px;background-color:gray;".
            BeginWriteAttribute("style", " style=\"", 796, "\"", 874, 3);
            WriteAttributeValue("", 804, "position:relative;width:100%;height:", 804, 36, true);
#nullable restore
WriteAttributeValue("", 840, contentHeight, 840, 9, false);

#nullable disable
            WriteAttributeValue("", 849, "px;background-color:gray;", 849, 25, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n    <div");
            BeginWriteAttribute("id", " id=\"", 886, "\"", 919, 1);
#nullable restore
// This empty div only carries the context menu id, so a menu can be attached to it later by that
// id.
WriteAttributeValue("", 891, controlModel.ContextMenuId, 891, 28, false);

#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n    <div class=\"dd-top\">\r\n        <div class=\"dd-header-row\">\r\n            <div>\r\n                <span class=\"dd-caption\">");
#nullable restore
                                    // Write HTML-encodes the caption string, so markup characters
                                    // in DiagramCaption appear as text.
                                    Write(controlModel.DiagramCaption);

#nullable disable
            WriteLiteral("</span>\r\n            </div>\r\n            <div>\r\n                <span class=\"dd-lastUpdate\">");
#nullable restore
                                       Write(controlModel.LastUpdateText);

#nullable disable
            WriteLiteral("</span>\r\n            </div>\r\n        </div>\r\n        <div class=\"dd-toolbar\">\r\n            <div");
            BeginWriteAttribute("id", " id=\"", 1297, "\"", 1334, 1);
#nullable restore
WriteAttributeValue("", 1302, controlModel.ActionToolbarId, 1302, 32, false);

#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            </div>\r\n        </div>\r\n        <div class=\"dd-toolbar-right\">\r\n            <div");
            // The right-hand toolbar id is ActionToolbarId with "_right" appended. For example,
            // "tb1" yields "tb1" on the left and "tb1_right" on the right, so the two stay
            // distinct while sharing a base.
            BeginWriteAttribute("id", " id=\"", 1430, "\"", 1473, 2);
#nullable restore
WriteAttributeValue("", 1435, controlModel.ActionToolbarId, 1435, 32, false);

#nullable disable
            WriteAttributeValue("", 1467, "_right", 1467, 6, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n            </div>\r\n        </div>\r\n    </div>\r\n    <div class=\"dd-left\">\r\n        <div");
            BeginWriteAttribute("id", " id=\"", 1564, "\"", 1595, 1);
#nullable restore
WriteAttributeValue("", 1569, controlModel.ToolboxId, 1569, 26, false);

#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n        </div>\r\n    </div>\r\n    <div class=\"dd-content\">\r\n        <div");
            // The overview wrapper gets "cont_" prepended to OverviewId, and the inner div below
            // gets the bare OverviewId. Code can therefore show or hide the wrapper, which starts
            // with display:none, separately from the overview content.
            BeginWriteAttribute("id", " id=\"", 1669, "\"", 1706, 2);
            WriteAttributeValue("", 1674, "cont_", 1674, 5, true);
#nullable restore
WriteAttributeValue("", 1679, controlModel.OverviewId, 1679, 27, false);

#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"dd-overview-container\" style=\"display:none\">\r\n            <div class=\"dd-overview-header\">");
#nullable restore
                                        Write(controlModel.OverviewCaption);

#nullable disable
            WriteLiteral("</div>\r\n            <div");
            BeginWriteAttribute("id", " id=\"", 1859, "\"", 1889, 1);
#nullable restore
WriteAttributeValue("", 1864, controlModel.OverviewId, 1864, 25, false);

#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n        </div>\r\n        <div");
            BeginWriteAttribute("id", " id=\"", 1927, "\"", 1958, 1);
#nullable restore
// The canvas is absolutely positioned to fill dd-content on all four sides, and overflow:auto
// makes it scroll when the diagram is larger than the visible area.
WriteAttributeValue("", 1932, controlModel.ContainerId, 1932, 26, false);

#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"dd-content-canvas\" style=\"position:absolute; left:0px; top: 0px; right:0px; bottom: 0px; overflow: auto;\"></div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// compositionState is the only injected service that ExecuteAsync reads. It provides
        /// ClientMedia, which drives the container height.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public TalleRia.Support.ViewCompositionState compositionState { get; private set; }

        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public TalleRia.Support.ControlStylesHelper ccHelper { get; private set; }

        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public MibeNor.Configuration.IClientMediaUnitProvider unitProvider { get; private set; }

        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }

        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }

        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }

        #nullable disable
        #nullable restore
        /// <summary>
        /// Html is typed to the same DiagramDesignerDialogModel as the page, so expression-based
        /// helpers bind against this model.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<MibeNor.Model.Response.DiagramDesignerDialogModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
