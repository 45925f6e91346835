/*
 * Renders a presentation object's viewer toolbar as a div holding an optional record-info span and
 * a ul of image buttons. Every button's onclick calls a method on a client-side script object
 * whose global name is varName ("dg_" plus the object id), and AddEmbededScripts emits the script
 * that creates that object. Paging buttons appear only when PageInfo is non-empty. Zoom, legend,
 * print and export each depend on their own flag, and a toggle-expand button is always added last.
 * The flag properties must be set before CreateContent runs, because they are read only while the
 * markup is built.
 */
using System;
using System.Text;

using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace TelbeVo
{
    /// <summary>
    /// Exposes its script object name through JsVarName so other code can emit calls against the
    /// same client instance.
    /// </summary>
    public class POTool : GenericControl
    {
        public const string NavImageName = "Navigate";

        /// <summary>
        /// Set once in the constructor and reused as the element ID, the var_name attribute and the
        /// script global, so all three always match.
        /// </summary>
        private string varName = "";
        private string poId = "";
        private string mainDiv = "";
        private bool bHasExport = false;
        private AlfaPresentationObject presObj = null;
        /// <summary>
        /// Defaults: zoom and legend on, print and export off, and every paging direction enabled.
        /// </summary>
        private bool bHasZoom = true;
        private bool bHasPrint = false;
        private bool bHasLegend = true;
        /// <summary>
        /// Non-empty text switches on both the record-info span and the four paging buttons in
        /// CreateContent.
        /// </summary>
        private string pageInfo = "";
        private bool bPageNext = true;
        private bool bPagePrev = true;
        private bool bPageTop = true;
        private bool bPageBottom = true;

        public POTool(IContentProvider anOwner, AlfaPresentationObject aPresObj, string aMainDiv)
            : base(anOwner, "div")
        {
            presObj = aPresObj;
            varName = "dg_" + presObj.Id;
            poId = presObj.Id;
            mainDiv = aMainDiv;

            ClassName = "po_tool_div jsobj";
            Attributes["var_name"] = varName;
            this.ID = varName;
        }

        public bool HasExport
        {
            get { return bHasExport; }
            set { bHasExport = value; }
        }

        public string PageInfo
        {
            get { return pageInfo; }
            set { pageInfo = value; }
        }

        public bool PageNext
        {
            get { return bPageNext; }
            set { bPageNext = value; }
        }

        public bool PagePrevious
        {
            get { return bPagePrev; }
            set { bPagePrev = value; }
        }

        public bool PageTop
        {
            get { return bPageTop; }
            set { bPageTop = value; }
        }

        public bool PageBottom
        {
            get { return bPageBottom; }
            set { bPageBottom = value; }
        }

        public bool HasZoom
        {
            get { return bHasZoom; }
            set { bHasZoom = value; }
        }

        public bool HasPrint
        {
            get {return bHasPrint;}
            set { bHasPrint = value; }
        }

        public bool HasLegend
        {
            get {return bHasLegend;}
            set { bHasLegend = value; }
        }

        public string JsVarName
        {
            get {return varName;}
        }

        public static string GetToggleExpandIcon(bool bExpanded)
        {
            // Expanded state maps to the "collapse" icon and collapsed state to the "expand" icon,
            // so the icon shows the action the next click will take.
            return AlfaRunTimeEnv.GetGalleryIconFullPath(bExpanded ? "POToolMenuCollapse" : "POToolMenuExpand",  AlfaIconType.Small);
        }

        public static string GetGlobalScript()
        {
            // Emits prototype members (the name poToolEpxanded is used as spelled) so client
            // script can swap between the two toggle icon paths without asking the server.
            string sRes = "View.prototype.poToolEpxanded = '" + POTool.GetToggleExpandIcon(true) + "';"
                + System.Environment.NewLine
                + "View.prototype.poToolCollapsed = '" + POTool.GetToggleExpandIcon(false) + "';";
                
            return sRes;
        }

        protected void AddEmbededScripts()
        {
            // The current culture is cloned, switched to invariant while the script is built, and
            // restored in the finally block even if translation or AddContentObject throws.
            System.Globalization.CultureInfo oldCI = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

                StringBuilder scripts = new StringBuilder();


                string script = "";
                // With presObj.Id "42" and mainDiv "main", this produces dg_42 = new
                // POTool("dg_42", "42", "main"); because {0} is used twice.
                script = String.Format("{0} = new POTool(\"{0}\", \"{1}\", \"{2}\");", varName, poId, mainDiv);
                scripts.AppendLine(script);

                scripts.AppendLine(varName + ".colTitle = \"" + Tr.Translate("Collapse") + "\";");
                scripts.AppendLine(varName + ".expTitle = \"" + Tr.Translate("Expand") + "\";");

                // An included view starts by calling ToggleExpand. Any other view only sets the
                // collapse button's title on start.
                if (presObj.IsIncludedView)
                    scripts.AppendLine(varName + ".ToggleExpand();");
                else
                    scripts.AppendLine(varName + ".SetCollapseButtonTitleOnStart();");

                owner.AddContentObject("", null, scripts.ToString());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = oldCI;
            }
        }

        public override void CreateContent(bool bInsertScript)
        {
            // The script is registered before any markup is created, so it comes first whenever
            // bInsertScript is true.
            if (bInsertScript)
                AddEmbededScripts();


            GenericControl div = CreateControl("div");
            div.AddClass("mgrip_div");

            // The span's text passes through CleanInvalidXmlChars, and a clear div is appended
            // after it so the toolbar list starts on its own line.
            if (pageInfo != null && pageInfo.Length > 0)
            {
                GenericControl recordInfo = CreateControl("span");
                recordInfo.ClassName = "po_tool_rec";
                recordInfo.InnerText = pageInfo.CleanInvalidXmlChars();

                Controls.Add(GenericControl.CreateClearDiv());
            }


            GenericControl toolbar = CreateControl("ul");
            toolbar.ClassName = "po_tool";

            GenericControl li = null;
            GenericControl btn = null;
            GenericControl img = null;
            // The client Page method gets a code: -2 first page, -1 previous, 1 next, -3 last.
            if (pageInfo != null && pageInfo.Length > 0)
            {
                li = toolbar.CreateControl("li");
                li.Attributes["title"] = Tr.Translate("First Page");

                btn = li.CreateControl("button");

                img = btn.CreateControl("img");
                img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pagetop.gif");
                btn.Attributes["onclick"] = varName + ".Page(-2);";
                // An empty disabled attribute is enough, because HTML treats the attribute's
                // presence as disabling.
                if (!bPageTop)
                    btn.Attributes["disabled"] = "";


                li = toolbar.CreateControl("li");
                li.Attributes["title"] = Tr.Translate("Previous Page");

                btn = li.CreateControl("button");

                img = btn.CreateControl("img");
                img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pageback.gif");
                btn.Attributes["onclick"] = varName + ".Page(-1);";
                if (!bPagePrev)
                    btn.Attributes["disabled"] = "";


                li = toolbar.CreateControl("li");
                li.Attributes["title"] = Tr.Translate("Next Page");

                btn = li.CreateControl("button");

                img = btn.CreateControl("img");
                img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pagenext.gif");
                btn.Attributes["onclick"] = varName + ".Page(1);";
                if (!bPageNext)
                    btn.Attributes["disabled"] = "";

                li = toolbar.CreateControl("li");
                li.Attributes["title"] = Tr.Translate("Last Page");

                btn = li.CreateControl("button");

                img = btn.CreateControl("img");
                img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pagebottom.gif");
                btn.Attributes["onclick"] = varName + ".Page(-3);";
                if (!bPageBottom)
                    btn.Attributes["disabled"] = "";

            }

            // All four zoom buttons (fit, original size, zoom out, zoom in) are added together
            // under one flag.
            if (bHasZoom)
            {
                li = toolbar.CreateControl("li");
                li.Attributes["title"] = Tr.Translate("Fit to window");

                btn = li.CreateControl("button");

                img = btn.CreateControl("img");
                img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("fitwindow_16.png");
                btn.Attributes["onclick"] = varName + ".Fit2Window();";

                li = toolbar.CreateControl("li");
                li.Attributes["title"] = Tr.Translate("Original size");

                btn = li.CreateControl("button");

                img = btn.CreateControl("img");
                img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("100_percent_16.png");
                btn.Attributes["onclick"] = varName + ".OriginalSize();";

                li = toolbar.CreateControl("li");
                li.Attributes["title"] = Tr.Translate("Zoom Out");

                btn = li.CreateControl("button");

                img = btn.CreateControl("img");
                img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("zoomout_16.png");
                btn.Attributes["onclick"] = varName + ".ZoomOut();";

                li = toolbar.CreateControl("li");
                li.Attributes["title"] = Tr.Translate("Zoom In");

                btn = li.CreateControl("button");

                img = btn.CreateControl("img");
                img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("zoomin_16.png");
                btn.Attributes["onclick"] = varName + ".ZoomIn();";
            }

            // A null Legend still shows the button. The button is hidden only when HasLegend is
            // false or a legend exists and reports IsEmpty.
            if (bHasLegend && (presObj.Legend == null || !presObj.Legend.IsEmpty))
            {

                li = toolbar.CreateControl("li");
                li.Attributes["title"] = Tr.Translate("Legend");

                btn = li.CreateControl("button");

                img = btn.CreateControl("img");
                img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("legend_16.png");
                btn.Attributes["onclick"] = varName + ".ShowLegend();";
            }

            if (bHasPrint)
            {
                li = toolbar.CreateControl("li");
                li.Attributes["title"] = Tr.Translate("Print");

                btn = li.CreateControl("button");

                img = btn.CreateControl("img");
                img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("print_16.png");
                btn.Attributes["onclick"] = varName + ".Print();";

            }

            if (bHasExport)
            {
                li = toolbar.CreateControl("li");
                li.Attributes["title"] = Tr.Translate("Export");

                btn = li.CreateControl("button");

                img = btn.CreateControl("img");
                img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("export_16.png");
                btn.Attributes["onclick"] = varName + ".Export();";
            }

            li = toolbar.CreateControl("li");

            btn = li.CreateControl("button");

            // Fixed to true, so the button always renders with exp="true" and the collapse icon.
            // Any collapsed state comes from the client-side ToggleExpand call.
            bool bExpanded = true;

            btn.AddClass("pot_txc");
            if (bExpanded)
                btn.Attributes["exp"] = "true";

            GenericControl icoimg = btn.CreateControl("img");
            icoimg.Attributes["src"] = POTool.GetToggleExpandIcon(bExpanded);

            // This is the only button with no flag, so it is present in every rendering.
            btn.Attributes["onclick"] = varName + ".ToggleExpand();";
        }
    }
}
