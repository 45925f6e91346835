/*
 * Builds the toolbar div for one presentation object. It holds a grip div, optional page-info
 * text, and a list of buttons for paging, zooming, legend, printing and export, ending with an
 * expand/collapse toggle. The JavaScript variable "dg_" plus the object id is used as the element
 * ID, the var_name attribute and the target of every button's onclick. The scripts registered
 * through the owner create and set up that variable. Callers set the flags through the properties
 * before calling CreateContent. Each call appends children and, when asked, registers scripts
 * again, so a second call duplicates both.
 */
using System;
using System.Collections.Generic;
using QuanoLix;

namespace PrideRen.LegacyHTML
{
    public class POTool : GenericControl
    {
        AlfaPresentationObject presObj;
        string varName = "";
        string poId = "";
        string mainDiv = "";
        bool bHasZoom = true;
        bool bHasPrint = false;
        bool bHasLegend = true;
        bool bPageNext = true;
        bool bPagePrev = true;
        bool bPageTop = true;
        bool bPageBottom = true;
        string pageInfo = "";
        public const string NavImageName = "Navigate";

        public POTool( ContentProvider anOwner, AlfaPresentationObject aPresObj, string aMainDiv ) : base(anOwner, "div")
        {

            presObj = aPresObj;
            // For an object id "42" the variable, the element ID and the var_name attribute all
            // become "dg_42".
            varName = "dg_" + presObj.Id;
            poId = presObj.Id;
            mainDiv = aMainDiv;
            ClassName = "po_tool_div jsobj";
            Attributes["var_name"] = varName;
            ID = varName;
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
            get { return bHasPrint; }
            set { bHasPrint = value; }
        }

        public bool HasLegend
        {
            get { return bHasLegend; }
            set { bHasLegend = value; }
        }

        public bool HasExport { get; set; }

        public string JsVarName
        {
            get { return varName; }
        }

        /// <summary>
        /// An expanded state maps to the collapse icon, since the button then offers to collapse.
        /// </summary>
        string GetToggleExpandIcon( bool bExpanded)
        {
            return GenerateSmallIconPath(bExpanded ? "POToolMenuCollapse" : "POToolMenuExpand");
        }

        /// <summary>
        /// The constructor call that creates the client object is registered first. ContentProvider
        /// keeps scripts in registration order, so the method calls that follow run against that
        /// object.
        /// </summary>
        protected void AddEmbededScripts()
        {
            owner.AddScript(varName, "POTool", true,
                new Dictionary<string, object>() { { "poID", poId }, { "mainDiv", mainDiv } });

            var expIcon = GetToggleExpandIcon(true);
            var colIcon = GetToggleExpandIcon(false);
            // expImg receives the collapse icon (the true case) and colImg the expand icon.
            owner.AddScript(varName, "SetServerVars", false,
                new Dictionary<string, object>()
                {
                    { "col", AlfaCore.Tr.Translate("Collapse")},
                    { "exp", AlfaCore.Tr.Translate("Expand")},
                    { "expImg", expIcon},
                    { "colImg", colIcon} 
                });

            // Included views get ToggleExpand; any other view only sets the collapse button title.
            var expFuncName = presObj.IsIncludedView ? "ToggleExpand" : "SetCollapseButtonTitleOnStart";
            owner.AddScript(varName, expFuncName, false, new Dictionary<string, object>());
        }

        public override void CreateContent(bool bInsertScript)
        {
            // With false, only markup is built and the owner receives no script calls.
            if (bInsertScript)
                AddEmbededScripts();

            CreateControl("div").AddClass("mgrip_div");

            // The page-info span is followed by a clear div, and the same non-empty pageInfo later
            // decides whether paging buttons appear.
            if (!String.IsNullOrEmpty(pageInfo))
            {
                GenericControl span = CreateControl("span");
                span.ClassName = "po_tool_rec";
                // Invalid XML characters are removed first, and InnerText also adds dir="auto" to
                // the span.
                span.InnerText = pageInfo.CleanInvalidXmlChars();
                Controls.Add(GenericControl.CreateClearDiv());
            }

            GenericControl ctrl = CreateControl("ul");
            ctrl.ClassName = "po_tool";

            GenericControl itm = null;

            // Paging buttons have no onclick; each carries a pdir value: first page -2, previous
            // -1, next 1, last -3.
            if (!String.IsNullOrEmpty(pageInfo))
            {
                string pageString = "pdir";
                GenericControl ftr = ctrl.CreateControl("li");
                ftr.Attributes["title"] = AlfaCore.Tr.Translate("First Page");

                itm = ftr.CreateControl("button");
                itm.CreateControl("img").Attributes["src"] = this.GenerateSystemIconPath("pagetop.gif");
                itm.Attributes[pageString] = "-2";
                // An empty disabled attribute still disables the button; the button stays in the
                // list rather than being left out.
                if (!this.PageTop)
                   itm.Attributes["disabled"] = "";

                GenericControl ptr = ctrl.CreateControl("li");
                ptr.Attributes["title"] = AlfaCore.Tr.Translate("Previous Page");
                itm = ptr.CreateControl("button");
                itm.CreateControl("img").Attributes["src"] = this.GenerateSystemIconPath("pageback.gif");
                itm.Attributes[pageString] = "-1";
                if (!this.PagePrevious)
                    itm.Attributes["disabled"] = "";

                GenericControl ntr = ctrl.CreateControl("li");
                ntr.Attributes["title"] = AlfaCore.Tr.Translate("Next Page");
                itm = ntr.CreateControl("button");
                itm.CreateControl("img").Attributes["src"] = this.GenerateSystemIconPath("pagenext.gif");
                itm.Attributes[pageString] = "1";
                if (!this.PageNext)
                    itm.Attributes["disabled"] = "";

                GenericControl ltr = ctrl.CreateControl("li");
                ltr.Attributes["title"] = AlfaCore.Tr.Translate("Last Page");
                itm = ltr.CreateControl("button");
                itm.CreateControl("img").Attributes["src"] = this.GenerateSystemIconPath("pagebottom.gif");
                itm.Attributes[pageString] = "-3";
                if (!this.PageBottom)
                    itm.Attributes["disabled"] = "";
            }

            // Each zoom button calls a method on the client variable, e.g. "dg_42.ZoomIn();".
            if (bHasZoom)
            {
                GenericControl fli = ctrl.CreateControl("li");
                fli.Attributes["title"] = AlfaCore.Tr.Translate("Fit to window");
                itm = fli.CreateControl("button");
                itm.CreateControl("img").Attributes["src"] = this.GenerateSystemIconPath("fitwindow_16.png");
                itm.Attributes["onclick"] = this.varName + ".Fit2Window();";

                GenericControl osi = ctrl.CreateControl("li");
                osi.Attributes["title"] = AlfaCore.Tr.Translate("Original size");
                itm = osi.CreateControl("button");
                itm.CreateControl("img").Attributes["src"] = this.GenerateSystemIconPath("100_percent_16.png");
                itm.Attributes["onclick"] = this.varName + ".OriginalSize();";

                GenericControl zoi = ctrl.CreateControl("li");
                zoi.Attributes["title"] = AlfaCore.Tr.Translate("Zoom Out");
                itm = zoi.CreateControl("button");
                itm.CreateControl("img").Attributes["src"] = this.GenerateSystemIconPath("zoomout_16.png");
                itm.Attributes["onclick"] = this.varName + ".ZoomOut();";

                GenericControl zii = ctrl.CreateControl("li");
                zii.Attributes["title"] = AlfaCore.Tr.Translate("Zoom In");
                itm = zii.CreateControl("button");
                itm.CreateControl("img").Attributes["src"] = this.GenerateSystemIconPath("zoomin_16.png");
                itm.Attributes["onclick"] = this.varName + ".ZoomIn();";
            }

            if (bHasLegend)
            {
                // The legend button is left out only when a legend exists and is empty; a null
                // legend still gets the button.
                if (presObj.Legend == null || !presObj.Legend.IsEmpty)
                {
                    GenericControl lgi = ctrl.CreateControl("li");
                    lgi.Attributes["title"] = AlfaCore.Tr.Translate("Legend");
                    itm = lgi.CreateControl("button");
                    itm.CreateControl("img").Attributes["src"] = this.GenerateSystemIconPath("legend_16.png");
                    itm.Attributes["onclick"] = this.varName + ".ShowLegend();";
                }
            }

            // Print defaults to false and HasExport to false as an auto-property, so both buttons
            // appear only when a caller turns them on.
            if (bHasPrint)
            {
                GenericControl pri = ctrl.CreateControl("li");
                pri.Attributes["title"] = AlfaCore.Tr.Translate("Print");
                itm = pri.CreateControl("button");
                itm.CreateControl("img").Attributes["src"] = this.GenerateSystemIconPath("print_16.png");
                itm.Attributes["onclick"] = this.varName + ".Print();";
            }

            if (this.HasExport)
            {
                GenericControl exi = ctrl.CreateControl("li");
                exi.Attributes["title"] = AlfaCore.Tr.Translate("Export");                
                itm = exi.CreateControl("button");
                itm.CreateControl("img").Attributes["src"] = this.GenerateSystemIconPath("export_16.png");
                itm.Attributes["onclick"] = this.varName + ".Export();";
            }

            // The last item is the toggle. Because exp is always true here, it always gets
            // exp="true" and the collapse icon, matching the expImg value sent to the script.
            itm = ctrl.CreateControl("li").CreateControl("button");
            bool exp = true;
            itm.AddClass("pot_txc");
            if (exp)
                itm.Attributes["exp"] = "true";
            itm.CreateControl("img").Attributes["src"] = GetToggleExpandIcon(exp);
        }
    }

}
